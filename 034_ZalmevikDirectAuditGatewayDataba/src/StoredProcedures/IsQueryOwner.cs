/*
 * Tells a client, as a bit output, whether the inherited IsQueryOwner check passes for one query
 * id, after the client version check. The query id enters through Input at mapping 0, and the
 * answer leaves through Output at mapping 1. These indices follow the order of queryId and result
 * after clientVersion.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class IsQueryOwner : GatewayStoredProcedure<IsQueryOwner, IsQueryOwner.Input, IsQueryOwner.Output, IsQueryOwner.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            QueryId,

            [Variable(Direction.Output)]
            Result,
        }

        public struct Input
        {
            [InputMapping(0)]
            public int QueryId;

            public Input(
                int queryId
            )
            {
                QueryId = queryId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Result;
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, 
            int queryId, 
            out bool result)
        {
            CheckVersion(clientVersion);
            // Binds to the inherited IsQueryOwner method that takes the id, not to this class of
            // the same name.
            result = IsQueryOwner(queryId);
        }
    }
}
