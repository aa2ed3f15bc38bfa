namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Whether a policy applies to users, machines or both.
    /// </summary>
    public enum PolicyClass
    {
        User,
        Machine,
        Both
    }
}
