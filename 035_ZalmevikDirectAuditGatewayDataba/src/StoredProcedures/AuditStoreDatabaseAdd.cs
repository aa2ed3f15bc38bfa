using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Attach existent audit store database file
    /// </summary>
    [Obsolete]
    public class AuditStoreDatabaseAdd : GatewayStoredProcedure<AuditStoreDatabaseAdd, AuditStoreDatabaseAdd.Input, AuditStoreDatabaseAdd.Output, AuditStoreDatabaseAdd.Variables>
    {
        #region Protected Classes 

        /// <summary>
        /// Input parameter for AuditStoreDatabaseAdd stored procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store identifier
            /// </summary>
            [InputMapping(0)]
            public Int32 AuditStoreId;

            /// <summary>
            /// Audit store database scope identifier
            /// </summary>
            [InputMapping(1)]
            public Guid Guid;

            /// <summary>
            /// Audit store database name
            /// </summary>
            [InputMapping(2)]
            public String Name;

            /// <summary>
            /// Server, where the audit store database is
            /// </summary>
            [InputMapping(3)]
            public String Server;

            /// <summary>
            /// Audit store database name
            /// </summary>
            [InputMapping(4)]
            public String Database;

            /// <summary>
            /// Audit store database type
            /// </summary>
            [InputMapping(5)]
            public Int32 Type;

            /// <summary>
            /// Initialize a new <see cref="AuditStoreDatabaseAdd.Input"/> instance
            /// </summary>
            /// <param name="auditStoreId">Audit store identifier</param>
            /// <param name="guid">Audit store database scope identifier</param>
            /// <param name="name">Audit store database user name</param>
            /// <param name="server">Server name, where the audit store database is located</param>
            /// <param name="database">Audit store database name</param> 
            /// <param name="type">Audit store database type</param>
            public Input(Int32 auditStoreId, Guid guid, String name, String server, String database, Int32 type)
            {
                AuditStoreId = auditStoreId;
                Guid = guid;
                Name = name;
                Server = server;
                Database = database;
                Type = type;
            }
        }

        /// <summary>
        /// Output parameter for AuditStoreDatabaseAdd stored procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Audit store database idenfitier
            /// </summary>
            [OutputMapping(6, SqlDbType.Int)]
            public Int32 Id;

            /// <summary>
            /// Number of database added
            /// </summary>
            [OutputMapping(7, SqlDbType.Int)]
            public Int32 Count;
        }


        /// <summary>
        /// Variables for AuditStoreDatabaseAdd stored procedure
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Audit store identifier
            /// </summary>
            [Variable(Direction.Input)]
            AuditStoreId,

            /// <summary>
            /// Audit store database scope identifier
            /// </summary>
            [Variable(Direction.Input)]
            Guid,

            /// <summary>
            /// Audit store database name
            /// </summary>
            [Variable(Direction.Input)]
            Name,   

            /// <summary>
            /// Server name, where the audit store database is located
            /// </summary>
            [Variable(Direction.Input)]
            Server,

            /// <summary>
            /// Audit store database name
            /// </summary>
            [Variable(Direction.Input)]
            Database,

            /// <summary>
            /// Audit store database type
            /// </summary>
            [Variable(Direction.Input)]
            Type,

            /// <summary>
            /// Audit store database identifier
            /// </summary>
            [Variable(Direction.Output)]
            Id,

            /// <summary>
            /// Number of added audit store databases
            /// </summary>
            [Variable(Direction.Output)]
            Count
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Attach existent audit store database file
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="auditStoreId">Audit store identifier</param>
        /// <param name="guid">Audit store database scope identifier</param>
        /// <param name="name">Audit store database user name</param>
        /// <param name="server">Server name, where the audit store database is located</param>
        /// <param name="database">Audit store database name</param>
        /// <param name="type">Audit store database type</param>
        /// <param name="id">Audit store database idenfitier</param>
        /// <param name="count">Number of added database</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String clientVersion,
            Int32 auditStoreId,
            Guid guid,
            String name,
            String server,
            String database,
            Int32 type,
            out Int32 id,
            out Int32 count)
        {
            // Validation order is version, then permission on the target audit store, then
            // database type, so each failure is reported before anything is written.
            CheckVersion(clientVersion);

            // Adding a database needs management rights on the parent audit store, a different
            // check from the one guarding property updates.
            if (!CanManageAuditStore(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAdd stored procedure.");
            }

            // A type value is cast to the enum without a range check, so only the version 1 value
            // is refused here; other numbers pass through to the insert.
            if ((AuditStoreDatabaseType)type == AuditStoreDatabaseType.SqlDatabaseVersion1)
            {
                // Error state 120 identifies this refusal to callers, so it should not be changed
                // on its own.
                RaiseError((ErrorState)120, "Cannot attach DirectAudit Version 1 database.");     
            }
            
            // Both outputs stay 0 if the insert adds no row.
            id = 0;
            count = 0;

            // SCOPE_IDENTITY is used so the identity of this insert is returned, not one produced
            // by a trigger in another scope; it must come after the INSERT in the same batch.
            string SqlText = Build
                (   
                "INSERT INTO", typeof(Tables.AuditStoreDatabase),
                "(", List(
                    AuditStoreDatabase.AuditStoreId,
                    AuditStoreDatabase.Guid,
                    AuditStoreDatabase.Name,
                    AuditStoreDatabase.Server,
                    AuditStoreDatabase.Database,
                    AuditStoreDatabase.Type), ")",
                "VALUES",
                "(", List(
                        Variables.AuditStoreId,
                        Variables.Guid,
                        Variables.Name,
                        Variables.Server,
                        Variables.Database,
                        Variables.Type), ")",

                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"                
                );

            using (SqlCommand cmd = CreateCommand(SqlText))
            {
                // The three nested calls tie the Name, Server and Database parameters to their
                // column definitions in turn, so each parameter takes that column's SQL type and
                // length.
                cmd.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn
                        (
                       SqlHelper.DefineReferenceTableColumn
                           (
                        SqlHelper.DefineReferenceTableColumn
                            (
                                Parameters(new Input(
                                                auditStoreId, guid, name, server, database, type)),

                    Variables.Name,
                    AuditStoreDatabase.Name
                    ),
                    Variables.Server,
                    AuditStoreDatabase.Server
                    ),
                    Variables.Database,
                    AuditStoreDatabase.Database
                    ));


                // Execute the command locally and send its results straight to the client
                SqlContext.Pipe.ExecuteAndSend(cmd);

                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // The new identifier is read only when a row was inserted, since SCOPE_IDENTITY is
                // NULL otherwise.
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.Id, ref id);
                }
            }

            // The installation's last update timestamp is changed only after a successful insert,
            // so a failed or empty insert leaves it alone.
            if (count > 0)
            {
                // last update timestamp
                SetInstallationLastUpdate();
            }
        }
        #endregion
    }
}
