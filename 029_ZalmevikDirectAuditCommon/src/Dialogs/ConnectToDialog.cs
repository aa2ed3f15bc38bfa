/*
 * Lets the user pick an installation found in Active Directory and connects the shared Session to
 * one of its databases. On Load it shows the search scope (the whole forest when a global catalog
 * is available, otherwise one domain) and starts the installation list loading from the session's
 * Provider. Browse is disabled during each load, and LoadCompleted re-enables it. Browse can swap
 * in a new Provider for a chosen domain or forest and reload. The OK click picks a database and
 * connects, and on failure it either keeps the dialog open or sets flags telling the caller to
 * show a database selection dialog next.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;


namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// This class implements the locate DirectAudit database dialog
    /// </summary>
    public partial class ConnectToDialog : Form
    {
        #region Members
        /// <summary>
        /// Shared with the caller; Browse replaces its Provider and OK connects it, so both changes
        /// last after the dialog closes, even on Cancel.
        /// </summary>
        private Session m_session;
        /// <summary>
        /// Set to true only by the OK handler, when no database could be picked or the connection
        /// failed while several databases exist.
        /// </summary>
        private bool m_showSelectDatabase;
        private string m_selectDatabaseDescription;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session">A session object on this dialog</param>
        public ConnectToDialog(Session session)
        {
            // Reads from session before storing it, so a null session fails here.
            Log.Verbose("Domain controller: {0}", session.DomainController);
            InitializeComponent();
            m_session = session;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Show "Select Database" dialog when returns from this dialog
        /// </summary>
        public bool ShowSelectDatabaseDialog
        {
            get
            {
                return m_showSelectDatabase;
            }
        }
        /// <summary>
        /// The description for "Select Database" dialog
        /// </summary>
        public string SelectDatabaseDescription
        {
            get
            {
                return m_selectDatabaseDescription;
            }
        }
        /// <summary>
        /// The selected installation
        /// </summary>
        public InstallData? SelectedInstall
        {
            get
            {
                // Null when nothing is selected in the list.
                return m_installList.SelectedInstall;
            }
        }
        #endregion
        #region Methods
        private void ConnectToDialog_Load(object sender, EventArgs e)
        {
            // Display the current forest
            if (m_session.Provider.GlobalCatalogAvailable)
            {
                m_forest.Text = string.Format(CultureInfo.CurrentCulture, Resources.ENTIRE_FOREST_TITLE, m_session.Provider.Forest);
            }
            else
            {
                // Only scoped in one domain
                m_forest.Text = m_session.Provider.Domain.ToString();
            }
            Log.Verbose("Search DirectAudit Installation from default location '{0}'", m_forest.Text);

            // Disabled until m_installList raises LoadCompleted, so no second load starts during
            // the current one.
            m_browseButton.Enabled = false;
            m_installList.LoadInstallations(m_session.Provider);
        }

        private void m_browseButton_Click(object sender, EventArgs e)
        {
            // The browser starts at the current forest and offers only domain objects.
            using (DomainBrowser dialog = new DomainBrowser(m_session.Provider.Forest,
				DomainBrowser.BrowserScope.EntireDirectory, true, new ClassType[] { ClassType.DomainDns }))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Provider provider = null;
                    // default domain
                    if (dialog.SelectedEntry != null)
                    {
                        ADForest forest = dialog.SelectedEntry.DirectoryService as ADForest;
                        if (forest != null)
                        {
                            Log.Verbose("Search DirectAudit Installation from domain '{0}'", dialog.SelectedEntry.DN.Domain);

                            provider = new Provider();
                            provider.Connect(forest);
                            provider.SearchRoot = dialog.SelectedEntry;
                            m_forest.Text = dialog.SelectedEntry.DN.Domain;
                        }
                    }
                    else if (dialog.SelectedDirectoryService != null)
                    {
                        ADForest forest = dialog.SelectedDirectoryService as ADForest;
                        if (forest != null)
                        {
                            // A forest without a default global catalog only raises a warning, and
                            // provider stays null.
                            if (!string.IsNullOrEmpty(forest.DefaultGlobalCatalog))
                            {
                                Log.Verbose("Search DirectAudit Installation from forest '{0}'", forest.ToString());

                                provider = new Provider();
                                provider.Connect(forest);
                                m_forest.Text = string.Format(CultureInfo.CurrentCulture, Resources.ENTIRE_FOREST_TITLE, forest);
                            }
                            else
                            {
                                MessageBox.ShowWarning(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_NO_AVAILABLE_GC, forest));
                            }
                        }
                    }

                    // Provider is still null when nothing usable was chosen, so the session and
                    // the list stay as they were.
                    if (provider != null)
                    {
                        m_session.Provider = provider;
                        m_browseButton.Enabled = false;
                        m_installList.LoadInstallations(provider);
                    }
                }
            }
        }

        private void m_installList_ItemSelectionChanged(object sender, EventArgs e)
        {
            m_okButton.Enabled = m_installList.SelectedInstall != null;
        }

        private void m_installList_DoubleClick(object sender, EventArgs e)
        {
            if (m_installList.SelectedInstall != null)
            {
                m_okButton.PerformClick();
            }
        }

        private void m_installList_LoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            m_browseButton.Enabled = true;
            // The list may already have a selection after loading, so OK is set from it instead of
            // being left disabled.
            m_okButton.Enabled = m_installList.SelectedInstall != null;
        }

        /// <summary>
        /// The button sets DialogResult.OK before this runs, so the handler can still set it back
        /// to None to keep the dialog open.
        /// </summary>
        private void m_okButton_Click(object sender, EventArgs e)
        {
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                if (m_installList.SelectedInstall != null)
                {
                    // BestMatchDatabase wins; without it, only an installation with exactly one
                    // database gets a fallback. With 0 or 2+ databases and no best match, site
                    // stays null.
                    DatabaseData? site = m_installList.SelectedInstall.Value.BestMatchDatabase;
                    if (site == null)
                    {
                        // If there is only one database, connect to it
                        if (m_installList.SelectedInstall.Value.ManagementDatabases.Length == 1)
                        {
                            site = m_installList.SelectedInstall.Value.ManagementDatabases[0];
                            Log.Verbose("Installation contains only one Audit Server {0} {1} {2}",
                                site.Value.Name, site.Value.Server, site.Value.Database);
                        }
                    }

                    if (site != null)
                    {
                        try
                        {
                            // Only the exception type caught below is handled; any other exception
                            // leaves this handler.
                            m_session.Connect(site.Value.Server, site.Value.Database, site.Value.AdditionalConnectionParameters);
                        }
                        catch (DirectAuditException exception)
                        {
                            Log.Error("Failed to connect to the Audit Server, error={0}", exception.Message);

                            // Detail message
                            MessageBox.ShowWarning(exception.Message);
                            // If there is only one database, always let user to choose database server if it cannot connect to the local site database
                            if (m_installList.SelectedInstall.Value.ManagementDatabases.Length == 1)
                            {
                                DialogResult = DialogResult.None;
                            }
                            else
                            {
                                // Description message
                                m_showSelectDatabase = true;
                                m_selectDatabaseDescription = Resources.CANNOT_CONNECT_TO_LOCAL_SITE_DB_DESC;
                            }
                        }
                    }
                    else
                    {
                        // The dialog still closes with OK, and the caller shows the selection
                        // dialog with this description.
                        Log.Verbose("No local site Audit Server found in installation");
                        m_showSelectDatabase = true;
                        m_selectDatabaseDescription = Resources.NO_LOCAL_SITE_DB_DESC;
                    }
                }
            }
        }

        private void ConnectToDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_D_Connect_To.html");
        }
        #endregion
    }
}
