/*
 * Runs account operations against an Oracle database through the ODP.NET managed driver: verifying
 * a login, changing a user's own password, and creating or dropping users through an admin login.
 * Each operation screens its names and passwords, then opens a new unpooled connection whose
 * string comes from BuildConnectionString. Password changes run as a callback inside a
 * PasswordChanger, and InternalChangePassword reports its outcomes through SetPasswordChangeResult
 * instead of throwing. The check operation returns a result for Oracle errors but throws for bad
 * input and other failures, while add and delete log every error and rethrow it.
 */
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using Zalmevik.Server.Interface;
using log4net;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Text;

namespace Zalmevik.Server.OracleDatabase
{
    internal static class OracleDatabaseHelper
    {
        /// <summary>
        /// Shared by every method here, including BuildConnectionString, which ServiceManager also
        /// calls.
        /// </summary>
        private static ILog m_logger = LogManager.GetLogger("OracleDatabaseHelper");
        /// <summary>
        /// Placeholder written to the log when a USER_USERS column is null.
        /// </summary>
        private static readonly string CONST_UNKNOWN = "<unknown>";

        internal static SetPasswordResult ChangePassword(
            string username,
            string oldPassword,
            string newPassword,
            string host,
            int port,
            string service)
        {
            PasswordChanger changer = new PasswordChanger();
            // The lambda hands the changer to InternalChangePassword, which records the outcome on
            // it through SetPasswordChangeResult. Start's return value is passed back unchanged.
            return changer.Start(c =>
            {
                InternalChangePassword(c, username, oldPassword, newPassword, host, port, service);
            }); ;
        }

        private static void InternalChangePassword(
            PasswordChanger changer,
            string username,
            string oldPassword,
            string newPassword,
            string host,
            int port,
            string service)
        {
            // A double quote or NUL in any of the three strings would break the quoted identifiers
            // in the ALTER USER statement. Such input is therefore reported as an
            // ArgumentException result without connecting.
            if (!CheckUsername(username) || !CheckPassword(oldPassword) || !CheckPassword(newPassword))
            {
                m_logger.WarnFormat($"Failed to change password. Invalid input arguments.");
                changer.SetPasswordChangeResult(new SetPasswordResult(new ArgumentException()));
                return;
            }

            try
            {
                using OracleConnection conn = new OracleConnection();
                // Connects as the target user with the old password and no DBA privilege, so the
                // change runs under that user's own session.
                conn.ConnectionString = BuildConnectionString(username, oldPassword, host, port, service, null);

                try
                {
                    // Connection failures are caught here, before any change has started, so their
                    // exception carries the error number but no InProgress entry.
                    conn.Open();
                }
                catch (OracleException oex)
                {
                    // Error 28001 is only logged here. It is still returned as
                    // ERROR_EXTENDED_ERROR, with the Oracle error number in the exception data,
                    // like any other connect failure.
                    if (oex.Number == 28001)
                    {
                        m_logger.InfoFormat($"Password already expired for user: {username}, host: {host}, port: {port}, service: {service}");
                    }

                    var msg = $"Failed to connect to Oracle database. Reason: {oex.Message}";
                    m_logger.DebugFormat(msg);
                    var exception = new DatabaseException(oex.Message);
                    exception.Data[DatabaseExceptionField.ErrorNumber.ToString()] = oex.Number;
                    changer.SetPasswordChangeResult(new SetPasswordResult(SafeNativeMethods.NtStatus.ERROR_EXTENDED_ERROR, exception));
                    return;
                }

                m_logger.DebugFormat($"Connected to Oracle Database {conn.ServerVersion}");
                using OracleCommand cmd = conn.CreateCommand();

                // The username and both passwords sit inside double quotes, which keeps their
                // case. The REPLACE clause sends the old password along with the new one.
                cmd.CommandText = $"ALTER USER \"{username}\" IDENTIFIED BY \"{newPassword}\"";
                cmd.CommandText += $" REPLACE \"{oldPassword}\"";
                 // If StartPasswordChange returns false, the statement never runs and control
                 // leaves the try to reach the ERROR_TIMEOUT result at the end.
                 if (changer.StartPasswordChange())
                {
                    cmd.ExecuteNonQuery();
                    m_logger.InfoFormat($"Changed password for user: {username}, host: {host}, port: {port}, service: {service}");
                    changer.SetPasswordChangeResult(new SetPasswordResult(0));
                    return;
                }
            }
            catch (OracleException OracleEx)
            {
                m_logger.DebugFormat($"Failed to change password for user: {username}, host: {host}, port: {port}, service: {service}, Exception {OracleEx.GetType()}: {OracleEx.Message}");
                var exception = new DatabaseException(OracleEx.Message);
                exception.Data[DatabaseExceptionField.ErrorNumber.ToString()] = OracleEx.Number;
                // Records the changer's InProgress value at the moment of failure, next to the
                // Oracle error number.
                exception.Data[DatabaseExceptionField.InProgress.ToString()] = changer.InProgress;
                changer.SetPasswordChangeResult(new SetPasswordResult(SafeNativeMethods.NtStatus.ERROR_EXTENDED_ERROR, exception));
                return;
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat($"Failed to change password for user: {username}, host: {host}, port: {port}, service: {service}, Exception {ex}");
                // Any non-Oracle failure is stored in the result unchanged rather than wrapped in
                // a DatabaseException.
                changer.SetPasswordChangeResult(new SetPasswordResult(ex));
                return;
            }

            // Reached only when StartPasswordChange returned false.
            changer.SetPasswordChangeResult(new SetPasswordResult(SafeNativeMethods.NtStatus.ERROR_TIMEOUT));
        }

        internal static SetPasswordResult SetPassword(
            string adminUsername,
            string adminUserPassword,
            string accountToChange,
            string newPassword,
            string host,
            int port,
            string service)
        {
            // The arguments are ignored, and the result is the same for every call.
            return new SetPasswordResult(SafeNativeMethods.NtStatus.ERROR_NOT_SUPPORTED);
        }

        internal static CheckExistsResult CheckUserAccount(
            string username,
            string password,
            string host,
            int port,
            string service)
        {
            // Unlike ChangePassword, invalid input here throws ArgumentException instead of
            // returning a result.
            if (!CheckUsername(username) || !CheckPassword(password))
            {
                m_logger.WarnFormat($"Failed to check account. Invalid input arguments.");
                throw new ArgumentException();
            }

            try
            {
                string privilege = null;
                // Only the exact uppercase name SYS connects with SYSDBA. Under this ordinal
                // comparison, "sys" is not equal and connects without a privilege.
                if (username.Equals("SYS"))
                {
                    privilege = "SYSDBA";
                }

                using OracleConnection conn = new OracleConnection();
                conn.ConnectionString = BuildConnectionString(username, password, host, port, service, privilege);
                // Opening the connection is the credential test itself. A wrong password raises an
                // OracleException, which is handled below.
                conn.Open();

                m_logger.DebugFormat($"Connected to Oracle Database {conn.ServerVersion}");
                using OracleCommand cmd = conn.CreateCommand();

                // USER_USERS describes the connected user, and only the first row is read. A login
                // that succeeds but reads no row is reported as ERROR_EXTENDED_ERROR with a null
                // error number.
                cmd.CommandText = $"SELECT USERNAME, USER_ID, ACCOUNT_STATUS FROM USER_USERS";

                using OracleDataReader reader = cmd.ExecuteReader();
                if (!reader.Read())
                {
                    var exception = new Exception("Failed to read current user attributes from USER_USERS");
                    exception.Data[DatabaseExceptionField.ErrorNumber.ToString()] = null;
                    return new CheckExistsResult(SafeNativeMethods.NtStatus.ERROR_EXTENDED_ERROR, exception);
                }

                {
                    var currentUsername = CONST_UNKNOWN;
                    // -1 marks a null USER_ID and makes the check below fail.
                    int currentUserId = -1;
                    string currentAccountStatus = CONST_UNKNOWN;

                    if (!reader.IsDBNull(0))
                    {
                        currentUsername = reader.GetString(0);
                    }

                    if (!reader.IsDBNull(1))
                    {
                        currentUserId = reader.GetInt32(1);
                    }

                    if (!reader.IsDBNull(2))
                    {
                        currentAccountStatus = reader.GetString(2);
                    }

                    m_logger.DebugFormat("Current user attributes from USER_USERS: " +
                        "USERNAME: {0} USER_ID: {1} ACCOUNT_STATUS: {2}", currentUsername, currentUserId, currentAccountStatus);

                    // The check passes only if USERNAME matches the login name, ignoring case, and
                    // USER_ID was present. For example, "scott" against "SCOTT" passes, while a
                    // null USERNAME stays "<unknown>" and fails.
                    if (!currentUsername.Equals(username, StringComparison.OrdinalIgnoreCase) || currentUserId == -1)
                    {
                        var exception = new Exception("Unexpected current user attributes from USER_USERS");
                        exception.Data[DatabaseExceptionField.ErrorNumber.ToString()] = null;
                        return new CheckExistsResult(SafeNativeMethods.NtStatus.ERROR_EXTENDED_ERROR, exception);
                    }

                    // Status 0 is what CheckAccount treats as success.
                    return new CheckExistsResult(0);
                }
            }
            catch (OracleException oex)
            {
                m_logger.DebugFormat($"Failed to check account for user: {username}, host: {host}, port: {port}, service: {service}, "
                    + $"error code: {oex.Number} (0x{oex.Number:X8}), Exception {oex.GetType()}: {oex.Message}");

                var exception = new DatabaseException(oex.Message);
                exception.Data[DatabaseExceptionField.ErrorNumber.ToString()] = oex.Number;

                // Oracle failures, including a wrong password, come back as a result instead of an
                // exception.
                return new CheckExistsResult(SafeNativeMethods.NtStatus.ERROR_EXTENDED_ERROR, exception);
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat($"Failed to check account for user: {username}, host: {host}, port: {port}, service: {service}, Exception {ex}");
                // Non-Oracle errors are logged and then rethrown to the caller.
                throw;
            }
        }

        internal static void AddUserAccount(string adminUsername,
                                            string adminPassword,
                                            string username,
                                            string password,
                                            string host,
                                            int port,
                                            string service)
        {
            // The username is put into the SQL unquoted, so it must also be a plain identifier.
            // Oracle then stores it in uppercase.
            if (!CheckUsername(username) || !IsPlainIdentifier(username) || !CheckPassword(password))
            {
                m_logger.WarnFormat($"Failed to add account. Invalid input arguments.");
                throw new ArgumentException();
            }
            try
            {
                using OracleConnection conn = new OracleConnection();
                // Connects with the admin credentials; the new user's password is used only in the
                // statement.
                conn.ConnectionString = BuildConnectionString(adminUsername, adminPassword, host, port, service, null);
                conn.Open();

                m_logger.DebugFormat($"Connected to Oracle Database {conn.ServerVersion}");
                using OracleCommand cmd = conn.CreateCommand();
                // The password ends up inside the single-quoted execute immediate literal, so each
                // single quote is doubled. For example, a'b becomes a''b, which the literal turns
                // back into a'b inside the double-quoted password.
                var escapedPassword = password.Replace("'", "''");
                // One anonymous PL/SQL block creates the user and grants CONNECT in a single round
                // trip. If CREATE USER fails, the GRANT is not reached and the OracleException is
                // rethrown below.
                cmd.CommandText = "begin " + $"execute immediate 'CREATE USER {username} IDENTIFIED BY \"{escapedPassword}\"';"
                                  + string.Format($"execute immediate 'GRANT CONNECT TO {username}';")
                                  + "end;";
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
            catch (OracleException oex)
            {
                m_logger.DebugFormat($"Failed to add account for user: {username}, host: {host}, port: {port}, service: {service}, "
                    + $"error code: {oex.Number} (0x{oex.Number:X8}), Exception {oex.GetType()}: {oex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat($"Failed to add account for user: {username}, host: {host}, port: {port}, service: {service}, Exception {ex}");
                throw;
            }
        }

        internal static void DeleteUserAccount(string adminUsername,
                                               string adminPassword,
                                               string username,
                                               string host,
                                               int port,
                                               string service)
        {
            // Only the username is screened, since no password is involved. It is appended
            // unquoted, which is why it must be a plain identifier.
            if (!CheckUsername(username) || !IsPlainIdentifier(username))
            {
                m_logger.WarnFormat($"Failed to add account. Invalid input arguments.");
                throw new ArgumentException();
            }
            try
            {
                using OracleConnection conn = new OracleConnection();
                conn.ConnectionString = BuildConnectionString(adminUsername, adminPassword, host, port, service, null);
                conn.Open();

                m_logger.DebugFormat($"Connected to Oracle Database {conn.ServerVersion}");
                using OracleCommand cmd = conn.CreateCommand();
                // Any OracleException from this statement is logged with its error number and
                // rethrown.
                cmd.CommandText = $"DROP USER " + username;
                cmd.ExecuteNonQuery();
            }
            catch (OracleException oex)
            {
                m_logger.DebugFormat($"Failed to delete account for user: {username}, host: {host}, port: {port}, service: {service}, "
                    + $"error code: {oex.Number} (0x{oex.Number:X8}), Exception {oex.GetType()}: {oex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat($"Failed to delete account for user: {username}, host: {host}, port: {port}, service: {service}, Exception {ex}");
                throw;
            }
        }

        public static string BuildConnectionString(string username, string password, string host, int port, string service, string privilege)
        {
            var scsb = new OracleConnectionStringBuilder();

            // Securely double quote the userID portion to preserve case
            scsb.UserID = $"\"{username}\"";
            scsb.Password = password;
            // With pooling off, each connection opens and closes its own session instead of
            // reusing one from a pool.
            scsb.Pooling = false;
            // A port of 0 or below selects the form without a port. For example, host "db", port
            // 1521 and service "ORCL" give "db:1521/ORCL", while port 0 gives "db/ORCL".
            if (port > 0)
            {
                scsb.DataSource = $"{host}:{port}/{service}";
            }
            else
            {
                scsb.DataSource = $"{host}/{service}";
            }

            // A null or empty privilege leaves DBAPrivilege unset, which gives a normal login.
            if (!String.IsNullOrEmpty(privilege))
            {
                scsb.DBAPrivilege = privilege;
            }

            // The string is read before logging because LogConnectionString overwrites the
            // builder's password with asterisks.
            var connectionString = scsb.ConnectionString;
            LogConnectionString(scsb);
            return connectionString;
        }

        private static void LogConnectionString(OracleConnectionStringBuilder builder)
        {
            // This changes the caller's builder, so it must run after the builder's
            // ConnectionString has been read.
            builder.Password = "******";
            m_logger.DebugFormat($"Connection string: {builder.ConnectionString}");
        }

        private static bool CheckUsername(string username)
        {
            // Usernames and passwords pass the same double-quote and NUL screen, and an empty
            // string passes it.
            return !IsInvalidIdentifier(username);
        }

        private static bool CheckPassword(string password)
        {
            return !IsInvalidIdentifier(password);
        }

        /// <summary>
        /// Check if the string contains characters that cannot be used inside a quoted Oracle identifier.
        /// </summary>
        /// <param name="parameter">Parameter to check, i.e. user name or password.</param>
        /// <returns>True if it contains invalid characters.</returns>
        private static bool IsInvalidIdentifier(string parameter)
        {
            // Rejected characters:
            //  1. " (double quote)
            //  2. \0 (null character)
            if (parameter.IndexOf('"') != -1 || parameter.IndexOf('\0') != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the string is a plain, unquoted Oracle identifier.
        /// </summary>
        private static bool IsPlainIdentifier(string parameter)
        {
            // The name must start with a letter and contain only letters, digits, _, $ or #. For
            // example, "app_user1" passes, while "1user" and "app-user" fail. char.IsLetter also
            // accepts non-ASCII letters.
            if (String.IsNullOrEmpty(parameter) || !char.IsLetter(parameter[0]))
            {
                return false;
            }

            foreach (char ch in parameter)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '$' && ch != '#')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
