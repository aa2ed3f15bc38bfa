/*
 * Adds Windows accounts to the database. For each name it creates a Windows login and a database
 * user when they are missing and adds the user to the 'user' role, returning the summed row
 * counts. The stored procedure deserializes a string array from the buffer and calls
 * Process(string[]). Process(AceEntry[]) first traces names whose server or database principal has
 * a different SID, then hands the names to Process(string[]).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Defines the stored procedure for UserAccountsAdd
    /// </summary>
    public class UserAccountsAdd : GatewayStoredProcedure<UserAccountsAdd, UserAccountsAdd.Input, UserAccountsAdd.Output, UserAccountsAdd.Variables>
    {
        /// <summary>
        /// Executes the UserAccountsAdd stored procedure.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="userBuffer">The serialized user name array</param>
        /// <param name="count">The number of added role members.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] userBuffer, out int count)
        {
            CheckVersion(clientVersion);

            // Check permissions.
            if (!CanManageSQLLogin)
            {
                RaiseUnauthorizedException("You have no permission to execute UserAccountsAdd stored procedure.");
            }

            count = 0;

            string[] users = (string[])DeserializeBuffer(userBuffer, null);

            count = Process(users);
        }

        /// <summary>
        /// UserAccountsAdd control and data to internal use only
        /// </summary>
        /// <param name="aces">The array of the input AceEntry</param>
        /// <returns>Operation result</returns>
        internal static int Process(AceEntry[] aces)
        {
            // Check mismatched sid user account
            if (aces.Length > 0)
            {
                List<string> selectClauses = new List<string>();
                foreach (AceEntry row in aces)
                {
                    // Single quotes are doubled because the name is placed inside a T-SQL string
                    // literal: O'Neil becomes O''Neil.
                    string username = row.TrusteeUsername.Replace("'", "''");
                    // BitConverter gives dash-separated hex, so a SID of bytes 01 05 becomes
                    // "01-05" and then the binary literal 0x0105 for comparison against sid
                    // columns.
                    string sid = "0x" + BitConverter.ToString(row.TrusteeSid).Replace("-", String.Empty);

                    // Each clause yields the name when a server principal or a database principal
                    // has that name but a different SID; the UNION collapses a match on both into
                    // one row.
                    selectClauses.Add(string.Format(@"SELECT '{0}' AS UserName FROM sys.server_principals WHERE name ='{0}' AND sid <> {1} UNION SELECT '{0}' AS UserName FROM sys.database_principals WHERE name ='{0}' AND sid <> {1}",
                        username, sid));
                }

                {
                    StringBuilder sqlBuilder = new StringBuilder();
                    sqlBuilder.Append("SET @mismatchSidUsers = N''");
                    sqlBuilder.AppendLine("BEGIN TRY");
                    // Assigning in a SELECT appends once per row, building a list such as ",
                    // alice, bob". The TRY/CATCH around it keeps a failing query from stopping the
                    // batch.
                    sqlBuilder.AppendLine("SELECT @mismatchSidUsers = @mismatchSidUsers + N', '+ A.UserName");
                    sqlBuilder.AppendFormat("FROM ({0}) A", String.Join("\r\nUNION\r\n", selectClauses.ToArray()))
                        .AppendLine();
                    sqlBuilder.AppendLine("END TRY");
                    sqlBuilder.AppendLine("BEGIN CATCH END CATCH");
                    // Strips the leading separator: for ", alice, bob" LEN is 12, so RIGHT keeps
                    // the last 10 characters, "alice, bob".
                    sqlBuilder.Append("SET @mismatchSidUsers = CASE WHEN LEN(@mismatchSidUsers) > 0 THEN RIGHT(@mismatchSidUsers, LEN(@mismatchSidUsers) - 2) ELSE '' END");

                    string sql = sqlBuilder.ToString();
                    using (SqlCommand command = CreateCommand(sql))
                    {
                        SqlParameter p = new SqlParameter("@mismatchSidUsers", SqlDbType.NVarChar, Int32.MaxValue);
                        p.Direction = ParameterDirection.Output;
                        command.Parameters.Add(p);

                        SqlContext.Pipe.ExecuteAndSend(command);

                        string mismatchSidUsers = (string)command.Parameters["@mismatchSidUsers"].Value;
                        // A mismatch is only traced; the names are still passed on to
                        // Process(string[]).
                        if (!String.IsNullOrEmpty(mismatchSidUsers))
                        {
                            SqlTrace.Trace(command.Connection,
                                "One or more SQL login or user has been found with SID mismatched with that from the Active Directory.  The DirectAudit permission assigned to the user would not be effective.  The involved user list: {0}",
                                mismatchSidUsers);
                        }
                    }
                }
            }

            List<string> trusteeUsernames = new List<string>();
            // Names are collected in ACE order. With an empty array the SID check is skipped, and
            // Process(string[]) runs a batch that only resets Count, returning 0.
            Array.ForEach<AceEntry>(aces, delegate(AceEntry ace)
            {
                trusteeUsernames.Add(ace.TrusteeUsername);
            });

            return Process(trusteeUsernames.ToArray());
        }


        internal static int Process(string[] users)
        {
            int count = 0;
            StringBuilder sqlBuilder = new StringBuilder();
            // Count starts at 0 in the batch, and each role addition that does not fail adds
            // @@ROWCOUNT to it.
            sqlBuilder.AppendLine(ToSql("SET", Variables.Count, "=0"));
            List<SqlParameter> userParameters = new List<SqlParameter>();
            // Parameter names are numbered from 1, so three users give @user_1, @user_2 and
            // @user_3.
            int index = 1;
            foreach (string user in users)
            {
                // CREATE LOGIN and CREATE USER take the name as an identifier, not a parameter, so
                // the quoted form is spliced into the text. The existence tests and
                // sp_addrolemember use the @user_n parameter instead.
                string quotedUserName = SqlHelper.GetQuoteName(user);

                //
                // Add test to avoid errors caused by dupplicated csv
                //
                string paramName = string.Format("@user_{0}", index);
                userParameters.Add(new SqlParameter(paramName, user));
                // The three steps sit in separate TRY/CATCH blocks, so a failed create does not
                // stop the role addition or later users, and errors are not reported. The IF NOT
                // EXISTS tests skip names that already exist.
                sqlBuilder.AppendLine(ToSql(
                    "BEGIN TRY",
                    string.Format("IF NOT EXISTS(SELECT name from sys.server_principals WHERE name ={0})", paramName),
                    string.Format("CREATE LOGIN {0} FROM WINDOWS", quotedUserName),
                    "END TRY",
                    "BEGIN CATCH END CATCH",
                    "BEGIN TRY",
                    string.Format("IF NOT EXISTS(SELECT name from sys.database_principals WHERE name ={0})", paramName),
                    string.Format("CREATE user {0}", quotedUserName),
                    "END TRY",
                    "BEGIN CATCH END CATCH",
                    "BEGIN TRY",
                    string.Format("EXEC sp_addrolemember 'user', {0}", paramName),
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT",
                    "END TRY",
                    "BEGIN CATCH END CATCH"));

                index++;
            }

            string sql = sqlBuilder.ToString();
            using (SqlCommand command = CreateCommand(sql))
            {
                // Adds the parameters built from Input, which the batch needs for Count.
                // UserBuffer is not used in the batch, so it is left null.
                command.Parameters.AddRange(Parameters(new Input(null)));
                command.Parameters.AddRange(userParameters.ToArray());

                SqlContext.Pipe.ExecuteAndSend(command);

                // count starts at 0 and is passed by ref to receive the batch's final Count.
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
            /// Represents the input param "UserBuffer".
            /// </summary>
            [InputMapping(0)]
            public byte[] UserBuffer;

            public Input(byte[] userBuffer)
            {
                this.UserBuffer = userBuffer;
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
            UserBuffer,
            [Variable(Direction.Output)]
            Count
        }

        #endregion
    }
}
