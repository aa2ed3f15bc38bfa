/*
 * Lists collectors of the audit store database chosen by databaseId by running the CollectorList
 * procedure and handing the command to Execute. The version check runs first, outside the try.
 * Then the connection string is looked up, a connection is opened, and the command is built and
 * run inside using blocks that dispose both on any exit. The Output struct declares ten columns,
 * from CollectorSid to StateDescription.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorList : GatewayStoredProcedure<AuditStoreDatabaseCollectorList, AuditStoreDatabaseCollectorList.Input, AuditStoreDatabaseCollectorList.Output, AuditStoreDatabaseCollectorList.Variables>
    {
        #region SQL CLR Stored Procedure Implementation

        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void  StoredProcedure(string clientVersion, int databaseId)
        {
            CheckVersion(clientVersion);
            try
            {
                string ConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection Connection = new SqlConnection(ConnectionString))
                {
                    Connection.Open();

                    // Unlike CollectorGetV2_1, no output parameters are added here; the result
                    // columns are described by the ColumnMapping fields of Output.
                    using (SqlCommand Command = StoredProcedure<AuditStoreDatabaseCollectorList, Input, Output, Variables>.CreateCommand(Connection, "CollectorList", true))
                    {
                        Execute(Command); 
                    }
                }               
            }
            catch (SqlException exception)
            {
                // Only SqlException is passed to RaiseError; other exceptions propagate.
                RaiseError(exception);
            }
        }
        #endregion
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 DatabaseId;

            public Input(Int32 databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [ColumnMapping]
            public byte[] CollectorSid;

            [ColumnMapping]
            public string CollectorName;

            [ColumnMapping]
            public string IPAddress;

            [ColumnMapping]
            public Int32 PortNumber;

            [ColumnMapping]
            public Int32 UpdateInterval;

            [ColumnMapping]
            public DateTime StartupTime;

            [ColumnMapping]
            public DateTime LastUpdateTime;

            [ColumnMapping]
            public DateTime CurrentTime;

            /// <summary>
            /// Typed as CollectorState, the same type CollectorGetV2_1 uses for its TinyInt state
            /// output.
            /// </summary>
            [ColumnMapping]
            public CollectorState State;

            [ColumnMapping]
            public string StateDescription;
        }
    }
}
