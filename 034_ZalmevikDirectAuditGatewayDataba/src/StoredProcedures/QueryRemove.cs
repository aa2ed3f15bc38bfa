/*
 * Deletes one Query row by id after CanDeleteQuery approves the caller for that id, and returns
 * the number of deleted rows. A single batch runs the DELETE and stores @@ROWCOUNT in the Count
 * output parameter. That value is then read back into the out argument.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    #region OVERVIEW
    /// <summary>
    /// Remove a existing Query object, will be successful only if 
    ///  caller is the owner/manager or have CloneOnRead/ManageAllQueries permission
    /// </summary>
    /// <param name="clientVersion">version string of the caller</param>
    /// <param name="id">Query Id<param>
    /// <param name="count">Number of rows removed</param>
    #endregion
    public class QueryRemove : GatewayStoredProcedure<QueryRemove, QueryRemove.Input, QueryRemove.Output, QueryRemove.Variables>
    {
        /// <summary>
        /// Only the id is sent; its InputMapping index 0 matches Variables.Id, and Count uses slot
        /// 1.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int Id;

            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id = 0,
            [Variable(Direction.Output)]
            Count = 1
        }

        #region MAIN
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "QueryRemove")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, int id, out int count)
        {
            CheckVersion(clientVersion);
            // The check receives the id, so its answer can depend on the particular query as well
            // as on the caller.
            if (!CanDeleteQuery(id))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryRemove stored procedure.");
            }
            // count is assigned before being passed by ref to GetValue, as C# requires.
            count = 0;
            // Count is set immediately after the DELETE so @@ROWCOUNT still refers to it; an id
            // with no matching row yields 0.
            String command = Build(
                "DELETE FROM",typeof(Tables.Query),"WHERE",Tables.Query.Id,"=",Variables .Id,";",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(
                    Parameters(new Input(id))
                    );

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                sqlCommand.GetValue(Variables.Count, ref count);
            }
        }
        #endregion
    }
}
