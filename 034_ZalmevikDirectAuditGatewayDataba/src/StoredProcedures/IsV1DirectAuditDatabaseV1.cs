/*
 * Reports whether a target server and database carry exactly one extended property named
 * serviceConnectionPoint, by opening a separate connection to that database. The inputs and the
 * output bit are each described twice and must agree: fields of Input and Output carry mapping
 * attributes whose integer indexes come from Variables, and the Variables members carry the
 * direction. StoredProcedure builds a connection string from the caller's three values, counts the
 * matching properties and sets the out flag. SQL errors are handed to RaiseError.
 */
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Querying direct audit information from a database server other than database of the currently opened connection.
    /// </summary>
    public class IsV1DirectAuditDatabaseV1 : GatewayStoredProcedure<IsV1DirectAuditDatabaseV1, IsV1DirectAuditDatabaseV1.Input, IsV1DirectAuditDatabaseV1.Output, IsV1DirectAuditDatabaseV1.Variables>
    {
        /// <summary>
        /// Each field is bound to a procedure variable by its Variables index, and the constructor
        /// fills all three in one call.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The index is the enum member cast to int, so reordering Variables changes which
            /// variable every mapped field points at.
            /// </summary>
            [InputMapping((int) Variables.ServerName)]
            public string ServerName;

            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;

            [InputMapping((int)Variables.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {      
            /// <summary>
            /// The flag goes out as a SQL bit, matching the bool out parameter of StoredProcedure.
            /// </summary>
            [OutputMapping((int)Variables.Result, SqlDbType.Bit)]
            public bool Result;
        }

        /// <summary>
        /// Member order fixes the integer indexes used by the mapping attributes, and Result is the
        /// only Output member.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            Result
        }

        /// <summary>
        /// Look for any property with name serviceConnectionPoint. This is the specific property that indicates it's V1 database
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="additionalConnectionParameters"></param>
        /// <param name="result"></param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out bool result)
        {
            // Default to false
            result = false;

            try
            {
                // The string is built from caller-supplied parts, so the query runs against
                // whatever server and database were named, not the one hosting this procedure.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // The property name is a fixed literal, so the formatting adds no caller text
                    // to the SQL.
                    string selectStatement = string.Format("SELECT COUNT(value) FROM sys.extended_properties WHERE name = '{0}'", "serviceConnectionPoint");

                    using (SqlCommand command = CreateCommand(connection, selectStatement))
                    {
                        // COUNT returns an int and yields 0 when nothing matches, so the unboxing
                        // cast never sees null.
                        int count = (int)command.ExecuteScalar();
                        // Only exactly one match counts: 0 gives false, 1 gives true, 2 gives
                        // false.
                        result = (count == 1);
                    }
                }
            }
            catch (SqlException e)
            {
                // The flag is assigned only after the count succeeds, so a failed open or query
                // leaves it false.
                RaiseError(e);
            }
        }
    }
}
