/*
 * Returns a one-row, one-column result with the most recent status of a Unix session from an audit
 * store. This uses the read permission, not the replay permission the event and header procedures
 * need. The audit database id selects the store's connection string and type, and the type selects
 * the session id column. The newest row by Time is returned through the Output mapping.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetLastStatus : GatewayStoredProcedure<UnixSessionGetLastStatus, UnixSessionGetLastStatus.Input, UnixSessionGetLastStatus.Output, UnixSessionGetLastStatus.Variables>
    {
        public enum Variables
        {
            /// <summary>
            /// This is named Session_Id, and it is the variable the WHERE clause compares against.
            /// </summary>
            [Variable(Direction.Input)] Session_Id,
            [Variable(Direction.Input)] AuditDatabaseId
        }
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;


            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
        public struct Output
        {
            /// <summary>
            /// State maps output column 2 of UStatus onto the SessionStatus enum.
            /// </summary>
            [ColumnMapping(typeof(UStatus), 2)]
            public SessionStatus State;
        }

        [SqlProcedure(Name = "UnixSessionGetLastStatus"), StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            // Reading the status needs only CanReadAuditTrail. The other procedures in this group
            // ask for replay rights.
            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this Unix session");
            }
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var databaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                // Each known branch overwrites this value. An unknown store type throws a plain
                // Exception that the SqlException handler does not catch.
                Enum sesionIdEnum = UStatus.Session_Id;
                if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
                { 
                    sesionIdEnum = Status.SessionId;
                }
                else if (databaseType == AuditStoreDatabaseType.Unix)
                {
                    sesionIdEnum = UStatus.Session_Id;
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();
                    // TOP(1) with ORDER BY Time DESC returns only the latest status. For example,
                    // rows at 10:00 and 10:05 give the 10:05 state. If there are no rows, the
                    // result is empty.
                    string query = Build(
                        "SELECT TOP(1)", UStatus.State,
                        "FROM", typeof(UStatus), "WITH (NOLOCK)",
                        "WHERE", sesionIdEnum, "=", Variables.Session_Id,
                        "ORDER BY", UStatus.Time, "DESC");
                    using (var command = CreateCommand(connection, query))
                    {
                        command.Parameters.AddRange(Parameters(
                            new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException se)
            {
                // Only SqlException is handed to RaiseError.
                RaiseError(se);
            }
        }
    }
}
