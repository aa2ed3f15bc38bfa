namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Unknown is 0, so a default value means the mode has not been set.
    /// </summary>
    public enum GpMode
    {
        Unknown = 0,

        CloudGp = 1,

        AdGp = 2
    }

    /// <summary>
    /// Unknown is 0 for an unset mode; keep the numbers stable because they may be stored.
    /// </summary>
    public enum GroupsLookupMode
    {
        Unknown = 0,

        Legacy = 1,

        AllGroups = 2,

        GlobalAndUniversalSecurityGroups = 3,

        GlobalAndUniversalSecurityAndDirectGroups = 4,

        TokenGroups = 5
    }
}
