//
// Module Name:
//
//      AuditStoreDatabaseGuidGetV1.cs
//
// Abstract:
//
//      Stored Procedure: AuditStoreDatabaseGuidGetV1
//      Support stored procedure for troubleshooting (2012-02-01 20:26:41)
//

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Common.SqlClr;


    /// --------------------
    /// AuditStoreDatabaseGuidGetV1 stored procedure.
    /// 
    /// Direct minimal translation of the Transact-SQL code:
    /// ------------------------------------------------
    /// 
    /// -- Need grant users execute permission.
    /// CREATE PROCEDURE [dbo].[AuditStoreDatabaseGuidGetV1]
    ///   @ServerName nvarchar(MAX),
    ///   @DatabaseName nvarchar(MAX),
    ///   @AdditionalConnectionParameters nvarchar(MAX),
    ///   @Guid uniqueidentifier OUT
    /// WITH EXECUTE AS OWNER
    /// AS
    /// BEGIN
    ///   DECLARE @InstallationShardGuid uniqueidentifier
    ///   -- Get connection string.
    ///   EXECUTE AuditStoreDatabaseInstallationShardGuidGetV1 @ServerName, @DatabaseName, @AdditionalConnectionParameters, @InstallationShardGuid OUT
    ///   EXECUTE DatabaseGuidGet @Guid OUT
    /// END
    /// 
    /// --------------------
    /// 
    /// -- Support stored procedure for troubleshooting (2012-02-01 20:26:41)
    /// CREATE PROCEDURE [dbo].[DatabaseGuidGet] @Guid uniqueidentifier OUT AS 
    ///     SELECT @Guid = [Guid] FROM PropertySet
    /// GO
    /// 
    /// </summary>
    public class AuditStoreDatabaseGuidGetV1 :
        GatewayStoredProcedure<
            AuditStoreDatabaseGuidGetV1,
            AuditStoreDatabaseGuidGetV1.Input,
            AuditStoreDatabaseGuidGetV1.Output,
            AuditStoreDatabaseGuidGetV1.Variables
        >
    {
        /// <summary>
        /// The attribute declares that this runs as local system and may be executed by users, so
        /// callers reach it without holding rights on the audit store database.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string server,
            string database,
            string additionalConnectionParameters,
            out System.Guid guid)
        {
            // An out parameter must be assigned on every path, including the catch path that only
            // calls RaiseError, so Guid.Empty is what remains if the lookup fails there.
            guid = System.Guid.Empty;
            try
            {
                // Get database connection string.
                string connectionString =
                    AuditStoreDatabaseGuidGetV1.GetAuditStoreDatabaseConnectionString(
                        server,
                        database,
                        additionalConnectionParameters);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // DatabaseGuidGet runs in the target database and selects Guid from
                    // PropertySet.
                    using (SqlCommand procCommand = AuditStoreDatabaseGuidGetV1.CreateCommand(connection, "DatabaseGuidGet", true))
                    {
                        // The name must match @Guid in DatabaseGuidGet, and the direction must be
                        // Output or the value is never returned.
                        SqlParameter p1 = new SqlParameter("@Guid", SqlDbType.UniqueIdentifier);
                        p1.Direction = ParameterDirection.Output;
                        procCommand.Parameters.Add(p1);
                        procCommand.ExecuteNonQuery();
                        // With an empty PropertySet the procedure leaves @Guid NULL. With several
                        // rows the SELECT assigns from each in turn, so which value is returned is
                        // not defined.
                        SqlHelper.GetValue(procCommand, Variables.Guid, out guid);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is handed to RaiseError; any other exception leaves this
                // method unchanged.
                AuditStoreDatabaseGuidGetV1.RaiseError(exception);
            }
        }
        /// <summary>
        /// Sql Input structure for AuditStoreDatabaseGuidGetV1 stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Indexes 0 to 2 follow the parameter order of the T-SQL signature and equal the
            /// Variables values.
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
        /// Sql Output structure for AuditStoreDatabaseGuidGetV1 stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Index 3 comes after the three inputs and must equal Variables.Guid.
            /// </summary>
            [OutputMappingAttribute(3, System.Data.SqlDbType.UniqueIdentifier)]
            public System.Guid Guid;
        }

        /// <summary>
        /// These values must stay equal to the InputMapping and OutputMapping indexes. Renumbering
        /// one without the other misaligns the parameters.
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
            Guid = 3
        };
    }
}
