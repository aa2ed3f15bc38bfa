/*
 * Writes twelve installation settings into the system property store in one T-SQL batch and
 * reports whether the write went through: identity, name, version, a last-update timestamp,
 * reporting server, database and engine, and pop-up message and image settings. StoredProcedure
 * checks the client version and the caller's management database administrator status. It then
 * builds one BuildSetSystemProperty step per property, each followed by a statement that folds
 * @@ROWCOUNT into the Count variable. Input carries the eleven caller-supplied values as
 * parameters, Variables names them plus the Count output, and Output maps Count back. After the
 * batch runs, the row total is collapsed into a 1-or-0 result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using db = Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Marked Obsolete. InstallationSetV4 in this document takes the same inputs plus
    /// DisableVideoAudit and judges success by a different row-count rule.
    /// </summary>
    [Obsolete("19.49.0.0")]
    public class InstallationSetV3 : GatewayStoredProcedure< InstallationSetV3, InstallationSetV3.Input, InstallationSetV3.Output, InstallationSetV3.Variables >
    {
        /// <summary>
        /// The InputMapping indices 0–10 follow the order of the Input members of Variables. The
        /// constructor takes its arguments in that same order.
        /// </summary>
        public struct Input
        {
            // @Id                       UNIQUEIDENTIFIER,
            [InputMapping(0)]
            public Guid Id;

            // @Name                     NVARCHAR( 64 ),
            [InputMapping(1)]
            public string Name;

            // @Version                  NVARCHAR( 64 ),
            [InputMapping(2)]
            public string Version;

            // @ReportingDatabaseServer   NVARCHAR( 64 ),
            [InputMapping(3)]
            public string ReportingDatabaseServer;

            // @ReportingDatabaseName     NVARCHAR( 64 ),
            [InputMapping(4)]
            public string ReportingDatabaseName;

            // @ReportingEngine           NVARCHAR( 64 ),
            [InputMapping(5)]
            public string ReportingEngine;

            // @PopupMessage             NVARCHAR( MAX ),
            [InputMapping(6)]
            public string PopupMessage;

            // @PopupMessageFile         NVARCHAR( 255 ),
            [InputMapping(7)]
            public string PopupMessageFile;

            // @PopupImageFile           NVARCHAR( 255 ),
            [InputMapping(8)]
            public string PopupImageFile;

            // @PopupImage               NVARCHAR( MAX ),
            [InputMapping(9)]
            public string PopupImage;

            // @PopupEnabled             BIT
            [InputMapping(10)]
            public bool PopupEnabled;

            /// <summary>
            /// Every field is assigned from the argument in the same position, so argument order
            /// must stay aligned with the mapping indices.
            /// </summary>
            public Input(Guid id, string name, string version, string reportingDatabaseServer, string reportingDatabaseName, string reportingEngine, string popupMessage, string popupMessageFile, string popupImageFile, string popupImage, bool popupEnabled)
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
        }
        
        /// <summary>
        /// Count is at mapping index 11 because it is the twelfth Variables member, after the
        /// eleven inputs.
        /// </summary>
        public struct Output
        {
            // @Count                     INT                OUT

            [OutputMapping(11, SqlDbType.Int)]
            public int Count;
        }
        
        /// <summary>
        /// Members are declared in parameter order: the eleven inputs first, then the Count output.
        /// LastUpdateTime has no variable because its value comes from GETDATE() inside the batch.
        /// </summary>
        public enum Variables
        {
            [Variable( Direction.Input )]
            Id, 
                                           
            [Variable( Direction.Input )]
            Name, 
                                        
            [Variable( Direction.Input )]
            Version, 
                                        
            [Variable( Direction.Input )]
            ReportingDatabaseServer,  
            
            [Variable( Direction.Input )]
            ReportingDatabaseName,  
                                    
            [Variable( Direction.Input )]
            ReportingEngine,
                                    
            [Variable( Direction.Input )]
            PopupMessage, 
            
            [Variable( Direction.Input )]
            PopupMessageFile, 
                                    
            [Variable( Direction.Input )]
            PopupImageFile, 
            
            [Variable( Direction.Input )]
            PopupImage, 
                                    
            [Variable( Direction.Input )]
            PopupEnabled,           
            
            [Variable( Direction.Output )]
            Count
        }

        [StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user" )]
        public static void StoredProcedure(string clientVersion, Guid id, string name, string version, string reportingDatabaseServer, string reportingDatabaseName, string reportingEngine, string popupMessage, string popupMessageFile, string popupImageFile, string popupImage, bool popupEnabled, out int count)
        {
            CheckVersion(clientVersion);
            // The administrator check comes after CheckVersion and ahead of building or sending
            // any SQL.
            if( !IsManagementDatabaseAdministrator )
            {
                RaiseUnauthorizedException( "You have no permission to execute InstallationSetV3 stored procedure." );
            }
            // The batch makes twelve writes, each followed by a Count update. Only the first
            // update uses '= @@ROWCOUNT', so Count starts from the SystemId write; every later
            // update adds, giving 1, 2, up to 12 when each write touches one row. LastUpdateTime
            // takes the server-side expression GETDATE() rather than a caller value. PopupMessage
            // and PopupImage use the overload that names the SystemProperty.Hugevalue column,
            // matching their NVARCHAR(MAX) inputs.
            string cmdText = Build
            (
                BuildSetSystemProperty(db.Tables.SystemPropertyItem.SystemId, Variables.Id),
                "SET", Variables.Count, "= @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.SystemName, Variables.Name),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.SystemVersion, Variables.Version),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.LastUpdateTime, "GETDATE()"),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.ReportingEngine, Variables.ReportingEngine),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupMessage, db.Tables.SystemProperty.Hugevalue, Variables.PopupMessage, null, false),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupImageFile, Variables.PopupImageFile),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupImage, db.Tables.SystemProperty.Hugevalue, Variables.PopupImage, null, false),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupEnabled, Variables.PopupEnabled),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
            );

            using( SqlCommand command = CreateCommand(cmdText) )
            {
                // Arguments follow the constructor's order, which matches the InputMapping
                // indices. Swapping two string arguments would still compile but would bind each
                // value to the wrong property.
                Input input = new Input(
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
                    popupEnabled
                );
                command.Parameters.AddRange( Parameters( input ) );

                // The batch runs and its results are sent to the client through the SQL CLR pipe.
                // Count is read from the command only after this call.
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // Success needs exactly 12 affected rows, one for each property; any other total,
                // including more than 12, is reported as 0.
                if (12 == count)
                {
                    // For example, twelve writes of one row each total 12 and report 1.
                    count = 1;
                }
                else
                {
                    // A batch where one write touches no row totals 11 and reports 0.
                    count = 0;
                }
            }
        }
    }
}
