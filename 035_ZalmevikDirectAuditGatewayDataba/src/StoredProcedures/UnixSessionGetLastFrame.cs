/*
 * Returns the RawData packet with the highest sequence number of a Unix session as a one-row
 * result set. After the version and replay permission checks, it opens the session's audit store
 * database and runs a single TOP(1) query. Unlike the first-frame lookup, it reads only RawData,
 * not Snapshot, and applies no timestamp filter. The SQL parameters are built by hand rather than
 * from the Input struct.
 */
using System;
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get the last packet
    /// </summary>
    public class UnixSessionGetLastFrame : GatewayStoredProcedure<UnixSessionGetLastFrame, UnixSessionGetLastFrame.Input, UnixSessionGetLastFrame.Output, UnixSessionGetLastFrame.Variables>
    {
        /// <summary>
        /// Each field's InputMapping ties it to the Variables member of the same role.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Session_Id)]
            public System.Guid SessionId;

            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Fields follow the SELECT order of s_Query and map by RawData column identifiers.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(RawData), (int)RawData.CapturedTime)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof(RawData), (int)RawData.TimeStamp)]
            public long TimeStamp;

            [ColumnMapping(typeof(RawData), (int)RawData.Type)]
            public PacketType Type;

            [ColumnMapping(typeof(RawData), (int)RawData.TerminalData)]
            public byte[] Data;

            [ColumnMapping(typeof(RawData), (int)RawData.Sequence)]
            public int Sequence;

            [ColumnMapping(typeof(RawData), (int)RawData.ScreenHeight)]
            public int ScreenHeight;

            [ColumnMapping(typeof(RawData), (int)RawData.ScreenWidth)]
            public int ScreenWidth;

        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        /// <summary>
        /// TOP(1) with Sequence DESC picks the highest sequence. A session with no RawData rows
        /// yields an empty result set. If two rows share the top sequence, which one is returned is
        /// not determined by this ordering.
        /// </summary>
        private const string s_Query = @" 
SELECT TOP(1) 
  [RawData].[CapturedTime] 
  , [RawData].[TimeStamp] 
  , [RawData].[Type] 
  , [RawData].[TerminalData] 
  , [RawData].[Sequence] 
  , [RawData].[ScreenHeight] 
  , [RawData].[ScreenWidth] 
FROM 
  [RawData] WITH (NOLOCK) 
WHERE 
  [RawData].[SessionId] = @Session_Id 
ORDER BY [RawData].[Sequence] DESC";

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "UnixSessionGetLastFrame")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            UnixSessionGetLastFrame.CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                // Get audit database connection
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, s_Query))
                    {
                        // The name @Session_Id must match the placeholder in s_Query exactly,
                        // because this list does not pass through the Variables mapping.
                        command.Parameters.AddRange(new[]
                        {
                            InputParameter("@Session_Id", typeof(Guid), sessionId),
                            InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId),
                        });

                        UnixSessionGetLastFrame.Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException goes to RaiseError; other exception types propagate unchanged.
                RaiseError(ex);
            }
        }
    }
}
