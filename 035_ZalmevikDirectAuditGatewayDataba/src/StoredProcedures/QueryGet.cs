/*
 * Returns the owner SID, name, description, definition and predefined flag of one Query row, as a
 * SQL CLR stored procedure with output parameters. After the version check, the out values are
 * given defaults. A single SELECT then copies the row into output variables and sets @Count to 1
 * when a row matches, and the values are read back only in that case. Permission is checked
 * afterwards, because the decision depends on the fetched IsPredefined flag. A missing row comes
 * back as Count 0 with default values, and only callers who can manage queries or perform audits
 * get it without an unauthorized error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class QueryGet : GatewayStoredProcedure<QueryGet,
        QueryGet.Input, QueryGet.Output, QueryGet.Variables>
    {
        #region Stored procedure input and output parameters
        // SqlDbType must match type in schema
        public struct Input
        {
            /// <summary>
            /// InputMapping and OutputMapping ordinals 0 to 6 follow the Variables order, and the
            /// output sizes must equal those given to OutputParameter below.
            /// </summary>
            [InputMapping(0)]
            public int Id;
            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.VarBinary, 85)]
            public byte[] OwnerSid;

            [OutputMapping(2, SqlDbType.NVarChar, 128)]
            public string Name;

            [OutputMapping(3, SqlDbType.NVarChar, 1024)]
            public string Description;

            /// <summary>
            /// Size -1 denotes NVARCHAR(MAX) in SqlClient, so Definition has no fixed length cap.
            /// </summary>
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
            OwnerSid,
            [Variable(Direction.Output)]
            Name,
            [Variable(Direction.Output)]
            Description,
            [Variable(Direction.Output)]
            Definition,
            [Variable(Direction.Output)]
            IsPredefined,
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
        [SqlProcedure(Name = "QueryGet")]
        [StoredProcedure(
           ExecuteBy = "user"
           , ExecuteAs = WellKnownSidType.LocalSystemSid
           )]
        public static void StoredProcedure(
             string clientVersion
            , int id
            , out byte[] ownerSid
            , out string name
            , out string description
            , out string definition
            , out bool isPredefined
            , out int count
            )
        {
            CheckVersion(clientVersion);

            // These defaults cover the no-match case: if no row has this id, these values are
            // returned as they are.
            count = 0;
            ownerSid = new byte[0];
            name = string.Empty;
            description = string.Empty;
            definition = string.Empty;
            isPredefined = false;

            // The leading SET gives @Count 0. A variable-assigning SELECT that matches no row
            // assigns nothing, so @Count stays 0, while a matching row sets it to 1 along with the
            // other variables.
            string commandString =
                 " SET  @Count  =0; "
                 + " SELECT    @Name  =  [Query].[Name] "
                 + " ,   @OwnerSid  =  [Query].[OwnerSid] "
                 + " ,   @Count  =1 "
                 + " ,   @Description  =  [Query].[Description] "
                 + " ,   @Definition  =  [Query].[Definition] "
                 + " ,   @IsPredefined  =  [Query].[IsPredefined] "
                 + "   FROM  [Query] "
                 + " WHERE  [Query].[Id]  =  @Id "
                ;
            using (SqlCommand command = CreateCommand(commandString))
            {
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@Id", typeof(int), id),

                    OutputParameter("@OwnerSid", SqlDbType.VarBinary, 85),
                    OutputParameter("@Name", SqlDbType.NVarChar, 128),
                    OutputParameter("@Description", SqlDbType.NVarChar, 1024),
                    OutputParameter("@Definition", SqlDbType.NVarChar, -1),
                    OutputParameter("@IsPredefined", SqlDbType.Bit, 0),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                }
                );
                // no transaction, query can change After DataReader is done.
                SqlContext.Pipe.ExecuteAndSend(command);

                command.GetValue<int>(Variables.Count, ref count);
                // The other outputs are read only on a match; with count 0, the defaults set above
                // are kept.
                if (count.Equals(1))
                {
                    command.GetValue<byte[]>(Variables.OwnerSid, ref ownerSid);
                    command.GetValue<string>(Variables.Name, ref name);
                    command.GetValue<string>(Variables.Description,
                        ref description);
                    command.GetValue<string>(Variables.Definition,
                        ref definition);
                    command.GetValue<bool>(Variables.IsPredefined,
                        ref isPredefined);
                }
            }

            // Example: a caller without read right on query 5 but with the audit right may read it
            // if IsPredefined is true, and is refused if it is a customized query.
            if (count == 1)
            {
                // only query owner or someone with read query right
                // or performing audit can get predefined query
                if (!CanReadQuery(id)
                    && !(CanPerformAudit && isPredefined))
                {
                    RaiseUnauthorizedException(
                        "You have no permission to execute "
                        + "QueryGet stored procedure.");
                    return;
                }
            }
            else
            {
                // only can get customized queries unless
                // someone 
                //      having manage query right
                //      performing audit
                isPredefined = false;

                // With no row found, a caller lacking both the manage-query and perform-audit
                // rights gets an unauthorized error instead of the empty result.
                if (!CanManageQuery
                    && !CanPerformAudit
                    )
                {
                    RaiseUnauthorizedException(
                        "You have no permission to get queries.");
                }
            }
        }
        #endregion
    }
}
