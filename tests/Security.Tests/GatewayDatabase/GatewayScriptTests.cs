extern alias gateway;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

using GatewayScripts = gateway::Zalmevik.DirectAudit.GatewayDatabase.SqlScripts;

namespace Security.Tests.GatewayDatabase
{
    /// <summary>
    /// The management (Gateway) database: its setup script, generated from the built
    /// database assembly the way the client does it (the assembly file as the stream).
    /// </summary>
    public class GatewayScriptTests
    {
        private static readonly Assembly GatewayAssembly = typeof(GatewayScripts).Assembly;

        [Fact]
        public void SetupScriptHoldsTheDatabaseTablesAssemblyAndOneExternalProcedurePerProcedure()
        {
            string script = GatewayScripts.GetSetupServerScript("Management1", @"C:\Data", @"C:\Log");
            using (Stream stream = File.OpenRead(GatewayAssembly.Location))
            {
                script += GatewayScripts.GetSetupDatabaseScript("Management1", @"C:\FullText", stream, null, false);
            }
            byte[] bytes = File.ReadAllBytes(GatewayAssembly.Location);

            Assert.Contains("CREATE DATABASE [Management1]", script);
            Assert.Contains("ALTER DATABASE [Management1] SET TRUSTWORTHY ON", script);
            Assert.Contains("IF DATABASE_PRINCIPAL_ID(N'user') IS NULL CREATE ROLE [user]", script);
            Assert.Contains("CREATE ASSEMBLY [Zalmevik.DirectAudit.GatewayDatabase.19.216.0.0]", script);
            Assert.Contains("WITH PERMISSION_SET = EXTERNAL_ACCESS", script);
            Assert.Contains("0x" + BitConverter.ToString(bytes).Replace("-", ""), script);
            Assert.Matches(@"CREATE TABLE AuditRole\s+\(\s+\[Id\] \[Int\] IDENTITY\(1,1\) NOT NULL,\s+\[Name\] \[NVarChar\]\(128\) NOT NULL,", script);
            Assert.Matches(@"CONSTRAINT \[PK_SystemProperty\] PRIMARY KEY CLUSTERED\s+\(\s+\[Name\]\s+\)", script);

            // Every public static [StoredProcedure] method of the assembly becomes one CREATE
            // PROCEDURE ... EXTERNAL NAME on its class.
            var expected = new SortedSet<string>();
            foreach (Type type in GatewayAssembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    object attribute = method.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().Name == "StoredProcedureAttribute");
                    if (attribute != null && !(bool)attribute.GetType().GetProperty("DoNotRegister").GetValue(attribute))
                    {
                        expected.Add(type.FullName);
                    }
                }
            }
            var external = new SortedSet<string>();
            foreach (Match match in Regex.Matches(script, @"EXTERNAL NAME \[Zalmevik\.DirectAudit\.GatewayDatabase\.19\.216\.0\.0\]\.\[([\w.]+)\]\.\[StoredProcedure\];"))
            {
                external.Add(match.Groups[1].Value);
            }
            Assert.True(expected.Count > 250);
            Assert.Equal(expected, external);

            // The procedure's parameters come from its method; it runs as LocalSystem and is
            // granted to the role its ExecuteBy names.
            Assert.Matches(@"CREATE PROCEDURE \[dbo\]\.AuditRoleGet\s+@clientVersion NVarChar \(255\) = NULL,\s+@id Int,\s+@name NVarChar \(MAX\) OUTPUT,[^']*@count Int OUTPUT\s+WITH EXECUTE AS ''NT AUTHORITY\\SYSTEM''", script);
            Assert.Matches(@"GRANT EXECUTE ON \[dbo\]\.AuditRoleGet TO \[user\]", script);
        }
    }
}
