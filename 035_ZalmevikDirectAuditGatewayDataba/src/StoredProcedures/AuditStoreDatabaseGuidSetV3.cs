//
// Module Name:
//
//      AuditStoreDatabaseGuidSetV3.cs
//
// Abstract:
//
//      Stored Procedure: AuditStoreDatabaseGuidSetV3
//      Support stored procedure for troubleshooting (2012-02-01 20:26:41)
//

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Common.SqlClr;


    /// --------------------
    /// AuditStoreDatabaseGuidSetV3 stored procedure.
    /// 
    /// Direct minimal translation of the Transact-SQL code:
    /// ------------------------------------------------
    /// 
    /// -- Need grant users execute permission.
    /// CREATE PROCEDURE [dbo].[AuditStoreDatabaseGuidSetV3]
    ///   @ServerName nvarchar(MAX),
    ///   @DatabaseName nvarchar(MAX),
    ///   @AdditionalConnectionParameters nvarchar(MAX),
    ///   @Guid uniqueidentifier,
    ///   @AuditStoreId int
    /// WITH EXECUTE AS OWNER
    /// AS
    /// BEGIN
    ///   DECLARE @InstallationShardGuid uniqueidentifier
    ///   -- Get connection string.
    ///   EXECUTE AuditStoreDatabaseInstallationShardGuidGetV1 @ServerName, @DatabaseName, @AdditionalConnectionParameters, @InstallationShardGuid OUT
    ///   EXECUTE DatabaseGuidSet @Guid
    /// END
    /// 
    /// --------------------
    /// 
    /// -- Support stored procedure for troubleshooting (2012-02-01 20:26:41)
    /// CREATE PROCEDURE [dbo].[DatabaseGuidSet] @Guid uniqueidentifier AS UPDATE PropertySet SET [Guid] = @Guid
    /// GO
    /// 
    /// </summary>
    public partial class AuditStoreDatabaseGuidSetV3 :
        GatewayStoredProcedure<
            AuditStoreDatabaseGuidSetV3,
            AuditStoreDatabaseGuidSetV3.Input,
            AuditStoreDatabaseGuidSetV3.Output,
            AuditStoreDatabaseGuidSetV3.Variables
        >
    {
        /// <summary>
        /// Declared to run as local system while being executable by users. The version and
        /// permission checks below are what stand between a caller and the update.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string clientVersion,
            string server,
            string database,
            string additionalConnectionParameters,
            System.Guid guid,
            int auditStoreId)
        {
            // verify client version
            AuditStoreDatabaseGuidSetV3.CheckVersion(clientVersion);

            // check if current user can manage this AuditStore, if no, throw an UnauthorizedAccessException
            if (!AuditStoreDatabaseGuidSetV3.CanManageAuditStore(auditStoreId))
            {
                // Both checks sit before the try block, so whatever they raise is never caught by
                // the SqlException handler below.
                AuditStoreDatabaseGuidSetV3.RaiseUnauthorizedException(
                    "You have no permission to execute AuditStoreDatabaseGuidSetV3 stored procedure.");
            }
            // auditStoreId is used only for the permission check. It is not passed to
            // DatabaseGuidSet.
            try
            {
                // Get database connection string.
                string connectionString =
                    AuditStoreDatabaseGuidSetV3.GetAuditStoreDatabaseConnectionString(
                        server,
                        database,
                        additionalConnectionParameters);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // DatabaseGuidSet updates PropertySet with no WHERE clause, so every row gets
                    // the new Guid. An empty table changes nothing and raises no error.
                    using (SqlCommand procCommand = AuditStoreDatabaseGuidSetV3.CreateCommand(connection, "DatabaseGuidSet", true))
                    {
                        SqlParameter p1 = new SqlParameter("@Guid", SqlDbType.UniqueIdentifier);
                        p1.Direction = ParameterDirection.Input;
                        // System.Guid is a value type, so a value is always sent, never DBNull.
                        // Guid.Empty is written like any other Guid.
                        p1.Value = guid;
                        procCommand.Parameters.Add(p1);
                        // The affected row count is discarded, so updating zero rows looks the
                        // same as success.
                        procCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is converted. Other exceptions propagate unchanged.
                AuditStoreDatabaseGuidSetV3.RaiseError(exception);
            }
        }
        /// <summary>
        /// Sql Input structure for AuditStoreDatabaseGuidSetV3 stored procedure.
        /// </summary>
        public struct Input
        {
            [InputMappingAttribute(0)]
            public string ServerName;
            [InputMappingAttribute(1)]
            public string DatabaseName;
            [InputMappingAttribute(2)]
            public string AdditionalConnectionParameters;
            /// <summary>
            /// Guid and AuditStoreId continue the order at 3 and 4, after the three connection
            /// inputs.
            /// </summary>
            [InputMapping(3)]
            public System.Guid Guid;
            [InputMapping(4)]
            public int AuditStoreId;
            public Input(
                string server,
                string database,
                string additionalConnectionParameters,
                System.Guid guid,
                int auditStoreId)
            {
                // A struct constructor must assign every field. The assignment order here has no
                // effect.
                this.ServerName = server;
                this.DatabaseName = database;
                this.Guid = guid;
                this.AuditStoreId = auditStoreId;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Each value must equal the matching InputMapping index. All five are inputs, so there is
        /// no Output member.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName = 0,
            [Variable(Direction.Input)]
            DatabaseName = 1,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters = 2,
            [Variable(Direction.Input)]
            Guid = 3,
            [Variable(Direction.Input)]
            AuditStoreId = 4
        };
    }
}
