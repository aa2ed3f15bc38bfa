/*
 * Inserts one review state for a session into the UStatus table, with no comment column in the
 * statement. Build assembles the statement text from the table type, column names and variable
 * names. The parameters come from an Input value, and the affected-row count returns through an
 * output parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// This class implements the version 1 of stored procedure <see cref="T:Zalmevik.DirectAudit.AuditDatabase.SessionInsertStatus"/>.
    /// This class should be used only internally <see cref="T:StoredProcedureRunner.DatabaseUpgrade.DatabaseVersion1"/>.
    /// </summary>
    public class Version1SessionInsertStatus : AuditDatabaseStoredProcedure<Version1SessionInsertStatus, Version1SessionInsertStatus.Input, Version1SessionInsertStatus.Output, Version1SessionInsertStatus.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, byte status, DateTime time, string auditorSid, out int count)
        {
            Version1SessionInsertStatus.CheckVersion(clientVersion);

            // count must be assigned before being passed by ref; it stays 0 unless GetValue writes
            // the output parameter.
            count = 0;

            // The column and value lists pair up by position, not by enum order: Session_Id takes
            // SessionId, Auditor takes AuditorSid, State takes Status and Time takes Time.
            // Reordering one list without the other stores values in the wrong columns.
            string commandText = Build(
                "INSERT INTO",
                typeof(Tables.UStatus),
                "(",
                    List(
                    Tables.UStatus.Session_Id,
                    Tables.UStatus.Auditor,
                    Tables.UStatus.State,
                    Tables.UStatus.Time),
                ")",
                "VALUES (",
                    List(
                    Variables.SessionId,
                    Variables.AuditorSid,
                    Variables.Status,
                    Variables.Time),
                ");",
                "SET", Variables.Count, "=@@rowcount");

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // init input parameters
                cmd.Parameters.AddRange( Parameters(
                    new Input(
                        sessionId, (SessionStatus)status, time, auditorSid)
                        ));

                // execute command
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // parse output parameters
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }
        
        public struct Input
        {
            public Input(
                Guid sessionId,
                SessionStatus status,
                DateTime time,
                string auditorSid)
            {
                SessionId = sessionId;
                Status = status;
                Time = time;
                AuditorSid = auditorSid;
            }

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.Status)]
            public SessionStatus Status;

            [InputMapping((int)Variables.Time)]
            public DateTime Time;

            [InputMapping((int)Variables.AuditorSid)]
            public string AuditorSid;

        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;

        }

        /// <summary>
        /// The enum's order does not drive the column order of the statement; Count is its only
        /// output member.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Input)]
            Status,

            [Variable(Direction.Input)]
            Time,

            [Variable(Direction.Input)]
            AuditorSid,

            [Variable(Direction.Output)]
            Count,

        }
    }
}
