using System;
using System.Windows.Forms;

using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// A wizard page used to specify the Active Directory container where the new installation is
    /// published (its service connection point); left empty, the installation is not published.
    /// </summary>
    public class PublicationPage : WizardPage
    {
        private Provider m_provider;
        private Label m_locationLabel;
        private TextBox m_location;
        private Button m_browseButton;

        public PublicationPage(Provider provider)
        {
            m_provider = provider;
            InitializeComponent();
        }

        /// <summary>
        /// Gets the distinguished name of the container to publish to; empty: no publication.
        /// </summary>
        public string PublicationLocation
        {
            get { return m_location.Text.Trim(); }
        }

        private void m_browseButton_Click(object sender, EventArgs e)
        {
            using (DomainBrowser dialog = new DomainBrowser(m_provider.Forest, DomainBrowser.BrowserScope.EntireDirectory, ClassType.Container, ClassType.OU))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.SelectedEntry != null)
                {
                    m_location.Text = dialog.SelectedEntry.DN.ToString();
                }
            }
        }

        private void InitializeComponent()
        {
            this.m_locationLabel = new Label();
            this.m_location = new TextBox();
            this.m_browseButton = new Button();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            this.m_locationLabel.AutoSize = true;
            this.m_locationLabel.Location = new System.Drawing.Point(0, 8);
            this.m_locationLabel.Name = "m_locationLabel";
            this.m_locationLabel.Text = "&Publish the installation to this container:";
            this.m_location.Location = new System.Drawing.Point(0, 28);
            this.m_location.Name = "m_location";
            this.m_location.Size = new System.Drawing.Size(330, 20);
            this.m_browseButton.Location = new System.Drawing.Point(336, 26);
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.Size = new System.Drawing.Size(75, 23);
            this.m_browseButton.Text = "B&rowse...";
            this.m_browseButton.Click += new EventHandler(this.m_browseButton_Click);
            this.m_mainPanel.Controls.Add(this.m_browseButton);
            this.m_mainPanel.Controls.Add(this.m_location);
            this.m_mainPanel.Controls.Add(this.m_locationLabel);
            this.Name = "PublicationPage";
            this.Title = "Publication";
            this.Description = "Specify where the installation is published in Active Directory.";
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
