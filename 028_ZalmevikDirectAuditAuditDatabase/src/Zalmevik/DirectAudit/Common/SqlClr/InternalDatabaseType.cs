/*
 * Enum naming three database kinds: Management, Audit and ReportingDatabase.
 */
namespace Zalmevik.DirectAudit.Common.SqlClr
{
    public enum InternalDatabaseType
    {
        Management,
        Audit,
        ReportingDatabase
    }
}
