namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// NotApplicable is distinct from NotConfigured.
    /// </summary>
    public enum PolicyState
    {
        NotApplicable,
        NotConfigured,
        Enabled,
        Disabled
    }
}
