/*
 * Deletes one session from an audit store database as a SQL CLR stored procedure, returning how
 * many rows the remote procedure reports through count. It optionally checks the client version,
 * then checks delete permission unless the caller is database owner and no check was asked for. It
 * then resolves the audit store connection from auditDatabaseId and runs that store's own
 * DeleteSession procedure.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DeleteSession : GatewayStoredProcedure<DeleteSession, DeleteSession.Input, DeleteSession.Output, DeleteSession.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.AuditDatabaseId)]public int AuditDatabaseId;
            [InputMapping((int)Variables.SessionId)]public Guid SessionId;
            [InputMapping((int)Variables.CheckVersion)]public bool CheckVersion;
            [InputMapping((int)Variables.CheckPermission)]public bool CheckPermission;
            public Input(int auditDatabaseId, Guid sessionId, bool checkVersion, bool checkPermission)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.CheckVersion = checkVersion;
                this.CheckPermission = checkPermission;
            }
        }
        public struct Output
        {
            [OutputMapping((int)Variables.Count,SqlDbType.Int)]public int Count;
        }
        /// <summary>
        /// Input and Output attributes refer to these members by their integer value, so reordering
        /// or inserting members changes which field maps to which variable.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] AuditDatabaseId,
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] CheckVersion,
            [Variable(Direction.Input)] CheckPermission,
            [Variable(Direction.Output)] Count,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
            int auditDatabaseId,
            Guid sessionId,
            bool checkVersion,
            bool checkPermission,
            out int count)
        {
            if( checkVersion )
                CheckVersion(clientVersion);
            // Set before any early return, so a null permission result leaves count at 0.
            count = 0;

            // Database owners skip the permission check only when checkPermission is false; every
            // other caller is always checked.
            if( checkPermission || !IsDatabaseOwner )
            {
                bool? canDeleteSession = CanDeleteAuditTrail( sessionId, auditDatabaseId );
                // False raises the unauthorized error, null returns without deleting anything, and
                // true falls through to the deletion.
                if( canDeleteSession == false )
                {
                    RaiseUnauthorizedException( "You have no permission to delete this session" );
                }
                else if( canDeleteSession == null )
                    return;
            }
            try
            {
                // The delete runs in the separate audit store database chosen by auditDatabaseId,
                // not in this gateway database.
                string connectionString = GetAuditStoreDatabaseConnectionString( auditDatabaseId );
                string sprocName = "DeleteSession";
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, sprocName, true))
                    {
                        cmd.Parameters.Add(new SqlParameter("@SessionId", (object)sessionId));
                        // Once the command has run, this output parameter's value is read back
                        // into count.
                        cmd.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        cmd.ExecuteNonQuery();
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // Only SqlException is routed through RaiseError; other exceptions propagate
                // unchanged.
                RaiseError(sqlEx);
            }
        }
    }
}
