/*
 * Returns the header of one recorded Windows session through output parameters rather than a
 * result set. The header holds the pixel format, the colour palette, the user, the start time, the
 * timestamp offset and the machine name. After the version and permission checks every out
 * argument gets a default. A single SELECT then assigns WashSession and Session columns to SQL
 * output variables for the requested session. Variables lists the two inputs followed by the six
 * outputs, Input fills the inputs, and Output declares the SQL type and size of each output
 * parameter. After the command runs, each output value is copied into its out argument with
 * command.GetValue.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class WindowsSessionGetHeader : GatewayStoredProcedure<
        WindowsSessionGetHeader,
        WindowsSessionGetHeader.Input,
        WindowsSessionGetHeader.Output,
        WindowsSessionGetHeader.Variables
    >
    {
        /// <summary>
        /// The InputMapping indices 0 and 1 match the positions of SessionId and AuditDatabaseId in
        /// Variables; the order of assignments in the constructor has no effect.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, Int32 auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// The OutputMapping indices 2 to 7 equal the positions of PixelFormat through Machine in
        /// Variables. Each SqlDbType and size fixes the declared output parameter: Palette holds up
        /// to 2048 bytes, User up to 511 characters and Machine up to 255.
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
            Machine,
        }

        [SqlProcedure(Name = "WindowsSessionGetHeader")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, Guid sessionId, int auditDatabaseId,
            out byte pixelFormat, out byte[] palette, out string user, out DateTime startTime, 
            out Int64 timestampOffset, out string machine
        )
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Every out argument has to be definitely assigned before the method returns and
            // before it is passed by ref to GetValue below, so defaults are set here ahead of the
            // query.
            pixelFormat = 0;
            palette = null;
            user = string.Empty;
            // SqlDateTime.MinValue is used because DateTime.MinValue lies below the range a SQL
            // Server datetime can hold.
            startTime = SqlDateTime.MinValue.Value;
            timestampOffset = 0;
            machine = string.Empty;

            // The INNER JOIN needs the session to exist in both WashSession and Session. If no row
            // matches, the SELECT assigns none of the output variables.
            var sql = Build(
                "SELECT", Variables.PixelFormat, "=", WashSession.PixelFormat,
                ",", Variables.Palette, "=", WashSession.ColorMap,
                ",", Variables.User, "=", Session.UserName,
                ",", Variables.StartTime, "=", Session.StartTime,
                ",", Variables.TimeStampOffSet, "=", Session.TimeStampOffset,
                ",", Variables.Machine, "=", Session.MachineName,
                "FROM", typeof(WashSession),
                "WITH (NOLOCK)",
                "INNER JOIN", typeof(Session),
                "WITH (NOLOCK)",
                "ON", WashSession.SessionId, "=", Session.SessionId,
                "WHERE", WashSession.SessionId, "=", Variables.SessionId
                );

            // The connection string lookup is inside the try, so any SqlException from it or from
            // the query goes to RaiseError.
            try
            {
                var auditStoreDB = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (var connection = new SqlConnection(auditStoreDB))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {

                        command.Parameters.AddRange(
                            Parameters(
                                new Input(
                                    sessionId,
                                    auditDatabaseId
                                )
                            )
                        );

                        // ExecuteNonQuery is enough because the batch returns its data only
                        // through output parameters, and their values can be read once the command
                        // has finished.
                        command.ExecuteNonQuery();

                        // Each call reads the output parameter named by a Variables member into
                        // the matching out argument. The argument types line up with the
                        // OutputMapping types, for example byte for TinyInt and Int64 for BigInt.
                        command.GetValue(Variables.PixelFormat, ref pixelFormat);
                        command.GetValue(Variables.Palette, ref palette);
                        command.GetValue(Variables.User, ref user);
                        command.GetValue(Variables.StartTime, ref startTime);
                        command.GetValue(Variables.TimeStampOffSet, ref timestampOffset);
                        command.GetValue(Variables.Machine, ref machine);
                    }
                }
            }

            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
