/*
 * Moves spooled audit trail events from the local AuditTrailSpoolEvents table to the associated
 * audit store database, then removes the ones that were accepted. StoredProcedure counts the
 * spooled rows over the context connection and returns early when there are none or no audit store
 * database is associated. It then reads every spooled row and calls AuditTrailEventAdd on the
 * audit store once per row, collecting the Id of each row whose @Status is 0 into a DELETE ... IN
 * (...) statement. A SqlException during upload stops further uploads but is swallowed, so rows
 * already accepted are still deleted locally and the rest stay spooled.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditTrailEventDespool
        : GatewayStoredProcedure
        <AuditTrailEventDespool, AuditTrailEventDespool.Input, AuditTrailEventDespool.Output, AuditTrailEventDespool.Variables>
    {
        /// <summary>
        /// Nothing is returned to the caller. The result shows only in the trace messages and in
        /// which rows remain in the spool table.
        /// </summary>
        [SqlProcedure(Name = "AuditTrailEventDespool")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            int numEvents = 0;
            // Holds the @Status of the most recent AuditTrailEventAdd call.
            int status = -1;

            // Begins a DELETE ... WHERE Id IN ( statement for the spool table. Accepted Ids are
            // appended to it, and the closing parenthesis is added just before it runs.
            string sqlQueryDelete = Build("DELETE FROM ", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents),
                "WHERE", Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.Id, "IN (");
            // Counts accepted events and also decides whether a comma must precede the next Id.
            int numSuccessful = 0;
            // Get the number of spooled events
            string sqlquery = "SELECT COUNT(*) FROM AuditTrailSpoolEvents";
            using (SqlConnection localConn = new SqlConnection("context connection=true"))
            {
                localConn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(localConn, sqlquery))
                {
                    using (SqlDataReader localReader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        localReader.Read();
                        // COUNT(*) always yields exactly one int row, so this read and cast have a
                        // value to work on.
                        numEvents = (int)localReader[0];
                    }
                    if (numEvents == 0)
                    {
                        SqlTrace.Trace(localConn, "AuditTrailEventDespool: Nothing to despool.");
                        return;
                    }
                    SqlTrace.Trace(localConn, "AuditTrailEventDespool: {0} events to despool.", numEvents);
                }
            }


            // With no associated audit store database, the spooled events are left in place for a
            // later run.
            int dbid = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (dbid == 0)
                return;

            try
            {
                string atsConnString = GetAuditStoreDatabaseConnectionString(dbid);

                using (SqlConnection atsConn = new SqlConnection(atsConnString))
                {
                    atsConn.Open();

                    string procName = "AuditTrailEventAdd";
                    // Names for the first ten selected columns, in the same order as the SELECT
                    // below, so column i of each row feeds paramNames[i].
                    var paramNames = new string[] { "@EventTime", "@Machine", "@Username", "@UserSid", "@SessionID", "@Product", "@Category", "@EventID",
                    "@ParameterString", "@ProcessSessionId" };

                    using (SqlCommand cmd = CreateCommand(atsConn, procName, true))
                    {
                        // Copy the events from our local table to the
                        // searchable one
                        using (SqlConnection localConn = new SqlConnection("context connection=true"))
                        {
                            localConn.Open();

                            try
                            {
                                // Id is selected last, at index 10 (paramNames.Length), so it is
                                // read separately and never sent to the audit store.
                                sqlquery = Build("SELECT ", List(
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.EventTime,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.Machine,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.Username,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.UserSid,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.SessionID,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.Product,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.Category,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.EventID,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.Parameters,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.ProcessSessionId,
                                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents.Id),
                                "FROM", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailSpoolEvents));
                                SqlCommand cmdSelect = SqlHelper.CreateCommand(localConn, sqlquery);
                                // Rows are read on the local connection while the inserts run on
                                // the separate audit store connection.
                                SqlDataReader localReader = cmdSelect.ExecuteReader();

                                while (localReader.Read())
                                {
                                    // The same command object is reused for every row, so its
                                    // parameters are rebuilt each time.
                                    cmd.Parameters.Clear();
                                    int i;
                                    for (i = 0; i < paramNames.Length; i++)
                                        cmd.Parameters.Add(new SqlParameter(paramNames[i], localReader[i]));

                                    int localeventid = (int)localReader[paramNames.Length];
                                    SqlParameter spStatus = new SqlParameter("@Status", SqlDbType.Int);
                                    spStatus.Direction = ParameterDirection.Output;
                                    cmd.Parameters.Add(spStatus);
                                    cmd.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                                    cmd.ExecuteNonQuery();

                                    // Only rows with @Status 0 are queued for deletion; rows with
                                    // any other status remain spooled.
                                    status = (int)cmd.Parameters["@Status"].Value;
                                    if (status == 0)
                                    {
                                        // The post-increment sees 0 for the first accepted row, so
                                        // no comma is added. For accepted Ids 5 then 9, the text
                                        // grows to "IN (5" and then "IN (5,9".
                                        if (numSuccessful++ != 0)
                                            sqlQueryDelete += ",";
                                        sqlQueryDelete += localeventid.ToString();
                                    }
                                }
                            }
                            catch (SqlException e)
                            {
                                // Traced on the local connection and then rethrown, so the outer
                                // handler ends the upload loop. Ids already collected are still
                                // deleted below.
                                SqlTrace.Trace(localConn, "Database error when uploading audit trail event - {0}", e.ToString());
                                throw;
                            }
                        }
                    }
                }
            }
            catch (SqlException)
            {
                // Exceptions are expected when communicating with a
                // disassociated gateway.
                //
                // However, assume that the gateway is disassociated
                // only for the first event that fails.
                //
                // Don't attempt to upload any further events.
            }

            // If we succeeded in uploading some events,
            // delete them from the local table
            if (numSuccessful > 0)
            {
                try
                {
                    using (SqlConnection localConn = new SqlConnection("context connection=true"))
                    {
                        localConn.Open();
                        // Closes the list, giving for example "IN (5,9)", which matches exactly
                        // the rows the audit store accepted.
                        sqlQueryDelete += ")";
                        using (SqlCommand cmd = SqlHelper.CreateCommand(localConn, sqlQueryDelete))
                        {
                            SqlTrace.Trace(localConn, "Deleting {0} spooled audit trail events.", numSuccessful);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (SqlException)
                {
                    // Exceptions are expected when communicating with a
                    // disassociated gateway
                }
            }
        }
    }
}
