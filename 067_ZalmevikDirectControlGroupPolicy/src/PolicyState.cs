namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// NotApplicable is distinct from NotConfigured. Enable and Disable are the names the template
    /// policies use for Enabled and Disabled; Set is the state a page applies its values with, the
    /// same as Enabled.
    /// </summary>
    public enum PolicyState
    {
        NotApplicable,
        NotConfigured,
        Enabled,
        Disabled,
        Enable = Enabled,
        Disable = Disabled,
        Set = Enabled
    }
}
