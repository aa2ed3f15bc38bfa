/*
 * Returns the earliest session start time and sets count to 1 only when one exists. MIN over the
 * Session table's StartTime goes into the StartTime output variable, runs through the pipe, and
 * comes back as an object rather than a DateTime.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class OldestRecordGet : AuditDatabaseStoredProcedure<OldestRecordGet, OldestRecordGet.Input,
        OldestRecordGet.Output, OldestRecordGet.Variables> {
        public struct Output {
            [OutputMapping(0, SqlDbType.Int)]
            public int Count;
            [OutputMapping(1, SqlDbType.DateTime)]
            public DateTime StartTime;
        }

        /// <summary>
        ///     StoredProcedure Call
        /// </summary> 
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int count, out DateTime startTime) {
            CheckVersion(clientVersion);

            count = 0;
            // An empty table leaves count at 0 and startTime at the lowest value a
            // SqlDbType.DateTime output can carry; DateTime.MinValue would fall outside that
            // range.
            startTime = SqlDateTime.MinValue.Value;
            string sqlCommand = Build("SELECT", Variables.StartTime, "=", "MIN(", Tables.Session.StartTime, ")", "FROM", typeof(Tables.Session));
            using (var sqlCmd = CreateCommand(sqlCommand)) {
                sqlCmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                
                object temp = null;
                SqlHelper.GetValue(sqlCmd, Variables.StartTime, ref temp);
                // MIN of no rows is NULL, which fails this type test and leaves the defaults
                // untouched.
                if (temp is DateTime)
                {
                    count = 1;
                    startTime = (DateTime)temp;
                }
            }
        }

        public enum Variables {
            [Variable(Direction.Output)]
            Count,
            [Variable(Direction.Output)]
            StartTime
        }
    }
}
