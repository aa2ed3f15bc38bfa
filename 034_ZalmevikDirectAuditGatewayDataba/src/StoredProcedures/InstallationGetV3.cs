/*
 * Reads the installation's stored settings (name, version, last update time, reporting database
 * details and popup settings) and returns them to a client in one call. The stored procedure
 * builds one SQL batch of eleven BuildGetSystemProperty reads, each writing into a variable from
 * the Variables enum. After each read, @@ROWCOUNT is added into a running Count. The batch runs
 * through the SqlContext pipe, and the variables are then read back into the out parameters. The
 * Output struct gives each returned value an ordinal, SQL type and size in the same order as
 * Variables, and Input is empty because the only argument is the client version.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.49.0.0")]
    public partial class InstallationGetV3 : GatewayStoredProcedure<InstallationGetV3, InstallationGetV3.Input, InstallationGetV3.Output, InstallationGetV3.Variables>
    {
        /// <summary>
        /// Every out parameter is assigned on both branches below, so the caller always gets a
        /// defined value. The final count is 1 when at least three properties were found and 0
        /// otherwise, so it works as a flag, not as a row total.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            out string name,
            out string version,
            out DateTime lastUpdateTime,
            out string reportingDatabaseServer,
            out string reportingDatabaseName,
            out string reportingEngine,
            out string popupMessage,
            out string popupMessageFile,
            out string popupImageFile,
            out string popupImage,
            out bool popupEnabled,
            out int count)
        {
            // The client version is checked before any SQL is built or run, so if the check
            // throws, nothing is executed or sent to the pipe.
            CheckVersion(clientVersion);

            // Each property read is followed at once by a SET on Count, because @@ROWCOUNT only
            // reflects the statement just before it. The first SET assigns and the rest add, so if
            // all eleven properties return one row, Count ends at 11. PopupMessage and PopupImage
            // are read with SystemProperty.Hugevalue, and these two are the outputs mapped with
            // size -1.
            var sql = Build(
                    BuildGetSystemProperty(SystemPropertyItem.SystemName, Variables.Name, null),
                    "SET", Variables.Count, "= @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.SystemVersion, Variables.Version, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.LastUpdateTime, Variables.LastUpdateTime, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.ReportingEngine, Variables.ReportingEngine, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupMessage, SystemProperty.Hugevalue, Variables.PopupMessage, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupImageFile, Variables.PopupImageFile, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupImage, SystemProperty.Hugevalue, Variables.PopupImage, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupEnabled, Variables.PopupEnabled, null),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");
                
            // The using block disposes the command once the output values have been copied out.
            using (SqlCommand cmd = CreateCommand(sql))
            {
                // Input has no fields, so its default value is the only instance there is to pass.
                cmd.Parameters.AddRange(Parameters(default(Input)));
                // The batch must finish before any variable is read, because the output values
                // only exist after execution.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // count is set before the ref call because C# requires a variable passed by ref to
                // be definitely assigned.
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // Fewer than three rows counts as not found. With 2 rows, Count is 2 and the else
                // branch runs. With 11 rows, Count is 11 and the values are read.
                if (count >= 3)
                {
                    // Defaults are assigned first so each variable is definitely assigned before
                    // it is passed by ref to GetValue.
                    name = string.Empty;
                    version = string.Empty;
                    // SqlDateTime.MinValue is used because DateTime.MinValue is outside the range
                    // a SQL datetime can hold.
                    lastUpdateTime = SqlDateTime.MinValue.Value;
                    reportingDatabaseServer = string.Empty;
                    reportingDatabaseName = string.Empty;
                    reportingEngine = string.Empty;
                    popupMessage = string.Empty;
                    popupMessageFile = string.Empty;
                    popupImageFile = string.Empty;
                    popupImage = string.Empty;
                    popupEnabled = false;

                    // Each read uses the same Variables member that received the value in the
                    // batch, so a member renamed in one place has to be renamed in the other.
                    SqlHelper.GetValue(cmd, Variables.Name, ref name);
                    SqlHelper.GetValue(cmd, Variables.Version, ref version);
                    SqlHelper.GetValue(cmd, Variables.LastUpdateTime, ref lastUpdateTime);
                    SqlHelper.GetValue(cmd, Variables.ReportingDatabaseServer, ref reportingDatabaseServer);
                    SqlHelper.GetValue(cmd, Variables.ReportingDatabaseName, ref reportingDatabaseName);
                    SqlHelper.GetValue(cmd, Variables.ReportingEngine, ref reportingEngine);
                    SqlHelper.GetValue(cmd, Variables.PopupMessage, ref popupMessage);
                    SqlHelper.GetValue(cmd, Variables.PopupMessageFile, ref popupMessageFile);
                    SqlHelper.GetValue(cmd, Variables.PopupImageFile, ref popupImageFile);
                    SqlHelper.GetValue(cmd, Variables.PopupImage, ref popupImage);
                    SqlHelper.GetValue(cmd, Variables.PopupEnabled, ref popupEnabled);

                    // The accumulated total is replaced by 1, so callers see "found" rather than
                    // how many rows the batch counted.
                    count = 1;
                }
                else
                {
                    // When below the threshold, values that some properties did return are still
                    // discarded, and every output takes its default.
                    name = string.Empty;
                    version = string.Empty;
                    lastUpdateTime = SqlDateTime.MinValue.Value;
                    reportingDatabaseServer = string.Empty;
                    reportingDatabaseName = string.Empty;
                    reportingEngine = string.Empty;
                    popupMessage = string.Empty;
                    popupMessageFile = string.Empty;
                    popupImageFile = string.Empty;
                    popupEnabled = false;
                    popupImage = string.Empty;
                    count = 0;
                }
            }
        }

        /// <summary>
        /// Names the SQL variables the batch writes and GetValue reads back. Every member is marked
        /// Output so its value can be read after execution, and the member order matches the Output
        /// ordinals 0 to 11.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Output)]
            Name,

            [Variable(Direction.Output)]
            Version,

            [Variable(Direction.Output)]
            LastUpdateTime,

            [Variable(Direction.Output)]
            ReportingDatabaseServer,

            [Variable(Direction.Output)]
            ReportingDatabaseName,

            [Variable(Direction.Output)]
            ReportingEngine,

            [Variable(Direction.Output)]
            PopupMessage,

            [Variable(Direction.Output)]
            PopupMessageFile,

            [Variable(Direction.Output)]
            PopupImageFile,

            [Variable(Direction.Output)]
            PopupImage,

            [Variable(Direction.Output)]
            PopupEnabled,

            /// <summary>
            /// Count is an output variable like the others so its running row total can be read
            /// after the batch.
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Describes each returned value by ordinal, SQL type and size. Strings use NVarChar with
        /// the declared maximum length, and the ordinals follow the Variables order.
        /// </summary>
        public struct Output
        {
            [OutputMapping(0, SqlDbType.NVarChar, 64)]
            public string Name;

            [OutputMapping(1, SqlDbType.NVarChar, 64)]
            public string Version;

            [OutputMapping(2, SqlDbType.DateTime)]
            public DateTime LastUpdateTime;

            [OutputMapping(3, SqlDbType.NVarChar, 255)]
            public string ReportingDatabaseServer;

            [OutputMapping(4, SqlDbType.NVarChar, 255)]
            public string ReportingDatabaseName;

            [OutputMapping(5, SqlDbType.NVarChar, 255)]
            public string ReportingEngine;

            /// <summary>
            /// A size of -1 for NVarChar means nvarchar(max), which matches the Hugevalue read used
            /// for this property.
            /// </summary>
            [OutputMapping(6, SqlDbType.NVarChar, -1)]
            public string PopupMessage;

            [OutputMapping(7, SqlDbType.NVarChar, 512)]
            public string PopupMessageFile;

            [OutputMapping(8, SqlDbType.NVarChar, 512)]
            public string PopupImageFile;

            [OutputMapping(9, SqlDbType.NVarChar, -1)]
            public string PopupImage;

            [OutputMapping(10, SqlDbType.Bit)]
            public bool PopupEnabled;

            [OutputMapping(11, SqlDbType.Int)]
            public int Count;
        }
        /// <summary>
        /// There are no fields, because the only argument, clientVersion, is passed to the method
        /// directly.
        /// </summary>
        public struct Input { }
    }
}
