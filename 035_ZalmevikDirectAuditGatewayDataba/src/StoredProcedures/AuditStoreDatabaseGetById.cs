using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.Validation;
using Zalmevik.DirectAudit.Framework;
using Zalmevik.DirectAudit.GatewayDatabase.Functions;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Retrieve audit store database entry by its identifier
    /// </summary>
    [Obsolete]
    public class AuditStoreDatabaseGetById : GatewayStoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
    {
        #region Protected Classes

        /// <summary>
        /// Input parameter for AuditStoreDatabaseGetById stored procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store database identifier
            /// </summary>
            [InputMapping(0)]
            public Int32 Id;

            /// <summary>
            /// Initialize a new <see cref="AuditStoreDatabaseGetById.Input"/> instance
            /// </summary>
            /// <param name="id">Audit store database identifier</param>
            public Input(Int32 id)
            {
                Id = id;
            }
        }

        /// <summary>
        /// Output parameter for AuditStoreDatabaseGetById stored procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Audit store identifier
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 AuditStoreId;

            /// <summary>
            /// Audit store database scope identifier
            /// </summary>
            [OutputMapping(2, SqlDbType.UniqueIdentifier)]
            public Guid Guid;

            /// <summary>
            /// Server, where the audit store database is
            /// </summary>
            [OutputMapping(3, SqlDbType.NVarChar, 255)]
            public String Server;

            /// <summary>
            /// Audit store database name
            /// </summary>
            [OutputMapping(4, SqlDbType.NVarChar, 255)]
            public String Database;

            /// <summary>
            /// Audit store database user name
            /// </summary>
            [OutputMapping(5, SqlDbType.NVarChar, 64)]
            public String Name;

            /// <summary>
            /// Audit store database type
            /// </summary>
            [OutputMapping(6, SqlDbType.Int)]
            public Int32 Type;

            /// <summary>
            /// Number of returned audit store database entry
            /// </summary>
            [OutputMapping(7, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// Variables for AuditStoreDatabaseGetById stored procedure
        /// </summary>
        public enum Variables
        {

            /// <summary>
            /// Audit store database identifier
            /// </summary>
            [Variable(Direction.Input)]
            Id,

            /// <summary>
            /// Audit store identifier
            /// </summary>
            [Variable(Direction.Output)]
            AuditStoreId,

            /// <summary>
            /// Audit store database scope identifier
            /// </summary>
            [Variable(Direction.Output)]
            Guid,

            /// <summary>
            /// Server name,, where the server is located
            /// </summary>
            [Variable(Direction.Output)]
            Server,

            /// <summary>
            /// Audit store database name
            /// </summary>
            [Variable(Direction.Output)]
            Database,

            /// <summary>
            /// Audit store database user name
            /// </summary>
            [Variable(Direction.Output)]
            Name,

            /// <summary>
            /// Audit store database type
            /// </summary>
            [Variable(Direction.Output)]
            Type,

            /// <summary>
            /// Number of retrieved entries
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieve audit store database entry by its identifier
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="id">Audit store database identifier</param>
        /// <param name="auditStoreId">Audit store identifier</param>
        /// <param name="guid">Audit store database scope identifier</param>
        /// <param name="server">Server name, where the audit store database is located</param>
        /// <param name="database">Audit store database name</param>
        /// <param name="name">Audit store database user name</param>
        /// <param name="type">Audit store database type</param>
        /// <param name="count">Number of retrieved entries</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String clientVersion,
            Int32 id,
            out Int32 auditStoreId,
            out Guid guid,
            out String server,
            out String database,
            out String name,
            out Int32 type,
            out Int32 count)
        {
            // The client version is checked before any output is assigned or any SQL is built, so
            // a caller with an unsupported version gets no query run at all.
            CheckVersion(clientVersion);

            // Out parameters must be assigned on every path; these defaults are what the caller
            // sees when no row matches the identifier.
            count = 0;
            auditStoreId = 0;
            guid = Guid.Empty;
            server = String.Empty;
            database = String.Empty;
            name = String.Empty;
            type = 0;

            // The SELECT assigns columns into output variables instead of returning a result set,
            // and the @@ROWCOUNT right after it tells whether a row with this identifier existed
            // (0 or 1 when Id is unique).
            string SqlText = Build
                (
                "SELECT",

                List
                    (
                        ToSql(Variables.AuditStoreId, "=", AuditStoreDatabase.AuditStoreId),
                        ToSql(Variables.Guid, "=", AuditStoreDatabase.Guid),
                        ToSql(Variables.Server, "=", AuditStoreDatabase.Server),
                        ToSql(Variables.Database, "=", AuditStoreDatabase.Database),
                        ToSql(Variables.Name, "=", AuditStoreDatabase.Name),
                        ToSql(Variables.Type, "=", AuditStoreDatabase.Type)
                    ),
                "FROM", typeof(AuditStoreDatabase),
                "WHERE", AuditStoreDatabase.Id, "=", Variables.Id,

                "SET", Variables.Count, "=@@ROWCOUNT"
                );

            using (SqlCommand cmd = CreateCommand(SqlText))
            {
                // Only the Id input is bound here; the output variables are declared as parameters
                // by the same mapping from the Output struct's positions.
                cmd.Parameters.AddRange(Parameters(new Input(
                                                id)));

                // Execute the command locally and send its results straight to the client
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Count is read first because the other output variables are only meaningful when
                // the SELECT matched a row.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);

                // When nothing matched, the SQL variables stay unassigned, so reading them is
                // skipped and the defaults above are returned unchanged.
                if (count > 0)
                {
                    // Each value is read by its Variables member, so the enum order and the Output
                    // mapping positions must stay in step.
                    SqlHelper.GetValue(cmd, Variables.AuditStoreId, ref auditStoreId);
                    SqlHelper.GetValue(cmd, Variables.Guid, ref guid);
                    SqlHelper.GetValue(cmd, Variables.Server, ref server);
                    SqlHelper.GetValue(cmd, Variables.Database, ref database);
                    SqlHelper.GetValue(cmd, Variables.Name, ref name);
                    SqlHelper.GetValue(cmd, Variables.Type, ref type);
                }
            }
        }
        #endregion
    }
}
