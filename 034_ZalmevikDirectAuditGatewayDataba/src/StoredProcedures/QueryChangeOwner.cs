/*
 * Reassigns a Query row to a new owner SID, then reports how many rows the UPDATE touched. This
 * happens only after the caller is allowed and the SID resolves to a Windows account name. The
 * same Input values, id and SID, feed both the trustee resolution and the SQL parameters. Count is
 * read back from the batch's output parameter.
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
    /// Change owner the specified Query object,  will be successful only if caller have ManageQuery/ManageAllQueries permission
    /// </summary>
    /// <param name="clientVersion">version string of the caller</param>
    /// <param name="id">Query ID<param>
    /// <param name="ownerSid">new owner sid of the Query object</param>
    /// <param name="count">Number of rows updated</param>
    #endregion
    public class QueryChangeOwner : GatewayStoredProcedure<QueryChangeOwner, QueryChangeOwner.Input, QueryChangeOwner.Output, QueryChangeOwner.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int Id;
            [InputMapping(1)]
            public Byte[] OwnerSid;
            public Input(int id, Byte[] ownerSid)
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
            OwnerSid = 1,
            [Variable(Direction.Output)]
            Count = 2
        }

        #region MAIN
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "QueryChangeOwner")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, int id, Byte[] ownerSid, out int count)
        {
            CheckVersion(clientVersion);
            // Either the general CanManageQuery right or ownership of this query id is enough; any
            // other caller reaches RaiseUnauthorizedException.
            if (!(CanManageQuery || IsQueryOwner(id)))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryChangeOwner stored procedure.");
            }
            // count is assigned here because it is later passed by ref to GetValue, and C#
            // requires ref arguments to be definitely assigned.
            count = 0;
            // The new owner SID is checked through ResolveTrusteeName before any SQL runs. A null
            // or empty name throws ArgumentException, so no UPDATE is attempted for an unresolved
            // SID.
            String trusteeName = ResolveTrusteeName(new Input(id, ownerSid), Variables.OwnerSid);
            if (String.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // Count captures @@ROWCOUNT right after the UPDATE, so it is 0 when no row has the
            // given Id.
            String command = Build(
                "UPDATE", typeof(Tables.Query), "SET", Tables.Query.OwnerSid, "=", Variables.OwnerSid
                , "WHERE", Tables.Query.Id, "=", Variables.Id
                , ";SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(
                    Parameters(new Input(id, ownerSid))
                    );

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                sqlCommand.GetValue(Variables.Count, ref count);
            }
        }
        #endregion
    }
}
