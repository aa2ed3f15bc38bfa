//
// Module Name:
//
//      AuditStoreDatabaseInstallationUpdateV1.cs
//
// Abstract:
//
//      Stored Procedure: AuditStoreDatabaseInstallationUpdateV1
//      Support stored procedure for troubleshooting (2012-02-01 20:26:41)
//

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Common.SqlClr;


    /// --------------------
    /// AuditStoreDatabaseInstallationUpdateV1 stored procedure.
    /// 
    /// Direct minimal translation of the Transact-SQL code:
    /// ------------------------------------------------
    /// 
    /// -- Need grant users execute permission.
    /// CREATE PROCEDURE [dbo].[AuditStoreDatabaseInstallationUpdateV1]
    ///   @ServerName nvarchar(MAX),
    ///   @DatabaseName nvarchar(MAX),
    ///   @AdditionalConnectionParameters nvarchar(MAX),
    ///   @InstallationName nvarchar(64)
    /// WITH EXECUTE AS OWNER
    /// AS
    /// BEGIN
    ///   EXECUTE DatabaseInstallationUpdate @InstallationName
    /// END
    /// 
    /// GO
    /// 
    /// </summary>
    public partial class AuditStoreDatabaseInstallationUpdateV1 :
        GatewayStoredProcedure<
            AuditStoreDatabaseInstallationUpdateV1,
            AuditStoreDatabaseInstallationUpdateV1.Input,
            AuditStoreDatabaseInstallationUpdateV1.Output,
            AuditStoreDatabaseInstallationUpdateV1.Variables
        >
    {
        [StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string clientVersion,
            string server,
            string database,
            string additionalConnectionParameters,
            string installationName)
        {
            // verify client version
            AuditStoreDatabaseInstallationUpdateV1.CheckVersion(clientVersion);

            // verify that the caller may manage the audit store of this database
            if (!AuditStoreDatabaseInstallationUpdateV1.CanManageAuditStore(AuditStoreDatabaseInstallationUpdateV1.GetAuditStoreId(server, database)))
            {
                // This is reached only when CanManageAuditStore returns false for the audit store
                // id looked up from server and database.
                AuditStoreDatabaseInstallationUpdateV1.RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseInstallationUpdateV1 stored procedure.");
            }

            // Only SqlException is caught and handed to RaiseError, so any other exception,
            // including one thrown while the connection string is built, leaves this method
            // unhandled; the version and permission checks above sit outside the try and run
            // before any connection is attempted.
            try
            {
                // Get database connection string.
                string connectionString =
                    AuditStoreDatabaseInstallationUpdateV1.GetAuditStoreDatabaseConnectionString(
                        server,
                        database,
                        additionalConnectionParameters);
                // The nested using blocks dispose the command and then the connection even when
                // ExecuteNonQuery throws, so the connection is released before the catch block
                // calls RaiseError.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // The remote procedure receives only the installation name; server, database
                    // and additionalConnectionParameters serve just to build the connection string
                    // that picks the target audit store database.
                    using (SqlCommand procCommand = AuditStoreDatabaseInstallationUpdateV1.CreateCommand(connection, "DatabaseInstallationUpdate", true))
                    {
                        SqlParameter p1 = new SqlParameter("@InstallationName", SqlDbType.NVarChar);
                        p1.Direction = ParameterDirection.Input;
                        p1.Value = installationName;
                        procCommand.Parameters.Add(p1);
                        // The returned row count is discarded, since the procedure reports nothing
                        // back and the Output struct is empty.
                        procCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception)
            {
                AuditStoreDatabaseInstallationUpdateV1.RaiseError(exception);
            }
        }
        /// <summary>
        /// Sql Input structure for AuditStoreDatabaseInstallationUpdateV1 stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The mapping indexes 0 to 3 follow the order of StoredProcedure's parameters after
            /// clientVersion, and the parameter order of the Transact-SQL procedure in the class
            /// comment.
            /// </summary>
            [InputMappingAttribute(0)]
            public string ServerName;
            [InputMappingAttribute(1)]
            public string DatabaseName;
            [InputMappingAttribute(2)]
            public string AdditionalConnectionParameters;
            [InputMappingAttribute(3)]
            public string InstallationName;
            public Input(
                string server,
                string database,
                string additionalConnectionParameters,
                string installationName)
            {
                // Fields are assigned in a different order than they are declared, which has no
                // effect because each field is set exactly once.
                this.ServerName = server;
                this.DatabaseName = database;
                this.InstallationName = installationName;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Each member's numeric value equals the InputMappingAttribute index of the Input field
        /// with the same name, and all four are marked as inputs.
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
            InstallationName = 3
        };
        /// <summary>
        /// Output has no members because this procedure returns no values to the caller.
        /// </summary>
        public struct Output { }
    }
}
