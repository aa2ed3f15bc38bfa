using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Validation;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Framework;
using Zalmevik.DirectAudit.GatewayDatabase.Functions;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Update audit store database name
    /// </summary>
    public class AuditStoreDatabaseNameUpdate : GatewayStoredProcedure<AuditStoreDatabaseNameUpdate, AuditStoreDatabaseNameUpdate.Input, AuditStoreDatabaseNameUpdate.Output, AuditStoreDatabaseNameUpdate.Variables>
    {
        #region Protected Classes

        /// <summary>
        /// Input parameter for AuditStoreDatabaseNameUpdate stored procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store database identifier
            /// </summary>
            [InputMapping(0)]
            public Int32 Id;

            /// <summary>
            /// Audit store database name
            /// </summary>
            [InputMapping(1)]
            public String Name;

            /// <summary>
            /// Initialize a new <see cref="AuditStoreDatabaseNameUpdate.Input"/> instance
            /// </summary>
            /// <param name="id">Audit store database identifier</param>
            /// <param name="name">Audit store name</param>
            public Input(Int32 id, String name)
            {
                Id = id;
                Name = name;
            }
        }

        /// <summary>
        /// Output parameter for AuditStoreDatabaseNameUpdate stored procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Number of rows being updated in the database
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// Variables for AuditStoreDatabaseNameUpdate stored procedure
        /// </summary>
        public enum Variables : int
        {
            /// <summary>
            /// Audit store database identifier
            /// </summary>
            [Variable(Direction.Input)]
            Id,

            /// <summary>
            /// Audit store database name
            /// </summary>
            [Variable(Direction.Input)]
            Name,

            /// <summary>
            /// Number of rows was updated
            /// </summary>
            [Variable(Direction.Output)]
            Count
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Update audit store database name
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="id">Audit store database identifier</param>
        /// <param name="name">Audit store database name</param>
        /// <param name="count">Number of rows being updated in the database</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String clientVersion,
            Int32 id,
            String name,
            out Int32 count)
        {
            // The version check runs before the permission check, so an outdated client is
            // rejected without revealing whether it may modify this record.
            CheckVersion(clientVersion);

            // Permission is decided per audit store database identifier, not globally; an
            // identifier that does not exist goes through this check before the update runs.
            if (!CanModifyAuditStoreDatabaseProperties(id))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseNameUpdate stored procedure.");
            }

            // Count stays 0 if the update matches no row, for example when the identifier is
            // unknown.
            count = 0;

            // @@ROWCOUNT must be read in the statement right after the UPDATE, since any statement
            // in between would reset it.
            string SqlText = Build
                (
                "UPDATE", typeof(AuditStoreDatabase),

                "SET", AuditStoreDatabase.Name, "=", Variables.Name,

                "WHERE", AuditStoreDatabase.Id, "=", Variables.Id,

                "SET", Variables.Count, "=@@ROWCOUNT"
                );

            using (SqlCommand cmd = CreateCommand(SqlText))
            {
                // The name parameter is tied to the Name column's definition so that its SQL type
                // and length follow the table rather than the input string.
                cmd.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn
                    (
                        Parameters(new Input(
                                                id, name)),
                    Variables.Name,
                    AuditStoreDatabase.Name
                    ));


                // Execute the command locally and send its results straight to the client
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // A count of 0 means no record had this identifier; the update itself raises no
                // error in that case.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
        #endregion
    }
}
