/*
 * Overwrites the name, description and definition of one existing Query row, once CanModifyQuery
 * allows the caller for that id, and returns how many rows changed. The four arguments are packed
 * into Input and bound as parameters. The UPDATE and a @@ROWCOUNT capture then run as one batch
 * through the SQL CLR pipe.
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
    /// Update the definition of an existing Query object, will be successful only if caller is the owner/manager or
    ///  have CloneOnRead/ManageAllQueries permission
    /// </summary>
    /// <param name="clientVersion">version string of the caller</param>
    /// <param name="id">Query ID to be updated</param>
    /// <param name="name">Name of the query</param>
    /// <param name="decription">Description of the query</param>
    /// <param name="definition">the new definition, in XML format, of the QueryObject</param>
    /// <param name="count">Number of rows updated</param>
    #endregion
    public class QueryUpdate : GatewayStoredProcedure<QueryUpdate, QueryUpdate.Input, QueryUpdate.Output, QueryUpdate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int Id;
            [InputMapping(1)]
            public string Name;
            [InputMapping(2)]
            public string Description;
            [InputMapping(3)]
            public string Definition;
            /// <summary>
            /// The desc argument fills Description; the field order matches InputMapping indices 0
            /// to 3.
            /// </summary>
            public Input(int id, string name, string desc, string definition)
            {
                Id = id;
                Name = name;
                Description = desc;
                Definition = definition;
            }
        }

        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id = 0,
            [Variable(Direction.Input)]
            Name = 1,
            [Variable(Direction.Input)]
            Description = 2,
            [Variable(Direction.Input)]
            Definition = 3,
            [Variable(Direction.Output)]
            Count = 4
        }

        #region MAIN
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "QueryUpdate")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, int id, string name, string description, string definition, out int count)
        {
            CheckVersion(clientVersion);
            // Permission is decided per query id by CanModifyQuery. The owner column is not in the
            // SET list, so ownership stays as it was.
            if (!CanModifyQuery(id))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryUpdate stored procedure.");
            }
            // All three text columns are set on every call. A caller changing only the definition
            // must still pass the current name and description, or those values are replaced.
            // Count follows the UPDATE directly and is 0 when no row has the given Id.
            String command = Build(
                "UPDATE", typeof(Tables.Query), "SET",
                List(ToSql(Tables.Query.Definition, "=", Variables.Definition),
                     ToSql(Tables.Query.Name, "=", Variables.Name),
                     ToSql(Tables.Query.Description, "=", Variables.Description)),
                "WHERE", Tables.Query.Id, "=", Variables.Id, ";", "SET", Variables.Count, "=@@ROWCOUNT;");

            // count gets 0 first because GetValue takes it by ref.
            count = 0;
            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                // As in QueryAdd, the three string parameters are tied to their Query columns,
                // while Id is passed without a reference column.
                sqlCommand.Parameters.AddRange(
                    Parameters(new Input(id, name, description, definition))
                        .DefineReferenceTableColumn(Variables.Name, Tables.Query.Name)
                        .DefineReferenceTableColumn(Variables.Description, Tables.Query.Description)
                        .DefineReferenceTableColumn(Variables.Definition, Tables.Query.Definition)
                );
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                sqlCommand.GetValue(Variables.Count, ref count);
            }
        }
        #endregion
    }
}
