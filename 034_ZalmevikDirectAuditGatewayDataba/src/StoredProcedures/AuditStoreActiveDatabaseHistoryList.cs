namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Tables;

    /// <summary>
    /// List active history of audit store.
    /// </summary>
    public class AuditStoreActiveDatabaseHistoryList : GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryList, AuditStoreActiveDatabaseHistoryList.Input, AuditStoreActiveDatabaseHistoryList.Output, AuditStoreActiveDatabaseHistoryList.Variables>
    {
        /// <summary>
        /// Unlike the other procedures here, only the client version is checked; no permission
        /// check is made before listing.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, int auditStoreId)
        {
            // check version
            CheckVersion(clientVersion);

            // build query string
            string queryString = Build(
                @"SELECT", List(
                    AuditStoreActiveDatabaseHistory.Guid,
                    AuditStoreActiveDatabaseHistory.ActiveTime),
                @"FROM", typeof(AuditStoreActiveDatabaseHistory),
                @"WHERE", AuditStoreActiveDatabaseHistory.AuditStoreId, @"=", Variables.AuditStoreId,
                @"ORDER BY", AuditStoreActiveDatabaseHistory.ActiveTime);

            // execute command
            using (SqlCommand command = CreateCommand(queryString))
            {
                // add parameters
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));

                // execute
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store id
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="auditStoreId">Audit store id</param>
            public Input(int auditStoreId)
            {
                // Bound to the AuditStoreId query variable through InputMapping ordinal 0.
                AuditStoreId = auditStoreId;
            }
        }
        /// <summary>
        /// Output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Guid
            /// </summary>
            [ColumnMapping(typeof(AuditStoreActiveDatabaseHistory), 2)]
            public System.Guid Guid;

            /// <summary>
            /// Active time
            /// </summary>
            [ColumnMapping(typeof(AuditStoreActiveDatabaseHistory), 3)]
            public System.DateTime ActiveTime;
        }

        /// <summary>
        /// AuditStoreId is the only query variable. It is sent as a parameter rather than built
        /// into the SQL text.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId
        }
    }
}
