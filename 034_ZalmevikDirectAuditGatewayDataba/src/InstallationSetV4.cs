/*
 * Writes the installation's system properties, including DisableVideoAudit, as a SQL CLR stored
 * procedure gated on the caller being a management database administrator. It follows the same
 * path as InstallationSetV3: version and permission checks, one generated T-SQL batch of property
 * writes whose @@ROWCOUNT values are summed into Count, execution through the SQL context pipe,
 * then reading Count back. It differs in three ways. It makes thirteen writes instead of twelve,
 * each write's builder also receives Variables.Count, and any nonzero total reports success.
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
        /// Differs from InstallationSetV3 in the DisableVideoAudit input, the extra builder
        /// argument and the success rule. Unlike that class, it carries no Obsolete attribute.
        /// </summary>
        public class InstallationSetV4 : GatewayStoredProcedure<InstallationSetV4, InstallationSetV4.Input, InstallationSetV4.Output, InstallationSetV4.Variables>
        {
            #region Parameters

            /// <summary>
            /// Inputs take indices 0 to 11 in this order, so Count moves to index 12. The output
            /// index follows the last input.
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

                /// <summary>
                /// The one input not present in InstallationSetV3. It is written as the
                /// DisableVideoAudit system property.
                /// </summary>
                [Variable(Direction.Input)]
                DisableVideoAudit,

                [Variable(Direction.Output)]
                Count
            }

            /// <summary>
            /// Carries the twelve caller values into Parameters. Each field's InputMapping position
            /// matches its Variables member.
            /// </summary>
            public struct Input
            {
                /// <summary>
                /// Assigns all twelve fields, as the definite-assignment rule for struct
                /// constructors requires. disableVideoAudit is last, matching its index of 11.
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
                    Boolean popupEnabled,
                    Boolean disableVideoAudit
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
                    DisableVideoAudit = disableVideoAudit;
                }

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

                [InputMapping(10)]
                public Boolean PopupEnabled;

                /// <summary>
                /// Index 11 comes directly after PopupEnabled, in the same position as
                /// disableVideoAudit in the constructor and in the procedure's arguments.
                /// </summary>
                [InputMapping(11)]
                public Boolean DisableVideoAudit;
            }

            public struct Output
            {
                /// <summary>
                /// Index 12 follows the last input index of 11.
                /// </summary>
                [OutputMapping(12, SqlDbType.Int)]
                public Int32 Count;
            }
            
            #endregion Parameters

            /// <summary>
            /// As in InstallationSetV3, clientVersion only feeds the version check. count always
            /// leaves as 1 or 0.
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
                Boolean disableVideoAudit,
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
            
                // There are thirteen writes. Count is reset with = after the first and added to
                // after each of the others, so a run where every write touches one row totals 13.
                // Every builder call also receives Variables.Count as an extra argument, and the
                // Hugevalue overload used for PopupMessage and PopupImage gets it where
                // InstallationSetV3 passed null. GETDATE() again supplies the last update time
                // from the server's clock.
                String text = Build
                (
                    BuildSetSystemProperty(SystemPropertyItem.SystemId, Variables.Id, Variables.Count),
                    "SET",
                    Variables.Count, "= @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.SystemName, Variables.Name, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.SystemVersion, Variables.Version, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.LastUpdateTime, "GETDATE()", Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.ReportingEngine, Variables.ReportingEngine, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupMessage, SystemProperty.Hugevalue, Variables.PopupMessage, Variables.Count, false),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupImageFile, Variables.PopupImageFile, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupImage, SystemProperty.Hugevalue, Variables.PopupImage, Variables.Count, false),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.PopupEnabled, Variables.PopupEnabled, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.DisableVideoAudit, Variables.DisableVideoAudit, Variables.Count),
                    "SET",
                    Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                );
            
                // The arguments follow the Input constructor's order, with disableVideoAudit last.
                // Swapping two strings or the two Booleans would write each value into the other's
                // property.
                using (SqlCommand command = CreateCommand(text))
                {
                    // Add parameters.
                    command.Parameters.AddRange(InstallationSetV4.Parameters(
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
                            popupEnabled,
                            disableVideoAudit)));

                    // Execute the SQL command and send the result to the frontend.
                    SqlContext.Pipe.ExecuteAndSend(command);

                    // Get the output values.
                    count = 0;
                    // count starts at 0 and keeps that value if GetValue leaves it unchanged,
                    // which the check below reports as failure.
                    SqlHelper.GetValue<int>(command, Variables.Count, ref count);

                    // Any property write that touched a row counts as success. A partial update
                    // therefore still reports 1, unlike the older procedure, which needs all 12
                    // writes.
                    if (count > 0)
                    {
                        // Example: if only the SystemId and SystemName rows exist, Count is 2 and
                        // the caller still receives 1. Nothing shows that the other eleven writes
                        // matched no row.
                        count = 1;
                    }
                    else
                    {
                        // Only a batch in which no write touched a row, leaving Count at 0,
                        // reports failure.
                        count = 0;
                    }
                }
            }
        }
    }
}
