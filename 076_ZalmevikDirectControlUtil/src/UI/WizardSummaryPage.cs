/*
 * Shows a summary page with read-only multi-line text and a check box whose panel
 * EnableOptionPanel makes visible. Validity combines the base rule with a flag set through
 * SetValidity. A help keyword can be given at construction or later through SetHelpProvider.
 */
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
    public class WizardSummaryPage : WizardPage
    {
        private System.Windows.Forms.TextBox m_summaryField;
        private System.Windows.Forms.Panel m_optionPanel;
        private System.Windows.Forms.CheckBox m_option;
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardSummaryPage));
            this.m_summaryField = new System.Windows.Forms.TextBox();
            this.m_optionPanel = new System.Windows.Forms.Panel();
            this.m_option = new System.Windows.Forms.CheckBox();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_optionPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            resources.ApplyResources(this.panel3, "panel3");
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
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
            this.m_mainPanel.Controls.Add(this.m_summaryField);
            this.m_mainPanel.Controls.Add(this.m_optionPanel);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            // 
            // m_summaryField
            // 
            resources.ApplyResources(this.m_summaryField, "m_summaryField");
            this.m_summaryField.Name = "m_summaryField";
            this.m_summaryField.ReadOnly = true;
            this.m_helpProvider.SetShowHelp(this.m_summaryField, ((bool)(resources.GetObject("m_summaryField.ShowHelp"))));
            this.m_summaryField.TabStop = false;
            // 
            // m_optionPanel
            // 
            this.m_optionPanel.Controls.Add(this.m_option);
            resources.ApplyResources(this.m_optionPanel, "m_optionPanel");
            this.m_optionPanel.Name = "m_optionPanel";
            this.m_helpProvider.SetShowHelp(this.m_optionPanel, ((bool)(resources.GetObject("m_optionPanel.ShowHelp"))));
            // 
            // m_option
            // 
            resources.ApplyResources(this.m_option, "m_option");
            this.m_option.Name = "m_option";
            this.m_helpProvider.SetShowHelp(this.m_option, ((bool)(resources.GetObject("m_option.ShowHelp"))));
            // 
            // WizardSummaryPage
            // 
            resources.ApplyResources(this, "$this");
            this.m_helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "WizardSummaryPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_optionPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Starts as true, so the page stays valid until SetValidity(false) is called.
        /// </summary>
        private bool m_isValid = true;   // the Wizard page is valid flag

        public WizardSummaryPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to the default constructor so the text box exists before the summary is written.
        /// </summary>
        public WizardSummaryPage(string summary)
            : this()
        {
            m_summaryField.Text = summary;
        }

        //<summary>
        // extened method provide extra help keyword parameter
        //</summary>
        public WizardSummaryPage(string summary, string helpKeyword)
            : this()
        {
            m_summaryField.Text = summary;

            m_helpProvider.SetHelpKeyword(this, helpKeyword);
        }
        public void EnableOptionPanel(string optionText)
        {
            m_optionPanel.Visible = true;
            m_option.Text = optionText;
        }
        #region Public Properties
        /// <summary>
        /// The getter joins the lines with a newline character and the setter splits on that
        /// character, so a two-line value round-trips as the same two lines.
        /// </summary>
        public string Summary
        {
            get
            {
                // the return value should be of multiline format
                return string.Join("\n", m_summaryField.Lines);
            }
            set
            {
                // Explicit clear the Textbox value.
                if (value == null)
                {
                    // Null is handled here because Split cannot be called on it; the box is
                    // emptied instead.
                    m_summaryField.Text = null;
                    return;
                }

                //-- Content is by lines
                m_summaryField.Lines = value.Split(new char[] { '\n' });
            }
        }

        public bool OptionChecked
        {
            get
            {
                return m_option.Checked;
            }
            set
            {
                m_option.Checked = value;
            }
        }
        public bool OptionEnabled
        {
            get
            {
                return m_option.Enabled;
            }
            set
            {
                m_option.Enabled = value;
            }
        }
        public override bool IsValid
        {
            get
            {
                // Both conditions must hold. The base always returns true, so in practice
                // m_isValid decides.
                return base.IsValid && m_isValid;
            }
        }
        public void SetValidity(bool isValid)
        {
            m_isValid = isValid;
        }

        public void SetHelpProvider(string keyword)
        {
            this.m_helpProvider.SetHelpKeyword(this, keyword);
        }
        #endregion
    }
}
