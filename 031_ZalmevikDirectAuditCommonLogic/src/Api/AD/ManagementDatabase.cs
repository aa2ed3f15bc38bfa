using Zalmevik.Garratia.DirectoryServices;

namespace  Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    /// <summary>
    /// Represents a management database configured in Active Directory.
    /// </summary>
    /// <remarks>Management database is deprecated and no longer used in Tanuki or greater</remarks>
    public class ManagementDatabase : Database
    {
        /// <summary>
        /// Both arguments are passed unchanged to the base Database. This type adds no members of
        /// its own, so it serves only as a type tag for filtering.
        /// </summary>
        internal ManagementDatabase(DirectoryService ds, string crammedDatabase) : base(ds, crammedDatabase)
        {
        }
    }
}
