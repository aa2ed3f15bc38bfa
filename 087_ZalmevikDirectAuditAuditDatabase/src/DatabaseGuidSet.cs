/*
 * Stores the audit store database GUID as a database-level extended property, which
 * DatabaseGuidGet reads back, after checking the client version.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseGuidSet : AuditDatabaseStoredProcedure<DatabaseGuidSet, DatabaseGuidSet.Input, DatabaseGuidSet.Output, DatabaseGuidSet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(string clientVersion, Guid guid)
        {
            CheckVersion(clientVersion);
			// sp_addextendedproperty raises an error if a property with this name already exists
			// on the database, so this succeeds only while no GUID is stored. The Unicode-quoted
			// name must match the one DatabaseGuidGet looks up.
			string sql = Build
            (
                "EXEC sp_addextendedproperty @name=", QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Guid"), ", @value=", Variables.Guid
            );
            using(SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(guid)));

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid Guid;

            public Input(Guid guid)
            {
                Guid = guid;
            }
        }

        public enum Variables
        {
            [Variable(Direction.I)]
            Guid
        }
    }
}
