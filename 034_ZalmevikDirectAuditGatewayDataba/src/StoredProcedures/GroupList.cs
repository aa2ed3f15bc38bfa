/*
 * Sends every row of the Groups table, with all columns, to the caller as a result set; no out
 * parameters carry data back.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure GroupList
    /// 
    /// Description: Lists the selected columns of all Groups
    /// </summary>
    public partial class GroupList : GatewayStoredProcedure<GroupList, GroupList.Input, GroupList.Output, GroupList.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// The ColumnMapping indexes set the column order as Id, GroupName, GroupSid,
            /// DomainController, USN.
            /// </summary>
            [ColumnMapping(typeof(Groups), 0)]
            public Int64 Id;
            [ColumnMapping(typeof(Groups), 1)]
            public string GroupName;
            [ColumnMapping(typeof(Groups), 2)]
            public Byte[] GroupSid;
            [ColumnMapping(typeof(Groups), 3)]
            public string DomainController;
            [ColumnMapping(typeof(Groups), 4)]
            public Int64 USN;
        }

        [SqlProcedure(Name = "GroupList")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The query has no WHERE clause, so the whole table is returned, and an empty table
            // gives an empty result set.
            string sql = Build(
                "SELECT", AllColumns,
                "FROM", typeof(Groups));

            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupList:sql = {0}", sql);

                // ExecuteAndSend streams the rows through the pipe to the client that called the
                // procedure.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
