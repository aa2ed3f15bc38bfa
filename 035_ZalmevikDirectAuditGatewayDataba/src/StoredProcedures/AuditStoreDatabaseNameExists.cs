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
    /// Check if audit store database with specified name already exists
    /// </summary>
    public class AuditStoreDatabaseNameExists : GatewayStoredProcedure<AuditStoreDatabaseNameExists, AuditStoreDatabaseNameExists.Input, AuditStoreDatabaseNameExists.Output, AuditStoreDatabaseNameExists.Variables>
    {
        #region Protected Classes

        /// <summary>
        /// Input parameter for AuditStoreDatabaseNameExists stored procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store database name
            /// </summary>
            [InputMapping(0)]
            public String Name;

            /// <summary>
            /// Initialize a new <see cref="AuditStoreDatabaseNameExists.Input"/> instance
            /// </summary>
            /// <param name="name">Audit store database name</param>
            public Input(String name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Output parameter for AuditStoreDatabaseNameExists stored procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Audit store database is exists
            /// </summary>
            [OutputMapping(1, SqlDbType.Bit)]
            public Boolean Exists;
        }

        /// <summary>
        /// Variables for AuditStoreDatabaseNameExists stored procedure
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Audit store database name
            /// </summary>
            [Variable(Direction.Input)]
            Name,

            /// <summary>
            /// Audit store database is exists
            /// </summary>
            [Variable(Direction.Output)]
            Exists
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Check if audit store database with specified name already exists
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="name">Audit store database name</param>
        /// <param name="exists">Audit store database existence</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String clientVersion,
            String name,
            out Boolean exists)
        {
            // Only the version is checked here; no permission check guards this lookup.
            CheckVersion(clientVersion);

            // False is the default returned if the command fails to set the output variable.
            exists = false;

            // IF EXISTS stops at the first match, and the two SET branches make Exists always 1 or
            // 0, never NULL; the comparison follows the column's collation.
            string SqlText = Build
                (
                "IF EXISTS(SELECT", AuditStoreDatabase.Name,
                "FROM", typeof(AuditStoreDatabase),
                "WHERE", AuditStoreDatabase.Name, "=", Variables.Name, ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE",
                "SET", Variables.Exists, "=", "0"
                );

            using (SqlCommand cmd = CreateCommand(SqlText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(
                                                name)));

                // Execute the command locally and send its results straight to the client
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Exists is read only after ExecuteAndSend, since output parameters are filled
                // once the batch finishes.
                SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
            }
        }
        #endregion
    }
}
