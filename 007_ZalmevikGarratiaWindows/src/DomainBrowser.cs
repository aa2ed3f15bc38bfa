/*
 * Shows a modal tree for picking an Active Directory domain, container or organizational unit, and
 * can create or delete containers and OUs from a context menu or the Create button. The form's
 * Load handler builds the top-level nodes for the chosen scope. Each node starts with a
 * placeholder child, so expanding it fires BeforeExpand, which calls the node's LoadChildren to
 * search one level down with the shared class filter. Domain and entire-directory nodes retry a
 * load that fails authentication by prompting for credentials. Objects created in the session are
 * remembered by DN, and callers read SelectedEntry, SelectedDirectoryService or IsNewEntrySelected
 * after the dialog closes with OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Log = Zalmevik.Garratia.Log;
using Zalmevik.Garratia.Windows.Properties;
using Zalmevik.Garratia.Core;
using Zalmevik.DirectControl.Util;


namespace Zalmevik.Garratia.Windows
{
    /// <summary>
    /// Usage order: construct with a directory service and scope, optionally set
    /// NeedBuiltinDomainGroups, Title, Description or GCRootAllowed, show the form modally, then
    /// read the selection properties. Tree content is built on Load, not in the constructor, so
    /// scope and GC-root settings changed before showing still take effect.
    /// </summary>
    public class DomainBrowser : BaseForm
    {
        // Constant objects
        private const string CANONICAL_NAME = "canonicalName";
        private const string NAME = "name";
        private const string OBJECT_CLASS = "objectClass";
        private const string OBJECT_CATEGORY = "objectCategory";
        private const string SYSTEM_FLAGS = "systemFlags";
        private const string TRUST_PARENT = "trustParent";
        private const string DNS_ROOT = "dnsRoot";
        private const string DISTINGUISHED_NAME = "distinguishedName";
        private const string DNS_HOSTNAME = "dnsHostName";
        private const string CONFIGURATION_NAMEING_CONTEXT = "ConfigurationNamingContext";
        private const string DOMAIN_DNS = "domainDNS";
        private const string CONTAINER = "container";
        private const string ORGANIZATIONAL_UNIT = "organizationalUnit";
        private const string ORGANIZATION = "organization";
        private const string COUNTRY = "country";
        private const string PARTITIONS_NAME = "cn=Partitions";
        private const string ENTIRE_DIRECTORY = "Entire Directory";
        private const string SYSTEM_FLAGS_DOMAIN = "3"; // SYSTEMFLAG_CR_NTDS_DOMAIN
        private const string CROSS_REF = "crossRef";

        #region Definitions, Types
        /// <summary>
        /// Indicates the scope of the domain browser dialog.
        /// </summary>
        public enum BrowserScope
        {
            /// <summary>
            /// Cross forest with any trust
            /// It's the default scope used by status collector to browse Active Directory
            ///     in all cross forest scenario.
            /// </summary>
            CrossForest,

            /// <summary>
            /// Cross forest with any inbound trust
            /// It's usually used to browse Active Directory in the cross forest scenario
            ///      when join a one way trust forest.
            /// </summary>
            InboundTrustCrossForest,

            /// <summary>
            /// Cross forest with two way outbound trust
            /// It's usually used to browse Active Directory in the cross forest scenario
            ///      when join a two way trust forest.
            /// </summary>
            TwoWayOnlyCrossForest,

            /// <summary>
            /// Cross forest with any trust which includes external domain trust and forest trust
            /// </summary>
            AnyTrust,

            /// <summary>
            /// Only one directory
            /// If you want to browse an Active Directory in current forest, please use this scope.
            /// </summary>
            EntireDirectory,

            /// <summary>
            /// Only local domain
            /// If input directory service instance is AD forest, only local domain is shown in the modal dialog.
            /// </summary>
            LocalDomain,
        }

        /// <summary>
        /// Each value is used as an index into m_images, so the order here must match the
        /// SetKeyName order in InitializeComponent (CloseFolder is 0 through EntireDirectoryInvalid
        /// at 6). Reordering either side shows the wrong icons and breaks the open/closed folder
        /// swap in the expand and collapse handlers.
        /// </summary>
        private enum Images
        {
            CloseFolder,
            OpenFolder,
            OUFolder,
            Domain,
            EntireDirectory,
            DomainInvalid,
            EntireDirectoryInvalid,
        }
        #endregion

        #region Node Types
        // base abstract node type
        private abstract class BrowserBaseNode : TreeNode
        {
            /// <summary>
            /// Owning form, used by subclasses to read the shared search filter and to parent new
            /// child nodes.
            /// </summary>
            private DomainBrowser m_browser;

            public BrowserBaseNode(DomainBrowser browser, string text, DomainBrowser.Images imageIndex, DomainBrowser.Images selectedImageIndex) : base(text, (int)imageIndex, (int)selectedImageIndex)
            {
                m_browser = browser;
                // Placeholder child so the TreeView draws an expand glyph before anything is
                // loaded; the first expansion fires BeforeExpand, and LoadChildren removes this
                // placeholder before adding real children.
                Nodes.Add("<dummy>");
            }

            protected DomainBrowser Browser
            {
                get { return m_browser; }
            }

            /// <summary>
            /// Entire-directory and trusted-directory nodes keep this null, so SelectedEntry
            /// returns null for them and the context menu and Create button find nothing to act on.
            /// </summary>
            public virtual DirectoryObject DirectoryObject
            {
                [return: System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "hook up our exceptions, DirectoryObject already hooked this")]
                get { return null; }
            }

            /// <summary>
            /// Load the children of this node
            /// </summary>
            /// <returns>True means success</returns>
            public virtual bool LoadChildren()
            {
                // Default load just drops the placeholder and reports success, so a node type
                // without an override expands to an empty branch.
                Nodes.Clear();
                return true;
            }

            /// <summary>
            /// Image hooks called after a successful or failed load; subclasses switch between
            /// their normal and invalid icons so a node that failed once shows its normal icon
            /// again after a later successful reload.
            /// </summary>
            protected virtual void SetValidImage()
            {
            }

            protected virtual void SetInvalidImage()
            {
            }
        }

        // base node type for entire forest nd domain, this type
        // requires authentication whenever these nodes are expanded
        private abstract class AuthenticationNode : BrowserBaseNode
        {
            protected AuthenticationNode(DomainBrowser browser, string text, DomainBrowser.Images imageIndex, DomainBrowser.Images selectedImageIndex) : base(browser, text, imageIndex, selectedImageIndex) { }

            /// <summary>
            /// Sealed so every domain-level node goes through the same clear, load and
            /// credential-retry sequence; subclasses supply only InternalLoadChildren. The returned
            /// value cancels the tree expansion when false and blocks the OK button in
            /// m_okButton_Click.
            /// </summary>
            public sealed override bool LoadChildren()
            {
                bool result = true;

                // Remove children added based on local naming context
                List<TreeNode> delNodes = new List<TreeNode>();
                // Child DomainNodes are kept because they come from naming-context parent links
                // built by EntireDirectoryNode, not from this node's own one-level search; OU,
                // container and placeholder nodes are rebuilt on every load.
                foreach (TreeNode node in Nodes)
                {
                    if (!(node is DomainNode))
                        delNodes.Add(node);
                }
                foreach (TreeNode node in delNodes)
                {
                    Nodes.Remove(node);
                }

                // Set only by an authentication failure; while it is true the loop repeats, first
                // asking for credentials and reconnecting before calling InternalLoadChildren
                // again.
                bool prevFailed = false;

                do
                {
                    try
                    {
                        // On the first pass no prompt appears, so a connection that already holds
                        // valid credentials loads without user interaction.
                        if (prevFailed && DirectoryService != null)
                        {
                            using (UserCredentialDialog dlg = new UserCredentialDialog())
                            {
                                dlg.Forest = Text;
                                // Pre-fills the dialog with the account the directory service
                                // already uses, when it has one.
                                string username = DefaultUserName;
                                if (username != null)
                                    dlg.Username = username;
                                if (dlg.ShowDialog() == DialogResult.OK)
                                {
                                    // A failure from Connect lands in the same catch blocks as a
                                    // failed load, so a wrong password raises the prompt again on
                                    // the next pass.
                                    DirectoryService.Connect(dlg.Username, dlg.Password);
                                    result = true;
                                }
                                else
                                {
                                    // The user cancelled: the placeholder is put back so the node
                                    // stays expandable for another try, and false makes
                                    // BeforeExpand cancel this expansion.
                                    Nodes.Add("<dummy>");
                                    result = false;
                                }
                            }
                            // clear the failure flag after post credential success
                            prevFailed = false;
                        }

                        // Skipped when the credential prompt was cancelled, so nothing is searched
                        // without a connection the user approved.
                        if (result)
                            result = InternalLoadChildren();
                    }
                    catch (Zalmevik.Garratia.DirectoryServices.AuthenticationException e)
                    {
                        // Only this handler sets prevFailed; every other failure below ends the
                        // loop after one message box.
                        Log.Information("Authenticate failed with {0}. To avoid this issue, try to connect {0} with a valid credential.", Text, e);
                        // We will prompt the user for credentials in the next loop
                        result = false;
                        prevFailed = true;
                    }
                    catch (RequestedAttributeNotExist e)
                    {
                        // Each remaining handler reports the error, marks the node with its
                        // invalid icon and returns false, which keeps the node collapsed.
                        Log.Verbose("Failed to browse the domain {0}, not showing containers and OUs", Text, e);
                        MessageBox.ShowError(e.Message);
                        SetInvalidImage();
                        result = false;
                    }
                    catch (ServerNotOperationalException e)
                    {
                        Log.Verbose("The server is not operational, fail to load of children of {0}", Text, e);
                        MessageBox.ShowError(e.Message);
                        SetInvalidImage();
                        result = false;
                    }
                    catch (ZalmevikException e)
                    {
                        Log.Verbose("Failed to load children of {0}", Text, e);
                        MessageBox.ShowError(string.Format(Properties.Resources.ERROR_LOAD_DOMAIN, Text), e);
                        SetInvalidImage();
                        result = false;
                    }
                } while (prevFailed);

                // True only when InternalLoadChildren succeeded on the last pass.
                return result;
            }

            /// <summary>
            /// Base version only reports success; subclasses call it first and stop when it returns
            /// false.
            /// </summary>
            protected virtual bool InternalLoadChildren()
            {
                return true;
            }

            /// <summary>
            /// Connection used for the credential prompt and reconnect; when it is null the prompt
            /// step is skipped.
            /// </summary>
            abstract public DirectoryService DirectoryService
            {
                get;
            }

            abstract public string DefaultUserName
            {
                get;
            }

            /// <summary>
            /// The AD domain behind this node, or null when it cannot be resolved.
            /// </summary>
            abstract public ADDomain Domain
            {
                get;
            }
        }

        // EntireDirectoryNode
        private class EntireDirectoryNode : AuthenticationNode
        {
            // member data
            private DirectoryService m_ds;

            // constructor
            public EntireDirectoryNode(DomainBrowser browser, DirectoryService ds) : base(browser, Properties.Resources.NODE_ENTIRE_DIRECTORY, DomainBrowser.Images.EntireDirectory, DomainBrowser.Images.EntireDirectory)
            {
                // Stored for building the naming-context tree and for reconnecting with new
                // credentials.
                m_ds = ds;
            }

            protected override bool InternalLoadChildren()
            {
                // Clears everything, including DomainNodes the base method kept, because this node
                // rebuilds the full naming-context hierarchy from scratch each time.
                Nodes.Clear();
                bool result = base.InternalLoadChildren();

                if (result == true)
                {
                    // Splits the forest's naming contexts into roots (no Parent) and a map from
                    // parent to its direct children, then grows the tree from each root. Example:
                    // contexts A (no parent), B (parent A) and C (parent B) give roots [A] and map
                    // {A: [B], B: [C]}, producing A with B beneath it and C beneath B.
                    ICollection<NamingContext> directoryRoots = new List<NamingContext>();
                    Dictionary<NamingContext, ICollection<NamingContext>> childMap
                        = new Dictionary<NamingContext, ICollection<NamingContext>>();
                    // Only naming contexts reachable from a root by parent links end up in the
                    // tree; a context whose parent is not among NamingContexts is stored in the
                    // map but never visited.
                    foreach (var namingContext in m_ds.NamingContexts)
                    {
                        NamingContext parent = namingContext.Parent;
                        if (parent != null)
                        {
                            ICollection<NamingContext> coll = null;
                            if (childMap.ContainsKey(parent))
                            {
                                coll = childMap[parent];
                            }
                            else
                            {
                                coll = new List<NamingContext>();
                                childMap.Add(parent, coll);
                            }
                            coll.Add(namingContext);
                        }
                        else
                        {
                            directoryRoots.Add(namingContext);
                        }
                    }

                    foreach (var root in directoryRoots)
                    {
                        DomainNode node = new DomainNode(Browser, root);
                        Nodes.Add(node);
                        AddChildNamingContexts(node, root, childMap);
                    }

                    // Restores the normal icon in case an earlier attempt left the invalid one.
                    SetValidImage();
                }
                return result;
            }

            protected override void SetValidImage()
            {
                this.ImageIndex = (int)Images.EntireDirectory;
                this.SelectedImageIndex = (int)Images.EntireDirectory;
            }

            protected override void SetInvalidImage()
            {
                this.ImageIndex = (int)Images.EntireDirectoryInvalid;
                this.SelectedImageIndex = (int)Images.EntireDirectoryInvalid;
            }

            /// <summary>
            /// Depth-first: each child context becomes a DomainNode under its parent's node and is
            /// then expanded from the map in turn.
            /// </summary>
            private void AddChildNamingContexts(DomainNode parentNode, NamingContext parent, Dictionary<NamingContext, ICollection<NamingContext>> childMap)
            {
                if (childMap.ContainsKey(parent))
                {
                    ICollection<NamingContext> coll = childMap[parent];
                    // Removing the entry once its children are placed means each parent's list is
                    // used only once, even if the same parent is reached again.
                    childMap.Remove(parent);
                    foreach (var namingContext in coll)
                    {
                        DomainNode childNode = new DomainNode(Browser, namingContext);
                        parentNode.Nodes.Add(childNode);

                        AddChildNamingContexts(childNode, namingContext, childMap);
                    }
                }
            }

            public override DirectoryService DirectoryService
            {
                get { return m_ds; }
            }

            public override string DefaultUserName
            {
                get { return m_ds.UserName; }
            }

            public override ADDomain Domain
            {
                get
                {
                    // Resolves the domain through the server this connection is bound to; a server
                    // that is not a domain controller gives null.
                    DomainController ctrl = m_ds.GetServer(m_ds.ServerHostName) as DomainController;
                    if (ctrl != null)
                        return ctrl.Domain;
                    return null;
                }
            }
        }

        // TrustedDirectoryNode
        private class TrustedDirectoryNode : BrowserBaseNode
        {
            // member data
            private DirectoryService m_ds;

            // constructor
            public TrustedDirectoryNode(DomainBrowser browser, DirectoryService ds) : base(browser, ds.Server, DomainBrowser.Images.EntireDirectory, DomainBrowser.Images.EntireDirectory)
            {
                // Holds the trusted service but adds no loading of its own, so expanding this node
                // uses the base LoadChildren and shows an empty branch.
                m_ds = ds;
            }
        }

        // DomainNode
        private class DomainNode : AuthenticationNode
        {
            // member data
            private NamingContext m_namingContext;
            /// <summary>
            /// Taken from the naming context so that credential prompts and reconnects act on the
            /// connection that owns this domain.
            /// </summary>
            private DirectoryService m_ds;

            // constructor
            public DomainNode(DomainBrowser browser, NamingContext namingContext) : base(browser, namingContext.ToString(), DomainBrowser.Images.Domain, DomainBrowser.Images.Domain)
            {
                m_namingContext = namingContext;
                m_ds = (m_namingContext == null ? null : m_namingContext.DirectoryService);
            }

            public override DirectoryObject DirectoryObject
            {
                // Root object of the naming context; LoadChildren and the context menu search and
                // create beneath it.
                get { return m_namingContext.DirectoryObject; }
            }

            public override string DefaultUserName
            {
                get { return m_ds.UserName; }
            }

            public override DirectoryService DirectoryService
            {
                get { return m_ds; }
            }

            public override ADDomain Domain
            {
                // Null when the naming context is not a domain, such as a configuration or
                // application partition.
                get { return m_namingContext as ADDomain; }
            }

            protected override void SetValidImage()
            {
                this.ImageIndex = (int)DomainBrowser.Images.Domain;
                this.SelectedImageIndex = (int)DomainBrowser.Images.Domain;
            }

            protected override void SetInvalidImage()
            {
                this.ImageIndex = (int)DomainBrowser.Images.DomainInvalid;
                this.SelectedImageIndex = (int)DomainBrowser.Images.DomainInvalid;
            }

            /// <summary>
            /// Runs after AuthenticationNode.LoadChildren has removed the previous OU and container
            /// children, so each load fetches them afresh.
            /// </summary>
            protected override bool InternalLoadChildren()
            {
                bool result = base.InternalLoadChildren();
                // No search happens for a naming context with no directory object, and the icon is
                // left unchanged in that case.
                if (result == true && DirectoryObject != null)
                {
                    // One-level search with the form's class filter, fetching only the RDN (used
                    // as the node label) and objectClass (used to pick the node type) to keep each
                    // result small.
                    using (IDirectoryObjectCollection children =
                        DirectoryObject.Find(
                            SearchScope.OneLevel,
                            Browser.m_filter,
                            AttributeType.Rdn, AttributeType.ObjectClass)
                    )
                    {
                        foreach (DirectoryObject dirObj in children)
                        {
                            BrowserBaseNode node;
                            // Objects whose class list includes organizationalUnit get the OU
                            // icon; every other match, including domainDNS, country or
                            // builtinDomain entries, is shown as a plain container.
                            if (dirObj.Properties[AttributeType.ObjectClass].Contains(ClassType.OU))
                                node = new OUNode(Browser, dirObj);
                            else
                                node = new ContainerNode(Browser, dirObj);

                            Nodes.Add(node);
                        }
                    }

                    SetValidImage();
                }
                return result;
            }
	    }

        // BrowserNode
        abstract private class DirectoryObjectNode : BrowserBaseNode
        {
            protected DirectoryObjectNode(DomainBrowser browser, string name, DomainBrowser.Images imageIndex, DomainBrowser.Images selectedImageIndex) : base(browser, name, imageIndex, selectedImageIndex) { }

            /// <summary>
            /// Not an AuthenticationNode, so an authentication failure here is not retried with a
            /// credential prompt. Only the generic ZalmevikException branch returns false;
            /// attribute and server errors are reported but still return true, so the expansion
            /// goes ahead with whatever children were loaded.
            /// </summary>
            public override bool LoadChildren()
            {
                // Stays true after attribute or server errors, so those failures still let the
                // expansion go ahead.
                bool result = true;

                // Remove children that aren't domain objects if child needs to reload
                List<TreeNode> delNodes = new List<TreeNode>();
                // Same clean-up as AuthenticationNode: the placeholder and previously loaded OU
                // and container nodes are dropped before the search adds fresh ones.
                foreach (TreeNode node in Nodes)
                {
                    if (!(node is DomainNode))
                        delNodes.Add(node);
                }
                foreach (TreeNode node in delNodes)
                {
                    Nodes.Remove(node);
                }

                try
                {
                    // Child nodes are created with the same rule as DomainNode: organizationalUnit
                    // objects become OUNode, everything else ContainerNode, each labelled with its
                    // RDN.
                    if (DirectoryObject != null)
                    {
                        using (IDirectoryObjectCollection children = DirectoryObject.Find(SearchScope.OneLevel, Browser.m_filter, AttributeType.Rdn, AttributeType.ObjectClass))
                        {
                            foreach (DirectoryObject dirObj in children)
                            {
                                BrowserBaseNode node;
                                if (dirObj.Properties[AttributeType.ObjectClass].Contains(ClassType.OU))
                                    node = new OUNode(Browser, dirObj);
                                else
                                    node = new ContainerNode(Browser, dirObj);

                                Nodes.Add(node);
                            }
                        }

                        SetValidImage();
                    }
                }
                catch (RequestedAttributeNotExist e)
                {
                    Log.Verbose("Failed to browse the domain {0}, not showing containers and OUs", Text, e);
                    MessageBox.ShowError(e.Message);
                    SetInvalidImage();
                }
                catch (ServerNotOperationalException e)
                {
                    Log.Verbose("The server is not operational, fail to load children of {0}", Text, e);
                    MessageBox.ShowError(e.Message);
                    SetInvalidImage();
                }
                catch (ZalmevikException e)
                {
                    Log.Verbose("Failed to load children of {0}", Text, e);
                    MessageBox.ShowError(string.Format(Properties.Resources.ERROR_LOAD_DOMAIN, Text), e);
                    SetInvalidImage();
                    result = false;
                }
                return result;
            }
        }

        private class ContainerNode : DirectoryObjectNode
        {
            // member data
            private DirectoryObject m_dsObject;

            // constructor
            public ContainerNode(DomainBrowser browser, DirectoryObject dsObj) : base(browser, (string)dsObj.Properties[AttributeType.Rdn], DomainBrowser.Images.CloseFolder, DomainBrowser.Images.CloseFolder)
            {
                // Directory object returned by the search, holding at least the RDN and
                // objectClass attributes requested there.
                m_dsObject = dsObj;
            }

            public override DirectoryObject DirectoryObject
            {
                get { return m_dsObject; }
            }
        }

        private class OUNode : DirectoryObjectNode
        {
            /// <summary>
            /// Same role as in ContainerNode; only the icon differs.
            /// </summary>
            private DirectoryObject m_dsObject;

            public OUNode(DomainBrowser browser, DirectoryObject dsObj) : base(browser, (string)dsObj.Properties[AttributeType.Rdn], DomainBrowser.Images.OUFolder, DomainBrowser.Images.OUFolder)
            {
                m_dsObject = dsObj;
            }

            public override DirectoryObject DirectoryObject
            {
                [return: System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "hook up our exceptions, m_dsObject already hooked this")]
                get { return m_dsObject; }
            }
        }
        #endregion
        #region Member data
        /// <summary>
        /// Upper bound, in characters, on the name typed for a new container or OU in the
        /// context-menu handlers.
        /// </summary>
        private const int MAX_NAME_LENGTH = 64;

        /// <summary>
        /// When the caller passes a forest, this is a fresh instance built from that forest's
        /// configuration, not the caller's object.
        /// </summary>
        private DirectoryService m_ds;
        /// <summary>
        /// The forest the caller passed in, kept alongside the fresh copy held in m_ds.
        /// </summary>
        private ADForest m_originalForest;
        /// <summary>
        /// Decides in InitTree which top-level nodes are built: the local domain only, the entire
        /// directory, or the entire directory plus trusted forests and domains.
        /// </summary>
        private BrowserScope m_scope = BrowserScope.EntireDirectory;
        /// <summary>
        /// OR of one class test per entry in m_classToShown; every child search in the tree uses
        /// it, so only objects of those classes appear.
        /// </summary>
        private SearchFilter m_filter;
        private List<ClassType> m_classToShown = new List<ClassType>();
        /// <summary>
        /// DNs of objects created through this dialog, checked by IsNewEntrySelected and pruned
        /// when an object or one of its ancestors is deleted.
        /// </summary>
        private List<string> m_newObjects = new List<string>();
        /// <summary>
        /// When false, the OK button is disabled while an entire-directory node is selected.
        /// </summary>
        private bool m_gcRootAllowed;

        /// <summary>
        /// If true, the Create function is turned on on this dialog form. It allows to create OU or container
        ///   on any node and it actually creates the OU or Conntainer on the Active Directory.
        /// </summary>
        private System.Windows.Forms.Button m_createButton;
        private System.Windows.Forms.HelpProvider m_helpProvider;

        // Indicate whether add built-in domain local groups node or not
        private bool m_needBuiltinDomainGroups = false;

        /// <summary>
        /// Node the context menu acts on, set from a mouse hit-test or the Apps key; null makes the
        /// menu empty and the menu handlers do nothing.
        /// </summary>
        private BrowserBaseNode m_treeNodeForContextMenu;
        #endregion
        #region Initialization

        /// <summary>
        /// Defaults to the CrossForest scope, which in InitTree casts the service to ADForest to
        /// read its trust relations.
        /// </summary>
        public DomainBrowser(DirectoryService ds)
            : this(ds, BrowserScope.CrossForest, null)
        {
        }

        public DomainBrowser(DirectoryService ds, BrowserScope scope)
            : this(ds, scope, null)
        {
        }

        /// <summary>
        /// Passing no classes selects the default class list set in the full constructor.
        /// </summary>
        public DomainBrowser(DirectoryService ds, BrowserScope scope, params ClassType[] classToBeShown)
            : this(ds, scope, false, false, classToBeShown)
        {
        }

        public DomainBrowser(DirectoryService ds, BrowserScope scope, bool gcRootAllowed, params ClassType[] classToBeShown)
            : this(ds, scope, gcRootAllowed, false, classToBeShown)
        {
        }

        /// <summary>
        /// Full constructor; every other overload forwards here with GC-root selection and the
        /// Create button off unless given.
        /// </summary>
        public DomainBrowser(DirectoryService ds, BrowserScope scope, bool gcRootAllowed, bool showCreateButton, params ClassType[] classToBeShown)
        {
            InitializeComponent();

            // The context menu exists only in this mode; without it, right-click does nothing and
            // creation is possible only through a caller-visible Create button, which is hidden
            // too.
            if (showCreateButton == true)
            {
                // Add the context menu for right clicking, which is only enabled when showCreateButton is true.
                this.m_folderTree.ContextMenu = new ContextMenu();
                this.m_folderTree.ContextMenu.Popup += new EventHandler(ContextMenuPopupHandler);
            }

            // The copy reuses the already read configuration, so the naming contexts used to build
            // the tree come from that data rather than the caller's connection.
            if(ds is ADForest)
            {
                // To avoid the original directory service instance got timed out
                // we shall always create a copy version of the original directory service with
                // a already read NamingContexts
                ADForest originalForest = ds as ADForest;
                m_originalForest = originalForest;
                ds = ADForest.CreateInstance(originalForest.Configuration);
            }
            m_ds = ds;
            m_scope = scope;
            m_gcRootAllowed = gcRootAllowed;

            // Default classes: domains, containers, OUs, countries and organizations. Example:
            // passing only ClassType.DomainDns makes BuildFilters switch the dialog to its
            // domain-picking title and description.
            if (classToBeShown != null && classToBeShown.Length > 0)
            {
                m_classToShown.AddRange(classToBeShown);
            }
            else
            {
                m_classToShown.Add(ClassType.DomainDns);
                m_classToShown.Add(ClassType.Container);
                m_classToShown.Add(ClassType.OU);
                m_classToShown.Add(ClassType.Country);
                m_classToShown.Add(ClassType.Organization);
            }
            // Must run after the class list is final, since every later search reads m_filter.
            BuildFilters();

            m_folderTree.ImageList = this.m_images;
            m_createButton.Visible = showCreateButton;
        }

        /// <summary>
        /// Indicate need builtin domain groups node to be shown or not
        /// </summary>
        public bool NeedBuiltinDomainGroups
        {
            get { return m_needBuiltinDomainGroups; }
            // Adds builtinDomain to the class list at most once, or removes it, and rebuilds the
            // filter; nodes already loaded keep their children until they are reloaded.
            set 
            {
                m_needBuiltinDomainGroups = value;

                if (m_needBuiltinDomainGroups == true)
                {
                    if (!m_classToShown.Contains(ClassType.BuiltinDomain))
                    {
                        m_classToShown.Add(ClassType.BuiltinDomain);
                    }
                }
                else
                {
                    m_classToShown.Remove(ClassType.BuiltinDomain);
                }
                
                BuildFilters();
            }
        }

        /// <summary>
        /// Get the selected directory object after doModal returns OK.
        /// May return null if a domain node is selected.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "This method make a network call")]
        public DirectoryObject SelectedEntry
        {
            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "hook up our exceptions, explained below")]
            get
            {
                // Reading a node's directory object may contact the server, so each access of this
                // property can do network work.
                DirectoryObject directoryObject = null;
                BrowserBaseNode node = m_folderTree.SelectedNode as BrowserBaseNode;
                if (node != null)
                {
                    try
                    {
                        directoryObject = node.DirectoryObject;
                    }
                    catch (ServerNotOperationalException e)
                    {
                        // After reporting the unreachable domain, directoryObject stays null and
                        // falls into the check below.
                        Log.Information("Domain {0} is unavailable.", node.Text, e);
                        MessageBox.ShowError(string.Format(Properties.Resources.ERROR_CONTACT_DOMAIN, node.Text), e);
                    }
                }
                if (directoryObject == null)
                {
                    // A domain, container or OU node with no object means the selection cannot be
                    // used, so an exception is thrown; an entire-directory node or an empty
                    // selection returns null instead.
                    if (node is DirectoryObjectNode || node is DomainNode)
                    {
                        throw new ZalmevikException(string.Format(Properties.Resources.ERROR_DOMAIN_NOT_AVAILABLE, node.Text));
                    }
                }
                return directoryObject;
            }
        }

        /// <summary>
        /// Get the selected directory service after doModal returns OK.
        /// </summary>
        public DirectoryService SelectedDirectoryService
        {
            get
            {
                // An entire-directory node answers with its own connection; any other node is
                // asked for its directory object, which may throw as SelectedEntry does.
                DirectoryService ds = null;
                TreeNode node = m_folderTree.SelectedNode;
                if (node is EntireDirectoryNode)
                {
                    ds = ((EntireDirectoryNode) node).DirectoryService;
                }
                else if (SelectedEntry != null)
                {
                    // SelectedEntry is evaluated twice here, once for the null check and once for
                    // the service, so the object lookup runs twice.
                    ds = SelectedEntry.DirectoryService;
                }

                return ds;
            }
        }

        /// <summary>
        /// Get or set the title displayed on the dialog
        /// </summary>
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Get or set the description displayed at the top of the dialog
        /// </summary>
        public string Description
        {
            // Can be overwritten by BuildFilters when the class list is exactly domainDNS, so set
            // it after NeedBuiltinDomainGroups.
            get { return m_descLabel.Text; }
            set { m_descLabel.Text = value; }
        }

        /// <summary>
        /// Get or set the browsing scope (GC root vs local domain)
        /// </summary>
        public BrowserScope Scope
        {
            get { return m_scope; }
            // Read only by InitTree during Load, so a change after the form has loaded has no
            // effect on the tree.
            set { m_scope = value; }
        }

        /// <summary>
        /// Get or set whether or not entire forest node is selectable
        /// </summary>
        public bool GCRootAllowed
        {
            get { return m_gcRootAllowed; }
            set { m_gcRootAllowed = value; }
        }

        /// <summary>
        /// Indicate whether or not the selected DirectoryObject is new created
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null check already exists")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "This is just reading a property via the SelectedEntry")]
        public bool IsNewEntrySelected
        {
            get
            {
                bool isNewEntry = false;
                // Compares the selected object's DN string with the stored DNs using ordinary
                // case-sensitive string equality, so a DN that differs only in letter case is not
                // treated as new.
                if (SelectedEntry != null)
                    isNewEntry = m_newObjects.Contains(SelectedEntry.DN.ToString());
                return isNewEntry;
            }
        }
        #endregion

        #region Private methods

        private void BuildFilters()
        {
            // A domain-only picker gets its own title and description, replacing whatever Text and
            // m_descLabel held before this call.
            if (m_classToShown.Count == 1 && m_classToShown[0] == ClassType.DomainDns)
            {
                this.Text = "Browse for Domain";
                this.m_descLabel.Text = "Browse and select a domain";
            }

            System.Collections.Generic.List<SearchFilter> filters = new System.Collections.Generic.List<SearchFilter>();
            foreach (ClassType ct in m_classToShown)
            {
                filters.Add(SearchFilter.IsClass(ct));
            }
            // With an empty class list the previous filter, possibly null, is kept.
            if (filters.Count > 0)
            {
                m_filter = SearchFilter.Or(filters.ToArray());
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "newContextNamingContext", Justification = "newContextNamingContext is added to the tree nodes, they are dispose correctly when this tree is destructed")]
        private void InitTree()
        {
            // Builds the top-level nodes for m_scope and expands the first one; runs once from the
            // Load handler.
            Log.Trace("Entered InitTree...");

            try
            {
                // Wait cursor covers the trust lookups and the first expansion, which may contact
                // several servers.
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    if (m_scope == BrowserScope.LocalDomain)
                    {
                        // LocalDomain: a single domain node for the naming context held by the
                        // bound server.
                        NamingContext nc = m_ds.GetServer(m_ds.Server).LocalNamingContext;
                        BrowserBaseNode rootNode = new DomainNode(this, nc);
                        m_folderTree.Nodes.Add(rootNode);
                        rootNode.LoadChildren();
                    }
                    else if (m_scope == BrowserScope.EntireDirectory || m_scope == BrowserScope.CrossForest
                        || m_scope == BrowserScope.TwoWayOnlyCrossForest || m_scope == BrowserScope.AnyTrust
                        || m_scope == BrowserScope.InboundTrustCrossForest)
                    {
                        // All other scopes start with the whole directory of the given service;
                        // the cross-forest scopes add one top-level node per matching trust below
                        // it.
                        BrowserBaseNode rootNode = new EntireDirectoryNode(this, m_ds);
                        m_folderTree.Nodes.Add(rootNode);

                        if (m_scope == BrowserScope.CrossForest || m_scope == BrowserScope.TwoWayOnlyCrossForest
                            || m_scope == BrowserScope.AnyTrust || m_scope == BrowserScope.InboundTrustCrossForest)
                        {
                            // Maps the scope to the trust direction a relation must include.
                            // Bidirectional holds both the inbound and outbound flags, so a
                            // two-way trust also satisfies the Outbound and Inbound scopes.
                            System.DirectoryServices.ActiveDirectory.TrustDirection trustDirection;

                            if (m_scope == BrowserScope.TwoWayOnlyCrossForest)
                            {
                                trustDirection = System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional;
                            }
                            else if (m_scope == BrowserScope.CrossForest)
                            {
                                trustDirection = System.DirectoryServices.ActiveDirectory.TrustDirection.Outbound;
                            }
                            else if (m_scope == BrowserScope.InboundTrustCrossForest)
                            {
                                trustDirection = System.DirectoryServices.ActiveDirectory.TrustDirection.Inbound;
                            }
                            else
                            {
                                // AnyTrust: with no direction bits, (Direction & 0) == 0 holds for
                                // every trust, so any direction is accepted.
                                trustDirection = 0;
                            }

                            // Cross-forest scopes require the service to be a forest; any other
                            // service type makes this cast throw.
                            ADForest f = (Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest)m_ds;
                            foreach (Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForestTrustRelation t in f.TrustRelations)
                            {
                                // Example: for CrossForest the mask is Outbound; a bidirectional
                                // trust ANDed with Outbound gives Outbound and is shown, while an
                                // inbound-only trust gives 0 and is skipped. Only forest-type
                                // trusts produce a forest node here.
                                if ((t.Direction & trustDirection) == trustDirection && t.TrustType == System.DirectoryServices.ActiveDirectory.TrustType.Forest)
                                {
                                    BrowserBaseNode node = new EntireDirectoryNode(this, t.TargetForest);
                                    // Labels the node with the trust's target name instead of the
                                    // default entire-directory text.
                                    node.Text = t.TargetName;
                                    m_folderTree.Nodes.Add(node);
                                }
                            }

                            // External (domain-level) trusts hang off the local domain of the
                            // bound server rather than the forest, so they are read there and
                            // added as domain nodes; a server whose local naming context is not a
                            // domain adds none.
                            ADDomain localDomain = f.GetServer(f.ServerHostName).LocalNamingContext as ADDomain;
                            if (localDomain != null)
                            {
                                foreach (ADTrustRelation t in localDomain.TrustRelations)
                                {
                                    if ((t.Direction & trustDirection) == trustDirection && t.TrustType == System.DirectoryServices.ActiveDirectory.TrustType.External)
                                    {
                                        BrowserBaseNode node = new DomainNode(this, t.TargetDomain);
                                        node.Text = t.TargetName;
                                        m_folderTree.Nodes.Add(node);
                                    }
                                }
                            }
                        }
                    }

                    // Only the first top-level node is expanded, which triggers BeforeExpand and
                    // so loads its children; trusted forests and domains load when the user opens
                    // them.
                    if (m_folderTree.Nodes.Count > 0)
                    {
                        m_folderTree.Nodes[0].Expand();
                    }
                }
            }
            catch (ZalmevikException e)
            {
                // A failure while building the tree reports the error and closes the dialog during
                // Load.
                Log.Verbose("Failed initialzing DomainBrowser", e);
                MessageBox.ShowError(Properties.Resources.ERROR_INITIALIZE_DOMAIN_BROWSER, e);
                Close();
            }
            finally
            {
                Log.Trace("Leaving InitTree");
            }
        }
        #endregion

        /// <summary>
        /// Raised by the OK button after loading succeeded; a handler that sets Cancel keeps the
        /// dialog open.
        /// </summary>
        public event CancelEventHandler ValidateDataEvent;

        #region UI handlers
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private void DomainBrowser_Load(object sender, EventArgs e)
        {
            InitTree();
        }

        private void m_folderTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Expansion stays cancelled unless LoadChildren reports success, so a failed or
            // cancelled load leaves the node collapsed.
            e.Cancel = true;
            BrowserBaseNode node = e.Node as BrowserBaseNode;

            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                bool result = node.LoadChildren();
                e.Cancel = !result;
            }
        }

        private void m_folderTree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Only plain container icons toggle between open and closed; OU, domain,
            // entire-directory and invalid icons are left as they are.
            if (e.Node.ImageIndex == (int)Images.CloseFolder)
            {
                e.Node.ImageIndex = (int)Images.OpenFolder;
                e.Node.SelectedImageIndex = (int)Images.OpenFolder;
            }
        }

        private void m_folderTree_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            if (e.Node.ImageIndex == (int)Images.OpenFolder)
            {
                e.Node.ImageIndex = (int)Images.CloseFolder;
                e.Node.SelectedImageIndex = (int)Images.CloseFolder;
            }
        }

        private void m_folderTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (m_folderTree.SelectedNode != null)
            {
                // The OK button accepts an entire-directory node only when GC-root selection is
                // allowed; Create is never offered there because that node has no directory
                // object.
                m_okButton.Enabled = m_gcRootAllowed || !(m_folderTree.SelectedNode is EntireDirectoryNode);
                m_createButton.Enabled = !(m_folderTree.SelectedNode is EntireDirectoryNode);
            }
            else
            {
                m_okButton.Enabled = false;
                m_createButton.Enabled = false;
            }
        }

        private void m_folderTree_MouseDown(object sender, MouseEventArgs e)
        {
            TreeNode node = m_folderTree.GetNodeAt(e.X, e.Y);
            if (node != null)
            {
                // Counts a click as on the node when it falls from 19 pixels left of the label
                // bounds through the label's right edge. Example: bounds X 100 and width 50 accept
                // clicks at X 81 to 150; a click at 160 on the same row clears the context-menu
                // target.
                if (node.Bounds.X - 19 <= e.X && e.X <= node.Bounds.X + node.Bounds.Width)
                {
                    m_treeNodeForContextMenu = node as BrowserBaseNode;
                }
                else
                {
                    m_treeNodeForContextMenu = null;
                }
            }
            else
            {
                m_treeNodeForContextMenu = null;
            }
        }

        private void m_folderTree_KeyUp(object sender, KeyEventArgs e)
        {
            // The Apps (menu) key opens the context menu for the selected node, so that node
            // becomes the target.
            if (e.KeyCode == Keys.Apps)
            {
                m_treeNodeForContextMenu = m_folderTree.SelectedNode as BrowserBaseNode;
            }
        }

        /// <summary>
        /// Rebuilds the menu on every popup from the current target, since creation rights and
        /// object class differ per node.
        /// </summary>
        private void ContextMenuPopupHandler(object sender, EventArgs e)
        {
            try
            {
                BrowserBaseNode node = m_treeNodeForContextMenu;

                // Clear the menu
                m_folderTree.ContextMenu.MenuItems.Clear();
                if (node != null && node.DirectoryObject != null)
                {
                    // Create new menu
                    DirectoryObject dirObj = node.DirectoryObject;

                    List<MenuItem> subMenus = new List<MenuItem>();
                    // Each CanCreateChild check asks the directory, so the New submenu lists only
                    // the kinds the target can hold.
                    if (dirObj.CanCreateChild(ClassType.Container))
                    {
                        subMenus.Add(new MenuItem("Container...", new EventHandler(NewContainerHandler)));
                    }
                    if (dirObj.CanCreateChild(ClassType.OU))
                    {
                        subMenus.Add(new MenuItem("Organizational Unit...", new EventHandler(NewOrganizationalUnitHandler)));
                    }
                    if (subMenus.Count > 0)
                    {
                        // Only add the New menu if there are sub-menus
                        MenuItem newMenu = new MenuItem("New");
                        m_folderTree.ContextMenu.MenuItems.Add(newMenu);
                        // Separator between New and the remaining items, added only when New
                        // itself is present.
                        m_folderTree.ContextMenu.MenuItems.Add("-");
                        foreach (MenuItem subMenu in subMenus)
                        {
                            newMenu.MenuItems.Add(subMenu);
                        }
                    }

                    // Domain objects never get Delete; DeleteContainerHandler repeats the same
                    // class check.
                    if (!dirObj.Properties[AttributeType.ObjectClass].Contains(ClassType.DomainDns))
                    {
                        m_folderTree.ContextMenu.MenuItems.Add(new MenuItem("&Delete", new EventHandler(DeleteContainerHandler)));
                    }

                    // Refresh appears for every node that has a directory object, with or without
                    // creation rights.
                    m_folderTree.ContextMenu.MenuItems.Add(new MenuItem("&Refresh", new EventHandler(RefreshContainerHandler)));
                }
            }
            catch (ZalmevikException exception)
            {
                // Any failure while querying rights leaves an empty menu rather than a partial
                // one.
                m_folderTree.ContextMenu.MenuItems.Clear();
                Log.Verbose("Failed to add the context menu", exception);
                MessageBox.ShowWarning(exception.Message);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private void NewContainerHandler(object sender, EventArgs e)
        {
            try
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    // Acts on the context-menu target, not the tree selection, since right-click
                    // does not have to change the selection.
                    BrowserBaseNode node = m_treeNodeForContextMenu;

                    if (node != null && node.DirectoryObject != null)
                    {
                        using (EditBoxForm input = new EditBoxForm("Type the new container name", "Name:"))
                        {
                            if (input.ShowDialog(this) == DialogResult.OK)
                            {
                                // Rejected if empty or whitespace after trimming, or if the input
                                // is longer than MAX_NAME_LENGTH (64); the trimmed name is what
                                // gets created.
                                string name = input.Value == null ? null : input.Value.Trim();
                                if (string.IsNullOrEmpty(name) || input.Value.Length > MAX_NAME_LENGTH)
                                {
                                    throw new ZalmevikException(Properties.Resources.ERROR_CONTAINER_NAME_LENGTH_OUT_RANGE);
                                }
                                // The child exists in the directory only after Commit; creation
                                // errors surface as the exceptions caught below.
                                DirectoryObject newContainer = node.DirectoryObject.CreateChild(name, ClassType.Container);
                                newContainer.Commit();

                                // Recorded so IsNewEntrySelected reports true if the user then
                                // picks this container.
                                m_newObjects.Add(newContainer.DN.ToString());

                                // Reload so the new container shows up, provided its class is in
                                // the filter.
                                node.LoadChildren();
                            }
                        }
                    }
                }
            }
            catch (ZalmevikException exception)
            {
                MessageBox.ShowWarning(Properties.Resources.ERROR_ADD_CONTAINER, exception);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                Log.Warning("Access denied when creating container", exception);
                MessageBox.ShowWarning(Properties.Resources.ERROR_ACCESS_DENIED);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private void NewOrganizationalUnitHandler(object sender, EventArgs e)
        {
            try
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    BrowserBaseNode node = m_treeNodeForContextMenu;

                    if (node != null && node.DirectoryObject != null)
                    {
                        using (EditBoxForm input = new EditBoxForm("Type the new organizational unit name", "Name:"))
                        {
                            if (input.ShowDialog(this) == DialogResult.OK)
                            {
                                // Same name rules as for containers: empty or whitespace is
                                // rejected, and inputs above 64 characters are refused.
                                string name = input.Value == null ? null : input.Value.Trim();
                                if (string.IsNullOrEmpty(name) || input.Value.Length > MAX_NAME_LENGTH)
                                {
                                    throw new ZalmevikException(Properties.Resources.ERROR_CONTAINER_NAME_LENGTH_OUT_RANGE);
                                }
                                DirectoryObject newContainer = node.DirectoryObject.CreateChild(name, ClassType.OU);
                                newContainer.Commit();

                                m_newObjects.Add(newContainer.DN.ToString());

                                // Reload so the new OU shows up under its parent.
                                node.LoadChildren();
                            }
                        }
                    }
                }
            }
            catch (ZalmevikException exception)
            {
                MessageBox.ShowWarning(Properties.Resources.ERROR_ADD_CONTAINER, exception);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                Log.Warning("Access denied when creating organizational unit", exception);
                MessageBox.ShowWarning(Properties.Resources.ERROR_ACCESS_DENIED);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private void CreateHandler(object sender, EventArgs e)
        {
            // Unlike the context-menu handlers, the Create button acts on the selected node.
            BrowserBaseNode node = m_folderTree.SelectedNode as BrowserBaseNode;
            if (node != null && node.DirectoryObject != null)
            {
                // Maps the dialog's menu labels to the classes the selected object may hold; OU is
                // added before container.
                Dictionary<string, ClassType> objTypeDict = new Dictionary<string, ClassType>();
                if (node.DirectoryObject.CanCreateChild(ClassType.OU))
                {
                    objTypeDict.Add(Properties.Resources.MENU_ITEM_CREATE_OU, ClassType.OU);
                }
                if (node.DirectoryObject.CanCreateChild(ClassType.Container))
                {
                    objTypeDict.Add(Properties.Resources.MENU_ITEM_CREATE_CONTAINER, ClassType.Container);
                }
                // Neither class allowed, so a warning is shown instead of opening the dialog.
                if (objTypeDict.Count == 0)
                {
                    // We can't create an object, so display a warning
                    MessageBox.ShowWarning(string.Format(Properties.Resources.ERROR_ADD_CONTAINER_NOT_ALLOWED, node.DirectoryObject.CanonicalName));
                }
                else
                {
                    // Launch the create object dialog
                    using (CreateADObjectDialog dialog = new CreateADObjectDialog(node.DirectoryObject, objTypeDict))
                    {
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            // The dialog performs the creation and reports the new DN, which is
                            // recorded for IsNewEntrySelected.
                            m_newObjects.Add(dialog.ObjectDn);
                            node.LoadChildren();
                        }
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private void DeleteContainerHandler(object sender, EventArgs e)
        {
            try
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    BrowserBaseNode node = m_treeNodeForContextMenu;
                    if (node != null && node.DirectoryObject != null)
                    {
                        // Domain objects are never deleted here, even if the handler is reached
                        // through a stale menu.
                        if (!node.DirectoryObject.Properties[AttributeType.ObjectClass].Contains(ClassType.DomainDns))
                        {
                            bool terminateDelete = false;
                            string confirm = string.Format(Properties.Resources.CONFIRM_DELETE_OBJECT, node.DirectoryObject.CanonicalName);
                            if (DialogResult.Yes != MessageBox.ShowQuestion(confirm))
                            {
                                terminateDelete = true;
                            }
                            else
                            {
                                // The DirectoryObject doesn't provide method to test whether the object
                                // has child or not. We have to do the time consumed work now by querying
                                // on the child objects
                                using (IDirectoryObjectCollection children = node.DirectoryObject.Find(SearchScope.OneLevel, SearchFilter.Present(AttributeType.Rdn)))
                                {
                                    if (children.GetOne() != null)
                                    {
                                        confirm = string.Format(Properties.Resources.CONFIRM_DELETE_CONTAINER_WITH_CHILD, node.DirectoryObject.CanonicalName);
                                        if (DialogResult.Yes != MessageBox.ShowQuestion(confirm))
                                        {
                                            terminateDelete = true;
                                        }
                                    }
                                }
                            }

                            if (terminateDelete == false)
                            {
                                // DN and parent are captured before DeleteTree, since the object
                                // is gone afterwards.
                                string deletedObjectDn = node.DirectoryObject.DN.ToString();
                                BrowserBaseNode parentNode = node.Parent as BrowserBaseNode;
                                // Deletes the object together with everything beneath it.
                                node.DirectoryObject.DeleteTree();

                                // Remove all related entries in our newly added cache
                                {
                                    // Matches the deleted DN and any DN ending in a comma plus it.
                                    // Example: deleting OU=A,DC=x removes OU=A,DC=x and
                                    // CN=B,OU=A,DC=x but keeps OU=XA,DC=x, because the leading
                                    // comma stops a partial name from matching.
                                    Predicate<string> predicate = delegate(string dn)
                                    {
                                        return String.Equals(dn, deletedObjectDn, StringComparison.InvariantCulture)
                                            || dn.EndsWith(String.Format(",{0}", deletedObjectDn), StringComparison.InvariantCulture);
                                    };

                                    m_newObjects.RemoveAll(predicate);
                                }

                                // Reloading the parent drops the deleted node from the tree; a
                                // top-level node has no parent and stays visible.
                                if (parentNode != null)
                                {
                                    parentNode.LoadChildren();
                                }
                            }
                        }
                    }
                }
            }
            catch (ZalmevikException exception)
            {
                MessageBox.ShowWarning(Properties.Resources.ERROR_DELETE_CONTAINER, exception);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                Log.Warning("Access denied when deleting container", exception);
                MessageBox.ShowWarning(Properties.Resources.ERROR_ACCESS_DENIED);
            }
        }

        /// <summary>
        /// Reloads the target node; LoadChildren reports its own errors, so no handler is needed
        /// here.
        /// </summary>
        private void RefreshContainerHandler(object sender, EventArgs e)
        {
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                BrowserBaseNode node = m_treeNodeForContextMenu;
                if (node != null)
                {
                    node.LoadChildren();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void m_okButton_Click(object sender, EventArgs e)
        {
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                bool isLoadChildrenSucceeded = true;

                // Entire-directory and domain nodes are checked by loading them, which may prompt
                // for credentials; container and OU nodes are accepted without a load.
                AuthenticationNode node = m_folderTree.SelectedNode as AuthenticationNode;
                if (node != null)
                {
                    // If the domain is not expanded before then expand it to
                    // make sure its children is loaded.
                    // The reason for not calling LoadChildren() directly is
                    // that LoadChildren() causes the domain to be loaded twice
                    // if the domain is already expanded before OK button is clicked.
                    // First, because OK button is clicked so the domain is expanded,
                    // then the AfterExpand event is fired and LoadChildren() is called.
                    // After that, LoadChildren() is called again.
                    if (!node.IsExpanded)
                    {
                        isLoadChildrenSucceeded = node.LoadChildren();
                    }
                }

                // A failed load keeps the dialog open, so OK cannot return a domain whose children
                // could not be read.
                if (isLoadChildrenSucceeded)
                {
                    CancelEventArgs args = new CancelEventArgs();
                    if (ValidateDataEvent != null)
                    {
                        ValidateDataEvent(this, args);
                    }
                    // Closes with OK only when no ValidateDataEvent handler set Cancel.
                    if (!args.Cancel)
                    {
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
            }
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it; the button's own DialogResult
            // already does the same.
            this.DialogResult = DialogResult.Cancel;
        }

        //
        // Component Designer defined forms definition
        //
        private System.Windows.Forms.TreeView m_folderTree;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList m_images;
        private System.Windows.Forms.Label m_descLabel;
        /// <summary>
        /// Designer-built layout: the ImageList key order here must match the Images enum, and the
        /// Create button starts disabled until AfterSelect enables it for a node that is not an
        /// entire-directory node.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DomainBrowser));
            this.m_descLabel = new System.Windows.Forms.Label();
            this.m_folderTree = new System.Windows.Forms.TreeView();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_images = new System.Windows.Forms.ImageList(this.components);
            this.m_createButton = new System.Windows.Forms.Button();
            this.m_helpProvider = new System.Windows.Forms.HelpProvider();
            this.SuspendLayout();
            // 
            // m_descLabel
            // 
            this.m_descLabel.Location = new System.Drawing.Point(11, 8);
            this.m_descLabel.Name = "m_descLabel";
            this.m_descLabel.Size = new System.Drawing.Size(312, 23);
            this.m_descLabel.TabIndex = 0;
            this.m_descLabel.Text = "Browse and select a container";
            // 
            // m_folderTree
            // 
            this.m_folderTree.Location = new System.Drawing.Point(11, 35);
            this.m_folderTree.Name = "m_folderTree";
            this.m_folderTree.Size = new System.Drawing.Size(304, 236);
            this.m_folderTree.TabIndex = 1;
            this.m_folderTree.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.m_folderTree_AfterCollapse);
            this.m_folderTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_folderTree_BeforeExpand);
            this.m_folderTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_folderTree_AfterSelect);
            this.m_folderTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_folderTree_MouseDown);
            this.m_folderTree.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.m_folderTree_AfterExpand);
            this.m_folderTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_folderTree_KeyUp);
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(157, 288);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 5;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(240, 288);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 6;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_images
            // 
            this.m_images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_images.ImageStream")));
            this.m_images.TransparentColor = System.Drawing.Color.Transparent;
            this.m_images.Images.SetKeyName(0, "1.ico");
            this.m_images.Images.SetKeyName(1, "2.ico");
            this.m_images.Images.SetKeyName(2, "ou.ico");
            this.m_images.Images.SetKeyName(3, "domain.ico");
            this.m_images.Images.SetKeyName(4, "entireDirectory.ico");
            this.m_images.Images.SetKeyName(5, "domainInvalid.ico");
            this.m_images.Images.SetKeyName(6, "entireDirectoryInvalid.ico");
            // 
            // m_createButton
            // 
            this.m_createButton.Enabled = false;
            this.m_createButton.Location = new System.Drawing.Point(73, 288);
            this.m_createButton.Name = "m_createButton";
            this.m_createButton.Size = new System.Drawing.Size(75, 23);
            this.m_createButton.TabIndex = 4;
            this.m_createButton.Text = "&Create...";
            this.m_createButton.Click += new System.EventHandler(this.CreateHandler);
            // 
            // DomainBrowser
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(325, 319);
            this.Controls.Add(this.m_createButton);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_folderTree);
            this.Controls.Add(this.m_descLabel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DomainBrowser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Browse for Container";
            this.Load += new System.EventHandler(this.DomainBrowser_Load);
            this.ResumeLayout(false);

        }
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "components", Justification = "components will be disposed when the form is disposed")]
        protected override void Dispose(bool disposing)
        {
        	// Disposing the designer container also disposes the ImageList created with it.
        	if (disposing && components != null)
        	{
        		components.Dispose();
        	}
        	base.Dispose(disposing);
        }
        #endregion
    }
}
