/*
 * Runs login administration against an SAP ASE server through the Sybase ADO.NET provider. Each
 * operation builds an unpooled connection string with BuildConnectionString, opens a fresh
 * AseConnection and runs one statement. ALTER LOGIN, CREATE LOGIN and DROP LOGIN are built by
 * string formatting after EscapeValueForCommand doubles single quotes, while the syslogins lookup
 * uses a bound parameter. Password change and account check turn ASE failures into result objects
 * carrying an NtStatus and an exception whose RollbackStatus entry is null; add and delete log and
 * rethrow. TestAseClient lets callers probe whether the provider loads at all.
 */
using System;
using System.Data;
using System.Data.Common;
using log4net;
using Sybase.Data.AseClient;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.SAPAse
{
    internal static class SAPAseHelper
    {
        /// <summary>
        /// The result comes from PasswordChanger.Start, which is handed a delegate that runs
        /// InternalChangePassword with the changer it receives; that method reports its outcome
        /// through SetPasswordChangeResult rather than a return value.
        /// </summary>
        internal static SetPasswordResult ChangePassword(string username, string oldPassword, string newPassword, string host, int port)
        {
            return new PasswordChanger().Start(delegate(PasswordChanger changer) {
                InternalChangePassword(changer, username, oldPassword, newPassword, host, port);
            });
        }

        private static void InternalChangePassword(PasswordChanger changer, string username, string oldPassword, string newPassword, string host, int port)
        {
            try
            {
                string escapedUserName = EscapeValueForCommand(username);
                string escapedOldPassword = EscapeValueForCommand(oldPassword);
                string escapedNewPassword = EscapeValueForCommand(newPassword);
                // Connects as the account itself with the old password, so a wrong old password
                // shows up as a failed Open rather than a failed ALTER LOGIN.
                String connString = BuildConnectionString(username, oldPassword, host, port);
                // The three values are embedded as quoted literals; escaping turns each quote into
                // two, so a password it's becomes 'it''s' and stays inside its literal.
                String commandText = string.Format("ALTER LOGIN '{0}' WITH PASSWORD '{1}' MODIFY PASSWORD '{2}'",
                                        escapedUserName, escapedOldPassword, escapedNewPassword);
                using (AseConnection aseConnection = new AseConnection(connString))
                {
                    try
                    {
                        aseConnection.Open();
                    }
                    catch (AseException ex)
                    {
                        String sMessage = String.Format("Failed to connect to SAP ASE. Reason: {0}", ex.Message);
                        m_logger.DebugFormat(sMessage);

                        DatabaseException dbException = new DatabaseException(ex.Message);
                        dbException.Data[DatabaseExceptionField.RollbackStatus.ToString()] = null;
                        // A failed connect is reported as STATUS_WRONG_PASSWORD whatever reason
                        // the server gave, and the method returns before any command is created.
                        changer.SetPasswordChangeResult(new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_WRONG_PASSWORD, dbException));

                        return;
                    }

                    m_logger.DebugFormat("Connected to SAP ASE {0}", aseConnection.ServerVersion);

                    using (AseCommand changePasswordCommand = new AseCommand(commandText, aseConnection))
                    {
                        // The statement runs only when StartPasswordChange returns true; otherwise
                        // this method sets no result and leaves the outcome to the changer.
                        if (changer.StartPasswordChange())
                        {
                            changePasswordCommand.ExecuteNonQuery();
                            changer.SetPasswordChangeResult(new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_SUCCESS));
                        }
                    }
                }
            }
            catch (AseException ex)
            {
                m_logger.DebugFormat("Failed to change password for user: {0}, host: {1}, port: {2}, Exception {3}: {4}", username, host, port, ex.GetType(), ex.Message);

                DatabaseException dbException = new DatabaseException(ex.Message);
                dbException.Data[DatabaseExceptionField.RollbackStatus.ToString()] = null;
                // Unlike the connect failure above, this path also records changer.InProgress
                // under ChangeApplied, since the error may come from ExecuteNonQuery after
                // StartPasswordChange has been passed.
                dbException.Data[DatabaseExceptionField.ChangeApplied.ToString()] = changer.InProgress;
                changer.SetPasswordChangeResult(new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_WRONG_PASSWORD, dbException));
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("Failed to change password for user: {0}, host: {1}, port: {2}, Exception: {3}", username, host, port, ex);
                // Any other exception, including the NullReferenceException that
                // EscapeValueForCommand raises for a null argument, becomes a result built from
                // the exception alone, with no status chosen here.
                changer.SetPasswordChangeResult(new SetPasswordResult(ex));
            }
        }

        internal static SetPasswordResult SetPassword(string adminUsername, string adminUserPassword, string accountToChange,
                                                        string newPassword, string host, int port)
        {
            // Always returns STATUS_NOT_SUPPORTED without contacting the server; none of the
            // arguments are read.
            return new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_NOT_SUPPORTED);
        }

        internal static CheckExistsResult CheckUserAccount(string username, string password, string host, int port)
        {
            try
            {
                String connString = BuildConnectionString(username, password, host, port);
                using (AseConnection aseConnection = new AseConnection(connString))
                {
                    // Logging in with the given credentials is the real test: a bad password or an
                    // unreachable host raises AseException, which the handler below turns into
                    // STATUS_WRONG_PASSWORD.
                    aseConnection.Open();

                    m_logger.DebugFormat("Connected to SAP ASE {0}", aseConnection.ServerVersion);

                    // The name is bound as @name rather than formatted into the text, so no
                    // escaping is needed for this query.
                    const string queryStatement = "select suid, status from syslogins where name = @name";

                    using (AseCommand getUserCommand = new AseCommand(queryStatement, aseConnection))
                    {
                        DbParameter nameParameter = getUserCommand.CreateParameter();
                        nameParameter.ParameterName = "@name";
                        nameParameter.Value = username;
                        getUserCommand.Parameters.Add(nameParameter);

                        AseDataReader userReader = getUserCommand.ExecuteReader();
                        // No matching syslogins row means the connection opened but no login of
                        // that name was found; this is reported as STATUS_WRONG_PASSWORD, not as
                        // an exception.
                        if (!userReader.Read())
                        {
                            Exception ex = new Exception("Failed to read current user attributes from syslogins");
                            ex.Data[DatabaseExceptionField.RollbackStatus.ToString()] = null;
                            return new CheckExistsResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_WRONG_PASSWORD, ex);
                        }

                        // -1 marks a column that came back as DBNULL; a row with both columns
                        // non-null overwrites both markers.
                        int suid=-1;
                        int status=-1;
                        if (!userReader.IsDBNull(0))
                        {
                            suid = userReader.GetInt32(0);
                        }
                        if (!userReader.IsDBNull(1))
                        {
                            status = userReader.GetInt32(1);
                        }
                        m_logger.DebugFormat("Current user attributes from syslogins: name: {0} suid: {1} status: {2}",
                            username, suid, status);

                        // Either column being NULL fails the check; only a row with both suid and
                        // status present reaches STATUS_SUCCESS.
                        if (suid == -1 || status == -1)
                        {
                            Exception ex = new Exception("Unexpected current user attributes from syslogins");
                            ex.Data[DatabaseExceptionField.RollbackStatus.ToString()] = null;
                            return new CheckExistsResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_WRONG_PASSWORD, ex);
                        }
                    }
                }

                return new CheckExistsResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_SUCCESS);
            }
            catch (AseException ex)
            {
                m_logger.DebugFormat("Failed to check account for user: {0}, host: {1}, port: {2}, Exception {3}: {4}", username, host, port, ex.GetType(), ex.Message);
                DatabaseException dbException = new DatabaseException(ex.Message);
                dbException.Data[DatabaseExceptionField.RollbackStatus.ToString()] = null;
                return new CheckExistsResult(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_WRONG_PASSWORD, dbException);
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("Failed to check account for user: {0}, host: {1}, port: {2}, Exception: {3}", username, host, port, ex);
                // Exceptions that are not AseException are logged and rethrown unchanged, so
                // callers such as CheckAccount see them as exceptions rather than as a status.
                throw;
            }
        }

        internal static void AddUserAccount(string adminUsername, string adminPassword, string username,
                                            string password, string host, int port)
        {
            try
            {
                string escapedUserName = EscapeValueForCommand(username);
                string escapedPassword = EscapeValueForCommand(password);
                // Connects with the administrator's credentials; the new login's name and password
                // appear only in the statement text.
                String connString = BuildConnectionString(adminUsername, adminPassword, host, port);

                String commandText = string.Format("CREATE LOGIN '{0}' WITH PASSWORD '{1}'", escapedUserName, escapedPassword);

                using (AseConnection aseConnection = new AseConnection(connString))
                {
                    try
                    {
                        aseConnection.Open();
                    }
                    catch (AseException ex)
                    {
                        String sMessage = String.Format("Failed to connect to SAP ASE. Reason: {0}", ex.Message);
                        m_logger.DebugFormat(sMessage);
                        // Rethrown to the outer AseException handler, which logs again with user,
                        // host and port before rethrowing to the caller, so a connect failure
                        // produces two log lines.
                        throw;
                    }

                    m_logger.DebugFormat("Connected to SAP ASE {0}", aseConnection.ServerVersion);

                    using (AseCommand addUserCommand = new AseCommand(commandText, aseConnection))
                    {
                        // The row count from ExecuteNonQuery is ignored; success is simply the
                        // absence of an exception.
                        addUserCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (AseException ex)
            {
                m_logger.DebugFormat("Failed to add account for user: {0}, host: {1}, port: {2}, Exception {3}: {4}", username, host, port, ex.GetType(), ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("Failed to add account for user: {0}, host: {1}, port: {2}, Exception: {3}", username, host, port, ex);
                throw;
            }
        }

        internal static void DeleteUserAccount(string adminUsername, string adminPassword, string username, string host, int port)
        {
            try
            {
                string escapedUserName = EscapeValueForCommand(username);
                String connString = BuildConnectionString(adminUsername, adminPassword, host, port);
                // DROP LOGIN takes only the escaped name, so the deleted account's password is
                // never needed.
                String commandText = string.Format("DROP LOGIN '{0}'", escapedUserName);
                using (AseConnection aseConnection = new AseConnection(connString))
                {
                    try
                    {
                        aseConnection.Open();
                    }
                    catch (AseException ex)
                    {
                        String sMessage = String.Format("Failed to connect to SAP ASE. Reason: {0}", ex.Message);
                        m_logger.DebugFormat(sMessage);
                        throw;
                    }

                    m_logger.DebugFormat("Connected to SAP ASE {0}", aseConnection.ServerVersion);

                    using (AseCommand deleteUserCommand = new AseCommand(commandText, aseConnection))
                    {
                        deleteUserCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (AseException ex)
            {
                m_logger.DebugFormat("Failed to delete account for user: {0}, host: {1}, port: {2}, Exception {3}: {4}", username, host, port, ex.GetType(), ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("Failed to delete account for user: {0}, host: {1}, port: {2}, Exception: {3}", username, host, port, ex);
                throw;
            }
        }

        public static void TestAseClient()
        {
            // Constructing an AseCommand needs the Sybase provider assembly, so a machine without
            // it throws here; the command has no connection and is never executed.
            AseCommand testCommand = new AseCommand("select name from syslogins");
            m_logger.DebugFormat("Constructed AseCommand with command text: {0}", testCommand.CommandText);
        }

        static private string BuildConnectionString(String username, String password, String host, int port)
        {
            DbConnectionStringBuilder dbCSB = new DbConnectionStringBuilder();
            dbCSB["Data Source"] = host;
            dbCSB["Port"] = port;
            dbCSB["UID"] = username;
            dbCSB["PWD"] = password;
            // With pooling off, disposing each AseConnection closes it outright instead of
            // returning it to a pool shared across calls.
            dbCSB["Pooling"] = false;
            dbCSB["LoginTimeOut"] = 30;
            dbCSB["EncryptPassword"] = 1;
            // The string is captured before LogConnectionString runs, because that call overwrites
            // PWD in this same builder; reversing the order would connect with the mask as the
            // password.
            string connString = dbCSB.ConnectionString;
            LogConnectionString(dbCSB);
            return connString;
        }

        static private void LogConnectionString(DbConnectionStringBuilder builder)
        {
            builder["PWD"] = "******";  //Not necessary but more paranoic
            m_logger.DebugFormat("Connection string: {0}", builder.ConnectionString);
        }

        /// <summary>
        /// Doubling quotes, for example O'Hara to O''Hara, keeps the value inside a single-quoted
        /// SQL literal; a null input throws from Replace.
        /// </summary>
        static private string EscapeValueForCommand(string input)
        {
            //Escape any single quote characters in username and password because the values will be used to build command string
            return input.Replace("'", "''");
        }

        /// <summary>
        /// Shared by every method; all diagnostics here, including the masked connection string, go
        /// out at Debug level.
        /// </summary>
        static log4net.ILog m_logger = log4net.LogManager.GetLogger("SAPAseHelper");
    }
}
