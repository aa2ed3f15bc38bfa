/*
 * Enumerates four zone status values, each pinned to an explicit integer code.
 */
namespace Zalmevik.Server.Interface
{
    public enum ZoneStatus
    {
        NotJoined = 0,
        Joined = 1,
        UndeterminedMissingDNSHostname = 2,
        UndeterminedNonUniqueResourceName = 3,
    }
}
