/*
 * Stores one chunk of Windows session data in WashData, adding a desktop identifier, a row size
 * and a thumbprint to what the obsolete WindowsSessionAddData writes. CheckVersion runs first,
 * then desktopGuid is parsed for the hash and the thumbprint and size are computed. The size is
 * formatted into the INSERT text, which runs over a context connection with the other values bound
 * as parameters. A SqlException from the insert goes to HandleSessionOperationException with the
 * Windows session type.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using Common.SqlClr;

    public partial class WindowsSessionAddDataV2_1 : AuditDatabaseStoredProcedure<WindowsSessionAddDataV2_1, WindowsSessionAddDataV2_1.Input, WindowsSessionAddDataV2_1.Output, WindowsSessionAddDataV2_1.Variables>
    {
        public struct Output { }
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,
            [Variable(Direction.Input)]
            SequenceNumber,
            [Variable(Direction.Input)]
            SystemTime,
            [Variable(Direction.Input)]
            TimeStamp,
            [Variable(Direction.Input)]
            Data,
            [Variable(Direction.Input)]
            DesktopGuid
        }

        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.SequenceNumber)]
            public int SequenceNumber;
            [InputMapping((int)Variables.SystemTime)]
            public long SystemTime;
            [InputMapping((int)Variables.TimeStamp)]
            public long TimeStamp;
            [InputMapping((int)Variables.Data)]
            public byte[] Data;
            [InputMapping((int)Variables.DesktopGuid)]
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

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, byte[] data, string desktopGuid)
        {
            CheckVersion(clientVersion);

            // desktopId stays the raw string, which may be null or empty, unless there is text to
            // parse. new Guid throws FormatException on malformed text, and because this runs
            // before the try block, that exception reaches the caller.
            object desktopId = desktopGuid;
            if (false == String.IsNullOrEmpty(desktopGuid))
            {
                desktopId = new Guid(desktopGuid);
            }

            // The hash sees the parsed Guid, but the column below still receives the original
            // string, or null when it is empty.
            var thumbprint = SqlInstance.Current.ComputeHash(sessionId, sequenceNumber, systemTime, timeStamp, data, desktopId);

            // The base is 68 without a thumbprint or 148 with one, plus the data length. For
            // example, a non-null thumbprint with 1,000 bytes of data gives 148 + 1000 = 1148, and
            // null data with a null thumbprint gives 68.
            int size = ((thumbprint == null) ? 68 : 148) + ((data != null) ? data.Length : 0);

            // Size is written into the SQL text as an integer literal through {0}, while every
            // other value, including Thumbprint, is bound as a parameter.
            string commandText = String.Format(
                "INSERT INTO  [WashData]  (   [WashData].[SessionId] ,  [WashData].[SequenceNumber] ,  [WashData].[SystemTime] ,  [WashData].[TimeStamp] ,  [WashData].[Data] ,  [WashData].[DesktopGuid] ,  [WashData].[Size] ,  [WashData].[Thumbprint]   ) VALUES (   @SessionId ,  @SequenceNumber ,  @SystemTime ,  @TimeStamp ,  @Data ,  @DesktopGuid ,  {0} , @Thumbprint   ); ", size);

            try
            {
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, commandText))
                    {
                        // An empty desktopGuid is passed as null here, the same as a missing one,
                        // even though the hash above received the empty string.
                        command.Parameters.AddRange(
                            new[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@SequenceNumber", typeof(int), sequenceNumber),
                            InputParameter("@SystemTime", typeof(long), systemTime),
                            InputParameter("@TimeStamp", typeof(long), timeStamp),
                            InputParameter("@Data", typeof(byte[]), data),
                            InputParameter("@DesktopGuid", typeof(string), String.IsNullOrEmpty(desktopGuid) ? null : desktopGuid),
                            InputParameter("@Thumbprint", typeof(string), thumbprint)
                        });

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Passes the same sessionId and SessionType.Windows that WindowsSessionAddData
                // passes on a failed insert.
                HandleSessionOperationException(ex, sessionId, SessionType.Windows);
            }
        }
    }
}
