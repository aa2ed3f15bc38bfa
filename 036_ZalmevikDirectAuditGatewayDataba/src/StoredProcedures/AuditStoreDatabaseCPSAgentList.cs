/*
 * Runs the CPSAgentList procedure on the audit store database chosen by databaseId, passing the
 * collector SID as an extra parameter, and hands the command to Execute. The steps match the other
 * list procedures: version check, connection string lookup, open, build the command, run it. The
 * using blocks dispose the command and then the connection even when a step throws. The Output
 * struct lists eight agent columns, ending with the AgentType value.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCPSAgentList : GatewayStoredProcedure<AuditStoreDatabaseCPSAgentList, AuditStoreDatabaseCPSAgentList.Input, AuditStoreDatabaseCPSAgentList.Output, AuditStoreDatabaseCPSAgentList.Variables>
    {
        #region SQL CLR Stored Procedure Implementation

        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] collectorSid)
        {
            CheckVersion(clientVersion);
            try
            {
                string ConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection Connection = new SqlConnection(ConnectionString))
                {
                    Connection.Open();

                    using (SqlCommand Command = StoredProcedure<AuditStoreDatabaseCPSAgentList, Input, Output, Variables>.CreateCommand(Connection, "CPSAgentList", true))
                    {
                        // @CollectorSid is added by hand after CreateCommand, so its name must
                        // match the procedure's parameter; Variables and Input describe the same
                        // value at position 1.
                        Command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        Execute(Command);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException goes to RaiseError; other exception types propagate.
                RaiseError(exception);
            }
        }
        #endregion
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Input)]
            CollectorSid,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 DatabaseId;

            /// <summary>
            /// Index 1 follows DatabaseId at 0, matching the order of the Variables enum.
            /// </summary>
            [InputMapping(1)]
            public byte[] CollectorSid;

            public Input(Int32 databaseId, byte[]  collectorSid)
            {
                DatabaseId = databaseId;
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [ColumnMapping]
            public byte[] AgentSid;

            [ColumnMapping]
            public string AuditMachineName;

            [ColumnMapping]
            public string IPAddress;

            [ColumnMapping]
            public Int32 UpdateInterval;

            [ColumnMapping]
            public DateTime StartupTime;

            [ColumnMapping]
            public DateTime LastUpdateTime;

            [ColumnMapping]
            public DateTime CurrentTime;

            [ColumnMapping]
            public AgentType AgentType;
        }
    }
}
