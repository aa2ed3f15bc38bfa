using System;
using System.Data.SqlClient;
using System.Transactions;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Represents a list stored procedure
    /// </summary>
    public class AuditStoreDatabaseCollectorListV2_1 : GatewayStoredProcedure<
        AuditStoreDatabaseCollectorListV2_1,
        AuditStoreDatabaseCollectorListV2_1.Input,
        AuditStoreDatabaseCollectorListV2_1.Output,
        AuditStoreDatabaseCollectorListV2_1.Variables>
    {
        #region Entry

        /// <summary>
        /// Represents a stored procedure
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            // The version check comes first, so an unsupported client never triggers a connection
            // string lookup.
            CheckVersion(clientVersion);

            try
            {
                // Get connection string of audit store database
                string auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                // Open connection
                using (SqlConnection connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();

                    // This calls the inner procedure CollectorListV2_1, which returns two more
                    // columns than CollectorList; the name and Output must change together.
                    using (SqlCommand command = CreateCommand(connection, "CollectorListV2_1", true))
                    {
                        // No parameters are added: the collector list is not filtered, and the
                        // database id is used only to choose the connection.
                        Execute(command);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is converted; a failure outside SQL Server propagates
                // unchanged.
                RaiseError(exception);
            }
        }

        #endregion

        #region Inputs

        /// <summary>
        /// Represents a input structure
        /// </summary>
        public struct Input
        {
            #region Members

            /// <summary>
            /// Audit store database Id of the current database
            /// </summary>
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> class
            /// </summary>
            /// <param name="databaseId">Id of the database to retrieve</param>
            public Input(int databaseId)
            {
                // The database id is the only input; it selects the audit store and is never sent
                // to the inner procedure.
                this.DatabaseId = databaseId;
            }

            #endregion
        }

        #endregion

        #region Outputs

        /// <summary>
        /// Represents an output structure
        /// </summary>
        public struct Output
        {
            #region Members

            /// <summary>
            /// The sid that collector generated in first time start.
            /// </summary>
            [ColumnMapping]
            public byte[] CollectorSid;

            /// <summary>
            /// Name of the machine.
            /// </summary>
            [ColumnMapping]
            public string CollectorName;

            /// <summary>
            /// Ip Address that collector bind to.
            /// </summary>
            [ColumnMapping]
            public string IPAddress;

            /// <summary>
            /// The TCP connection port that collector listen to.
            /// </summary>
            [ColumnMapping]
            public int PortNumber;

            /// <summary>
            /// Update interval in seconds
            /// </summary>
            [ColumnMapping]
            public int UpdateInterval;

            /// <summary>
            /// Startup time of the collector.
            /// </summary>
            [ColumnMapping]
            public DateTime StartupTime;

            /// <summary>
            /// The last time when collector send heartbeat.
            /// </summary>
            [ColumnMapping]
            public DateTime LastUpdateTime;

            /// <summary>
            /// The current time of database.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;

            /// <summary>
            /// Collector state.
            /// </summary>
            [ColumnMapping]
            public CollectorState State;

            /// <summary>
            /// Real state is state + state.description. the real state string = State.ToString() + ": " + StateDescription
            /// </summary>
            [ColumnMapping]
            public string StateDescription;

            /// <summary>
            /// Software release version
            /// </summary>
            [ColumnMapping]
            public string CollectorVersion;

            /// <summary>
            /// Audit store DB schema version
            /// </summary>
            [ColumnMapping]
            public string AuditStoreDBVersion;

            #endregion
        }

        #endregion

        #region Variables

        /// <summary>
        /// Represents variables that maps to SQL stored procedure variables
        /// </summary>
        public enum Variables
        {
            #region Members

            /// <summary>
            /// Id of database to retrieve
            /// </summary>
            [Variable]
            DatabaseId,

            #endregion
        }

        #endregion
    }
}
