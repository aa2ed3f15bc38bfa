/*
 * Adds one permission row linking a query to a trustee SID, with a trustee type and access right,
 * and reports how many rows were inserted. The client version is checked first, then change rights
 * on the query, then the SID is resolved to a name, all before any SQL is built. The INSERT text
 * comes from the QueryPermission column enum and the Variables enum. Parameters fills the matching
 * SQL parameters from an Input built from the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class QueryPermissionAdd : GatewayStoredProcedure<QueryPermissionAdd, QueryPermissionAdd.Input, QueryPermissionAdd.Output, QueryPermissionAdd.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int QueryId;
            [InputMapping(1)]
            public byte[] TrusteeSid;
            [InputMapping(2)]
            public int TrusteeType;
            [InputMapping(3)]
            public int AccessRight;

            public Input(int queryId, byte[] trusteeSid, int trusteeType, int accessRight)                
            {
                QueryId = queryId;
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
                AccessRight = accessRight;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The mapping indexes follow each member's position in Variables: QueryId through
            /// AccessRight are inputs 0 to 3, and Count is output 4.
            /// </summary>
            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            QueryId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Input)]
            TrusteeType,
            [Variable(Direction.Input)]
            AccessRight,
            [Variable(Direction.Output)]
            Count
        }

        [SqlProcedure(Name = "QueryPermissionAdd")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int queryId, byte[] trusteeSid, int trusteeType, int accessRight, out int count)
        {
            CheckVersion(clientVersion);

            if(!CanChangeQueryPermission(queryId)) {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionAdd stored procedure.");
            }

            // An out parameter must be assigned on every return path; it stays 0 unless the
            // read-back after the INSERT replaces it.
            count = 0;
            // The resolved name is only tested for emptiness. A SID that resolves to nothing ends
            // the call with ArgumentException before the INSERT is built.
            string queryPermissionName = ResolveTrusteeName(new Input(queryId, trusteeSid, trusteeType, accessRight), Variables.TrusteeSid);
            if(string.IsNullOrEmpty(queryPermissionName)) {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // @@ROWCOUNT taken directly after the single-row INSERT is 1 when the row is written,
            // so the SET must stay immediately after the INSERT to capture that count.
            string sql = Build(
                 "INSERT INTO", typeof(QueryPermission),
                     "(", List(Tables.QueryPermission.QueryId, Tables.QueryPermission.TrusteeSid, Tables.QueryPermission.TrusteeType, Tables.QueryPermission.AccessRight), 
                 ") VALUES (",List(Variables.QueryId, Variables.TrusteeSid, Variables.TrusteeType, Variables.AccessRight), ");",
                 "SET", Variables.Count, "=@@ROWCOUNT");

            using(SqlCommand cmd = CreateCommand(sql)) {
                 cmd.Parameters.AddRange(Parameters(new Input(queryId, trusteeSid, trusteeType, accessRight)));
                 SqlContext.Pipe.ExecuteAndSend(cmd);
                 // The Count value is read back only after ExecuteAndSend has run the whole batch.
                 SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }
    }
}
