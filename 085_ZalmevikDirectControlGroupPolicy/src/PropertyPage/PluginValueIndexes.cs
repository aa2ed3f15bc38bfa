namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Value indexes of the disk media access policies (allow, user authorization, read-only) in
    /// their policy context, in GetContext order.
    /// </summary>
    internal static class PropertyValue
    {
        public const int ENABLED = 0;
        public const int AUTHZUSER = 1;
        public const int READ_ONLY = 2;
    }

    /// <summary>
    /// Value indexes of the content rating policy: region, movies, TV shows, apps.
    /// </summary>
    internal static class PdConstants
    {
        public const int ATTR_RESTRICTIONS_RATING_REGION = 0;
        public const int ATTR_RESTRICTIONS_RATING_MOVIES = 1;
        public const int ATTR_RESTRICTIONS_RATING_TV = 2;
        public const int ATTR_RESTRICTIONS_RATING_APPS = 3;
    }

    /// <summary>
    /// Security types a Wi-Fi access point can be given, in the order of the security type list.
    /// </summary>
    internal enum SelectableWiFiSecurityType
    {
        Open,
        WPA_PSK
    }
}
