/*
 * Lists the agents attached to one collector and streams them to the caller. StoredProcedure
 * checks the client version, runs a fixed SELECT filtered by the collector SID parameter and
 * forwards the rows through the SQL CLR pipe. Output lists the returned columns in SELECT order,
 * and Input and Variables describe the one parameter to the generic base class.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentListV2_1 : AuditDatabaseStoredProcedure<AgentListV2_1, AgentListV2_1.Input, AgentListV2_1.Output, AgentListV2_1.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Byte[] collectorSid)
        {
            // Runs first, before the query is built or any command is created.
            CheckVersion(clientVersion);

            #region QUERY

            // Unlike the lookup by name, this returns every matching row and has no ORDER BY, so
            // the row order is not fixed. Rows with IsGatewayBased = 1 are dropped, and the
            // IsGatewayBased column itself is not selected. GETUTCDATE() adds the server's current
            // UTC time to each row.
            string query =
@" SELECT  " +
" [Agent].[AgentSid] , " +
" [Agent].[AuditMachineName] , " +
" [Agent].[IPAddress] , " +
" [Agent].[UpdateInterval] , " +
" [Agent].[StartupTime] , " +
" [Agent].[LastUpdateTime] , " +
@" GETUTCDATE() , " +
" [Agent].[State] , " +
" [Agent].[StateDescription] , " +
" [Agent].[AgentType] , " +
" [Agent].[AgentVersion] " +
@"  FROM " +
" [Agent]  WHERE " +
" [Agent].[CollectorSid]  =  @CollectorSid " +
            // AND [IsGatewayBased] = 0 only query agents which are not gateway-based
            " AND [Agent].[IsGatewayBased] = 0";

            #endregion

            using (SqlCommand command = CreateCommand(query))
            {
                // The collector SID travels as a binary parameter and never appears inside the SQL
                // text.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@CollectorSid", typeof(Byte[]), collectorSid)
                });

                // Rows go directly to the caller; a collector with no non-gateway agents yields an
                // empty result set.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        public struct Input
        {
            [InputMapping(0)]
            public Byte[] CollectorSid;
            public Input(Byte[] collectorSid)
            {
                CollectorSid = collectorSid;
            }
        }
        public struct Output
        {
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 0)]
            public Byte[] AgentSid;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 2)]
            public string AuditMachineName;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 3)]
            public string IPAddress;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 4)]
            public Int32 UpdateInterval;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 5)]
            public DateTime StartupTime;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 6)]
            public DateTime LastUpdateTime;
            /// <summary>
            /// Corresponds to GETUTCDATE(); it has no Agent table column, so no table argument is
            /// given.
            /// </summary>
            [ColumnMapping()]
            public DateTime CurrentTime;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 7)]
            public AgentState State;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 8)]
            public string StateDescription;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 9)]
            public AgentType AgentType;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 11)]
            public string AgentVersion;
        }
        public enum Variables
        {
            /// <summary>
            /// The trailing comma is legal in a C# enum and still leaves a single member,
            /// CollectorSid.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            CollectorSid,
        }
    }
}
