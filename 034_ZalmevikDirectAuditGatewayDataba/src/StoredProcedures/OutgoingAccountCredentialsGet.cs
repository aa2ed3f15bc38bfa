using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Reads the outgoing account from the system properties and returns either the service account
    /// or the stored SQL login.
    /// </summary>
    public class OutgoingAccountCredentialsGet : GatewayStoredProcedure<OutgoingAccountCredentialsGet, OutgoingAccountCredentialsGet.Input, OutgoingAccountCredentialsGet.Output, OutgoingAccountCredentialsGet.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Gets the outgoing account credentials.
        /// </summary>
        /// <param name="clientVersion">The version of the client program.</param>
        /// <param name="isWindowsAuthentication">Receives whether Window Authentication (impersonation) is used.</param>
        /// <param name="username">The user name that can be used to login the SQL Server.</param>
        /// <param name="password">The user password that can be used to login the SQL Server.</param>
        /// <param name="userSid">Optional field for Windows Authentication, specifies the user sid. This field is used to impersonate the specified Windows user .</param>
        /// <param name="count">Receives the number of rows affected by the operation.</param>
        public static void StoredProcedure(string clientVersion, out bool isWindowsAuthentication,
                                           out string username, out string password, out byte[] userSid, out int count)
        {
            CheckVersion(clientVersion);

            // Each @@ROWCOUNT is read right after its property read, so the count adds up how many
            // of the three properties were found: 0 to 3.
            string batch = Build(
                                 BuildGetSystemProperty(
                                                        SystemPropertyItem.IsWindowsAuthentication,
                                                        Variables.IsWindowsAuthentication),
                                 "SET", Variables.Count, "= @@ROWCOUNT",
                                 BuildGetSystemProperty(
                                                        SystemPropertyItem.UserName,
                                                        Variables.UserName),
                                 "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                                 BuildGetSystemProperty(
                                                        SystemPropertyItem.Password,
                                                        Variables.Password, null, true),
                                 "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                                 );

            using ( SqlCommand command = CreateCommand(batch) )
            {
                command.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // If at least one property was found, the account comes from the stored settings;
                // if none were found, the defaults further down are used.
                if ( count > 0 )
                {
                    // A missing flag is read as Windows authentication, because true stays when
                    // the value is not set.
                    isWindowsAuthentication = true;
                    SqlHelper.GetValue(command, Variables.IsWindowsAuthentication, ref isWindowsAuthentication);
                    if ( isWindowsAuthentication )
                    {
                        // Under Windows authentication the login and SID are the SQL Server
                        // service account's own; no password is returned.
                        username = SqlInstance.Current.ServiceAccountName;
                        userSid = SqlInstance.Current.ServiceAccountSid;
                        password = string.Empty;
                    }
                    else
                    {
                        username = string.Empty;
                        password = string.Empty;
                        SqlHelper.GetValue(command, Variables.UserName, ref username);
                        // The SID is null for SQL logins; it is only filled for Windows
                        // authentication.
                        SqlHelper.GetValue(command, Variables.Password, ref password, false);
                        userSid = null;
                    }
                    // Count is brought down to 1 no matter how many properties were found, so
                    // callers see one account rather than a property tally.
                    count = 1;
                    return;
                }
                // With nothing stored the result falls back to Windows authentication with empty
                // strings and a count of 0.
                isWindowsAuthentication = true;
                username = string.Empty;
                password = string.Empty;
                userSid = null;
                count = 0;
            }
        }

        #endregion

        #region Declarations

        /// <summary>
        /// Defines the input arguments of the gets outgoing account operation.
        /// </summary>
        public struct Input
        {
        }

        /// <summary>
        /// Defines the output parameters of the gets outgoing account operation.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Receives whether Window Authentication (impersonation) is used.
            /// </summary>
            [OutputMapping(0, SqlDbType.Bit)]
            public bool IsWindowsAuthentication;

            /// <summary>
            /// The user name that can be used to login the SQL Server.
            /// </summary>
            [OutputMapping(1, SqlDbType.NVarChar, 1024)]
            public string UserName;

            /// <summary>
            /// The user password that can be used to login the SQL Server.
            /// </summary>
            [OutputMapping(2, SqlDbType.NVarChar, 1024)]
            [MaskTraceValue]
            public string Password;

            /// <summary>
            /// Optional field for Windows Authentication, specifies the user sid. This field is used to impersonate the specified Windows user .
            /// </summary>
            [OutputMapping(3, SqlDbType.VarBinary, 85)]
            public byte[] UserSid;

            /// <summary>
            /// Receives the number of rows affected by the operation.
            /// </summary>
            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Defines the local variables used in the gets outgoing account operation.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Output)]
            IsWindowsAuthentication,

            [Variable(Direction.Output)]
            UserName,

            [Variable(Direction.Output)]
            Password,

            [Variable(Direction.Output)]
            UserSid,

            [Variable(Direction.Output)]
            Count
        }

        #endregion
    }
}
