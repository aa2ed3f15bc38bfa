/*
 * Looks up one agent by machine name or IP address and streams the matching row to the caller as a
 * result set. StoredProcedure checks the client version and builds a fixed SELECT. It binds the
 * single name argument as a parameter and sends the results through the SQL CLR pipe. Input,
 * Output and Variables describe that parameter, the returned columns in SELECT order and the
 * variable name to the generic base class.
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
    public class AgentGetByName : AuditDatabaseStoredProcedure<AgentGetByName, AgentGetByName.Input, AgentGetByName.Output, AgentGetByName.Variables>
    {
        /// <summary>Gets the agent information.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="auditMachineName">Name of the audit machine.</param>
        /// 
        /// <history>#8475 Audit gateway service support for Collector Management (Bug) 8/27/2012</history>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, string auditMachineName)
        {
            // The version check comes first, before the query is built or any command is created.
            CheckVersion(clientVersion);

            #region QUERY

            // The one argument is compared with both AuditMachineName and IPAddress, so a caller
            // may pass either form. If several rows match, ORDER BY LastUpdateTime DESC with
            // TOP(1) keeps only the most recently updated one; if none match, an empty result set
            // is sent. GETUTCDATE() adds the server's current UTC time as an extra column.
            string query =
@" SELECT " + "  TOP(1) " +
"[Agent].[AgentSid] , " +
" [Agent].[AuditMachineName] , " +
" [Agent].[IPAddress] , " +
" [Agent].[UpdateInterval] , " +
" [Agent].[StartupTime] , " +
" [Agent].[LastUpdateTime] , " +
@" GETUTCDATE() , " +
" [Agent].[State] , " +
" [Agent].[StateDescription] , " +
" [Agent].[AgentType] , " +
" [Agent].[AgentVersion] , " +
" [Agent].[IsGatewayBased] " +
@"  FROM " +
" [Agent]  WHERE " +
" ([Agent].[AuditMachineName]  =  @AuditMachineName OR " +
"[Agent].[IPAddress]  =  @AuditMachineName)" +
@" ORDER BY " + "[Agent].[LastUpdateTime] DESC";

            #endregion

            using (SqlCommand command = CreateCommand(query))
            {
                // One @AuditMachineName parameter feeds both comparisons in the WHERE clause, and
                // its value is bound rather than concatenated into the SQL text.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@AuditMachineName", typeof(string), auditMachineName)
                });

                // ExecuteAndSend runs the command and forwards its rows straight to the caller;
                // the method itself returns nothing.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public String AuditMachineName;
            public Input(string auditMachineName)
            {
                AuditMachineName = auditMachineName;
            }
        }

        public struct Output
        {
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 0)]
            public byte[] AgentSid;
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
            /// Matches the GETUTCDATE() column, which has no Agent table column behind it, so no
            /// table argument is given.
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
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 12)]
            public bool IsGatewayBased;
        }
        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AuditMachineName
        }
    }
}
