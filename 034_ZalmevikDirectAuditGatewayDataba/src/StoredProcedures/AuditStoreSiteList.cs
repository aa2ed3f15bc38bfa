/*
 * Lists the names of one audit store's sites that have a given type. After the client version
 * check, a parameterised SELECT filtered on both the store id and the type sends its rows straight
 * to the caller. Input carries the two filter values, and Output describes the single Name column
 * of each row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteList : GatewayStoredProcedure<AuditStoreSiteList, AuditStoreSiteList.Input, AuditStoreSiteList.Output, AuditStoreSiteList.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, int type)
        {
            CheckVersion(clientVersion);

            string commandText = Build
                (
                "SELECT", AuditStoreSite.Name, 
                "FROM", typeof(AuditStoreSite),
                "WHERE", AuditStoreSite.AuditStoreId, "=", Variables.AuditStoreId,
                "AND", AuditStoreSite.Type, "=", Variables.Type
                );

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, type)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        public struct Input
        {
            [InputMapping(Ordinal = 0)]
            public int AuditStoreId;
            [InputMapping(Ordinal = 1)]
            public int Type;

            public Input(int auditStoreId, int type)
            {
                AuditStoreId = auditStoreId;
                Type = type;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Name is read from the AuditStoreSite.Name column, the only column the SELECT
            /// returns.
            /// </summary>
            [ColumnMapping(typeof(AuditStoreSite), (int)AuditStoreSite.Name)]
            public String Name;
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            Type
        }
    }
}
