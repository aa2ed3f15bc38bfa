namespace Zalmevik.DirectControl.GroupPolicyAPI
{
    /// <summary>
    /// Value index of a single-value plug-in policy in its policy context.
    /// </summary>
    internal static class PluginValueIndex
    {
        public const int VALUE = 0;
    }
}
