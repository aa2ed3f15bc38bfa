//
// Module Name:
//
//      AuditStoreDatabaseIsV1DirectAuditDatabaseV1.cs
//
// Abstract:
//
//      Stored Procedure: AuditStoreDatabaseIsV1DirectAuditDatabaseV1
//      Support stored procedure for troubleshooting (2012-02-01 20:26:41)
//

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Common.SqlClr;


    /// --------------------
    /// AuditStoreDatabaseIsV1DirectAuditDatabaseV1 stored procedure.
    /// 
    /// Direct minimal translation of the Transact-SQL code:
    /// ------------------------------------------------
    /// 
    /// -- Need grant users execute permission.
    /// CREATE PROCEDURE [dbo].[AuditStoreDatabaseIsV1DirectAuditDatabaseV1]
    ///   @ServerName nvarchar(MAX),
    ///   @DatabaseName nvarchar(MAX),
    ///   @AdditionalConnectionParameters nvarchar(MAX),
    ///   @Result bit OUT
    /// WITH EXECUTE AS OWNER
    /// AS
    /// BEGIN
    ///   DECLARE @InstallationShardGuid uniqueidentifier
    ///   -- Get connection string.
    ///   EXECUTE AuditStoreDatabaseInstallationShardGuidGetV1 @ServerName, @DatabaseName, @AdditionalConnectionParameters, @InstallationShardGuid OUT
    ///   EXECUTE IsV1DirectAuditDatabase @Result OUT
    /// END
    /// 
    /// --------------------
    /// 
    /// -- Support stored procedure for troubleshooting (2012-02-01 20:26:41)
    /// CREATE PROCEDURE [dbo].[IsV1DirectAuditDatabase] @Result bit OUT AS 
    ///     if (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'DatabaseVersion')
    ///         or EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'AttributeDescription'))
    ///         SET @Result = 1 ELSE SET @Result = 0
    /// GO
    /// 
    /// </summary>
    public class AuditStoreDatabaseIsV1DirectAuditDatabaseV1 :
        GatewayStoredProcedure<
            AuditStoreDatabaseIsV1DirectAuditDatabaseV1,
            AuditStoreDatabaseIsV1DirectAuditDatabaseV1.Input,
            AuditStoreDatabaseIsV1DirectAuditDatabaseV1.Output,
            AuditStoreDatabaseIsV1DirectAuditDatabaseV1.Variables
        >
    {
        /// <summary>
        /// Runs as local system and may be executed by users. The result reports only whether
        /// certain tables exist.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string server,
            string database,
            string additionalConnectionParameters,
            out bool result)
        {
            // false is both the required initial value of the out parameter and the result left
            // when a SqlException is caught.
            result = false;
            try
            {
                // Get database connection string.
                string connectionString =
                    AuditStoreDatabaseIsV1DirectAuditDatabaseV1.GetAuditStoreDatabaseConnectionString(
                        server,
                        database,
                        additionalConnectionParameters);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // IsV1DirectAuditDatabase sets @Result to 1 when a table named DatabaseVersion
                    // or AttributeDescription exists, and to 0 otherwise. The name is matched in
                    // any schema.
                    using (SqlCommand procCommand = AuditStoreDatabaseIsV1DirectAuditDatabaseV1.CreateCommand(connection, "IsV1DirectAuditDatabase", true))
                    {
                        // A Bit output maps to bool. INFORMATION_SCHEMA lists only the tables the
                        // connecting login may see, so too few rights can yield 0.
                        SqlParameter p1 = new SqlParameter("@Result", SqlDbType.Bit);
                        p1.Direction = ParameterDirection.Output;
                        procCommand.Parameters.Add(p1);
                        procCommand.ExecuteNonQuery();
                        // Both branches of the procedure set @Result, so a NULL output is not
                        // expected here.
                        SqlHelper.GetValue(procCommand, Variables.Result, out result);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is converted. Other exceptions pass through.
                AuditStoreDatabaseIsV1DirectAuditDatabaseV1.RaiseError(exception);
            }
        }
        /// <summary>
        /// Sql Input structure for AuditStoreDatabaseIsV1DirectAuditDatabaseV1 stored procedure.
        /// </summary>
        public struct Input
        {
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
        /// Sql Output structure for AuditStoreDatabaseIsV1DirectAuditDatabaseV1 stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Index 3 after the three inputs, equal to Variables.Result.
            /// </summary>
            [OutputMappingAttribute(3, System.Data.SqlDbType.Bit)]
            public bool Result;
        }

        /// <summary>
        /// Values must equal the InputMapping and OutputMapping indexes.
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
            Result = 3
        };
    }
}
