/*
 * Builds the closing page of a wizard on top of the welcome page. It adds a read-only scrolling
 * summary box, a closing instruction label and a hidden checkbox to the inherited main panel.
 * Callers fill the box through Summary, reveal the checkbox with ShowOptionPanel or OptionVisible,
 * and read the user's choice through OptionChecked. Errors show as an ErrorProvider icon beside
 * the summary box. PreviousPage always reads as null on this page.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;

#endregion

namespace Zalmevik.Garratia.Windows.Wizard
{
    /// <summary>
    /// Final page shown in the wizard.
    /// </summary>
    public class WizardFinalPage : WizardWelcomePage
    {
        /// <summary>
        /// Owns the ErrorProvider, which is created with this container, so Dispose releases it.
        /// </summary>
        System.ComponentModel.IContainer components;

        /// <summary>
        /// Backs Summary and is the control the error icon attaches to.
        /// </summary>
        TextBox m_txtSummary;
        /// <summary>
        /// Hidden until shown; its SetChildIndex call runs last, so it sits in front of label2,
        /// which it overlaps (y 222 against 227).
        /// </summary>
        CheckBox m_option;
        private ErrorProvider m_errorProvider;
        /// <summary>
        /// Backs FinalDescription.
        /// </summary>
        private Label label2;

        /// <summary>
        /// Initialize controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_txtSummary = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_option = new System.Windows.Forms.CheckBox();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_title
            // 
            this.m_title.AutoEllipsis = true;
            this.m_title.Location = new System.Drawing.Point(9, 13);
            this.m_title.Size = new System.Drawing.Size(302, 48);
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
            this.m_mainPanel.Controls.Add(this.m_option);
            this.m_mainPanel.Controls.Add(this.m_txtSummary);
            this.m_mainPanel.Controls.Add(this.label2);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            this.m_mainPanel.Controls.SetChildIndex(this.m_title, 0);
            this.m_mainPanel.Controls.SetChildIndex(this.m_description, 0);
            this.m_mainPanel.Controls.SetChildIndex(this.label2, 0);
            this.m_mainPanel.Controls.SetChildIndex(this.m_txtSummary, 0);
            this.m_mainPanel.Controls.SetChildIndex(this.m_option, 0);
            // 
            // m_txtSummary
            // 
            this.m_txtSummary.AcceptsReturn = true;
            this.m_txtSummary.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_txtSummary.BackColor = System.Drawing.SystemColors.Window;
            this.m_txtSummary.Location = new System.Drawing.Point(12, 64);
            this.m_txtSummary.Multiline = true;
            this.m_txtSummary.Name = "m_txtSummary";
            this.m_txtSummary.ReadOnly = true;
            this.m_txtSummary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_txtSummary.Size = new System.Drawing.Size(299, 152);
            this.m_txtSummary.TabIndex = 8;
            this.m_txtSummary.TabStop = false;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.label2.Location = new System.Drawing.Point(9, 227);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(304, 23);
            this.label2.TabIndex = 9;
            this.label2.Text = "To close this wizard, click Finish.";
            // 
            // m_option
            // 
            this.m_option.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.m_option.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.m_option.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_option.Location = new System.Drawing.Point(12, 222);
            this.m_option.Name = "m_option";
            this.m_helpProvider.SetShowHelp(this.m_option, false);
            this.m_option.Size = new System.Drawing.Size(301, 55);
            this.m_option.TabIndex = 10;
            this.m_option.Text = "Test";
            this.m_option.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.m_option.Visible = false;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // WizardFinalPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.m_helpProvider.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Name = "WizardFinalPage";
            this.m_helpProvider.SetShowHelp(this, true);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Gets/sets the summary text. This display the text in a multi-line text box.
        /// </summary>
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
        /// Gets/sets the Back button's enable setting.
        /// </summary>
        public override WizardPage PreviousPage
        {
            // Always null, whatever was stored, so this page reports no page to go back to.
            get
            {
                return null;
            }

            // Still stores the link through the base setter, which also points the given page's
            // NextPage at this page.
            set
            {
                base.PreviousPage = value;
            }
        }

        /// <summary>
        /// Gets/sets the final description.
        /// </summary>
        protected string FinalDescription
        {
            get
            {
                return label2.Text;
            }
            set
            {
                label2.Text = value;
            }
        }

        /// <summary>
        /// Show the option panel with specific option text.
        /// </summary>
        /// <param name="optionText">The option text</param>
        public void ShowOptionPanel(string optionText)
        {
            // Text is set after Visible, so a null or empty optionText still leaves the box shown.
            m_option.Visible = true;
            m_option.Text = optionText;
        }

        /// <summary>
        /// Show the error icon with default error tip.
        /// </summary>
        public void ShowErrorNotification()
        {
            // Uses the resource text as the tooltip.
            ShowErrorNotification(Properties.Resources.WIZARD_ERROR_TIP);
        }

        /// <summary>
        /// Show the error icon with specific error tip.
        /// </summary>
        /// <param name="errorTip">The error tip</param>
        public void ShowErrorNotification(string errorTip)
        {
            // Places the icon at the box's bottom-right corner before the tip is set.
            m_errorProvider.SetIconAlignment(m_txtSummary, ErrorIconAlignment.BottomRight);
            m_errorProvider.SetError(m_txtSummary, errorTip);
        }

        /// <summary>
        /// Get/Set the option checkbox Enabled attribute.
        /// </summary>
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

        /// <summary>
        /// Get/Set the option checkbox Checked attribute.
        /// </summary>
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

        /// <summary>
        /// Get/Set the option checkbox Visibility.
        /// </summary>
        public bool OptionVisible
        {
            get
            {
                return m_option.Visible;
            }
            set
            {
                m_option.Visible = value;
            }
        }

        /// <summary>
        /// Initialize controls.
        /// </summary>
        public WizardFinalPage()
        {
            // Base constructors run first, so the inherited panels exist before this adds to them.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is true only from an explicit Dispose call, so the container is not touched
            // during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Puts the caret after the last character, so a 120-character summary gets
            // SelectionStart 120; this runs before base.OnLoad raises Load.
            if (m_txtSummary.Focused)
            {
                m_txtSummary.SelectionStart = m_txtSummary.TextLength;
            }

            base.OnLoad(e);
        }
    }
}
