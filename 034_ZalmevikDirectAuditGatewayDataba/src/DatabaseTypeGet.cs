/*
 * Reports the data store database type to the caller through a single integer output parameter.
 * The procedure body does no lookup and always sets that parameter to 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        /// <summary>
        /// Get the data store database type
        /// </summary>
        /// <output>
        /// <para name="type">The data store database type</para>
        /// </output>
        public class DatabaseTypeGet : GatewayStoredProcedure<DatabaseTypeGet, DatabaseTypeGet.Input, DatabaseTypeGet.Output, DatabaseTypeGet.Variables>
        {
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure(out int type)
            {
                type = 0;
            }

            public struct Output
            {
                /// <summary>
                /// Index 0 ties this field to the procedure's only parameter, the out int type,
                /// which is sent as SQL int.
                /// </summary>
                [OutputMapping(0, SqlDbType.Int)]
                public int Type;
            }

            public enum Variables
            {
                [Variable(Direction.Output)]
                Type
            }
        }
    }
}
