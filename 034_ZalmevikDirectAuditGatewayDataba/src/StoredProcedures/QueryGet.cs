/*
 * Looks up one Query row by id and returns its owner SID, name, description, definition and
 * predefined flag through out parameters, then enforces read permission. The batch first zeroes
 * Count. A single SELECT then assigns every column to an output variable and sets Count to 1; when
 * no row matches, the SELECT assigns nothing and Count stays 0. The fields are read back only when
 * Count is 1. The permission check comes last because it depends on the isPredefined value read
 * from the row.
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
    /// Retrieve attributes of a Query, caller must be the owner or have ManageQuery/ManageAllQueries permission
    /// </summary>
    /// <param name="clientVersion">version string of the caller</param>
    /// <param name="id">Query ID</param>
    /// <param name="ownerSid">owner SID</param>
    /// <param name="name">query name</param>
    /// <param name="description">query description</param>
    /// <param name="isPredefined">indicate if it is internal query</param>
    /// <param name="count">Number of rows returned</param>
    #endregion
    public class QueryGet : GatewayStoredProcedure<QueryGet, QueryGet.Input, QueryGet.Output, QueryGet.Variables>
    {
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
            /// <summary>
            /// Output sizes follow the column types; -1 on Definition declares an NVarChar(max)
            /// parameter.
            /// </summary>
            [OutputMapping(1, SqlDbType.VarBinary, 85)]
            public Byte[] OwnerSid;
            [OutputMapping(2, SqlDbType.NVarChar, 128)]
            public string Name;
            [OutputMapping(3, SqlDbType.NVarChar, 1024)]
            public string Description;
            [OutputMapping(4, SqlDbType.NVarChar, -1)]
            public string Definition;
            [OutputMapping(5, SqlDbType.Bit)]
            public bool IsPredefined;
            [OutputMapping(6, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id = 0,
            [Variable(Direction.Output)]
            OwnerSid = 1,
            [Variable(Direction.Output)]
            Name = 2,
            [Variable(Direction.Output)]
            Description = 3,
            [Variable(Direction.Output)]
            Definition = 4,
            [Variable(Direction.Output)]
            IsPredefined = 5,
            [Variable(Direction.Output)]
            Count = 6
        }

        #region MAIN
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "QueryGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, int id, out Byte[] ownerSid, out string name, out string description, out string definition,
            out bool isPredefined, out int count)
        {
            CheckVersion(clientVersion);
            // These defaults are what the caller receives when no row is found: zero count, an
            // empty SID array, empty strings and false. They also satisfy C#'s definite-assignment
            // rule for the ref reads below.
            count = 0;
            ownerSid = new Byte[0]; 
            name = string.Empty; 
            description = string.Empty; 
            definition = string.Empty;
            isPredefined = false;
            // Variable assignment in a SELECT runs only for matched rows. That is why Count is
            // preset to 0 by its own SET and raised to 1 inside the SELECT list.
            String command = Build(
                    "SET", Variables.Count, "=0;",
                    "SELECT", List(
                        ToSql(Variables.Name, "=", Tables.Query.Name),
                        ToSql(Variables.OwnerSid, "=", Tables.Query.OwnerSid),
                        ToSql(Variables.Count, "=1"),
                        ToSql(Variables.Description, "=", Tables.Query.Description),
                        ToSql(Variables.Definition, "=", Tables.Query.Definition),
                        ToSql(Variables.IsPredefined, "=", Tables.Query.IsPredefined)),
                    "FROM", typeof(Tables.Query), "WHERE", Tables.Query.Id, "=", Variables.Id);

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(
                    Parameters(new Input(id))
                    );

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                sqlCommand.GetValue(Variables.Count, ref count);
                // The other output parameters are read only when a row matched, so a miss leaves
                // the defaults in place.
                if (count.Equals(1))
                {
                    sqlCommand.GetValue(Variables.OwnerSid, ref ownerSid);
                    sqlCommand.GetValue(Variables.Name, ref name);
                    sqlCommand.GetValue(Variables.Description, ref description);
                    sqlCommand.GetValue(Variables.Definition, ref definition);
                    sqlCommand.GetValue(Variables.IsPredefined, ref isPredefined);

                }
            }
            // With a row found, read rights on the id are enough. Without them, an auditing caller
            // may still read a query flagged predefined. For example, CanReadQuery false,
            // CanPerformAudit true and isPredefined false reaches RaiseUnauthorizedException.
            if (count == 1)
            {
                //found query
                if (!CanReadQuery(id))
                {
                    if (!(CanPerformAudit & isPredefined))
                    {
                        RaiseUnauthorizedException("You have no permission to execute QueryGet stored procedure.");
                        return;
                    }
                }
            }
            else
            {
                //no query found
                if (!(CanManageQuery || CanPerformAudit))
                {
                    RaiseUnauthorizedException("You have no permission to get queries.");
                }
                isPredefined = false;
            }

        }
        #endregion
    }
}
