using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;
using Microsoft.SqlServer.Server;
using static Zalmevik.DirectAudit.Common.SqlClr.SqlHelper;
using System.Security.Principal;
using static Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerDatabaseExists, Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerDatabaseExists.Input, Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerDatabaseExists.Output, Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerDatabaseExists.Variables>;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    /// <summary>
    /// Verify that an audit server database entry is present
    /// </summary>
    public class AuditServerDatabaseExists : ReportingStoredProcedure<AuditServerDatabaseExists, AuditServerDatabaseExists.Input, AuditServerDatabaseExists.Output, AuditServerDatabaseExists.Variables>
    {
        /// <summary>
        /// Variables used to communicate with the SQL parameters
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Both inputs must match for a row to count as present; they take indexes 0 and 1, and
            /// Exists takes 2.
            /// </summary>
            [Variable(Direction.Input)]
            Server,

            [Variable(Direction.Input)]
            Database,

            /// <summary>
            /// Exists is set to 1 or 0 in the SQL and is mapped as a bit, so it comes back as a
            /// Boolean.
            /// </summary>
            [Variable(Direction.Output)]
            Exists
        }

        /// <summary>
        /// Input parameters to the stored procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Name of the audit server
            /// </summary>
            [InputMapping(0)]
            public String Server;

            /// <summary>
            /// Name of the database
            /// </summary>
            [InputMapping(1)]
            public String Database;

            /// <summary>
            /// Field order here is the order in which Parameters binds values to the Server and
            /// Database variables.
            /// </summary>
            public Input(String server, String database)
            {
                Server = server;

                Database = database;
            }
        }

        /// <summary>
        /// Output values from the stored procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// True if the requested audit server database entry is present otherwise false
            /// </summary>
            [OutputMapping(2, System.Data.SqlDbType.Bit)]
            public Boolean Exists;
        } 

        /// <summary>
        /// Verify that an audit server database entry is present
        /// </summary>
        /// <param name="clientVersion">Required client version</param>
        /// <param name="server">Name of the audit server</param>
        /// <param name="database">Name of the database</param>
        /// <param name="exists">True if the requested audit server database entry is present otherwise false</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(String clientVersion, String server, String database, out Boolean exists)
        {
            // Version is checked before anything else, so a rejected client gets no answer about
            // whether the entry exists.
            CheckVersion(clientVersion);

            // Starts as false so the out parameter is assigned before it is passed by ref, and a
            // missing value reads as absent.
            exists = false;

            // Build the SQL
            String sql = Build
            (
                "IF EXISTS(SELECT 1 FROM", typeof(AuditServerDatabase), 
                "WHERE", AuditServerDatabase.Server, "=", Variables.Server, "AND", AuditServerDatabase.Database, "=", Variables.Database, ")",
                "SET", Variables.Exists, "=", "1", 
                "ELSE", "SET", Variables.Exists, "=", "0"
            );

            // Create command
            using (SqlCommand command = CreateCommand(sql))
            {
                // Defaine parameters
                command.Parameters.AddRange
                (
                    Parameters
                    (
                        new Input(server,
                                  database)
                    )
                );

                // Execute the command
                SqlContext.Pipe.ExecuteAndSend(command);

                // Get output
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }
    }
}
