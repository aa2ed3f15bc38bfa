/*
 * Writes thirteen installation settings into the system property store in one T-SQL batch and
 * reports success as 1 or 0. The settings are the twelve written by InstallationSetV3 plus
 * DisableVideoAudit. StoredProcedure checks the client version and the caller's management
 * database administrator status. It then builds one BuildSetSystemProperty step per property,
 * passing Variables.Count into each, and follows each step with a statement that folds @@ROWCOUNT
 * into Count. Input supplies the twelve caller values as parameters, and Output maps Count back.
 * Unlike the InstallationSetV3 rule of exactly 12, any positive row total counts as success.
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
    public class InstallationSetV4 : GatewayStoredProcedure< InstallationSetV4, InstallationSetV4.Input, InstallationSetV4.Output, InstallationSetV4.Variables >
    {
        /// <summary>
        /// The fields are those of InstallationSetV3.Input plus DisableVideoAudit at index 11.
        /// Field order, constructor arguments and the Input members of Variables all follow the
        /// InputMapping indices.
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

            // @PopupEnabled             BIT,
            [InputMapping(10)]
            public bool PopupEnabled;

            // @DisableVideoAudit       BIT
            [InputMapping(11)]
            public bool DisableVideoAudit;

            /// <summary>
            /// Each field is assigned from the argument in the same position. A new setting needs a
            /// field, a mapping index, a constructor argument and a Variables member, all at the
            /// same position.
            /// </summary>
            public Input(Guid id, string name, string version, string reportingDatabaseServer, string reportingDatabaseName, string reportingEngine, string popupMessage, string popupMessageFile, string popupImageFile, string popupImage, bool popupEnabled, bool disableVideoAudit)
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
        }

        /// <summary>
        /// Count is at index 12 because it is the thirteenth Variables member, after the twelve
        /// inputs.
        /// </summary>
        public struct Output
        {
            // @Count                     INT                OUT

            [OutputMapping(12, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Members follow parameter order: twelve inputs, then Count. LastUpdateTime has no
        /// variable because the batch supplies GETDATE().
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

            [Variable(Direction.Input)]
            DisableVideoAudit,

            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user" )]
        public static void StoredProcedure(string clientVersion, Guid id, string name, string version, string reportingDatabaseServer, string reportingDatabaseName, string reportingEngine, string popupMessage, string popupMessageFile, string popupImageFile, string popupImage, bool popupEnabled, bool disableVideoAudit, out int count)
        {
            CheckVersion(clientVersion);
            // This check comes after CheckVersion and before any SQL is built or executed.
            if( !IsManagementDatabaseAdministrator )
            {
                RaiseUnauthorizedException( "You have no permission to execute InstallationSetV3 stored procedure." );
            }
            // Each step here also receives Variables.Count, which the InstallationSetV3 batch does
            // not pass, and the Hugevalue overload gets Count where InstallationSetV3 passes null.
            // Count is still started by the first '= @@ROWCOUNT' and then increased after each of
            // the thirteen writes, so one row per write gives 13. LastUpdateTime again takes
            // GETDATE().
            string cmdText = Build
            (
                BuildSetSystemProperty(db.Tables.SystemPropertyItem.SystemId, Variables.Id, Variables.Count),
                "SET", Variables.Count, "= @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.SystemName, Variables.Name, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.SystemVersion, Variables.Version, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.LastUpdateTime, "GETDATE()", Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.ReportingDatabaseServer, Variables.ReportingDatabaseServer, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.ReportingDatabaseName, Variables.ReportingDatabaseName, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.ReportingEngine, Variables.ReportingEngine, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupMessage, db.Tables.SystemProperty.Hugevalue, Variables.PopupMessage, Variables.Count, false),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT", 

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupMessageFile, Variables.PopupMessageFile, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT", 

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupImageFile, Variables.PopupImageFile, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT", 

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupImage, db.Tables.SystemProperty.Hugevalue, Variables.PopupImage, Variables.Count, false),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",  

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.PopupEnabled, Variables.PopupEnabled, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",

                BuildSetSystemProperty(db.Tables.SystemPropertyItem.DisableVideoAudit, Variables.DisableVideoAudit, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
            );
            using( SqlCommand command = CreateCommand(cmdText) )
            {
                // There are twelve arguments in InputMapping order, with disableVideoAudit last at
                // index 11.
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
                    popupEnabled,
                    disableVideoAudit
                );
                command.Parameters.AddRange( Parameters( input ) );

                // The batch runs and its results reach the client through the SQL CLR pipe. The
                // Count output is read only after this call.
                SqlContext.Pipe.ExecuteAndSend(command);
                // count must hold a value before it can be passed by ref to GetValue.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // Any positive total reports 1. Thirteen one-row writes total 13 and succeed, and
                // so does a batch where only one write touched a row and the total is 1. Only a
                // total of 0 reports 0.
                if (count > 0)
                {
                    count = 1;
                }
                else
                {
                    count = 0;
                }
            }
        }
    }
}
