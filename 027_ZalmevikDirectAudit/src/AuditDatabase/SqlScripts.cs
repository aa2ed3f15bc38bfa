/*
 * Builds T-SQL setup, upgrade and configuration scripts as strings and returns them to the caller,
 * who runs them. Each method reads SQL templates embedded as manifest resources in the executing
 * assembly and fills their composite-format placeholders. It then appends text generated by
 * SqlScript for the Audit database type. Shorter overloads forward to a fuller variant or add the
 * setup-user script after another method's output. The upgrade path chooses embedded per-version
 * scripts by version range before it appends the regenerated schema and stored procedures.
 */
namespace Zalmevik.DirectAudit.AuditDatabase {

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

    public class SqlScripts {
        /// <summary>
        /// Forwards with setTrustworthy set to true, so callers of this overload always get the
        /// trustworthy step.
        /// </summary>
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation, bool isAwsRds) {
            return GetSetupServerScript(database, dataLocation, logLocation, true, isAwsRds);
        }

        /// <summary>
        /// Output order is the SetupServer template, then the optional trustworthy script, then the
        /// ownership block, so the ownership change always runs last.
        /// </summary>
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation, bool setTrustworthy, bool isAwsRds) {
            Assembly assembly = Assembly.GetExecutingAssembly();

            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();

            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.AuditDatabase.Sql.SetupServer.sql")) {
                using (StreamReader reader = new StreamReader(stream)) {
                    // The template is a composite format string: {0} database, {1} data location,
                    // {2} log location, {3} 1 for RDS or 0 otherwise. Any literal brace in the
                    // resource must therefore be doubled, or AppendFormat throws FormatException.
                    builder.AppendFormat(reader.ReadToEnd(), database, dataLocation, logLocation, isAwsRds ? 1 : 0);
                }
            }

            // Uses the three-argument SqlScript overload with true and the RDS flag; the V1 path
            // further down uses the single-argument overload.
            if (setTrustworthy) {
                builder.Append(Zalmevik.DirectAudit.Common.SqlClr.SqlScript.GenerateSetTrustworthyScript(database, true, isAwsRds));
            }

            // This literal is also a format string, with {0} the database name and {1} the RDS
            // bit. For example, database "Audit1" and isAwsRds false give "DECLARE @IsAwsRds BIT =
            // 0" and "ALTER AUTHORIZATION ON DATABASE::[Audit1] TO [...]". The login with sid 0x01
            // becomes owner, and the running login is then added back to db_owner.
            builder.AppendFormat(@"
-- Change dbo of the database to sa user except if this is Amazon RDS SQL server
DECLARE @IsAwsRds BIT = {1}     /* Please specify whether this is Amazon RDS SQL server */
IF @IsAwsRds = 0
BEGIN
    DECLARE @saUser nvarchar(255)
    SELECT @saUser = [name] FROM sys.server_principals WHERE [sid]=0x01
    EXECUTE('ALTER AUTHORIZATION ON DATABASE::[{0}] TO [' + @saUser +']')

    USE [{0}]

    -- Restore original user's ownership rights
    DECLARE @currentUser nvarchar(255) 
    SELECT @currentUser = SUSER_NAME()
    EXECUTE('sp_addrolemember ''db_owner'', [' + @currentUser + ']')
END
GO

", database, isAwsRds ? 1 : 0);

            return builder.ToString();
        }

        /// <summary>
        /// assemblyStream is checked for null even when skipSchema is true, where it is never read.
        /// </summary>
        public static string GetSetupDatabaseScript(string database, string fullTextLocation, Stream assemblyStream, bool skipSchema, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled) {
            if (assemblyStream == null) {
                throw new ArgumentNullException("assemblyStream");
            }

            Assembly assembly = Assembly.GetExecutingAssembly();

            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();

            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.AuditDatabase.Sql.SetupDatabase.sql")) {
                using (StreamReader reader = new StreamReader(stream)) {
                    // Resolves the well-known BUILTIN Users SID to an account name on the machine
                    // running this code, instead of hardcoding it, and passes it as {2}. The RDS
                    // bit is {3}.
                    string buildinSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).ToString();
                    builder.AppendFormat(reader.ReadToEnd(), database, fullTextLocation, buildinSid, isAwsRds ? 1 : 0);
                }
            }

            // With skipSchema true, only the SetupDatabase template is emitted, without the
            // generated schema and without the stored procedures.
            if (!skipSchema) {
                builder.Append(Zalmevik.DirectAudit.Common.SqlClr.SqlScript.GenerateSetupDatabaseScript(assembly, assemblyStream, database, InternalDatabaseType.Audit, false, customExecuteAs, isAwsRds, integrityCheckEnabled));
                using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.AuditDatabase.Sql.StoredProcedures.sql")) {
                    using (StreamReader reader = new StreamReader(stream)) {
                        // Uses customExecuteAs when it is non-null; otherwise it uses the resolved
                        // LocalSystem account name. StoredProcedures template placeholders are {0}
                        // execute-as name, {1} DatabaseVersion.Get of this assembly, {2} RDS bit.
                        string executeAs = customExecuteAs ?? new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();
                        builder.AppendFormat(reader.ReadToEnd(), executeAs, DatabaseVersion.Get(assembly), isAwsRds ? 1 : 0);
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same as the full overload with skipSchema false.
        /// </summary>
        public static string GetSetupDatabaseScript(string database, string fullTextLocation, Stream assemblyStream, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled) {
            return GetSetupDatabaseScript(database, fullTextLocation, assemblyStream, false, customExecuteAs, isAwsRds, integrityCheckEnabled);
        }

        /// <summary>
        /// Differs from the previous overload only by the extra setupUserName. It appends the
        /// ConfigureSetupUser script after the full setup, with AppendLine keeping them on separate
        /// lines.
        /// </summary>
        public static string GetSetupDatabaseScript(string database, string fullTextLocation, Stream assemblyStream, string setupUserName, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled) {
            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(GetSetupDatabaseScript(database, fullTextLocation, assemblyStream, false, customExecuteAs, isAwsRds, integrityCheckEnabled));
            builder.AppendLine(GetConfigureSetupUserScript(setupUserName));

            return builder.ToString();
        }

        /// <summary>
        /// V1 layout: SetupDatabaseV1 with only the database as {0}, then StoredProcedures with the
        /// LocalSystem name and the RDS bit fixed at 0, then the single-argument trustworthy
        /// script, then the stored procedures with no custom execute-as, non-RDS and integrity
        /// check false. A null assemblyStream only fails at that last call.
        /// </summary>
        public static string GetSetupDatabaseScriptV1(string database, Stream assemblyStream) {
            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();
            Assembly assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.AuditDatabase.Sql.SetupDatabaseV1.sql")) {
                using (StreamReader reader = new StreamReader(stream)) {
                    builder.AppendFormat(reader.ReadToEnd(), database);
                }
            }

            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.AuditDatabase.Sql.StoredProcedures.sql")) {
                using (StreamReader reader = new StreamReader(stream)) {
                    string executeAs = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();
                    builder.AppendFormat(reader.ReadToEnd(), executeAs, DatabaseVersion.Get(assembly), 0);
                }
            }

            builder.AppendLine(SqlScript.GenerateSetTrustworthyScript(database));
            builder.AppendLine();
            builder.AppendLine(GetSetupStoredProcedureScript(database, assemblyStream, null, false, false));
            builder.AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Wraps the V1 setup and adds the setup-user script, with blank lines between the parts.
        /// </summary>
        public static string GetSetupDatabaseScriptV1(string database, Stream assemblyStream, string setupUserName) {
            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(GetSetupDatabaseScriptV1(database, assemblyStream));
            builder.AppendLine();
            builder.AppendLine(GetConfigureSetupUserScript(setupUserName));
            builder.AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Emits, in order: USE of the target database, a permission guard, the embedded
        /// per-version upgrade scripts (skipped for V1 databases), the SqlScript upgrade, the
        /// StoredProcedures template and, for non-V1 databases, the audit trail scripts.
        /// </summary>
        public static string GetUpgradeDatabaseScript(string database, Stream assemblyStream, bool isV1DirectAuditDatabase, Version existingVersion, Version targetVersion, string customExecuteAs, bool isAwsRds) {
            if (assemblyStream == null) {
                throw new ArgumentNullException("assemblyStream");
            }

            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();

            // The GO ends the batch so that every later batch runs in the named database.
            builder.AppendFormat("USE [{0}] /* Please enter the database name here*/", database).AppendLine();
            builder.AppendLine("GO");
            builder.AppendLine();

            Assembly assembly = Assembly.GetExecutingAssembly();

            // On non-RDS servers the guard raises a severity 18 error unless the caller is
            // sysadmin or is db_owner holding EXTERNAL ACCESS ASSEMBLY, granted directly or
            // through a role. The ELSE branch also raises an error for a caller who is not
            // db_owner.
            builder.AppendFormat(@"DECLARE @IsAwsRds BIT = {0}", (isAwsRds ? 1 : 0));
            builder.AppendLine();

            builder.AppendLine(@"IF @IsAwsRds = 0");
            builder.AppendLine(@"BEGIN");

            builder.AppendLine(@"IF IS_SRVROLEMEMBER('sysadmin') <> 1 AND (IS_ROLEMEMBER('db_owner') <> 1 OR NOT EXISTS(SELECT * FROM sys.server_principals INNER JOIN sys.server_permissions ON principal_id = grantee_principal_id WHERE permission_name = 'EXTERNAL ACCESS ASSEMBLY' AND (name=SUSER_NAME() OR (IS_MEMBER(name) = 1))))");
            builder.AppendLine(@"BEGIN");
            builder.AppendLine(@"RAISERROR (N'The database can be upgraded only by a user who is member of sysadmin fixed server role or has both ownership of the database and EXTERNAL ACCESS ASSEMBLY permission.', 18, 1)");
            builder.AppendLine(@"END");
            builder.AppendLine(@"ELSE");
            builder.AppendLine(@"IF IS_ROLEMEMBER('db_owner') <> 1");
            builder.AppendLine(@"BEGIN");
            builder.AppendLine(@"RAISERROR (N'The database can be upgraded only by a user who is member of db_owner of the database.', 18, 1)");
            builder.AppendLine(@"END");

            builder.AppendLine(@"END");
            builder.AppendLine(@"GO");
            builder.AppendLine();

            if (!isV1DirectAuditDatabase) {
                SortedDictionary<Version, Version> upgradeScripts = new SortedDictionary<Version, Version>();
                string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                foreach (string resourceName in resourceNames) {
                    if (resourceName.StartsWith("Zalmevik.DirectAudit.AuditDatabase.Sql.UpgradeDatabase") && resourceName.EndsWith(".sql")) {
                        string schemaVersions = resourceName.Substring("Zalmevik.DirectAudit.AuditDatabase.Sql.UpgradeDatabase".Length, resourceName.Length - "Zalmevik.DirectAudit.AuditDatabase.Sql.UpgradeDatabase".Length - ".sql".Length);
                        string[] versions = schemaVersions.Split('-');
                        upgradeScripts[new Version(versions[0])] = new Version(versions[1]);
                    }
                }

                if (upgradeScripts.Count != 0) {
                    //
                    // Filter
                    //
                    List<Version> removelist = new List<Version>();
                    foreach (Version version in upgradeScripts.Keys) {
                        if (version < existingVersion) {
                            removelist.Add(version);
                        }

                        if (upgradeScripts[version] > targetVersion) {
                            removelist.Add(version);
                        }
                    }

                    foreach (Version version in removelist) {
                        upgradeScripts.Remove(version);
                    }

                    foreach (KeyValuePair<Version, Version> version in upgradeScripts) {
                        // The resource name is rebuilt from Version.ToString, so a version in a
                        // resource name must be written as Version prints it. The scripts are
                        // appended verbatim, not formatted, and run in ascending from-version
                        // order.
                        string scriptName = string.Format("{0}{1}-{2}{3}", "Zalmevik.DirectAudit.AuditDatabase.Sql.UpgradeDatabase", version.Key, version.Value, ".sql");
                        using (Stream stream = assembly.GetManifestResourceStream(scriptName)) {
                            using (StreamReader reader = new StreamReader(stream)) {
                                builder.Append(reader.ReadToEnd());
                                builder.AppendLine();
                            }
                        }
                    }
                }
            }

            builder.Append(SqlScript.GenerateUpgradeDatabaseScript(assembly, assemblyStream, database, isV1DirectAuditDatabase, InternalDatabaseType.Audit, customExecuteAs, isAwsRds));
            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.AuditDatabase.Sql.StoredProcedures.sql")) {
                using (StreamReader reader = new StreamReader(stream)) {
                    // Same execute-as choice and placeholders as in database setup.
                    string executeAs = customExecuteAs ?? new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();
                    builder.AppendFormat(reader.ReadToEnd(), executeAs, DatabaseVersion.Get(assembly), isAwsRds ? 1 : 0);
                }
            }

            if (!isV1DirectAuditDatabase) {
                builder.Append(Zalmevik.DirectAudit.Common.SqlClr.SqlScript.GenerateAuditTrailScripts(InternalDatabaseType.Audit));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Thin wrapper around SqlScript for the Audit database type; it adds only the null check.
        /// </summary>
        public static string GetSetupStoredProcedureScript(string dbName, Stream assemblyStream, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled) {
            if (assemblyStream == null) {
                throw new ArgumentNullException("assemblyStream");
            }

            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();
            Assembly assembly = Assembly.GetExecutingAssembly();
            builder.Append(Zalmevik.DirectAudit.Common.SqlClr.SqlScript.GenerateDatabaseStoredProcedureScript(assembly, assemblyStream, dbName, InternalDatabaseType.Audit, customExecuteAs, isAwsRds, integrityCheckEnabled));

            return builder.ToString();
        }

        /// <summary>
        /// Delegates to GenerateDatabaseTableScript for the Audit database type with false.
        /// </summary>
        public static string GetSetupTableScript(string dbName, Stream assemblyStream) {
            if (assemblyStream == null) {
                throw new ArgumentNullException("assemblyStream");
            }

            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();
            Assembly assembly = Assembly.GetExecutingAssembly();
            builder.Append(Zalmevik.DirectAudit.Common.SqlClr.SqlScript.GenerateDatabaseTableScript(assembly, assemblyStream, InternalDatabaseType.Audit, false));

            return builder.ToString();
        }

        /// <summary>
        /// Returns the SqlScript output directly, with no builder.
        /// </summary>
        public static string GetAssemblySymbolScript(Stream assemblyStream) {
            if (assemblyStream == null) {
                throw new ArgumentNullException("assemblyStream");
            }

            //
            // Build script
            //
            Assembly assembly = Assembly.GetExecutingAssembly();

            return Zalmevik.DirectAudit.Common.SqlClr.SqlScript.GenerateAssemblySymbolScript(assembly, assemblyStream);
        }

        /// <summary>
        /// Fills {0} of the ConfigureSetupUser template with setupUserName; there is no null check
        /// here.
        /// </summary>
        public static string GetConfigureSetupUserScript(string setupUserName) {
            Assembly assembly = Assembly.GetExecutingAssembly();

            //
            // Build script
            //
            StringBuilder builder = new StringBuilder();

            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.AuditDatabase.Sql.ConfigureSetupUser.sql")) {
                using (StreamReader reader = new StreamReader(stream)) {
                    builder.AppendFormat(reader.ReadToEnd(), setupUserName);
                }
            }

            return builder.ToString();
        }
    }
}
