/*
 * Bit flags for categories, so several can be combined, e.g. Password | Certificates = 17.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    using System;

    [Flags]
    public enum CategoryType
    {
        None = 0,
        Password = 1,
        GroupPolicy = 2,
        InteractiveLogon = 4,
        NetworkAndCache = 8,
        Certificates = 16,
        IpSec = 32
    }
}
