/*
 * Appends one chunk of Windows session data as a row of the WashData table. StoredProcedure checks
 * the client version, then assembles the INSERT with Build and List from the WashData column
 * members and the matching Variables. It opens its own connection on ContextConnection and runs
 * the statement with parameters built from an Input value. SQL errors go to
 * HandleSessionOperationException along with the session id.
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
    /// <summary>
    /// The false argument makes use of this class a compiler warning rather than an error.
    /// </summary>
    [Obsolete("19.35.0.0", false)]
    public class WindowsSessionAddData : AuditDatabaseStoredProcedure<WindowsSessionAddData, WindowsSessionAddData.Input,
        WindowsSessionAddData.Output, WindowsSessionAddData.Variables>
    {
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

            public Input(Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, byte[] data)
            {
                SessionId = sessionId;
                SequenceNumber = sequenceNumber;
                SystemTime = systemTime;
                TimeStamp = timeStamp;
                Data = data;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Declare)] SessionId,
            [Variable(Direction.Declare)] SequenceNumber,
            [Variable(Direction.Declare)] SystemTime,
            [Variable(Direction.Declare)] TimeStamp,
            [Variable(Direction.Declare)] Data
        }

        [StoredProcedure(ExecuteBy = "collector", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, byte[] data)
        {
            CheckVersion(clientVersion);

            // The column list and the Variables list are given in the same order, so the nth
            // column receives the nth value; reordering one list requires the same change in the
            // other.
            string query = Build
            (
                "INSERT INTO", typeof(WashData),
                "(", List(
                    WashData.SessionId,
                    WashData.SequenceNumber,
                    WashData.SystemTime,
                    WashData.TimeStamp,
                    WashData.Data
                    ), ") VALUES (", List(
                    Variables.SessionId,
                    Variables.SequenceNumber,
                    Variables.SystemTime,
                    Variables.TimeStamp,
                    Variables.Data
                    ), ");"
            );

            try
            {
                using (SqlConnection connection = new SqlConnection(ContextConnection))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, query))
                    {
                        // Input is filled from the arguments in constructor order, and Parameters
                        // turns it into the command's parameters. ExecuteNonQuery sends no rows
                        // back to the caller.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, sequenceNumber, systemTime, timeStamp, data)));
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled, tagged as a Windows session; any other exception
                // propagates out of the procedure.
                HandleSessionOperationException(ex, sessionId, SessionType.Windows);
            }
        }
    }
}
