/*
 * Obsolete procedure that stores one chunk of Windows session data as a row in the WashData table.
 * After CheckVersion runs, Build and List assemble the INSERT text from the WashData column
 * members and the Variables members, both listed in the same order. The values come from an Input
 * built from the arguments and are run over a context connection. A SqlException from the insert
 * is passed to HandleSessionOperationException with the session id and the Windows session type.
 * Unlike WindowsSessionAddDataV2_1, it writes no DesktopGuid, Size or Thumbprint.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using Common.SqlClr;
    using Tables;

    [Obsolete("19.35.0.0")]
    public partial class WindowsSessionAddData : AuditDatabaseStoredProcedure<WindowsSessionAddData, WindowsSessionAddData.Input, WindowsSessionAddData.Output, WindowsSessionAddData.Variables>
    {
        public struct Output { }
        /// <summary>
        /// The order here matches the WashData column list in the INSERT, which pairs each column
        /// with its placeholder by position.
        /// </summary>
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
            Data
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

            public Input(Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, byte[] data)
            {
                SessionId = sessionId;
                SequenceNumber = sequenceNumber;
                SystemTime = systemTime;
                TimeStamp = timeStamp;
                Data = data;
            }
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, byte[] data)
        {
            CheckVersion(clientVersion);

            string commandText = Build(
                new object[]
                    {
                        "INSERT INTO", typeof(WashData),
                        "(", List(new object[] { WashData.SessionId, WashData.SequenceNumber, WashData.SystemTime, WashData.TimeStamp, WashData.Data}), ") VALUES (",
                        List(Variables.SessionId, Variables.SequenceNumber, Variables.SystemTime, Variables.TimeStamp, Variables.Data), ");"
                    });
                 
            try
            {
                // A context connection runs inside the calling session and its transaction rather
                // than opening a new network connection.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, commandText))
                    {
                        command.Parameters.AddRange(
                            Parameters(
                                new Input(sessionId, sequenceNumber, systemTime, timeStamp, data)));

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch(SqlException ex)
            {
                // Only SqlException is handled, so other exception types, and anything thrown
                // before the try block, reach the caller unchanged.
                HandleSessionOperationException(ex, sessionId, SessionType.Windows);
            }
        }
    }
}
