extern alias audit;
extern alias reporting;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

using AuditScripts = audit::Zalmevik.DirectAudit.AuditDatabase.SqlScripts;
using ReportingScripts = reporting::Zalmevik.DirectAudit.ReportingDatabase.SqlScripts;

namespace Security.Tests.SqlClr
{
    /// <summary>
    /// The setup and upgrade scripts of the Audit and Reporting databases, generated from the
    /// built database assemblies the way 031 does it (the assembly file as the stream).
    /// </summary>
    public class DatabaseScriptTests
    {
        private static readonly Assembly AuditAssembly = typeof(AuditScripts).Assembly;
        private static readonly Assembly ReportingAssembly = typeof(ReportingScripts).Assembly;

        private static string AuditSetup()
        {
            using (Stream stream = File.OpenRead(AuditAssembly.Location))
            {
                return AuditScripts.GetSetupDatabaseScript("AuditStore1", @"C:\FullText", stream, null, false, true);
            }
        }

        private static string ReportingSetup()
        {
            using (Stream stream = File.OpenRead(ReportingAssembly.Location))
            {
                return ReportingScripts.GetSetupDatabaseScript("Reporting1", @"C:\FullText", @"DOMAIN\engine", stream);
            }
        }

        /// <summary>
        /// Procedure classes SQL Server must get, found in the assembly the way SqlScript reads it:
        /// the type name of each public static [StoredProcedure] method not marked DoNotRegister.
        /// </summary>
        private static SortedSet<string> RegisteredProcedures(Assembly assembly)
        {
            var names = new SortedSet<string>();
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    object attribute = method.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().Name == "StoredProcedureAttribute");
                    if (attribute != null && !(bool)attribute.GetType().GetProperty("DoNotRegister").GetValue(attribute))
                    {
                        names.Add(type.FullName);
                    }
                }
            }
            return names;
        }

        private static SortedSet<string> ExternalNames(string script, string assemblyName)
        {
            var names = new SortedSet<string>();
            foreach (Match match in Regex.Matches(script, @"EXTERNAL NAME \[" + Regex.Escape(assemblyName) + @"\.19\.216\.0\.0\]\.\[([\w.]+)\]\.\[StoredProcedure\];"))
            {
                names.Add(match.Groups[1].Value);
            }
            return names;
        }

        [Fact]
        public void AuditSetupScriptHoldsTheAssemblyTablesAndOneExternalProcedurePerProcedure()
        {
            string script = AuditSetup();
            byte[] bytes = File.ReadAllBytes(AuditAssembly.Location);

            Assert.Contains("USE [AuditStore1]", script);
            Assert.Contains("CREATE ASSEMBLY [Zalmevik.DirectAudit.AuditDatabase.19.216.0.0]", script);
            Assert.Contains("WITH PERMISSION_SET = EXTERNAL_ACCESS", script);
            Assert.Contains("0x" + BitConverter.ToString(bytes).Replace("-", ""), script);
            Assert.Contains("CREATE TABLE Session", script);
            Assert.Contains("CREATE FULLTEXT INDEX ON Command([Command]) KEY INDEX [PK_Command]", script);

            SortedSet<string> expected = RegisteredProcedures(AuditAssembly);
            Assert.True(expected.Count > 150);
            Assert.Equal(expected, ExternalNames(script, "Zalmevik.DirectAudit.AuditDatabase"));

            // The procedure runs as LocalSystem and is granted to the roles its ExecuteBy names.
            Assert.Matches(@"CREATE PROCEDURE \[dbo\]\.DatabaseAccountAdd\s+@clientVersion NVarChar \(255\) = NULL,\s+@username NVarChar \(MAX\),\s+@isWindowsAuthentication Bit,\s+@count Int OUTPUT\s+WITH EXECUTE AS ''NT AUTHORITY\\SYSTEM''", script);
            Assert.Matches(@"GRANT EXECUTE ON \[dbo\]\.DatabaseAccountAdd TO \[managementdb\]\s", script);

            // DatabaseVersionGet is not registered as CLR (DoNotRegister); the T-SQL template gives it.
            Assert.DoesNotContain("[Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.DatabaseVersionGet]", script);
            Assert.Matches(@"CREATE PROCEDURE \[dbo\]\.\[DatabaseVersionGet\]\s+AS\s+SELECT N'19\.216\.0\.0' AS \[Version\]", script);
        }

        [Fact]
        public void ReportingSetupScriptHoldsTheAssemblyWithExternalAccessAndEveryProcedure()
        {
            string script = ReportingSetup();

            Assert.Contains("IF DATABASE_PRINCIPAL_ID(N'reportingengine') IS NULL CREATE ROLE [reportingengine]", script);
            Assert.Contains(@"EXEC sp_addrolemember N'reportingengine', N'DOMAIN\engine'", script);
            Assert.Matches(@"CREATE ASSEMBLY \[Zalmevik\.DirectAudit\.ReportingDatabase\.19\.216\.0\.0\]\s+AUTHORIZATION \[dbo\]\s+FROM\s+0x4D5A[0-9A-F]+\s+WITH PERMISSION_SET = EXTERNAL_ACCESS", script);
            Assert.Equal(RegisteredProcedures(ReportingAssembly), ExternalNames(script, "Zalmevik.DirectAudit.ReportingDatabase"));
            Assert.Matches(@"GRANT EXECUTE ON \[dbo\]\.ReportingEngineList TO \[reportingengine\]", script);
        }

        [Fact]
        public void AuditUpgradeScriptAltersTheAssemblyAndRecordsTheNewVersion()
        {
            string script;
            using (Stream stream = File.OpenRead(AuditAssembly.Location))
            {
                script = AuditScripts.GetUpgradeDatabaseScript("AuditStore1", stream, false, new Version(18, 0), new Version(19, 216), null, false);
            }

            Assert.StartsWith("USE [AuditStore1]", script);
            Assert.Contains("RAISERROR (N'The database can be upgraded only by a user who is member of sysadmin", script);
            Assert.Contains("IF EXISTS(SELECT name FROM sys.assemblies WHERE name = 'Zalmevik.DirectAudit.AuditDatabase.19.216.0.0')", script);
            Assert.Contains("ALTER ASSEMBLY [Zalmevik.DirectAudit.AuditDatabase.19.216.0.0]", script);
            Assert.Contains("ALTER PROCEDURE [dbo].DatabaseAccountAdd", script);
            Assert.Contains("sys.assemblies.name <> 'Zalmevik.DirectAudit.AuditDatabase.19.216.0.0' AND sys.assemblies.name LIKE 'Zalmevik.DirectAudit.AuditDatabase%'", script);
            Assert.Contains("sp_updateextendedproperty N'Zalmevik.DirectAudit.AuditDatabase.DatabaseVersion', N'19.216.0.0'", script);
        }

        public static IEnumerable<object[]> SetupScripts()
        {
            yield return new object[] { "audit" };
            yield return new object[] { "reporting" };
        }

        /// <summary>
        /// Every FOREIGN KEY must refer to a table the script has already created.
        /// </summary>
        [Theory]
        [MemberData(nameof(SetupScripts))]
        public void TablesAreCreatedAfterTheTablesTheyReference(string database)
        {
            string script = database == "audit" ? AuditSetup() : ReportingSetup();

            var created = new List<string>();
            var forward = new List<string>();
            string table = null;
            foreach (Match match in Regex.Matches(script, @"CREATE TABLE (\w+)|REFERENCES \[(\w+)\]"))
            {
                if (match.Groups[1].Success)
                {
                    table = match.Groups[1].Value;
                    created.Add(table);
                }
                else if (!created.Contains(match.Groups[2].Value))
                {
                    forward.Add(table + " -> " + match.Groups[2].Value);
                }
            }

            Assert.NotEmpty(created);
            Assert.Empty(forward);
        }

        /// <summary>
        /// Every GRANT EXECUTE must go to a role the script itself creates.
        /// </summary>
        [Theory]
        [MemberData(nameof(SetupScripts))]
        public void ProceduresAreGrantedOnlyToRolesTheScriptCreates(string database)
        {
            string script = database == "audit" ? AuditSetup() : ReportingSetup();

            var roles = new HashSet<string>(Regex.Matches(script, @"CREATE ROLE \[(\w+)\]").Cast<Match>().Select(m => m.Groups[1].Value));
            var granted = new HashSet<string>();
            foreach (Match match in Regex.Matches(script, @"GRANT EXECUTE ON \[dbo\]\.\w+ TO ([^\r\n]+)"))
            {
                foreach (Match role in Regex.Matches(match.Groups[1].Value, @"\[(\w+)\]"))
                {
                    granted.Add(role.Groups[1].Value);
                }
            }

            Assert.NotEmpty(granted);
            Assert.Subset(roles, granted);
        }

        [Fact]
        public void ScriptsNeedTheAssemblyStream()
        {
            Assert.Throws<ArgumentNullException>(() => AuditScripts.GetSetupDatabaseScript("AuditStore1", "", null, null, false, null));
            Assert.Throws<ArgumentNullException>(() => ReportingScripts.GetUpgradeDatabaseScript("Reporting1", null));
        }
    }
}
