/*
 * Returns the frames of one Windows session from a starting timestamp onward, each with its
 * desktop name, so that replay can begin part way through a session. After the version and
 * permission checks it builds a two-statement batch. The first statement finds the timestamp of
 * the last frame before startFrom, and the second returns every frame at or after that timestamp.
 * Input and Variables, including StartFrom, are shared with WindowsSessionGetFrameSets; this class
 * only adds an Output that carries the extra DeskTopName column.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionGetFrameSetsV2_1 : GatewayStoredProcedure<
        WindowsSessionGetFrameSetsV2_1,
        WindowsSessionGetFrameSets.Input,
        WindowsSessionGetFrameSetsV2_1.Output,
        WindowsSessionGetFrameSets.Variables
    >
    {
        [SqlProcedure(Name = "WindowsSessionGetFrameSetsV2_1")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, Guid sessionId, int auditDatabaseId, Int64 startFrom
        )
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // The first SELECT picks, among frames earlier than startFrom, the one with the
            // highest SequenceNumber, with ties going to the later TimeStamp. This way the
            // returned set starts with the frame already on screen at startFrom. Example: frames
            // with timestamps 100, 200 and 300 in sequence order and startFrom 250 give @time 200,
            // so frames 200 and 300 are returned. With startFrom 50 no frame is earlier, @time
            // stays NULL, ISNULL sets it to 50, and all three frames are returned.
            var sql = Build(
                "DECLARE @time BIGINT;",
                "SELECT TOP(1)",
                "@time=", WashData.TimeStamp,
                "FROM", typeof(WashData),
                "WITH (NOLOCK)",
                "WHERE", WashData.SessionId, "=", WindowsSessionGetFrameSets.Variables.SessionId,
                "AND", WashData.TimeStamp, "<", WindowsSessionGetFrameSets.Variables.StartFrom,
                "ORDER BY", WashData.SequenceNumber, "DESC", ",", WashData.TimeStamp, "DESC;",

                "SET @time = ISNULL(@time,", WindowsSessionGetFrameSets.Variables.StartFrom, ");",

                "SELECT", List(
                    WashData.SystemTime,
                    WashData.TimeStamp,
                    WashData.Data,
                    DesktopInfo.DesktopName
                ),
                "FROM", typeof(WashData),
                "LEFT OUTER JOIN ", typeof(DesktopInfo),
                "WITH (NOLOCK)",
                "ON", WashData.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                "WHERE",
                "(", WashData.SessionId, "=", WindowsSessionGetFrameSets.Variables.SessionId,
                "AND", WashData.TimeStamp, ">=@time)",
                "ORDER BY", WashData.SequenceNumber, ",", WashData.TimeStamp, "ASC"
                );

            // Only a SqlException, including one from the connection string lookup, is passed to
            // RaiseError.
            try
            {
                var auditStoreDB = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (var connection = new SqlConnection(auditStoreDB))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(
                            Parameters(new WindowsSessionGetFrameSets.Input(sessionId, auditDatabaseId, startFrom))
                        );

                        // Execute is called without a CommandBehavior here. The result may hold
                        // many rows, one per frame from @time onward, ordered by SequenceNumber
                        // and then TimeStamp.
                        Execute(command);
                    }
                }
            }

            catch (SqlException e)
            {
                RaiseError(e);
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(WashData), 3)]
            public Int64 SystemTime;

            [ColumnMapping(typeof(WashData), 4)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(WashData), 5)]
            public SqlBytes Data;

            /// <summary>
            /// This value comes from the LEFT OUTER JOIN on DesktopGuid, so it is null for a frame
            /// with no matching DesktopInfo row, and that frame is still returned.
            /// </summary>
            [ColumnMapping(typeof(DesktopInfo), 2)]
            public string DeskTopName;
        }
    }
}
