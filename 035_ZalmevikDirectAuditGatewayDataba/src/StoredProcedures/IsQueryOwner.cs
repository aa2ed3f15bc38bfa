/*
 * Defines two SQL CLR stored procedures on the gateway base class, each returning one bit through
 * an out parameter. IsQueryOwner reports whether the caller owns a given query id, and IsAuditor
 * reports the value of CanPerformAudit. Both run CheckVersion on the client version before
 * producing a result.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    using Microsoft.SqlServer.Server;

    public class IsQueryOwner : GatewayStoredProcedure<IsQueryOwner, IsQueryOwner.Input, IsQueryOwner.Output, IsQueryOwner.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            QueryId,

            [Variable(Direction.Output)]
            Result
        }

        public struct Input
        {
            [InputMapping(0)]
            public int QueryId;

            public Input(int queryId)
            {
                this.QueryId = queryId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 1 places the result after QueryId, which takes input position 0.
            /// </summary>
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Result;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int queryId, out bool result)
        {
            // check version compability
            CheckVersion(clientVersion);
            // The ownership lookup happens only after CheckVersion has run.
            result = IsQueryOwner(queryId);
        }
    }

    public partial class IsAuditor : GatewayStoredProcedure<IsAuditor, IsAuditor.Input, IsAuditor.Output, IsAuditor.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Output)]
            Result
        }

        public struct Output
        {
            /// <summary>
            /// Index 0 is used because Variables declares no input ahead of the result.
            /// </summary>
            [OutputMapping(0, SqlDbType.Bit)]
            public bool Result;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            // check version compability
            CheckVersion(clientVersion);
            result = CanPerformAudit;
        }
    }
}
