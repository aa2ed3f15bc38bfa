/*
 * Moves audit trail events queued in the gateway's AuditTrailSpoolEvents table to the associated
 * audit store database, then deletes the queued rows that were stored. The entry point first
 * counts spooled rows over the context connection and stops if there are none or if no audit store
 * database is associated. It then reads every spooled row and calls the remote AuditTrailEventAdd
 * procedure once per row. The Id of each row whose call returned status 0 is collected into a
 * DELETE ... IN list. Rows that failed stay in the table for a later run, and SQL errors in the
 * upload and delete phases are swallowed rather than reported.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditTrailEventDespool : GatewayStoredProcedure<AuditTrailEventDespool, AuditTrailEventDespool.Input, AuditTrailEventDespool.Output, AuditTrailEventDespool.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditTrailEventDespool")]
        public static void StoredProcedure(String clientVersion)
        {
            int countOfSpooledEvents = 0;
            int storeProcedureStatus = -1;
            // The DELETE text is built once up to the opening parenthesis of its IN list; ids are
            // appended as rows upload, and the closing parenthesis is added just before the delete
            // runs.
            String deleteSql = Build("DELETE FROM ",
                typeof(AuditTrailSpoolEvents), "WHERE",
                AuditTrailSpoolEvents.Id, "IN (");
            // Counts rows stored remotely; it decides both whether a comma precedes the next id
            // and whether the delete runs at all.
            int spoolEventsSuccessfulyUploaded = 0;

            #region Check Pending Event Count
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                String countSql = "SELECT COUNT(*) FROM AuditTrailSpoolEvents";

                using (SqlCommand command = SqlHelper.CreateCommand(connection, countSql))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        reader.Read();

                        // COUNT(*) comes back as an int, so the first column of the single row is
                        // cast directly.
                        countOfSpooledEvents = (int)reader[0];
                    }

                    // With nothing spooled the method returns before any lookup of the audit store
                    // or any remote connection.
                    if (countOfSpooledEvents == 0)
                    {
                        SqlTrace.Trace(connection, "AuditTrailEventDespool: Nothing to despool.");
                        return; //no event in this Store Audit Trail need to despool, done
                    }
                    else
                    {
                        SqlTrace.Trace(connection, "AuditTrailEventDespool: {0} events to despool.", countOfSpooledEvents);//has event in this Store Audit Trail need to despool

                    }
                } 
            }
            #endregion

            // With no associated audit store database (id 0) the method returns silently and the
            // spooled rows remain.
            int auditStoreDBId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (auditStoreDBId == 0)
            {
                return;
            }

            #region Upload Spooled Events
            try
            {
                string auditStoreDBConnectionStr = GetAuditStoreDatabaseConnectionString(auditStoreDBId);
                string auditTrailEventAddSPName = "AuditTrailEventAdd";
                // These ten names are matched by position to the first ten columns of the select
                // below, so their order must match that column list.
                string[] cols = { "@EventTime", "@Machine", "@Username", "@UserSid", "@SessionID", "@Product", "@Category", "@EventID", "@ParameterString", "@ProcessSessionId" };

                using (SqlConnection auditStoreConnection = new SqlConnection(auditStoreDBConnectionStr))
                {
                    auditStoreConnection.Open();

                    using (SqlConnection connection = new SqlConnection("context connection=true"))
                    {
                        connection.Open();

                        // Selects the ten uploaded columns in the same order as cols, followed by
                        // Id as the eleventh column.
                        String selectSql = Build("SELECT ",
                            List(AuditTrailSpoolEvents.EventTime,
                                 AuditTrailSpoolEvents.Machine,
                                 AuditTrailSpoolEvents.Username,
                                 AuditTrailSpoolEvents.UserSid,
                                 AuditTrailSpoolEvents.SessionID,
                                 AuditTrailSpoolEvents.Product,
                                 AuditTrailSpoolEvents.Category,
                                 AuditTrailSpoolEvents.EventID,
                                 AuditTrailSpoolEvents.Parameters,
                                 AuditTrailSpoolEvents.ProcessSessionId,
                                 AuditTrailSpoolEvents.Id),
                            "FROM", typeof(AuditTrailSpoolEvents)
                        );

                        try
                        {
                            // One command to the audit store database is reused for every spooled
                            // row.
                            using (SqlCommand auditStoreCommand = CreateCommand(auditStoreConnection, auditTrailEventAddSPName, true))
                            {
                                SqlCommand selectCommand = SqlHelper.CreateCommand(connection, selectSql);
                                using (SqlDataReader readerQuery = selectCommand.ExecuteReader())
                                {
                                    while (readerQuery.Read())
                                    {
                                        // The parameters are cleared for each row; reusing the
                                        // command without this would add a second set of
                                        // parameters with the same names.
                                        auditStoreCommand.Parameters.Clear();

                                        for (int i = 0; i < cols.Length; i++)
                                        {
                                            auditStoreCommand.Parameters.Add(new SqlParameter(cols[i], readerQuery[i]));
                                        }

                                        // Index 10 equals cols.Length, the position of the Id
                                        // column after the ten event values.
                                        var spoolEventID = (int)readerQuery[cols.Length];

                                        SqlParameter paramStatus = new SqlParameter("@Status", SqlDbType.Int);
                                        paramStatus.Direction = ParameterDirection.Output;
                                        auditStoreCommand.Parameters.Add(paramStatus);
                                        // The remote procedure's @Count output is bound here, but
                                        // its value is never read.
                                        auditStoreCommand.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                                        auditStoreCommand.ExecuteNonQuery();

                                        // Only a status of 0 counts as stored; any other status
                                        // leaves the row in the spool without stopping the loop.
                                        storeProcedureStatus = (int)auditStoreCommand.Parameters["@Status"].Value;
                                        if (storeProcedureStatus == 0)
                                        {
                                            // The post-increment tests the count before this row
                                            // is added, so the first id gets no comma: with ids 5
                                            // and 9 uploaded the text ends in IN (5,9 and the
                                            // later closing parenthesis completes it.
                                            if (spoolEventsSuccessfulyUploaded++ != 0)
                                            {
                                                deleteSql += ',';
                                            }

                                            deleteSql += spoolEventID;
                                        }
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // The error is traced over the gateway connection and rethrown; the
                            // outer handler then swallows it, so rows already uploaded before the
                            // failure are still deleted below.
                            SqlTrace.Trace(connection, "Database error when uploading audit trail event - {0}", new object[] { ex.ToString() });
                            throw;
                        }
                    }
                }//end using (SqlConnection auditStoreConnection = new SqlConnection(auditStoreDBConnectionStr))
            }
            catch (SqlException)
            {
            }
            #endregion

            // Remove the events that were copied
            if (spoolEventsSuccessfulyUploaded > 0)
            {
                try
                {
                    using (SqlConnection connection = new SqlConnection(@"context connection=true"))
                    {
                        connection.Open();
                        // Closes the IN list; it is appended only here, after the upload loop has
                        // ended.
                        deleteSql += ')';

                        using (SqlCommand command = SqlHelper.CreateCommand(connection, deleteSql))
                        {
                            SqlTrace.Trace(connection, "Deleting {0} spooled audit trail events.", new object[] { spoolEventsSuccessfulyUploaded });

                            // A SqlException during this delete is swallowed, so those rows stay
                            // spooled and are uploaded again on a later run.
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (SqlException)
                {
                }
            }
        }
        /// <summary>
        /// The empty Input, Output and Variables types give the base class no mapped values;
        /// clientVersion is the only parameter.
        /// </summary>
        public struct Input { }
        public struct Output { }
        public enum Variables { }
    }
}
