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

        TokenGroups = 5,

        // The connector's lookup modes (AD.GroupsLookupMode), by how groups are read.

        GetAuthorizationGroups = 6,

        GetTokenGroupsDirectly = 7,

        GetTokenGroupsForUserObject = 8,

        GetTokenGroupsForSyntheticUserObject = 9,

        All = 10,

        AllUsingRecursiveSearch = 11,

        AllUsingTokenGroups = 12,

        AllNestedUsingTokenGroups = 13,

        GlobalAndUniversalUsingTokenGroups = 14,

        NestingOnlyUniversalGroups = 15,

        NoNesting = 16,

        DirectAndIndirect = 17,

        PartitionOnly = 18,

        PartitionAndDCs = 19,

        SpecifiedDCsOnly = 20,

        AllZonesSchemaOutOfZone = 21,

        AllZonesAdaptive = 22,

        TransitiveClosure = 23,

        TransitiveClosureWithoutDataCollectionEnabled = 24
    }
}
