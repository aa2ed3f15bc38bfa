namespace Zalmevik.DirectAudit.Common
{
    using Zalmevik.DirectAudit.Common.Logic;
    using Zalmevik.DirectAudit.Common.Logic.Api;

    /// <summary>
    /// What the licence check reads of one licence key of the management database.
    /// </summary>
    public class LicenseKeyData
    {
        public LicenseKeyData(LicenseKey licenseKey)
        {
            Type = licenseKey.Type;
            NumberOfSeats = licenseKey.NumberOfSeats;
            IsEval = licenseKey.IsEval;
            IsLimitedEval = licenseKey.IsLimitedEval;
            IsVersion1 = licenseKey.IsVersion1;
        }

        public LicenseType Type { get; private set; }

        public int NumberOfSeats { get; private set; }

        public bool IsEval { get; private set; }

        public bool IsLimitedEval { get; private set; }

        public bool IsVersion1 { get; private set; }
    }
}
