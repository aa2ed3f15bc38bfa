/*
 * Lists the distinct parameter names and types recorded for audit events of one category in a
 * chosen audit store database, narrowed by the eventIds string. After the version and rights
 * checks, SearchHelper turns eventIds into a condition fragment and a list of SqlParameters. The
 * query joins parameters to their events and events to their categories. Before the base class's
 * Execute runs the command, it receives two sets of parameters: those built from Input, which bind
 * the Category variable, and those that came with the event ID fragment.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditEventGetEventParameterInfo : GatewayStoredProcedure<AuditEventGetEventParameterInfo, AuditEventGetEventParameterInfo.Input, AuditEventGetEventParameterInfo.Output, AuditEventGetEventParameterInfo.Variables>
    {
#pragma warning disable 1591
        public struct Input
        {
            [InputMapping(0)]
            public string Category;
            [InputMapping(1)]
            public string EventIds;
            [InputMapping(2)]
            public int AuditDatabaseId;

            public Input(string category, string eventIds, int auditDatabaseId)
            {
                Category = category;
                EventIds = eventIds;
                AuditDatabaseId = auditDatabaseId;
            }
        }
        public struct Output
        {
            [ColumnMapping(typeof(AuditParameter), AuditParameter.Name)]
            public string Name;
            [ColumnMapping(typeof(AuditParameter), AuditParameter.ParameterType)]
            public int Type;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Input)]
            EventIds,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        [SqlProcedure(Name = "AuditEventGetEventParameterInfo")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string category, string eventIds, int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            AccessRight accessRight = new AccessRight("context connection=true");
            // A caller with neither right gets a severity 16 error with state 127 through the
            // pipe, and nothing is queried.
            if (!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {

                const byte error = 127;
                string cmdStr = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", error);
                using (SqlCommand sqlCmd = SqlHelper.CreateCommand(cmdStr))
                {
                    SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                }
                return;
            }

            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // Returns a SQL fragment for the EventID column and adds the values it refers to into
            // sqlParameters, with "eventid" as its naming argument. The fragment and these
            // parameters belong together, and both are used below.
            string eventIdsBitmap = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds, "eventid", ref sqlParameters);
            // The fragment is placed directly after the category comparison with no connective
            // added here. DISTINCT collapses name and type pairs that repeat across many events,
            // and parameters named Role are excluded.
            string sql = StoredProcedure<AuditEventGetEventParameterInfo, Input, Output, Variables>.Build(
            "SELECT", "DISTINCT", AuditParameter.Name, ",", AuditParameter.ParameterType,

            "FROM", typeof(AuditParameter),

            "INNER", "JOIN", typeof(BaseAuditTrailEvent),
            "ON", AuditParameter.AuditEventID, "=", BaseAuditTrailEvent.Id,
           
            "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,

            "WHERE", AuditTrailCategory.Category, "=", Variables.Category, 
                        eventIdsBitmap,
                    "AND", AuditParameter.Name, " <> ", "N'Role'",
                    "AND", AuditParameter.Name, " <> ", "N'role'"//name can be in lower cases according to past binary
            );
            // The data comes from the audit store for auditDatabaseId, not from the context
            // connection used for the rights check.
            string conStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(conStr))
            {
                conn.Open();

                // The finished SQL text is traced on the opened connection before it runs.
                SqlTrace.Trace(conn, "sql = {0}", sql);

                using (SqlCommand cmd = CreateCommand(conn, sql))
                {
                    // Binds the Category variable referenced in the WHERE clause. The event ID
                    // parameters are added next, so every variable in the text has a value before
                    // Execute.
                    cmd.Parameters.AddRange(Parameters(new Input(category, eventIds, auditDatabaseId)));
                    cmd.Parameters.AddRange(sqlParameters.ToArray());
                    Execute(cmd);
                }
            }
        }
#pragma warning restore 1591
    }
}
