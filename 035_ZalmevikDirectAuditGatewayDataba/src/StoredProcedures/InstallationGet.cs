/*
 * Reads the installation's name, version and last update time from the system property store in
 * one T-SQL batch and returns them as output parameters, with count as a found flag.
 * StoredProcedure checks the client version and builds three property lookups. After each lookup,
 * @@ROWCOUNT is added into the Count variable. The batch runs through the SQL CLR pipe, and Count
 * is read back. Only a total of 3 copies the values out and sets count to 1; any other total
 * resets every output to its empty default and sets count to 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using db = Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class InstallationGet : GatewayStoredProcedure<InstallationGet, InstallationGet.Input, InstallationGet.Output, InstallationGet.Variables>
    {
        /// <summary>
        /// OutputMapping indices 0–3 follow the declaration order of Variables: Name, Version,
        /// LastUpdateTime, Count.
        /// </summary>
        public struct Output
        {
            [OutputMapping(0, SqlDbType.NVarChar, 64)]
            public string Name;

            [OutputMapping(1, SqlDbType.NVarChar, 64)]
            public string Version;

            [OutputMapping(2, SqlDbType.DateTime)]
            public DateTime LastUpdateTime;

            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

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

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out string name, out string version, out DateTime lastUpdateTime, out int count)
        {
            CheckVersion(clientVersion);
            // The first SET assigns @@ROWCOUNT rather than adding to it, so Count starts from the
            // first lookup's rows and not from an unset variable. If each lookup touches one row,
            // Count runs 1, 2, 3.
            string cmdText = Build
            (
                BuildGetSystemProperty(db.Tables.SystemPropertyItem.SystemName, Variables.Name),

                "SET", Variables.Count, "= @@ROWCOUNT",

                BuildGetSystemProperty(db.Tables.SystemPropertyItem.SystemVersion, Variables.Version),

                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildGetSystemProperty(db.Tables.SystemPropertyItem.LastUpdateTime, Variables.LastUpdateTime),

                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");              

            using (SqlCommand command = CreateCommand(cmdText))
            {
                command.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(command);
                // count must hold a value before it can be passed by ref to GetValue.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
                if (3 == count)
                {
                    name = string.Empty;
                    version = string.Empty;
                    // SqlDateTime.MinValue is the earliest value SQL Server's datetime type can
                    // hold, and it serves here as the empty date.
                    lastUpdateTime = SqlDateTime.MinValue.Value;
                    SqlHelper.GetValue(command, Variables.Name, ref name);
                    SqlHelper.GetValue(command, Variables.Version, ref version);
                    SqlHelper.GetValue(command, Variables.LastUpdateTime, ref lastUpdateTime);
                    count = 1;
                }
                else
                {
                    // Any other total discards partial data, for example 2 when one property row
                    // is missing. Every out parameter still gets a value, because C# requires them
                    // all to be assigned on this path too.
                    name = string.Empty;
                    version = string.Empty;
                    lastUpdateTime = SqlDateTime.MinValue.Value;
                    count = 0;
                }
            }
        }
    }
}
