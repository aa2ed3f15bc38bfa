/*
 * Returns the installation settings: the same eleven values as the V3 read plus a
 * DisableVideoAudit flag, twelve in all. One generated SQL batch reads each property into a
 * variable from the Variables enum and adds each @@ROWCOUNT to a running Count. Count is also
 * passed as the last argument of every BuildGetSystemProperty call. After the batch runs through
 * the SqlContext pipe, the variables are copied into out parameters only if at least one row was
 * counted. The Output struct lists the same values with ordinals 0 to 12, types and sizes.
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
    public partial class InstallationGetV4 : GatewayStoredProcedure<InstallationGetV4, InstallationGetV4.Input, InstallationGetV4.Output, InstallationGetV4.Variables>
    {
        /// <summary>
        /// All thirteen out parameters are assigned on both branches. count comes back as 1 if any
        /// property was found and 0 otherwise, not as the number of rows read.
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
            out bool disableVideoAudit,
            out int count)
        {
            // The client version check runs before the batch is built, so if it throws, no SQL is
            // executed.
            CheckVersion(clientVersion);

            // Each of the twelve reads is followed straight away by a SET on Count, since
            // @@ROWCOUNT covers only the previous statement. The first SET assigns and the others
            // add, so a full set of one row per property gives 12. Unlike the V3 read,
            // Variables.Count is passed to every BuildGetSystemProperty call, and the SETs still
            // run between the reads.
            var sql = Build(
                    BuildGetSystemProperty(SystemPropertyItem.SystemName, Variables.Name, Variables.Count),
                    "SET", Variables.Count, "= @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.SystemVersion, Variables.Version, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.LastUpdateTime, Variables.LastUpdateTime, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.ReportingEngine, Variables.ReportingEngine, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupMessage, SystemProperty.Hugevalue, Variables.PopupMessage, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupImageFile, Variables.PopupImageFile, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupImage, SystemProperty.Hugevalue, Variables.PopupImage, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.PopupEnabled, Variables.PopupEnabled, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildGetSystemProperty(SystemPropertyItem.DisableVideoAudit, Variables.DisableVideoAudit, Variables.Count),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");

            // The command lives only inside this block, and all reads of output values happen
            // before it is disposed.
            using (SqlCommand cmd = CreateCommand(sql))
            {
                // Input is an empty struct, so the default instance is passed.
                cmd.Parameters.AddRange(Parameters(default(Input)));
                // Output variables can only be read once this call has run the batch.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // count must be assigned before it is passed by ref, and it stays 0 if no value is
                // written into it.
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // A single row is enough here. For example, if only SystemName exists, Count is 1
                // and the values are read, with missing properties left at their defaults.
                if (count > 0)
                {
                    // Every variable gets a default first, because ref arguments must be
                    // definitely assigned. A property with no row keeps this default as long as
                    // GetValue does not write it.
                    name = string.Empty;
                    version = string.Empty;
                    // SqlDateTime.MinValue fits the SQL datetime range, which DateTime.MinValue
                    // does not.
                    lastUpdateTime = SqlDateTime.MinValue.Value;
                    reportingDatabaseServer = string.Empty;
                    reportingDatabaseName = string.Empty;
                    reportingEngine = string.Empty;
                    popupMessage = string.Empty;
                    popupMessageFile = string.Empty;
                    popupImageFile = string.Empty;
                    popupImage = string.Empty;
                    popupEnabled = false;
                    disableVideoAudit = false;

                    // These reads use the same Variables members as the batch, so adding a
                    // property means adding it in the batch, in the enum, in Output and here.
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
                    // DisableVideoAudit is the only value not also read by the V3 read.
                    SqlHelper.GetValue(cmd, Variables.DisableVideoAudit, ref disableVideoAudit);

                    // The counted total is collapsed to 1, so callers can test it as a found flag.
                    count = 1;
                }
                else
                {
                    // No property returned a row, so every output takes its default value.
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
                    disableVideoAudit = false;
                    count = 0;
                }
            }
        }

        /// <summary>
        /// Every member is an Output variable. The order matches the Output ordinals, with
        /// DisableVideoAudit at 11 before Count, so Count moves to 12.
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
            /// DisableVideoAudit is the one member added after PopupEnabled, and it maps to a Bit
            /// in Output.
            /// </summary>
            [Variable(Direction.Output)]
            DisableVideoAudit,

            /// <summary>
            /// Count has to be an output variable so the running total can be read back after
            /// execution.
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Lists each returned value with its ordinal, SQL type and maximum length, in the same
        /// order as Variables.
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
            /// A size of -1 means nvarchar(max), matching the Hugevalue read for PopupMessage and
            /// PopupImage.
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

            /// <summary>
            /// DisableVideoAudit is a Bit, read into a bool, so a missing property leaves the
            /// default false.
            /// </summary>
            [OutputMapping(11, SqlDbType.Bit)]
            public bool DisableVideoAudit;

            [OutputMapping(12, SqlDbType.Int)]
            public int Count;
        }
        /// <summary>
        /// There are no fields, because clientVersion is passed to StoredProcedure directly.
        /// </summary>
        public struct Input { }
    }
}
