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
    /// Update audit store database additional connection parameters
    /// </summary>
    public class
        AuditStoreDatabaseAdditionalConnectionParametersUpdate
        : GatewayStoredProcedure
              <AuditStoreDatabaseAdditionalConnectionParametersUpdate,
                  AuditStoreDatabaseAdditionalConnectionParametersUpdate.Input,
                  AuditStoreDatabaseAdditionalConnectionParametersUpdate.Output,
                  AuditStoreDatabaseAdditionalConnectionParametersUpdate.Variables>
    {
        #region Protected Classes

        /// <summary>
        /// Input parameter for
        /// <see cref="AuditStoreDatabaseAdditionalConnectionParametersUpdate"/> stored
        /// procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store database identifier
            /// </summary>
            [InputMapping(0)]
            public Int32 Id;

            /// <summary>
            /// Audit store database additional connection parameters
            /// </summary>
            [InputMapping(1)]
            public String AdditionalConnectionParameters;

            /// <summary>
            /// Initialize a new
            /// <see cref="AuditStoreDatabaseAdditionalConnectionParametersUpdate.Input"/>
            /// instance
            /// </summary>
            /// <param name="id">Audit store database identifier</param>
            /// <param name="additionalConnectionParameters">
            /// Audit store database additional connection parameters
            /// </param>
            public Input(Int32 id, String additionalConnectionParameters)
            {
                Id = id;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Output parameter for
        /// <see cref="AuditStoreDatabaseAdditionalConnectionParametersUpdate"/> stored
        /// procedure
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
        /// Variables for <see cref="AuditStoreDatabaseAdditionalConnectionParametersUpdate"/>
        /// stored procedure
        /// </summary>
        public enum Variables : int
        {
            /// <summary>
            /// Audit store database identifier
            /// </summary>
            [Variable(Direction.Input)]
            Id,

            /// <summary>
            /// Audit store database additional connection parameters
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            /// <summary>
            /// Number of retrieved entries
            /// </summary>
            [Variable(Direction.Output)]
            Count
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Update audit store database additional connection parameters
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="id">Audit store database identifier</param>
        /// <param name="additionalConnectionParameters">
        /// Audit store database additional connection parameters
        /// </param>
        /// <param name="count">Number of rows being updated in the database</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String clientVersion,
            Int32 id,
            String additionalConnectionParameters,
            out Int32 count)
        {
            // The client version is checked first, before permissions or any SQL.
            CheckVersion(clientVersion);

            // The same per-database permission check as the rename procedure guards this update,
            // so both settings share one authorization rule.
            if (!CanModifyAuditStoreDatabaseProperties(id))
            {
                RaiseUnauthorizedException(
                    "You have no permission to execute AuditStoreDatabaseAdditionalConnectionParametersUpdate stored procedure.");
            }

            // Count is set before the command runs, so it holds 0 when no record matches.
            count = 0;

            // Only the additional connection parameters column is changed; the server, database,
            // name and type stay as they were.
            string SqlText = Build
                (
                "UPDATE", typeof(AuditStoreDatabase),

                "SET",
                    AuditStoreDatabase.AdditionalConnectionParameters, "=",
                    Variables.AdditionalConnectionParameters,

                "WHERE", AuditStoreDatabase.Id, "=", Variables.Id,

                "SET", Variables.Count, "=@@ROWCOUNT"
                );

            using (SqlCommand cmd = CreateCommand(SqlText))
            {
                // The parameter takes the column's SQL type and length from the
                // AdditionalConnectionParameters column, so a longer value is limited by the table
                // definition.
                cmd.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn
                    (
                        Parameters(new Input(
                                                id,
                                                additionalConnectionParameters)),
                    Variables.AdditionalConnectionParameters,
                    AuditStoreDatabase.AdditionalConnectionParameters
                    ));


                // Execute the command locally and send its results straight to the client
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Callers can tell a missing identifier apart from a successful update only
                // through this count.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }

        #endregion
    }
}
