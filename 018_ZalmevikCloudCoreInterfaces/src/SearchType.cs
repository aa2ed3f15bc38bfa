namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// All is 0, so a default value searches both groups and users.
    /// </summary>
    public enum SearchType
    {
        //group and user objects
        All = 0,

        //only group objects
        Group = 1,

        //only user objects
        User = 2
    }
}
