namespace Zalmevik.DirectAudit.Common
{
    using System.Collections.Generic;
    using System.Linq;
    using Zalmevik.DirectAudit.Common.Logic.Api;

    /// <summary>
    /// The licence keys of an installation taken together: the seats they license per licence
    /// type and what kinds of key are among them.
    /// </summary>
    public class LicenseSummary
    {
        private readonly List<LicenseKeyData> m_keys = new List<LicenseKeyData>();

        public void AddLicenseKey(LicenseKeyData key)
        {
            m_keys.Add(key);
        }

        /// <summary>
        /// The licence types whose seats are counted against the audited machines (the purchased
        /// ones and the limited evaluations, which license a fixed number of seats).
        /// </summary>
        public static LicenseType[] GetLicenseTypes()
        {
            return new LicenseType[] { LicenseType.WindowsServer, LicenseType.WindowsWorkstation, LicenseType.UnixServer, LicenseType.UnixWorkstation,
                LicenseType.LimitedInstallEval, LicenseType.LimitedSpecificEval };
        }

        /// <summary>
        /// The seats the keys of the type license.
        /// </summary>
        public int GetNumberOfSeats(LicenseType type)
        {
            return m_keys.Where(k => k.Type == type).Sum(k => k.NumberOfSeats);
        }

        /// <summary>
        /// Whether an (unlimited) evaluation key still in effect is among the keys; an expired
        /// evaluation licenses no seat and counts as none.
        /// </summary>
        public bool HasEvaluation
        {
            get { return m_keys.Any(k => k.IsEval && k.NumberOfSeats > 0); }
        }

        /// <summary>
        /// Whether a limited evaluation key is among the keys.
        /// </summary>
        public bool HasLimitedEvaluation
        {
            get { return m_keys.Any(k => k.IsLimitedEval); }
        }

        /// <summary>
        /// Whether a purchased (not evaluation) key that licenses seats is among the keys.
        /// </summary>
        public bool HasRealKey
        {
            get { return m_keys.Any(k => !k.IsEval && !k.IsLimitedEval && k.NumberOfSeats > 0); }
        }

        /// <summary>
        /// Whether only 1.X version keys are installed (false: none, or 2.0 keys beside them).
        /// </summary>
        public bool HasVersion1Key
        {
            get { return m_keys.Count > 0 && m_keys.All(k => k.IsVersion1); }
        }
    }
}
