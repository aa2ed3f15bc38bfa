/*
 * Stores the credentials used for outgoing connections as three system properties: the
 * authentication mode, the user name and the password. Every call is first written to the SQL
 * trace with the password masked, and then the caller must be allowed to manage SQL logins. One
 * batch sets all three properties and sums their row counts into Count. That sum is then reduced
 * to a success flag of 1 or 0.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class OutgoingAccountSet : GatewayStoredProcedure<
        OutgoingAccountSet, OutgoingAccountSet.Input,
        OutgoingAccountSet.Output, OutgoingAccountSet.Variables>
    {
        public struct Input
        {
            [InputMapping((int) Variables.IsWindowsAuthentication)]
            public bool IsWindowsAuthentication;

            [InputMapping((int) Variables.UserName)]
            public string UserName;

            /// <summary>
            /// MaskTraceValue marks this field so that traced parameter values do not show the
            /// password.
            /// </summary>
            [InputMapping((int) Variables.Password)]
            [MaskTraceValue]
            public string Password;

            public Input(bool isWindowsAuthentication, string username, string password)
            {
                IsWindowsAuthentication = isWindowsAuthentication;
                UserName = username;
                Password = password;
            }
        }

        public struct Output
        {
            [OutputMapping((int) Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            IsWindowsAuthentication,

            [Variable(Direction.Input)]
            UserName,

            [Variable(Direction.Input)]
            Password,

            [Variable(Direction.Output)]
            Count
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, bool isWindowsAuthentication, string username, string password, out int count)
        {
            CheckVersion(clientVersion);

            using (var conn = new SqlConnection("context connection=true"))
            {
                conn.Open();
                // The trace text mirrors how a client would call the procedure and shows asterisks
                // in place of the password; it runs before the permission check, so refused calls
                // are traced too.
                SqlTrace.Trace(conn, "declare @p4 int\r\nset @p4=NULL\r\nexec OutgoingAccountSet @isWindowsAuthentication={0},@username=N'{1}',@password=N'{2}',@count=@p4 output\r\nselect @p4",
                    new object[] { isWindowsAuthentication, username, "****************" });
            }

            if (!CanManageSQLLogin)
            {
                RaiseUnauthorizedException(
                    $"You have no permission to execute {nameof(OutgoingAccountSet)} stored procedure.");
            }

            // In Windows mode the stored user name and password are overwritten with empty
            // strings, so switching to Windows authentication clears any stored SQL credentials.
            if (isWindowsAuthentication)
            {
                username = string.Empty;
                password = string.Empty;
            }

            // Only a password used for SQL authentication is encrypted when written; the empty
            // string stored in Windows mode is not.
            bool encryptWhenUpdate = !isWindowsAuthentication;
            // Count starts from the first statement's @@ROWCOUNT, and each later SET adds the next
            // one, so each property write must be followed directly by its SET for the sum to be
            // right.
            var procedureSql = Build(
                    BuildSetSystemProperty(SystemPropertyItem.IsWindowsAuthentication, Variables.IsWindowsAuthentication),
                    "SET", Variables.Count, "=@@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.UserName, Variables.UserName),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                    BuildSetSystemProperty(SystemPropertyItem.Password, Variables.Password, null, encryptWhenUpdate),
                    "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                );

            using (var cmd = CreateCommand(procedureSql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(isWindowsAuthentication, username, password)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // A total of 3 means each of the three property writes touched exactly one row;
                // for example 1 + 1 + 0 totals 2 and reports 0.
                if (count == 3)
                {
                    count = 1;
                }
                else
                {
                    count = 0;
                }
            }
        }
    }
}
