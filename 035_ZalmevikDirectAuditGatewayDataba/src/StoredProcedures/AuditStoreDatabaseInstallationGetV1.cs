//
// Module Name:
//
//      AuditStoreDatabaseInstallationGetV1.cs
//
// Abstract:
//
//      Stored Procedure: AuditStoreDatabaseInstallationGetV1
//      Support stored procedure for troubleshooting (2012-02-01 20:26:41)
//

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Common.SqlClr;


    /// --------------------
    /// AuditStoreDatabaseInstallationGetV1 stored procedure.
    /// 
    /// Direct minimal translation of the Transact-SQL code:
    /// ------------------------------------------------
    /// 
    /// -- Need grant users execute permission.
    /// CREATE PROCEDURE [dbo].[AuditStoreDatabaseInstallationGetV1]
    ///   @ServerName nvarchar(MAX),
    ///   @DatabaseName nvarchar(MAX),
    ///   @AdditionalConnectionParameters nvarchar(MAX),
    ///   @InstallationName nvarchar(64) OUT
    /// WITH EXECUTE AS OWNER
    /// AS
    /// BEGIN
    ///   EXECUTE DatabaseInstallationGet @InstallationName OUT
    /// END
    /// 
    /// GO
    /// 
    /// </summary>
    public class AuditStoreDatabaseInstallationGetV1 :
        GatewayStoredProcedure<
            AuditStoreDatabaseInstallationGetV1,
            AuditStoreDatabaseInstallationGetV1.Input,
            AuditStoreDatabaseInstallationGetV1.Output,
            AuditStoreDatabaseInstallationGetV1.Variables
        >
    {
        /// <summary>
        /// Builds a connection string from the three inputs with the inherited helper, opens a
        /// connection, runs DatabaseInstallationGet there with one output parameter, and copies
        /// that parameter's value into installationName.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string server,
            string database,
            string additionalConnectionParameters,
            out string installationName)
        {
            // The later GetValue call passes installationName by ref, and C# requires a ref
            // argument to be assigned first, so it starts out empty.
            installationName = string.Empty;
            try
            {
                // Get database connection string.
                string connectionString =
                    AuditStoreDatabaseInstallationGetV1.GetAuditStoreDatabaseConnectionString(
                        server,
                        database,
                        additionalConnectionParameters);
                // The using blocks dispose the connection and the command even when Open or
                // ExecuteNonQuery throws.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand procCommand = AuditStoreDatabaseInstallationGetV1.CreateCommand(connection, "DatabaseInstallationGet", true))
                    {
                        // SqlClient needs a size on string output parameters; 64 matches the
                        // nvarchar(64) OUT in the T-SQL and the OutputMapping on the Output
                        // struct, and longer values come back cut to 64 characters.
                        SqlParameter p1 = new SqlParameter("@InstallationName", SqlDbType.NVarChar, 64);
                        p1.Direction = ParameterDirection.Output;
                        procCommand.Parameters.Add(p1);
                        // The output parameter holds its value only after the command has run.
                        procCommand.ExecuteNonQuery();
                        // The value is looked up by Variables.InstallationName (3), so this key
                        // must stay in step with the enum and the Output mapping.
                        SqlHelper.GetValue(procCommand, Variables.InstallationName, ref installationName);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is routed through RaiseError; any other exception type leaves
                // the method unchanged.
                AuditStoreDatabaseInstallationGetV1.RaiseError(exception);
            }
        }
        /// <summary>
        /// Sql Input structure for AuditStoreDatabaseInstallationGetV1 stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Mapping indexes 0 to 2 follow the order of the T-SQL parameters and match the input
            /// values in Variables.
            /// </summary>
            [InputMappingAttribute(0)]
            public string ServerName;
            [InputMappingAttribute(1)]
            public string DatabaseName;
            [InputMappingAttribute(2)]
            public string AdditionalConnectionParameters;
            public Input(
                string server,
                string database,
                string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Sql Output structure for AuditStoreDatabaseInstallationGetV1 stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Index 3 and the NVarChar 64 type repeat the parameter built in StoredProcedure and
            /// the InstallationName value in Variables.
            /// </summary>
            [OutputMappingAttribute(3, System.Data.SqlDbType.NVarChar, 64)]
            public string InstallationName;
        }

        /// <summary>
        /// Each value is the position of a T-SQL parameter, and its attribute marks the direction;
        /// the mapping attributes and the GetValue lookup use these numbers, so renumbering one
        /// means changing all of them.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName = 0,
            [Variable(Direction.Input)]
            DatabaseName = 1,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters = 2,
            [Variable(Direction.Output)]
            InstallationName = 3
        };
    }
}
