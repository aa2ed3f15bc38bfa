/*
 * Subclasses the shared connection-test wizard page and, when constructed, reapplies text, layout
 * and help settings from resources tied to this subclass's type. These cover the header, success,
 * failure, progress, routine-list and footer areas; no behavior is overridden.
 */
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;
using System.ComponentModel;

namespace Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage
{
    /// <summary>
    /// A view of the status of the routine to make sure this deployment is able to connect to the proxy service.
    /// </summary>
    public class ConnectionTestPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ConnectionTestPage
    {
        private IContainer components = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConnectionTestPage() : base()
        {
            // Runs after the base constructor, so the resource values applied here replace the
            // base page's settings.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Called last so the inherited controls are released after this class's own container.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage.ConnectionTestPage));
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_layoutPanel.SuspendLayout();
            this.m_successPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_successIcon)).BeginInit();
            this.m_failurePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_failureIcon)).BeginInit();
            this.m_footerPanel.SuspendLayout();
            this.m_progressPanel.SuspendLayout();
            this.m_routineScrollPanel.SuspendLayout();
            this.SuspendLayout();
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
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_layoutPanel
            // 
            resources.ApplyResources(this.m_layoutPanel, "m_layoutPanel");
            // 
            // m_successPanel
            // 
            resources.ApplyResources(this.m_successPanel, "m_successPanel");
            // 
            // m_successIcon
            // 
            resources.ApplyResources(this.m_successIcon, "m_successIcon");
            // 
            // m_successMessage
            // 
            resources.ApplyResources(this.m_successMessage, "m_successMessage");
            // 
            // m_failurePanel
            // 
            resources.ApplyResources(this.m_failurePanel, "m_failurePanel");
            // 
            // m_failureIcon
            // 
            resources.ApplyResources(this.m_failureIcon, "m_failureIcon");
            // 
            // m_failureMessage
            // 
            resources.ApplyResources(this.m_failureMessage, "m_failureMessage");
            // 
            // m_footerPanel
            // 
            resources.ApplyResources(this.m_footerPanel, "m_footerPanel");
            // 
            // m_retryButton
            // 
            resources.ApplyResources(this.m_retryButton, "m_retryButton");
            this.m_helpProvider.SetShowHelp(this.m_retryButton, ((bool)(resources.GetObject("m_retryButton.ShowHelp"))));
            // 
            // m_exportButton
            // 
            resources.ApplyResources(this.m_exportButton, "m_exportButton");
            // 
            // m_progressPanel
            // 
            resources.ApplyResources(this.m_progressPanel, "m_progressPanel");
            // 
            // m_progressStatus
            // 
            resources.ApplyResources(this.m_progressStatus, "m_progressStatus");
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            // 
            // m_skipDesc
            // 
            resources.ApplyResources(this.m_skipDesc, "m_skipDesc");
            // 
            // m_routineScrollPanel
            // 
            resources.ApplyResources(this.m_routineScrollPanel, "m_routineScrollPanel");
            // 
            // m_routinesPanel
            // 
            resources.ApplyResources(this.m_routinesPanel, "m_routinesPanel");
            // 
            // m_exportLogsDialog
            // 
            resources.ApplyResources(this.m_exportLogsDialog, "m_exportLogsDialog");
            // 
            // ConnectionTestPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.m_successPanel.ResumeLayout(false);
            this.m_successPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_successIcon)).EndInit();
            this.m_failurePanel.ResumeLayout(false);
            this.m_failurePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_failureIcon)).EndInit();
            this.m_footerPanel.ResumeLayout(false);
            this.m_progressPanel.ResumeLayout(false);
            this.m_progressPanel.PerformLayout();
            this.m_routineScrollPanel.ResumeLayout(false);
            this.m_routineScrollPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
