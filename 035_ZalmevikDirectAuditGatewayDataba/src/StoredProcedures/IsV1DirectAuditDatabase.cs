/*
 * Checks whether one server and database pair holds exactly one extended property named
 * serviceConnectionPoint, and returns the answer through an out bool. The Input, Output and
 * Variables types list the same three parameters in the same order for the GatewayStoredProcedure
 * base: server at 0, database at 1 and result at 2.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete]
    public class IsV1DirectAuditDatabase : GatewayStoredProcedure<IsV1DirectAuditDatabase, IsV1DirectAuditDatabase.Input, IsV1DirectAuditDatabase.Output, IsV1DirectAuditDatabase.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, out bool result)
        {
            // Set before the try, so any path that does not reach the comparison below, including
            // a caught SqlException, leaves the answer false.
            result = false;
            try
            {
                string auditStoreConnectionString = GetAuditStoreDatabaseConnectionString(server,
                    database, null);
                using (SqlConnection connection = new SqlConnection(auditStoreConnectionString))
                {
                    connection.Open();
                    
                    // The property name is a fixed literal, so no caller value becomes part of
                    // this SQL text.
                    string selectServiceConnectionPointSQL = string.Format("SELECT COUNT(value) FROM sys.extended_properties WHERE name = '{0}'", "serviceConnectionPoint");
                    using (SqlCommand cmd = CreateCommand(connection, selectServiceConnectionPointSQL))
                    {
                        int scpCount = (int)cmd.ExecuteScalar();
                        // Exactly one match gives true. Zero matches, or two or more, give false.
                        result = (scpCount == 1);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handed to RaiseError; other exception types leave the
                // method unhandled.
                RaiseError(ex);
            }

        }
        
        public struct Input
        {
            [InputMapping(0)]
            public String ServerName;

            [InputMapping(1)]
            public String DatabaseName;

            public Input(String server, String database)
            {
                ServerName = server;
                DatabaseName = database;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Ordinal 2 and SqlDbType.Bit correspond to the third parameter of StoredProcedure,
            /// the out bool result.
            /// </summary>
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Result;
        }

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            ServerName,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            DatabaseName,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            Result
        }
    }
}
