/*
 * Defines two enums: DatabaseType, whose Reporting value DatabaseTypeGet returns, and ErrorState,
 * a byte-backed set of named client-version incompatibility codes.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase
{
	public enum DatabaseType
    {
        Management = 0,
        Audit = 1,
        Reporting = 2
    }

    public enum ErrorState : byte { 
        IncompatibleMajorOlderClientVersion = 118,
        IncompatibleMajorNewerClientVersion = 117,
        IncompatibleMinorNewerClientVersion = 116
    }
}
