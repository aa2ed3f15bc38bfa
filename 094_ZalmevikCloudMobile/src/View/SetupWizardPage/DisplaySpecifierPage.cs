/*
 * Wizard page that records whether an option is turned on and, if it is, whether to use the
 * current user or a separately typed user name and password. Values move from the model into the
 * controls through InitializeFromModel and ModelPropertyChanged, and move back into the model only
 * when OnNext runs. Each control change is passed on to the base page's StateChangedHandler. The
 * checkbox and the new-user radio button also decide which controls can be edited.
 */
using System.Resources;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    using System;
    using System.Windows.Forms;

    public class DisplaySpecifierPage : PageBase
    {
        private System.ComponentModel.IContainer components;

        public DisplaySpecifierPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Valid when the option is unchecked, when the current-user radio is chosen, or when both
        /// user name and password hold text. For example, option checked, new user chosen, name "a"
        /// and an empty password gives false. Whitespace counts as text here.
        /// </summary>
        override public bool IsValid
        {
            get
            {
                return !m_enableOption.Checked || 
                       m_currentUserOption.Checked ||
                       (!String.IsNullOrEmpty(m_username.Text) && !String.IsNullOrEmpty(m_password.Text));
            }
        }

        private IDisplaySpecifierModel MyModel
        {
            get
            {
                return Model as IDisplaySpecifierModel;
            }
        }

        /// <summary>
        /// Copies all four control values into the model after the base step, or writes nothing if
        /// Model does not implement IDisplaySpecifierModel. Name and password are copied even when
        /// the current user is chosen.
        /// </summary>
        public override void OnNext(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs e)
        {
            base.OnNext(sender, e);
            if (MyModel == null)
            {
                return;
            }

            MyModel.UserEnabled = m_enableOption.Checked;
            MyModel.UseCurrentUser = m_currentUserOption.Checked;
            MyModel.UserName = m_username.Text;
            MyModel.Password = m_password.Text;
        }

        protected override void InitializeFromModel()
        {
            if (MyModel == null)
            {
                return;
            }

            // Both radio buttons are set from one model flag as opposites, so exactly one ends up
            // checked.
            m_enableOption.SetValue(MyModel.UserEnabled);
            m_currentUserOption.SetValue(MyModel.UseCurrentUser);
            m_newUserOption.SetValue(!MyModel.UseCurrentUser);
            m_username.SetValue(MyModel.UserName);
            m_password.SetValue(MyModel.Password);
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null)
            {
                return;
            }

            // Each call pairs one model property with the control update for it; the
            // UseCurrentUser update keeps the radio pair opposite, as InitializeFromModel does.
            MyModel.HandlePropertyChanged(propertyName, (m) => m.UserEnabled, 
                (v) => m_enableOption.SetValue(v));

            MyModel.HandlePropertyChanged(propertyName, (m) => m.UseCurrentUser,
                (v) =>
                {
                    m_currentUserOption.SetValue(v);
                    m_newUserOption.SetValue(!v);
                });

            MyModel.HandlePropertyChanged(propertyName, (m) => m.UserName, 
                (v) => m_username.SetValue(v));

            MyModel.HandlePropertyChanged(propertyName, (m) => m.Password, 
                (v) => m_password.SetValue(v));
        }

        /// <summary>
        /// Both radio buttons follow the checkbox, and the user fields can be edited only while the
        /// option is on and new user is chosen.
        /// </summary>
        private void m_enableOption_CheckedChanged(object sender, EventArgs e)
        {
            m_currentUserOption.Enabled = m_enableOption.Checked;
            m_newUserOption.Enabled = m_enableOption.Checked;

            m_newUserPanel.Enabled = m_enableOption.Checked && m_newUserOption.Checked;
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// The current-user radio has no handler of its own. Because both radios sit in the same
        /// panel, checking either one changes this one, so this handler runs in both directions.
        /// </summary>
        private void m_newUserOption_CheckedChanged(object sender, EventArgs e)
        {
            m_newUserPanel.Enabled = m_enableOption.Checked && m_newUserOption.Checked;
            StateChangedHandler(sender, e);
        }

        private void m_username_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_password_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplaySpecifierPage));
            this.m_descriptions = new System.Windows.Forms.Label();
            this.m_enableOption = new System.Windows.Forms.CheckBox();
            this.m_currentUserOption = new System.Windows.Forms.RadioButton();
            this.m_newUserOption = new System.Windows.Forms.RadioButton();
            this.m_newUserPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_usernameLabel = new System.Windows.Forms.Label();
            this.m_username = new System.Windows.Forms.TextBox();
            this.m_passwordLabel = new System.Windows.Forms.Label();
            this.m_password = new System.Windows.Forms.TextBox();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_newUserPanel.SuspendLayout();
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
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_newUserPanel);
            this.m_mainPanel.Controls.Add(this.m_newUserOption);
            this.m_mainPanel.Controls.Add(this.m_currentUserOption);
            this.m_mainPanel.Controls.Add(this.m_enableOption);
            this.m_mainPanel.Controls.Add(this.m_descriptions);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_descriptions
            // 
            resources.ApplyResources(this.m_descriptions, "m_descriptions");
            this.m_descriptions.Name = "m_descriptions";
            // 
            // m_enableOption
            // 
            resources.ApplyResources(this.m_enableOption, "m_enableOption");
            this.m_enableOption.Checked = true;
            this.m_enableOption.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_enableOption.Name = "m_enableOption";
            this.m_enableOption.UseVisualStyleBackColor = true;
            this.m_enableOption.CheckedChanged += new System.EventHandler(this.m_enableOption_CheckedChanged);
            // 
            // m_currentUserOption
            // 
            resources.ApplyResources(this.m_currentUserOption, "m_currentUserOption");
            this.m_currentUserOption.Checked = true;
            this.m_currentUserOption.Name = "m_currentUserOption";
            this.m_currentUserOption.TabStop = true;
            this.m_currentUserOption.UseVisualStyleBackColor = true;
            // 
            // m_newUserOption
            // 
            resources.ApplyResources(this.m_newUserOption, "m_newUserOption");
            this.m_newUserOption.Name = "m_newUserOption";
            this.m_newUserOption.UseVisualStyleBackColor = true;
            this.m_newUserOption.CheckedChanged += new System.EventHandler(this.m_newUserOption_CheckedChanged);
            // 
            // m_newUserPanel
            // 
            resources.ApplyResources(this.m_newUserPanel, "m_newUserPanel");
            this.m_newUserPanel.Controls.Add(this.m_usernameLabel, 0, 0);
            this.m_newUserPanel.Controls.Add(this.m_username, 1, 0);
            this.m_newUserPanel.Controls.Add(this.m_passwordLabel, 0, 1);
            this.m_newUserPanel.Controls.Add(this.m_password, 1, 1);
            this.m_newUserPanel.Name = "m_newUserPanel";
            // 
            // m_usernameLabel
            // 
            resources.ApplyResources(this.m_usernameLabel, "m_usernameLabel");
            this.m_usernameLabel.Name = "m_usernameLabel";
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            this.m_username.TextChanged += new System.EventHandler(this.m_username_TextChanged);
            // 
            // m_passwordLabel
            // 
            resources.ApplyResources(this.m_passwordLabel, "m_passwordLabel");
            this.m_passwordLabel.Name = "m_passwordLabel";
            // 
            // m_password
            // 
            resources.ApplyResources(this.m_password, "m_password");
            this.m_password.Name = "m_password";
            this.m_password.TextChanged += new System.EventHandler(this.m_password_TextChanged);
            // 
            // DisplaySpecifierPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DisplaySpecifierPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_newUserPanel.ResumeLayout(false);
            this.m_newUserPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #region GUI member variables

        private TableLayoutPanel m_newUserPanel;
        private Label m_usernameLabel;
        private TextBox m_username;
        private Label m_passwordLabel;
        private TextBox m_password;
        protected Label m_descriptions;
        protected CheckBox m_enableOption;
        protected RadioButton m_currentUserOption;
        protected RadioButton m_newUserOption;
        #endregion
    }
}
