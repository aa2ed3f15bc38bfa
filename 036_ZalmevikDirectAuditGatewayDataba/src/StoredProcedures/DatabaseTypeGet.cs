/*
 * Declares a gateway stored procedure whose only declared variable, Type, is an output mapped to
 * an SQL int, and whose body reports 0 whatever the caller or database state. Its Input is an
 * empty struct, so callers pass nothing in.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DatabaseTypeGet:GatewayStoredProcedure<DatabaseTypeGet,
    DatabaseTypeGet.Input,DatabaseTypeGet.Output,DatabaseTypeGet.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.Type, SqlDbType.Int)]
            public int Type;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Type
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(out int type)
        {
            type = 0;
        }
        public struct Input { }
    }
}
