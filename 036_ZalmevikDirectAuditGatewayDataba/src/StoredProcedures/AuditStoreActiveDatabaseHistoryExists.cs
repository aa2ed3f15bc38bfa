using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Check whether the AuditDatabaseHistory exists for the given guid
    /// </summary>
    public class AuditStoreActiveDatabaseHistoryExists
        : GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryExists, AuditStoreActiveDatabaseHistoryExists.Input, AuditStoreActiveDatabaseHistoryExists.Output, AuditStoreActiveDatabaseHistoryExists.Variables>
    {
        #region Input
        public struct Input
        {
            /// <summary>
            /// Index 0 is the first slot after the client version; the output Exists takes index 1.
            /// </summary>
            [InputMapping(0)]
            public Guid Guid;

            public Input(Guid guid)
            {
                Guid = guid;
            }
        }
        #endregion
        #region Output
        public struct Output
        {
            /// <summary>
            /// Written back as a bit parameter and read into the bool after execution.
            /// </summary>
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
        }
        #endregion
        #region Variables
        public enum Variables
        {
            [Variable(Direction.Input)]
            Guid,
            [Variable(Direction.Output)]
            Exists,
        }

        /// <summary>
        /// Checks whether an active database history entry with the given guid exists.
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="guid">History entry's guid</param>
        /// <param name="exists">Output parameter containing the outcome of the check </param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, out bool exists)
        {
            // Reject callers whose version check fails before any query is built or run.
            CheckVersion(clientVersion);

            // Start from false so the output parameter holds a defined value even if reading it
            // back yields nothing.
            exists = false;

            // The query only sets the output variable, so it never returns rows; a guid with no
            // history entry leaves Exists at 0.
            string commandText = Build(
                "IF EXISTS(SELECT", AuditStoreActiveDatabaseHistory.Id, "FROM", typeof(AuditStoreActiveDatabaseHistory), "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid,
                    ")", "SET", Variables.Exists, "=", "1", "ELSE", "SET", Variables.Exists, "=", "0");

            using (var command = CreateCommand(commandText))
            {
                // The input mapping index 0 binds the guid to the Guid variable used in the WHERE
                // clause.
                command.Parameters.AddRange(Parameters(new Input(guid)));

                // Execute the query and send the results to the client.
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);

                // Initialize the output parameters
                SqlHelper.GetValue<bool>(command, Variables.Exists, ref exists);
            }
        }
        #endregion
    }

}
