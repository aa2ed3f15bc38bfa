using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// Picks the Active Directory sites a database serves: the sites of the current forest, ticked
    /// in a list, and one site of another forest typed in the form forest/site. Site names are
    /// given in the form forest/site that AdSite writes.
    /// </summary>
    public class AddSiteDialog : Form
    {
        private ADForest m_forest;
        private CheckedListBox m_siteList;
        private Label m_remoteLabel;
        private TextBox m_remoteSite;
        private Button m_okButton;
        private Button m_cancelButton;

        public AddSiteDialog(ADForest forest)
        {
            m_forest = forest;
            InitializeComponent();
            LoadSites();
        }

        /// <summary>
        /// The ticked sites of the current forest.
        /// </summary>
        public string[] SelectedSites
        {
            get
            {
                List<string> result = new List<string>();
                foreach (object item in m_siteList.CheckedItems)
                {
                    result.Add((string)item);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// The site of another forest typed by the user; empty when none.
        /// </summary>
        public string RemoteSite
        {
            get { return m_remoteSite.Text.Trim(); }
        }

        /// <summary>
        /// Lists the sites of the forest; the list stays empty when the forest cannot be reached.
        /// </summary>
        private void LoadSites()
        {
            if (m_forest == null)
            {
                return;
            }
            try
            {
                System.DirectoryServices.ActiveDirectory.Forest forest = System.DirectoryServices.ActiveDirectory.Forest.GetForest(
                    new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Forest, m_forest.Name));
                foreach (System.DirectoryServices.ActiveDirectory.ActiveDirectorySite site in forest.Sites)
                {
                    m_siteList.Items.Add(new AdSite(site.Name, forest.Name).ToString());
                }
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Log.Warning("Unable to list the sites of forest {0}: {1}", m_forest.Name, e.Message);
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // A typed site must name its forest; otherwise the dialog stays open.
            if (RemoteSite.Length > 0)
            {
                try
                {
                    new AdSite(RemoteSite);
                }
                catch (ArgumentException)
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Properties.Resources.ERROR_INVALID_ADSITE);
                    return;
                }
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.m_siteList = new CheckedListBox();
            this.m_remoteLabel = new Label();
            this.m_remoteSite = new TextBox();
            this.m_okButton = new Button();
            this.m_cancelButton = new Button();
            this.SuspendLayout();
            this.m_siteList.CheckOnClick = true;
            this.m_siteList.Location = new Point(12, 12);
            this.m_siteList.Name = "m_siteList";
            this.m_siteList.Size = new Size(330, 154);
            this.m_remoteLabel.AutoSize = true;
            this.m_remoteLabel.Location = new Point(12, 176);
            this.m_remoteLabel.Name = "m_remoteLabel";
            this.m_remoteLabel.Text = "Site of another forest (forest/site):";
            this.m_remoteSite.Location = new Point(12, 194);
            this.m_remoteSite.Name = "m_remoteSite";
            this.m_remoteSite.Size = new Size(330, 20);
            this.m_okButton.Location = new Point(186, 226);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
            this.m_cancelButton.DialogResult = DialogResult.Cancel;
            this.m_cancelButton.Location = new Point(267, 226);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Text = "Cancel";
            this.AcceptButton = this.m_okButton;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new Size(354, 261);
            this.Controls.Add(this.m_siteList);
            this.Controls.Add(this.m_remoteLabel);
            this.Controls.Add(this.m_remoteSite);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddSiteDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Sites";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
