/*
 * Inserts one row into the Query table for the calling user and hands back the new row's identity,
 * its owner SID and the affected row count. The arguments are packed into an Input struct and
 * turned into SQL parameters. One batch, built from Variables placeholders, then runs through the
 * SQL CLR pipe, and the output parameters are read back into the out arguments. Input, Output and
 * Variables share one numbering: input fields use 0–3 and output fields use 4–6, matching the enum
 * values.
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
    /// Create a new Query object with specified owner sid
    /// </summary>
    /// <param name="clientVersion">version string of the caller</param>
    /// <param name="name">Query name<param>
    /// <param name="decription">Query description</param>
    /// <param name="definition">the definition, in XML format, of the QueryObject</param>
    /// <param name="isPredefined">indicate if it's an internal query</param>
    /// <param name="id">id of the query object</param>
    /// <param name="ownerSid">owner sid of this QueryObject</param>
    /// <param name="count">Number of rows added</param>
    #endregion
    public class QueryAdd : GatewayStoredProcedure<QueryAdd, QueryAdd.Input, QueryAdd.Output, QueryAdd.Variables>
    {
        /// <summary>
        /// Caller-supplied values; each InputMapping index equals the value of the Variables member
        /// with the same name.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string Name;
            [InputMapping(1)]
            public string Description;
            [InputMapping(2)]
            public string Definition;
            [InputMapping(3)]
            public bool IsPredefined;

            public Input(string name, string description, string definition, bool isPredefined)
            {
                Name = name;
                Description = description;
                Definition = definition;
                IsPredefined = isPredefined;
            }
        }

        /// <summary>
        /// Values read back after the batch runs, held in Variables slots 4 to 6.
        /// </summary>
        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public int Id;
            [OutputMapping(5, SqlDbType.VarBinary, 85)]
            public Byte[] OwnerSid;
            [OutputMapping(6, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Direction marks which placeholders carry values in and which the batch fills; the
        /// numbers are the same ones used by the mapping attributes above.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Name = 0,
            [Variable(Direction.Input)]
            Description = 1,
            [Variable(Direction.Input)]
            Definition = 2,
            [Variable(Direction.Input)]
            IsPredefined = 3,
            [Variable(Direction.Output)]
            Id = 4,
            [Variable(Direction.Output)]
            OwnerSid = 5,
            [Variable(Direction.Output)]
            Count = 6
        }

        #region MAIN
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "QueryAdd")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, string name, string description, string definition, bool isPredefined,
                                           out int id, out Byte[] ownerSid, out int count)
        {
            CheckVersion(clientVersion);
            // A caller with audit rights may add any query. Without them, the call goes through
            // only for a predefined query added by the database owner. For example,
            // CanPerformAudit false, isPredefined true and IsDatabaseOwner false reaches
            // RaiseUnauthorizedException.
            if (!CanPerformAudit)
            {
                //only internal stored proc is allowed to add predefined queries.
                if (!isPredefined || !IsDatabaseOwner)
                {
                    RaiseUnauthorizedException("You have no permission to execute QueryAdd stored procedure.");
                }
            }
            // The owner column is filled from UserSid, not from an argument, so the new row
            // belongs to the caller. Count takes @@ROWCOUNT before any other SET, because each SET
            // resets @@ROWCOUNT to 1. SCOPE_IDENTITY() yields the identity value the INSERT
            // produced in this scope.
            String command = Build(
                    "INSERT INTO",
                    typeof(Tables.Query),
                    "(",
                    List(Tables.Query.OwnerSid,Tables.Query.Name,Tables.Query.Description,Tables.Query.Definition,Tables.Query.IsPredefined),
                    ") VALUES (",
                    UserSid,
                    ", ",
                    List(Variables.Name,Variables.Description,Variables.Definition,Variables.IsPredefined),
                    ");",
                    "SET", Variables.Count, "=@@ROWCOUNT",
                    "SET", Variables.Id, "=SCOPE_IDENTITY();",
                    "SET", Variables.OwnerSid, "=", UserSid);

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                // The three string inputs are tied to their Query columns through
                // DefineReferenceTableColumn; IsPredefined is passed without a reference column.
                sqlCommand.Parameters.AddRange(
                    Parameters(new Input(name, description, definition, isPredefined))
                     .DefineReferenceTableColumn(Variables.Name, Tables.Query.Name)
                     .DefineReferenceTableColumn(Variables.Description, Tables.Query.Description)
                     .DefineReferenceTableColumn(Variables.Definition, Tables.Query.Definition)
                    );

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);

                // C# requires ref arguments to be definitely assigned, so the out values get
                // defaults here before GetValue reads into them.
                count = 0;
                id = 0;
                ownerSid = null;

                sqlCommand.GetValue(Variables.Count, ref count);
                sqlCommand.GetValue(Variables.Id, ref id);
                sqlCommand.GetValue(Variables.OwnerSid, ref ownerSid);
            }
        }
        #endregion
    }
}
