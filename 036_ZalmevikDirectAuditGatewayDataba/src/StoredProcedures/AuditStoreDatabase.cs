/*
 * Exposes rows of the AuditStoreDatabase table to callers through four SQL CLR stored procedures,
 * plus one check for whether a row exists. Each procedure calls CheckVersion with the client
 * version before doing anything else. It then builds its SQL from table, column and Variables
 * tokens, binds its arguments through an Input struct and runs the command on SqlContext.Pipe.
 * That sends any result set straight to the caller. The Output structs tie result fields to table
 * column ordinals, and each Variables enum sets the index and direction of every SQL variable the
 * command uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Returns every row of one audit store, whatever its type. Output maps column ordinals 0 to 5
    /// and then 7, so ordinal 6 is not part of the result.
    /// </summary>
    public class AuditStoreDatabaseList : GatewayStoredProcedure<AuditStoreDatabaseList, AuditStoreDatabaseList.Input, AuditStoreDatabaseList.Output, AuditStoreDatabaseList.Variables>
    {
        public struct Input
        {
            /// <summary>
            /// Index 0 matches Variables.AuditStoreId = 0, the placeholder that Build puts into the
            /// WHERE clause.
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                this.AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 0)]
            public int Id;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 1)]
            public int AuditStoreId;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 2)]
            public Guid Guid;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 3)]
            public string Name;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 4)]
            public string Server;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 5)]
            public string Database;

            /// <summary>
            /// Type reads ordinal 7, not 6.
            /// </summary>
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 7)]
            public int Type;
        }

        public enum Variables
        {
            // Variables of SP:
            [Variable(Direction.Input)] AuditStoreId = 0
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int auditStoreId)
        {
            CheckVersion(clientVersion);

            // The store id becomes a SQL variable rather than a literal. For auditStoreId 5, the
            // query matches rows whose AuditStoreId equals the bound value 5.
            var commandText = Build(
                SELECT, AllColumns,
                FROM, typeof(Tables.AuditStoreDatabase),
                WHERE, Tables.AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId);

            using (SqlCommand command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }

    public partial class AuditStoreDatabaseListAll : GatewayStoredProcedure<AuditStoreDatabaseListAll, AuditStoreDatabaseListAll.Input, AuditStoreDatabaseListAll.Output, AuditStoreDatabaseListAll.Variables>
    {
        /// <summary>
        /// Lists rows from all audit stores, but only those of type 1. It takes no arguments, so
        /// the Input struct and the Variables enum below are empty.
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion)
        {
            AuditStoreDatabaseListAll.CheckVersion(clientVersion);
            // The added spaces only separate tokens. The seven selected columns are in the same
            // order as the Output fields.
            string commandText =
                " SELECT " + " " +
                "[AuditStoreDatabase].[Id]," + " " +
                "[AuditStoreDatabase].[AuditStoreId]," + " " +
                "[AuditStoreDatabase].[Guid]," + " " +
                "[AuditStoreDatabase].[Name]," + " " +
                "[AuditStoreDatabase].[Server]," + " " +
                "[AuditStoreDatabase].[Database]," + " " +
                "[AuditStoreDatabase].[Type]" + " " +
                " FROM " + " " +
                "[AuditStoreDatabase]" +
                " WHERE [Type] = 1";

            using (SqlCommand command = AuditStoreDatabaseListAll.CreateCommand(commandText))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            /// <summary>
            /// The ordinals match the other Output structs, so Type again comes from ordinal 7.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.AuditStoreDatabase), 0)]
            public int Id;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.AuditStoreDatabase), 1)]
            public int AuditStoreId;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.AuditStoreDatabase), 2)]
            public Guid Guid;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.AuditStoreDatabase), 3)]
            public string Name;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.AuditStoreDatabase), 4)]
            public string Server;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.AuditStoreDatabase), 5)]
            public string Database;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.AuditStoreDatabase), 7)]
            public int Type;
        }
        /// <summary>
        /// These exist only to fill the generic parameters of the base class. No parameter is ever
        /// bound.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }

    /// <summary>
    /// Filters by both store id and type. Output leaves out Type, because every row returned has
    /// the type the caller passed in.
    /// </summary>
    public class AuditStoreDatabaseListByType : GatewayStoredProcedure<AuditStoreDatabaseListByType, AuditStoreDatabaseListByType.Input, AuditStoreDatabaseListByType.Output, AuditStoreDatabaseListByType.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            [InputMapping(1)]
            public int Type;

            /// <summary>
            /// The argument order follows InputMapping 0 and 1, which match Variables.AuditStoreId
            /// = 0 and Variables.Type = 1.
            /// </summary>
            public Input(int auditStoreId, int type)
            {
                this.AuditStoreId = auditStoreId;
                this.Type = type;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 0)]
            public int Id;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 1)]
            public int AuditStoreId;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 2)]
            public Guid Guid;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 3)]
            public string Name;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 4)]
            public string Server;

            [ColumnMapping(typeof(Tables.AuditStoreDatabase), 5)]
            public string Database;
        }

        public enum Variables
        {
            // Variables of SP:
            [Variable(Direction.Input)] AuditStoreId = 0,
            [Variable(Direction.Input)] Type = 1
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, int type)
        {
            CheckVersion(clientVersion);

            // PG-8195: Do not return audit store database of type 2 (XAM utility mode) 
            if (type != (int)Tables.AuditStoreDatabase.AuditStoreDatabaseType.XAM)
            {
                // Runs only when type is not the XAM value. For XAM the procedure returns without
                // sending any result set, so the caller gets neither rows nor an error.
                var commandText = Build(
                      SELECT, List(
                          Tables.AuditStoreDatabase.Id,
                          Tables.AuditStoreDatabase.AuditStoreId,
                          Tables.AuditStoreDatabase.Guid,
                          Tables.AuditStoreDatabase.Name,
                          Tables.AuditStoreDatabase.Server,
                          Tables.AuditStoreDatabase.Database),
                      FROM, typeof(Tables.AuditStoreDatabase),
                      WHERE, Tables.AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId,
                      AND, Tables.AuditStoreDatabase.Type, "=", Variables.Type);

                using (SqlCommand command = CreateCommand(commandText))
                {
                    // Both values are bound as parameters, for example store 5 and type 1 give
                    // WHERE AuditStoreId = 5 AND Type = 1.
                    command.Parameters.AddRange(Parameters(new Input(auditStoreId, type)));
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
        }
    }

    /// <summary>
    /// Reports through an output parameter whether any row has the given server and database pair.
    /// </summary>
    public class AuditStoreDatabaseExists : GatewayStoredProcedure<AuditStoreDatabaseExists, AuditStoreDatabaseExists.Input, AuditStoreDatabaseExists.Output, AuditStoreDatabaseExists.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string Server;

            [InputMapping(1)]
            public string Database;

            public Input(string server, string database)
            {
                this.Server = server;
                this.Database = database;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Index 2 and Bit match the Exists entry of Variables, the only output-direction
            /// variable here.
            /// </summary>
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Exists;
        }

        public enum Variables
        {
            // Variables of SP:
            [Variable(Direction.Input)] Server = 0,
            [Variable(Direction.Input)] Database = 1,
            [Variable(Direction.Output)] Exists = 2
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        // PG-8618: Client version is required so that client can verify its compatibility with server, and add backwards compatibility support.
        public static void StoredProcedure(string clientVersion, string server, string database, out bool exists)
        {
            CheckVersion(clientVersion);

            // The batch sets the output variable to 1 when at least one row matches and to 0
            // otherwise. For example, server S1 and database D1 with one matching row set it to 1.
            var commandText = Build(
                "IF EXISTS(SELECT 1 FROM",  typeof(Tables.AuditStoreDatabase),
                WHERE, Tables.AuditStoreDatabase.Server, "=", Variables.Server,
                AND, Tables.AuditStoreDatabase.Database, "=", Variables.Database, ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE",
                "SET", Variables.Exists, "=", "0");

            using (SqlCommand command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(Parameters(new Input(server, database)));
                // The batch has no SELECT, so this sends no rows; it only runs the IF and SET
                // statements.
                SqlContext.Pipe.ExecuteAndSend(command);

                // The out parameter must be assigned before it can be passed by ref, so false is
                // set first. GetValue then reads the Exists variable from the command into it.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }
    }
}
