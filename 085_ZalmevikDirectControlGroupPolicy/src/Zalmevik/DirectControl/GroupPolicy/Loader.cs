/*
 * Builds two category trees, user and machine, from two sources: classes in assemblies that
 * implement IPolicy and carry PolicyPluginAttribute, and XML template files validated against a
 * schema embedded in the assembly. Load reads plugins first, so the ids they record in m_pluginIds
 * can hide template policies that carry the same pluginid, and so plugin policies win title
 * clashes in Category.AddPolicy. Reload clears those ids and all policies, loads again, then
 * prunes categories left empty. Template parsing walks zalmevikgp, then class, then nested
 * category, then policy elements. It collects policies into per-class user and machine lists
 * before adding them to the trees. Script holds the CDATA code of template scripts, grouped by
 * their language attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Zalmevik.Dravonex.Core;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.Cloud.Mobile.ProxyClient;
using MessageBox = Zalmevik.DirectControl.Util.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy
{
    /// <summary>
    /// This class responsible to load templates or plugins.
    /// </summary>
    public class Loader
    {
        /// <summary>
        /// Relative to Paths.GPInsatllPath; every *.dll found here is scanned for policy plugins.
        /// </summary>
        private const string POLICY_FOLDER = @"group policy\policy";
        /// <summary>
        /// A subfolder of the path passed to the constructor, created there when it does not exist.
        /// </summary>
        private const string SYSVOL_ADM_FOLDER = @"Ccadm"; // Located in system volume folder.
        private const string INSTALLED_ADM_FOLDER = @"Templates"; // Installing folder.
        private const string USER_ADM_FOLDER = @"Zalmevik\GpoeExtension\Templates"; // Located in application data folder.
        /// <summary>
        /// Bound to the schema's target namespace in LoadFromTemplates, so that XPath names built
        /// by AddPrefix, such as "n:policy", resolve.
        /// </summary>
        private const string PREFIX = "n";

        /// <summary>
        /// Filled from PolicyPluginAttribute.Id while plugins load and read while templates are
        /// parsed; only Reload clears it.
        /// </summary>
        private List<string> m_pluginIds = new List<string>();

        private Category m_user;
        private Category m_machine;
        /// <summary>
        /// Kept so the deprecation and expiry checks can look under the same root the templates
        /// came from.
        /// </summary>
        private string m_templateRootPath;
        private string m_templatePath;
        private string m_policyPath;

        public Loader(string path)
        {
            // Calling the constructor also creates the template folder, through GetTemplatePath.
            AutoUpdateNotify.Show();

            m_templateRootPath = path;
            m_templatePath = GetTemplatePath(path);

            string gpPath = Paths.GPInsatllPath;
            // With no install path, m_policyPath stays null and LoadPluginPolicy scans only the
            // executing assembly.
            if (!string.IsNullOrEmpty(gpPath))
            {
                m_policyPath = Path.Combine(gpPath, POLICY_FOLDER);
            }

            m_user = new Category("user");
            m_machine = new Category("machine");
        }

        /// <summary>
        /// User policies.
        /// </summary>
        public Category User
        {
            get
            {
                return m_user;
            }
        }

        /// <summary>
        /// Machine policies.
        /// </summary>
        public Category Machine
        {
            get
            {
                return m_machine;
            }
        }

        public string TemplatePath
        {
            get
            {
                return m_templatePath;
            }
        }

        public string PolicyPath
        {
            get
            {
                return m_policyPath;
            }
        }

        /// <summary>
        /// Load plugins and templates.
        /// </summary>
        public void Load()
        {
            // Order matters: plugin ids must be in m_pluginIds before templates are filtered, and
            // plugin policies must reach the categories first to win title clashes.
            LoadFromPlugins();
            LoadFromTemplates();
        }

        /// <summary>
        /// Remove & Load. Used when set defaults or remove templates.
        /// </summary>
        public void Reload()
        {
            // The ids are reset so Load refills them only from plugins that still load.
            m_pluginIds.Clear();

            // ClearPolicy keeps the category nodes; the pruning after Load removes the ones no
            // source filled again.
            m_user.ClearPolicy();
            m_machine.ClearPolicy();

            Load();

            m_user.RemoveEmptySubCategroies();
            m_machine.RemoveEmptySubCategroies();
        }

        private void AddPolicies(List<IPolicy> policies, Category category)
        {
            // foreach policy.
            foreach (IPolicy policy in policies)
            {
                AddPolicy(policy, category);
            }
        }

        /// <summary>
        /// Descends one level per title from the root passed in, creating nodes as needed; Category
        /// {"Network","Proxy"} under m_user puts the policy in user/Network/Proxy.
        /// </summary>
        private void AddPolicy(IPolicy policy, Category category)
        {
            foreach (string title in policy.Category)
            {
                category = category.AddSubCategory(title);
            }
            category.AddPolicy(policy);
        }

        #region Template Files

        /// <summary>
        /// Get the template folder under the given path, creating it if missing.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string GetTemplatePath( string path)
        {
            // Folders are always created here, even when the caller only wants to read templates.
            path = Path.Combine(path, SYSVOL_ADM_FOLDER);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Yields up to three folders in a fixed order: system volume, user application data, then
        /// the Templates folder next to the executing assembly. Policy lists keep the first title
        /// they see, so earlier folders win clashes between files.
        /// </summary>
        private IEnumerable<DirectoryInfo> GetTemplateDirectories()
        {
            // System volume templates.
            if (!string.IsNullOrEmpty(m_templatePath) && Directory.Exists(m_templatePath))
            {
                yield return new DirectoryInfo(m_templatePath);
            }

            // User templates.
            string userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), USER_ADM_FOLDER);
            if (Directory.Exists(userPath))
            {
                yield return new DirectoryInfo(userPath);
            }

            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // GetDirectoryName can return null for a root path, and this check prevents
            // Path.Combine from receiving it.
            string installPath = directory == null ? null : Path.Combine(directory, INSTALLED_ADM_FOLDER);
            if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
            {
                yield return new DirectoryInfo(installPath);
            }
        }

        private IEnumerable<FileInfo> GetTemplateFiles()
        {
            foreach (DirectoryInfo folder in GetTemplateDirectories())
            {
                // GetFiles with a pattern searches only the top folder, so templates in subfolders
                // are not read.
                FileInfo[] admFiles = folder.GetFiles("*.xml");
                foreach (FileInfo admFile in admFiles)
                {
                    yield return admFile;
                }
            }
        }

        #endregion

        #region Parse xml templates.

        /// <summary>
        /// Shared between ValidationCallBack and the template loop: reset to true per file and set
        /// false on any validation error.
        /// </summary>
        bool m_valid = false;

        private void LoadFromTemplates()
        {
            List<IPolicy> userPolicy = new List<IPolicy>();
            List<IPolicy> machinePolicy = new List<IPolicy>();
            // The schema is read once and reused for every template file.
            XmlSchema schema = XmlSchema.Read(
                                    System.Xml.XmlReader.Create(
                                        Assembly.GetExecutingAssembly().GetManifestResourceStream(
                                                            @"Zalmevik.DirectControl.GroupPolicy.UI.Schema.Schema.xsd")),
                                                            ValidationCallBack);

            IEnumerable<FileInfo> templates = GetTemplateFiles();
            foreach (FileInfo template in templates)
            {
                try
                {
                    // Load through schema.
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    readerSettings.ValidationType = ValidationType.Schema;
                    readerSettings.Schemas.Add(schema);
                    readerSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                    // The first pass streams the file through the validating reader; the empty
                    // loop stops at the end or once a validation error clears m_valid.
                    XmlReader reader = XmlReader.Create(template.FullName, readerSettings);
                    m_valid = true;
                    while (reader.Read() && m_valid)
                    {
                    }
                    // The reader is closed before the same file is loaded a second time into a
                    // DOM.
                    reader.Close();

                    // Compatible with older version.
                    if (m_valid)
                    {
                        // The second pass loads the file into a DOM for XPath queries and
                        // validates it again; an error here skips the file.
                        XmlDocument xmldoc = SecureXml.CreateBlankXmlDocument();
                        xmldoc.Load(template.FullName);
                        XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xmldoc.NameTable);
                        xmlnsManager.AddNamespace(PREFIX, schema.TargetNamespace);
                        xmldoc.Schemas.Add(schema);
                        xmldoc.Validate(ValidationCallBack);

                        if (!m_valid)
                        {
                            continue;
                        }

                        // "//" finds zalmevikgp elements at any depth in the document.
                        XmlNodeList gpNodes = xmldoc.SelectNodes("//" + AddPrefix("zalmevikgp"), xmlnsManager);
                        foreach (XmlElement gpNode in gpNodes)
                        {
                            // One Script per zalmevikgp element, shared by every policy created
                            // under it, so scripts in one group do not leak into another.
                            Script commonScript = new Script();

                            XmlNodeList commonScriptNodes = gpNode.SelectNodes(AddPrefix("dotnetscript"), xmlnsManager);
                            foreach (XmlElement commonScriptNode in commonScriptNodes)
                            {
                                commonScript.AddDotNetScript(commonScriptNode, xmlnsManager);
                            }

                            XmlNodeList classNodes = gpNode.SelectNodes(AddPrefix("class"), xmlnsManager);
                            foreach (XmlElement classNode in classNodes)
                            {
                                // Each class starts with an empty title path, so its top
                                // categories sit directly under the user or machine root.
                                ReadFromClass(classNode, xmlnsManager, userPolicy, machinePolicy, commonScript);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing file only produces a warning; policies already collected from it
                    // and from earlier files are kept, and the loop moves on.
                    MessageBox.ShowWarning(Strings.Get("ErrorLoadXml", template.Name), ex);
                }
            }

            // Policies reach the trees only after every file has been parsed.
            AddPolicies(userPolicy, m_user);
            AddPolicies(machinePolicy, m_machine);
        }

        private void ReadFromClass(XmlElement node, XmlNamespaceManager nsmgr, List<IPolicy> userPolicy, List<IPolicy> machinePolicy, Script commonScript)
        {
            // Got policy class.
            string value = node.GetAttribute("type");
            // The type attribute picks which of the two lists receive this class's policies in
            // ReadFromCategory.
            PolicyClass policyType = SchemaType.GetPolicyClass(value);

            // Get policies.
            List<string> titles = new List<string>();
            XmlNodeList categoryNodes = node.SelectNodes(AddPrefix("category"), nsmgr);
            foreach (XmlElement categoryNode in categoryNodes)
            {
                ReadFromCategory(
                    categoryNode,
                    nsmgr,
                    titles,
                    userPolicy,
                    machinePolicy,
                    policyType,
                    commonScript);
            }
        }

        private void ReadFromCategory(
            XmlElement node,
            XmlNamespaceManager nsmgr,
            List<string> titles,
            List<IPolicy> userPolicy,
            List<IPolicy> machinePolicy,
            PolicyClass type,
            Script commonScript)
        {
            // A copy is made so siblings don't share paths: under category A, children B and C get
            // [A,B] and [A,C], not [A,B,C].
            List<string> categoryTitles = new List<string>(titles);

            string title = GetTitleAttribute(node, nsmgr);
            categoryTitles.Add(title);

            // This keyname is inherited by policies and subcategories that have none of their own.
            string keyName = GetKeyNameAttribute(node, nsmgr);

            XmlNodeList policyNodes = node.SelectNodes(AddPrefix("policy"), nsmgr);
            foreach (XmlElement policyNode in policyNodes)
            {
                // If has duplicated plugin policies based on pluginid? No
                if (!XmlConvert.ToBoolean(policyNode.GetAttribute("forceshow")))
                {
                    string pluginId = policyNode.GetAttribute("pluginid");
                    if (pluginId != null && pluginId.Length > 0 && m_pluginIds.Contains(pluginId))
                    {
                        // Same templates and plugin policy, hide the templates.
                        continue;
                    }
                }

                // The inherited keyname is written into the policy element so TemplatePolicy finds
                // it; a policy with no keyname and no inherited one is reported and skipped.
                if (GetKeyNameAttribute(policyNode, nsmgr).Length == 0)
                {
                    if (keyName.Length > 0)
                    {
                        policyNode.SetAttribute("keyname", keyName);
                    }
                    else
                    {
                        MessageBox.ShowWarning(Strings.Get("MissingKeyName", GetTitleAttribute(policyNode, nsmgr)));
                        continue;
                    }
                }

                TemplatePolicy policy = null;
                switch (type)
                {
                    // Both creates two separate instances from the same element, one for the user
                    // list and one for the machine list. In each list the first policy with a
                    // given title is kept and later ones are dropped.
                    case PolicyClass.Both:
                        policy = new TemplatePolicy(policyNode, nsmgr, categoryTitles.ToArray(), commonScript);
                        if (!userPolicy.Any(p => p.Title == policy.Title))
                        {
                            userPolicy.Add(policy);
                        }

                        policy = new TemplatePolicy(policyNode, nsmgr, categoryTitles.ToArray(), commonScript);
                        if (!machinePolicy.Any(p => p.Title == policy.Title))
                        {
                            machinePolicy.Add(policy);
                        }
                        break;
                    case PolicyClass.Machine:
                        policy = new TemplatePolicy(policyNode, nsmgr, categoryTitles.ToArray(), commonScript);
                        if (!machinePolicy.Any(p => p.Title == policy.Title))
                        {
                            machinePolicy.Add(policy);
                        }
                        break;
                    case PolicyClass.User:
                        policy = new TemplatePolicy(policyNode, nsmgr, categoryTitles.ToArray(), commonScript);
                        if (!userPolicy.Any(p => p.Title == policy.Title))
                        {
                            userPolicy.Add(policy);
                        }
                        break;
                }
            }

            // Subcategories are read after this category's own policies and share the same lists
            // and class type.
            XmlNodeList categoryNodes = node.SelectNodes(AddPrefix("category"), nsmgr);
            foreach (XmlElement categoryNode in categoryNodes)
            {
                if (GetKeyNameAttribute(categoryNode, nsmgr).Length == 0)
                {
                    // An empty keyName is also written here, which leaves the child with no
                    // inherited keyname.
                    categoryNode.SetAttribute("keyname", keyName);
                }

                ReadFromCategory(
                    categoryNode,
                    nsmgr,
                    categoryTitles,
                    userPolicy,
                    machinePolicy,
                    type,
                    commonScript);
            }
        }

        /// <summary>
        /// Used by both validation passes: it logs and shows a warning for each reported error,
        /// then clears m_valid so the caller abandons the file.
        /// </summary>
        private void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            Zalmevik.DirectControl.Util.Trace.Warning(Strings.Get("ValidationError", e.Exception.SourceUri, e.Exception.LineNumber, e.Exception.LinePosition, e.Exception.Message), e.Exception);
            MessageBox.ShowWarning(string.Format(Strings.Get("PromptIncompatibleTemplate"), e.Exception.SourceUri));
            m_valid = false;
        }

        #endregion

        #region Load policy plugins.

        /// <summary>
        /// Plugin policies are gathered into lists first and added to the trees in one step, as
        /// templates are.
        /// </summary>
        private void LoadFromPlugins()
        {
            List<IPolicy> userPolicy = new List<IPolicy>();
            List<IPolicy> machinePolicy = new List<IPolicy>();

            LoadPluginPolicy(userPolicy, machinePolicy);
            AddPolicies(userPolicy, m_user);
            AddPolicies(machinePolicy, m_machine);
        }

        /// <summary>
        /// Load policy plugin enable/disable policy. 
        /// </summary>
        private void LoadPluginPolicy(List<IPolicy> userPolicy, List<IPolicy> machinePolicy)
        {
            // Load builtin policies.
            Assembly runningAssembly = Assembly.GetExecutingAssembly();
            // The executing assembly is scanned first, so its built-in policies come before those
            // from external DLLs.
            LoadPluginPolicy(runningAssembly, userPolicy, machinePolicy);

            // Load external policies.
            if (!string.IsNullOrEmpty(m_policyPath) && Directory.Exists(m_policyPath))
            {
                DirectoryInfo directory = new DirectoryInfo(m_policyPath);
                FileInfo[] dlls = directory.GetFiles("*.dll");

                foreach (FileInfo fileInfo in dlls)
                {
                    try
                    {
                        // A DLL that fails to load or to list its types is logged and skipped, and
                        // the remaining DLLs are still read.
                        Assembly assembly = Assembly.LoadFile(fileInfo.FullName);
                        LoadPluginPolicy(assembly, userPolicy, machinePolicy);
                    }
                    catch (Exception ex)
                    {
                        Trace.Error(string.Format("Failed to load assembly {0}", fileInfo.FullName), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Add all the policy plugins.
        /// </summary>
        private void LoadPluginPolicy(Assembly assembly, List<IPolicy> userPolicy, List<IPolicy> machinePolicy)
        {
            IPolicy policy = null;
            // GetInterface is called with the simple name, so the match is by interface name.
            string pluginInterface = typeof(IPolicy).Name;

            // Collect all the policy plugins.
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsClass && type.GetInterface(pluginInterface) != null)
                {
                    PolicyPluginAttribute attribute =
                        Attribute.GetCustomAttribute(type, typeof(PolicyPluginAttribute)) as PolicyPluginAttribute;

                    // A class needs PolicyPluginAttribute as well as the interface, and
                    // Activator.CreateInstance needs a public parameterless constructor. Both
                    // creates two separate instances, one for each list.
                    if (attribute != null)
                    {
                        switch (attribute.ClassType)
                        {
                            case PolicyClass.Both:
                                policy = Activator.CreateInstance(type) as IPolicy;
                                userPolicy.Add(policy);
                                policy = Activator.CreateInstance(type) as IPolicy;
                                machinePolicy.Add(policy);
                                break;
                            case PolicyClass.Machine:
                                policy = Activator.CreateInstance(type) as IPolicy;
                                machinePolicy.Add(policy);
                                break;
                            case PolicyClass.User:
                                policy = Activator.CreateInstance(type) as IPolicy;
                                userPolicy.Add(policy);
                                break;
                        }
                        // The id is recorded for any class with the attribute, whatever its
                        // ClassType.
                        if (attribute.Id != null && attribute.Id.Length > 0)
                        {
                            m_pluginIds.Add(attribute.Id);
                        }
                    }
                }
            }
        }

        #endregion

        #region Deprecation Check

        /// <summary>
        /// Check if there are old templates which should be removed.
        /// </summary>
        /// <returns></returns>
        public void CheckDeprecatedTemplates()
        {
            // Both checkers look under the root path; a single question covers both, and on Yes
            // both remove their deprecated templates.
            VersionChecker admChecker = VersionChecker.GetAdmChecker(m_templateRootPath);
            VersionChecker cadmChecker = VersionChecker.GetCAdmChecker(m_templateRootPath);

            if (admChecker.IsDeprecateTemplateExist || cadmChecker.IsDeprecateTemplateExist)
            {
                DialogResult result = MessageBox.ShowQuestion(Strings.Get("PromptRemoveTemplate"));
                if (DialogResult.Yes == result)
                {
                    admChecker.RemoveDeprecatedTemplates();
                    cadmChecker.RemoveDeprecatedTemplates();
                }
            }
        }

        public void CheckExpiredTemplates()
        {
            // Same flow as CheckDeprecatedTemplates, but for templates that need upgrading, which
            // are removed only if the user agrees.
            VersionChecker admChecker = VersionChecker.GetAdmChecker(m_templateRootPath);
            VersionChecker cadmChecker = VersionChecker.GetCAdmChecker(m_templateRootPath);

            if (admChecker.IsUpgradeNeeded || cadmChecker.IsUpgradeNeeded)
            {
                DialogResult result = MessageBox.ShowQuestion(Strings.Get("PromptExpiredTemplate"));
                if (DialogResult.Yes == result)
                {
                    admChecker.RemoveExpiredTemplates();
                    cadmChecker.RemoveExpiredTemplates();
                }
            }
        }
        #endregion

        #region Helper.

        private static string GetStringFromId(XmlDocument doc, XmlNamespaceManager nsmgr, string id)
        {
            // Builds a query such as //n:string[attribute::id="k1"] that searches the whole owning
            // document and uses the first match.
            string xPath = string.Format("//{0}[attribute::{1}=\"{2}\"]", AddPrefix("string"), "id", id);
            XmlNode stringNode = doc.SelectSingleNode(xPath, nsmgr);
            if (stringNode != null)
            {
                return stringNode.InnerText;
            }
            // A missing string entry gives an empty string, not null.
            return string.Empty;
        }

        internal static string AddPrefix(string name)
        {
            return string.Format("{0}:{1}", PREFIX, name);
        }

        internal static string GetKeyNameAttribute(XmlElement node, XmlNamespaceManager nsmgr)
        {
            // A direct keyname attribute wins; keynameid is looked up only when keyname is empty,
            // so keynameid="k1" alone yields the text of the string element with id k1.
            string keyName = node.GetAttribute("keyname");
            string keyNameId = node.GetAttribute("keynameid");
            if (string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(keyNameId))
            {
                return GetStringFromId(node.OwnerDocument, nsmgr, keyNameId);
            }

            return keyName;
        }

        internal static string GetTextAttribute(XmlElement node, XmlNamespaceManager nsmgr)
        {
            // Same precedence as GetKeyNameAttribute, applied to text and textid.
            string text = node.GetAttribute("text");
            string textId = node.GetAttribute("textid");
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(textId))
            {
                return GetStringFromId(node.OwnerDocument, nsmgr, textId);
            }

            return text;
        }

        internal static string GetTitleAttribute(XmlElement node, XmlNamespaceManager nsmgr)
        {
            // Same precedence, applied to title and titleid; with neither present the result is an
            // empty string.
            string title = node.GetAttribute("title");
            string titleId = node.GetAttribute("titleid");
            if (string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(titleId))
            {
                return GetStringFromId(node.OwnerDocument, nsmgr, titleId);
            }

            return title;
        }
        #endregion
    }

    /// <summary>
    /// Holds script code and references read from templates.
    /// </summary>
    class Script
    {
        /// <summary>
        /// Collects the CDATA code sections of one language together with a list of assembly
        /// references that contains no duplicates.
        /// </summary>
        public class DotNetScript
        {
            private List<string> m_references;

            private List<XmlCDataSection> m_cdatas;

            public DotNetScript()
            {
                m_references = new List<string>();
                m_cdatas = new List<XmlCDataSection>();
            }

            public List<XmlCDataSection> Cdatas
            {
                get
                {
                    return m_cdatas;
                }
            }

            public System.Collections.ObjectModel.ReadOnlyCollection<string> References
            {
                get
                {
                    // Callers get a read-only view, so references can be added only through
                    // AddReference, which drops duplicates.
                    return m_references.AsReadOnly();
                }
            }

            public void AddCdata(XmlCDataSection cdata)
            {
                m_cdatas.Add(cdata);
            }

            public void AddReference(string assembly)
            {
                // Duplicates are detected by exact string match, so names differing only in case
                // are both kept.
                if (!m_references.Contains(assembly))
                {
                    m_references.Add(assembly);
                }
            }
        }

        /// <summary>
        /// Both tables are keyed by the language attribute; an element without one is filed under
        /// the empty string.
        /// </summary>
        private Dictionary<string, List<XmlCDataSection>> m_scriptTable;
        private Dictionary<string, DotNetScript> m_dotnetSciptTable;

        public Script()
        {
            m_scriptTable = new Dictionary<string, List<XmlCDataSection>>();
            m_dotnetSciptTable = new Dictionary<string, DotNetScript>();
        }

        /// <summary>
        /// Appends the CDATA children of the element's code child to the list for its language, so
        /// repeated elements of one language add up in document order; text that is not CDATA is
        /// ignored.
        /// </summary>
        public void AddScript(XmlElement node, XmlNamespaceManager nsmgr)
        {
            string language = node.GetAttribute("language");
            List<XmlCDataSection> cdatas = null;
            if (m_scriptTable.ContainsKey(language))
            {
                cdatas = m_scriptTable[language];
            }
            else
            {
                cdatas = new List<XmlCDataSection>();
                m_scriptTable.Add(language, cdatas);
            }

            XmlElement codeNode = node.SelectSingleNode(Loader.AddPrefix("code"), nsmgr) as XmlElement;
            foreach (XmlNode childNode in codeNode.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.CDATA)
                {
                    XmlCDataSection codeCdata = childNode as XmlCDataSection;
                    cdatas.Add(codeCdata);
                }
            }
        }

        /// <summary>
        /// Works like AddScript but also gathers the assembly attribute of each reference child
        /// into that language's DotNetScript.
        /// </summary>
        public void AddDotNetScript(XmlElement node, XmlNamespaceManager nsmgr)
        {
            string language = node.GetAttribute("language");
            DotNetScript script = null;
            if (m_dotnetSciptTable.ContainsKey(language))
            {
                script = m_dotnetSciptTable[language];
            }
            else
            {
                script = new DotNetScript();
                m_dotnetSciptTable.Add(language, script);
            }

            XmlElement codeNode = node.SelectSingleNode(Loader.AddPrefix("code"), nsmgr) as XmlElement;
            foreach (XmlNode childNode in codeNode.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.CDATA)
                {
                    XmlCDataSection codeCdata = childNode as XmlCDataSection;
                    script.AddCdata(codeCdata);
                }
            }

            XmlNodeList referenceNodes = node.SelectNodes(Loader.AddPrefix("reference"), nsmgr);
            foreach (XmlElement referenceNode in referenceNodes)
            {
                script.AddReference(referenceNode.GetAttribute("assembly"));
            }
        }

        public List<XmlCDataSection> GetScript(string language)
        {
            // Returns the shared list itself, so a caller's changes show up in every later
            // GetScript call.
            if (m_scriptTable.ContainsKey(language))
            {
                return m_scriptTable[language];
            }
            // Null means no script for this language was ever added.
            return null;
        }

        public DotNetScript GetDotNetScript(string language)
        {
            if (m_dotnetSciptTable.ContainsKey(language))
            {
                return m_dotnetSciptTable[language];
            }
            return null;
        }
    }
}
