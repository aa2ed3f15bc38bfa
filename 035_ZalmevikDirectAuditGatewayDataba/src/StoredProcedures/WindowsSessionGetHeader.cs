/*
 * Reads the replay header of one session in a single round trip. Pixel format and palette come
 * from WashSession, while user, start time, timestamp offset and machine come from Session, and
 * all six return through out parameters rather than a result set. After the version and replay
 * checks, the out values get defaults and the query assigns each column to an output parameter.
 * ExecuteNonQuery runs the query, and SqlHelper.GetValue copies each parameter back into its out
 * argument. Output records the same parameters by position, and the member order of Variables
 * gives those positions.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    public class WindowsSessionGetHeader
        : GatewayStoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input,
                                 WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = ExecuteBy.User)]
        [SqlProcedure(Name = "WindowsSessionGetHeader")]
        public static void StoredProcedure
            (string clientVersion, Guid sessionId, int auditDatabaseId, 
             out byte pixelFormat, out byte[] palette, out string user, out DateTime startTime, 
             out Int64 timestampOffset, out string machine)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException(Strings.WindowsSessionReplayUnauthorized);
            }

            // C# requires every out parameter to be assigned before the method returns, including
            // the path where the catch block handles a SqlException, so each one gets a value
            // before any database work.
            pixelFormat = 0;
            palette = null;
            user = string.Empty;
            // SqlDateTime.MinValue is the earliest value the SQL datetime type can hold, so this
            // default stays within the range of the DateTime output parameter.
            startTime = SqlDateTime.MinValue.Value;
            timestampOffset = 0;
            machine = string.Empty;

            // Each "@Variable = column" pair assigns into an output parameter instead of producing
            // rows. The INNER JOIN needs a matching row in both WashSession and Session for the
            // session id, and if either row is missing nothing is assigned.
            string sql = Build
            (" SELECT ",
             " @", Variables.PixelFormat, " = ", Col<WashSession>.PixelFormat,
                " , @", Variables.Palette, " = ", Col<WashSession>.ColorMap,
                " , @", Variables.User, " = ", Col<Session>.User,
                " , @", Variables.StartTime, " = ", Col<Session>.StartTime,
                " , @", Variables.TimeStampOffSet, " = ", Col<Session>.TimeStampOffset,
                " , @", Variables.Machine, " = ", Col<Session>.Machine,
             " FROM ", typeof(WashSession), " WITH (NOLOCK) ",
             " INNER JOIN ", typeof(Session), " WITH (NOLOCK) ",
                " ON [", typeof(WashSession), "].[", Col<WashSession>.SessionId, "] = [", typeof(Session), "].[", Col<Session>.SessionId, "]", 
             " WHERE [", typeof(WashSession), "].[", Col<WashSession>.SessionId, "] = @", Variables.SessionId);

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // The output parameter sizes mirror the OutputMapping attributes: Palette
                        // is fixed Binary 2048, User is NVarChar 256 + 255 = 511, and Machine is
                        // NVarChar 255. Change both places together.
                        command.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditDatabaseId", typeof(Int32), auditDatabaseId),
                            OutputParameter("@PixelFormat", SqlDbType.TinyInt),
                            OutputParameter("@Palette", SqlDbType.Binary, 2048), 
                            OutputParameter("@User", SqlDbType.NVarChar, 256 + 255), 
                            OutputParameter("@StartTime", SqlDbType.DateTime), 
                            OutputParameter("@TimeStampOffSet", SqlDbType.BigInt),
                            OutputParameter("@Machine", SqlDbType.NVarChar, 255)
                        });

                        // ExecuteNonQuery is enough because the SELECT only assigns variables and
                        // returns no rows. The output values can be read from the parameters once
                        // this call completes.
                        command.ExecuteNonQuery();

                        // Each read finds its parameter through the Variables member, so these six
                        // reads can come in any order, but they must follow ExecuteNonQuery.
                        SqlHelper.GetValue(command, Variables.PixelFormat, ref pixelFormat);
                        SqlHelper.GetValue(command, Variables.Palette, ref palette);
                        SqlHelper.GetValue(command, Variables.User, ref user);
                        SqlHelper.GetValue(command, Variables.StartTime, ref startTime);
                        SqlHelper.GetValue(command, Variables.TimeStampOffSet, ref timestampOffset);
                        SqlHelper.GetValue(command, Variables.Machine, ref machine);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }

        /// <summary>
        /// Holds the two inputs at positions 0 and 1, ahead of the six outputs.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// OutputMapping positions 2 to 7 equal the implicit values of PixelFormat through Machine
        /// in Variables, which follow the two inputs at 0 and 1.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.TinyInt)]
            public byte PixelFormat;

            [OutputMapping(3, SqlDbType.Binary, 2048)]
            public byte[] Palette;

            [OutputMapping(4, SqlDbType.NVarChar, 511)]
            public string User;

            [OutputMapping(5, SqlDbType.DateTime)]
            public DateTime StartTime;

            [OutputMapping(6, SqlDbType.BigInt)]
            public Int64 TimeStampOffset;

            [OutputMapping(7, SqlDbType.NVarChar, 255)]
            public string Machine;
        }

        /// <summary>
        /// Member order matters here: the implicit values run from 0 to 7 and the OutputMapping
        /// indices depend on them, so inserting a member would shift every later position.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Input)]
            AuditDatabaseId,
               
            [Variable(Direction.Output)]
            PixelFormat,

            [Variable(Direction.Output)]
            Palette,

            [Variable(Direction.Output)]
            User,

            [Variable(Direction.Output)]
            StartTime,

            [Variable(Direction.Output)]
            TimeStampOffSet,

            [Variable(Direction.Output)]
            Machine
        }
    }
}
