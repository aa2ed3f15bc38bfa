/*
 * Lists collectors of the audit store database chosen by databaseId through the CollectorListV2_1
 * procedure, in the same steps as CollectorList: version check, connection string lookup, open,
 * then build and run the command with Execute. Its Output struct holds the same ten columns plus
 * CollectorVersion and AuditStoreDBVersion, twelve in all. These two are the version values
 * CollectorGetV2_1 returns as output parameters for a single collector.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorListV2_1 : GatewayStoredProcedure<AuditStoreDatabaseCollectorListV2_1, AuditStoreDatabaseCollectorListV2_1.Input, AuditStoreDatabaseCollectorListV2_1.Output, AuditStoreDatabaseCollectorListV2_1.Variables>
    {
        #region SQL CLR Stored Procedure Implementation

        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            // Outside the try, so its exceptions bypass the SqlException handler, and nothing is
            // opened yet when it throws.
            CheckVersion(clientVersion);
            try
            {
                string ConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection Connection = new SqlConnection(ConnectionString))
                {
                    Connection.Open();

                    // Only the procedure name and the Output type differ from CollectorList; Input
                    // still carries just DatabaseId at index 0.
                    using (SqlCommand Command = StoredProcedure<AuditStoreDatabaseCollectorListV2_1, Input, Output, Variables>.CreateCommand(Connection, "CollectorListV2_1", true))
                    {
                        Execute(Command);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Other exception types are not caught and propagate.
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

            [ColumnMapping]
            public CollectorState State;

            [ColumnMapping]
            public string StateDescription;

            /// <summary>
            /// These two columns follow StateDescription, and the earlier ten keep the same order
            /// as in CollectorList.
            /// </summary>
            [ColumnMapping]
            public string CollectorVersion;

            [ColumnMapping]
            public string AuditStoreDBVersion;
        }
    }
}
