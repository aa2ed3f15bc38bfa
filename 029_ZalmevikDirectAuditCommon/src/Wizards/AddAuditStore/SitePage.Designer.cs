extern alias gateway;
namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStore
{
    using Zalmevik.DirectAudit.Common.Logic.Api;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase;

    /// <summary>
    /// SitePage of AuditStore wizard.
    /// </summary>
    public class SitePage : Wizards.SitePage
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="SitePage"/> class.
        /// </summary>
        /// <param name="connection">The connection to the API.</param>
        /// <param name="forest">Accessor for getting ADSites and Subnets given a forest connection.</param>
        /// <param name="defaultSites">default Ad Site list</param>
        /// <param name="defaultSubnets">default Subnet list</param>
        public SitePage(Connection connection, Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest forest, string[] defaultSites, string[] defaultSubnets)
            : base(connection, forest, defaultSites, defaultSubnets)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Validate the site selection.
        /// </summary>
        /// <param name="connection">The API connection.</param>
        protected override void ValidateSite(Connection connection)
        {
            foreach (string site in this.ADSites)
            {
                Logic.Validation.ValidateAuditStoreSite(connection, site, Affinity);
            }

            foreach (string subnet in this.Subnets)
            {
                Logic.Validation.ValidateAuditStoreSite(connection, subnet, Affinity);
            }
        }

        /// <summary>
        /// Gets or sets the affinity used to validate the sites. 
        /// </summary>
        public AffinityType Affinity { get; set; }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = "Enter the sites or subnets this Audit Store will serve.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // SitePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the sites or subnets this Audit Store will serve.";
            this.Name = "SitePage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
