namespace Zalmevik.DirectControl.GroupPolicy.Api.Policies
{
    /// <summary>
    /// Value indexes of the Quavilor Safe restriction policies: the positions of their registry
    /// values in the policy context (the main value first, then the others in GetContext order).
    /// </summary>
    internal static class SafeMdmPolicy
    {
        public enum AllowSDCard
        {
            Enabled,
            Write
        }

        public enum AllowTethering
        {
            Enabled,
            USB,
            WiFi,
            Bluetooth
        }
    }
}
