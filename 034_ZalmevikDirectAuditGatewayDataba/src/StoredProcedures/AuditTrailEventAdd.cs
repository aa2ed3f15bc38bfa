/*
 * Records one audit trail event by calling the AuditTrailEventAdd procedure in the audit store
 * database tied to this audit server. When that store cannot take the event, it writes the event
 * into the local AuditTrailSpoolEvents table instead. AuditTrailEventUtil resolves which store
 * database to use, and an id of 0 means none, which skips the remote call. The result comes back
 * through status and count: status starts at success, may be replaced by the store procedure's own
 * @Status, and is then rewritten by the spool step. Input, Output and Variables give the ten
 * inputs and two outputs fixed indices and are passed as type arguments to GatewayStoredProcedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Adds an Audit Trail event to the database.
    /// </summary>
    public class AuditTrailEventAdd : GatewayStoredProcedure<
        AuditTrailEventAdd, 
        AuditTrailEventAdd.Input,
        AuditTrailEventAdd.Output,
        AuditTrailEventAdd.Variables>
    {
        const int status_Success                 =  0;  // Success
        const int status_UndefinedEvent          = -1;  // Event not defined in Audit Server database, or no possible switch values
        const int status_ParametersMismatch      = -2;  // Event cannot be spooled because it cannot accept same parameters
        const int status_SqlExceptionStatus      = -3;  // Spooling failed because of SQLException
        const int status_NoAuditStore            = -4;  // Cannot associate Audit server with Audit store database
        const int status_DatabaseNotAvailable    = -5;  // Store database was not available
        const int status_EventSpooled            = -6;  // Inserting of existing event failed, so it was written into spool table

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            DateTime eventTime, 
            string machine, 
            string username, 
            [SqlFacet(IsFixedLength = true, MaxSize = 85, IsNullable = true)] byte[] userSid, 
            [SqlFacet(IsNullable = true)] Guid sessionID,
            string product, 
            string category, 
            int eventID, 
            string parameterString,
            string processSessionId,
            out int status,
            out int count)
        {
            CheckVersion(clientVersion);

            // Both outputs get defined starting values, and count stays 0 unless a database step
            // reports a row count.
            status = status_Success;
            count = 0;

            // A store database id of 0 means no audit store matched this server, by subnet or by
            // site. The lookup rethrows its failures as a plain Exception, and because this call
            // sits outside the try below, such an exception leaves the procedure instead of
            // leading to spooling.
            int storeDatabaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (storeDatabaseId == 0)
            {
                status = status_NoAuditStore;
            }

            try
            {
                // Only a resolved store database is contacted. With status already -4, the remote
                // call is skipped and control goes straight to the spooling step.
                if (status == status_Success)
                //Ok, all is well, spool the event
                {
                    string storeDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(storeDatabaseId);
                    string queryText = "AuditTrailEventAdd";

                    // A separate connection is opened to the store database because the event is
                    // written there, not into the database this procedure runs in. The using
                    // blocks close it even when the call throws.
                    using (SqlConnection connection = new SqlConnection(storeDatabaseConnectionString))
                    {
                        connection.Open();
                        using (SqlCommand command = CreateCommand(connection, queryText, true))
                        {
                            command.Parameters.Add(new SqlParameter("@EventTime", eventTime));
                            command.Parameters.Add(new SqlParameter("@Machine", machine));
                            command.Parameters.Add(new SqlParameter("@Username", username));
                            // DBNull.Value is what ADO.NET sends as SQL NULL, so a missing SID or
                            // process session id reaches the store as NULL. The other arguments
                            // are passed as given.
                            command.Parameters.Add(new SqlParameter("@UserSid", userSid ?? (object) DBNull.Value));
                            command.Parameters.Add(new SqlParameter("@SessionID", sessionID));
                            command.Parameters.Add(new SqlParameter("@Product", product));
                            command.Parameters.Add(new SqlParameter("@Category", category));
                            command.Parameters.Add(new SqlParameter("@EventID", eventID));
                            command.Parameters.Add(new SqlParameter("@ProcessSessionId", processSessionId ?? (object)DBNull.Value));
                            command.Parameters.Add(new SqlParameter("@ParameterString", parameterString));
                            // @Status and @Count are output parameters, read back after execution
                            // to replace the local status and count.
                            SqlParameter returnStatusParam = new SqlParameter("@Status", SqlDbType.Int);
                            returnStatusParam.Direction = ParameterDirection.Output;
                            command.Parameters.Add(returnStatusParam);
                            SqlParameter returnCountParam = new SqlParameter("@Count", SqlDbType.Int);
                            returnCountParam.Direction = ParameterDirection.Output;
                            command.Parameters.Add(returnCountParam);

                            command.ExecuteNonQuery();

                            // Whatever the store procedure returns becomes the result. A @Status
                            // of 0 ends the method here, -2 also ends it without spooling, and any
                            // other value sends the event to the spool table below.
                            SqlHelper.GetValue<int>(command, Variables.Status, ref status);
                            SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                        }
                    }
                }
            }
            catch (SqlException)
            {
                // Any SqlException from opening the connection or running the procedure is treated
                // as the store being unreachable, which makes the event eligible for spooling.
                status = status_DatabaseNotAvailable;
            }

            // Spooling runs for every non-zero status except ParametersMismatch. For example, a
            // store id of 0 gives -4 and the event is inserted locally, as does -5 after a
            // SqlException or any other failure code the store procedure returns.
            if ((status != status_Success)
                && (status != status_ParametersMismatch))
            {
                // Spool event into this database
                string queryText = Build
                (
                    "INSERT INTO ",    typeof(Tables.AuditTrailSpoolEvents),
                    "(",               List
                                       (
                                            Tables.AuditTrailSpoolEvents.EventTime,
                                            Tables.AuditTrailSpoolEvents.Machine,
                                            Tables.AuditTrailSpoolEvents.Username,
                                            Tables.AuditTrailSpoolEvents.UserSid,
                                            Tables.AuditTrailSpoolEvents.SessionID,
                                            Tables.AuditTrailSpoolEvents.Product,
                                            Tables.AuditTrailSpoolEvents.Category,
                                            Tables.AuditTrailSpoolEvents.EventID,
                                            Tables.AuditTrailSpoolEvents.Parameters,
                                            Tables.AuditTrailSpoolEvents.ProcessSessionId
                                       ),
                    ") VALUES (",      List
                                       (
                                            Variables.EventTime,
                                            Variables.Machine,
                                            Variables.Username,
                                            Variables.UserSid,
                                            Variables.SessionID,
                                            Variables.Product,
                                            Variables.Category,
                                            Variables.EventID,
                                            Variables.ParameterString,
                                            Variables.ProcessSessionId
                                       ),   ")",
                    "SET",              Variables.Count, "=@@ROWCOUNT"
                );

                // The INSERT pairs columns and values by position, so the two lists above must
                // keep the same order. The trailing SET stores @@ROWCOUNT in the count variable,
                // which is 1 when the row went in.
                try
                {
                    // This command is created without the store connection and runs through
                    // SqlContext.Pipe, so the insert goes to the database this procedure is
                    // executing in.
                    using (SqlCommand command = CreateCommand(queryText))
                    {
                       
                        command.Parameters.Add(new SqlParameter("@EventTime", eventTime));
                        command.Parameters.Add(new SqlParameter("@Machine", machine));
                        command.Parameters.Add(new SqlParameter("@Username", username));
                        command.Parameters.Add(new SqlParameter("@UserSid", userSid ?? (object)DBNull.Value));
                        command.Parameters.Add(new SqlParameter("@SessionID", sessionID));
                        command.Parameters.Add(new SqlParameter("@Product", product));
                        command.Parameters.Add(new SqlParameter("@Category", category));
                        command.Parameters.Add(new SqlParameter("@EventID", eventID));
                        command.Parameters.Add(new SqlParameter("@ParameterString", parameterString));
                        command.Parameters.Add(new SqlParameter("@ProcessSessionId", processSessionId ?? (object)DBNull.Value));
                        SqlParameter returnCountParam = new SqlParameter("@Count", SqlDbType.Int);
                        returnCountParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(returnCountParam);

                        // ExecuteAndSend also forwards any results of the batch to the caller of
                        // this procedure.
                        SqlContext.Pipe.ExecuteAndSend(command);

                        SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                        // Only a single inserted row turns the status into EventSpooled. If count
                        // is anything else, the earlier failure status, such as -5, stays as the
                        // result.
                        if (count == 1)
                        {
                            status = status_EventSpooled;
                        }
                    }
                }
                catch (SqlException)
                {
                    // A failed spool insert overwrites the earlier status with -3, so the caller
                    // sees the spool failure rather than the store failure that led to it.
                    status = status_SqlExceptionStatus;
                }
            }
        }

        /// <summary>
        /// Indices 0 to 9 follow the order of the procedure's parameters after clientVersion and
        /// match the Variables values of the same names.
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
        }

        /// <summary>
        /// Status and Count take indices 10 and 11, directly after the inputs, matching the two out
        /// parameters.
        /// </summary>
        public struct Output
        {
            [OutputMapping(10, SqlDbType.Int)]
            public int Status;
            [OutputMapping(11, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Each value equals the mapping index of the Input or Output field of the same name. The
        /// spool INSERT above uses these members for its values and its count variable.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            EventTime = 0,
            [Variable(Direction.Input)]
            Machine = 1,
            [Variable(Direction.Input)]
            Username = 2,
            [Variable(Direction.Input)]
            UserSid = 3,
            [Variable(Direction.Input)]
            SessionID = 4,
            [Variable(Direction.Input)]
            Product = 5,
            [Variable(Direction.Input)]
            Category = 6,
            [Variable(Direction.Input)]
            EventID = 7,
            [Variable(Direction.Input)]
            ParameterString = 8,
            [Variable(Direction.Input)]
            ProcessSessionId = 9,
            [Variable(Direction.Output)]
            Status = 10,
            [Variable(Direction.Output)]
            Count = 11
        }
    }
}
