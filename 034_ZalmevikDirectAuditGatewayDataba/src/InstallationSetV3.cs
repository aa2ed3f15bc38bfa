/*
 * Writes the installation's system properties as a SQL CLR stored procedure gated on the caller
 * being a management database administrator. After the client version and permission checks, it
 * builds one T-SQL batch of twelve property writes, each followed by a statement that adds its
 * @@ROWCOUNT to Count. The eleven caller values travel as command parameters built from the Input
 * struct, while the last update time comes from GETDATE() on the server. After the batch runs
 * through the SQL context pipe, Count is read back and reduced to a result of 1 or 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        /// <summary>
        /// Any code that references this class gets a warning carrying this text. InstallationSetV4
        /// writes the same properties plus DisableVideoAudit.
        /// </summary>
        [Obsolete("19.49.0.0")]
        public class InstallationSetV3 : GatewayStoredProcedure<InstallationSetV3, InstallationSetV3.Input, InstallationSetV3.Output, InstallationSetV3.Variables>
        {
            #region Parameters

            /// <summary>
            /// Member order mirrors the mapping indices below: the eleven inputs are 0 to 10 and
            /// Count, the only output, follows them.
            /// </summary>
            public enum Variables
            {
                [Variable(Direction.Input)]
                Id,
                
                [Variable(Direction.Input)]
                Name,
                
                [Variable(Direction.Input)]
                Version,
                
                [Variable(Direction.Input)]
                ReportingDatabaseServer,
                
                [Variable(Direction.Input)]
                ReportingDatabaseName,
                
                [Variable(Direction.Input)]
                ReportingEngine,
                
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
                Count
            }

            /// <summary>
            /// Carries the caller's values into Parameters. InputMapping gives each field's
            /// position, from 0 to 10, in the same order as the Variables members.
            /// </summary>
            public struct Input
            {
                /// <summary>
                /// Assigns every field, as the language's definite-assignment rule requires of a
                /// struct constructor. The argument order is the same as the stored procedure's.
                /// </summary>
                public Input(
                    Guid id,
                    String name,
                    String version,
                    String reportingDatabaseServer,
                    String reportingDatabaseName,
                    String reportingEngine,
                    String popupMessage,
                    String popupMessageFile,
                    String popupImageFile,
                    String popupImage,
                    Boolean popupEnabled
                )
                {
                    Id = id;
                    Name = name;
                    Version = version;
                    ReportingDatabaseServer = reportingDatabaseServer;
                    ReportingDatabaseName = reportingDatabaseName;
                    ReportingEngine = reportingEngine;
                    PopupMessage = popupMessage;
                    PopupMessageFile = popupMessageFile;
                    PopupImageFile = popupImageFile;
                    PopupImage = popupImage;
                    PopupEnabled = popupEnabled;
                }
                
                /// <summary>
                /// The only Guid input, written as the SystemId property.
                /// </summary>
                [InputMapping(0)]
                public Guid Id;
                
                [InputMapping(1)]
                public String Name;
                
                [InputMapping(2)]
                public String Version;
                
                [InputMapping(3)]
                public String ReportingDatabaseServer;
                
                [InputMapping(4)]
                public String ReportingDatabaseName;
                
                [InputMapping(5)]
                public String ReportingEngine;
                
                [InputMapping(6)]
                public String PopupMessage;
                
                [InputMapping(7)]
                public String PopupMessageFile;
                
                [InputMapping(8)]
                public String PopupImageFile;
                
                [InputMapping(9)]
                public String PopupImage;
                
                /// <summary>
                /// The only Boolean input, written as the PopupEnabled property.
                /// </summary>
                [InputMapping(10)]
                public Boolean PopupEnabled;
            }

            public struct Output
            {
                /// <summary>
                /// Index 11 comes straight after the last input index of 10, so the numbering runs
                /// across inputs and outputs together.
                /// </summary>
                [OutputMapping(11, SqlDbType.Int)]
                public Int32 Count;
            }
            
            #endregion Parameters

            /// <summary>
            /// clientVersion only feeds the version check and is not sent to the SQL. count is the
            /// only result and always leaves as 1 or 0.
            /// </summary>
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure
            (
                string clientVersion,
                Guid id,
                String name,
                String version,
                String reportingDatabaseServer,
                String reportingDatabaseName,
                String reportingEngine,
                String popupMessage,
                String popupMessageFile,
                String popupImageFile,
                String popupImage,
                Boolean popupEnabled,
                out Int32 count
            )
            {
                // The version check runs first, then the permission check. Both run before any SQL
                // text is built or executed.
                CheckVersion(clientVersion);
                if (!IsManagementDatabaseAdministrator)
                {
                    RaiseUnauthorizedException("You have no permission to execute InstallationSetV3 stored procedure.");
                }
            
                // The first SET uses = to reset Count, and every later SET adds to it. There are
                // twelve writes: id, name, version, last update time, three reporting settings and
                // five popup settings. PopupMessage and PopupImage go through the five-argument
                // overload with SystemProperty.Hugevalue, null and false, while the rest use the
                // two-argument form. LastUpdateTime receives the literal text GETDATE() instead of
                // a variable, so the stored time comes from the server's clock when the batch
                // runs.
                String text = Build
                (
                    BuildSetSystemProperty(SystemPropertyItem.SystemId, Variables.Id),
                    "SET",
                    Variables.Count, "= @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.SystemName, Variables.Name),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.SystemVersion, Variables.Version),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.LastUpdateTime, "GETDATE()"),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.ReportingEngine, Variables.ReportingEngine),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupMessage, SystemProperty.Hugevalue, Variables.PopupMessage, null, false),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupImageFile, Variables.PopupImageFile),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupImage, SystemProperty.Hugevalue, Variables.PopupImage, null, false),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupEnabled, Variables.PopupEnabled),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                );
            
                // The Input arguments follow the constructor's order. Swapping two of the string
                // arguments would write each value into the other's property, because the types
                // alone would not catch it.
                using (SqlCommand command = CreateCommand(text))
                {
                    // Add parameters.
                    command.Parameters.AddRange(InstallationSetV3.Parameters(
                        new Input(
                            id,
                            name,
                            version,
                            reportingDatabaseServer,
                            reportingDatabaseName,
                            reportingEngine,
                            popupMessage,
                            popupMessageFile,
                            popupImageFile,
                            popupImage,
                            popupEnabled)));

                    // Execute the SQL command and send the result to the frontend.
                    SqlContext.Pipe.ExecuteAndSend(command);

                    // Get the output values.
                    count = 0;
                    // count starts at 0 and keeps that value if GetValue leaves it unchanged,
                    // which the check below treats as failure.
                    SqlHelper.GetValue<int>(command, Variables.Count, ref count);

                    // Success requires exactly 12, one affected row for each of the twelve
                    // property writes. A missing property row makes the whole call report 0, even
                    // though the other writes still ran.
                    if (count == 12)
                    {
                        // Example: when every write touches one row, Count is 12 and the caller
                        // receives 1. The caller sees only this flag, not which writes matched.
                        count = 1;
                    }
                    else
                    {
                        // Example: if the PopupImage row is missing, Count is 11 and the caller
                        // receives 0.
                        count = 0;
                    }
                }
            }
        }
    }
}
