/*
 * Reassigns the owner SID of one row in the Query table, as a SQL CLR stored procedure. The caller
 * must pass the version check and then either hold the manage-query right or own the query. The
 * new owner SID must resolve to a Windows account name. After that, an UPDATE is built, run
 * through the context pipe, and its affected row count is returned through the Count output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class QueryChangeOwner : GatewayStoredProcedure<QueryChangeOwner,
        QueryChangeOwner.Input, QueryChangeOwner.Output, QueryChangeOwner.Variables>
    {
        #region Stored procedure input and output parameters
        // SqlDbType must match type in schema
        public struct Input
        {
            /// <summary>
            /// Mapping ordinals 0, 1 and 2 line up with the Variables values Id, OwnerSid and
            /// Count, so these three declarations must be kept in step.
            /// </summary>
            [InputMapping(0)]
            public int Id;

            [InputMapping(1)]
            public byte[] OwnerSid;

            public Input(int id, byte[] ownerSid)
            {
                Id = id;
                OwnerSid = ownerSid;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id = 0,
            [Variable(Direction.Input)]
            OwnerSid,
            [Variable(Direction.Output)]
            Count
        }
        #endregion

        #region Stored procedure
        /* 
         *  *** THIS IS A STORED PROCEDURE ***
         * 
          * Duplicate code should be written into 
          * both procedure and standard source
        */
        [SqlProcedure(Name = "QueryChangeOwner")]
        [StoredProcedure(
           ExecuteBy = "user"
           , ExecuteAs = WellKnownSidType.LocalSystemSid
           )]
        public static void StoredProcedure(
            string clientVersion
            , int id
            , byte[] ownerSid
            , out int count
            )
        {
            CheckVersion(clientVersion);

            // Either right is enough: a caller who owns query id needs no manage-query right, and
            // a holder of the manage-query right may change any query.
            if (!CanManageQuery && !IsQueryOwner(id))
            {
                RaiseUnauthorizedException(
                        "You have no permission to execute "
                        + "QueryChangeOwner stored procedure.");
            }

            count = 0;

            // The resolved name is only tested for emptiness; the UPDATE below stores the raw
            // ownerSid bytes, not this name.
            string qualifiedOwnerSid = ResolveTrusteeName(
                new Input(id, ownerSid), Variables.OwnerSid);
            if (string.IsNullOrEmpty(qualifiedOwnerSid))
            {
                throw new ArgumentException(
                    "Cannot resolve trusteeSid to a Windows account");
            }
            // Yields an UPDATE of Query.OwnerSid filtered by Query.Id, followed by a SET of @Count
            // from @@ROWCOUNT, so Count becomes 1 when the id exists and 0 when it does not.
            string commandString = Build(
                "UPDATE", typeof(Query)
                , "SET", Query.OwnerSid
                , "=", Variables.OwnerSid
                , "WHERE", Query.Id
                , "=", Variables.Id
                , ";SET", Variables.Count, "=@@ROWCOUNT"
                );
            using (SqlCommand command = CreateCommand(commandString))
            {
                command.Parameters.AddRange(Parameters(
                    new Input(id, ownerSid)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // The output parameter holds its value only after execution, so this read must
                // follow ExecuteAndSend.
                command.GetValue<int>(Variables.Count, ref count);
            }
        }
        #endregion
    }
}
