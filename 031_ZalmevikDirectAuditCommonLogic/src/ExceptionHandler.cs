using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Zalmevik.DirectAudit.Common.Logic.Properties;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Maps SqlException numbers and states to DirectAudit exception types. It has only static
    /// members and a private constructor, so it is never instantiated.
    /// </summary>
    public sealed class ExceptionHandler
    {
        private ExceptionHandler()
        {
        }

        #region SqlException Numbers
        // Error from RAISERROR within stored procedure. 
        // ERROR: Permission denied on object ' % .*ls'. Database error code 
        private const int SQL_ERROR_PERMISSION_DENIED_ON_OBJECT = 229;

        // ERROR: %ls permission denied on %.*ls : %ls .
        private const int SQL_ERROR_PERMISSION_DENIED_PERFORM_ACION = 15247;

        // ERROR: Cannot alter the user ' % .*ls', because it does not exist or you do not have permission.
        private const int SQL_ERROR_PERMISSION_DENIED_OR_OBJECT_NOT_EXIST = 15151;

        // ERROR: Cannot change the owner of the object because the user or group name supplied does not exist
        private const int SQL_ERROR_PERMISSION_DENIED_ON_OWNER = 2760;

        // ERROR: %ls permission denied on %.*ls '%ls'
        private const int SQL_ERROR_PERMISSION_DENIED_PERFORM_ACION2 = 7666;

        // ERROR: %ls permission denied on object %ls .%ls .%ls , database %ls , schema %ls .
        private const int SQL_ERROR_PERMISSION_DENIED_ON_TABLE = 7314;

        // Cannot open database "%.*ls" requested by the login. The login failed.
        private const int SQL_ERROR_LOGIN_DATABASE_FAILED = 4060;

        // Login failed. The login is from an untrusted domain and cannot be used with Windows authentication.
        private const int SQL_ERROR_LOGIN_SERVER_FAILED_NOT_TRUSTED_CONNECTION = 18452;

        // Connection failed. Login failed.
        private const int SQL_ERROR_LOGIN_SERVER_FAILED = 18456;

        // ERROR: %ls There is already an object named '%.*ls' in the database.
        private const int SQL_ERROR_OBJECT_ALREADY_EXISTS = 2714;

        // ERROR: Database '%.*ls' already exists.
        private const int SQL_ERROR_DATABASE_ALREADY_EXISTS = 1801;

        // ERROR: CREATE DATABASE failed. Some file names listed could not be created.
        private const int SQL_ERROR_DATA_FILE_ALREADY_EXISTS = 1802;

        // ERROR: Violation of %ls constraint '%.*ls'. Cannot insert duplicate key.
        private const int SQL_ERROR_DUPLICATE_KEY = 2627;

        // ERROR: Insufficient space to create database '%.*ls' . Add device to create database or delete the file .
        private const int SQL_ERROR_INSUFFICIENT_SPACE = 1803;

        // ERROR: Full-Text Search is not enabled for the current database.
        private const int SQL_ERROR_DATABASE_FULLTEXT_INDEX_NOT_ENABLED = 7616;

        // ERROR: The file '%ls' has been suspended because the device holding the file is full, please add more device. 
        private const int SQL_ERROR_INSUFFICIENT_DISK_SPACE = 1105;

        // Cannot generate SSPI context.
        private const int SQL_ERROR_GENERATE_SSPI_CONTEXT = 0;

        // A connection was successfully established with the server
        private const int SQL_ERROR_SERVER_CONNECTION = 2;

        // A connection was successfully established with the server
        private const int SQL_ERROR_SERVER_CONNECTION2 = -1;

        // A connection was successfully established with the server
        private const int SQL_ERROR_SERVER_CONNECTION3 = 64;

        // A connection was successfully established with the server
        private const int SQL_ERROR_SERVER_CONNECTION4 = 10061;

        // A connection was successfully established with the server
        private const int SQL_ERROR_SERVER_CONNECTION5 = 53;

        // A connection was successfully established with the server
        private const int SQL_ERROR_SERVER_CONNCETION6 = 10054;

        // ERROR: The specified path '%ls' is not valid.
        private const int SQL_ERROR_INVALID_FULLTEXT_PATH = 7610;

        // ERROR: CREATE DATABASE failed. Could not find file %ls ".
        private const int SQL_ERROR_INVALID_DATABASE_FILE_PATH = 5133;

        // ERROR: Cannot create database on network path %ls .
        private const int SQL_ERROR_UNSUPPORT_NETWORK_PATH = 5110;

        // ERROR: Database '%.*ls' has the TRUSTWORTHY setting set to OFF and attempted to reference an external resource. 
        private const int SQL_ERROR_DBO_EXTERNAL_ACCESS_ASSEMBLY = 10314;

        // ERROR: The server principal is not able to access the database under the current security context.
        private const int SQL_ERROR_DBO_AUTHENTICATE_SERVER = 916;

        // ERROR: DirectAudit stored procedure could not found on database server
        private const int SQL_ERROR_STORED_PROCEDURE_NOT_FOUND = 2812;

        // ERROR: Cannot alter the user '%.*ls', because it does not exist or you do not have permission.
        private const int SQL_ERROR_USER_NOT_EXISTS = 15410;

        // ERROR: CLR disabled, Database restart required
        private const int SQL_ERROR_CLR_DISABLED_REQUIRE_RESTART = 5847;

        // ERROR: Could not obtain information about Windows NT group/user '%ls'.
        private const int SQL_ERROR_CANNOT_OBTAIN_WINDOWS_USER_INFO = 15404;

        // STATE value suggests that the account does NOT have rights on the machine
        private const byte SQL_ERRORSTATE_CANNOT_OBTAIN_WINDOWS_USER_INFO_ACCESS_DENIED = 19;

        // ERROR: Password validation failed. The password does not meet the minimum length requirement.
        private const int SQL_ERROR_PASSWORD_POLICY_TOO_SHORT = 15116;

        // ERROR: Password validation failed. The password does not meet the maximum length requirement.
        private const int SQL_ERROR_PASSWORD_POLICY_TOO_LONG = 15117;

        // ERROR: Password validation failed. The password does not meet the password complexity requirement.
        private const int SQL_ERROR_PASSWORD_POLICY_NOT_COMPLEX = 15118;

        // ERROR: Password validation failed. The password does not meet the windows password filter requirement.
        private const int SQL_ERROR_PASSWORD_NOT_MEET_PASSWORD_FILTER = 15119;

        // ERROR: User name '%.*ls' could not be considered because it exceeds the maximum length limitation, the maximum length of user name is %d.
        private const int SQL_ERROR_PASSWORD_TOO_LONG = 15156;

        // Invalid character.
        private const int SQL_ERROR_INVALID_CHARACTER = 15006;

        // Identifier '%.*ls' is too long. Maximum length is %d.
        private const int SQL_ERROR_IDENTIFIER_TOO_LONG = 103;

        // Stored procedure %s has no parameters and arguments were supplied.
        private const int SQL_ERROR_STORED_PROC_NO_PARAM_BUT_ARG_SUPPLIED = 8146;

        // Procedure or function %s has too many arguments specified.
        private const int SQL_ERROR_STORED_PROC_TOO_MANY_ARGUMENTS = 8144;

        // Could not find stored procedure %s.
        private const int SQL_ERROR_STORED_PROC_NOT_FOUND = 2812;

        // %s is not a parameter for procedure %s.
        private const int SQL_ERROR_STORED_PROC_NOT_A_PARAMETER = 8145;

        // Procedure or function '<proc name>' expects parameter '<param name>', which was not supplied.
        private const int SQL_ERROR_STORED_PROC_ARG_NOT_SUPPLIED = 201;

        // Error converting data type %s to %s.
        private const int SQL_ERROR_CONVERT_DATA_TYPE = 8114;

        // Error from RAISERROR within CLR code.
        private const int SQL_CLR_ERROR = 6522;

        /// <summary>
        /// Process-wide count of severity Insufficient_resources errors, shared by both public
        /// entry points. The increment is not synchronized.
        /// </summary>
        private static long SQL_INSUFFICIENT_RESOURCES_ERRORS_COUNT = 0;

        /// <summary>
        /// Maps an error number that was parsed out of a RAISERROR message text. Each check is a
        /// separate if, so when two checks match, the later one wins. Returns null for a number
        /// with no mapping.
        /// </summary>
        private static DirectAuditException GetEmbeddedException(int errorNumber)
        {
            DirectAuditException e = null;

            if (errorNumber == ExceptionHandler.SQL_ERROR_LOGIN_SERVER_FAILED_NOT_TRUSTED_CONNECTION) // Login from an untrusted domain, 18452
            {
                e = new DatabaseAuthenticationException(Properties.Resources.ERROR_LOGIN_SERVER_FAILED_NOT_TRUSTED_CONNECTION);
            }
            else if (errorNumber == ExceptionHandler.SQL_ERROR_LOGIN_SERVER_FAILED) // Connection failed. Login failed. , 18456
            {
                e = new DatabaseAuthenticationException(Properties.Resources.ERROR_DATABASE_LOGIN_SERVER_FAILED);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_LOGIN_DATABASE_FAILED) // Cannot open database "%.*ls" requested by the login. The login failed.
            {
                e = new DatabaseAuthenticationException(Properties.Resources.ERROR_DATABASE_LOGIN_DATABASE_FAILED);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_ON_OBJECT || // 229
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_PERFORM_ACION || // 15247
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_OR_OBJECT_NOT_EXIST || // 15151
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_ON_OWNER || // 2760
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_PERFORM_ACION2 || // 7666
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_ON_TABLE) // 7314
            {
                e = new DatabaseUnauthorizedException(Properties.Resources.ERROR_DATABASE_UNAUTHORIZED_ACCESS);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION2 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION3 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION4 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION5 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNCETION6) // A connection was successfully established with the server 
            {
                e = new DatabaseConnectDatabaseException(Properties.Resources.ERROR_DATABASE_SERVER_CONNECTION);
            }

            // Zero is also the value errorNumber holds after a failed parse of the embedded
            // number, so that case lands here.
            if (errorNumber == ExceptionHandler.SQL_ERROR_GENERATE_SSPI_CONTEXT) // Cannot generate SSPI context.
            {
                e = new DatabaseConnectDatabaseException(Properties.Resources.ERROR_DATABASE_SERVER_CONNECTION_SSPI_CONTEXT);
            }

            //
            // If error number is 2812 
            // means DBO can not find the DA stored procedure
            // this is because the version mismatching
            //
            // ERROR: 8146 - Stored procedure %s has no parameters and arguments were supplied.
            // ERROR: 8144 - Procedure or function %s has too many arguments specified.
            // In this situation, the store procedure in database has minor/major difference with our parameters
            //
            // Quickbug 184941, this version difference also happened in case of DatabaseSetting.XX().
            // bring in the error 2812, too. store procedure may also be not found in this situation
            //
            if (errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_NO_PARAM_BUT_ARG_SUPPLIED ||
                errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_TOO_MANY_ARGUMENTS ||
                errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROCEDURE_NOT_FOUND)
            {
                // Error 2812 gets the version message here. StoredProcedureNotFoundException is
                // never produced on this path.
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MINOR_OLDER_THAN_AUDIT_SERVER);
            }

            // ERROR: 8145 - %s is not a parameter for procedure %s.
            // ERROR: 201 - Procedure or function '<proc name>' expects parameter '<param name>', which was not supplied.
            // ERROR: 8114 - Error converting data type %s to %s.
            // In this situation, the store procedure in database is major/minor different with our parameters
            if (errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_NOT_A_PARAMETER ||
                errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_ARG_NOT_SUPPLIED ||
                errorNumber == ExceptionHandler.SQL_ERROR_CONVERT_DATA_TYPE
                )
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MAJOR_DIFF_WITH_AUDIT_SERVER);
            }

            return e;
        }

        /// <summary>
        /// Get different Exception with SqlException
        /// </summary>
        /// <param name="errorNumber">SqlException.errors.Number</param>
        /// <param name="errorState">SqlException.errors.State</param>
        /// <returns>
        /// The DirectAudit exceptions
        /// </returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static DirectAuditException GetException(int errorNumber, byte errorState)
        {
            // Every check below assigns to e in turn, so the last matching check decides the
            // result. For example, 2812 first becomes StoredProcedureNotFoundException and is then
            // replaced by the version exception further down.
            DirectAuditException e = null;

            if (errorNumber == ExceptionHandler.SQL_ERROR_LOGIN_SERVER_FAILED_NOT_TRUSTED_CONNECTION || // 18452
                errorNumber == ExceptionHandler.SQL_ERROR_LOGIN_SERVER_FAILED) // 18456
            {
                e = new AuthenticationException(Properties.Resources.ERROR_LOGIN_SERVER_FAILED);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_LOGIN_DATABASE_FAILED) // 4060
            {
                e = new AuthenticationException(Properties.Resources.ERROR_LOGIN_DATABASE_FAILED);
            }

            // Error 50000 is the number RAISERROR uses for a custom message. The state byte tells
            // which DatabaseError case was raised, so both number and state must match.
            if (errorNumber == 50000 && errorState == (byte)DatabaseError.UnathorizedAccess ||
                errorNumber == 50000 && errorState == (byte)DatabaseError.UnathorizedAccess2 ||
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_ON_OBJECT || // 229 - SqlDataReader
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_PERFORM_ACION || // 15247 - SqlDataReader
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_OR_OBJECT_NOT_EXIST || // 15151
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_ON_OWNER || // 2760
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_PERFORM_ACION2 || // 7666
                errorNumber == ExceptionHandler.SQL_ERROR_PERMISSION_DENIED_ON_TABLE) // 7314
            {
                e = new UnauthorizedException(Properties.Resources.ERROR_UNAUTHORIZED_ACCESS);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION2 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION3 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION4 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNECTION5 || // A connection was successfully established with the server 
                errorNumber == ExceptionHandler.SQL_ERROR_SERVER_CONNCETION6) // A connection was successfully established with the server 
            {
                e = new ConnectDatabaseException(Properties.Resources.ERROR_SERVER_CONNECTION);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_GENERATE_SSPI_CONTEXT) // Cannot generate SSPI context.
            {
                e = new DirectAuditException(Properties.Resources.ERROR_GENERATE_SSPI_CONTEXT);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.RemoveDatabaseOwner || // ERROR: Dropping special user DAAdmin|DAReader|DAWriter
                errorNumber == 50000 && errorState == (byte)DatabaseError.RemoveDatabaseOwner2) // ERROR: Removing database owner XXX is not allowed.
            {
                e = new DirectAuditException(Properties.Resources.ERROR_REMOVE_DATABASE_OWNER);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.PerformOperation) // ERROR: Cannot %s %s %s.
            {
                e = new DirectAuditException(Properties.Resources.ERROR_PERFORM_OPERATION);
            }

            //
            // The ExceptionHandler will catch the below 'errorNumber' errors:
            //
            // ERROR: %ls There is already an object named '%.*ls' in the database.
            // ERROR: Violation of %ls constraint '%.*ls'.Cannot insert duplicate key.
            // 
            // ERROR: Cannot alter the user '%.*ls', because it does not exist or you do not have permission // 15410

            if (errorNumber == ExceptionHandler.SQL_ERROR_OBJECT_ALREADY_EXISTS || // 2714, %s already exist
                errorNumber == ExceptionHandler.SQL_ERROR_DUPLICATE_KEY) // 2627, cannot insert duplicate key
            {
                e = new AlreadyExistsException(Properties.Resources.ERROR_ALREADY_EXISTS);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_DATABASE_ALREADY_EXISTS) // 1801
            {
                e = new AlreadyExistsException(Properties.Resources.ERROR_DATABASE_ALREADY_EXISTS);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_DATA_FILE_ALREADY_EXISTS) // 1802
            {
                e = new AlreadyExistsException(Properties.Resources.ERROR_DATA_FILE_ALREADY_EXISTS);
            }

            // Overridden by the check on 2812 further down; the exception built here is never
            // returned.
            if (errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROCEDURE_NOT_FOUND) // 2812, stored procedure not found
            {
                e = new StoredProcedureNotFoundException(Properties.Resources.ERROR_STORED_PROCEDURE_NOT_FOUND);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_USER_NOT_EXISTS) // 15410, user not exists
            {
                e = new ObjectNotFoundException(Properties.Resources.ERROR_USER_NOT_EXISTS);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_INVALID_DATABASE_FILE_PATH) // 5133, invalid database file path
            {
                e = new DirectAuditException(Properties.Resources.ERROR_INVALID_DATABASE_FILE_PATH);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_INVALID_FULLTEXT_PATH) // 7610, the specified path is not valid
            {
                e = new DirectAuditException(Properties.Resources.ERROR_INVALID_FULLTEXT_PATH);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_UNSUPPORT_NETWORK_PATH) // 5110, cannot create database on network path
            {
                e = new DirectAuditException(Properties.Resources.ERROR_CREATE_DATABASE_ON_NETWORK);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_DBO_EXTERNAL_ACCESS_ASSEMBLY) // 10314, Database 'XX' has the TRUSTWORTHY setting set to OFF and attempted to reference an external resource.
            {
                e = new DirectAuditException(Properties.Resources.ERROR_DBO_EXTERNAL_ACCESS_ASSEMBLY_PERMISSION);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_DBO_AUTHENTICATE_SERVER) // ERROR: 916, the server principal is not able to access the database
            {
                e = new DirectAuditException(Properties.Resources.ERROR_DBO_AUTHENTICATE_SERVER);
            }

            // Error 15404 is mapped only with state 19; any other state falls through to
            // UnexpectedException in the caller.
            if (errorNumber == ExceptionHandler.SQL_ERROR_CANNOT_OBTAIN_WINDOWS_USER_INFO &&
                errorState == ExceptionHandler.SQL_ERRORSTATE_CANNOT_OBTAIN_WINDOWS_USER_INFO_ACCESS_DENIED) // ERROR: 15404, do not have rights on the machine
            {
                e = new DirectAuditException(Properties.Resources.ERROR_CANNOT_OBTAIN_WINDOWS_USER_INFO_ACCESS_DENIED);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_CLR_DISABLED_REQUIRE_RESTART) // 5847, clr disabled.
            {
                e = new DirectAuditException(Properties.Resources.ERROR_CLR_DISABLED_REQUIRE_RESTART);
            }

            // ERROR : Password validation failed. The password does not meet the minimum length requirement.
            if (errorNumber == ExceptionHandler.SQL_ERROR_PASSWORD_POLICY_TOO_SHORT)
            {
                e = new DirectAuditException(Properties.Resources.ERROR_SQL_PASSWORD_POLICY_TOO_SHORT);
            }

            // ERROR : Password validation failed. The password does not meet the maximum length requirement.
            if (errorNumber == ExceptionHandler.SQL_ERROR_PASSWORD_POLICY_TOO_LONG)
            {
                e = new DirectAuditException(Properties.Resources.ERROR_SQL_PASSWORD_POLICY_TOO_LONG);
            }

            // ERROR : Password validation failed. The password does not meet the password complexity requirement.
            if (errorNumber == ExceptionHandler.SQL_ERROR_PASSWORD_POLICY_NOT_COMPLEX)
            {
                e = new DirectAuditException(Properties.Resources.ERROR_SQL_PASSWORD_POLICY_NOT_COMPLEX);
            }

            // ERROR : User name '%.*ls' could not be considered because it exceeds the maximum length limitation, the maximum length of user name is %d.
            if (errorNumber == ExceptionHandler.SQL_ERROR_PASSWORD_TOO_LONG)
            {
                // Error 15156 reuses the too-long password message.
                e = new DirectAuditException(Properties.Resources.ERROR_SQL_PASSWORD_POLICY_TOO_LONG);
            }

            // ERROR : Password validation failed. The password does not meet the windows password filter requirement.
            if (errorNumber == ExceptionHandler.SQL_ERROR_PASSWORD_NOT_MEET_PASSWORD_FILTER)
            {
                e = new DirectAuditException(Properties.Resources.ERROR_SQL_PASSWORD_NOT_MEET_PASSWORD_FILTER);
            }

            // Invalid character (0x0) in sql string.
            if (errorNumber == ExceptionHandler.SQL_ERROR_INVALID_CHARACTER)
            {
                e = new DirectAuditException(Properties.Resources.SQL_ERROR_INVALID_CHARACTER);
            }

            // Name is too long.
            if (errorNumber == ExceptionHandler.SQL_ERROR_IDENTIFIER_TOO_LONG)
            {
                e = new DirectAuditException(Properties.Resources.SQL_ERROR_IDENTIFIER_TOO_LONG);
            }

            //
            // CLR Exception?
            //
            if (errorNumber == ExceptionHandler.SQL_CLR_ERROR)
            {
                e = new DirectAuditException(Properties.Resources.ERROR_DATABASE_INTERNAL_ERROR);
            }

            //
            // Incompatible database version checking
            //
            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditStoreMajorNewerThanClient)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MAJOR_NEWER_THAN_CLIENT);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditStoreMajorOlderThanClient)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MAJOR_OLDER_THAN_CLIENT);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditStoreMinorOlderThanClient)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MINOR_OLDER_THAN_CLIENT);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditServerMajorNewerThanClient)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_SERVER_IS_MAJOR_NEWER_THAN_CLIENT);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditServerMajorOlderThanClient)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_SERVER_IS_MAJOR_OLDER_THAN_CLIENT);
            }

            // This check also catches the procedure signature errors, so they report that the
            // audit server is older than the client.
            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditServerMinorOlderThanClient ||
                errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_NO_PARAM_BUT_ARG_SUPPLIED ||
                errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_TOO_MANY_ARGUMENTS ||
                errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROCEDURE_NOT_FOUND)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_SERVER_IS_MINOR_OLDER_THAN_CLIENT);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditStoreMajorNewerThanAuditServer)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MAJOR_NEWER_THAN_AUDIT_SERVER);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditStoreMajorOlderThanAuditServer)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MAJOR_OLDER_THAN_AUDIT_SERVER);
            }

            if (errorNumber == 50000 && errorState == (byte)DatabaseError.AuditStoreMinorOlderThanAuditServer)
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_AUDIT_STORE_IS_MINOR_OLDER_THAN_AUDIT_SERVER);
            }

            if (errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_NOT_A_PARAMETER ||
                errorNumber == ExceptionHandler.SQL_ERROR_STORED_PROC_ARG_NOT_SUPPLIED ||
                errorNumber == ExceptionHandler.SQL_ERROR_CONVERT_DATA_TYPE
                )
            {
                e = new IncompatibleDatabaseVersionException(Properties.Resources.ERROR_DATABASE_IS_MAJOR_DIFF_WITH_CLIENT);
            }

            // A null result tells the caller that nothing matched, and the caller then wraps the
            // error as UnexpectedException.
            return e;
        }

        /// <summary>
        /// Get a Zalmevik.DirectAudit.Exception contains SqlException info.
        /// </summary>
        /// <param name="e">SqlException</param>
        /// <returns>New DirectAudit.Exception</returns>
        public static DirectAuditException GetException(SqlException e)
        {
            // Every property is logged before mapping, because the returned exception holds only a
            // resource message. The original SqlException is kept as inner only for the
            // trustworthy and unexpected cases.
            Log.Error("Sql error occurs - Number: {0}", e.Number);
            Log.Error("Severity: {0}", e.Class);
            Log.Error("Message: {0}", e.Message);
            Log.Error("Help link: {0}", e.HelpLink);
            Log.Error("Source: {0}", e.Source);
            Log.Error("Procedure: {0}", e.Procedure);
            Log.Error("Server: {0}", e.Server);

            // Quickbug 240200
            // Error 17836 instead of 17 happened on some test systems
            if (e.Class == (byte)SqlSeverity.Insufficient_resources)
            {
                // The count only drives the periodic log line below; it does not change which
                // exception is returned.
                SQL_INSUFFICIENT_RESOURCES_ERRORS_COUNT++;

                // Logs once every 250 such errors, for example at the 250th and 500th, so a
                // resource-starved server does not flood the log.
                if ((SQL_INSUFFICIENT_RESOURCES_ERRORS_COUNT % 250) == 0)
                {
                    Log.Information("DirectAudit has so far encountered {0} transient errors indicating insufficient resources on the SQL server.",
                                 SQL_INSUFFICIENT_RESOURCES_ERRORS_COUNT);
                }
            }

            int errorNumber = e.Number;
            byte errorState = e.State;
            string errorMessage = e.Message;

            DirectAuditException result = null;

            // Any failure inside ResetTrustworthy takes priority over number-based mapping,
            // whatever the number.
            if (string.Equals(e.Procedure, "ResetTrustworthy", StringComparison.OrdinalIgnoreCase)) // Exception occure when set database trustworthy as off
            {
                result = new DirectAuditException(Properties.Resources.ERROR_DATABASE_RESET_TRUSTWORTHY_FAILED, e);
            }

            // With this state, the real error number is the text prefix of the message, for
            // example "4060 Cannot open..." gives 4060. Digits are read up to the first other
            // character; a single leading '-' is allowed.
            if (result == null && e.Number == 50000 && e.State == (byte)DatabaseError.ExceptionCaught)
            {
                string errorStr = string.Empty;
                char[] chars = e.Message.ToCharArray();
                // If the message is all digits, the loop ends without a break, and errorStr stays
                // empty.
                for (int index = 0; index < chars.Length; index++)
                {
                    if (!char.IsDigit(chars[index]))
                    {
                        if (index != 0 || !chars[index].Equals('-'))
                        {
                            errorStr = e.Message.Substring(0, index);
                            string.Format(CultureInfo.CurrentCulture, Resources.EMBEDDED_ERROR_NUMBER, errorStr);
                            break;
                        }
                    }
                }
                // On failure TryParse sets errorNumber to 0, and that value is then passed to the
                // embedded mapping.
                if (!Int32.TryParse(errorStr, out errorNumber))
                {
                    Log.Error("Failed to parse the error number from error: {0}", e.Message);
                }

                result = GetEmbeddedException(errorNumber);
            }

            // Reached when the embedded number had no mapping too. The parsed errorNumber is then
            // used with the original state.
            if (result == null)
            {
                result = GetException(errorNumber, errorState);
            }

            if (result == null)
            {
                result = new UnexpectedException(Properties.Resources.ERROR_DATABASE_INTERNAL_ERROR, e);
            }

            return result;
        }

        /// <summary>
        /// Handle SqlClientError
        /// Get the error detail and throw an Exception.
        /// </summary>
        /// <param name="e">SQL exception</param>
        public static void HandleSqlException(SqlException e)
        {
            // Never returns normally; GetException always yields a non-null exception.
            throw GetException(e);
        }

        /// <summary>
        /// Handle DirectAudit Exception
        /// </summary>
        /// <param name="e">DirectAudit Exception</param>
        public static void HandleException(DirectAuditException e)
        {
            throw e;
        }

        /// <summary>
        /// Catch and ignore specific exception for duplicate situations.  This is still an error, but one
        /// for which we would not like directau logs to be cluttered with errors.
        /// </summary>
        /// <param name="e">SqlException that was raised</param>
        /// <param name="context">Context in which the error occurred</param>
        public static void HandleDuplicateInserts(System.Data.SqlClient.SqlException e, string context)
        {
            if (e == null)
            {
                throw new System.ArgumentNullException("e");
            }

            if (string.IsNullOrEmpty(context))
            {
                // The placeholder only keeps the log line readable.
                context = "<none>";
            }

            Log.Verbose("SQL Exception - Error Code={0} Number={1} Severity={2} Message={3}", e.ErrorCode, e.Number, e.Class, e.Message);
            if (e.Class == (byte)SqlSeverity.Insufficient_resources)
            {
                SQL_INSUFFICIENT_RESOURCES_ERRORS_COUNT++;

                if ((SQL_INSUFFICIENT_RESOURCES_ERRORS_COUNT % 250) == 0)
                {
                    Log.Information("DirectAudit has so far encountered {0} transient errors indicating insufficient resources on the SQL server.",
                                SQL_INSUFFICIENT_RESOURCES_ERRORS_COUNT);
                }
            }

            // The user can be the Primary User for more than one sessions during the same replay session.  Also possibly event time for one trail (should not happen)
            // Therefore we should only log those errors that happen as Verbose, so that we don't spam the user's log.
            if (e.Number == ExceptionHandler.SQL_ERROR_DUPLICATE_KEY ||
                e.Number == ExceptionHandler.SQL_CLR_ERROR && !string.IsNullOrEmpty(e.Message) && e.Message.Contains("UNIQUE KEY constraint"))
            {
                Log.Verbose("Ignoring duplicate inserts in {0}. {1}", context, e.Message);
                return;
            }

            // Rethrowing with throw e resets the stack trace to this method.
            throw e;
        }
    }
}
#endregion
