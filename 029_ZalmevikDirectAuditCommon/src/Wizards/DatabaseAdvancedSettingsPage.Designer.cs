#define CODE_ANALYSIS

using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    public class DatabaseAdvancedSettingsPage : WizardPage
    {
        /// <since>1.1</since>
        public DatabaseAdvancedSettingsPage()
        {
            InitializeComponent();
        }

        /// <since>1.2</since>
        public override bool IsValid
        {
            get
            {
                return m_defaultAccountOption.Checked || (m_customAccountOption.Checked && !string.IsNullOrEmpty(m_username.Text));
            }
        }

        internal string DescriptionText
        {
            set
            {
                m_text.Text = value;
            }

            get
            {
                return m_text.Text;
            }
        }

        public string ExecuteAs
        {
            get
            {
                if (m_defaultAccountOption.Checked)
                    return null;

                return m_username.Text.Trim();
            }
        }

        public string ExecuteAsDisplayName
        {
            get
            {
                return ExecuteAs ?? new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null).Translate(typeof(System.Security.Principal.NTAccount)).ToString();
            }
        }

        // StateChangedHandler
        private void m_TextChanged(object sender, System.EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_option_CheckedChanged(object sender, System.EventArgs e)
        {
            m_customAccountPanel.Enabled = m_customAccountOption.Checked;
            StateChangedHandler(sender, e);
        }

        private void m_defaultAccountOption_CheckedChanged(object sender, System.EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_username_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            StateChangedHandler(sender, e);
        }


        public string[] PotentialExecuteAsLogins
        {
            set
            {
                m_username.Items.Clear();
                if (value == null || value.Length == 0)
                {
                  m_customAccountOption.Text = Resources.ADVANCED_PAGE_SPECIFY_SQL_LOGIN;
                  m_customAccountOption.Enabled = true;

                  m_username.DropDownStyle = ComboBoxStyle.Simple;
                }
                else
                {
                  m_customAccountOption.Text = Resources.ADVANCED_PAGE_SELECT_SQL_LOGIN;
                  m_customAccountOption.Enabled = true;

                  m_username.DropDownStyle = ComboBoxStyle.DropDownList;
                  foreach (string item in value)
                  {
                    m_username.Items.Add(item);
                  }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DatabaseAdvancedSettingsPage));
            this.m_customAccountPanel = new Panel();
            this.label2 = new Label();
            this.m_username = new ComboBox();
            this.m_text = new Label();
            this.m_customAccountOption = new RadioButton();
            this.m_defaultAccountOption = new RadioButton();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_customAccountPanel.SuspendLayout();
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
            this.m_mainPanel.Controls.Add(this.m_defaultAccountOption);
            this.m_mainPanel.Controls.Add(this.m_customAccountOption);
            this.m_mainPanel.Controls.Add(this.m_customAccountPanel);
            this.m_mainPanel.Controls.Add(this.m_text);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            // 
            // m_customAccountPanel
            // 
            resources.ApplyResources(this.m_customAccountPanel, "m_customAccountPanel");
            this.m_customAccountPanel.Controls.Add(this.label2);
            this.m_customAccountPanel.Controls.Add(this.m_username);
            this.m_customAccountPanel.Name = "m_customAccountPanel";
            this.m_helpProvider.SetShowHelp(this.m_customAccountPanel, ((bool)(resources.GetObject("m_customAccountPanel.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.m_helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            this.m_helpProvider.SetShowHelp(this.m_username, ((bool)(resources.GetObject("m_username.ShowHelp"))));
            this.m_username.SelectedIndexChanged += new System.EventHandler(this.m_username_SelectedIndexChanged);
            this.m_username.TextChanged += new System.EventHandler(this.m_TextChanged);
            // 
            // m_text
            // 
            resources.ApplyResources(this.m_text, "m_text");
            this.m_text.Name = "m_text";
            this.m_helpProvider.SetShowHelp(this.m_text, ((bool)(resources.GetObject("m_text.ShowHelp"))));
            // 
            // m_customAccountOption
            // 
            resources.ApplyResources(this.m_customAccountOption, "m_customAccountOption");
            this.m_customAccountOption.Name = "m_customAccountOption";
            this.m_customAccountOption.UseVisualStyleBackColor = true;
            this.m_customAccountOption.CheckedChanged += new System.EventHandler(this.m_option_CheckedChanged);
            // 
            // m_defaultAccountOption
            // 
            resources.ApplyResources(this.m_defaultAccountOption, "m_defaultAccountOption");
            this.m_defaultAccountOption.Checked = true;
            this.m_defaultAccountOption.Name = "m_defaultAccountOption";
            this.m_helpProvider.SetShowHelp(this.m_defaultAccountOption, ((bool)(resources.GetObject("m_defaultAccountOption.ShowHelp"))));
            this.m_defaultAccountOption.TabStop = true;
            this.m_defaultAccountOption.UseVisualStyleBackColor = true;
            this.m_defaultAccountOption.CheckedChanged += new System.EventHandler(this.m_defaultAccountOption_CheckedChanged);
            // 
            // DatabaseAdvancedSettingsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Description = "Select stored procedures service account";
            this.Name = "DatabaseAdvancedSettingsPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Advanced settings";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_customAccountPanel.ResumeLayout(false);
            this.m_customAccountPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private IContainer components;
        private Label m_text;
        private Panel m_customAccountPanel;
        private Label label2;
        private ComboBox m_username;
        private RadioButton m_defaultAccountOption;
        private RadioButton m_customAccountOption;
    }
}
