/*
 * Defines SQL CLR stored procedures that write installation-level settings into the gateway
 * database's system-property table and report how many rows changed. Each class pairs an Input
 * struct, an Output struct and a Variables enum whose member order lines up with the parameter
 * ordinals, and passes all three to the GatewayStoredProcedure base. Every entry method follows
 * the same sequence: check the client version, check a permission flag, build one T-SQL batch of
 * per-property set statements, bind parameters from an Input value, execute through the SQL
 * context pipe, then read back the Count output variable. InstallationSet writes LastUpdateTime
 * inside its own batch and reduces Count to 0 or 1. Every other class returns the raw Count and
 * calls SetInstallationLastUpdate separately when it is above zero.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using static Zalmevik.DirectAudit.Common.SqlClr.SqlHelper;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Marked obsolete, so compiling against it gives a warning, but the method below still runs
    /// its full sequence.
    /// </summary>
    [Obsolete("19.45.0.0")]
    public class InstallationSet : GatewayStoredProcedure<InstallationSet, InstallationSet.Input, InstallationSet.Output, InstallationSet.Variables>
    {
        /// <summary>
        /// Fields carry InputMapping ordinals 0, 1 and 2 in the same order as the first three
        /// Variables members; the constructor argument order must keep that alignment.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid Id;
            [InputMapping(1)]
            public string Name;
            [InputMapping(2)]
            public string Version;
            public Input(Guid id, string name, string version)
            {
                Id = id;
                Name = name;
                Version = version;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Ordinal 3 places Count directly after the three inputs, typed as SQL int.
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }
        /// <summary>
        /// Members are used directly as T-SQL variable references in Build and GetValue; the
        /// Direction attributes mark Id, Name and Version as inputs and Count as the output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Input)]
            Version,
            [Variable(Direction.Output)]
            Count,
        }

        /// <summary>
        /// The custom attribute from the Common SqlClr library carries the ExecuteAs and ExecuteBy
        /// settings; every entry method in this file uses the same pair.
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid id, string name, string version, out int count)
        {
            // The client version check runs first, before the permission check and before any SQL
            // is built.
            CheckVersion(clientVersion);

            // Gated on IsManagementDatabaseAdministrator, while each of the other procedures here
            // checks its own Can... flag.
            if (IsManagementDatabaseAdministrator == false)
                RaiseUnauthorizedException("You have no permission to execute InstallationSet stored procedure.");

            // Build joins four set statements, each followed by a SET that folds @@ROWCOUNT into
            // Count. The first SET assigns rather than adds, so Count starts from that statement's
            // row count. LastUpdateTime takes the SQL expression GETDATE() instead of a bound
            // parameter, which is why Input has only three fields. Example: row counts 1, 1, 1, 1
            // give Count 4.
            string sql = Build(BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.SystemId, Variables.Id), "SET", Variables.Count, "= @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.SystemName, Variables.Name), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.SystemVersion, Variables.Version), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.LastUpdateTime, "GETDATE()"), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                // The Input value is built from the method arguments, so their order here has to
                // match the Input constructor.
                command.Parameters.AddRange(Parameters(new Input(id, name, version)));
                // ExecuteAndSend runs the batch in-process and sends any results to the caller;
                // the output value is read from the command only after this returns.
                SqlContext.Pipe.ExecuteAndSend(command);

                // An out parameter must be definitely assigned before it can be passed by ref; it
                // stays 0 if GetValue leaves it unchanged.
                count = 0;
                // The raw total is collapsed to a flag: exactly 4 becomes 1, and any other total,
                // such as 3 or 0, becomes 0, so callers never see the row count itself.
                command.GetValue(Variables.Count, ref count);
                // When all input variables already persisting in database, count = 0;
                // The row which exists in database would not be updated because of the same value as input.
                // So that it is better to change its value only the row doesn't exist in database.
                // When the row doesn't exist, count = 4, which means that there is no the row of
                // SystemId, SystemName, SystemVersion, and LastUpdateTime.
                if (count == 4)
                    count = 1;
                else
                    count = 0;
            }
        }
    }

    /// <summary>
    /// Changes only the installation name; unlike InstallationSet it carries no Obsolete mark and
    /// leaves LastUpdateTime to a separate call.
    /// </summary>
    public class InstallationNameUpdate : GatewayStoredProcedure<InstallationNameUpdate, InstallationNameUpdate.Input, InstallationNameUpdate.Output, InstallationNameUpdate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string Name;
            public Input(string name)
            {
                Name = name;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Ordinal 1 places Count right after the single Name input.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string name, out int count)
        {
            CheckVersion(clientVersion);

            // Permission comes from CanModifyInstallationName rather than the administrator flag.
            if (CanModifyInstallationName == false)
                RaiseUnauthorizedException("You have no permission to execute InstallationNameUpdate stored procedure.");

            // Count is passed into BuildSetSystemProperty itself instead of a separate SET with
            // @@ROWCOUNT being appended, so whatever Count receives comes from the statement that
            // builder generates.
            string sql = BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.SystemName, Variables.Name, Variables.Count);
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(name)));
                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                // Example: a result of 1 triggers the LastUpdateTime call below, while 0 skips it.
                command.GetValue(Variables.Count, ref count);
            }

            // Update LastUpdateTime column to trigger replication update
            if (count > 0)
                SetInstallationLastUpdate();
        }
    }

    /// <summary>
    /// Writes SystemId together with the three reporting properties in one batch.
    /// </summary>
    public class InstallationReportingUpdate : GatewayStoredProcedure<InstallationReportingUpdate, InstallationReportingUpdate.Input, InstallationReportingUpdate.Output, InstallationReportingUpdate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Guid Id;
            [InputMapping(1)]
            public string ReportingDatabaseServer;
            [InputMapping(2)]
            public string ReportingDatabaseName;
            [InputMapping(3)]
            public string ReportingEngine;
            public Input(Guid id, string reportingDatabaseServer, string reportingDatabaseName, string reportingEngine)
            {
                Id = id;
                ReportingDatabaseServer = reportingDatabaseServer;
                ReportingDatabaseName = reportingDatabaseName;
                ReportingEngine = reportingEngine;
            }
        }
        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            ReportingDatabaseServer,
            [Variable(Direction.Input)]
            ReportingDatabaseName,
            [Variable(Direction.Input)]
            ReportingEngine,
            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid id, string reportingDatabaseServer, string reportingDatabaseName, string reportingEngine, out int count)
        {
            CheckVersion(clientVersion);

            // Gated by CanManageReporting.
            if (CanManageReporting == false)
                RaiseUnauthorizedException("You have no permission to execute InstallationReportingUpdate stored procedure.");

            // Uses the same accumulation pattern as InstallationSet but leaves LastUpdateTime out
            // of the batch and returns the raw sum. Example: row counts 0, 1, 0, 0 give count 1,
            // which is returned unchanged and triggers SetInstallationLastUpdate.
            string sql = Build(BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.SystemId, Variables.Id), "SET", Variables.Count, "= @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.ReportingEngine, Variables.ReportingEngine), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id, reportingDatabaseServer, reportingDatabaseName, reportingEngine)));
                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                command.GetValue(Variables.Count, ref count);
            }

            // Update LastUpdateTime column to trigger replication update
            if (count > 0)
                SetInstallationLastUpdate();
        }
    }

    /// <summary>
    /// Writes the five popup properties in one batch and returns their summed row count.
    /// </summary>
    public class InstallationPopupUpdate : GatewayStoredProcedure<InstallationPopupUpdate, InstallationPopupUpdate.Input, InstallationPopupUpdate.Output, InstallationPopupUpdate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string PopupMessage;
            [InputMapping(1)]
            public string PopupMessageFile;
            [InputMapping(2)]
            public string PopupImageFile;
            [InputMapping(3)]
            public string PopupImage;
            /// <summary>
            /// The one non-string input; it is bound like the others through its ordinal.
            /// </summary>
            [InputMapping(4)]
            public bool PopupEnabled;
            public Input(string popupMessage, string popupMessageFile, string popupImageFile, string popupImage, bool popEnabled)
            {
                PopupMessage = popupMessage;
                PopupMessageFile = popupMessageFile;
                PopupImageFile = popupImageFile;
                PopupImage = popupImage;
                PopupEnabled = popEnabled;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Ordinal 5 places Count after the five popup inputs.
            /// </summary>
            [OutputMapping(5, SqlDbType.Int)]
            public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            PopupMessage,
            [Variable(Direction.Input)]
            PopupMessageFile,
            [Variable(Direction.Input)]
            PopupImageFile,
            [Variable(Direction.Input)]
            PopupImage,
            [Variable(Direction.Input)]
            PopupEnabled,
            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string popupMessage, string popupMessageFile, string popupImageFile, string popupImage, bool popupEnabled, out int count)
        {
            CheckVersion(clientVersion);

            // Gated by CanModifyInstallationPopup.
            if (CanModifyInstallationPopup == false)
                RaiseUnauthorizedException("You have no permission to execute InstallationPopupUpdate stored procedure.");

            // PopupMessage and PopupImage pass GatewayDatabase.Tables.SystemProperty.Hugevalue to
            // the builder, naming that column explicitly. The two file-name properties and
            // PopupEnabled use the shorter overload. Five row counts are summed, for example
            // 1+0+0+1+0 = 2.
            string sql = Build(BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.PopupMessage, GatewayDatabase.Tables.SystemProperty.Hugevalue, Variables.PopupMessage), "SET", Variables.Count, "= @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.PopupImageFile, Variables.PopupImageFile), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.PopupImage, GatewayDatabase.Tables.SystemProperty.Hugevalue, Variables.PopupImage), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.PopupEnabled, Variables.PopupEnabled), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(popupMessage, popupMessageFile, popupImageFile, popupImage, popupEnabled)));
                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                command.GetValue(Variables.Count, ref count);
            }

            // Update LastUpdateTime column to trigger replication update
            if (count > 0)
                SetInstallationLastUpdate();
        }
    }

    /// <summary>
    /// Marked obsolete like InstallationSet; it still runs the full check-build-execute sequence.
    /// </summary>
    [Obsolete("19.100.0.0")]
    public class InstallationAuditOptionUpdate : GatewayStoredProcedure<InstallationAuditOptionUpdate, InstallationAuditOptionUpdate.Input, InstallationAuditOptionUpdate.Output, InstallationAuditOptionUpdate.Variables>
    {
        public struct Input
        {
            /// <summary>
            /// A single bool input bound at ordinal 0.
            /// </summary>
            [InputMapping(0)]
            public bool DisableVideoAudit;
            public Input(bool disableVideoAudit)
            {
                DisableVideoAudit = disableVideoAudit;
            }
        }
        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            DisableVideoAudit,
            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, bool disableVideoAudit, out int count)
        {
            CheckVersion(clientVersion);

            // Gated by CanModifyInstallationAuditOption.
            if (CanModifyInstallationAuditOption == false)
                RaiseUnauthorizedException("You have no permission to execute InstallationAuditOptionUpdate stored procedure.");

            // Count is handed to the builder and then has the last statement's @@ROWCOUNT added to
            // it. The value returned is therefore whatever the builder's statement leaves in Count
            // plus that row count.
            string sql = Build(BuildSetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.DisableVideoAudit, Variables.DisableVideoAudit, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(disableVideoAudit)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // As in the other procedures, count is assigned before the ref call; a result
                // above zero leads to the LastUpdateTime call below.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }

            // Update LastUpdateTime column to trigger replication update
            if (count > 0)
                SetInstallationLastUpdate();
        }
    }
}
