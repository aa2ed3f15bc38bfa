/*
 * Reports the database type through one output parameter, declared as Int by the Output mapping.
 * It runs no query and returns the constant 1 to every caller listed in ExecuteBy.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseTypeGet : AuditDatabaseStoredProcedure<DatabaseTypeGet, DatabaseTypeGet.Input, DatabaseTypeGet.Output, DatabaseTypeGet.Variables>
    {
        public struct Input { }
        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Int)]
            public int Type;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Type
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(out int type)
        {
            type = 1;
        }
    }
}
