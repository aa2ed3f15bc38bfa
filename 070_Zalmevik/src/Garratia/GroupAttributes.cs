/*
 * Token group attribute bits on a uint base. SE_GROUP_LOGON_ID 0xC0000000 holds two bits, so test
 * it as (x & mask) == mask, because a nonzero test also passes when only one of them is set.
 */
using System;

namespace Zalmevik.Garratia
{
    [Flags]
    public enum GroupAttributes : uint
    {
        SE_GROUP_MANDATORY = 0x00000001,
        SE_GROUP_ENABLED_BY_DEFAULT = 0x00000002,
        SE_GROUP_ENABLED = 0x00000004,
        SE_GROUP_OWNER = 0x00000008,
        SE_GROUP_USE_FOR_DENY_ONLY = 0x00000010,
        SE_GROUP_INTEGRITY = 0x00000020,
        SE_GROUP_INTEGRITY_ENABLED = 0x00000040,
        SE_GROUP_LOGON_ID = unchecked(0xC0000000),
        SE_GROUP_RESOURCE = 0x20000000,
        Mandatory = SE_GROUP_MANDATORY,
        EnabledByDefault = SE_GROUP_ENABLED_BY_DEFAULT,
        Enabled = SE_GROUP_ENABLED,
        Owner = SE_GROUP_OWNER,
    }
}
