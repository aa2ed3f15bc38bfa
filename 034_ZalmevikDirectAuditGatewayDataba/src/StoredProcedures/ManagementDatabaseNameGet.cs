/*
 * Reads the installation's display name, stored as a system property item, and returns it with a
 * count of rows found. BuildGetSystemProperty produces the SQL that fills the Name and Count
 * output variables. After ExecuteAndSend, Count is read first and Name is read only when Count is
 * positive; otherwise displayName stays empty. Only the version check comes before the query.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{    
    public class ManagementDatabaseNameGet : GatewayStoredProcedure<ManagementDatabaseNameGet, ManagementDatabaseNameGet.Input, ManagementDatabaseNameGet.Output, ManagementDatabaseNameGet.Variables>
    {
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out string displayName, out int count)
        {
            CheckVersion(clientVersion);
            
            count = 0;
            displayName = string.Empty;

            var sql = BuildGetSystemProperty(Tables.SystemPropertyItem.DisplayName, Variables.Name, Variables.Count);
            using (var command = CreateCommand(sql))
            {
                // This procedure takes no input values, so a default Input is passed to
                // Parameters.
                command.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(command);

                SqlHelper.GetValue(command, Variables.Count, ref count);
                if (count > 0)
                {
                    SqlHelper.GetValue(command, Variables.Name, ref displayName);
                }
            }
        }

        public struct Output
        {
            /// <summary>
            /// Output indices start at 0 because there are no input variables; Name is declared as
            /// NVarChar of size 64.
            /// </summary>
            [OutputMapping(0, SqlDbType.NVarChar, 64)]          public string Name;
            [OutputMapping(1, SqlDbType.Int)]                   public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]                           Name,
            [Variable(Direction.Output)]                           Count,
        }
    }
}
