using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class QueryList
        : GatewayStoredProcedure<QueryList, QueryList.Input, QueryList.Output,
            QueryList.Variables>
    {
        /// <summary>
        /// Indexes 0 to 5 map the Query table's result columns in order.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.Query), 0)]
            public int Id;

            [ColumnMapping(typeof(Tables.Query), 1)]
            public byte[] OwnerSid;

            [ColumnMapping(typeof(Tables.Query), 2)]
            public string Name;

            [ColumnMapping(typeof(Tables.Query), 3)]
            public string Description;

            [ColumnMapping(typeof(Tables.Query), 4)]
            public string Definition;

            [ColumnMapping(typeof(Tables.Query), 5)]
            public bool IsPredefined;
        }

        [SqlProcedure(Name = "QueryList")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The value is cached because it decides both the permission outcome and the later SQL
            // branch.
            bool canManage = CanManageQuery;
            if (!canManage && !CanPerformAudit)
            {
                RaiseUnauthorizedException("You have no permission to execute QueryList stored procedure.");
            }
            string commandText = String.Empty;

            // The default of 1 sends a null or empty version down the newer, unfiltered branch.
            int result = 1;
            if (!string.IsNullOrEmpty(clientVersion))
            {
                Version client = new Version(clientVersion);
                Version release = new Version("19.12.0.0");
                result = client.CompareTo(release);
            }

            if (result <= 0)
            {
                String defination = "N'%command = %'";

                if (canManage)
                {

                    // The patterns are ANDed as NOT LIKE tests. Two spacing variants of the same
                    // marker are listed because LIKE matches spaces literally.
                    commandText = Build(
                                    SELECT,
                                    AllColumns,
                                    FROM,
                                    typeof(Tables.Query),
                                    WHERE,
                                    Tables.Query.Definition, NOT_LIKE, "'%review=ToBeDeleted%'", AND,
                                    Tables.Query.Definition, NOT_LIKE, " '%review = ToBeDeleted%'", AND,
                                    Tables.Query.Definition, NOT_LIKE, defination
                        );
                }
                else
                {
                    string tmpQuery = ToSql(typeof(Tables.Query));
                    string tmpQueryPermission = ToSql(typeof(QueryPermission));
                    // The first half takes owned or predefined rows, with the OR in parentheses so
                    // the NOT LIKE filters cover both. The second half takes rows granted to any
                    // SID in LoginToken where x | Read = x, which holds only when all Read bits
                    // are set in x. For a right of 1, 5 passes but 4 fails, since 4|1=5. UNION
                    // drops duplicates, so a row that is both owned and granted is sent once, and
                    // the whole result is ordered by Id.
                    commandText = Build(
                        SELECT, AllColumns, FROM, tmpQuery,
                        Where,
                        LPAR,
                        Tables.Query.OwnerSid, EQUAL, UserSid, OR,
                        Tables.Query.IsPredefined, "= 1",
                        RPAR,
                        AND,
                        Tables.Query.Definition, NOT_LIKE, "'%review=ToBeDeleted%'", AND,
                        Tables.Query.Definition, NOT_LIKE, " '%review = ToBeDeleted%'", AND,
                        Tables.Query.Definition, NOT_LIKE, defination,
                        "UNION ",
                        SELECT, AllColumns, FROM, tmpQuery, INNER_JOIN, tmpQueryPermission, ON,
                        Tables.Query.Id, EQUAL, QueryPermission.QueryId, AND, QueryPermission.TrusteeSid, "IN (",
                        LoginToken, ") AND", QueryPermission.AccessRight, BITWISE_OR,
                        ((int)QueryRight.Read).ToString(), "=", QueryPermission.AccessRight,
                        Where, Tables.Query.Definition, NOT_LIKE, "'%review=ToBeDeleted%'", AND,
                        Tables.Query.Definition, NOT_LIKE, "'%review = ToBeDeleted%'", AND,
                        Tables.Query.Definition, NOT_LIKE, defination,
                        Order_by,
                        Tables.Query.Id
                        );
                }
            }
            else
            {
                if (canManage)
                {
                    commandText = Build(
                        SELECT, AllColumns, FROM, typeof(Tables.Query));
                }
                else
                {
                    string tmpQuery = ToSql(typeof(Tables.Query));
                    string tmpQueryPermission = ToSql(typeof(QueryPermission));
                    // Returns the same owned, predefined and granted rows as the filtered branch,
                    // with no Definition filters.
                    commandText = Build(
                                        SELECT, AllColumns, FROM, tmpQuery,
                                        Where,
                                        Tables.Query.OwnerSid, EQUAL, UserSid, OR,
                                        Tables.Query.IsPredefined, "= 1",
                                        "UNION ",
                                        SELECT, AllColumns, FROM, tmpQuery, INNER_JOIN, tmpQueryPermission, ON,
                                        Tables.Query.Id, EQUAL, QueryPermission.QueryId, AND, QueryPermission.TrusteeSid, "IN (",
                                        LoginToken, ") AND", QueryPermission.AccessRight, BITWISE_OR,
                                        ((int)QueryRight.Read).ToString(), "=", QueryPermission.AccessRight,
                                        Order_by,
                                        Tables.Query.Id);
                }
            }

            using (SqlCommand command = CreateCommand(commandText))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        /// <summary>
        /// These are empty because the procedure takes no input beyond the client version and
        /// returns nothing through output variables.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
