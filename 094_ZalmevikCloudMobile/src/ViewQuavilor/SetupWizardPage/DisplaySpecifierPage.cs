/*
 * Subclasses the shared display-specifier page. It loads the descriptions, the enable option and
 * header text from resources tied to this subclass's type, and it sets the page Description to a
 * fixed string in code rather than from resources.
 */
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;
using System.ComponentModel;

namespace Zalmevik.Cloud.Mobile.ViewQuavilor.SetupWizardPage
{
    /// <summary>
    /// The panel to change the GPO definitions
    /// </summary>
    public class DisplaySpecifierPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.DisplaySpecifierPage
    {
        private IContainer components = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DisplaySpecifierPage() : base()
        {
            // Runs after the base constructor; the Description assigned inside replaces any value
            // set by the base page.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Skips the container when it was never created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Zalmevik.Cloud.Mobile.ViewQuavilor.SetupWizardPage.DisplaySpecifierPage));
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_descriptions
            // 
            resources.ApplyResources(this.m_descriptions, "m_descriptions");
            // 
            // m_enableOption
            // 
            resources.ApplyResources(this.m_enableOption, "m_enableOption");
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // DisplaySpecifierPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Activate the Quavilor SDS CellWe EMM property pages in all Active Directory adminis" +
    "tration screens.";
            this.Name = "DisplaySpecifierPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
