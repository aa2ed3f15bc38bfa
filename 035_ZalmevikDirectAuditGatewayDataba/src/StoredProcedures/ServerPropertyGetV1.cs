//
// Module Name:
//
//      ServerPropertyGetV1.cs
//
// Abstract:
//
//      Stored Procedure: ServerPropertyGetV1
//      Stored procedure to retrieve the value of the specified property for given SQL Server connection
//

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Security.Principal;

    using Common.SqlClr;


    /// --------------------
    /// ServerPropertyGetV1 stored procedure.
    /// 
    /// Minimal translation of the Transact-SQL code:
    /// 
    /// CREATE PROCEDURE [dbo].[ServerPropertyGetV1]
    ///   @ServerName nvarchar(4000),
    ///   @AdditionalConnectionParameters nvarchar(4000),
    ///   @PropertyName nvarchar(4000),
    ///   @Result sql_variant OUT
    /// WITH EXECUTE AS OWNER
    /// AS
    /// BEGIN
    ///   DECLARE @StringToExecute nvarchar(MAX)
    ///   SET @StringToExecute = 'SELECT @ResultOut = [' + @ServerName + '].['
    ///     + @AdditionalConnectionParameters + '].[master].dbo.SERVERPROPERTY(@PropertyNameIn)'
    ///   EXEC sp_executesql @StringToExecute, 
    ///     N'@ResultOut sql_variant OUT, @PropertyNameIn nvarchar(4000)', @Result OUT, @PropertyName
    /// END
    /// 
    /// </summary>
    public class ServerPropertyGetV1 :
        GatewayStoredProcedure<
            ServerPropertyGetV1,
            ServerPropertyGetV1.Input,
            ServerPropertyGetV1.Output,
            ServerPropertyGetV1.Variables>
    {
        /// <summary>
        /// Runs as local system and may be executed by users. Unlike the other procedures, this one
        /// takes no database name.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
        public static void StoredProcedure(
            string clientVersion,
            string server,
            string additionalConnectionParameters,
            string propertyName,
            out object result
            )
        {
            // verify client version
            CheckVersion(clientVersion);
            // null is required for the out parameter and is what is returned if a SqlException is
            // caught.
            result = null;
            try
            {
                // Cannot use GetAuditStoreDatabaseConnectionString since it will query PropertySet table
                string connectionString = GetAuditStoreDatabaseConnectionString(server, null, additionalConnectionParameters);
                // Give a chance for encrypted parameters to be decrypted by GetAuditStoreDatabaseConnectionString.
                // Calling this function with a non existing database to avoid destructive operation and just
                // to decrypt encrypted connection parameters.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // Format inserts only the fixed placeholder, giving "SELECT
                    // SERVERPROPERTY(@property)". The property name itself never enters the SQL
                    // text.
                    using (SqlCommand procCommand = ServerPropertyGetV1.CreateCommand(connection,
                        string.Format(CultureInfo.InvariantCulture, @"SELECT SERVERPROPERTY({0})", "@property")))
                    {
                        // SqlClient infers the parameter type from the .NET type of propertyName.
                        procCommand.Parameters.Add(new SqlParameter("@property", propertyName));
                        // For an unknown property name SERVERPROPERTY returns NULL, which
                        // ExecuteScalar yields as DBNull.Value rather than null. The type of any
                        // other result varies with the property.
                        result = procCommand.ExecuteScalar();
                        SqlTrace.Trace(connection, "ServerPropertyGetV1 result: {0}", result);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }
        /// <summary>
        /// Sql Input structure for ServerPropertyGetV1 stored procedure.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string AdditionalConnectionParameters;
            [InputMapping(2)]
            public string PropertyName;
            public Input(
                string server,
                string additionalConnectionParameters,
                string propertyName)
            {
                this.ServerName = server;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
                this.PropertyName = propertyName;
            }
        }

        /// <summary>
        /// Sql Output structure for ServerPropertyGetV1 stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Variant matches sql_variant, because values of different SQL types come back
            /// depending on the property.
            /// </summary>
            [OutputMappingAttribute(3, System.Data.SqlDbType.Variant)]
            public object Result;
        }

        /// <summary>
        /// No DatabaseName entry exists, so PropertyName is at 2 and the output at 3. These values
        /// must equal the mapping indexes.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName = 0,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters = 1,
            [Variable(Direction.Input)]
            PropertyName = 2,
            [Variable(Direction.Output)]
            Result = 3
        };
    }
}
