using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Represents the SetSessionsTerminated stored procedure execution context object.
    /// </summary>
    public class SetSessionsTerminated : GatewayStoredProcedure<SetSessionsTerminated, SetSessionsTerminated.Input, SetSessionsTerminated.Output, SetSessionsTerminated.Variables>
    {

        /// <summary>
        /// Executes the actions defined by the GatewayDatabase.SetSessionsTerminated stored procedure.
        /// </summary>
        [StoredProcedure(
          ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
          ExecuteBy = "user"
        )]
        public static void StoredProcedure(
           string clientVersion
          , int auditStoreDatabaseId
          , string sessionIds
          , out int count)
        {
            // Count is set before the version check, so it already holds 0 if CheckVersion throws;
            // any later failure reported through RaiseError also leaves it at 0.
            count = 0;
            
            CheckVersion(clientVersion);

            try
            {
                string auditDbConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                using (SqlConnection conn = new SqlConnection(auditDbConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "SetSessionsTerminated", true))
                    {
                        // The session ids go as one string, so splitting and parsing them is left
                        // to the database procedure; the parameter type is inferred from the
                        // value.
                        cmd.Parameters.Add(new SqlParameter("@SessionIds", sessionIds));
                        // The output parameter carries the count back from the database procedure.
                        SqlParameter outParam = new SqlParameter("@Count", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output };
                        cmd.Parameters.Add(outParam);
                        cmd.ExecuteNonQuery();

                        // Count is read only after ExecuteNonQuery, once the output parameter
                        // holds its value.
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException sql)
            {
                RaiseError(sql);
            }
        }

        /// <summary>
        /// Represents the input parameter definition.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Represents the input parameter 'AuditStoreDatabaseId'.
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreDatabaseId;

            /// <summary>
            /// Represents the input parameter 'SessionIds'.
            /// </summary>
            [InputMapping(1)]
            public string SessionIds;


            /// <summary>
            /// Initializes a new instance of the Input struct.
            /// </summary>
            /// <param name="auditStoreDatabaseId">Initializer of the 'AuditStoreDatabaseId' input parameter.</param>
            /// <param name="sessionIds">Initializer of the 'SessionIds' input parameter.</param>
            public Input(int auditStoreDatabaseId, string sessionIds)
            {
                AuditStoreDatabaseId = auditStoreDatabaseId;
                SessionIds = sessionIds;
            }
        }

        /// <summary>
        /// Represents the output parameter definition.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Represents the output parameter 'Count'.
            /// </summary>
            [OutputMapping(2, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Represents the execution variable definitions.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Represents the 'AuditStoreDatabaseId' variable.
            /// </summary>
            [VariableAttribute(Direction.Input)]
            AuditStoreDatabaseId,

            /// <summary>
            /// Represents the 'SessionIds' variable.
            /// </summary>
            [VariableAttribute(Direction.Input)]
            SessionIds,

            /// <summary>
            /// Represents the 'Count' variable.
            /// </summary>
            [VariableAttribute(Direction.Output)]
            Count
        }
    }
}
