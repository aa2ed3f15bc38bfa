/*
 * Assembles the T-SQL text used to create, set up and upgrade the gateway management database.
 * Templates embedded as manifest resources in this assembly are filled in with String.Format. They
 * are joined with text that SqlScript produces from the supplied CLR assembly stream. Each method
 * returns the script as one string. Batches are separated by GO, which only a batch-splitting
 * client such as sqlcmd understands.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Version = System.Version;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    public class SqlScripts
    {
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation)
        {
            return GetSetupServerScript(database, dataLocation, logLocation, true);
        }

        /// <summary>
        /// Builds the server setup script in a fixed order. It starts with the filled SetupServer
        /// template and the optional TRUSTWORTHY text. Ownership of the database then passes to the
        /// login with SID 0x01, the script switches into the database, and finally adds the calling
        /// login to db_owner. That last step follows the owner change so the caller keeps
        /// owner-level rights inside the database.
        /// </summary>
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation, bool setTrustworthy)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            StringBuilder builder = new StringBuilder();
            // If the resource name is absent, GetManifestResourceStream returns null and the
            // StreamReader constructor throws ArgumentNullException.
            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.GatewayDatabase.Sql.SetupServer.sql"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The template's {0}, {1} and {2} receive the database name, data location and
                    // log location. Any literal brace in that SQL must be doubled, or AppendFormat
                    // throws FormatException.
                    builder.AppendFormat(reader.ReadToEnd(), database, dataLocation, logLocation);
                }
            }

            if (setTrustworthy)
            {
                builder.Append(SqlScript.GenerateSetTrustworthyScript(database));
            }

            // Each ] is doubled so the name can sit inside [ ]. The copy for the EXECUTE string
            // also doubles each ': a]b'c becomes a]]b'c for USE and a]]b''c inside the quoted
            // literal.
            string quotedDatabase = EscapeIdentifier(database);
            string executeDatabase = quotedDatabase == null ? null : quotedDatabase.Replace("'", "''");

            // The owner name is read at run time from the principal whose SID is 0x01, so the
            // script works whatever sa is called. Dynamic SQL is needed because ALTER
            // AUTHORIZATION cannot take the name from a variable.
            builder.AppendFormat(@"
-- Change dbo of the database to sa user
DECLARE @saUser nvarchar(255)
SELECT @saUser = [name] FROM sys.server_principals WHERE [sid]=0x01
EXECUTE('ALTER AUTHORIZATION ON DATABASE::[{0}] TO [' + @saUser +']')
GO

", executeDatabase);

            // Grant object creation permission on the database to current user.
            builder.AppendFormat(@"
USE [{0}]
GO

", quotedDatabase);

            // This runs after the USE above, so the login returned by SUSER_NAME() joins the
            // db_owner role of the new database.
            builder.Append(@"
-- Restore original user's ownership rights
DECLARE @currentUser nvarchar(255) 
SELECT @currentUser = SUSER_NAME()
EXECUTE('sp_addrolemember ''db_owner'', [' + @currentUser + ']')
GO

");

            return builder.ToString();
        }

        /// <summary>
        /// Read and modify the script for creating the structures in the database.
        /// </summary>
        /// <param name="database">The database name.</param>
        /// <param name="fullTextLocation">The location to store full text index.</param>
        /// <param name="skipSchema">Skip CREATE DATABASE and CREATE SCHEMA if set to TRUE</param>
        /// <param name="populateDb">Populate database objects if set to TRUE</param>
        /// <param name="customExecuteAs">User name for EXECUTE AS client</param>
        /// <param name="isAwsRds">Database installed on AWS RDS</param>
        /// <returns>The SQL script in string.</returns>
        public static string GetSetupDatabaseScript(string database, string fullTextLocation, Stream assemblyStream, bool skipSchema, bool populateDB, string customExecuteAs, bool isAwsRds)
        {
            // The stream is checked before any resource is read, so a null stream fails at once
            // with ArgumentNullException.
            if (assemblyStream == null)
            {
                throw new ArgumentNullException("assemblyStream");
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            StringBuilder builder = new StringBuilder();
            using (Stream stream = assembly.GetManifestResourceStream("Zalmevik.DirectAudit.GatewayDatabase.Sql.SetupDatabase.sql"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // Convert BUILTIN\Users to locale specific group name, otherwise the script can't run under non-English environment.
                    SecurityIdentifier usersId = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    // The translated account name becomes argument {2} of the template, after the
                    // database name {0} and the full-text location {1}.
                    string users = usersId.Translate(typeof(NTAccount)).ToString();

                    builder.AppendFormat(reader.ReadToEnd(), database, fullTextLocation, users);
                }
            }

            // With skipSchema set, the result is only the filled template. Otherwise SqlScript's
            // setup text for the management database follows it, with populateDB, customExecuteAs
            // and isAwsRds passed through.
            if (!skipSchema)
            {
                builder.Append(SqlScript.GenerateSetupDatabaseScript(assembly, assemblyStream, database, InternalDatabaseType.Management, populateDB, customExecuteAs, isAwsRds, false));
            }

            return builder.ToString();
        }

        public static string GetSetupDatabaseScript(string database, string fullTextLocation, Stream assemblyStream, string customExecuteAs, bool isAwsRds)
        {
            return GetSetupDatabaseScript(database, fullTextLocation, assemblyStream, false, true, customExecuteAs, isAwsRds);
        }

        /// <summary>
        /// Builds the upgrade script in this order: a USE for the database, a permission guard, the
        /// embedded step scripts that lie between the two versions, then SqlScript's upgrade and
        /// audit-trail text.
        /// </summary>
        public static string GetUpgradeDatabaseScript(string database, Stream assemblyStream, Version existingVersion, Version targetVersion, string customExecuteAs, bool isAwsRds)
        {
            if (assemblyStream == null)
            {
                throw new ArgumentNullException("assemblyStream");
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("USE [{0}] /* Please enter the database name here*/", EscapeIdentifier(database)).AppendLine();
            builder.AppendLine("GO");
            builder.AppendLine();
            // Raises a severity 18 error unless the caller is sysadmin, or is db_owner and holds
            // EXTERNAL ACCESS ASSEMBLY directly or through a role.
            builder.AppendLine("IF IS_SRVROLEMEMBER('sysadmin') <> 1 AND (IS_ROLEMEMBER('db_owner') <> 1 OR NOT EXISTS(SELECT * FROM sys.server_principals INNER JOIN sys.server_permissions ON principal_id = grantee_principal_id WHERE permission_name = 'EXTERNAL ACCESS ASSEMBLY' AND (name=SUSER_NAME() OR (IS_MEMBER(name) = 1))))");
            builder.AppendLine("BEGIN");
            builder.AppendLine("RAISERROR (N'The database can be upgraded only by a user who is member of sysadmin fixed server role or has both ownership of the database and EXTERNAL ACCESS ASSEMBLY permission.', 18, 1)");
            builder.AppendLine("END");
            builder.AppendLine("GO");
            builder.AppendLine();

            // Maps each step's starting version to its ending version. SortedDictionary keeps the
            // starting versions ascending, so steps are appended oldest first.
            SortedDictionary<Version, Version> targetVersions = new SortedDictionary<Version, Version>();

            string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (string resourceName in resourceNames)
            {
                if (resourceName.StartsWith("Zalmevik.DirectAudit.GatewayDatabase.Sql.UpgradeDatabase") && resourceName.EndsWith(".sql"))
                {
                    // The text between the prefix and ".sql" is split on '-':
                    // UpgradeDatabase2.0-2.1.sql gives start 2.0 and end 2.1. Of two files with
                    // the same start, only the one enumerated last is kept.
                    string[] versions = resourceName.Substring("Zalmevik.DirectAudit.GatewayDatabase.Sql.UpgradeDatabase".Length, resourceName.Length - "Zalmevik.DirectAudit.GatewayDatabase.Sql.UpgradeDatabase".Length - ".sql".Length).Split('-');
                    targetVersions[new Version(versions[0])] = new Version(versions[1]);
                }
            }

            if (targetVersions.Count != 0)
            {
                // Drops steps that start before the installed version or end after the target.
                // With installed 2.0, target 3.0 and steps 1.0-2.0, 2.0-2.5, 2.5-3.0 and 3.0-3.5,
                // only 2.0-2.5 and 2.5-3.0 remain. Keys are collected first because a dictionary
                // cannot change while it is being enumerated. A key listed twice does no harm,
                // since Remove of a missing key returns false.
                List<Version> keys = new List<Version>();
                foreach (Version version in targetVersions.Keys)
                {
                    if (version < existingVersion)
                    {
                        keys.Add(version);
                    }
                    if (targetVersions[version] > targetVersion)
                    {
                        keys.Add(version);
                    }
                }
                foreach (Version key in keys)
                {
                    targetVersions.Remove(key);
                }

                foreach (KeyValuePair<Version, Version> version in targetVersions)
                {
                    // The resource name is rebuilt with Version.ToString, so an embedded file name
                    // must use that same form, such as 2.0 rather than 2.00, or no resource is
                    // found.
                    string upgradeFile = string.Format("{0}{1}-{2}{3}",
                        "Zalmevik.DirectAudit.GatewayDatabase.Sql.UpgradeDatabase",
                        version.Key,
                        version.Value,
                        ".sql");

                    using (Stream stream = assembly.GetManifestResourceStream(upgradeFile))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            builder.Append(reader.ReadToEnd());
                            builder.AppendLine();
                        }
                    }
                }
            }

            builder.Append(SqlScript.GenerateUpgradeDatabaseScript(assembly, assemblyStream, database, false, InternalDatabaseType.Management, customExecuteAs, isAwsRds));

            // Always upgrade the audit store.
            builder.Append(SqlScript.GenerateAuditTrailScripts(InternalDatabaseType.Management));

            return builder.ToString();
        }

        public static string GetSetupStoredProcedureScript(string dbName, Stream assemblyStream, string customExecuteAs, bool isAwsRds)
        {
            if (assemblyStream == null)
            {
                throw new ArgumentNullException("assemblyStream");
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            StringBuilder builder = new StringBuilder();

            // External launch no need to create encrypt by. AD-10312
            builder.Append(SqlScript.GenerateDatabaseStoredProcedureScript(assembly, assemblyStream, dbName, InternalDatabaseType.Management, customExecuteAs, isAwsRds, false));

            return builder.ToString();
        }

        public static string GetSetupTableScript(string dbName, Stream assemblyStream)
        {
            if (assemblyStream == null)
            {
                throw new ArgumentNullException("assemblyStream");
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            StringBuilder builder = new StringBuilder();

            builder.Append(SqlScript.GenerateDatabaseTableScript(assembly, assemblyStream, InternalDatabaseType.Management, true));

            return builder.ToString();
        }

        public static string GetAssemblySymbolScript(Stream assemblyStream)
        {
            if (assemblyStream == null)
            {
                throw new ArgumentNullException("assemblyStream");
            }

            Assembly assembly = Assembly.GetExecutingAssembly();

            return SqlScript.GenerateAssemblySymbolScript(assembly, assemblyStream);
        }

        /// <summary>
        /// Quotes a name for use inside [ ] by doubling each ]. Null passes through unchanged, and
        /// String.Format then writes it as empty text.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }
    }
}
