/*
 * Stores one audit trail event in the audit store database associated with this server, and spools
 * it into the local AuditTrailSpoolEvents table when that does not succeed. StoredProcedure looks
 * up the store database id, calls that database's own AuditTrailEventAdd procedure with the same
 * values, and takes over its @Status and @Count outputs. If the resulting status is neither
 * success nor a parameter mismatch, the same row is inserted into the spool table, and the status
 * becomes -6 when exactly one row went in. Input, Output and Variables are the type arguments of
 * the GatewayStoredProcedure base, and Variables also names the SQL variables of the spool insert.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditTrailEventAdd : GatewayStoredProcedure<AuditTrailEventAdd, AuditTrailEventAdd.Input, AuditTrailEventAdd.Output, AuditTrailEventAdd.Variables>
    {
        const int status_Success = 0;
        const int status_UndefinedEvent = -1;
        /// <summary>
        /// A mismatch is the one failure that skips the spool step, so such an event is neither
        /// stored nor spooled.
        /// </summary>
        const int status_ParametersMismatch = -2;
        /// <summary>
        /// Set when the spool insert itself raises a SqlException, replacing the failure code that
        /// led to spooling.
        /// </summary>
        const int status_SqlExceptionStatus = -3;
        /// <summary>
        /// Set when no store database is associated; the store call is then skipped and the event
        /// goes straight to the spool.
        /// </summary>
        const int status_NoAuditStore = -4;
        /// <summary>
        /// Set when opening or calling the store database raises a SqlException; the event is then
        /// spooled.
        /// </summary>
        const int status_DatabaseNotAvailable = -5;
        /// <summary>
        /// Reported only when the spool insert affected exactly one row.
        /// </summary>
        const int status_EventSpooled = -6;

        /// <summary>
        /// The store lookup sits outside both try blocks, so an exception from it propagates
        /// instead of becoming a status; only a SqlException is turned into a status code.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
        string clientVersion,
        DateTime eventTime,
        string machine,
        string username,
        [SqlFacet(IsFixedLength = true, MaxSize = 85, IsNullable = true)]
        byte[] userSid,
        [SqlFacet(IsNullable = true)]
        Guid sessionID,
        string product,
        string category,
        int eventID,
        string parameterString,
        string processSessionId,
        out int status,
        out int count)
        {
            CheckVersion(clientVersion);

            status = status_Success;

            count = 0;


            //-----Audit Store Database Insert-----//

            int databaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            // 0 means no store database was found for this server.
            if (databaseId == 0)
            {
                status = status_NoAuditStore;
            }

            try
            {
                // Skipped after status -4, but control still reaches the spool step below.
                if (status == status_Success)
                {
                    string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                    const string insertProc = "AuditTrailEventAdd";

                    // This is a separate connection to the store database; any SqlException from
                    // opening it or executing on it becomes status -5.
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        using (SqlCommand cmd = CreateCommand(connection, insertProc, true))
                        {
                            cmd.Parameters.Add(new SqlParameter("@EventTime", eventTime));
                            cmd.Parameters.Add(new SqlParameter("@Machine", machine));
                            cmd.Parameters.Add(new SqlParameter("@Username", username));
                            // A null SID or process session id is sent as DBNull so the procedure
                            // receives SQL NULL; the other values are passed as given.
                            cmd.Parameters.Add(new SqlParameter("@UserSid", (object)userSid ?? DBNull.Value));
                            cmd.Parameters.Add(new SqlParameter("@SessionID", sessionID));
                            cmd.Parameters.Add(new SqlParameter("@Product", product));
                            cmd.Parameters.Add(new SqlParameter("@Category", category));
                            cmd.Parameters.Add(new SqlParameter("@EventID", eventID));
                            cmd.Parameters.Add(new SqlParameter("@ProcessSessionId", (object)processSessionId ?? DBNull.Value));
                            cmd.Parameters.Add(new SqlParameter("@ParameterString", parameterString));
                            SqlParameter param = new SqlParameter("@Status", System.Data.SqlDbType.Int);
                            param.Direction = System.Data.ParameterDirection.Output;
                            cmd.Parameters.Add(param);
                            param = new SqlParameter("@Count", System.Data.SqlDbType.Int);
                            param.Direction = System.Data.ParameterDirection.Output;
                            cmd.Parameters.Add(param);

                            cmd.ExecuteNonQuery();
                            // The store's status replaces 0 here, so any non-zero value it
                            // returns, including -1, sends the event to the spool unless it is -2.
                            SqlHelper.GetValue(cmd, Variables.Status, ref status);
                            SqlHelper.GetValue(cmd, Variables.Count, ref count);
                        }
                    }

                }
            }
            catch (SqlException)
            {
                status = status_DatabaseNotAvailable;
            }


            //-----Audit Store Database Insert end-----//


            if (status != status_Success &&
                status != status_ParametersMismatch)
            {
                // Spooling covers no store (-4), an unreachable store (-5) and any other non-zero
                // store status. The statement inserts the ten values and copies @@ROWCOUNT into
                // the Count variable, which is read back as an output.
                string insertCmd = Build(
                    "INSERT INTO ", typeof(Tables.AuditTrailSpoolEvents), "(",
                    List(Tables.AuditTrailSpoolEvents.EventTime,
                        Tables.AuditTrailSpoolEvents.Machine,
                        Tables.AuditTrailSpoolEvents.Username,
                        Tables.AuditTrailSpoolEvents.UserSid,
                        Tables.AuditTrailSpoolEvents.SessionID,
                        Tables.AuditTrailSpoolEvents.Product,
                        Tables.AuditTrailSpoolEvents.Category,
                        Tables.AuditTrailSpoolEvents.EventID,
                        Tables.AuditTrailSpoolEvents.Parameters,
                        Tables.AuditTrailSpoolEvents.ProcessSessionId), ") VALUES (",
                    List(Variables.EventTime,
                        Variables.Machine,
                        Variables.Username,
                        Variables.UserSid,
                        Variables.SessionID,
                        Variables.Product,
                        Variables.Category,
                        Variables.EventID,
                        Variables.ParameterString,
                        Variables.ProcessSessionId), ")",
                    "SET", Variables.Count, "=@@ROWCOUNT");

                try
                {

                    // The parameter names below must match the Variables members used in the
                    // statement text; since the parameters are named, their order here does not
                    // matter.
                    using (SqlCommand cmd = CreateCommand(insertCmd))
                    {
                        cmd.Parameters.Add(new SqlParameter("@EventTime", eventTime));
                        cmd.Parameters.Add(new SqlParameter("@Machine", machine));
                        cmd.Parameters.Add(new SqlParameter("@Username", username));
                        cmd.Parameters.Add(new SqlParameter("@UserSid", (object)userSid ?? DBNull.Value));
                        cmd.Parameters.Add(new SqlParameter("@SessionID", sessionID));
                        cmd.Parameters.Add(new SqlParameter("@Product", product));
                        cmd.Parameters.Add(new SqlParameter("@Category", category));
                        cmd.Parameters.Add(new SqlParameter("@EventID", eventID));
                        cmd.Parameters.Add(new SqlParameter("@ParameterString", parameterString));
                        cmd.Parameters.Add(new SqlParameter("@ProcessSessionId", (object)processSessionId ?? DBNull.Value));
                        SqlParameter param = new SqlParameter("@Count", System.Data.SqlDbType.Int);
                        param.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(param);

                        // ExecuteAndSend runs the command on the context connection and sends any
                        // results to the caller.
                        SqlContext.Pipe.ExecuteAndSend(cmd);

                        // If the insert reports a count other than 1 without raising an exception,
                        // status keeps the failure code that triggered spooling, for example -5.
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                        if (count == 1)
                        {
                            status = status_EventSpooled;
                        }
                    }
                }
                catch (SqlException)
                {
                    // The event was neither stored nor spooled.
                    status = status_SqlExceptionStatus;
                }
            }
        }

        /// <summary>
        /// The indices follow the order of StoredProcedure's parameters after clientVersion:
        /// eventTime is 0 and processSessionId is 9. Output continues the numbering with 10 and 11,
        /// so both lists must change together.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public DateTime EventTime;
            [InputMapping(1)]
            public string Machine;
            [InputMapping(2)]
            public string Username;
            [InputMapping(3)]
            public byte[] UserSid;
            [InputMapping(4)]
            public Guid SessionID;
            [InputMapping(5)]
            public string Product;
            [InputMapping(6)]
            public string Category;
            [InputMapping(7)]
            public int EventID;
            [InputMapping(8)]
            public string ParameterString;
            [InputMapping(9)]
            public string ProcessSessionId;

            /// <summary>
            /// A struct constructor must assign every field, so each new field needs a parameter
            /// and an assignment here.
            /// </summary>
            public Input(DateTime eventTime, string machine, string username, byte[] userSid, Guid sessionID,
                    string product, string category, int eventID,
                    string parameterString, string processSessionId)
            {
                Product = product;
                Category = category;
                EventTime = eventTime;
                Machine = machine;
                Username = username;
                UserSid = userSid;
                SessionID = sessionID;
                EventID = eventID;
                ParameterString = parameterString;
                ProcessSessionId = processSessionId;
            }
        }

        public struct Output
        {
            [OutputMapping(10, System.Data.SqlDbType.Int)]
            public int Status;
            [OutputMapping(11, System.Data.SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            EventTime,
            [Variable(Direction.Input)]
            Machine,
            [Variable(Direction.Input)]
            Username,
            [Variable(Direction.Input)]
            UserSid,
            [Variable(Direction.Input)]
            SessionID,
            [Variable(Direction.Input)]
            Product,
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Input)]
            ParameterString,
            [Variable(Direction.Input)]
            ProcessSessionId,
            [Variable(Direction.Output)]
            Status,
            [Variable(Direction.Output)]
            Count,

        }
    }
}
