using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using RegistryKey = Zalmevik.DirectControl.GroupPolicy.API.RegistryKey;
using Xunit;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Interface;

namespace Security.Tests.GroupPolicy
{
    /// <summary>
    /// Plays the group policy editor's part: hands GpeInformation a GPO folder on disk
    /// (Machine and User sections) and records PolicyChanged calls.
    /// </summary>
    internal class GpoFolder : IGPEInformation, IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "gpo-" + Guid.NewGuid().ToString("N"));
        public int PolicyChangedCalls;

        public GpoFolder()
        {
            Directory.CreateDirectory(SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE));
            Directory.CreateDirectory(SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER));
        }

        public string SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            switch (section)
            {
                case GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE: return Path.Combine(Root, "Machine");
                case GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER: return Path.Combine(Root, "User");
                default: return Root;
            }
        }

        public void GetName(StringBuilder pszName, int cchMaxLength) { pszName.Append("Test GPO"); }
        public void GetDisplayName(StringBuilder pszName, int cchMaxLength) { pszName.Append("Test GPO"); }
        public void GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS dwSection, out uint hKey) { hKey = 0; }
        public void GetDSPath(GROUP_POLICY_OBJECT_SECTION_FLAGS dwSection, StringBuilder pszPath, int cchMaxPath)
        {
            pszPath.Append("LDAP://CN=Machine,CN={31B2F340-016D-11D2-945F-00C04FB984F9},CN=Policies,CN=System,DC=example,DC=test");
        }
        public void GetFileSysPath(int dwSection, StringBuilder pszPath, int cchMaxPath)
        {
            pszPath.Append(SectionPath((GROUP_POLICY_OBJECT_SECTION_FLAGS)dwSection));
        }
        public void GetOptions(out uint dwOptions) { dwOptions = 0; }
        public void GetType(out int gpoType) { gpoType = 0; }
        public void GetHint(out int gpHint) { gpHint = 0; }
        public void PolicyChanged(bool bMachine, bool bAdd, Guid pGuidExtension, Guid pGuidSnapin) { PolicyChangedCalls++; }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    public class ZalmevikPolicyTests
    {
        private const int GP_WRITE_ZALMEVIK_GP_ONLY = 2;
        private const string KEY = @"Software\Policies\Zalmevik\Mobile";
        private static readonly GROUP_POLICY_OBJECT_SECTION_FLAGS Machine = GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE;
        private static readonly GROUP_POLICY_OBJECT_SECTION_FLAGS User = GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER;

        static ZalmevikPolicyTests()
        {
            GpIsolation.Enabled = true;
        }

        private static void CreatePolicyFiles(GpoFolder gpo)
        {
            new ZalmevikPolicy(gpo.SectionPath(Machine), Machine).Save();
            new ZalmevikPolicy(gpo.SectionPath(User), User).Save();
        }

        [Fact]
        public void SettingSavedThroughGpeInformationIsReadBackByLoad()
        {
            using (var gpo = new GpoFolder())
            {
                CreatePolicyFiles(gpo);

                var gpe = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);
                RegistryKey key = gpe.GetRegistryKey(Machine).CreateSubKey(KEY);
                key.SetValue("Enabled", 1);
                key.SetValue("Server", "mdm.example.test");
                key.SetValue("Domains", new[] { "a.test", "b.test" }, RegistryValueKind.MultiString);
                key.SetValue("Blob", new byte[] { 1, 2, 3 }, RegistryValueKind.Binary);
                key.SetValue("Big", 1L << 40, RegistryValueKind.QWord);
                gpe.PolicyChanged(true, Guid.NewGuid(), Guid.NewGuid());

                string file = Path.Combine(gpo.SectionPath(Machine), "Zalmevik.gp");
                byte[] bytes = File.ReadAllBytes(file);
                Assert.Equal("DCGP", Encoding.ASCII.GetString(bytes, 0, 4));
                // The store-only write mode leaves the editor's registry policy alone.
                Assert.Equal(0, gpo.PolicyChangedCalls);

                // A second editor session loads Zalmevik.gp through ZalmevikPolicy.Load.
                var reread = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);
                RegistryKey readKey = reread.GetRegistryKey(Machine).OpenSubKey(KEY);
                Assert.Equal(1, readKey.GetValue("Enabled"));
                Assert.Equal(RegistryValueKind.DWord, readKey.GetValueKind("Enabled"));
                Assert.Equal("mdm.example.test", readKey.GetValue("Server"));
                Assert.Equal(new[] { "a.test", "b.test" }, (string[])readKey.GetValue("Domains"));
                Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])readKey.GetValue("Blob"));
                Assert.Equal(1L << 40, readKey.GetValue("Big"));
                // The user section has its own file and does not see machine settings.
                Assert.Null(reread.GetRegistryKey(User).OpenSubKey(KEY));
            }
        }

        [Fact]
        public void SaveKeepsValuesAnotherEditorSavedAndDropsDeletedOnes()
        {
            using (var gpo = new GpoFolder())
            {
                CreatePolicyFiles(gpo);
                var first = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);
                var second = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);

                RegistryKey key = first.GetRegistryKey(Machine).CreateSubKey(KEY);
                key.SetValue("One", 1);
                key.SetValue("Gone", "x");
                first.PolicyChanged(true, Guid.Empty, Guid.Empty);

                // The second session never saw "One"; saving its own change must not drop it.
                second.GetRegistryKey(Machine).CreateSubKey(KEY).SetValue("Two", 2);
                second.PolicyChanged(true, Guid.Empty, Guid.Empty);

                // Saving rebuilds the cached tree, so the key is opened again, as the snap-in does.
                first.GetRegistryKey(Machine).OpenSubKey(KEY, true).DeleteValue("Gone");
                first.PolicyChanged(true, Guid.Empty, Guid.Empty);

                var reread = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY).GetRegistryKey(Machine).OpenSubKey(KEY);
                Assert.Equal(1, reread.GetValue("One"));
                Assert.Equal(2, reread.GetValue("Two"));
                Assert.Null(reread.GetValue("Gone"));
                Assert.Equal(new[] { "One", "Two" }, reread.GetValueNames());
            }
        }

        // A file from another editor holds an expandable string, a kind this editor does not read.
        [Fact]
        public void SavingKeepsTheFileReadableAfterAValueOfAnotherKind()
        {
            using (var gpo = new GpoFolder())
            {
                CreatePolicyFiles(gpo);
                var w = new BinaryWriter(File.Create(Path.Combine(gpo.SectionPath(Machine), "Zalmevik.gp")), Encoding.UTF8);
                w.Write(0x50474344u); w.Write(1u);
                w.Write(("[" + KEY + "\0;Path\0;").ToCharArray()); w.Write((int)RegistryValueKind.ExpandString); w.Write(';'); w.Write(7); w.Write((";%TEMP%\0]").ToCharArray());
                w.Write(("[" + KEY + "\0;Enabled\0;").ToCharArray()); w.Write((int)RegistryValueKind.DWord); w.Write(';'); w.Write(4); w.Write(';'); w.Write(1); w.Write(']');
                w.Close();

                var gpe = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);
                gpe.GetRegistryKey(Machine).CreateSubKey(KEY).SetValue("Server", "mdm.example.test");
                gpe.PolicyChanged(true, Guid.Empty, Guid.Empty);

                var reread = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY).GetRegistryKey(Machine).OpenSubKey(KEY);
                Assert.Equal(1, reread.GetValue("Enabled"));
                Assert.Equal("mdm.example.test", reread.GetValue("Server"));
            }
        }

        [Theory]
        [InlineData(new byte[] { (byte)'X', (byte)'X', (byte)'X', (byte)'X', 1, 0, 0, 0 }, "InvalidPolicyFileFormat")]
        [InlineData(new byte[] { (byte)'D', (byte)'C', (byte)'G', (byte)'P', 2, 0, 0, 0 }, "InvalidPolicyFileVersion")]
        [InlineData(new byte[] { (byte)'D', (byte)'C', (byte)'G' }, "InvalidPolicyFileFormat")]
        [InlineData(new byte[] { (byte)'D', (byte)'C', (byte)'G', (byte)'P', 1, 0, 0, 0, (byte)'[', (byte)'K', 0, (byte)';' }, "InvalidPolicyFileFormat")]
        public void LoadRefusesAFileThatIsNotAPolicyFile(byte[] content, string message)
        {
            using (var gpo = new GpoFolder())
            {
                File.WriteAllBytes(Path.Combine(gpo.SectionPath(Machine), "Zalmevik.gp"), content);
                var policy = new ZalmevikPolicy(gpo.SectionPath(Machine), Machine);

                var ex = Assert.Throws<BadFormatException>(() => policy.Load());
                Assert.Equal(Strings.Get(message), ex.Message);
                Assert.False(string.IsNullOrEmpty(ex.Message));
            }
        }

        [Fact]
        public void MigrateRefusesWhenThePolicyFileExistsUnlessForced()
        {
            using (var gpo = new GpoFolder())
            {
                CreatePolicyFiles(gpo);
                var policy = new ZalmevikPolicy(gpo.SectionPath(Machine), Machine);

                var ex = Assert.Throws<AlreadyExistsException>(
                    () => policy.Migrate("LDAP://example.test", gpo.SectionPath(Machine), 0, false));
                Assert.Equal(Strings.Get("ErrorPolicyAlreadyMigrated"), ex.Message);
            }
        }
    }
}
