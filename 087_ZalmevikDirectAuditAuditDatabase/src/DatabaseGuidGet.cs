/*
 * Reads the GUID that identifies this audit store database from a database-level extended
 * property. The query casts the stored value to UNIQUEIDENTIFIER and returns it through an output
 * parameter. Unlike the procedures that write properties, it takes no client version and calls no
 * CheckVersion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Model;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.AuditDatabase.Views;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseGuidGet : AuditDatabaseStoredProcedure<DatabaseGuidGet, DatabaseGuidGet.Input, DatabaseGuidGet.Output, DatabaseGuidGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(out Guid guid)
        {
            string sql = Build
            (
                "SELECT", Variables.Guid, "= CAST(value AS UNIQUEIDENTIFIER) FROM sys.extended_properties WHERE name =",QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Guid")
            );
            using(SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(default(Input)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // Guid.Empty is assigned first because an out parameter must be set. It is also
                // what the caller gets whenever GetValue leaves the value unchanged.
                guid = Guid.Empty;
                SqlHelper.GetValue(command,Variables.Guid,ref guid);
            }
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.UniqueIdentifier)]
            public Guid Guid;
        }

        public enum Variables
        {
            [Variable(Direction.O)]
            Guid
        }
    }
}
