/*
 * Reads the installation's name, version and last update time as a SQL CLR stored procedure. After
 * the client version check, it builds one T-SQL batch that reads each of the three system
 * properties into an output variable and adds each statement's @@ROWCOUNT to Count. The batch runs
 * through the SQL context pipe, so its results reach the caller, and the output values are then
 * read back from the command. The values are returned, with count set to 1, only when all three
 * reads found a row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        public class InstallationGet : GatewayStoredProcedure<InstallationGet, InstallationGet.Input, InstallationGet.Output, InstallationGet.Variables>
        {
            #region Parameters

            public enum Variables
            {
                [Variable(Direction.Output)]
                Name,
                
                [Variable(Direction.Output)]
                Version,
                
                [Variable(Direction.Output)]
                LastUpdateTime,
                
                [Variable(Direction.Output)]
                Count
            }
          
            /// <summary>
            /// Empty because the procedure takes no SQL parameters besides the client version. It
            /// still fills the Input slot of the base class's generic arguments and is passed to
            /// Parameters below.
            /// </summary>
            public struct Input
            {
            }
            
            public struct Output
            {
                /// <summary>
                /// Mapping indices start at 0 because there are no inputs. Each field lines up with
                /// the Variables member of the same name and position.
                /// </summary>
                [OutputMapping(0, SqlDbType.NVarChar, 64)]
                public string Name;
                
                [OutputMapping(1, SqlDbType.NVarChar, 64)]
                public string Version;
                
                [OutputMapping(2, SqlDbType.DateTime)]
                public DateTime LastUpdateTime;
                
                [OutputMapping(3, SqlDbType.Int)]
                public int Count;
            }
            
            #endregion Parameters
            
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure(string clientVersion, out string name, out string version, out DateTime lastUpdateTime, out Int32 count)
            {
                CheckVersion(clientVersion);
            
                // Count is assigned with = after the first read and increased with + after the
                // next two. It therefore ends as the total number of rows the three reads matched.
                String text = Build
                (
                    BuildGetSystemProperty(SystemPropertyItem.SystemName, Variables.Name),
                    "SET",
                    Variables.Count, "= @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.SystemVersion, Variables.Version),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.LastUpdateTime, Variables.LastUpdateTime),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                );

                using (SqlCommand command = CreateCommand(text))
                {
                    // Add parameters.
                    command.Parameters.AddRange(Parameters(new InstallationGet.Input()));

                    // Execute the SQL command and send the result to the frontend.
                    SqlContext.Pipe.ExecuteAndSend(command);

                    // Get the output values.
                    count = 0;
                    // count starts at 0 and keeps that value if GetValue leaves it unchanged,
                    // which the check below treats as not found.
                    SqlHelper.GetValue<int>(command, Variables.Count, ref count);

                    // Example: if all three properties are present, Count is 1 + 1 + 1 = 3 and the
                    // values are returned. If the version row is missing, Count is 2 and the else
                    // branch returns empty values even though the name was read.
                    if (count == 3)
                    {
                        // ref needs the variables assigned first, and these defaults remain if
                        // GetValue leaves a variable unchanged.
                        name = string.Empty;
                        version = string.Empty;
                        lastUpdateTime = SqlDateTime.MinValue.Value;
                        SqlHelper.GetValue<string>(command, Variables.Name, ref name);
                        SqlHelper.GetValue<string>(command, Variables.Version, ref version);
                        SqlHelper.GetValue<DateTime>(command, Variables.LastUpdateTime, ref lastUpdateTime);
                        // The caller gets a found flag of 1 rather than the raw row total.
                        count = 1;
                    }
                    else
                    {
                        // Every out parameter must be assigned on this path too.
                        // SqlDateTime.MinValue fits in a SQL datetime, unlike DateTime.MinValue.
                        name = string.Empty;
                        version = string.Empty;
                        lastUpdateTime = SqlDateTime.MinValue.Value;
                        count = 0;
                    }
                }
            }
        }
    }
}
