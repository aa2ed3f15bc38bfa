using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using Xunit;
using Zalmevik.DirectControl.GroupPolicy;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.MMC;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.MMC;
using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.DirectControl.Interface;
using RegistryKey = Zalmevik.DirectControl.GroupPolicy.API.RegistryKey;

namespace Security.Tests.GroupPolicy
{
    /// <summary>
    /// Without the MMC host: what the snap-in does when the Computer and User configuration
    /// nodes expand (Loader over the built-in policies, an external plug-in folder and a template
    /// folder), when a policy's property pages are applied, and when templates are added.
    /// </summary>
    public class GroupPolicyEditorTests : IClassFixture<GroupPolicyEditorTests.GpInstall>
    {
        private const int GP_WRITE_ZALMEVIK_GP_ONLY = 2;
        private const string NS = "http://www.zalmevik.com/schemas/grouppolicy/template";

        internal static readonly string Template =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<zalmevikgp version=""$CgpVersion1"" xmlns=""" + NS + @""">
  <class type=""Machine"">
    <category title=""Test Settings"" keyname=""Software\Policies\Zalmevik\Test"">
      <policy title=""Test agent server"" valuename=""Enabled"" valuetype=""DWORD"">
        <valueon><actionvalue valuename=""Mode"" value=""1"" valuetype=""DWORD""/></valueon>
        <page>
          <edittext valuename=""Server"" text=""Server"" />
          <validation>
            <dotnetscript language=""C#"">
              <code><![CDATA[
public class Checks
{
    public static string[] IsHostName(string server)
    {
        return server != null && server.Contains(""."") ? new string[0] : new string[] { ""The server must be a host name: "" + server };
    }
}
]]></code>
            </dotnetscript>
            <method name=""Checks.IsHostName""><paramval valuename=""Server"" /></method>
          </validation>
        </page>
      </policy>
    </category>
  </class>
</zalmevikgp>
";

        private const string ExternalPlugin = @"
using System.Collections;
using Zalmevik.DirectControl.GroupPolicy.API;

[PolicyPlugin(PolicyClass.User, ""external-policy-1"")]
public class ExternalPolicy : IPolicy
{
    public string Id { get { return ""external-policy-1""; } }
    public string Title { get { return ""External policy""; } }
    public string PropertiesTitle { get { return null; } }
    public string[] Category { get { return new string[] { ""External Policies"" }; } }
    public string KeyName { get { return @""Software\Policies\Zalmevik\External""; } }
    public int SortIndex { get { return 0; } }
    public string LargeIcon { get { return null; } }
    public string SmallIcon { get { return null; } }
    public string HelpPage { get { return null; } }
    public string HelpPath { get { return null; } }
    public PolicyState GetState(RegistryKey regKey) { return PolicyState.NotConfigured; }
    public string GetSetting(RegistryKey regKey) { return string.Empty; }
    public IList GetPropertyPages() { return new ArrayList(); }
}
";

        static GroupPolicyEditorTests()
        {
            GpIsolation.Enabled = true;
        }

        /// <summary>
        /// The product key names the group policy install folder, whose "group policy\policy"
        /// folder holds the external plug-in DLLs; the value and the folder are put back after
        /// the class's tests.
        /// </summary>
        public sealed class GpInstall : IDisposable
        {
            private readonly string m_path = Path.Combine(Path.GetTempPath(), "gpinstall-" + Guid.NewGuid().ToString("N"));
            private readonly object m_saved;

            public GpInstall()
            {
                string pluginFolder = Path.Combine(m_path, "group policy", "policy");
                Directory.CreateDirectory(pluginFolder);
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zalmevik\Cloud"))
                {
                    m_saved = key.GetValue("GPInstallPath");
                    key.SetValue("GPInstallPath", m_path);
                }
                var parameters = new CompilerParameters { OutputAssembly = Path.Combine(pluginFolder, "ExternalPolicy.dll") };
                parameters.ReferencedAssemblies.Add("System.dll");
                parameters.ReferencedAssemblies.Add(typeof(IPolicy).Assembly.Location);
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, ExternalPlugin);
                if (results.Errors.HasErrors)
                {
                    throw new InvalidOperationException(string.Join("; ", results.Errors.Cast<CompilerError>().Select(e => e.ErrorText)));
                }
            }

            public void Dispose()
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zalmevik\Cloud"))
                {
                    if (m_saved == null)
                        key.DeleteValue("GPInstallPath", false);
                    else
                        key.SetValue("GPInstallPath", m_saved);
                }
                try { Directory.Delete(m_path, true); } catch (IOException) { }
            }
        }

        private static Loader LoadPolicies(GpoFolder gpo, string template = null)
        {
            Directory.CreateDirectory(Path.Combine(gpo.Root, "Ccadm"));
            File.WriteAllText(Path.Combine(gpo.Root, "Ccadm", "test.xml"), template ?? Template);
            var gpe = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);
            var loader = new Loader(gpe.GetFileSysPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_ROOT));
            loader.Load();
            return loader;
        }

        private static IEnumerable<IPolicy> AllPolicies(Category category)
        {
            return category.Policies.Concat(category.SubCategories.Values.SelectMany(AllPolicies));
        }

        private static Category Find(Category category, string title)
        {
            return category.SubCategories.Values.First(c => c.Title == title);
        }

        private static GpoFolder NewGpo()
        {
            var gpo = new GpoFolder();
            new ZalmevikPolicy(gpo.SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE), GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE).Save();
            new ZalmevikPolicy(gpo.SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER), GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER).Save();
            return gpo;
        }

        [Fact]
        public void LoaderBuildsTheConfigurationTreesFromPluginsAndTemplates()
        {
            using (var gpo = NewGpo())
            {
                Loader loader = LoadPolicies(gpo);

                // The built-in [PolicyPlugin] policies: the computer classes (Computer, Device,
                // ComputerRole, ...) under the computer configuration, the user ones under the user's.
                Assert.True(AllPolicies(loader.Machine).Count() > 200);
                Assert.Contains(AllPolicies(loader.Machine), p => p.GetType().Name == "VpnMode");
                Assert.Contains(AllPolicies(loader.Machine), p => p.GetType().Name == "AllowBluetooth");
                Assert.Contains(AllPolicies(loader.User), p => p.GetType().Name == "AllowCloudBackup");
                // The template folder of the GPO.
                Assert.Equal("Test agent server", Find(loader.Machine, "Test Settings").Policies.Single().Title);
                // The external plug-in folder.
                Assert.Equal("External policy", Find(loader.User, "External Policies").Policies.Single().Title);
            }
        }

        /// <summary>
        /// Plays the user answering the message boxes the code opens: closes every open form but
        /// the ones to keep.
        /// </summary>
        private static Timer DismissMessageBoxes(params Form[] keep)
        {
            var timer = new Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !keep.Contains(f) && !(f is Zalmevik.DirectControl.Util.UI.PropertySheet)).ToList())
                    form.Close();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Runs action once the modal property sheet is up, then closes it.
        /// </summary>
        private static void ShowAndRun(PropertyPages pages, Action action)
        {
            Exception error = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                timer.Stop();
                Timer dismiss = DismissMessageBoxes();
                try { action(); }
                catch (Exception e) { error = e; }
                finally { dismiss.Stop(); pages.Close(); }
            };
            timer.Start();
            pages.Show();
            if (error != null)
                throw new Exception("property page action failed", error);
        }

        private static T FindControl<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                var found = child as T;
                if (found != null && match(found))
                    return found;
                found = FindControl(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static bool Apply(GpoFolder gpo, TemplatePolicy policy, string server)
        {
            var gpe = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);
            RegistryKey root = gpe.GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE);
            var templatePage = (TemplatePage)policy.GetPropertyPages()[0];
            var policyPage = new PolicyPage(templatePage, policy, root.OpenSubKey(policy.KeyName, true), gpe);

            var pages = new PropertyPages(null);
            pages.Title = policy.Title;
            pages.AddPage(policyPage);
            bool applied = false;
            ShowAndRun(pages, () =>
            {
                FindControl<RadioButton>(policyPage, r => r.Name == "radEnabled").Checked = true;
                FindControl<TextBox>(templatePage, t => true).Text = server;
                applied = pages.PerformApply();
            });
            return applied;
        }

        [Fact]
        public void PolicyPageAppliesAValueThatZalmevikPolicyReadsBack()
        {
            using (var gpo = NewGpo())
            {
                var policy = (TemplatePolicy)Find(LoadPolicies(gpo).Machine, "Test Settings").Policies.Single();

                Assert.True(Apply(gpo, policy, "mdm.example.test"));

                var saved = new ZalmevikPolicy(gpo.SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE), GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE);
                saved.Load();
                RegistryKey key = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY)
                    .GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE)
                    .OpenSubKey(@"Software\Policies\Zalmevik\Test");
                Assert.Equal("mdm.example.test", key.GetValue("Server"));
                Assert.Equal(1, key.GetValue("Enabled"));
                Assert.Equal(1, key.GetValue("Mode"));
                Assert.Equal(PolicyState.Enabled, policy.GetState(new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY).GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE)));
            }
        }

        [Fact]
        public void TemplateScriptRefusesAValueAndNothingIsSaved()
        {
            using (var gpo = NewGpo())
            {
                var policy = (TemplatePolicy)Find(LoadPolicies(gpo).Machine, "Test Settings").Policies.Single();

                // The template's C# validation script (compiled by ScriptEngine) refuses a name
                // without a dot.
                Assert.False(Apply(gpo, policy, "localhost"));

                RegistryKey root = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY).GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE);
                Assert.Null(root.OpenSubKey(@"Software\Policies\Zalmevik\Test"));
            }
        }

        [Fact]
        public void TemplateScriptThatCompilesWithAWarningChecksTheValue()
        {
            using (var gpo = NewGpo())
            {
                // An unused local makes the compiler warn; the script still compiles.
                string template = Template.Replace("return server != null", "int unused; return server != null");
                var policy = (TemplatePolicy)Find(LoadPolicies(gpo, template).Machine, "Test Settings").Policies.Single();

                Assert.True(Apply(gpo, policy, "mdm.example.test"));
            }
        }

        [Fact]
        public void ScriptErrorDialogShowsNoCodeForAnErrorOutsideTheScripts()
        {
            Type type = typeof(TemplatePolicy).Assembly.GetType("Zalmevik.DirectControl.GroupPolicy.UI.ScriptErrorDialog");
            using (var dialog = (Form)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { "errors" }, null))
            {
                MethodInfo addError = type.GetMethod("AddError", BindingFlags.Instance | BindingFlags.NonPublic);
                addError.Invoke(dialog, new object[] { "CS1002", "; expected", 0, 1, 1 });
                type.GetMethod("AddCode", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { 0, "public class A {}" });
                // A compile error with no source file (a missing reference) has code id -1.
                addError.Invoke(dialog, new object[] { "CS0006", "Metadata file 'x.dll' could not be found", -1, 0, 0 });
                dialog.Show();

                // The user clicks the first row, then the second.
                ListView errors = FindControl<ListView>(dialog, l => true);
                errors.Items[0].Selected = true;
                errors.Items[0].Selected = false;
                errors.Items[1].Selected = true;

                Assert.Equal(string.Empty, FindControl<TextBox>(dialog, t => true).Text);
            }
        }

        [Theory]
        [InlineData("good.xml", true)]
        [InlineData("badclass.xml", false)]
        public void AddRemoveTemplatesCopiesOnlyTemplatesTheSchemaAccepts(string name, bool copied)
        {
            using (var gpo = NewGpo())
            {
                string templateFolder = Path.Combine(gpo.Root, "Ccadm");
                string source = Path.Combine(gpo.Root, name);
                Directory.CreateDirectory(templateFolder);
                File.WriteAllText(source, copied ? Template : Template.Replace(@"type=""Machine""", @"type=""Server"""));

                using (var dialog = new AddRemoveTemplateDialog(templateFolder, gpo.Root))
                {
                    Timer dismiss = null;
                    dialog.Shown += delegate
                    {
                        dismiss = DismissMessageBoxes(dialog);
                        // What the Add button does with the files picked in its file dialog.
                        typeof(AddRemoveTemplateDialog).GetMethod("AddFiles", BindingFlags.Instance | BindingFlags.NonPublic)
                            .Invoke(dialog, new object[] { new[] { source }, false });
                        FindControl<Button>(dialog, b => b.Name == "bnOK").PerformClick();
                        if (dialog.Visible)
                            dialog.Close();
                    };
                    dialog.ShowDialog();
                    dismiss.Stop();
                }

                Assert.Equal(copied, File.Exists(Path.Combine(templateFolder, name)));
            }
        }

        [Fact]
        public void AddRemoveTemplatesRefusesAFileThatIsNotWellFormedXml()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "policies");
            using (var dialog = new AddRemoveTemplateDialog(Path.GetTempPath(), Path.GetTempPath()))
            {
                Assert.False((bool)typeof(AddRemoveTemplateDialog).GetMethod("ValidateTemplate", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(dialog, new object[] { file, new System.Xml.Schema.XmlSchema() }));
            }
            File.Delete(file);
        }

        [Fact]
        public void PrefixListKeepsEncryptedDataHoldingTheKeyValueSeparator()
        {
            var node = new System.Xml.XmlDocument();
            node.LoadXml("<listbox separator=\";\" keyvalueseparator=\"=\"/>");
            Type type = typeof(AddRemoveTemplateDialog).Assembly.GetType("Zalmevik.DirectControl.GroupPolicy.UI.PageListBox");
            object box = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            type.BaseType.GetField("m_node", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(box, node.DocumentElement);
            var values = (Dictionary<string, string>)type.GetMethod("ExtractValueWithEncryptedData", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(box, new object[] { "EncryptedData=QUJD==" });
            Assert.Equal("QUJD==", values["EncryptedData"]);
        }

        /// <summary>
        /// Toggling an item of a boolean list with the space key or a click on the item already
        /// selected tells the policy page that it changed, so the edit is applied.
        /// </summary>
        [Fact]
        public void BooleanListItemToggledInPlaceMarksThePageChanged()
        {
            using (var panel = new PluginBooleanListPanel(new[] { "Bluetooth", "Network" }))
            {
                var items = FindControl<CheckedListBox>(panel, c => true);
                items.SelectedIndex = 0;
                int changes = 0;
                typeof(PluginEnablePanel).GetEvent("Changed", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetAddMethod(true).Invoke(panel, new object[] { new EventHandler((s, e) => changes++) });
                items.SetItemChecked(0, false);
                Assert.Equal(1, changes);
            }
        }

        /// <summary>
        /// Switching a calendar account to advanced mode builds its principal URL from the user
        /// name with the {USERNAME} placeholder left as it is.
        /// </summary>
        [Fact]
        public void AdvancedModeKeepsTheUserNamePlaceholderInThePrincipalUrl()
        {
            using (var dialog = new AccountProfileDialog("Calendar") { GetListItems = Enumerable.Empty<ListViewItem> })
            {
                dialog.LoadData(string.Empty);
                FindControl<TextBox>(dialog, t => t.Name == "m_host").Text = "mail.example.test";
                FindControl<TextBox>(dialog, t => t.Name == "m_username").Text = "{USERNAME}";
                typeof(AccountProfileDialog).GetMethod("m_advanced_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(dialog, new object[] { dialog, EventArgs.Empty });
                Assert.Equal("https://mail.example.test:443/{USERNAME}", FindControl<TextBox>(dialog, t => t.Name == "m_principalURL").Text);
            }
        }

        /// <summary>
        /// The console's result pane: keeps the rows a node inserts, in order.
        /// </summary>
        private class ResultPane : IResultData
        {
            public readonly List<RESULTDATAITEM> Rows = new List<RESULTDATAITEM>();

            public void InsertItem(ref RESULTDATAITEM item) { item.itemID = new IntPtr(Rows.Count + 1); Rows.Add(item); }
            public void DeleteItem(IntPtr itemID, int nCol) { }
            public int FindItemByLParam(IntPtr lParam, out IntPtr pItemID)
            {
                int i = Rows.FindIndex(r => r.lParam == lParam);
                pItemID = i < 0 ? IntPtr.Zero : Rows[i].itemID;
                return i < 0 ? 1 : 0;
            }
            public void DeleteAllRsltItems() { Rows.Clear(); }
            public void SetItem(ref RESULTDATAITEM item) { }
            public int GetItem(ref RESULTDATAITEM item)
            {
                if (item.nIndex < 0 || item.nIndex >= Rows.Count)
                    return 1;
                item.lParam = Rows[item.nIndex].lParam;
                item.bScopeItem = false;
                return 0;
            }
            public void GetNextItem(ref RESULTDATAITEM item) { }
            public void ModifyItemState(int nIndex, IntPtr itemID, uint uAdd, uint uRemove) { }
            public void ModifyViewStyle(int add, int remove) { }
            public void SetViewMode(int lViewMode) { }
            public void GetViewMode(out int lViewMode) { lViewMode = 0; }
            public void UpdateItem(IntPtr itemID) { }
            public void Sort(int nColumn, uint dwSortOptions, IntPtr lUserParam) { }
            public void SetDescBarText(string DescText) { }
            public void SetItemCount(int nItemCount, MMCLV dwOptions) { }
        }

        /// <summary>
        /// What the GP editor does when it opens the snap-in: the Computer and User configuration
        /// nodes get their settings nodes (what Notify does on MMCN_EXPANDSYNC once it has read the
        /// node type, which needs user32), which expand into their category nodes.
        /// </summary>
        private static BaseNode[] OpenSettingsNodes(GpoFolder gpo, Form consoleWindow)
        {
            Directory.CreateDirectory(Path.Combine(gpo.Root, "Ccadm"));
            File.WriteAllText(Path.Combine(gpo.Root, "Ccadm", "test.xml"), Template);
            var snapin = new GroupPolicyMmcSnapin();
            // The console window the snap-in's dialogs are owned by.
            consoleWindow.Controls.Add(snapin);
            consoleWindow.Show();
            var gpe = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY);
            MethodInfo createSettingsNode = typeof(GroupPolicyMmcSnapin).GetMethod("CreateSettingsNode", BindingFlags.Instance | BindingFlags.NonPublic);
            var computer = new BaseNode(snapin, string.Empty) { Guid = GroupPolicyMmcSnapin.COMPUTER_CONFIGURATION };
            var user = new BaseNode(snapin, string.Empty) { Guid = GroupPolicyMmcSnapin.USER_CONFIGURATION };
            createSettingsNode.Invoke(snapin, new object[] { computer, gpe });
            createSettingsNode.Invoke(snapin, new object[] { user, gpe });

            BaseNode machineRoot = computer.Children.Single();
            BaseNode userRoot = user.Children.Single();
            machineRoot.OnExpand();
            userRoot.OnExpand();
            return new[] { machineRoot, userRoot };
        }

        /// <summary>
        /// Selects a result item, runs Properties on it, lets edit change the open property sheet
        /// and applies it; returns whether the apply succeeded.
        /// </summary>
        private static bool ApplyFromResultPane(BaseNode root, CustomReportNode node, CustomReportNode.ResultItem item, Action<Form> edit)
        {
            var pages = (PropertyPages)root.GetType().GetProperty("PropertyPages").GetValue(root, null);
            bool applied = false;
            Exception error = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                if (!pages.Showing)
                    return;
                timer.Stop();
                Form sheet = Application.OpenForms.Cast<Form>().Last();
                try
                {
                    edit(sheet);
                    applied = pages.PerformApply();
                }
                catch (Exception e) { error = e; }
                finally { pages.Close(); }
            };
            timer.Start();
            node.ResultSelect(item);
            node.Command(0);
            Assert.Null(error);
            return applied;
        }

        /// <summary>
        /// As the GP editor drives the snap-in: the configuration nodes expand, the category
        /// nodes expand, Properties opens the policy's pages, a value is changed and applied.
        /// </summary>
        [Fact]
        public void SnapinExpandsTheConfigurationNodesAndSavesAPolicyFromItsPropertyPages()
        {
            using (var gpo = NewGpo())
            using (var consoleWindow = new Form())
            {
                BaseNode[] roots = OpenSettingsNodes(gpo, consoleWindow);
                BaseNode machineRoot = roots[0];
                Assert.Equal("Zalmevik Cloud Management Group Policy Settings", machineRoot.DisplayName);
                Assert.Contains(roots[1].Children, n => n.DisplayName == "External Policies");

                var testNode = (CustomReportNode)machineRoot.Children.Single(n => n.DisplayName == "Test Settings");
                var pane = new ResultPane();
                testNode.ResultData = pane;
                testNode.OnExpand();
                CustomReportNode.ResultItem item = testNode.GetResultItem(pane.Rows.Single().lParam);
                Assert.Equal("Test agent server", item.GetColumn(new CustomReportNode.Column(0, "Policy", 0, 350, 0)));

                Assert.True(ApplyFromResultPane(machineRoot, testNode, item, sheet =>
                {
                    FindControl<RadioButton>(sheet, r => r.Name == "radEnabled").Checked = true;
                    FindControl<TextBox>(sheet, t => t.Visible).Text = "mdm.example.test";
                }));

                var saved = new ZalmevikPolicy(gpo.SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE), GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE);
                saved.Load();
                Assert.True(File.Exists(Path.Combine(gpo.SectionPath(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE), "Zalmevik.gp")));
                RegistryKey key = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY)
                    .GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE)
                    .OpenSubKey(@"Software\Policies\Zalmevik\Test");
                Assert.Equal("mdm.example.test", key.GetValue("Server"));
                Assert.Equal(1, key.GetValue("Enabled"));
            }
        }

        /// <summary>
        /// Every category node of both configurations expands and lists its policies (those whose
        /// policies name an icon load it into the result pane's image list), and a policy of an
        /// iconed category, Quavilor Safe's VPN "allow only secure connections", opens and applies.
        /// </summary>
        [Fact]
        public void EveryCategoryListsItsPoliciesAndAnIconedPolicyApplies()
        {
            using (var gpo = NewGpo())
            using (var consoleWindow = new Form())
            {
                BaseNode[] roots = OpenSettingsNodes(gpo, consoleWindow);
                var panes = new Dictionary<BaseNode, ResultPane>();
                Action<BaseNode> expandAll = null;
                expandAll = parent =>
                {
                    foreach (CustomReportNode node in parent.Children.ToList())
                    {
                        panes[node] = new ResultPane();
                        node.ResultData = panes[node];
                        node.OnExpand();
                        expandAll(node);
                    }
                };
                expandAll(roots[0]);
                int machineRows = panes.Values.Sum(p => p.Rows.Count);
                expandAll(roots[1]);

                Loader loader = LoadPolicies(gpo);
                Assert.Equal(AllPolicies(loader.Machine).Count(), machineRows);
                Assert.Equal(AllPolicies(loader.Machine).Concat(AllPolicies(loader.User)).Count(), panes.Values.Sum(p => p.Rows.Count));

                var vpnNode = (CustomReportNode)roots[0].Children.Single(n => n.DisplayName == "POLICY_CATEGORY_QUAVILOR_SAFE")
                    .Children.Single(n => n.DisplayName == "POLICY_CATEGORY_VPN");
                CustomReportNode.ResultItem item = panes[vpnNode].Rows.Select(r => vpnNode.GetResultItem(r.lParam))
                    .Single(i => i.GetColumn(new CustomReportNode.Column(0, "Policy", 0, 350, 0)) == "POLICY_VPN_SAFE_AllowOnlySecureConnections_TITLE");
                Assert.True(ApplyFromResultPane(roots[0], vpnNode, item, sheet =>
                {
                    FindControl<RadioButton>(sheet, r => r.Name == "m_enabled").Checked = true;
                    FindControl<System.Windows.Forms.CheckBox>(sheet, c => c.Name == "m_value").Checked = false;
                }));

                RegistryKey key = new GpeInformation(gpo, GP_WRITE_ZALMEVIK_GP_ONLY)
                    .GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE)
                    .OpenSubKey(@"Software\Policies\Zalmevik\QuavilorSafeSettings\VPNPolicy");
                Assert.Equal(0, key.GetValue("AllowOnlySecureConnections"));
            }
        }
    }
}
