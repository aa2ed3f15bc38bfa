/*
 * A SQL CLR stored procedure that reads fourteen installation-wide settings and hands them back as
 * out parameters. It builds one T-SQL batch in which each setting is fetched into its own
 * variable, and a running row total is kept in the Count variable. The batch runs through the
 * in-process pipe, and the variables are then read back from the same command. When no fetch
 * matched any row, every out parameter gets a fixed default. The Variables enum names the batch
 * variables and the Output struct gives their SQL types and ordinal order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>Get the installation properties.</summary>
    public partial class InstallationGetV5 : GatewayStoredProcedure<InstallationGetV5, InstallationGetV5.Input, InstallationGetV5.Output, InstallationGetV5.Variables>
    {
        #region Stored Procedure

        /// <summary>Get the installation properties.</summary>
        [StoredProcedure
        (
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
        )]
        public static void StoredProcedure
        (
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
            out bool disableSelfReview,
            out bool disableSelfDelete,
            out int count
        )
        {
            // Runs first, before any SQL is built or sent, so the client version is checked ahead
            // of any work on the database.
            CheckVersion(clientVersion);

            // Each fetch is followed at once by a SET on the Count variable, because @@ROWCOUNT
            // reflects only the statement just before it. Putting any other statement between them
            // would change what is added. The first SET assigns rather than adds, so the total
            // starts from the first fetch and not from an unassigned variable. If the first three
            // fetches match 1, 0 and 1 rows, Count goes 1, then 1, then 2. PopupMessage and
            // PopupImage pass SystemProperty.Hugevalue as an extra argument. They are the only two
            // fields whose Output mappings use length -1, which is NVARCHAR(MAX).
            string sql = StoredProcedure<InstallationGetV5, Input, Output, Variables>.Build
            (
                BuildGetSystemProperty(SystemPropertyItem.SystemName, Variables.Name, Variables.Count), "SET", Variables.Count, "= @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.SystemVersion, Variables.Version, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.LastUpdateTime, Variables.LastUpdateTime, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.ReportingEngine, Variables.ReportingEngine, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.PopupMessage, SystemProperty.Hugevalue, Variables.PopupMessage, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.PopupImageFile, Variables.PopupImageFile, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.PopupImage, SystemProperty.Hugevalue, Variables.PopupImage, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.PopupEnabled, Variables.PopupEnabled, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.DisableVideoAudit, Variables.DisableVideoAudit, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.DisableReviewingOwnSession, Variables.DisableSelfReview, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.DisableDeletingOwnSession, Variables.DisableSelfDelete, Variables.Count), "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
            );

            // The using block disposes the command even if execution or a read-back throws.
            using (SqlCommand command = CreateCommand(sql))
            {
                // Input declares no fields, so default(Input) carries no values into the parameter
                // list. clientVersion reaches this method as a plain CLR argument instead.
                command.Parameters.AddRange(Parameters(default(Input)));
                // ExecuteAndSend runs the batch on the context connection and forwards any result
                // rows to the caller. The variable values read below are taken from this same
                // command object once it has run.
                SqlContext.Pipe.ExecuteAndSend(command);
                // count is an out parameter that is passed by ref just below, so C# requires it to
                // be assigned first. The 0 also stands if GetValue leaves it unchanged.
                count = 0;
                // Reads the accumulated row total, which is the sum of @@ROWCOUNT across all
                // fourteen fetches.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                // A positive total means at least one setting matched a row. Only then are the
                // other variables worth reading back.
                if (count > 0)
                {
                    // Every out value gets a default here because each is passed by ref below, and
                    // C# requires definite assignment. A setting whose variable yields nothing
                    // keeps this default instead of an undefined value.
                    name = String.Empty;
                    version = String.Empty;
                    // SqlDateTime.MinValue is the smallest value the SQL datetime type can hold.
                    // DateTime.MinValue lies outside that range, so it would not round-trip
                    // through a datetime column.
                    lastUpdateTime = SqlDateTime.MinValue.Value;                  
                    reportingDatabaseServer = String.Empty;
                    reportingDatabaseName = String.Empty;
                    reportingEngine = String.Empty;
                    popupMessage = String.Empty;
                    popupMessageFile = String.Empty;
                    popupImageFile = String.Empty;
                    popupImage = String.Empty;
                    popupEnabled = false;
                    disableVideoAudit = false;
                    disableSelfReview = false;
                    disableSelfDelete = false;

                    // Each read pulls the named batch variable from the executed command into its
                    // matching out parameter. Strings, the DateTime and the bools each use their
                    // own type argument, which matches the SqlDbType in Output.
                    SqlHelper.GetValue<string>(command, Variables.Name, ref name);
                    SqlHelper.GetValue<string>(command, Variables.Version, ref version);
                    SqlHelper.GetValue<DateTime>(command, Variables.LastUpdateTime, ref lastUpdateTime);                 
                    SqlHelper.GetValue<string>(command, Variables.ReportingDatabaseServer, ref reportingDatabaseServer);
                    SqlHelper.GetValue<string>(command, Variables.ReportingDatabaseName, ref reportingDatabaseName);
                    SqlHelper.GetValue<string>(command, Variables.ReportingEngine, ref reportingEngine);
                    SqlHelper.GetValue<string>(command, Variables.PopupMessage, ref popupMessage);
                    SqlHelper.GetValue<string>(command, Variables.PopupMessageFile, ref popupMessageFile);
                    SqlHelper.GetValue<string>(command, Variables.PopupImageFile, ref popupImageFile);
                    SqlHelper.GetValue<string>(command, Variables.PopupImage, ref popupImage);
                    SqlHelper.GetValue<bool>(command, Variables.PopupEnabled, ref popupEnabled);
                    SqlHelper.GetValue<bool>(command, Variables.DisableVideoAudit, ref disableVideoAudit);
                    SqlHelper.GetValue<bool>(command, Variables.DisableSelfReview, ref disableSelfReview);
                    SqlHelper.GetValue<bool>(command, Variables.DisableSelfDelete, ref disableSelfDelete);
                    // The row total is collapsed to 1, so callers see only whether anything was
                    // found, not how many settings matched. For example, a total of 14 and a total
                    // of 2 both come back as 1.
                    count = 1;
                }
                else
                {
                    // C# requires every out parameter to be assigned on every path, so this branch
                    // repeats the same defaults as the found branch. The order of these
                    // assignments differs from the found branch but has no effect. count stays 0
                    // to tell the caller that no setting matched.
                    name = String.Empty;
                    version = String.Empty;
                    lastUpdateTime = SqlDateTime.MinValue.Value;
                    reportingDatabaseServer = String.Empty;
                    reportingDatabaseName = String.Empty;
                    reportingEngine = String.Empty;
                    popupMessage = String.Empty;
                    popupMessageFile = String.Empty;
                    popupImageFile = String.Empty;
                    popupEnabled = false;
                    popupImage = String.Empty;
                    disableVideoAudit = false;
                    disableSelfReview = false;
                    disableSelfDelete = false;
                    count = 0;
                }
            }
        }

        #endregion

        #region Variables

        /// <summary>Get the installation properties.</summary>
        public enum Variables
        {
            /// <summary>System name.</summary>
            [Variable(Direction.Output)]
            Name,
            /// <summary>System version.</summary>
            [Variable(Direction.Output)]
            Version,
            /// <summary>Last Update time.</summary>
            [Variable(Direction.Output)]
            LastUpdateTime,            
            /// <summary>Reporting Database Server.</summary>
            [Variable(Direction.Output)]
            ReportingDatabaseServer,
            /// <summary>Reporting Database name.</summary>
            [Variable(Direction.Output)]
            ReportingDatabaseName,
            /// <summary>Reporting Database Engine.</summary>
            [Variable(Direction.Output)]
            ReportingEngine,
            /// <summary>Popup Message.</summary>
            [Variable(Direction.Output)]
            PopupMessage,
            /// <summary>Popup Message File.</summary>
            [Variable(Direction.Output)]
            PopupMessageFile,
            /// <summary>Popup Image File.</summary>
            [Variable(Direction.Output)]
            PopupImageFile,
            /// <summary>Popup Image.</summary>
            [Variable(Direction.Output)]
            PopupImage,
            /// <summary>Popup enabled.</summary>
            [Variable(Direction.Output)]
            PopupEnabled,
            /// <summary>Disable video replay audit.</summary>
            [Variable(Direction.Output)]
            DisableVideoAudit,
            /// <summary>Disable self review.</summary>
            [Variable(Direction.Output)]
            DisableSelfReview,
            /// <summary>Disable self delete.</summary>
            [Variable(Direction.Output)]
            DisableSelfDelete,    
            /// <summary>Count.</summary>
            [Variable(Direction.Output)]
            Count
        }
        #endregion

        #region Output

        /// <summary>Get the installation properties.</summary>
        public struct Output
        {
            /// <summary>System name.</summary>
			[OutputMapping(0, SqlDbType.NVarChar, 64)]
            public string Name;
            /// <summary>System version.</summary>
			[OutputMapping(1, SqlDbType.NVarChar, 64)]
            public string Version;
            /// <summary>Last Update time.</summary>
			[OutputMapping(2, SqlDbType.DateTime)]
            public DateTime LastUpdateTime;         
            /// <summary>Reporting Database Server.</summary>
			[OutputMapping(3, SqlDbType.NVarChar, 255)]
            public string ReportingDatabaseServer;
            /// <summary>Reporting Database name.</summary>
			[OutputMapping(4, SqlDbType.NVarChar, 255)]
            public string ReportingDatabaseName;
            /// <summary>Reporting Database Engine.</summary>
			[OutputMapping(5, SqlDbType.NVarChar, 255)]
            public string ReportingEngine;
            /// <summary>Popup Message.</summary>
			[OutputMapping(6, SqlDbType.NVarChar, -1)]
            public string PopupMessage;
            /// <summary>Popup Message File.</summary>
			[OutputMapping(7, SqlDbType.NVarChar, 512)]
            public string PopupMessageFile;
            /// <summary>Popup Image File.</summary>
			[OutputMapping(8, SqlDbType.NVarChar, 512)]
            public string PopupImageFile;
            /// <summary>Popup Image.</summary>
			[OutputMapping(9, SqlDbType.NVarChar, -1)]
            public string PopupImage;
            /// <summary>Popup enabled.</summary>
			[OutputMapping(10, SqlDbType.Bit)]
            public bool PopupEnabled;
            /// <summary>Disable video replay audit.</summary>
			[OutputMapping(11, SqlDbType.Bit)]
            public bool DisableVideoAudit;
            /// <summary>Disable self review.</summary>
			[OutputMapping(12, SqlDbType.Bit)]
            public bool DisableSelfReview;
            /// <summary>Disable self delete.</summary>
			[OutputMapping(13, SqlDbType.Bit)]
            public bool DisableSelfDelete;
            /// <summary>Count.</summary>
            [OutputMapping(14, SqlDbType.Int)]
            public int Count;
        }
        #endregion
        /// <summary>
        /// Empty input shape for the generic base class. The procedure takes no inputs through it,
        /// and Parameters receives only its default instance.
        /// </summary>
        public struct Input { }
    }
}
