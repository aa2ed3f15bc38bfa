/*
 * Appends one chunk of Windows session data, tagged with a desktop identifier, as a row of the
 * WashData table. StoredProcedure checks the client version, then opens its own connection on
 * ContextConnection. It runs a fixed INSERT text whose six placeholders take parameters named from
 * the Variables members. SQL errors are passed to HandleSessionOperationException with the session
 * id and the Windows session type.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionAddDataV2_1 :
            AuditDatabaseStoredProcedure<WindowsSessionAddDataV2_1, WindowsSessionAddDataV2_1.Input,
                WindowsSessionAddDataV2_1.Output, WindowsSessionAddDataV2_1.Variables>
    {
        /// <summary>
        /// Carries the six inserted values, with InputMapping indices 0 to 5 in constructor order.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int SequenceNumber;

            [InputMapping(2)]
            public long SystemTime;

            [InputMapping(3)]
            public long TimeStamp;

            [InputMapping(4)]
            public byte[] Data;

            /// <summary>
            /// Held as a string, not a Guid, so it reaches SQL as text.
            /// </summary>
            [InputMapping(5)]
            public string DesktopGuid;

            public Input(Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, byte[] data, string desktopGuid)
            {
                SessionId = sessionId;
                SequenceNumber = sequenceNumber;
                SystemTime = systemTime;
                TimeStamp = timeStamp;
                Data = data;
                DesktopGuid = desktopGuid;
            }
        }

        /// <summary>
        /// "@" plus each member name must match a placeholder in the INSERT text below, so renaming
        /// a member breaks the statement.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Declare)]
            SessionId,

            [Variable(Direction.Declare)]
            SequenceNumber,

            [Variable(Direction.Declare)]
            SystemTime,

            [Variable(Direction.Declare)]
            TimeStamp,

            [Variable(Direction.Declare)]
            Data,

            [Variable(Direction.Declare)]
            DesktopGuid
        }

        [StoredProcedure(ExecuteBy = "collector", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, byte[] data, string desktopGuid)
        {
            CheckVersion(clientVersion);

            SqlConnection connection = null;
            // Column names and placeholders are spelled out here, and the six of each must stay in
            // the same order.
            string query =
                "INSERT INTO  [WashData]  (" +
                "   [WashData].[SessionId]" +
                " ,  [WashData].[SequenceNumber]" +
                " ,  [WashData].[SystemTime]" +
                " ,  [WashData].[TimeStamp]" +
                " ,  [WashData].[Data]" +
                " ,  [WashData].[DesktopGuid]" +
                "   ) VALUES (" +
                "   @SessionId" +
                " ,  @SequenceNumber" +
                " ,  @SystemTime" +
                " ,  @TimeStamp" +
                " ,  @Data" +
                " ,  @DesktopGuid" +
                "   ); ";

            try
            {
                using (connection = new SqlConnection(ContextConnection))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, query))
                    {
                        // A desktopGuid that is null or "" is passed to InputParameter as null, so
                        // both cases are treated alike. The other five arguments are passed as
                        // given.
                        command.Parameters.AddRange(new[]
                        {
                            InputParameter("@" + Variables.SessionId, typeof(Guid), sessionId),
                            InputParameter("@" + Variables.SequenceNumber, typeof(int), sequenceNumber),
                            InputParameter("@" + Variables.SystemTime, typeof(long), systemTime),
                            InputParameter("@" + Variables.TimeStamp, typeof(long), timeStamp),
                            InputParameter("@" + Variables.Data, typeof(byte[]), data),
                            InputParameter("@" + Variables.DesktopGuid, typeof(string), String.IsNullOrEmpty(desktopGuid) ? null : desktopGuid)
                        });
                        // Runs the insert without sending any result back to the caller.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException reaches this handler, tagged as a Windows session; other
                // exceptions propagate out of the procedure.
                HandleSessionOperationException(ex, sessionId, SessionType.Windows);
            }
        }
    }
}
