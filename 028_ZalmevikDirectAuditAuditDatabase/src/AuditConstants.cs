namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Column sizes of the audit database tables (the sizes 087's copy of the tables writes out).
    /// </summary>
    public static class AuditConstants
    {
        public const int MaxArgLength = 128;
        public const int MaxAuditFormatStringLength = 2048;
        public const int MaxCcpSidLength = 85;
        public const int MaxCommandStringLength = 2048;
        public const int MaxComponentVersionLength = 255;
        public const int MaxComputerNameLength = 255;
        public const int MaxDisplayNameLength = 255;
        public const int MaxIPAddressLength = 30;
        public const int MaxParameterDescriptionStringLength = 1024;
        public const int MaxParameterNameStringLength = 511;
        public const int MaxProcessSessionIdPrecision = 20;
        public const int MaxProductTokenNameLength = 511;
        public const int MaxShortDescriptionStringLength = 511;
        public const int MaxSignatureLength = 255;
        public const int MaxStateDescriptionLength = 255;
        public const int MaxThumbprintLength = 40;
        public const int MaxTimezoneLength = 64;
        public const int MaxTtyLength = 128;
        public const int MaxUserNameLength = 255;
    }
}
