/*
 * Group type flags to combine with OR; for example, a security-enabled global group is 0x80000002,
 * which is negative as an int. Local and DomainLocal both equal 4, and BUILTIN is 1.
 */
using System;

namespace Zalmevik.Garratia.DirectoryServices
{
    [Flags]
    public enum GroupType
    {
        NONE = 0,
        BUILTIN = 1,
        ADS_GROUP_TYPE_GLOBAL_GROUP = 0x00000002,
        ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP = 0x00000004,
        ADS_GROUP_TYPE_UNIVERSAL_GROUP = 0x00000008,
        ADS_GROUP_TYPE_SECURITY_ENABLED = unchecked((int)0x80000000),
        // Shorter names of the group scopes (094 creates groups by these).
        Global = ADS_GROUP_TYPE_GLOBAL_GROUP,
        DomainLocal = ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP,
        Local = DomainLocal,
        Universal = ADS_GROUP_TYPE_UNIVERSAL_GROUP
    }
}
