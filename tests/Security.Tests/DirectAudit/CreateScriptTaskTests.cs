using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Xunit;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Wizards;
using ManagementDatabaseTask = Zalmevik.DirectAudit.Common.Wizards.AddManagementDatabase.AddDatabaseTask;
using ManagementDatabaseData = Zalmevik.DirectAudit.Common.Wizards.AddManagementDatabase.AddDatabaseData;
using AuditStoreServerPage = Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase.ServerPage;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 029's create-script task: the add-audit-store-database summary page hands it the database
    /// name, a folder and its file name format, and it writes the setup script 031 generates.
    /// </summary>
    public class CreateScriptTaskTests
    {
        private const string SETUP_SERVER = "Script1_AuditStore_Setup_Server_{0}_{1}_{2}{3}.sql";

        private static string CreateAuditStoreServerScriptFile(string database, string folder, bool isAwsRds)
        {
            MethodInfo method = typeof(CreateScriptTask).GetMethod("CreateAuditStoreServerScriptFile", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)method.Invoke(null, new object[] { database, folder, SETUP_SERVER, isAwsRds });
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "create-script-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AuditStoreServerScriptIsWrittenToADatedFile()
        {
            string folder = NewFolder();
            DateTime today = DateTime.Now;
            string file = CreateAuditStoreServerScriptFile("AuditDb1", folder, true);

            Assert.Equal(Path.Combine(folder, string.Format("Script1_AuditStore_Setup_Server_{0}_{1}_{2}.sql", today.Year, today.Month, today.Day)), file);
            string script = File.ReadAllText(file);
            Assert.Contains("IF DB_ID(N'AuditDb1') IS NULL", script);
            Assert.Contains("DECLARE @IsAwsRds BIT = 1", script);
        }

        [Fact]
        public void ASecondScriptTheSameDayGetsTheNextSuffixAndLeavesTheFirst()
        {
            string folder = NewFolder();
            string first = CreateAuditStoreServerScriptFile("AuditDb1", folder, false);
            string second = CreateAuditStoreServerScriptFile("AuditDb2", folder, false);

            Assert.EndsWith("_1.sql", second);
            Assert.Contains("AuditDb1", File.ReadAllText(first));
            Assert.Contains("AuditDb2", File.ReadAllText(second));
        }

        [Fact]
        public void AMissingFolderIsAnErrorNotACollision()
        {
            string folder = Path.Combine(NewFolder(), "missing");
            Assert.Throws<DirectoryNotFoundException>(() => CreateScriptTask.CreateScriptFile(folder, "x_{0}_{1}_{2}{3}.sql", "-- script"));
        }

        /// <summary>
        /// The add-management-database wizard's commit thread runs this task; with "generate
        /// script" chosen it writes the server and database scripts instead of touching a server.
        /// </summary>
        [Fact]
        public void ManagementDatabaseScriptModeWritesBothScriptsAndMakesTheCurrentUserAdministrator()
        {
            string folder = NewFolder();
            ManagementDatabaseData data = new ManagementDatabaseData();
            data.Name = "Audit Server 1";
            data.Database = "DAManagement1";
            data.IsGenerateScript = true;
            data.ScriptLocation = folder;
            List<string> progress = new List<string>();
            ManagementDatabaseTask task = new ManagementDatabaseTask(null, data, (max, value, status) => progress.Add(value + "/" + max));

            var result = task.Run();

            Assert.True(result.IsGenerateScript);
            Assert.Equal(new[] { "0/2", "1/2" }, progress.ToArray());
            Assert.StartsWith(Path.Combine(folder, "Script1_Management_Setup_Server_"), result.SetupServerScriptFile);
            Assert.Contains("DAManagement1", File.ReadAllText(result.SetupServerScriptFile));
            string databaseScript = File.ReadAllText(result.SetupDatabaseScriptFile);
            Assert.Contains("EXECUTE ManagementDatabaseAdministratorSet", databaseScript);
            Assert.Contains("set @trusteeSid = SUSER_SID('" + WindowsIdentity.GetCurrent().Name.Replace("'", "''") + "')", databaseScript);
            Assert.Contains("set @clientVersion = '" + Zalmevik.DirectAudit.Common.SqlClr.DatabaseVersion.GetCurrentVersion() + "'", databaseScript);
        }

        /// <summary>
        /// The add-audit-store-database server page: Next is offered once a server is named, and
        /// the server's full name is resolved before the server is checked, so it is known even
        /// when the check fails (here nothing listens on the port named).
        /// </summary>
        [Fact]
        public void ServerPageOffersNextOnceAServerIsNamedAndResolvesItBeforeTheFailingCheck()
        {
            using (AuditStoreServerPage page = new AuditStoreServerPage(new Provider(), null, null))
            {
                Assert.False(page.IsValid);
                ServerList servers = (ServerList)typeof(AuditStoreServerPage).GetField("m_server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                servers.AddItem("localhost,1");
                Assert.True(page.IsValid);

                Assert.ThrowsAny<DirectAuditException>(() => page.ValidateServer(null, null));
                Assert.EndsWith(",1", page.FqdnServerName);
            }
        }

        /// <summary>
        /// The pages' advanced options (additional connection parameters) reach the connection the
        /// logic opens, on the database and on the server alone.
        /// </summary>
        [Fact]
        public void AdditionalConnectionParametersReachTheConnection()
        {
            using (ImpersonateConnection connection = ImpersonateConnection.Impersonate(new ImpersonateConnectionInfo("sql01", "AuditDb1", null, null, "Connect Timeout=7")))
            {
                Assert.Equal(7, new System.Data.SqlClient.SqlConnectionStringBuilder(connection.ConnectionString).ConnectTimeout);
                Assert.Equal(7, new System.Data.SqlClient.SqlConnectionStringBuilder(connection.ServerConnectionString).ConnectTimeout);
            }
        }
    }
}
