extern alias gateway;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// This wizard page allows users to select the sites that the database, such as the management database
    /// and audit database, would serve.
    /// </summary>
    public partial class SitePage : WizardPage
    {
        /// <summary>
        /// The current domain forest
        /// </summary>
        private ADForest m_forest;
        private Connection m_connection;

        /// <summary>
        /// Constructor.
        /// </summary> 
        private SitePage()
            : base()
        {
            // This constructor leaves m_connection and m_forest null, so SitePage_Next never calls
            // ValidateSite.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor.
        /// </summary> 
        protected SitePage(Connection connection, ADForest forest)
            : this(connection, forest, null, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="forest">The current forest to which the database would be attached.</param>
        /// <param name="defaultSites">The default site names.</param>
        /// <param name="defaultSubnets">The default subnet names.</param>
        protected SitePage(Connection connection, ADForest forest, string[] defaultSites, string[] defaultSubnets)
            : base()
        {
            InitializeComponent();

            // The connection may be null, in which case Next skips ValidateSite.
            this.m_connection = connection;
            this.m_forest = forest;

            // Null defaults leave the list empty, so IsValid stays false until the user adds an
            // entry.
            if (defaultSites != null)
            {
                foreach (string site in defaultSites)
                {
                    // AddSite drops duplicate names, so a repeated default appears only once.
                    AddSite(site, SiteType.ADSite);
                }
            }

            if (defaultSubnets != null)
            {
                foreach (string subnet in defaultSubnets)
                {
                    AddSite(subnet, SiteType.Subnet);
                }
            }
        }

        /// <summary>
        /// Determine whether the input is valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // The page counts as valid only while at least one site or subnet is listed.
                return m_siteList.Items.Count > 0;
            }
        }

        /// <summary>
        /// Gets a list of names of sites selected by users.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ADSites
        {
            get
            {
                List<string> result = new List<string>();

                foreach (ListViewItem item in m_siteList.Items)
                {
                    // Tag holds the SiteType that AddSite stored, so this cast holds only for
                    // items added through AddSite.
                    if ((SiteType)item.Tag == SiteType.ADSite)
                    {
                        result.Add(item.Name);
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Gets a list of names of subnets selected by users.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] Subnets
        {
            get
            {
                List<string> result = new List<string>();

                foreach (ListViewItem item in m_siteList.Items)
                {
                    if ((SiteType)item.Tag == SiteType.Subnet)
                    {
                        result.Add(item.Name);
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Gets the summary of the sites.
        /// </summary>
        public string SiteSummary
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (ListViewItem item in m_siteList.Items)
                {
                    // Sites and subnets appear together, in list order, each formatted through the
                    // INDENT_SPACE resource with the name as argument {0}.
                    sb.AppendFormat(global::Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, item.Name);
                }
                return sb.ToString();
            }
        }


        /// <summary>
        /// Add a site or subnet to the site list.
        /// </summary>
        /// <param name="site">The site or subnet name.</param>
        /// <param name="type">The type of the site or subnet.</param>
        protected void AddSite(string site, SiteType type)
        {
            // The name is also the item key, and a name already present is skipped whatever its
            // type. A subnet cannot share a name with a listed site, and list-view keys match
            // without regard to case.
            if (!m_siteList.Items.ContainsKey(site))
            {
                ListViewItem item = new ListViewItem(new string[] { site, Logic.Api.Site.GetType(type) });
                item.Name = site;
                item.Tag = type;
                m_siteList.Items.Add(item);
            }
        }

        /// <summary>
        /// This does nothing here; an override rejects the selection by throwing
        /// DirectAuditException, which stops Next.
        /// </summary>
        protected virtual void ValidateSite(Connection connection)
        {
        }

        #region Event handler
        /// <summary>
        /// Event handler for Add button.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event argument</param>
        private void m_siteButton_Click(object sender, EventArgs e)
        {
            using (AddSiteDialog addSiteDlg = new AddSiteDialog(m_forest))
            {
                if (addSiteDlg.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        // Redraw is suspended while several items are added; the finally block
                        // makes sure EndUpdate runs even if an add throws.
                        m_siteList.BeginUpdate();

                        foreach (string newSite in addSiteDlg.SelectedSites)
                        {
                            Log.Verbose("Site: {0}", newSite);
                            AddSite(newSite, SiteType.ADSite);
                        }

                        // The remote site is added as an AD site in addition to the selected
                        // sites; null or empty is ignored.
                        string site = addSiteDlg.RemoteSite;
                        if (!String.IsNullOrEmpty(site))
                        {
                            AddSite(site, SiteType.ADSite);
                        }
                    }
                    finally
                    {
                        m_siteList.EndUpdate();
                        //also need to update the button's state, and update wizard's state
                        StateChangedHandler(sender, e); 
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for Add Subnet button
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event argument</param>
        private void m_subnetButton_Click(object sender, EventArgs e)
        {
            using (AddSubnetDialog addSubnetDlg = new AddSubnetDialog())
            {
                if (addSubnetDlg.ShowDialog(this) == DialogResult.OK)
                {
                    Log.Verbose("Subnet: {0}", addSubnetDlg.Subnet);
                    AddSite(addSubnetDlg.Subnet, SiteType.Subnet);
                    // The wizard state is refreshed so IsValid is read again after the addition.
                    StateChangedHandler(sender, e);
                }
            }
        }

        private void m_removeButton_Click(object sender, EventArgs e)
        {
            m_siteList.BeginUpdate();

            try
            {
                foreach (ListViewItem item in m_siteList.SelectedItems)
                {
                    Log.Verbose("Item: {0}", item.Name);
                    m_siteList.Items.Remove(item);
                }
            }
            finally
            {
                m_siteList.EndUpdate();
                // This runs in finally, so IsValid is read again even when the list has just been
                // emptied.
                StateChangedHandler(sender, e);
            }
        }

        private void m_siteList_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_removeButton.Enabled = m_siteList.SelectedItems.Count > 0;
        }

        private void SitePage_Next(object sender, Wizard.WizardEventArgs args)
        {
            // Without a connection there is nothing to check against, so Next goes ahead.
            if (this.m_connection != null)
            {
                try
                {
                    using (new CursorSwitch(this, Cursors.WaitCursor))
                    {
                        ValidateSite(m_connection);
                    }
                }
                catch (DirectAuditException ex)
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ex.Message);
                    // Only DirectAuditException is turned into a warning and a cancelled step;
                    // other exceptions are not caught here.
                    args.Cancel = true;
                }
            }
        }
        #endregion
    }
}
