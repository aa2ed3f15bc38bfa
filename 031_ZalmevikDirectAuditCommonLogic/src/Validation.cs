#define CODE_ANALYSIS

extern alias audit;
extern alias reporting;
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

using ADProvider = Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest;
using Installation = Zalmevik.DirectAudit.Common.Logic.Api.DB.Installation;
using ManagementDatabase = Zalmevik.DirectAudit.Common.Logic.Api.DB.ManagementDatabase;
using Subnet = Zalmevik.DirectAudit.Common.Logic.Api.Subnet;
using AuditDatabase = audit::Zalmevik.DirectAudit.AuditDatabase;
using ReportingDatabase = reporting::Zalmevik.DirectAudit.ReportingDatabase;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;
using Database = Zalmevik.DirectAudit.Common.Logic.Api.DB.Database;

#pragma warning disable 1591
namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Sealed and given only a private constructor, so it is used purely through its static members
    /// and no instance state can exist between calls.
    /// </summary>
    public sealed class Validation
    {
        // configure options
        internal const string SHOW_ADV_OPTIONS = "show advanced options";

        /// <summary>
        /// Option name looked up in sys.configurations by GetConfigureValue;
        /// ValidateInsertDatabaseSchemaPermission requires ALTER SETTINGS and EXECUTE on
        /// sp_configure whenever either this option or show advanced options is not in use.
        /// </summary>
        internal const string CLR_ENABLED = "clr enabled";

        /// <summary>
        /// Column name of sys.databases that GetDatabaseProperty formats straight into its SELECT
        /// list, so only a real column name of that view may be passed, never user input.
        /// </summary>
        internal const string IS_TRUSTWORTHY_ON = "is_trustworthy_on";

        /// <summary>
        /// Second sys.databases column read as bool by the insert-schema check; when it is off, the
        /// caller needs the ServerAdmin role, db_owner, or EXECUTE on sp_fulltext_database.
        /// </summary>
        internal const string IS_FULLTEXT_ENABLED = "is_fulltext_enabled";

        // information schema names
        private const string IS_FULLTEXT_INSTALLED = "IsFullTextInstalled";

        /// <summary>
        /// SERVERPROPERTY name passed as a bound parameter by GetServerProperty; the dotted string
        /// it returns is parsed with System.Version by ValidateServer and GetSQLServerVersion.
        /// </summary>
        private const string PRODUCT_VERSION = "ProductVersion";

        /// <summary>
        /// Lowest Major part of ProductVersion that ValidateServer accepts. For example, '8.0.2039'
        /// has Major 8 and is rejected, while '13.0.5026.0' has Major 13 and passes.
        /// </summary>
        private const int SQL_SERVER_MAJOR_VERSION = 9;

        /// <summary>
        /// Private, so no caller can create an instance of this holder of static checks.
        /// </summary>
        private Validation()
        {
        }

        /// <summary>
        ///     Removes the invalid characters for database name.
        /// </summary>
        /// <param name="name">The database name.</param>
        public static string RemoveInvalidChars(string name)
        {
            // Slashes, colon, asterisk, question mark, double quote, angle brackets, pipe and
            // space are removed everywhere in the name, not only at its ends; a null name fails at
            // the first Replace call.
            char[] invalidChars = { '/', '\\', ':', '*', '?', '"', '<', '>', '|', ' ' };
            string result = name;
            foreach (char invalidChar in invalidChars)
            {
                // Each pass deletes every copy of one character. For example, 'My DB:1' loses the
                // space and then the colon and ends as 'MyDB1'.
                result = result.Replace(invalidChar.ToString(), string.Empty);
            }
            // The cut to 128 characters, the identifier length SQL Server allows, happens after
            // stripping, so only kept characters count. A 130-character name with two spaces ends
            // at exactly 128 and is not cut.
            if (result.Length > 128)
            {
                result = result.Substring(0, 128);
            }
            Log.Verbose("Get valid database name from {0}, result: {1}", name, result);
            return result;
        }

        /// <summary>
        ///     Validates the name of the database.
        /// </summary>
        /// <param name="databaseName">The database name.</param>
        /// <exception cref="ValidationException">Name is contains invalid characters.</exception>
        public static void ValidateDatabaseName(string databaseName)
        {
            // Rejects slash, backslash, colon, pipe, asterisk, question mark, angle brackets,
            // double quote, comma and apostrophe. Unlike RemoveInvalidChars it allows spaces, adds
            // comma and apostrophe, and checks no length. A null name makes Regex.Match throw
            // ArgumentNullException.
            Regex regex = new Regex(@"[/\\:\|\*\?<>"",']+");
            if (regex.Match(databaseName).Success)
            {
                // The rejected name is placed into the resource message so the caller can show
                // which value failed.
                throw new ValidationException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_INVALID_DATABASE_NAME, databaseName));
            }
        }

        /// <summary>
        ///     Validates the management database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateManagementDatabase(Connection connection, string server, string database)
        {
            // Info built from server and database only, with no credentials or additional
            // connection parameters, then handed to the info-based overload that does the checks.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            ValidateManagementDatabase(connection, info);
        }

        /// <summary>
        ///     Validates the management database, reached with the additional connection parameters.
        /// </summary>
        public static void ValidateManagementDatabase(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            // The two nulls fill the user name and password positions of the five-argument
            // ImpersonateConnectionInfo, as the call in ValidateSysadminRights shows by passing
            // credentials there; only the additional parameters are added.
            ValidateManagementDatabase(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters));
        }

        /// <summary>
        ///     Validates the management database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateManagementDatabase(Connection connection, ImpersonateConnectionInfo info)
        {
            // Guid.Empty stands for "no system id reported by the candidate". It is replaced only
            // when SystemIdGet reports exactly one row, and an empty id later skips the
            // already-assigned comparison.
            Guid id = Guid.Empty;
            // This first block talks to the candidate database itself as the impersonated
            // identity. The catch sits inside the using, so impersonation is still active while
            // the error is logged and handled.
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // The type must be ManagementDatabase before the system id is read. Any other
                    // type throws ValidationException, which is not a SqlException, so it passes
                    // the catch below and reaches the caller.
                    if (StoredProcedure<DatabaseTypeGet, DatabaseTypeGet.Input, DatabaseTypeGet.Output, DatabaseTypeGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new DatabaseTypeGet.Input()).Type != (int)DatabaseType.ManagementDatabase)
                    {
                        throw new ValidationException(Resources.ERROR_INVALID_MNGT_DATABASE);
                    }

                    SystemIdGet.Output result = StoredProcedure<SystemIdGet, SystemIdGet.Input, SystemIdGet.Output, SystemIdGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new SystemIdGet.Input());
                    // A Count of 0 or of more than 1 leaves id empty, so such a database passes
                    // the already-assigned tests that follow.
                    if (result.Count == 1)
                    {
                        id = result.SystemId;
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when validating Audit Server {0} {1} {2}, error={3}", impersonateConnection.ConnectionString, info.Server, info.Database, ex.Message);
                    // If the handler returns instead of throwing, execution moves on to the Audit
                    // Server checks with id still at Guid.Empty.
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            // With an Audit Server connection, the candidate's system id is compared with that
            // server's own. A match is accepted, so a database that already belongs to the
            // connected server passes this test, although it can still fail the exists check
            // below.
            if (connection != null)
            {
                try
                {
                    SystemIdGet.Output result = StoredProcedure<SystemIdGet, SystemIdGet.Input, SystemIdGet.Output, SystemIdGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new SystemIdGet.Input());
                    // Example: candidate A with connected A passes; candidate A with connected B
                    // throws; an empty candidate id always passes this test.
                    if (id != Guid.Empty && id != result.SystemId)
                    {
                        throw new AlreadyExistsException(Resources.ERROR_MNGT_DATABASE_ALREADY_ASSIGNED);
                    }

                    // Looks up the server and database pair in the Audit Server's own list of
                    // management databases. A pair that is already registered throws even when the
                    // system ids matched.
                    if (StoredProcedure<ManagementDatabaseExists, ManagementDatabaseExists.Input, ManagementDatabaseExists.Output, ManagementDatabaseExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new ManagementDatabaseExists.Input(info.Server, info.Database)).Exists)
                    {
                        throw new AlreadyExistsException(Resources.ERROR_MNGT_DATABASE_ALREADY_EXISTS);
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when validating Audit Server {0} {1} {2}, error={3}", connection.ConnectionString, info.Server, info.Database, ex.Message);
                    // Errors on the Audit Server route are logged with that connection's string,
                    // not the impersonated one, before going to the handler.
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
            else if (id != Guid.Empty)
            {
                // Without an Audit Server connection there is nothing to compare against, so any
                // non-empty system id at all counts as already assigned.
                throw new AlreadyExistsException(Resources.ERROR_MNGT_DATABASE_ALREADY_ASSIGNED);
            }
        }

        /// <summary>
        ///     Validates the audit store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <param name="needCheckGuid">if set to <c>true</c> [need check unique identifier].</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateAuditStoreDatabase(Connection connection, string server, string database, bool needCheckGuid)
        {
            // Server and database only; the info-based overload below does both the direct and the
            // Audit Server checks.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            ValidateAuditStoreDatabase(connection, info, needCheckGuid);
        }

        /// <summary>
        ///     Validates the audit store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateAuditStoreDatabase(Connection connection, string server, string database)
        {
            // needCheckGuid false skips the final test that the database carries no audit store
            // GUID, which only the add flows ask for.
            ValidateAuditStoreDatabase(connection, server, database, false);
        }

        /// <summary>
        ///     Validates the audit store database, reached with the additional connection parameters.
        /// </summary>
        public static void ValidateAuditStoreDatabase(Connection connection, string server, string database, string additionalConnectionParameters, bool needCheckGuid)
        {
            // The nulls take the user name and password positions, so the database is reached as
            // the current identity, with the extra connection parameters applied.
            ValidateAuditStoreDatabase(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters), needCheckGuid);
        }

        /// <summary>
        ///     Validates the audit store database, reached with the additional connection parameters.
        /// </summary>
        public static void ValidateAuditStoreDatabase(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            // Like the overload without additional parameters, this one skips the GUID test.
            ValidateAuditStoreDatabase(connection, server, database, additionalConnectionParameters, false);
        }


        /// <summary>
        ///     Validates the audit store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <param name="needCheckGuid">if set to <c>true</c> [need check unique identifier].</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        /// <exception cref="AlreadyUsedByAnotherInstallationException">Already used by another installation.</exception>
        public static void ValidateAuditStoreDatabase(Connection connection, ImpersonateConnectionInfo info, bool needCheckGuid)
        {
            // connection is dereferenced here before anything else, so unlike
            // ValidateManagementDatabase this overload needs a non-null Audit Server connection.
            Log.Verbose("Validate Audit Store Database: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
            // Nullable locals record which facts the direct route learned. Null means "not
            // learned", and that is what triggers the Audit Server queries for the same fact
            // further down.
            int? type = null;
            bool? v1 = null;
            // Direct route: a SqlException here is only logged, not handled, because the Audit
            // Server can still answer for the database.
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    Log.Verbose("AuditDatabase.DatabaseTypeGet: {0}", impersonateConnection.ConnectionString);
                    AuditDatabase.StoredProcedures.DatabaseTypeGet.Output result = StoredProcedure<AuditDatabase.StoredProcedures.DatabaseTypeGet, AuditDatabase.StoredProcedures.DatabaseTypeGet.Input, AuditDatabase.StoredProcedures.DatabaseTypeGet.Output, AuditDatabase.StoredProcedures.DatabaseTypeGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new AuditDatabase.StoredProcedures.DatabaseTypeGet.Input());
                    type = result.Type;
                    Log.Verbose("AuditDatabase.DatabaseTypeGet result: {0}", result.Type);
                }
                catch (SqlException ex)
                {
                    // The type stays null, so the Audit Server's AuditStoreDatabaseTypeGet is
                    // asked below.
                    Log.Error("Error occurs when validating Audit Store Database type {0}, error={1}", impersonateConnection.ConnectionString, ex.Message);
                }

                // The V1 test is asked only of a database that already reported the audit store
                // type; for any other type v1 stays null and the type check below rejects it
                // anyway.
                if (type != null && type.Value == (int)DatabaseType.AuditStoreDatabase)
                {
                    try
                    {
                        Log.Verbose("AuditDatabase.IsV1DirectAuditDatabase: {0}", impersonateConnection.ConnectionString);
                        AuditDatabase.StoredProcedures.IsV1DirectAuditDatabase.Output result = StoredProcedure<AuditDatabase.StoredProcedures.IsV1DirectAuditDatabase, AuditDatabase.StoredProcedures.IsV1DirectAuditDatabase.Input, AuditDatabase.StoredProcedures.IsV1DirectAuditDatabase.Output, AuditDatabase.StoredProcedures.IsV1DirectAuditDatabase.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new AuditDatabase.StoredProcedures.IsV1DirectAuditDatabase.Input());
                        v1 = result.Result;
                        Log.Verbose("AuditDatabase.IsV1DirectAuditDatabase result: {0}", v1);
                    }
                    catch (SqlException ex)
                    {
                        // Logged only; with v1 still null, the Audit Server's V1 query runs below.
                        Log.Error("Error occurs when validating whether the database is V1 DirectAudit Database {0}, error={1}", impersonateConnection.ConnectionString, ex.Message);
                    }
                }
            }

            // Audit Server route, naming the target by server and database. From here on a
            // SqlException goes to the exception handler, because no route is left.
            try
            {
                // Runs only when the direct type query failed, so a database the current user
                // cannot open directly can still be classified through the Audit Server.
                if (!type.HasValue)
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseTypeGet: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
                    AuditStoreDatabaseTypeGet.Output result = StoredProcedure<AuditStoreDatabaseTypeGet, AuditStoreDatabaseTypeGet.Input, AuditStoreDatabaseTypeGet.Output, AuditStoreDatabaseTypeGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseTypeGet.Input(info.Server, info.Database));
                    type = result.Type;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseTypeGet result: {0}", result.Type);
                }

                // Covers both a type that came from the Audit Server and a type learned directly
                // whose V1 query then failed.
                if (type != null && type.Value == (int)DatabaseType.AuditStoreDatabase && !v1.HasValue)
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseIsV1DirectAuditDatabase: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
                    v1 = StoredProcedure<AuditStoreDatabaseIsV1DirectAuditDatabase, AuditStoreDatabaseIsV1DirectAuditDatabase.Input, AuditStoreDatabaseIsV1DirectAuditDatabase.Output, AuditStoreDatabaseIsV1DirectAuditDatabase.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseIsV1DirectAuditDatabase.Input(info.Server, info.Database)).Result;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseIsV1DirectAuditDatabase result: {0}", v1);
                }

                // Rejects any type other than AuditStoreDatabase and any audit store database that
                // reports itself as V1. Example: AuditStoreDatabase with v1 false goes on; the
                // same type with v1 true throws ValidationException.
                if (type.Value != (int)DatabaseType.AuditStoreDatabase || v1.Value)
                {
                    throw new ValidationException(Resources.ERROR_INVALID_AUDIT_DATABASE);
                }

                Log.Verbose("GatewayDatabase.AuditStoreDatabaseExists: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
                // A database the Audit Server already lists is refused even though its type and
                // version are valid.
                AuditStoreDatabaseExists.Output exists = StoredProcedure<AuditStoreDatabaseExists, AuditStoreDatabaseExists.Input, AuditStoreDatabaseExists.Output, AuditStoreDatabaseExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseExists.Input(info.Server, info.Database));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseExists result: {0}", exists.Exists);
                if (exists.Exists)
                {
                    throw new AlreadyExistsException(Resources.ERROR_AUDIT_DATABASE_ALREADY_EXISTS);
                }

                // With needCheckGuid, a database that already carries a non-empty GUID, learned
                // directly or through the Audit Server, is taken as used by another installation.
                // The && skips the lookup when the flag is false.
                if (needCheckGuid && GetAuditStoreDatabaseGuid(connection, info) != Guid.Empty)
                {
                    throw new AlreadyUsedByAnotherInstallationException(Resources.ERROR_INVALID_ADD_AUDIT_STORE_DB);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Audit Store Database via Audit Server {0} {1} {2}, error={3}", connection.ConnectionString, info.Server, info.Database, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the audit store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        /// <exception cref="AlreadyUsedByAnotherInstallationException">Already used by another installation.</exception>
        public static void ValidateAuditStoreDatabase(Connection connection, ImpersonateConnectionInfo info)
        {
            // Same as passing needCheckGuid false.
            ValidateAuditStoreDatabase(connection, info, false);
        }

        /// <summary>
        ///     Validates the reporting database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateReportingDatabase(Connection connection, ImpersonateConnectionInfo info)
        {
            // Both arguments are required, unlike in the management and audit store checks,
            // because the id of the connection's installation is needed for the assignment test.
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            Log.Verbose("Validating Reporting database {0}-{1}", info.Server, info.Database);
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // Type check made directly on the reporting database under impersonation.
                    // Reporting databases have no Audit Server fallback, so failures go straight
                    // to the handler.
                    if (StoredProcedure<ReportingDatabase.StoredProcedures.DatabaseTypeGet, ReportingDatabase.StoredProcedures.DatabaseTypeGet.Input, ReportingDatabase.StoredProcedures.DatabaseTypeGet.Output, ReportingDatabase.StoredProcedures.DatabaseTypeGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new ReportingDatabase.StoredProcedures.DatabaseTypeGet.Input()).Type != (int)DatabaseType.ReportingDatabase)
                    {
                        throw new ValidationException(Resources.ERROR_INVALID_REPORTING_DATABASE);
                    }

                    ReportingDatabase.StoredProcedures.InstallationIdGet.Output result = StoredProcedure<ReportingDatabase.StoredProcedures.InstallationIdGet, ReportingDatabase.StoredProcedures.InstallationIdGet.Input, ReportingDatabase.StoredProcedures.InstallationIdGet.Output, ReportingDatabase.StoredProcedures.InstallationIdGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new ReportingDatabase.StoredProcedures.InstallationIdGet.Input());
                    // An empty installation id means unassigned and passes. Otherwise it must
                    // equal the id of the installation loaded through connection, and by
                    // short-circuit LoadInstall is called only for a non-empty id.
                    if (result.InstallationId != Guid.Empty && result.InstallationId != connection.LoadInstall().Id)
                    {
                        throw new AlreadyExistsException(Resources.ERROR_REPORTING_DATABASE_ALREADY_ASSIGNED);
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when validating Reporting database {0} {1} {2}, error={3}", impersonateConnection.ConnectionString, info.Server, info.Database, ex.Message);
                    // Handled with the impersonated connection string and the server and database
                    // in the log.
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        ///     Validates the reporting database.
        /// </summary>
        /// <param name="connection">The Connection.</param>
        /// <param name="server">The Server.</param>
        /// <param name="database">The Database.</param>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="System.ArgumentException">Throw if the argument value is missing</exception>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateReportingDatabase(Connection connection, string server, string database)
        {
            // Null or empty strings fail here, before any connection is tried; the
            // ArgumentException message is just the parameter name.
            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentException("server");
            }

            if (string.IsNullOrEmpty(database))
            {
                throw new ArgumentException("database");
            }
           
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            ValidateReportingDatabase(connection, info);
        }

        /// <summary>
        ///     Checks the reporting engine audit server permissions.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <param name="userName">Name of the user.</param>
        public static void CheckReportingEngineAuditServerPermissions(ImpersonateConnectionInfo info, string userName)
        {
            // The reporting engine should be (at least) assigned [User] role in Audit Server database

            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName");
            }

            // Only membership in the user list of the Audit Server database is tested; the info's
            // identity is what connects.
            Log.Verbose("Checking if user {0} is assigned [user] role on Audit Server database {1}-{2}", userName, info.Server, info.Database);
            try
            {
                // Impersonation wraps the whole enumeration, so each row is read as the info's
                // identity.
                using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                {
                    // A row counts only when its UserName equals userName, ignoring case; a user
                    // who is covered only through a listed group is not found by this loop.
                    foreach (GatewayDatabase.StoredProcedures.UserAccountList.Output output in StoredProcedure<GatewayDatabase.StoredProcedures.UserAccountList, GatewayDatabase.StoredProcedures.UserAccountList.Input, GatewayDatabase.StoredProcedures.UserAccountList.Output, GatewayDatabase.StoredProcedures.UserAccountList.Variables>.Execute(impersonateConnection.ConnectionString, new GatewayDatabase.StoredProcedures.UserAccountList.Input()))
                    {
                        if (string.Equals(output.UserName, userName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Returning from inside the using ends the enumeration and still
                            // disposes the impersonation.
                            return;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to determine user role. {0}", ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }

            // Reached when no row matched, and also when the handler returned after a
            // SqlException, so a list that could not be read reports the same missing role.
            throw new DirectAuditException(SafeFormat.Format("User {0} does not have [user] role on Audit Server database.", userName));
        }

        /// <summary>
        ///     Checks the reporting engine reporting database permissions.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <param name="userName">Name of the user.</param>
        public static void CheckReportingEngineReportingDatabasePermissions(ImpersonateConnectionInfo info, string userName)
        {
            // The reporting engine should be assigned [ReportingEngine] role in Reporting database

            if (info == null)
            {
                // A null info is refused before userName is checked.
                throw new ArgumentNullException("info");
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName");
            }

            Log.Verbose("Checking if user {0} is assigned [reportingengine] role on Reporting database {1}-{2}", userName, info.Server, info.Database);
            try
            {
                // Reads the reporting engine list from the reporting database itself, as the
                // info's identity.
                using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                {
                    foreach (ReportingDatabase.StoredProcedures.ReportingEngineList.Output output in StoredProcedure<ReportingDatabase.StoredProcedures.ReportingEngineList, ReportingDatabase.StoredProcedures.ReportingEngineList.Input, ReportingDatabase.StoredProcedures.ReportingEngineList.Output, ReportingDatabase.StoredProcedures.ReportingEngineList.Variables>.Execute(impersonateConnection.ConnectionString, new ReportingDatabase.StoredProcedures.ReportingEngineList.Input()))
                    {
                        // Exact name match, case-insensitive; the first match ends the method
                        // successfully.
                        if (string.Equals(output.UserName, userName, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to determine user role. {0}", ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }

            // Reached both when no row matched and when the handler returned after a SqlException.
            throw new DirectAuditException(SafeFormat.Format("User {0} does not have [reportingengine] role on Reporting database.", userName));
        }

        /// <summary>
        ///     Gets the unique identifier of the audit store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <returns>The Database Guid.</returns>
        private static Guid GetAuditStoreDatabaseGuid(Connection connection, string server, string database)
        {
            // Used by the callers that have only server and database names, such as
            // ValidateSetActiveAuditStoreDatabase and IsRetiredFromAnotherAuditStore.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            return GetAuditStoreDatabaseGuid(connection, info);
        }

        /// <summary>
        ///     Gets the Unique Identifier of the audit store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <returns>The Database Guid.</returns>
        private static Guid GetAuditStoreDatabaseGuid(Connection connection, ImpersonateConnectionInfo info)
        {
            // Null means the direct query did not produce a value; once the direct query answers,
            // its value is kept and the Audit Server is not asked.
            Guid? guid = null;
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    Log.Verbose("AuditStoreDatabase.DatabaseGuidGet: {0}", impersonateConnection.ConnectionString);
                    AuditDatabase.StoredProcedures.DatabaseGuidGet.Output result = StoredProcedure<AuditDatabase.StoredProcedures.DatabaseGuidGet, AuditDatabase.StoredProcedures.DatabaseGuidGet.Input, AuditDatabase.StoredProcedures.DatabaseGuidGet.Output, AuditDatabase.StoredProcedures.DatabaseGuidGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new AuditDatabase.StoredProcedures.DatabaseGuidGet.Input());
                    guid = result.Guid;
                    Log.Verbose("AuditStoreDatabase.DatabaseGuidGet result: {0}", result.Guid);
                }
                catch (SqlException ex)
                {
                    // Only logged, leaving guid null so the Audit Server route below is tried.
                    Log.Error("Failed to get database guid by connecting to Audit Store database. (connection={0}) Reason: {1}", impersonateConnection.ConnectionString, ex.Message);
                }
            }

            // Fallback: the Audit Server is asked for the GUID of the database it knows by this
            // server and database pair.
            if (!guid.HasValue)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGuidGet: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
                    AuditStoreDatabaseGuidGet.Output result = StoredProcedure<AuditStoreDatabaseGuidGet, AuditStoreDatabaseGuidGet.Input, AuditStoreDatabaseGuidGet.Output, AuditStoreDatabaseGuidGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseGuidGet.Input(info.Server, info.Database));
                    guid = result.Guid;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGuidGet result: {0}", result.Guid);
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get database guid of Audit Store database via Audit Server. (connection={0}) Reason: {1}", connection.ConnectionString, ex.Message);
                    // If the handler returns, guid is still null and the method yields Guid.Empty.
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            // GetValueOrDefault turns "no answer" into Guid.Empty, which every caller in this
            // class reads the same way as an unassigned database.
            return guid.GetValueOrDefault();
        }

        /// <summary>
        ///     Gets the name of the audit store database installation.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <returns>The Installation Name.</returns>
        private static string GetAuditStoreDatabaseInstallation(Connection connection, ImpersonateConnectionInfo info)
        {
            // The empty string is both the start value and the "unknown" result. A SqlException on
            // either route is only logged, so this lookup never hands a SQL error to the handler.
            string installation = string.Empty;
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    Log.Verbose("AuditStoreDatabase.DatabaseInstallationGet: {0}", impersonateConnection.ConnectionString);
                    AuditDatabase.StoredProcedures.DatabaseInstallationGet.Output result = StoredProcedure<AuditDatabase.StoredProcedures.DatabaseInstallationGet, AuditDatabase.StoredProcedures.DatabaseInstallationGet.Input, AuditDatabase.StoredProcedures.DatabaseInstallationGet.Output, AuditDatabase.StoredProcedures.DatabaseInstallationGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new AuditDatabase.StoredProcedures.DatabaseInstallationGet.Input());
                    installation = result.InstallationName;
                    Log.Verbose("AuditStoreDatabase.DatabaseInstallationGet result: {0}", result.InstallationName);
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get database installation by connecting to Audit Store database. (connection={0}) Reason: {1}", impersonateConnection.ConnectionString, ex.Message);
                }
            }

            // A null or empty name from the direct route triggers the fallback just as a direct
            // failure does.
            if (string.IsNullOrEmpty(installation))
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseInstallationGet: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
                    AuditStoreDatabaseInstallationGet.Output result = StoredProcedure<AuditStoreDatabaseInstallationGet, AuditStoreDatabaseInstallationGet.Input, AuditStoreDatabaseInstallationGet.Output, AuditStoreDatabaseInstallationGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseInstallationGet.Input(info.Server, info.Database));
                    installation = result.InstallationName;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseInstallationGet result: {0}", result.InstallationName);
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get database installation of Audit Store database via Audit Server. (connection={0}) Reason: {1}", connection.ConnectionString, ex.Message);
                }
            }

            return installation;
        }

        /// <summary>
        ///     Validates if an audit store database can be added.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        public static void ValidateAddAuditStoreDatabase(Connection connection, ImpersonateConnectionInfo info)
        {
            // Any non-empty GUID, found directly or through the Audit Server, blocks the add. Here
            // the exception is ValidationException, whereas the needCheckGuid path of
            // ValidateAuditStoreDatabase throws AlreadyUsedByAnotherInstallationException.
            if (GetAuditStoreDatabaseGuid(connection, info) != Guid.Empty)
            {
                throw new ValidationException(Resources.ERROR_INVALID_ADD_AUDIT_STORE_DB);
            }
        }

        /// <summary>
        ///     Validates if an audit store database installation can be added.
        /// </summary>
        /// <param name="installationName">Name of the installation.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        public static void ValidateAddAuditStoreDatabaseInstallation(string installationName, Connection connection, ImpersonateConnectionInfo info)
        {
            // The installation name comes from the database itself or, failing that, from the
            // Audit Server; unknown comes back as empty.
            string installation = GetAuditStoreDatabaseInstallation(connection, info);
            // An unknown installation passes; a known one must equal installationName exactly,
            // with case. Example: stored 'Prod' with given 'Prod' passes, with given 'prod'
            // throws, and stored '' passes whatever is given.
            if (!string.IsNullOrEmpty(installation) && !installationName.Equals(installation))
            {
                Log.Warning("This database is already used by another installation '{0}'.", installation);
                throw new AlreadyUsedByAnotherInstallationException(string.Format("This database is already used by another installation '{0}'.", installation));
            }
        }

        /// <summary>
        ///     Validates if an audit store database installation can be added.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <param name="installationName">Name of the installation.</param>
        /// <param name="connection">The connection.</param>
        public static void ValidateAddAuditStoreDatabaseInstallation(string server, string database, string installationName, Connection connection)
        {
            // Server and database only, so the database is reached as the current identity.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            ValidateAddAuditStoreDatabaseInstallation(installationName, connection, info);
        }

        /// <summary>
        ///     Validates if an audit store database, reached with the additional connection
        ///     parameters, can be added to the installation.
        /// </summary>
        public static void ValidateAddAuditStoreDatabaseInstallation(string server, string database, string additionalConnectionParameters, string installationName, Connection connection)
        {
            // Note the argument order differs from the info-based overload: installationName comes
            // first there.
            ValidateAddAuditStoreDatabaseInstallation(installationName, connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters));
        }


        /// <summary>
        ///     Validates if an audit store databse can be set to active.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        public static void ValidateSetActiveAuditStoreDatabase(Connection connection, string server, string database)
        {
            // connection is dereferenced first, so it must not be null here.
            Log.Verbose("Validate set active Audit Store Database: {0} {1} {2}", connection.ConnectionString, server, database);
            try
            {
                // The GUID lookup tries the database, then the Audit Server. An empty GUID skips
                // every further test and the database may be set active.
                Guid guid = GetAuditStoreDatabaseGuid(connection, server, database);
                if (guid != Guid.Empty)
                {
                    Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryExists: {0}", connection.ConnectionString);
                    AuditStoreActiveDatabaseHistoryExists.Output result = StoredProcedure<AuditStoreActiveDatabaseHistoryExists, AuditStoreActiveDatabaseHistoryExists.Input, AuditStoreActiveDatabaseHistoryExists.Output, AuditStoreActiveDatabaseHistoryExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreActiveDatabaseHistoryExists.Input(guid));
                    Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryExists result: {0}", result.Exists);
                    // Activation history for this GUID, or any records at all, blocks activation.
                    // By short-circuit GetRecordCount runs only when no history exists. Example:
                    // no history and 0 records passes; no history and 12 records throws.
                    if (result.Exists || GetRecordCount(connection, server, database) > 0)
                    {
                        throw new ValidationException(Resources.ERROR_INVALID_SET_ACTIVE_AUDIT_STORE_DB);
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Set Active Audit Store Database {0} {1} {2}, error={3}", connection.ConnectionString, server, database, ex.Message);
                // Catches SqlExceptions from the history query; those raised inside the GUID and
                // record lookups are handled there.
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates if an audit store database can be set to active. The management database
        ///     names the database by server and database, so the additional connection parameters
        ///     take no part.
        /// </summary>
        public static void ValidateSetActiveAuditStoreDatabase(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            ValidateSetActiveAuditStoreDatabase(connection, server, database);
        }


        /// <summary>
        ///     Gets the record count of the audit store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <returns>Record Count.</returns>
        private static int GetRecordCount(Connection connection, string server, string database)
        {
            // Unlike the other lookups in this class, the Audit Server route comes first here and
            // the direct database route second.
            int count = 0;
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseRecordCountGet: {0} {1} {2}", connection.ConnectionString, server, database);
                AuditStoreDatabaseRecordCountGet.Output result = StoredProcedure<AuditStoreDatabaseRecordCountGet, AuditStoreDatabaseRecordCountGet.Input, AuditStoreDatabaseRecordCountGet.Output, AuditStoreDatabaseRecordCountGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseRecordCountGet.Input(server, database));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseRecordCountGet result: {0}", result.Count);
                // The Audit Server answer is final when it arrives; the direct route runs only
                // after a SqlException.
                count = result.Count;
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when getting Audit Store Database record count via Audit Server {0}, error={1}", connection.ConnectionString, ex.Message);
                // The direct fallback builds its own connection string from server and database,
                // with false as the third argument, instead of going through
                // ImpersonateConnection.
                string connectionString = Database.GetConnectionString(server, database, false);
                try
                {
                    Log.Verbose("AuditDatabase.RecordCountGet: {0}", connectionString);
                    AuditDatabase.StoredProcedures.RecordCountGet.Output result = StoredProcedure<AuditDatabase.StoredProcedures.RecordCountGet, AuditDatabase.StoredProcedures.RecordCountGet.Input, AuditDatabase.StoredProcedures.RecordCountGet.Output, AuditDatabase.StoredProcedures.RecordCountGet.Variables>.ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.RecordCountGet.Input());
                    Log.Verbose("AuditDatabase.RecordCountGet result: {0}", result.Count);
                    count = result.Count;
                }
                catch (SqlException exception)
                {
                    Log.Error("Error occurs getting Audit Store Database record count {0}, error={1}", connectionString, ex.Message);
                    // The second failure goes to the handler; if the handler returns, count keeps
                    // its start value of 0.
                    ExceptionHandler.HandleSqlException(exception);
                }
            }

            // 0 stands both for an empty database and for the case where neither route answered
            // and the handler returned.
            return count;
        }

        /// <summary>
        ///     Determines whether the audit store database is already retired from another audit store.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="auditStoreId">The audit store identifier.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <returns>
        ///     <c>true</c> if [is retired from another audit store] [the specified connection]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRetiredFromAnotherAuditStore(Connection connection, int auditStoreId, string server, string database)
        {
            // Stays false unless the database has a GUID, holds records, and has no activation
            // history in the given audit store.
            bool retiredFromOtherAuditStore = false;

            Guid guid = GetAuditStoreDatabaseGuid(connection, server, database);
            // Both conditions must hold: a database with no GUID or with no records is never
            // treated as retired from elsewhere. GetRecordCount runs only when the GUID is
            // present.
            if (guid != Guid.Empty && GetRecordCount(connection, server, database) > 0)
            {
                Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryExistsInAuditStore: {0} {1} {2}", connection.ConnectionString, auditStoreId, guid);
                AuditStoreActiveDatabaseHistoryExistsInAuditStore.Output result = StoredProcedure<AuditStoreActiveDatabaseHistoryExistsInAuditStore, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Input, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Output, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreActiveDatabaseHistoryExistsInAuditStore.Input(auditStoreId, guid));
                Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryExistsInAuditStore result: {0}", result.Exists);
                // Inverted: history in this audit store means the database was active here, so it
                // is not retired from another. Example: GUID set, 500 records, no history in store
                // 3 gives true.
                retiredFromOtherAuditStore = !result.Exists;
            }

            return retiredFromOtherAuditStore;
        }

        /// <summary>
        ///     Determines whether the audit store database is already retired from another audit
        ///     store. The management database names the database by server and database, so the
        ///     additional connection parameters take no part.
        /// </summary>
        public static bool IsRetiredFromAnotherAuditStore(Connection connection, int auditStoreId, string server, string database, string additionalConnectionParameters)
        {
            return IsRetiredFromAnotherAuditStore(connection, auditStoreId, server, database);
        }


        /// <summary>
        ///     Validates the v1 direct audit database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        public static void ValidateV1DirectAuditDatabase(Connection connection, string server, string database)
        {
            // Server and database only; the info-based overload needs no credentials because it
            // never connects to the database itself.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            ValidateV1DirectAuditDatabase(connection, info);
        }

        /// <summary>
        ///     Validates the v1 direct audit database, reached with the additional connection parameters.
        /// </summary>
        public static void ValidateV1DirectAuditDatabase(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            // The additional parameters ride along in the info, but the info-based overload uses
            // only its server and database names.
            ValidateV1DirectAuditDatabase(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters));
        }

        /// <summary>
        ///     Validates the v1 direct audit database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <exception cref="AlreadyExistsException"></exception>
        public static void ValidateV1DirectAuditDatabase(Connection connection, ImpersonateConnectionInfo info)
        {
            try
            {
                // Only tests that the Audit Server does not already list the pair. It does not
                // confirm that the database is V1, which is the job of IsV1DirectAuditDatabase.
                if (StoredProcedure<AuditStoreDatabaseExists, AuditStoreDatabaseExists.Input, AuditStoreDatabaseExists.Output, AuditStoreDatabaseExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseExists.Input(info.Server, info.Database)).Exists)
                {
                    throw new AlreadyExistsException(Resources.ERROR_V1_DATABASE_ALREADY_EXISTS);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating v1 database {0} {1}, error={2}", info.Server, info.Database, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Check if a database exists.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The database server name.</param>
        /// <param name="database">The database name.</param>
        /// <returns>database exists or not.</returns>
        public static bool DatabaseExists(Connection connection, string server, string database)
        {
            // Server and database only; the info-based overload decides the route.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            return DatabaseExists(connection, info);
        }

        /// <summary>
        ///     Check if a database, reached with the additional connection parameters, exists.
        /// </summary>
        public static bool DatabaseExists(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            // The extra parameters matter only for the direct catalog query, because the Audit
            // Server route names the database by server and name.
            return DatabaseExists(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters));
        }


        /// <summary>
        ///     Check if a database exists.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <returns>database exists or not.</returns>
        public static bool DatabaseExists(ImpersonateConnectionInfo info)
        {
            // A null connection skips the Audit Server route and goes straight to the direct
            // catalog query.
            return DatabaseExists(null, info);
        }

        /// <summary>
        ///     Check if a database exists.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <returns>database exists or not.</returns>
        public static bool DatabaseExists(Connection connection, ImpersonateConnectionInfo info)
        {
            // A false answer from the Audit Server is not final: the direct query below runs
            // whenever exists is still false.
            bool exists = false;

            if (connection != null)
            {
                try
                {
                    Log.Information("GatewayDatabase.DatabaseExists connection:{0}, server:{1}, database:{2}", connection.ConnectionString, info.Server, info.Database);
                    GatewayDatabase.StoredProcedures.DatabaseExists.Output result = StoredProcedure<GatewayDatabase.StoredProcedures.DatabaseExists, GatewayDatabase.StoredProcedures.DatabaseExists.Input, GatewayDatabase.StoredProcedures.DatabaseExists.Output, GatewayDatabase.StoredProcedures.DatabaseExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new GatewayDatabase.StoredProcedures.DatabaseExists.Input(info.Server, info.Database));
                    Log.Information("GatewayDatabase.DatabaseExists result:{0}", result.Exists);
                    exists = result.Exists;
                }
                catch (SqlException ex)
                {
                    // Audit Server failures are logged at information level and not handed on,
                    // because the direct route follows.
                    Log.Information("Error occurs when checking database exists via Audit Server. connection:{0}, server:{1}, database:{2}, error: {3}", connection.ConnectionString, info.Server, info.Database, ex.Message);
                }
            }

            if (!exists)
            {
                try
                {
                    using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                    {
                        // sys.databases is a server-wide catalog view, so the lookup does not
                        // depend on being connected to the target database.
                        using (SqlConnection sc = impersonateConnection.GetServerConnection())
                        {
                            sc.Open();

                            // The name is bound as @dbname, so its characters cannot alter the
                            // statement; whether the match ignores case follows the server's
                            // collation.
                            string sql = "SELECT sys.databases.name FROM sys.databases WHERE sys.databases.name = @dbname";
                            Log.Verbose("DatabaseExists: {0}", sql);
                            using (SqlCommand cmd = sc.CreateCommand(sql))
                            {
                                cmd.Parameters.AddWithValue("@dbname", info.Database);
                                // ExecuteScalar yields null when no row matches, and the as-cast
                                // yields null for any non-string value, so both count as absent.
                                string result = cmd.ExecuteScalar() as string;
                                Log.Verbose("Check database {0} {1} exists, result: {2}", info.Server, info.Database, result);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    exists = true;
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when checking database exists {0} {1}, error={2}", info.Server, info.Database, ex.Message);
                    // If the handler returns, the result stays false.
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            return exists;
        }

        /// <summary>
        ///     Gets the configure value.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <param name="name">The Configure Options Name.</param>
        /// <returns>true when value_in_use is 1; otherwise false.</returns>
        internal static bool GetConfigureValue(ImpersonateConnectionInfo info, string name)
        {
            // false is returned when the option is missing, when value_in_use is not 1, when the
            // value is not an int, or when the query failed and the handler returned.
            bool set = false;

            try
            {
                using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                {
                    using (SqlConnection sco = impersonateConnection.GetServerConnection())
                    {
                        sco.Open();

                        // value_in_use is read rather than value, so an option changed with
                        // sp_configure but not yet applied with RECONFIGURE still reports its
                        // running state.
                        string sql = "SELECT sys.configurations.value_in_use FROM sys.configurations WHERE sys.configurations.name = @name";
                        Log.Verbose("GetConfigureValue: {0}", sql);
                        using (SqlCommand cmd = sco.CreateCommand(sql))
                        {
                            cmd.Parameters.AddWithValue("@name", name);
                            object result = cmd.ExecuteScalar();
                            // value_in_use is a sql_variant column, so its type is tested before
                            // the unboxing cast; any non-int value leaves set false.
                            if (result is int)
                            {
                                Log.Verbose("Get configuration option {0} {1}, result: {2}", info.Server, name, result);
                                // Example: clr enabled running as 1 gives true; running as 0 gives
                                // false.
                                set = (int)result == 1;
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when getting configuration option {0} {1}, error={2}", info.Server, name, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }

            return set;
        }

        /// <summary>
        ///     Gets the database property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <param name="name">The property Name.</param>
        /// <returns>
        ///     The database property.
        /// </returns>
        internal static T GetDatabaseProperty<T>(ImpersonateConnectionInfo info, string name)
        {
            // default(T) is returned when the database is not found or when the query fails and
            // the handler returns; for bool that is false.
            T property = default(T);

            try
            {
                using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                {
                    using (SqlConnection sc = impersonateConnection.GetServerConnection())
                    {
                        sc.Open();

                        // The column name is formatted into the SQL text because an identifier
                        // cannot be a parameter; only the database name is bound. Within this
                        // class only the two sys.databases constants are passed.
                        string sql = string.Format(CultureInfo.InvariantCulture, "SELECT sys.databases.{0} from sys.databases WHERE sys.databases.name = @dbname", name);
                        Log.Verbose("GetDatabaseProperty: {0}", sql);
                        using (SqlCommand cmd = sc.CreateCommand(sql))
                        {
                            cmd.Parameters.AddWithValue("@dbname", info.Database);
                            object result = cmd.ExecuteScalar();
                            if (result != null)
                            {
                                Log.Verbose("Get database property {0} {1} {2}, result: {3}", info.Server, info.Database, name, result);
                                // A direct unboxing cast, so T must match the column's .NET type
                                // exactly; the bit columns read here come back as bool.
                                property = (T)result;
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when getting database property {0} {1} {2}, error={3}", info.Server, info.Database, name, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }

            return property;
        }

        /// <summary>
        ///     Gets the database property.
        /// </summary>
        /// <typeparam name="T">Value Type</typeparam>
        /// <param name="connection">Audit Server Connection</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <param name="name">The property Name.</param>
        /// <returns>
        ///     The server property.
        /// </returns>
        internal static T GetServerProperty<T>(Connection connection, ImpersonateConnectionInfo info, string name)
        {
            // default(T) cannot show whether a value was found, so bValueFound below tracks that
            // separately.
            T property = default(T);

            // Set only when the Audit Server answered with a non-null value; otherwise the direct
            // route runs.
            bool bValueFound = false;

            if (connection != null)
            {
                try
                {
                    Log.Information("GatewayDatabase.ServerPropertyGet: {0} {1} {2}", connection.ConnectionString, info.Server, name);
                    ServerPropertyGet.Output result = StoredProcedure<ServerPropertyGet, ServerPropertyGet.Input, ServerPropertyGet.Output, ServerPropertyGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new ServerPropertyGet.Input(info.Server, name));
                    Log.Information("GatewayDatabase.ServerPropertyGet result: {0}", result.Result);
                    // A null Result counts as no answer and sends the lookup to the direct route.
                    if (result.Result != null)
                    {
                        property = (T)result.Result;
                        bValueFound = true;
                    }
                }
                catch (SqlException ex)
                {
                    // Logged at information level only, because the direct route can still answer.
                    Log.Information("Error occurs when getting server property via Audit Server. (connection={0}) Reason: {1}", connection.ConnectionString, ex.Message);
                }
            }

            if (!bValueFound)
            {
                try
                {
                    using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                    {
                        using (SqlConnection sc = impersonateConnection.GetServerConnection())
                        {
                            sc.Open();

                            // SERVERPROPERTY takes the name as a bound parameter, so no text is
                            // spliced into the SQL.
                            string sql = "SELECT SERVERPROPERTY(@name)";
                            Log.Verbose("GetServerProperty: {0}", sql);
                            using (SqlCommand cmd = sc.CreateCommand(sql))
                            {
                                cmd.Parameters.AddWithValue("@name", name);
                                object result = cmd.ExecuteScalar();
                                if (result != null)
                                {
                                    Log.Verbose("Get server property {0} {1}, result: {2}", info.Server, name, result);
                                    // The cast must match the sql_variant's type: ProductVersion
                                    // comes back as a string and IsFullTextInstalled as an int,
                                    // which is how ValidateServer chooses T.
                                    property = (T)result;
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when getting server property {0} {1}, error={2}", info.Server, name, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            return property;
        }

        /// <summary>
        ///     Validates the create database permission. Amazon RDS gives no one sysadmin, so there the
        ///     server permission CREATE ANY DATABASE is asked for instead.
        /// </summary>
        public static void ValidateCreateDatabasePermission(ImpersonateConnectionInfo info, bool isAwsRds)
        {
            // Off RDS, the sysadmin check of the one-argument overload applies; only on RDS is the
            // server permission tested instead.
            if (!isAwsRds)
            {
                ValidateCreateDatabasePermission(info);
                return;
            }
            try
            {
                Log.Verbose("Validate create database permission on Amazon RDS {0}", info.Server);
                // Built from server, user name and password only, so the info's database name and
                // additional connection parameters are not carried over to this server-scope
                // check.
                SqlPermission sp = new SqlPermission(new ImpersonateConnectionInfo(info.Server, info.Username, info.Password));
                if (!sp.GrantedPermissions("null", SqlSecurableClass.Server, new[] { SqlPermissionType.CreateAnyDatabase }))
                {
                    Log.Error("Current user does not have create any database permission on {0}", info.Server);
                    // Missing CREATE ANY DATABASE gives the same server-permission message as a
                    // missing sysadmin membership on other servers.
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_SERVER);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating create database permission {0}, error={1}", info.Server, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the create database permission.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <exception cref="UnauthorizedException">User is not authorized to get server login name.</exception>
        public static void ValidateCreateDatabasePermission(ImpersonateConnectionInfo info)
        {
            // Built from server, user name and password only; the database of info takes no part
            // in a server role check.
            ImpersonateConnectionInfo serverInfo = new ImpersonateConnectionInfo(info.Server, info.Username, info.Password);
            try
            {
                Log.Verbose("Validate create database permission on {0}", info.Server);
                SqlPermission sp = new SqlPermission(serverInfo);
                // Only sysadmin membership counts here; a login that holds CREATE ANY DATABASE
                // without sysadmin is refused, unlike on the RDS path.
                if (!sp.IsRoleMember(SqlServerRole.SysAdmin))
                {
                    Log.Error("Current user is not a member of syadmin on {0}", serverInfo.Server);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_SERVER);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating create database permission {0}, error={1}", serverInfo.Server, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the insert database schema permission. On Amazon RDS the server settings
        ///     (configure options, trustworthy, CLR) are set through its parameter groups, not by the
        ///     user, so there only dbo or db_owner of the database is asked for.
        /// </summary>
        public static void ValidateInsertDatabaseSchemaPermission(ImpersonateConnectionInfo info, bool isAwsRds)
        {
            if (!isAwsRds)
            {
                ValidateInsertDatabaseSchemaPermission(info);
                return;
            }
            try
            {
                Log.Verbose("Validate insert database schema permission on Amazon RDS {0} {1}", info.Server, info.Database);
                SqlPermission sp = new SqlPermission(info);
                // The same dbo-or-db_owner test that opens the full check below, without the
                // server permission, configuration and database property tests.
                if (!sp.IsDbo(info.Database) && !sp.IsRoleMember(SqlDatabaseRole.Owner))
                {
                    Log.Error("Current user is not dbo or db_owner of {0} {1}", info.Server, info.Database);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_DATABASE);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating insert database schema permission {0} {1}, error={2}", info.Server, info.Database, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the insert database schema permission.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <exception cref="UnauthorizedException">User is not authorized to get database login name.</exception>
        public static void ValidateInsertDatabaseSchemaPermission(ImpersonateConnectionInfo info)
        {
            try
            {
                Log.Verbose("Validate insert database schema permission on {0} {1}", info.Server, info.Database);
                // Unlike the create-database check, the full info, database included, is used,
                // because dbo and db_owner are per-database facts.
                SqlPermission sp = new SqlPermission(info);
                // dbo is kept in a variable because it also decides below whether AUTHENTICATE
                // SERVER is required.
                bool dbo = sp.IsDbo(info.Database);
                // Being dbo or a db_owner member is required before anything else; failing both
                // throws before any server permission is examined.
                if (!dbo && !sp.IsRoleMember(SqlDatabaseRole.Owner))
                {
                    Log.Error("Current user is not dbo or db_owner of {0} {1}", info.Server, info.Database);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_DATABASE);
                }

                // Server permissions are gathered into one list so that a single
                // GrantedPermissions call tests them together. Example: a dbo with both options
                // already in use needs EXTERNAL ACCESS ASSEMBLY and AUTHENTICATE SERVER; a
                // db_owner who is not dbo, with clr enabled off, needs EXTERNAL ACCESS ASSEMBLY
                // and ALTER SETTINGS.
                List<SqlPermissionType> types = new List<SqlPermissionType>();
                types.Add(SqlPermissionType.ExternalAccessAssembly);
                if (dbo)
                {
                    types.Add(SqlPermissionType.AuthenticateServer);
                }

                // If either option is not in use, setup has to change it, which needs ALTER
                // SETTINGS and EXECUTE on sp_configure. The || skips the second query when the
                // first option is already off.
                bool bChangeConfigureOptions = !GetConfigureValue(info, SHOW_ADV_OPTIONS) || !GetConfigureValue(info, CLR_ENABLED);
                if (bChangeConfigureOptions)
                {
                    types.Add(SqlPermissionType.AlterSettings);
                }

                // All listed permissions are tested as a whole; the call returns one bool, so the
                // log names every permission that might be missing.
                if (!sp.GrantedPermissions("null", SqlSecurableClass.Server, types.ToArray()))
                {
                    Log.Error("Current user does not have external access assembly, authenticate server or alter settings permission on {0}", info.Server);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_SERVER);
                }

                // Asked only when the options must change, as a separate check on the sp_configure
                // object.
                if (bChangeConfigureOptions && !sp.GrantedPermissions("sp_configure", SqlSecurableClass.Object, new[] { SqlPermissionType.Execute }))
                {
                    Log.Error("Current user does not have execute sp_configure permission on {0}", info.Server);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_SERVER);
                }

                // If the database is not yet TRUSTWORTHY, turning it on needs membership in the
                // SqlServerRole.ServerAdmin role; a trustworthy database skips the role query by
                // short-circuit.
                if (!GetDatabaseProperty<bool>(info, IS_TRUSTWORTHY_ON) && !sp.IsRoleMember(SqlServerRole.ServerAdmin))
                {
                    Log.Error("Current user is not a member of syadmin on {0}", info.Server);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_SERVER);
                }

                // With full-text not enabled, any one of three suffices: the ServerAdmin server
                // role, db_owner, or EXECUTE on sp_fulltext_database. The checks stop at the first
                // that holds.
                if (!GetDatabaseProperty<bool>(info, IS_FULLTEXT_ENABLED) && !sp.IsRoleMember(SqlServerRole.ServerAdmin) && !sp.IsRoleMember(SqlDatabaseRole.Owner)
                    && !sp.GrantedPermissions("sp_fulltext_database", SqlSecurableClass.Object, new[] { SqlPermissionType.Execute }))
                {
                    Log.Error("Current user is not a member of syadmin, or a member of db_owner or does not have execute sp_fulltext_database permission on {0} {1}", info.Server, info.Database);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_SERVER);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating insert database schema permission {0} {1}, error={2}", info.Server, info.Database, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the database version.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server instance.</param>
        /// <param name="database">The database instance.</param>
        /// <param name="databaseType">Type of the database.</param>
        /// <returns>
        ///     the database version if it is Audit DB, otherwise, return null
        /// </returns>
        public static DatabaseVersion ValidateDatabaseVersion(Connection connection, string server, string database, DatabaseType databaseType)
        {
            // Goes to the checking overload, so a Breaking difference throws DirectAuditException
            // while a load failure is only logged.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            return ValidateDatabaseVersion(connection, info, databaseType);
        }

        /// <summary>
        ///     Validates the database version; with throwOnBreaking false an incompatible version is
        ///     handed back for the caller to judge instead of thrown.
        /// </summary>
        public static DatabaseVersion ValidateDatabaseVersion(Connection connection, ImpersonateConnectionInfo info, DatabaseType databaseType, bool throwOnBreaking)
        {
            // With throwOnBreaking true the checking overload runs; with false the version is only
            // loaded and returned, whatever differences it holds.
            if (throwOnBreaking)
            {
                return ValidateDatabaseVersion(connection, info, databaseType);
            }
            Log.Verbose("Load database version on {0} {1} ({2})", info.Server, info.Database, databaseType);
            switch (databaseType)
            {
                case DatabaseType.AuditStoreDatabase:
                    return DatabaseVersionControl.Load(connection, info, VersionDatabaseType.AuditStoreDatabase);
                case DatabaseType.ManagementDatabase:
                    return DatabaseVersionControl.Load(connection, info, VersionDatabaseType.AuditServer);
                // Every type other than the two above, ReportingDatabase among them, loads as
                // Reporting.
                default:
                    return DatabaseVersionControl.Load(connection, info, VersionDatabaseType.Reporting);
            }
        }

        /// <summary>
        ///     Validates the version of a database reached with the additional connection parameters.
        /// </summary>
        public static DatabaseVersion ValidateDatabaseVersion(Connection connection, string server, string database, string additionalConnectionParameters, DatabaseType databaseType, bool throwOnBreaking)
        {
            return ValidateDatabaseVersion(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters), databaseType, throwOnBreaking);
        }


        /// <summary>
        ///     Validates the database version.
        /// </summary>
        /// <param name="connection">The Database Connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <param name="databaseType">Database type.</param>
        /// <returns>The Database Version.</returns>
        public static DatabaseVersion ValidateDatabaseVersion(Connection connection, ImpersonateConnectionInfo info, DatabaseType databaseType)
        {
            Log.Verbose("Validate database version on {0} {1} ({2})", info.Server, info.Database, databaseType);
            // version stays null for a type with no case below; it then takes the load-failure
            // branch and is returned as null.
            DatabaseVersion version = null;
            switch (databaseType)
            {
                case DatabaseType.AuditStoreDatabase:
                    version = DatabaseVersionControl.Load(connection, info, VersionDatabaseType.AuditStoreDatabase);
                    break;
                case DatabaseType.ManagementDatabase:
                    version = DatabaseVersionControl.Load(connection, info, VersionDatabaseType.AuditServer);
                    break;
                case DatabaseType.ReportingDatabase:
                    version = DatabaseVersionControl.Load(connection, info, VersionDatabaseType.Reporting);
                    break;
                case DatabaseType.V1DirectAudit:
                    version = DatabaseVersionControl.Load(connection, info, VersionDatabaseType.V1DirectAudit);
                    break;
            }

            // A failed load is logged, not thrown, and the object comes back to the caller, who
            // must check LoadSucceeded. Only a successfully loaded version with a Breaking
            // difference throws.
            if (version == null || !version.LoadSucceeded)
            {
                // When the load failed, its exception message is logged; a null version gets the
                // generic internal-error text.
                string message = version == null ? Resources.ERROR_DATABASE_INTERNAL_ERROR : version.ErrorException.Message;
                Log.Error("Error occurs when loading database version of {0} {1} ({2}), error={3}", info.Server, info.Database, databaseType, message);
            }
            else if (version.HasDifference(DatabaseVersionDifferenceType.Breaking))
            {
                Log.Error("Incompatible database version is found at database {0} {1} ({2})", info.Server, info.Database, databaseType);
                throw new DirectAuditException(Resources.ERROR_DATABASE_VERSION_INCOMPATIBLE);
            }

            return version;
        }

        /// <summary>
        /// Checks, as the impersonated identity on the Audit Server database itself, that the
        /// caller is both a member of the User role and an administrator. User membership is tested
        /// first, and both failures raise the same UnauthorizedException.
        /// </summary>
        public static void ValidateAddManagementDatabasePermission(ImpersonateConnectionInfo info)
        {
            Log.Verbose("Validate add Audit Server permission on {0} {1}", info.Server, info.Database);
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    if (!StoredProcedure<IsUser, IsUser.Input, IsUser.Output, IsUser.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new IsUser.Input()).Result)
                    {
                        Log.Error("Current user is not a member of User role on {0} {1}", info.Server, info.Database);
                        throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_CONTROL_DATABASE);
                    }

                    if (!StoredProcedure<IsManagementDatabaseAdministrator, IsManagementDatabaseAdministrator.Input, IsManagementDatabaseAdministrator.Output, IsManagementDatabaseAdministrator.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new IsManagementDatabaseAdministrator.Input()).Result)
                    {
                        Log.Error("Current user is not the administrator of {0} {1}", info.Server, info.Database);
                        throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_CONTROL_DATABASE);
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when validating add Audit Server permission. {0} {1}, error={2}", info.Server, info.Database, ex.Message);
                    // Impersonation is still active while the handler runs, because the catch sits
                    // inside the using.
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// Requires db_owner membership or dbo on the V1 database; either one suffices, and the
        /// role is asked first so IsDbo runs only for non-members.
        /// </summary>
        public static void ValidateSetupV1DatabasePermission(ImpersonateConnectionInfo info)
        {
            try
            {
                SqlPermission sp = new SqlPermission(info);
                if (!sp.IsRoleMember(SqlDatabaseRole.Owner) && !sp.IsDbo(info.Database))
                {
                    Log.Error("Current user does not have permission to create role and add role member permission on {0}", info.Database);
                    throw new UnauthorizedException(Resources.ERROR_INSUFFICIENT_PERMISSION_ON_DATABASE);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating setup v1 db permission {0} {1}, error={2}", info.Server, info.Database, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Allows the manage audit store databases.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="auditStoreId">The audit store identifier.</param>
        /// <returns>true allow; false not allow</returns>
        public static bool AllowManageAuditStoreDatabases(Connection connection, int auditStoreId)
        {
            // Three checks in order, each run only when the one before said no: Audit Server
            // administrator, administrator of this audit store, then the audit store access mask.
            // SqlExceptions are only logged, so any failure gives false.
            bool allow = false;
            Log.Verbose("Validate manage database list permission on Audit Store {0} {1}", auditStoreId, connection.ConnectionString);
            try
            {
                // check management database permission
                allow = StoredProcedure<IsManagementDatabaseAdministrator, IsManagementDatabaseAdministrator.Input, IsManagementDatabaseAdministrator.Output, IsManagementDatabaseAdministrator.Variables>.ExecuteNonQuery(connection.ConnectionString, new IsManagementDatabaseAdministrator.Input()).Result;
                if (!allow)
                {
                    Log.Verbose("Current user is not Audit Server administrator");
                    allow = StoredProcedure<IsAuditStoreAdministrator, IsAuditStoreAdministrator.Input, IsAuditStoreAdministrator.Output, IsAuditStoreAdministrator.Variables>.ExecuteNonQuery(connection.ConnectionString, new IsAuditStoreAdministrator.Input(auditStoreId)).Result;
                    if (!allow)
                    {
                        GetAuditStorePermission.Output result = StoredProcedure<GetAuditStorePermission, GetAuditStorePermission.Input, GetAuditStorePermission.Output, GetAuditStorePermission.Variables>.ExecuteNonQuery(connection.ConnectionString, new GetAuditStorePermission.Input(auditStoreId));
                        Log.Verbose("Current user has granted permission: {0}", result.AccessRight);
                        // Passes when the bit with value 64 is set in the mask, whatever the other
                        // bits. Example: 68 & 64 = 64 passes; 60 & 64 = 0 fails.
                        allow = (result.AccessRight & 64) == 64;
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating manage database list permission on Audit Store {0} {1}, error={2}", auditStoreId, connection.ConnectionString, ex.Message);
            }

            return allow;
        }

        /// <summary>
        ///     Allows the manage management database list.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>true allow; false not allow</returns>
        public static bool AllowManageManagementDatabaseList(Connection connection)
        {
            // Audit Server administrators pass at once; everyone else needs the bit with value 4
            // in the installation access mask. Failures are only logged and give false.
            bool allow = false;
            Log.Verbose("Validate manage Audit Server list permission {0}", connection.ConnectionString);
            try
            {
                // check management database permission
                allow = StoredProcedure<IsManagementDatabaseAdministrator, IsManagementDatabaseAdministrator.Input, IsManagementDatabaseAdministrator.Output, IsManagementDatabaseAdministrator.Variables>.ExecuteNonQuery(connection.ConnectionString, new IsManagementDatabaseAdministrator.Input()).Result;
                if (!allow)
                {
                    Log.Verbose("Current user is not Audit Server administrator");
                    GetInstallationPermission.Output result = StoredProcedure<GetInstallationPermission, GetInstallationPermission.Input, GetInstallationPermission.Output, GetInstallationPermission.Variables>.ExecuteNonQuery(connection.ConnectionString, new GetInstallationPermission.Input());
                    Log.Verbose("Current user has granted permission: {0}", result.AccessRight);
                    // Example: AccessRight 6 gives 6 & 4 = 4 and passes; 3 gives 3 & 4 = 0 and
                    // fails.
                    allow = (result.AccessRight & 4) == 4;
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating manage Audit Server list permission {0}, error={1}", connection.ConnectionString, ex.Message);
            }

            return allow;
        }

        /// <summary>
        ///     Validates the server version.
        /// </summary>
        /// <param name="server">The server.</param>
        public static void ValidateServer(string server)
        {
            // No Audit Server connection, so both server properties are read directly from the
            // server.
            ValidateServer(null, server);
        }

        /// <summary>
        ///     Validates the server version.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        public static void ValidateServer(Connection connection, string server)
        {
            // The info carries only the server name, which is enough because only server
            // properties are read.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server);
            ValidateServer(connection, info);
        }

        /// <summary>
        ///     Validates the server version.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        public static void ValidateServer(ImpersonateConnectionInfo info)
        {
            ValidateServer(null, info);
        }

        /// <summary>
        ///     Validates the server version; an Amazon RDS server answers the same server properties.
        /// </summary>
        public static void ValidateServer(ImpersonateConnectionInfo info, bool isAwsRds)
        {
            // isAwsRds is only logged; the same version and full-text checks run as for any
            // server.
            Log.Verbose("Validate server {0} (Amazon RDS: {1})", info.Server, isAwsRds);
            ValidateServer(null, info);
        }

        /// <summary>
        ///     Validates additional connection string parameters: they must parse as connection
        ///     string keywords SQL Server knows. None at all is valid.
        /// </summary>
        public static void ValidateAdditionalConnectionParameters(string additionalConnectionParameters)
        {
            if (string.IsNullOrEmpty(additionalConnectionParameters))
            {
                return;
            }
            try
            {
                // The builder is created only for its parsing: an unknown keyword or malformed
                // text throws ArgumentException, rewrapped as ValidationException with the
                // original as inner exception. Example: 'Encrypt=True' passes, 'Foo=1' fails. No
                // server is contacted.
                new SqlConnectionStringBuilder(additionalConnectionParameters);
            }
            catch (ArgumentException ex)
            {
                Log.Error("Invalid additional connection parameters '{0}', error={1}", additionalConnectionParameters, ex.Message);
                throw new ValidationException(ex.Message, ex);
            }
        }

        /// <summary>
        ///     Validates the server version.
        /// </summary>
        /// <param name="connection">The Audit Server Connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        public static void ValidateServer(Connection connection, ImpersonateConnectionInfo info)
        {
            // ProductVersion is parsed with System.Version, so it has to be a dotted string of two
            // to four numbers. Example: '13.0.5026.0' gives Major 13 and passes the floor.
            Version version = new Version(GetServerProperty<string>(connection, info, PRODUCT_VERSION));
            if (version.Major < SQL_SERVER_MAJOR_VERSION)
            {
                throw new ValidationException(Resources.ERROR_INVALID_SERVER_VERSION);
            }

            // SERVERPROPERTY reports 1 when full-text is installed and 0 when not; a lookup that
            // found nothing also yields default(int) 0 and is treated as not installed.
            int isFullTextInstalled = GetServerProperty<int>(connection, info, IS_FULLTEXT_INSTALLED);
            if (isFullTextInstalled == 0)
            {
                throw new ValidationException(Resources.ERROR_FULL_TEXT_NOT_INSTALLED);
            }
        }

        /// <summary>
        ///     Validates the server of a database reached with the additional connection parameters.
        /// </summary>
        public static void ValidateServer(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            ValidateServer(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters));
        }


        /// <summary>
        ///     Gets the SQL server version.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <returns></returns>
        public static Version GetSQLServerVersion(ImpersonateConnectionInfo info)
        {
            // Reads ProductVersion directly from the server, with no Audit Server route and no
            // version floor.
            return new Version(GetServerProperty<string>(null, info, PRODUCT_VERSION));
        }

        /// <summary>
        ///     Determines whether the database is a V1 DirectAudit database (the check reaches it as the
        ///     current user, like the overload without additional connection parameters).
        /// </summary>
        public static bool IsV1DirectAuditDatabase(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            return IsV1DirectAuditDatabase(connection, server, database);
        }

        /// <summary>
        ///     Determines whether the server is an Amazon RDS SQL Server: every RDS instance holds the
        ///     rdsadmin database.
        /// </summary>
        public static bool IsAwsRdsSqlServer(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            // The nulls fill the user name and password positions, so the server is reached as the
            // current identity, with the extra parameters applied.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters);
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    using (SqlConnection sc = impersonateConnection.GetServerConnection())
                    {
                        sc.Open();
                        // DB_ID returns NULL for a database that does not exist, which
                        // ExecuteScalar hands back as DBNull; any id means the rdsadmin database
                        // is present.
                        using (SqlCommand cmd = sc.CreateCommand("SELECT DB_ID('rdsadmin')"))
                        {
                            // Returning inside the usings closes the connection and ends
                            // impersonation.
                            return !(cmd.ExecuteScalar() is DBNull);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to check whether {0} is an Amazon RDS SQL Server, error={1}", server, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
            // Reached only when the query failed and the handler returned, in which case the
            // server is treated as not RDS.
            return false;
        }

        /// <summary>
        ///     Determines whether [is V1 direct audit database] [the specified connection].
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <returns>
        ///     <c>true</c> if [is V1 direct audit database] [the specified connection]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsV1DirectAuditDatabase(Connection connection, string server, string database)
        {
            bool v1 = false;
            // The direct route builds its own connection string from server and database (false as
            // the third argument) instead of using ImpersonateConnection, and it runs before the
            // Audit Server is asked.
            string connectionString = Database.GetConnectionString(server, database, false);
            try
            {
                using (SqlConnection sc = new SqlConnection(connectionString))
                {
                    sc.Open();

                    // A V1 database is recognised by exactly one extended property named
                    // serviceConnectionPoint. Example: a count of 1 means V1; 0 or 2 does not.
                    string sql = "SELECT COUNT(value) FROM sys.extended_properties WHERE name = 'serviceConnectionPoint'";
                    using (SqlCommand cmd = sc.CreateCommand(sql))
                    {
                        // COUNT returns int, so the unboxing cast holds.
                        int count = (int)cmd.ExecuteScalar();
                        Log.Verbose("Result count: {0}", count);
                        v1 = count == 1;
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to check whether V1 DirectAudit database. {0}, error={1}", connectionString, ex.Message);
                try
                {
                    // On direct failure the Audit Server is asked, so connection must not be null
                    // on this path.
                    Log.Verbose("GatewayDatabase.IsV1DirectAuditDatabase: {0} {1} {2}", connection.ConnectionString, server, database);
                    GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Output result = StoredProcedure<GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase, GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Input, GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Output, GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Variables>.ExecuteNonQuery(connection.ConnectionString, new GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Input(server, database));
                    v1 = result.Result;
                    Log.Verbose("GatewayDatabase.IsV1DirectAuditDatabase result: {0}", result.Result);
                }
                catch (SqlException exception)
                {
                    Log.Error("Failed to check whether V1 DirectAudit database via Audit Server. {0} {1} {2}, error={3}", connection.ConnectionString, server, database, exception.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            return v1;
        }

        /// <summary>
        ///     Determines whether [is V1 direct audit setup ready].
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <returns>
        ///     <c>true</c> if [is V1 direct audit setup ready] [the specified connection]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsV1DirectAuditSetupReady(Connection connection, ImpersonateConnectionInfo info)
        {
            // ready covers the role setup and proceduresReady covers whether the database answers
            // a version query; the method returns true only when both hold.
            bool ready = false;
            bool proceduresReady = false;
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                // GetConnection, not GetServerConnection, because the role membership views
                // queried below are per-database.
                using (SqlConnection sc = impersonateConnection.GetConnection())
                {
                    try
                    {
                        sc.Open();

                        // Counts the memberships of the principal named managementdb in
                        // db_datareader and db_datawriter; exactly 2 means it holds both. Example:
                        // only db_datareader gives 1 and fails this test.
                        string sql = "SELECT COUNT(Members.name) FROM sys.database_role_members \r\n                        LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id\r\n                        LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id\r\n                        WHERE (Roles.name = 'db_datareader' OR Roles.name = 'db_datawriter') AND Members.name = 'managementdb'";
                        using (SqlCommand cmd = sc.CreateCommand(sql))
                        {
                            int count = (int)cmd.ExecuteScalar();
                            Log.Verbose("Result: {0}", count);
                            ready = count == 2;
                        }

                        // Second chance: membership of the connecting login in the setup_user role
                        // also counts as ready.
                        if (!ready)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine("SELECT COUNT(Members.name) FROM sys.database_role_members");
                            sb.AppendLine("LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id");
                            sb.AppendLine("LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id");
                            // ORIGINAL_LOGIN() gives the login that opened the connection,
                            // unaffected by any EXECUTE AS context inside SQL Server.
                            sb.AppendLine("WHERE Roles.name = 'setup_user' AND Members.name = ORIGINAL_LOGIN()");
                            string sqlSetupRole = sb.ToString();
                            using (SqlCommand cmd = sc.CreateCommand(sqlSetupRole))
                            {
                                int count = (int)cmd.ExecuteScalar();
                                Log.Verbose("Setup User Result: {0}", count);
                                ready = count == 1;
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Logged at information level only; the Audit Server route below then gets
                        // its turn.
                        Log.Information("Failed to check if v1 DirectAudit db setup ready. {0}, error={1}", sc.ConnectionString, ex.Message);
                    }
                }
            }

            // The Audit Server route runs whenever the direct checks did not find ready, whether
            // they failed or simply said no.
            if (!ready)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.IsV1DirectAuditSetupReady: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
                    GatewayDatabase.StoredProcedures.IsV1DirectAuditSetupReady.Output result = StoredProcedure<GatewayDatabase.StoredProcedures.IsV1DirectAuditSetupReady, GatewayDatabase.StoredProcedures.IsV1DirectAuditSetupReady.Input, GatewayDatabase.StoredProcedures.IsV1DirectAuditSetupReady.Output, GatewayDatabase.StoredProcedures.IsV1DirectAuditSetupReady.Variables>.ExecuteNonQuery(connection.ConnectionString, new GatewayDatabase.StoredProcedures.IsV1DirectAuditSetupReady.Input(info.Server, info.Database));
                    ready = result.IsReady;
                    Log.Verbose("GatewayDatabase.IsV1DirectAuditSetupReady result: {0}", result.IsReady);
                }
                catch (SqlException ex)
                {
                    Log.Information("Failed to check if v1 DirectAudit db setup ready via Audit Server. {0} {1} {2}, error={3}", connection.ConnectionString, info.Server, info.Database, ex.Message);
                }
            }

            Log.Verbose("IsV1DirectAuditSetupReady role ready: {0}", ready);
            // The version query proves that the stored procedures are in place; its result is only
            // logged.
            if (ready)
            {
                using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                {
                    try
                    {
                        Log.Verbose("AuditStoreDatabase.DatabaseVersionGet: {0}", impersonateConnection.ConnectionString);
                        AuditDatabase.StoredProcedures.DatabaseVersionGet.Output result = StoredProcedure<AuditDatabase.StoredProcedures.DatabaseVersionGet, AuditDatabase.StoredProcedures.DatabaseVersionGet.Input, AuditDatabase.StoredProcedures.DatabaseVersionGet.Output, AuditDatabase.StoredProcedures.DatabaseVersionGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new AuditDatabase.StoredProcedures.DatabaseVersionGet.Input());
                        Log.Verbose("AuditStoreDatabase.DatabaseVersionGet result: {0}", result.Version);
                        proceduresReady = true;
                    }
                    catch (SqlException ex)
                    {
                        Log.Information("Failed to get database version by connecting to Audit Store database. (connection={0}) Reason: {1}", impersonateConnection.ConnectionString, ex.Message);
                    }
                }

                // Fallback: the Audit Server reads the version for the same server and database
                // pair.
                if (!proceduresReady)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseVersionGet: {0} {1} {2}", connection.ConnectionString, info.Server, info.Database);
                        AuditStoreDatabaseVersionGet.Output result = StoredProcedure<AuditStoreDatabaseVersionGet, AuditStoreDatabaseVersionGet.Input, AuditStoreDatabaseVersionGet.Output, AuditStoreDatabaseVersionGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseVersionGet.Input(info.Server, info.Database));
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseGuidGet result: {0}", result.Version);
                        proceduresReady = true;
                    }
                    catch (SqlException ex)
                    {
                        Log.Information("Failed to get database version of Audit Store database via Audit Server. (connection={0}) Reason: {1}", connection.ConnectionString, ex.Message);
                    }
                }

                Log.Verbose("IsV1DirectAuditSetupReady stored procedure ready: {0}", proceduresReady);
            }

            // Example: roles ready but neither version query succeeded gives false; roles not
            // ready gives false without any version query.
            return ready && proceduresReady;
        }

        /// <summary>
        ///     Determines whether [is empty database] [the specified connection].
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The database server name.</param>
        /// <param name="database">The actual database name.</param>
        /// <returns>
        ///     <c>true</c> if [is the [is empty database] [the specified server] [the specified database]; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public static bool IsEmptyDatabase(Connection connection, string server, string database)
        {
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(server, database);
            return IsEmptyDatabase(connection, info);
        }

        /// <summary>
        ///     Determines whether the database, reached with the additional connection parameters, is empty.
        /// </summary>
        public static bool IsEmptyDatabase(Connection connection, string server, string database, string additionalConnectionParameters)
        {
            return IsEmptyDatabase(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters));
        }

        /// <summary>
        ///     Determines whether [is empty database] [the specified connection].
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <returns><c>true</c> if database is empty; otherwise, <c>false</c>.</returns>
        public static bool IsEmptyDatabase(Connection connection, ImpersonateConnectionInfo info)
        {
            // connection may be null here; the log falls back to an empty string for it.
            Log.Verbose("IsEmptyDatabase: {0} {1} (connection: {2})", info.Server, info.Database, connection != null ? connection.ConnectionString : string.Empty);

            // Starts as empty; any sign of DirectAudit objects or of user tables flips it to
            // false, and the table scan runs only when both type queries failed.
            bool empty = true;

            if (connection != null)
            {
                try
                {
                    // Success of the call alone marks the database as not empty, whatever type it
                    // returns; the output is discarded.
                    StoredProcedure<AuditStoreDatabaseTypeGet, AuditStoreDatabaseTypeGet.Input, AuditStoreDatabaseTypeGet.Output, AuditStoreDatabaseTypeGet.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseTypeGet.Input(info.Server, info.Database));
                    empty = false;
                }
                catch (SqlException ex)
                {
                    // Only logged, leaving empty true so the direct checks decide.
                    Log.Error("Error occurs when executing AuditDatabaseTypeGet on {0} {1}, (connection: {2}) error={3}", info.Server, info.Database, connection.ConnectionString, ex.Message);
                }
            }

            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // The same test from inside the database: if DatabaseTypeGet can run there,
                    // the procedure exists and the database is not empty.
                    StoredProcedure<DatabaseTypeGet, DatabaseTypeGet.Input, DatabaseTypeGet.Output, DatabaseTypeGet.Variables>.ExecuteNonQuery(impersonateConnection.ConnectionString, new DatabaseTypeGet.Input());
                    empty = false;
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when executing DatabaseTypeGet {0}, error={1}", impersonateConnection.ConnectionString, ex.Message);
                }

                try
                {
                    // The table scan is skipped once either type query succeeded.
                    if (empty)
                    {
                        using (SqlConnection sc = impersonateConnection.GetConnection())
                        {
                            sc.Open();

                            string sql = "SELECT * FROM sys.tables";
                            Log.Verbose("IsEmptyDatabase: {0}", sql);
                            using (SqlCommand cmd = sc.CreateCommand(sql))
                            {
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    // Any user table in sys.tables makes the database non-empty,
                                    // even one unrelated to DirectAudit.
                                    empty = !reader.HasRows;
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when checking if database is empty {0} {1}, error={2}", info.Server, info.Database, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            Log.Verbose("IsEmptyDatabase result: {0}", empty);
            return empty;
        }

        /// <summary>
        ///     Determines whether the specified server is an Audit Server.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <returns>
        ///     <c>true</c> if [is Audit Server] [the specified connection]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsManagementDatabase(Connection connection, string server, string database)
        {
            // Turns ValidateManagementDatabase into a bool; connection may be null, which that
            // method accepts.
            bool mgmtDb = false;
            try
            {
                // DirectAuditException and any exception derived from it are logged and give
                // false; exceptions of other types pass through to the caller.
                ValidateManagementDatabase(connection, server, database);
                mgmtDb = true;
            }
            catch (DirectAuditException ex)
            {
                Log.Error("This is not a valid Audit Server {0} {1}, error={2}", server, database, ex.Message);
            }

            return mgmtDb;
        }

        /// <summary>
        ///     Determines whether the specified server is an Audit Store database.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <returns>
        ///     <c>true</c> if [is Audit Store database] [the specified connection]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAuditStoreDatabase(Connection connection, string server, string database)
        {
            // Turns ValidateAuditStoreDatabase, without the GUID test, into a bool; that method
            // dereferences connection, so it must not be null.
            bool auditDb = false;
            try
            {
                // Only DirectAuditException and types derived from it are caught; other exceptions
                // reach the caller.
                ValidateAuditStoreDatabase(connection, server, database);
                auditDb = true;
            }
            catch (DirectAuditException ex)
            {
                Log.Error("This is not a valid Audit Store database {0} {1}, error={2}", server, database, ex.Message);
            }

            return auditDb;
        }

        /// <summary>
        ///     Validates the management database display name.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="DirectAuditException">Name is empty.</exception>
        /// <exception cref="AlreadyExistsException">Name already exists.</exception>
        public static void ValidateManagementDatabaseDisplayName(Connection connection, string name)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // Empty or null names are refused with DirectAuditException and a null connection with
            // ArgumentNullException, both before any query.
            if (string.IsNullOrEmpty(name))
            {
                throw new DirectAuditException(Resources.ERROR_EMPTY_NAME);
            }

            try
            {
                // Every Audit Server registered in the connected one is visited, each through its
                // own connection string built from its server and database.
                foreach (GatewayDatabase.StoredProcedures.ManagementDatabaseList.Output output in StoredProcedure<GatewayDatabase.StoredProcedures.ManagementDatabaseList, GatewayDatabase.StoredProcedures.ManagementDatabaseList.Input, GatewayDatabase.StoredProcedures.ManagementDatabaseList.Output, GatewayDatabase.StoredProcedures.ManagementDatabaseList.Variables>.Execute(connection.ConnectionString, new GatewayDatabase.StoredProcedures.ManagementDatabaseList.Input()))
                {
                    string connectionString = Database.GetConnectionString(output.Server, output.Database, true);
                    try
                    {
                        ManagementDatabaseNameGet.Output result = StoredProcedure<ManagementDatabaseNameGet, ManagementDatabaseNameGet.Input, ManagementDatabaseNameGet.Output, ManagementDatabaseNameGet.Variables>.ExecuteNonQuery(connectionString, new ManagementDatabaseNameGet.Input());
                        // Compared ignoring case, so 'Main' clashes with an existing 'MAIN'. A
                        // Count of 0 means that server reported no name and is passed over.
                        if (result.Count > 0 && result.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            // AlreadyExistsException is not a SqlException, which is sealed, so it
                            // leaves both catches and reaches the caller.
                            throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_NAME_ALREADY_EXISTS, name));
                        }
                    }
                    catch (SqlException ex)
                    {
                        // may failed to connect to the remote server, just continue
                        Log.Error("Failed to check display name in Audit Server {0}, error={1}", connectionString, ex.Message);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only a failure to read the list itself reaches the exception handler; per-server
                // failures were handled inside the loop.
                Log.Error("Error occurs when validating Audit Server display name {0}, error={1}", name, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the audit role display name.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="DirectAuditException">Name is empty.</exception>
        /// <exception cref="AlreadyExistsException">Name already exists.</exception>
        public static void ValidateAuditRoleDisplayName(Connection connection, string name)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new DirectAuditException(Resources.ERROR_EMPTY_NAME);
            }

            try
            {
                // Whether the name is taken is decided by AuditRoleNameExists on the connected
                // Audit Server alone.
                if (StoredProcedure<AuditRoleNameExists, AuditRoleNameExists.Input, AuditRoleNameExists.Output, AuditRoleNameExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditRoleNameExists.Input(name)).Exists)
                {
                    throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_NAME_ALREADY_EXISTS, name));
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Audit Role display name {0}, error={1}", name, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the audit store display name.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="DirectAuditException">Name is empty.</exception>
        /// <exception cref="AlreadyExistsException">Name already exists.</exception>
        public static void ValidateAuditStoreDisplayName(Connection connection, string name)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new DirectAuditException(Resources.ERROR_EMPTY_NAME);
            }

            try
            {
                // Only the connected Audit Server is consulted, not the other registered ones as
                // for Audit Server display names.
                if (StoredProcedure<AuditStoreNameExists, AuditStoreNameExists.Input, AuditStoreNameExists.Output, AuditStoreNameExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreNameExists.Input(name)).Exists)
                {
                    throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_NAME_ALREADY_EXISTS, name));
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Audit Store display name {0}, error={1}", name, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the audit store database display name.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="DirectAuditException">Name is empty.</exception>
        /// <exception cref="AlreadyExistsException">Name already exists.</exception>
        public static void ValidateAuditStoreDatabaseDisplayName(Connection connection, string name)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new DirectAuditException(Resources.ERROR_EMPTY_NAME);
            }

            try
            {
                // The name is checked through the Audit Server's AuditStoreDatabaseNameExists, not
                // by connecting to any audit store database.
                if (StoredProcedure<AuditStoreDatabaseNameExists, AuditStoreDatabaseNameExists.Input, AuditStoreDatabaseNameExists.Output, AuditStoreDatabaseNameExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreDatabaseNameExists.Input(name)).Exists)
                {
                    throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_NAME_ALREADY_EXISTS, name));
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Audit Store Database display name {0}, error={1}", name, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the management database site.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="site">The site.</param>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateManagementDatabaseSite(Connection connection, string site)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                foreach (GatewayDatabase.StoredProcedures.ManagementDatabaseList.Output output in StoredProcedure<GatewayDatabase.StoredProcedures.ManagementDatabaseList, GatewayDatabase.StoredProcedures.ManagementDatabaseList.Input, GatewayDatabase.StoredProcedures.ManagementDatabaseList.Output, GatewayDatabase.StoredProcedures.ManagementDatabaseList.Variables>.Execute(connection.ConnectionString, new GatewayDatabase.StoredProcedures.ManagementDatabaseList.Input()))
                {
                    // The connected Audit Server itself is skipped, so its own site never counts
                    // as a clash. String.Equals compares ordinally and with case, so only an
                    // identical server and database spelling is skipped.
                    if (!(output.Server.Equals(connection.ServerName) && output.Database.Equals(connection.DatabaseName)))
                    {
                        string connectionString = Database.GetConnectionString(output.Server, output.Database, true);
                        try
                        {
                            // Each other Audit Server is asked over its own connection whether it
                            // already uses the site; any positive answer throws with the site in
                            // the message.
                            if (StoredProcedure<ManagementDatabaseSiteExists, ManagementDatabaseSiteExists.Input, ManagementDatabaseSiteExists.Output, ManagementDatabaseSiteExists.Variables>.ExecuteNonQuery(connectionString, new ManagementDatabaseSiteExists.Input(site)).Exists)
                            {
                                throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_SITE_ALREADY_USED_IN_MGNT_DB, site));
                            }
                        }
                        catch (SqlException ex)
                        {
                            // may failed to connect to the remote server, just continue
                            Log.Error("Failed to check display name in Audit Server {0}, error={1}", connectionString, ex.Message);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Audit Server site {0}, error={1}", site, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the audit store database site.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="site">The site.</param>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateAuditStoreSite(Connection connection, string site)
        {
            // Passes -1 as auditStoreId, the same value the affinity overload sends.
            ValidateAuditStoreSite(connection, -1, site);
        }

        /// <summary>
        ///     Validates the audit store database site.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="auditStoreId">The audit identifier.</param>
        /// <param name="site">The site.</param>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateAuditStoreSite(Connection connection, int auditStoreId, string site)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                // The id and site are sent together to AuditStoreSiteExists; any positive answer
                // throws AlreadyExistsException with the site in the message.
                if (StoredProcedure<AuditStoreSiteExists, AuditStoreSiteExists.Input, AuditStoreSiteExists.Output, AuditStoreSiteExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreSiteExists.Input(auditStoreId, site)).Exists)
                {
                    throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_SITE_ALREADY_USED_IN_AUDIT_DB, site));
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Audit Store site {0} {1}, error={2}", auditStoreId, site, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the site of a new audit store that takes the agents of the given systems:
        ///     the site may not be used by another store that takes the same systems or both.
        /// </summary>
        /// <exception cref="AlreadyExistsException">Already exists.</exception>
        public static void ValidateAuditStoreSite(Connection connection, string site, AffinityType affinity)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                // The affinity enum is narrowed to a byte for the procedure parameter, so its
                // values have to fit 0 to 255.
                if (StoredProcedure<AuditStoreSiteExistsV2, AuditStoreSiteExistsV2.Input, AuditStoreSiteExistsV2.Output, AuditStoreSiteExistsV2.Variables>.ExecuteNonQuery(connection.ConnectionString, new AuditStoreSiteExistsV2.Input(-1, site, (byte)affinity)).Exists)
                {
                    throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_SITE_ALREADY_USED_IN_AUDIT_DB, site));
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating Audit Store site {0} {1}, error={2}", site, affinity, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Determines whether [is management database user] [the specified connection string].
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        ///     <c>true</c> if [is management database user] [the specified connection string]; otherwise, <c>false</c>.
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static bool IsManagementDBUser(string connectionString, string userName)
        {
            bool validUser = false;
            try
            {
                // The connection string is masked before logging, here and in the catch below.
                Log.Verbose("Validation.IsManagementServerUser: {0}", MaskPasswordInConnectionString(connectionString));
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // sp_helpuser returns one row per role membership of the user; its role column
                    // is named RoleName or GroupName, and the loop accepts both.
                    using (SqlCommand command = new SqlCommand("sp_helpuser", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@name_in_db", userName);
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Rows are read until one proves membership in the role named user or
                            // in db_owner.
                            while (!validUser && reader.Read())
                            {
                                // Within a row, columns are scanned in result order; sp_helpuser
                                // puts UserName before the role column, so a row for another user
                                // is abandoned before its role is looked at.
                                for (int index = 0; index < reader.FieldCount; index++)
                                {
                                    string fieldName = reader.GetName(index);
                                    if ("UserName".Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string fieldValue = reader.GetString(index);
                                        if (!userName.Equals(fieldValue, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // break leaves only the column loop; the while then
                                            // moves on to the next row.
                                            break;
                                        }
                                    }

                                    if ("RoleName".Equals(fieldName, StringComparison.OrdinalIgnoreCase) || "GroupName".Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string fieldValue = reader.GetString(index);
                                        // Any other role ends the row without success. Example: a
                                        // row with RoleName 'db_datareader' is skipped; one with
                                        // 'db_owner' sets validUser.
                                        if (!"user".Equals(fieldValue, StringComparison.OrdinalIgnoreCase) && !"db_owner".Equals(fieldValue, StringComparison.OrdinalIgnoreCase))
                                        {
                                            break;
                                        }

                                        validUser = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, not only SqlException, is logged and turns into false.
                Log.Error("Failed to check if the user is database user. (connection={0}) Reason: {1}", MaskPasswordInConnectionString(connectionString), ex.Message);
            }

            return validUser;
        }

        /// <summary>
        ///     Re-formats the connection string by masking the password
        /// </summary>
        /// <param name="connectionString">The Db Connection string</param>
        /// <returns>The masked connection string</returns>
        internal static string MaskPasswordInConnectionString(string connectionString)
        {
            try
            {
                // Null and empty strings are returned as given.
                if (string.IsNullOrEmpty(connectionString))
                {
                    return connectionString;
                }

                // Looks for the first occurrence of the exact text 'Password='.
                int posOfPassWord = connectionString.IndexOf("Password=");
                if (posOfPassWord != -1)
                {
                    // The search for ';' starts at the key, so the result is the length of
                    // 'Password=value'. Example: in 'Server=s;Password=abc;X=1' the key starts at
                    // 9, the length is 12, and 'Password=abc' becomes 'Password=*****'.
                    int posOfSemiColon = connectionString.Substring(posOfPassWord).IndexOf(';');
                    // With no ';' after the key, the password runs to the end of the string.
                    string passwordString = posOfSemiColon == -1 ? connectionString.Substring(posOfPassWord) : connectionString.Substring(posOfPassWord, posOfSemiColon);

                    // Get the password and mask it
                    connectionString = connectionString.Replace(passwordString, "Password=" + "*****");
                }

                return connectionString;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to mask password in connection string. {0}", ex.Message);
                // Masking never throws; on any error the string is returned as received.
                return connectionString;
            }
        }

        /// <summary>
        ///     Checks the collector permission.
        /// </summary>
        /// <param name="provider">The AD Domain Provider.</param>
        /// <param name="database">The auditStore database instance</param>
        /// <param name="loginName">The login name</param>
        /// <param name="isWindowsAuthentication">The authentication type is windows authentication or not</param>
        /// <returns>
        ///     <c>true</c> if login name has permission; otherwise <c>false</c>.
        /// </returns>
        public static bool CheckCollectorPermission(Provider provider, AuditStoreDatabase database, string loginName, bool isWindowsAuthentication)
        {
            // True on the first matching collector account: a case-insensitive name match, or, for
            // Windows logins, membership of this computer in a Windows group listed as a collector
            // account.
            bool hasPermission = false;
            // The computer's directory object is looked up lazily, only when a group entry needs
            // it, and is disposed in the finally block.
            DirectoryObject currentComputerObject = null;
            Log.Verbose("Check if Collector account: '{0}' (windows authentication: {1}) has permission to access Audit Store database (Id: {2}, Name: {3}, Server: {4}, Database: {5}", loginName, isWindowsAuthentication, database.Id, database.Name, database.ServerName, database.DatabaseName);
            try
            {
                foreach (Account collectorAccount in database.CollectorAccounts)
                {
                    Log.Verbose("Incoming Collector account: {0} {1} {2} {3}", collectorAccount.UserName, collectorAccount.IsGroup, collectorAccount.IsWindowsAuthentication, collectorAccount.Sid != null ? collectorAccount.Sid.ToString() : string.Empty);
                    // Groups are resolved only when the login and the account both use Windows
                    // authentication; other entries, group or not, fall to the name comparison
                    // below.
                    if (isWindowsAuthentication && collectorAccount.IsWindowsAuthentication && collectorAccount.IsGroup)
                    {
                        string dn = string.Empty;
                        // While the object is still null, each later group entry retries the
                        // lookup, so one failed lookup does not stop the others.
                        if (currentComputerObject == null)
                        {
                            dn = SystemInfo.GetComputerDN();
                            Log.Verbose("Computer DN: {0}", dn);
                            currentComputerObject = provider.Forest.GetDirectoryObject(DistinguishedName.Get(dn));
                        }

                        if (currentComputerObject != null)
                        {
                            using (DirectoryObject groupObject = provider.Forest.GetDirectoryObject(collectorAccount.Sid))
                            {
                                if (groupObject != null)
                                {
                                    // Group members are listed for the computer's class type and
                                    // compared by ObjectGuid, which does not depend on names.
                                    if (Zalmevik.Garratia.DirectoryServices.Group.GetMembers(groupObject, currentComputerObject.ClassType).Any(member => member.ObjectGuid == currentComputerObject.ObjectGuid))
                                    {
                                        Log.Verbose("Computer is a member of group '{0}'", collectorAccount.UserName);
                                        hasPermission = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    Log.Error("Failed to get incoming Collector group object by sid {0}", collectorAccount.Sid.ToString());
                                }
                            }
                        }
                        else
                        {
                            Log.Error("Failed to get the current computer object by dn {0}", dn);
                        }
                    }
                    else if (collectorAccount.UserName.Equals(loginName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: login 'CORP\\Collector' matches a stored 'corp\\collector'; the
                        // first match ends the loop.
                        hasPermission = true;
                        break;
                    }
                }
            }
            finally
            {
                // Disposed whether the loop found a match, ran to its end, or threw.
                if (currentComputerObject != null)
                {
                    currentComputerObject.Dispose();
                }
            }

            return hasPermission;
        }

        /// <summary>
        ///     Checks the management database permission.
        /// </summary>
        /// <param name="provider">The AD Domain Provider.</param>
        /// <param name="database">The auditStore database instance</param>
        /// <param name="loginName">The login name</param>
        /// <param name="isWindowsAuthentication">The authentication type is windows authentication or not</param>
        /// <returns>
        ///     <c>true</c> if login name has permission; otherwise <c>false</c>.
        /// </returns>
        public static bool CheckManagementDatabasePermission(Provider provider, ManagementDatabase database, string loginName, bool isWindowsAuthentication)
        {
            // Same procedure as CheckCollectorPermission, applied to the Audit Server's user
            // accounts instead of the audit store's collector accounts.
            bool hasPermission = false;
            DirectoryObject currentComputerObject = null;
            Log.Verbose("Check if user account: '{0}' (windows authentication: {1}) has permission to access Management database (Id: {2}, Name: {3}, Server: {4}, Database: {5}", loginName, isWindowsAuthentication, database.Id, database.Name, database.ServerName, database.DatabaseName);
            try
            {
                foreach (Account userAccount in database.UserAccounts)
                {
                    Log.Verbose("Incoming User account: {0} {1} {2} {3}", userAccount.UserName, userAccount.IsGroup, userAccount.IsWindowsAuthentication, userAccount.Sid != null ? userAccount.Sid.ToString() : string.Empty);
                    // Only Windows group entries for a Windows login are resolved through the
                    // directory; all other entries are compared by name.
                    if (isWindowsAuthentication && userAccount.IsWindowsAuthentication && userAccount.IsGroup)
                    {
                        string dn = string.Empty;
                        if (currentComputerObject == null)
                        {
                            dn = SystemInfo.GetComputerDN();
                            Log.Verbose("Computer DN: {0}", dn);
                            currentComputerObject = provider.Forest.GetDirectoryObject(DistinguishedName.Get(dn));
                        }

                        if (currentComputerObject != null)
                        {
                            using (DirectoryObject groupObject = provider.Forest.GetDirectoryObject(userAccount.Sid))
                            {
                                if (groupObject != null)
                                {
                                    // Membership is decided by ObjectGuid among the group's
                                    // members of the computer's class type.
                                    if (Zalmevik.Garratia.DirectoryServices.Group.GetMembers(groupObject, currentComputerObject.ClassType).Any(member => member.ObjectGuid == currentComputerObject.ObjectGuid))
                                    {
                                        Log.Verbose("Computer is a member of group '{0}'", userAccount.UserName);
                                        hasPermission = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    Log.Error("Failed to get incoming User group object by sid {0}", userAccount.Sid.ToString());
                                }
                            }
                        }
                        else
                        {
                            Log.Error("Failed to get the current computer object by dn {0}", dn);
                        }
                    }
                    else if (userAccount.UserName.Equals(loginName, StringComparison.OrdinalIgnoreCase))
                    {
                        hasPermission = true;
                        break;
                    }
                }
            }
            finally
            {
                // Disposed on every exit path, including exceptions from the directory lookups.
                if (currentComputerObject != null)
                {
                    currentComputerObject.Dispose();
                }
            }

            return hasPermission;
        }

        /// <summary>
        ///     Gets the SQL logins with SYSADMIN role
        /// </summary>
        /// <remarks>
        ///     You cannot drop following account (to add it any time) : "NT AUTHORITY\SYSTEM"
        /// </remarks>
        /// <param name="databaseServer">The database server</param>
        /// <param name="userName">The username used to connect to database server</param>
        /// <param name="password">The password used to connect to database server</param>
        /// <returns>SQL logins with SYSADMIN role</returns>
        public static string[] GetExecuteAsSysadmins(string databaseServer, string userName, string password)
        {
            // Delegates with no additional connection parameters.
            return GetExecuteAsSysadmins(databaseServer, userName, password, null);
        }

        /// <summary>
        ///     Gets the SQL logins with SYSADMIN role of a server reached with the additional
        ///     connection parameters.
        /// </summary>
        public static string[] GetExecuteAsSysadmins(string databaseServer, string userName, string password, string additionalConnectionParameters)
        {
            List<string> logins = new List<string>();
            // The fourth argument is true only when a user name is given, and the additional
            // parameters are added to the built string. Connection failures are not caught here
            // and reach the caller as SqlException.
            using (SqlConnection conn = new SqlConnection(Database.AddConnectionParameters(Database.GetConnectionString(databaseServer, null, true, !string.IsNullOrEmpty(userName), userName, password), additionalConnectionParameters)))
            {
                conn.Open();
                // The Local System name is obtained by translating its well-known SID, so it
                // matches the localized account name Windows uses.
                string systemAccount = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();
                // Lists SQL logins (type S) and Windows user logins (type U) flagged sysadmin,
                // leaving out Windows groups, the login whose SID is 0x01, and Local System, which
                // is bound as a parameter.
                string sql = "SELECT p.name FROM sys.server_principals p JOIN sys.syslogins s ON p.sid = s.sid WHERE p.type IN ('S','U') AND s.sysadmin = 1 AND s.sid<> 0x01 AND p.name <> @systemAccount";
                using (SqlCommand command = conn.CreateCommand(sql))
                {
                    command.Parameters.AddWithValue("@systemAccount", systemAccount);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // reader[0] is the login name, turned into a string for the result
                            // array.
                            logins.Add(reader[0].ToString());
                        }
                    }
                }
            }

            return logins.ToArray();
        }

        /// <summary>
        ///     Validates the sysadmin rights.
        /// </summary>
        /// <param name="databaseServer">The database server.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="login">The login.</param>
        /// <returns><c>true</c> if has sysadmin rights.</returns>
        /// <exception cref="System.FormatException">The sysadmin format is incorrect.</exception>
        public static bool ValidateSysadminRights(string databaseServer, string userName, string password, string additionalConnectionParameters, string login)
        {
            // Unlike ValidateCreateDatabasePermission, this asks about a named login rather than
            // the caller; the connection uses the given credentials and additional parameters and
            // no database.
            SqlPermission sp = new SqlPermission(new ImpersonateConnectionInfo(databaseServer, null, userName, password, additionalConnectionParameters));
            return sp.IsRoleMember(SqlServerRole.SysAdmin, login);
        }

        /// <summary>
        /// Same check without additional connection parameters, using the three-argument connection
        /// info.
        /// </summary>
        public static bool ValidateSysadminRights(string databaseServer, string userName, string password, string login)
        {
            SqlPermission sp = new SqlPermission(new ImpersonateConnectionInfo(databaseServer, userName, password));
            return sp.IsRoleMember(SqlServerRole.SysAdmin, login);
        }

        /// <summary>
        ///     Validates the name of the installation.
        /// </summary>
        /// <param name="provider">The Provider.</param>
        /// <param name="name">The installation name.</param>
        /// <exception cref="DirectAuditException">Name is empty or name is too long.</exception>
        /// <exception cref="AlreadyExistsException">Name already exists.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void ValidateInstallName(Provider provider, string name)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new DirectAuditException(Resources.ERROR_EMPTY_NAME);
            }

            // 64 characters is the inclusive maximum; a 65-character name throws, with 64
            // formatted into the message.
            if (name.Length > 64)
            {
                throw new DirectAuditException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_INSTALLATION_NAME_TOO_LONG, 64));
            }

            // Searches the directory for an object whose name attribute holds 'InstallationName:'
            // plus the name and whose version attribute holds the current schema version. Example:
            // name 'Prod' looks for 'InstallationName:Prod'; installations carrying another
            // version value do not clash.
            SearchFilter filter = SearchFilter.And(
                SearchFilter.EqualityMatch(InstallationSchema.NameAttribute, string.Format(CultureInfo.InvariantCulture, "{0}:{1}", "InstallationName", name)),
                SearchFilter.EqualityMatch(InstallationSchema.VersionAttribute, InstallationSchema.VersionValue));
            IDirectoryObjectCollection objects = provider.Find(filter, InstallationSchema.ReadAttributes);
            // A null collection counts as no match, the same as an empty one.
            if (objects != null && objects.Count > 0)
            {
                throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_INSTALLATION_NAME_ALREADY_EXISTS, name));
            }
        }

        /// <summary>
        ///     Determines whether [is SQL login exists] [the specified server].
        /// </summary>
        /// <param name="server">The Database server.</param>
        /// <param name="database">The Database.</param>
        /// <param name="login">The login.</param>
        /// <returns>true exists; false not exist.</returns>
        private static bool IsSqlLoginExists(string server, string database, string login)
        {
            bool exists = false;

            // Asks the audit store database itself through SqlLoginExist, using a connection
            // string built with true as the third argument.
            string connectionString = Database.GetConnectionString(server, database, true);

            try
            {
                exists = StoredProcedure<AuditDatabase.StoredProcedures.SqlLoginExist, AuditDatabase.StoredProcedures.SqlLoginExist.Input, AuditDatabase.StoredProcedures.SqlLoginExist.Output, AuditDatabase.StoredProcedures.SqlLoginExist.Variables>.ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.SqlLoginExist.Input(login)).Exist;
            }
            catch (SqlException ex)
            {
                // If the handler returns, the answer stays false, so ValidateExistingSqlLogin
                // reports the login as not found.
                ExceptionHandler.HandleSqlException(ex);
            }

            return exists;
        }

        /// <summary>
        ///     Determines whether [is SQL login exists] [the specified management database server].
        /// </summary>
        /// <param name="managementDBServer">The Management database server.</param>
        /// <param name="managementDBName">The management database.</param>
        /// <param name="auditStoreDBId">The audit store identifier.</param>
        /// <param name="login">The login.</param>
        /// <returns>true exists; false not exist.</returns>
        private static bool IsSqlLoginExistsOnAuditStoreDB(string managementDBServer, string managementDBName, int auditStoreDBId, string login)
        {
            bool exists = false;

            // Asks the Audit Server database instead, which identifies the audit store database by
            // its id.
            string connectionString = Database.GetConnectionString(managementDBServer, managementDBName, true);

            try
            {
                exists = StoredProcedure<AuditStoreDatabaseSqlLoginExist, AuditStoreDatabaseSqlLoginExist.Input, AuditStoreDatabaseSqlLoginExist.Output, AuditStoreDatabaseSqlLoginExist.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseSqlLoginExist.Input(auditStoreDBId, login)).Exist;
            }
            catch (SqlException ex)
            {
                // If the handler returns, false is returned and the login counts as not found.
                ExceptionHandler.HandleSqlException(ex);
            }

            return exists;
        }

        /// <summary>
        ///     Validates if the existing login exists on auditStore database
        /// </summary>
        /// <param name="server">Server name.</param>
        /// <param name="database">Database name on server.</param>
        /// <param name="login">Login name.</param>
        /// <exception cref="ObjectNotFoundException"></exception>
        public static void ValidateExistingSqlLogin(string server, string database, string login)
        {
            // Any false answer, including one left after a handled SqlException, raises
            // ObjectNotFoundException naming the login.
            if (!IsSqlLoginExists(server, database, login))
            {
                throw new ObjectNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_LOGIN_NOT_FOUND, login));
            }
        }

        /// <summary>
        ///     Validates if the existing login exists on auditStore database
        /// </summary>
        /// <param name="managementDBServer">Management database server name.</param>
        /// <param name="managementDBName">Management database name.</param>
        /// <param name="auditStoreDBId">Audit store database id.</param>
        /// <param name="login">Login name.</param>
        /// <exception cref="ObjectNotFoundException"></exception>
        public static void ValidateExistingSqlLogin(string managementDBServer, string managementDBName, int auditStoreDBId, string login)
        {
            // Same rule as the server and database overload, answered through the Audit Server
            // database.
            if (!IsSqlLoginExistsOnAuditStoreDB(managementDBServer, managementDBName, auditStoreDBId, login))
            {
                throw new ObjectNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_LOGIN_NOT_FOUND, login));
            }
        }

        /// <summary>
        ///     Validates the SQL connection.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <exception cref="UnauthorizedException">Username or Password is invalid.</exception>
        /// <exception cref="DirectAuditException">SQL server is unreachable.</exception>
        /// <exception cref="ObjectNotFoundException">SQL server dose not exist.</exception>
        public static void ValidateSqlConnection(string server, string username, string password)
        {
            try
            {
                // Connect with explicit username and password
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                // Built from scratch with no database and no additional parameters, and integrated
                // security explicitly off, so only the server, user name and password are tried.
                builder.DataSource = server;
                builder.IntegratedSecurity = false;
                builder.UserID = username;
                builder.Password = password;

                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    // Opening and at once disposing the connection is the whole test; login and
                    // reachability errors arrive as SqlException for the handler to classify.
                    connection.Open();
                }
            }
            catch (SqlException ex)
            {
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Validates the SQL connection.
        /// </summary>
        /// <param name="info">The Impersonate Connection Info.</param>
        /// <exception cref="UnauthorizedException">Username or Password is invalid.</exception>
        /// <exception cref="DirectAuditException">SQL server is unreachable.</exception>
        /// <exception cref="ObjectNotFoundException">SQL server dose not exist.</exception>
        public static void ValidateSqlConnection(ImpersonateConnectionInfo info)
        {
            try
            {
                using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                {
                    // This overload opens a server-level connection as the identity and with the
                    // credentials that info carries.
                    using (SqlConnection sc = impersonateConnection.GetServerConnection())
                    {
                        sc.Open();
                    }
                }
            }
            catch (SqlException ex)
            {
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Determines whether the specified login is valid.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="login">The login.</param>
        /// <returns>
        ///     <c>true</c> if the login is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWindowsLoginValid(string server, string login)
        {
            bool valid = false;

            try
            {
                // SUSER_SID returns NULL for a name the server cannot resolve, so a non-null SID
                // means the login name is known.
                string sql = "SELECT SUSER_SID(@login)";
                using (SqlConnection connection = new SqlConnection(Database.GetConnectionString(server, null, false)))
                {
                    connection.Open();
                    using (SqlCommand command = connection.CreateCommand(sql))
                    {
                        // A null login is sent as DBNull, because a parameter whose value is null
                        // would be treated as not supplied.
                        command.Parameters.AddWithValue("@login", (object)login ?? DBNull.Value);
                        object result = command.ExecuteScalar();
                        // ExecuteScalar yields DBNull for the NULL result and null when no row
                        // comes back; both mean not valid.
                        if (result != null && result != DBNull.Value)
                        {
                            valid = true;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                ExceptionHandler.HandleSqlException(ex);
            }

            return valid;
        }

        /// <summary>
        ///     Validates the network address.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <returns></returns>
        /// <exception cref="DirectAuditException">
        ///     Invalid IP version.
        ///     Reserved IP.
        /// </exception>
        private static IPAddress ValidateNetworkAddress(string network)
        {
            // The dotted-quad pattern check runs first, so strings TryParse would accept on its
            // own, such as '10' or '::1', are refused with the format message.
            ValidateIPV4AddressFormat(network, false);

            IPAddress address;
            if (!IPAddress.TryParse(network, out address))
            {
                throw new DirectAuditException(Resources.ERROR_INVALID_IP_FORMAT);
            }

            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new DirectAuditException(Resources.ERROR_INVALID_IP_VERSION);
            }

            int firstByte = Convert.ToInt32(address.GetAddressBytes()[0]);
            switch (firstByte)
            {
                case 0:
                case 127:
                    throw new DirectAuditException(Resources.ERROR_RESERVED_IP);
                default:
                    if (firstByte >= 224)
                    {
                        throw new DirectAuditException(Resources.ERROR_RESERVED_IP);
                    }

                    break;
            }

            return address;
        }

        /// <summary>
        ///     Validates the mask address.
        /// </summary>
        /// <param name="mask">The mask.</param>
        /// <param name="maskLength">Length of the mask.</param>
        /// <returns></returns>
        /// <exception cref="DirectAuditException">Invalid mask.</exception>
        private static IPAddress ValidateMaskAddress(string mask, out int maskLength)
        {
            // The format check reports its failure as a mask error, not an address error.
            ValidateIPV4AddressFormat(mask, true);
            IPAddress address;
            if (!IPAddress.TryParse(mask, out address))
            {
                throw new DirectAuditException(Resources.ERROR_INVALID_MASK);
            }

            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new DirectAuditException(Resources.ERROR_INVALID_MASK);
            }

            bool validMask = true;
            bool zero = false;
            maskLength = 0;
            foreach (byte value in address.GetAddressBytes())
            {
                for (int bit = 7; bit >= 0; bit--)
                {
                    if (((value >> bit) & 0x01) == 0)
                    {
                        zero = true;
                    }
                    else
                    {
                        if (zero)
                        {
                            validMask = false;
                        }
                        else
                        {
                            maskLength++;
                        }
                    }
                }
            }

            // The error is raised after the whole walk, so maskLength may hold a partial count
            // when the mask is refused.
            if (!validMask)
            {
                throw new DirectAuditException(Resources.ERROR_INVALID_MASK);
            }

            return address;
        }

        /// <summary>
        ///     Validates the ip v4 address format.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="isMask">if set to <c>true</c> if the value is a mask.</param>
        /// <exception cref="DirectAuditException">
        ///     Invalid IP address.
        ///     Invalid mask.
        /// </exception>
        private static void ValidateIPV4AddressFormat(string address, bool isMask)
        {
            if (!string.IsNullOrEmpty(address))
            {
                Regex regex = new Regex("\\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\b");
                if (regex.IsMatch(address))
                {
                    return;
                }
            }

            // Null, empty and non-matching input all throw, with the mask or address message
            // chosen by isMask.
            throw new DirectAuditException(isMask ? Resources.ERROR_INVALID_MASK : Resources.ERROR_INVALID_IP_FORMAT);
        }

        /// <summary>
        ///     Validates the subnet.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <param name="mask">The mask.</param>
        /// <returns></returns>
        public static Subnet ValidateSubnet(string network, string mask)
        {
            // The network is checked first, so a bad network is reported even when the mask is
            // also bad.
            IPAddress networkAddress = ValidateNetworkAddress(network);
            int maskLength;
            ValidateMaskAddress(mask, out maskLength);
            return new Subnet(networkAddress, maskLength);
        }

        /// <summary>
        ///     Determines whether [is fips140 enabled].
        /// </summary>
        /// <returns></returns>
        public static bool IsFips140Enabled()
        {
            bool isFips140Enabled = false;
            try
            {
                // SHA1Managed is not FIPS-validated, so its constructor throws
                // InvalidOperationException when the FIPS policy is on; creating one is the probe,
                // and the instance is dropped at once.
                new SHA1Managed();
            }
            catch (InvalidOperationException ex)
            {
                Log.Verbose("Failed to create a SHA1Managed instance, error: {0}", ex.Message);
                // Only InvalidOperationException counts as FIPS; any other exception reaches the
                // caller.
                isFips140Enabled = true;
            }

            return isFips140Enabled;
        }

        /// <summary>
        ///     Validates the license key.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <exception cref="DirectAuditException">Invalid license key.</exception>
        public static void ValidateLicenseKey(string licenseKey)
        {
            // Both time arguments are the current UTC time here; the installation overload passes
            // its creation time as the first one instead.
            LicenseKey key = new LicenseKey(licenseKey, DateTime.UtcNow, DateTime.UtcNow);
            if (!key.IsValid)
            {   
                // Under FIPS a separate message is used for an invalid key.
                throw new DirectAuditException(IsFips140Enabled() ? Resources.ERROR_ADD_LICENSE_INVALID_KEY_FIPS_ENABLED : Resources.ERROR_ADD_LICENSE_INVALID_KEY);
            }
        }

        /// <summary>
        ///     Validates the license key.
        /// </summary>
        /// <param name="install">The install.</param>
        /// <param name="licenseKey">The license key.</param>
        /// <exception cref="DirectAuditException">Invalid license key.</exception>
        public static void ValidateLicenseKey(Installation install, string licenseKey)
        {
            // The installation's creation time is the first time argument, so a key is judged
            // against when this installation was created.
            LicenseKey key = new LicenseKey(licenseKey, install.CreationTime, DateTime.UtcNow);
            if (!key.IsValid)
            {   
                throw new DirectAuditException(IsFips140Enabled() ? Resources.ERROR_ADD_LICENSE_INVALID_KEY_FIPS_ENABLED : Resources.ERROR_ADD_LICENSE_INVALID_KEY);
            }

            try
            {
                Log.Verbose("GatewayDatabase.LicenseExists: {0} {1}", install.Connection.ConnectionString, key.Key);
                // A key already stored in the installation's Audit Server is refused; the lookup
                // uses the Key property of the parsed LicenseKey rather than the raw argument.
                LicenseExists.Output result = StoredProcedure<LicenseExists, LicenseExists.Input, LicenseExists.Output, LicenseExists.Variables>.ExecuteNonQuery(install.Connection.ConnectionString, new LicenseExists.Input(key.Key));
                Log.Verbose("GatewayDatabase.LicenseExists result: {0}", result.Exists);
                if (result.Exists)
                {
                    throw new DirectAuditException(Resources.ERROR_LICENSE_KEY_ALREADY_EXISTS);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to validate license key. (connection={0}) Reason: {1}", install.Connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        ///     Determines whether the agent's audit service is there to be managed (installed on
        ///     this computer).
        /// </summary>
        /// <returns>Indicate whether the audit service is installed.</returns>
        public static bool IsAuditServiceConnected()
        {
            ServiceStatus status = new Service(AgentSettings.ServiceName).Status;
            Log.Verbose("Audit service {0}: {1}", AgentSettings.ServiceName, status);
            // Any status value other than NotInstalled counts as connected.
            return status != ServiceStatus.NotInstalled;
        }

        /// <summary>
        ///     Determines whether the current login is a domain user.
        /// </summary>
        /// <returns>Indicate whether the current login is a domain user.</returns>
        public static bool IsDomainUser()
        {
            return IsDomainUser(null);
        }

        /// <summary>
        ///     Determines whether the current login on the domain controller is a domain user.
        /// </summary>
        /// <param name="domainController">The domain controller to check.</param>
        /// <returns>Indicate whether the current login is a domain user.</returns>
        public static bool IsDomainUser(string domainController)
        {
            bool isDomainUser = false;
            try
            {
                // Connecting to the directory is the whole test; a null domainController is passed
                // unchanged to CreateInstance.
                ADProvider.CreateInstance(domainController).Connect();
                isDomainUser = true;
                Log.Verbose("Domain checking: logged in as a domain user");
            }
            catch (ServerNotOperationalException ex)
            {
                // Only this one COM error code inside ServerNotOperationalException means "not a
                // domain user"; any other cause is logged and rethrown with its stack intact, and
                // other exception types are not caught at all.
                if (ex.InnerException is System.Runtime.InteropServices.COMException &&
                    ((System.Runtime.InteropServices.COMException)ex.InnerException).ErrorCode == -2147023541) //InnerException (HRESULT) RPC_S_OBJECT_NOT_FOUND: The object UUID is nil, or there are no valid vibdings.
                {
                    isDomainUser = false;
                    Log.Verbose("Domain checking: not logged in as a domain user: {0}", ((System.Runtime.InteropServices.COMException)ex.InnerException).Message);
                }
                else
                {
                    Log.Error("Failed to do domain checking: {0}", ex);
                    throw;
                }
            }

            return isDomainUser;
        }

        /// <summary>
        ///     To test if forests of source domain is trusting the target domain.
        /// </summary>
        /// <param name="sourceDomainName">The source domain name which current user is logged in.</param>
        /// <param name="targetDomainSid">The Audit Collector's domain SID.</param>
        /// <returns>true if the source domain is trusting any domain with the target Sid; otherwise, false.</returns>
        public static bool IsTrustingDomain(string sourceDomainName, SecurityIdentifier targetDomainSid)
        {
            // targetDomainSid is dereferenced here, so it must not be null.
            Log.Verbose("IsTrustingDomain source domain name: {0}, target domain sid: {1}", sourceDomainName, targetDomainSid.Value);
            ADForest sourceForest = ADForest.CreateInstance(sourceDomainName);
            // The source domain is the naming context of the server the forest chose, and its SID
            // is read from that directory object.
            ADDomain sourceDomain = (ADDomain)sourceForest.GetServer(sourceForest.ServerHostName).LocalNamingContext;
            SecurityIdentifier sourceDomainSid = (SecurityIdentifier)sourceDomain.DirectoryObject.Properties[AttributeType.ObjectSid];
            Log.Verbose("Source forest: {0}, source domain: {1}, source domain sid: {2}", sourceForest.ToString(), sourceDomain.ToString(), sourceDomainSid.Value);

            // Four tests in order, each run only when the earlier ones failed: same domain SID,
            // transitive trusts of the forest root domain, any trust of the source domain itself,
            // then forest trusts.
            bool isTrusting = sourceDomainSid.Equals(targetDomainSid);
            if (!isTrusting)
            {
                // Root domain pass: transitiveOnly true, so non-transitive trusts of the root
                // domain are ignored.
                isTrusting = IsTrustingDomain(sourceForest.RootDomain, targetDomainSid, true);
            }

            if (!isTrusting)
            {
                // Source domain pass: transitiveOnly false, so a non-transitive trust held
                // directly by the user's domain counts.
                isTrusting = IsTrustingDomain(sourceDomain, targetDomainSid, false);
            }

            if (!isTrusting)
            {
                // Forest trusts come last and can reach one domain further through a transitive
                // trust.
                isTrusting = IsTrustingDomain(sourceForest, targetDomainSid);
            }

            Log.Verbose("IsTrustingDomain result: {0}", isTrusting);
            return isTrusting;
        }

        /// <summary>
        ///     To test if forest of source domain is trusting the target domain.
        /// </summary>
        /// <param name="sourceForest">The source forest of current login user domain.</param>
        /// <param name="targetDomainSid">The target domain sid.</param>
        /// <returns>true if the source domain is trusting any domain with the target Sid; otherwise, false.</returns>
        private static bool IsTrustingDomain(ADForest sourceForest, SecurityIdentifier targetDomainSid)
        {
            Log.Verbose("IsTrustingDomain source forest: {0}", sourceForest.ToString());
            bool isTrusting = false;
            foreach (ADForestTrustRelation forestTrust in sourceForest.TrustRelations)
            {
                Log.Verbose("forestTrust: {0}, direction={1}, IsTransitive={2}", forestTrust.TargetName, forestTrust.Direction, forestTrust.IsTransitive);
                // Only Inbound and Bidirectional trusts are considered; Outbound trusts are
                // skipped.
                if (forestTrust.Direction == System.DirectoryServices.ActiveDirectory.TrustDirection.Inbound || forestTrust.Direction == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional)
                {
                    // A direct SID match ends the search. Otherwise a transitive forest trust
                    // sends the search into the trusted forest's domain, where only its transitive
                    // trusts are compared; the domain overload does not recurse, so the search
                    // goes at most one trust further.
                    if (forestTrust.TargetSid != null && forestTrust.TargetSid.Equals(targetDomainSid))
                    {
                        Log.Verbose("Trust forest found: {0}", forestTrust.TargetName);
                        isTrusting = true;
                        break;
                    }
                    else if (forestTrust.IsTransitive && IsTrustingDomain(forestTrust.TargetDomain, targetDomainSid, true))
                    {
                        isTrusting = true;
                        break;
                    }
                }
            }

            return isTrusting;
        }

        /// <summary>
        ///     To test if domain is trusting other domain
        /// </summary>
        /// <param name="sourceDomain">The source domain</param>
        /// <param name="targetDomainSid">The target domain sid.</param>
        /// <param name="transitiveOnly">Only compare the transitive target domains.</param>
        /// <returns>true if the source domain is trusting any domain with the target Sid; otherwise, false.</returns>
        private static bool IsTrustingDomain(ADDomain sourceDomain, SecurityIdentifier targetDomainSid, bool transitiveOnly)
        {
            Log.Verbose("IsTrustingDomain source domain: {0}, transitiveOnly: {1}", sourceDomain.ToString(), transitiveOnly);
            bool isTrusting = false;
            foreach (ADTrustRelation domainTrust in sourceDomain.TrustRelations)
            {
                Log.Verbose("domainTrust: {0}, direction={1}, IsTransitive={2}", domainTrust.TargetName, domainTrust.Direction, domainTrust.IsTransitive);
                // Direction filter matching the forest overload.
                if (domainTrust.Direction == System.DirectoryServices.ActiveDirectory.TrustDirection.Inbound || domainTrust.Direction == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional)
                {
                    // With transitiveOnly, non-transitive trusts are ignored. Example: a
                    // bidirectional non-transitive trust to the target counts in the source domain
                    // pass but not in the root domain pass.
                    if (!transitiveOnly || domainTrust.IsTransitive)
                    {
                        if (domainTrust.TargetSid != null && domainTrust.TargetSid.Equals(targetDomainSid))
                        {
                            Log.Verbose("Trust domain found: {0}", domainTrust.TargetName);
                            isTrusting = true;
                            break;
                        }
                    }
                }
            }

            return isTrusting;
        }

        /// <summary>
        ///     Validates the name of the alert.
        /// </summary>
        /// <param name="connection">The Management Database connection object.</param>
        /// <param name="name">The name.</param>
        /// <param name="validateDuplicateName">if set to <c>true</c> [validate duplicate name].</param>
        /// <exception cref="DirectAuditException"></exception>
        public static void ValidateAlertName(Connection connection, string name, bool validateDuplicateName)
        {
            // connection is needed only when duplicates are checked; format checks alone accept a
            // null connection.
            if (validateDuplicateName && connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new DirectAuditException(Resources.ERROR_EMPTY_NAME);
            }

            // 128 characters is the inclusive maximum.
            if (name.Length > 128)
            {
                throw new DirectAuditException(Resources.ERROR_ALERT_NAME_TOO_LONG);
            }

            // The duplicate check runs last and only on request, after the emptiness and length
            // tests.
            if (validateDuplicateName)
            {
                try
                {
                    if (StoredProcedure<AlertNameExists, AlertNameExists.Input, AlertNameExists.Output, AlertNameExists.Variables>.ExecuteNonQuery(connection.ConnectionString, new AlertNameExists.Input(name)).Exists)
                    {
                        throw new AlreadyExistsException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_NAME_ALREADY_EXISTS, name));
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when validating Alert name {0}, error={1}", name, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        ///     Validates the alert query.
        /// </summary>
        /// <param name="connection">The Management Database connection object.</param>
        /// <param name="query">The query.</param>
        /// <param name="template">The template.</param>
        /// <param name="availablePlaceHolders">The available place holders.</param>
        public static void ValidateAlertQuery(Connection connection, string query, string template, out IEnumerable<string> availablePlaceHolders)
        {
            // Placeholders used in the template are checked against the column names that the
            // query actually returns on the reporting database.
            List<string> availablePlaceHolderFields = new List<string>();
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrEmpty(query))
            {
                throw new DirectAuditException(Resources.ERROR_EMPTY_QUERY);
            }

            Installation install = connection.LoadInstall();
            // Reporting must be configured, because the query is run against the reporting
            // database named in the installation.
            if (!install.IsReportingConfigured)
            {
                throw new DirectAuditException(Resources.ERROR_REPORTING_NOT_CONFIGURED);
            }

            // Parse the placeholders used in the template
            List<string> usedPlaceHolderFields = new List<string>();
            if (!string.IsNullOrEmpty(template))
            {
                // previousCharacter starts as '%' only so that the first character has a
                // non-backslash to compare with; a '%' preceded by a backslash is literal and
                // neither opens nor closes a placeholder.
                char previousCharacter = '%';
                int posLastPercentage = -1;
                for (int i = 0; i < template.Length; i++)
                {
                    char character = template[i];
                    // Unescaped percent signs pair up from left to right, and the text between
                    // each pair is a used name. Example: 'Host %Computer% at %Time%' yields
                    // Computer and Time; '100\\% by %User%' yields only User; a lone unmatched '%'
                    // is ignored.
                    if (character == '%' && previousCharacter != '\\')
                    {
                        if (posLastPercentage != -1)
                        {
                            // Takes the text between the two signs. Example: an opening sign at 5
                            // and a closing one at 14 give 8 characters starting at 6.
                            usedPlaceHolderFields.Add(template.Substring(posLastPercentage + 1, i - posLastPercentage - 1));
                            posLastPercentage = -1;
                        }
                        else
                        {
                            posLastPercentage = i;
                        }
                    }

                    previousCharacter = character;
                }
            }

            // Execute the query to check whether the query is valid or not and get the available placeholders
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(install.ReportingDatabaseServer, install.ReportingDatabaseName);
            // Rebuilt here so that both lists start empty for this call.
            availablePlaceHolderFields = new List<string>();
            availablePlaceHolders = new List<string>();
            // The query runs on the reporting database as the current identity under
            // impersonation.
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            using (SqlConnection con = impersonateConnection.GetConnection())
            {
                try
                {
                    Log.Verbose("Validating Alert query {0}", query);
                    // The alert query language is translated to SQL first; translation errors hit
                    // the same catch as SQL errors and are rethrown after logging.
                    string sqlQuery = AlertQuery.AlertQueryToSql(query);
                    Log.Verbose("Alert query to Sql query result : {0}", sqlQuery);
                    con.Open();
                    // The query is actually executed, which is what validates it; only its column
                    // metadata is read and no rows are fetched.
                    SqlDataReader read = con.CreateCommand(sqlQuery).ExecuteReader();
                    for (int i = 0; i < read.FieldCount; i++)
                    {
                        // Names are stored lowercased for comparison, while the out list keeps the
                        // original case wrapped in percent signs. Example: column 'UserName' gives
                        // 'username' and '%UserName%'.
                        availablePlaceHolderFields.Add(read.GetName(i).ToLower());
                        ((List<string>)availablePlaceHolders).Add("%" + read.GetName(i) + "%");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Alert query validation failed. {0}", ex.Message);
                    throw;
                }
            }

            // Compare
            foreach (string usedPlaceHolder in usedPlaceHolderFields)
            {
                // Case-insensitive through the lowercased copies; the first placeholder that
                // matches no column throws with its name.
                if (!availablePlaceHolderFields.Contains(usedPlaceHolder.ToLower()))
                {
                    throw new DirectAuditException(SafeFormat.Format(Resources.ERROR_INVALID_ALERT_PLACEHOLDER, usedPlaceHolder));
                }
            }
        }

        /// <summary>
        ///     Validates the alert processing interval.
        /// </summary>
        /// <param name="interval">The Interval.</param>
        /// <param name="intervalUnit">The Interval Unit.</param>
        public static void ValidateAlertProcessingInterval(int interval, AlertProcessingIntervalUnitType intervalUnit)
        {
            // Minutes need at least 10; any other unit needs at least 1. Example: 5 minutes fails,
            // 5 of another unit passes, and 0 always fails.
            bool valid = interval >= 1;
            if (intervalUnit == AlertProcessingIntervalUnitType.Minutes)
            {
                valid = interval >= 10;
            }

            if (!valid)
            {
                throw new DirectAuditException(Resources.ERROR_INVALID_ALERT_PROCESSING_INTERVAL);
            }
        }

        /// <summary>
        ///     Determines whether [is M64 bit windows os].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is 64 bit windows os]; otherwise, <c>false</c>.
        /// </returns>
        public static bool Is64BitWindowsOS()
        {
            bool is64bitOS = false;
            try
            {
                // PROCESSOR_ARCHITECTURE describes the current process, and PROCESSOR_ARCHITEW6432
                // is set only for a 32-bit process on 64-bit Windows, so testing both finds a
                // 64-bit OS from either kind of process. Only 'AMD64', in any case, counts.
                string arhitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                string os32on64 = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
                if (string.Compare(arhitecture, "amd64", true) == 0 ||
                    string.Compare(os32on64, "amd64", true) == 0)
                {
                    is64bitOS = true;
                }
                else
                {
                    is64bitOS = false;
                }
            }
            catch (System.Security.SecurityException)
            {
            }

            // Stays false when reading the environment was denied with a SecurityException.
            return is64bitOS;
        }

        /// <summary>
        ///     Determines whether [is win2 k3 or xp64].
        /// </summary>
        /// <returns></returns>
        public static bool IsWin2k3OrXp64()
        {
            // Only Windows NT version 5.2 gives true; any other version, such as 5.1 or 6.0, gives
            // false.
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2;
        }

        /// <summary>
        ///     Validate that the Local System account exists the user database.
        /// </summary>
        /// <param name="info">The database login information.</param>
        /// <exception cref="DirectAuditException">Thrown if the database configuration is missing the Local System account.</exception>
        public static void ValidateDatabaseReady(ImpersonateConnectionInfo info)
        {
            // A null info throws ArgumentNullException with a dotted method-and-parameter string
            // as the parameter name.
            if (info == null)
            {
                throw new ArgumentNullException("Validation.ValidateDatabaseReady.info");
            }
            else
            {
                new ImpersonateConnectionInfo(info.Server, info.Username, info.Password);
            }

            try
            {
                bool localsystemaccount = false;
                using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
                {
                    using (SqlConnection sc = impersonateConnection.GetServerConnection())
                    {
                        sc.Open();

                        Log.Verbose("Validate if Local System account exists on {0}", info.Server);
                        // The name comes from the well-known Local System SID, so it matches the
                        // localized account name that the server stores for that login.
                        string systemAccount = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value;
                        // Looks for a server principal with exactly that name; a count above 0
                        // means the Local System login exists.
                        string localSystemQuery = "SELECT COUNT(*) FROM sys.server_principals WHERE name=@name";
                        Log.Verbose("Checking Local System account. {0}", localSystemQuery);
                        using (SqlCommand command = sc.CreateCommand(localSystemQuery))
                        {
                            command.Parameters.AddWithValue("@name", systemAccount);
                            object result = command.ExecuteScalar();
                            // COUNT(*) arrives as an int; any other value leaves the flag false,
                            // which throws below.
                            if (result is int)
                            {
                                localsystemaccount = (int)result > 0;
                            }
                        }
                    }
                }

                Log.Verbose("Local System account found: {0}", localsystemaccount);
                if (!localsystemaccount)
                {
                    // DirectAuditException is not a SqlException, so it passes the catch below and
                    // reaches the caller.
                    throw new DirectAuditException(Resources.ERROR_MISSING_LOCALSYSTEM_ACCOUNT);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error occurs when validating if database is ready. {0}", ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }
    }
}
