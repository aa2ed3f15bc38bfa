namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Whether a policy applies to users, machines or both. Computer, ComputerRole, Device, Ac and
    /// Mac are the names the built-in plug-ins give the machine class; they are the same value, so
    /// those policies go to the computer configuration.
    /// </summary>
    public enum PolicyClass
    {
        User,
        Machine,
        Both,
        Computer = Machine,
        ComputerRole = Machine,
        Device = Machine,
        Ac = Machine,
        Mac = Machine
    }
}
