/*
 * Answers whether any AuditStoreActiveDatabaseHistory row carries a given Guid, whichever audit
 * store it belongs to. The stored procedure checks the client version and builds an IF EXISTS
 * batch that writes 1 or 0 into the Exists variable. It binds the Guid through Input, runs the
 * batch through the SQL CLR pipe and reads Exists back into the out parameter. Input, Output and
 * Variables describe the same Guid-in, bit-out shape that the base class is parameterized on.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Transactions;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Check if audit store active database history exists or not
    /// </summary>
    public class AuditStoreActiveDatabaseHistoryExists : GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryExists, AuditStoreActiveDatabaseHistoryExists.Input, AuditStoreActiveDatabaseHistoryExists.Output, AuditStoreActiveDatabaseHistoryExists.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, out bool exists)
        {
            CheckVersion(clientVersion);
            // C# requires the out parameter to be assigned on every path, so false is the value
            // reported until the Exists variable is read after execution.
            exists = false;

            // Both branches of the IF set Exists, so after the batch runs the output variable
            // holds 1 or 0 and is never left unassigned.
            string sql = Build("IF EXISTS(SELECT", AuditStoreActiveDatabaseHistory.Id, "FROM", typeof(AuditStoreActiveDatabaseHistory), "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid, ")",
                "SET", Variables.Exists, "=", "1", "ELSE",
                "SET", Variables.Exists, "=", "0");

            using (var cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(guid)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
            }
        }

        /// <summary>
        /// Input definition
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid Guid;

            /// <summary>
            /// Input definition constructor
            /// </summary>
            /// <param name="guid"></param>
            public Input(Guid guid)
            {                
                this.Guid = guid;
            }
        }

        /// <summary>
        /// Output definition
        /// </summary>
        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
        }

        public enum Variables
        {
            [Variable]
            Guid,
            [Variable(Direction = Direction.Output)]
            Exists,
        }
    }
}
