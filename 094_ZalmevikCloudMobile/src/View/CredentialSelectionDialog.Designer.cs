using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.View
{
    partial class CredentialSelectionDialog
    {
        private IContainer components;
        private TableLayoutPanel m_alternateUserPanel;
        private Label m_usernameLabel;
        private TextBox m_username;
        private Label m_passwordLabel;
        private TextBox m_password;
        protected RadioButton m_alternateUserOption;
        protected RadioButton m_currentUserOption;
        private Button m_okButton;
        private Button m_cancelButton;
        private TableLayoutPanel tableLayoutPanel1;
        private Label m_title;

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
            var resources = new ComponentResourceManager(typeof(CredentialSelectionDialog));
            m_alternateUserPanel = new TableLayoutPanel();
            m_usernameLabel = new Label();
            m_username = new TextBox();
            m_passwordLabel = new Label();
            m_password = new TextBox();
            m_alternateUserOption = new RadioButton();
            m_currentUserOption = new RadioButton();
            m_okButton = new Button();
            m_cancelButton = new Button();
            tableLayoutPanel1 = new TableLayoutPanel();
            m_title = new Label();
            m_alternateUserPanel.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            //
            // m_alternateUserPanel
            //
            resources.ApplyResources(m_alternateUserPanel, "m_alternateUserPanel");
            tableLayoutPanel1.SetColumnSpan(m_alternateUserPanel, 3);
            m_alternateUserPanel.Controls.Add(m_usernameLabel, 0, 0);
            m_alternateUserPanel.Controls.Add(m_username, 1, 0);
            m_alternateUserPanel.Controls.Add(m_passwordLabel, 0, 1);
            m_alternateUserPanel.Controls.Add(m_password, 1, 1);
            m_alternateUserPanel.Name = "m_alternateUserPanel";
            //
            // m_usernameLabel
            //
            resources.ApplyResources(m_usernameLabel, "m_usernameLabel");
            m_usernameLabel.Name = "m_usernameLabel";
            //
            // m_username
            //
            resources.ApplyResources(m_username, "m_username");
            m_username.Name = "m_username";
            //
            // m_passwordLabel
            //
            resources.ApplyResources(m_passwordLabel, "m_passwordLabel");
            m_passwordLabel.Name = "m_passwordLabel";
            //
            // m_password
            //
            resources.ApplyResources(m_password, "m_password");
            m_password.Name = "m_password";
            //
            // m_alternateUserOption
            //
            resources.ApplyResources(m_alternateUserOption, "m_alternateUserOption");
            tableLayoutPanel1.SetColumnSpan(m_alternateUserOption, 3);
            m_alternateUserOption.Name = "m_alternateUserOption";
            m_alternateUserOption.UseVisualStyleBackColor = true;
            m_alternateUserOption.CheckedChanged += new System.EventHandler(m_newUserOption_CheckedChanged);
            //
            // m_currentUserOption
            //
            resources.ApplyResources(m_currentUserOption, "m_currentUserOption");
            m_currentUserOption.Checked = true;
            tableLayoutPanel1.SetColumnSpan(m_currentUserOption, 3);
            m_currentUserOption.Name = "m_currentUserOption";
            m_currentUserOption.TabStop = true;
            m_currentUserOption.UseVisualStyleBackColor = true;
            //
            // m_okButton
            //
            resources.ApplyResources(m_okButton, "m_okButton");
            m_okButton.Name = "m_okButton";
            m_okButton.UseVisualStyleBackColor = true;
            m_okButton.Click += new System.EventHandler(m_okButton_Click);
            //
            // m_cancelButton
            //
            m_cancelButton.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(m_cancelButton, "m_cancelButton");
            m_cancelButton.Name = "m_cancelButton";
            m_cancelButton.UseVisualStyleBackColor = true;
            //
            // tableLayoutPanel1
            //
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(m_currentUserOption, 0, 1);
            tableLayoutPanel1.Controls.Add(m_okButton, 1, 4);
            tableLayoutPanel1.Controls.Add(m_alternateUserOption, 0, 2);
            tableLayoutPanel1.Controls.Add(m_alternateUserPanel, 0, 3);
            tableLayoutPanel1.Controls.Add(m_cancelButton, 2, 4);
            tableLayoutPanel1.Controls.Add(m_title, 0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            //
            // m_title
            //
            resources.ApplyResources(m_title, "m_title");
            tableLayoutPanel1.SetColumnSpan(m_title, 3);
            m_title.Name = "m_title";
            //
            // CredentialSelectionDialog
            //
            AcceptButton = m_okButton;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_cancelButton;
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CredentialSelectionDialog";
            m_alternateUserPanel.ResumeLayout(false);
            m_alternateUserPanel.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
