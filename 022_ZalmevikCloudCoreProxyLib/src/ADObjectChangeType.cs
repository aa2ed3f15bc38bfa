using System;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// The type of AD object is changed.
    /// </summary>
    public enum ADObjectChangeType
    {
        Undefined,
        Added,
        Removed,
        Changed
    }

    /// <summary>
    /// The type of entry cached in ADHelper.
    /// </summary>
    internal enum ADObjectDnCacheEntryKeyType
    {
        Unknown,
        ObjectGuid,
        ObjectSid,
        Upn,
        sAMAccountName
    }

    /// <summary>
    /// Enumeration of Active Directory group type.
    /// </summary>
    [Flags]
    public enum ADS_GROUP_TYPE : long
    {
        /// <summary>
        /// LOCAL_GROUP and DOMAIN_LOCAL_GROUP share 0x4, so formatting that value may print either
        /// name.
        /// </summary>
        LOCAL_GROUP                 = 0x00000004,
        GLOBAL_GROUP                = 0x00000002,
        DOMAIN_LOCAL_GROUP          = 0x00000004,
        UNIVERSAL_GROUP             = 0x00000008,
        /// <summary>
        /// The enum is backed by long so this stays positive; a 32-bit groupType with this bit set
        /// is negative as an int.
        /// </summary>
        SECURITY_ENABLED            = 0x80000000,
    }
}
