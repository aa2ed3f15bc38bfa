namespace Zalmevik.DirectAudit.Common.Logic
{
    using System;

    using Zalmevik.Garratia;

    /// <summary>
    /// Shared identifier used to fetch the machine's registry-based policy objects.
    /// </summary>
    public class GPExtension
    {
        /// <summary>
        /// GUID that Windows GP uses to apply registry policy.
        /// </summary>
        public static readonly Guid REGISTRY_GP_EXTENSION = new Guid("{35378EAC-683F-11D2-A89A-00C04FBBCFA2}");
    }
}
