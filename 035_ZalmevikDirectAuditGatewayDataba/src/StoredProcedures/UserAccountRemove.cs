using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Defines the stored procedure for UserAccountRemove.
    /// </summary>
    public class UserAccountRemove : GatewayStoredProcedure<UserAccountRemove, UserAccountRemove.Input, UserAccountRemove.Output, UserAccountRemove.Variables>
    {
        /// <summary>
        /// Executes the UserAccountRemove stored procedure.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="username">The user name.</param>
        /// <param name="count">The number of removed role members.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string username, out int count)
        {
            // Both checks must run before anything is dropped.
            CheckVersion(clientVersion);
            if (!CanManageSQLLogin)
            {
                RaiseUnauthorizedException("You have no permission to execute UserAccountRemove stored procedure.");
            }

            // Passing raiseError true means SQL errors are not swallowed and trying to remove the
            // owner raises an exception.
            count = Process(username, true);
        }

        /// <summary>
        /// UserAccountRemove control and data to internal use only
        /// </summary>
        /// <param name="trusteeSid">The trustee SID</param>
        internal static int Process(byte[] trusteeSid)
        {
            const string UserNameParameterName = "@username";

            int count = 0;

            string username = null;

            // Resolve username via lookup account sid first
            //
            string sidString = List(trusteeSid);
            // The SID is embedded through Build, not as a parameter; SUSER_SNAME returns NULL when
            // it cannot be resolved.
            string resolveUsernameSql = Build("SET @username = CAST(SUSER_SNAME(", trusteeSid, ") AS sysname)");
            using (SqlCommand command = CreateCommand(resolveUsernameSql))
            {
                SqlParameter p = new SqlParameter(UserNameParameterName, SqlDbType.NVarChar, 128);
                p.Direction = ParameterDirection.Output;
                command.Parameters.Add(p);

                SqlContext.Pipe.ExecuteAndSend(command);

                // The value can be DBNull, which becomes null here and is handled by the empty check
                // below.
                username = command.Parameters[UserNameParameterName].Value as string;
                SqlTrace.Trace(command.Connection, "User name of {0}: {1}", sidString, username);
            }

            // Nothing is dropped when the SID resolves to no name; the method then returns 0.
            if (!String.IsNullOrEmpty(username))
            {
                count = Process(username, false);
            }
            else
            {
                SqlTrace.Trace(new SqlConnection(), "Failure in remove user account with SID {0} because the username cannot be resolved.", sidString);
            }

            return count;
        }

        /// <summary>
        /// UserAccountRemove control and data to internal use only
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="raiseError">control to raise error</param>
        internal static int Process(string username, bool raiseError)
        {
            // DROP USER takes an identifier, not a parameter, so the name is quoted here;
            // elsewhere the name is passed as a parameter.
            string quotedUserName = SqlHelper.GetQuoteName(username);
            int count = 0;

            // Removing the database owner is refused. With raiseError false, errors from the role
            // drop and DROP USER are swallowed by TRY/CATCH, and a partial result stays, such as a
            // removed role member whose user was not dropped.
            string dropSql = Build(
                "SET", Variables.Count, "= 0",
                "SET @dbOwner = 0",
                "IF NOT EXISTS(SELECT owner_sid FROM sys.databases WHERE name = DB_NAME() AND owner_sid = suser_sid(", Variables.UserName, "))",
                "BEGIN",
                raiseError ? string.Empty : "BEGIN TRY",
                "EXEC sp_droprolemember 'user',", Variables.UserName,
                "SET", Variables.Count, "= @@ROWCOUNT",
                string.Format("DROP USER {0}", quotedUserName),
                raiseError ? string.Empty : "END TRY BEGIN CATCH END CATCH",
                "END",
                "ELSE",
                "BEGIN",
                "SET @dbOwner = 1",
                "END");

            using (SqlCommand command = CreateCommand(dropSql))
            {
                SqlParameter dbOwnerOutputParam = new SqlParameter("@dbOwner", SqlDbType.Int);
                dbOwnerOutputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(dbOwnerOutputParam);
                command.Parameters.AddRange(Parameters(new Input(username)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // @dbOwner is always set by the batch, so this cast on its value is valid.
                int dbOwner = (int)command.Parameters["@dbOwner"].Value;
                // An owner hit is only an error in the raising mode; otherwise it quietly returns
                // 0.
                if (raiseError && dbOwner == 1)
                {
                    RaiseInvalidDatabaseOwnerRemoveException();
                }

                // Count holds @@ROWCOUNT of sp_droprolemember, so it stays 0 if the drop failed
                // and the error was caught.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }

            return count;
        }
        #region Input, Output, Variables.

        /// <summary>
        /// The input column list.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Represents the input param "Username".
            /// </summary>
            [InputMapping(0)]
            public string UserName;

            public Input(string username)
            {
                this.UserName = username;
            }
        }

        /// <summary>
        /// The output column list.
        /// </summary>
        public struct Output
        {
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The input parameter keys.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            UserName,
            [Variable(Direction.Output)]
            Count
        }
        #endregion
    }
}
