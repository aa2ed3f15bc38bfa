namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// List of known server impl. types. We map each to an alias, similar to AD PDC Master
    /// or GC.
    /// </summary>
    public enum KnownServerType: uint
    {
        //DO NOT CHANGE THIS.
        Unknown = 0,

        /// <summary>
        /// The values are fixed; new types go after Other.
        /// </summary>
        Domino654Plus = 1,

        /// <summary>
        /// This value is 2; do not renumber it.
        /// </summary>
        GenericRFC4520 = 2,

        /// <summary>
        /// This value is 3; do not renumber it.
        /// </summary>
        OpenLDAP = 3,

        //DO NOT change
        Other = 4,

        ActiveDirectory = 5
    }
}
