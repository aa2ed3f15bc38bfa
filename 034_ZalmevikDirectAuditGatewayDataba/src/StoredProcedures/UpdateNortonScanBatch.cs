/*
 * Two gateway procedures that return an execute-as account string read from an audit store
 * database, given its server, database name and extra connection parameters. Both build a
 * connection string from those three values and open that database directly. The first reads an
 * extended property with a plain query; the second calls the database's ExecuteAsServiceAccountGet
 * procedure and reads its output parameter. Neither checks a client version. In both, a SQL error
 * is passed to the shared error handler and the output is left null.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreExecuteAsServiceAccountGetV1 : GatewayStoredProcedure<AuditStoreExecuteAsServiceAccountGetV1, AuditStoreExecuteAsServiceAccountGetV1.Input, AuditStoreExecuteAsServiceAccountGetV1.Output, AuditStoreExecuteAsServiceAccountGetV1.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            ExecuteAs,
        }

        /// <summary>
        /// The InputMapping indexes 0 to 2 follow the positions of ServerName, DatabaseName and
        /// AdditionalConnectionParameters in Variables, and the Output mapping below uses the
        /// position of ExecuteAs, which is 3.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The size is nvarchar(128), matching the CONVERT in the query, so the value read fits
            /// the mapped output.
            /// </summary>
            [OutputMapping((int)Variables.ExecuteAs, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String server,
            String database, 
            String additionalConnectionParameters, 
            out string executeAs)
        {
            // C# requires the out parameter to be set on every path. Assigning null first covers
            // the catch branch, which leaves it null.
            executeAs = null;
            try
            {
                string connString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    connection.Open();

                    // The property name is a fixed literal formatted into the text, not caller
                    // input. The query does not filter by object, so ExecuteScalar returns the
                    // first row's value if several objects carry the property, and null when none
                    // does.
                    string commandText = String.Format("SELECT CONVERT(NVARCHAR(128), value) FROM sys.extended_properties WHERE name = '{0}'", "Zalmevik.Database.StoredProcedures.ServiceAccount");
                    using (SqlCommand cmd = CreateCommand(connection, commandText))
                    {
                        executeAs = (String)cmd.ExecuteScalar();
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }

    public class AuditStoreExecuteAsServiceAccountGetV2 : GatewayStoredProcedure<AuditStoreExecuteAsServiceAccountGetV2, AuditStoreExecuteAsServiceAccountGetV2.Input, AuditStoreExecuteAsServiceAccountGetV2.Output, AuditStoreExecuteAsServiceAccountGetV2.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            ExecuteAs,
        }

        /// <summary>
        /// The mappings match V1, so both versions take the same three inputs in the same order.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.ExecuteAs, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String server,
            String database,
            String additionalConnectionParameters,
            out string executeAs)
        {
            // The value is set first for the same reason as in V1, so the error path returns null.
            executeAs = null;
            try
            {
                string connString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    connection.Open();

                    using (SqlCommand cmd = CreateCommand(connection, "ExecuteAsServiceAccountGet", true))
                    {
                        // Size 128 matches the nvarchar(128) declared in the Output mapping for
                        // ExecuteAs.
                        SqlParameter parameter = new SqlParameter("@ExecuteAs", SqlDbType.NVarChar, 128);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);
                        cmd.ExecuteNonQuery();
                        // The value is read after ExecuteNonQuery because output parameters are
                        // filled only once the command has run. The helper looks it up through the
                        // ExecuteAs variable.
                        SqlHelper.GetValue(cmd, Variables.ExecuteAs, ref executeAs);
                    }
                    
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
