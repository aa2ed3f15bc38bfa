namespace Zalmevik.Garratia
{
    /// <summary>
    /// Registry names every product shares.
    /// </summary>
    public static class ZalmevikCommonSettings
    {
        public const string COMPANY_NAME = "Zalmevik";
        public const string SOFTWARE = "Software";
        public const string POLICIES = @"Software\Policies";
        public const string ZALMEVIK_COMMON_KEY = "Zalmevik Common Settings";
    }
}
