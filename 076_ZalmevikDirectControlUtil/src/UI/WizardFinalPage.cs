/*
 * A closing wizard page built on WizardWelcomePage that adds a read-only summary box and reports
 * no previous page. Because PreviousPage reads as null, the Wizard disables Back on this page and
 * StepBack cannot leave it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
    public class WizardFinalPage : WizardWelcomePage
    {
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TextBox m_txtSummary;
        private System.Windows.Forms.Label label2;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardFinalPage));
            this.m_txtSummary = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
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
            this.m_mainPanel.Controls.Add(this.m_txtSummary);
            this.m_mainPanel.Controls.Add(this.label2);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            this.m_mainPanel.Controls.SetChildIndex(this.label2, 0);
            this.m_mainPanel.Controls.SetChildIndex(this.m_txtSummary, 0);
            // 
            // m_txtSummary
            // 
            this.m_txtSummary.AcceptsReturn = true;
            resources.ApplyResources(this.m_txtSummary, "m_txtSummary");
            this.m_txtSummary.BackColor = System.Drawing.SystemColors.Window;
            this.m_txtSummary.Name = "m_txtSummary";
            this.m_txtSummary.ReadOnly = true;
            this.m_txtSummary.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // WizardFinalPage
            // 
            resources.ApplyResources(this, "$this");
            this.m_helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "WizardFinalPage";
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

        public string Summary
        {
            get
            {
                return m_txtSummary.Text;
            }
            set
            {
                m_txtSummary.Text = value;
            }
        }

        /// <summary>
        /// The getter always returns null, while the setter still stores the value in the base
        /// page.
        /// </summary>
        public override WizardPage PreviousPage
        {
            get
            {
                return null;
            }
            set
            {
                base.PreviousPage = value;
            }
        }

        public WizardFinalPage()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// If the summary box has focus when loading, the caret moves to the end of the text rather
        /// than selecting it all.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (m_txtSummary.Focused)
            {
                m_txtSummary.SelectionStart = m_txtSummary.TextLength;
            }
            base.OnLoad ( e );
        }
    }
}
