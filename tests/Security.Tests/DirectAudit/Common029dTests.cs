using System;
using System.IO;
using System.Reflection;
using Xunit;
using Zalmevik.DirectAudit.Common.Wizards;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 029's create-script task: the add-audit-store-database summary page hands it the database
    /// name, a folder and its file name format, and it writes the setup script 031 generates.
    /// </summary>
    public class Common029dTests
    {
        private const string SETUP_SERVER = "Script1_AuditStore_Setup_Server_{0}_{1}_{2}{3}.sql";

        private static string CreateAuditStoreServerScriptFile(string database, string folder, bool isAwsRds)
        {
            MethodInfo method = typeof(CreateScriptTask).GetMethod("CreateAuditStoreServerScriptFile", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)method.Invoke(null, new object[] { database, folder, SETUP_SERVER, isAwsRds });
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "029d-" + Guid.NewGuid().ToString("N"));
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
    }
}
