using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class UserAccountList : GatewayStoredProcedure<UserAccountList, UserAccountList.Input, UserAccountList.Output, UserAccountList.Variables>
    {
        /// <summary>
        /// Executes the CLR stored procedure, returning a result set.
        /// </summary>
        /// <returns>A result set consisting of the database owner and all user accounts in the user role.</returns>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Query the database owner.
            string sqlRecord = Build(
                @"DECLARE @sid VARBINARY(85)
                          DECLARE @type CHAR(1)
                          SELECT @sid=owner_sid FROM sys.databases WHERE name = DB_NAME()
                          SELECT @type=type FROM sys.database_principals WHERE sid=@sid
                          SELECT suser_sname(@sid), @sid, @type WHERE @type='U'");

            // First result set: the database owner, returned only when the owner is a Windows user
            // (type 'U'); otherwise the set is empty.
            using (SqlCommand commandRecord = CreateCommand(sqlRecord))
            {
                SqlContext.Pipe.ExecuteAndSend(commandRecord);
            }

            // Execute query
            string sql = Build(
                @"SELECT Members.name, Members.sid, Members.type FROM sys.database_role_members 
                        LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id
                        LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id
                        WHERE Roles.name = 'user'");

            // Second result set: the members of the 'user' role. The LEFT JOINs can yield null
            // name, sid and type values for dangling role rows.
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #region Input, Output, Variables.

        /// <summary>
        /// The output column list.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Represents the output column "UserName".
            /// </summary>
            [ColumnMapping]
            public string UserName;

            /// <summary>
            /// Represents the output column "Sid".
            /// </summary>
            [ColumnMapping]
            public byte[] Sid;

            /// <summary>
            /// Represents the output column "Type".
            /// </summary>
            [ColumnMapping]
            public string Type;
        }

        #endregion
        public struct Input { }
        public enum Variables { }
    }
}
