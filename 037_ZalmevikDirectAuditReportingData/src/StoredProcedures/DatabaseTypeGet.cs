/*
 * Reports the kind of this database through an output parameter, always the integer value of
 * DatabaseType.Reporting, without running a query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class DatabaseTypeGet : ReportingStoredProcedure<DatabaseTypeGet,
        DatabaseTypeGet.Input, DatabaseTypeGet.Output, DatabaseTypeGet.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]//Don't Change Execute As property, rbac dependent on it.
        public static void StoredProcedure(out int type)
        {
            // DatabaseType.Reporting is 2, so callers always receive 2 here.
            type = (int)DatabaseType.Reporting;
        }

        #pragma warning disable 0649
        // ReSharper disable MemberCanBePrivate.Global
        public struct Output { [OutputMapping(0, SqlDbType.Int)]public int Type; }
        #pragma warning restore 0649
        // ReSharper restore MemberCanBePrivate.Global

        public enum Variables
        {
            [Variable(Direction.Output)] Type
        }
    }
}
