/*
 * Deletes one audit session by calling a delete procedure inside the audit store database that
 * holds it. Flags let the caller skip the version check and the permission check. The permission
 * check can reject the call, or end it quietly with a Count of 0. The store's database type
 * chooses which procedure name to call, and the count comes back through that procedure's @Count
 * output.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure DeleteSession
    /// 
    /// Description: Removes the specific session and all the instances in the session
    /// </summary>
    public class DeleteSession : GatewayStoredProcedure<DeleteSession, DeleteSession.Input, DeleteSession.Output, DeleteSession.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int AuditDatabaseId;
            [InputMapping(1)]
            public Guid SessionId;
            [InputMapping(2)]
            public Boolean CheckVersion;
            [InputMapping(3)]
            public Boolean CheckPermission;

            public Input(int auditDatabaseId, Guid sessionId, Boolean checkVersion, Boolean checkPermission)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                CheckVersion = checkVersion;
                CheckPermission = checkPermission;
            }
        }

        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            CheckVersion,
            [Variable(Direction.Input)]
            CheckPermission,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditDatabaseId, Guid sessionId, Boolean checkVersion, Boolean checkPermission, out Int32 count)
        {
            // The caller can turn off the version check, and the database owner the permission
            // check, for example when this procedure is called internally rather than by a client.
            if (checkVersion)
            {
                CheckVersion(clientVersion);
            }

            count = 0;

            // The check is skipped only when checkPermission is false and the caller is the
            // database owner. For example, a non-owner passing false is still checked.
            if (checkPermission || !IsDatabaseOwner)
            {
                bool? canDelete = CanDeleteAuditTrail(sessionId, auditDatabaseId);

                // CanDeleteAuditTrail has three outcomes. False means no permission, null ends the
                // call without an error and with count still 0, and true goes on to the delete.
                if (false == canDelete)
                {
                    RaiseUnauthorizedException("You have no permission to delete this session");
                }
                else if (null == canDelete)
                {
                    return;
                }
            }

            try
            {
                // Invoke the session delete stored procedure of the audit store database
                String connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                AuditStoreDatabaseType auditStoreDatabaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);

                string deleteSessionSPName = string.Empty;

                // WindowsAndUnix stores use DeleteSession, and Unix stores use
                // Version1DeleteSession. Any other type throws a plain Exception, which the
                // SqlException catch below does not handle.
                if ( auditStoreDatabaseType == AuditStoreDatabaseType.WindowsAndUnix )
                {
                    deleteSessionSPName = "DeleteSession";
                }
                else if (auditStoreDatabaseType == AuditStoreDatabaseType.Unix)
                {
                    deleteSessionSPName = "Version1DeleteSession";
                }
                else
                {
                    throw new Exception("Unknown Audit Store database type");
                }

                // A new connection is opened to the audit store database itself, and it is
                // disposed after the call.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, deleteSessionSPName, true))
                    {
                        command.Parameters.Add(new SqlParameter("@SessionId", sessionId));
                        // @Count is declared as an Int output so that the store procedure can pass
                        // a count back; it is read into count after ExecuteNonQuery.
                        SqlParameter par = new SqlParameter("@Count", SqlDbType.Int);
                        par.Direction = ParameterDirection.Output;
                        command.Parameters.Add(par);

                        command.ExecuteNonQuery();

                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException from opening the connection or running the procedure is passed to
                // RaiseError.
                RaiseError(ex);
            }
        }
    }
}
