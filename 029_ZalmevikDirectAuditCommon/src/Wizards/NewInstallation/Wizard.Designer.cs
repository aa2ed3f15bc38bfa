using Zalmevik.DirectAudit.Common.Properties;
namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    partial class Wizard
    {
        /// <summary>
        /// Component designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any object being used.
        /// </summary>
        /// <param name="disposing">True if is managed object.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_commitThread != null)
                {
                    m_commitThread.Dispose();
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support -
        /// do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // Wizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "New Installation Wizard";
            this.Cancel += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            this.Next += new  Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Next);
            this.Finish += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Finish);
            this.WizardClosing += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(Wizard_HelpRequested);
        }


        #endregion
    }
}
