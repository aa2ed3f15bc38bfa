/*
 * Collects an account user name and password as a wizard page. Values are copied from the model
 * into the text boxes on initialization and on property changes, and back into the model on Next.
 * Each keystroke reports a state change so the wizard re-reads IsValid, which requires both boxes
 * to be non-empty. The strong-encryption checkbox writes its registry flag immediately,
 * independent of the model.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;

using Zalmevik.Cloud.Mobile;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
	public class ZalmevikAccountPage : PageBase
	{
		private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.Label m_descLabel;
        protected System.Windows.Forms.Label m_usernameLabel;
        protected System.Windows.Forms.Label m_passwordLabel;
        protected System.Windows.Forms.Button m_advancedButton;
        protected System.Windows.Forms.TextBox m_username;
        protected System.Windows.Forms.TextBox m_password;
        private CheckBox m_cbEnableStrongEncryption;
        private ToolTip ToolTip;

        public ZalmevikAccountPage()
		{
			//
			// Required for Designer support.
			//
			InitializeComponent();
		}

        public override bool IsValid
        {
            get 
            {
                // Example: user name "a" with an empty password gives false; whitespace counts as
                // text.
                return !string.IsNullOrEmpty(m_username.Text) && !string.IsNullOrEmpty(m_password.Text);
            }
        }

        private IZalmevikAccountModel MyModel
        {
            get { return this.Model as IZalmevikAccountModel; }
        }

        public override void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            // The base call comes first, and the model is then updated even if the base cancelled
            // the step.
            base.OnNext(sender, e);

            if (MyModel == null)
            {
                return;
            }

            MyModel.UserName = m_username.Text;
            MyModel.Password = m_password.Text;
        }

        protected override void InitializeFromModel()
        {
            if (MyModel == null)
            {
                return;
            }

            // A null model leaves the boxes at their designer values.
            UI.SetValue(m_username, MyModel.UserName);
            UI.SetValue(m_password, MyModel.Password);
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null)
            {
                return;
            }

            // Each call acts only when propertyName matches its property, so a change refreshes
            // just the matching box.
            MyModel.HandlePropertyChanged(propertyName, m => m.UserName, (v) => UI.SetValue(m_username, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.Password, (v) => UI.SetValue(m_password, v));
        }

        private void m_advancedButton_Click(object sender, System.EventArgs e)
        {
            using (var dlg = new AdvancedSettingsDialog())
            {               
                // The dialog is modal and its result is ignored; the using block disposes it once
                // it closes.
                dlg.ShowDialog();
            }
        }
        
        private void m_username_TextChanged(object sender, EventArgs e)
        {
            this.StateChangedHandler(sender, e);
        }

        private void m_password_TextChanged(object sender, EventArgs e)
        {
            this.StateChangedHandler(sender, e);
        }

        private void m_cbEnableStrongEncryption_CheckedChanged(object sender, EventArgs e)
        {
            // The designer sets Checked to true before attaching this handler, so the registry is
            // written only when the user toggles the box.
            MainForm.SetStrongEncryptionFlagInRegistry(m_cbEnableStrongEncryption.Checked);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmevikAccountPage));
            this.m_descLabel = new System.Windows.Forms.Label();
            this.m_usernameLabel = new System.Windows.Forms.Label();
            this.m_passwordLabel = new System.Windows.Forms.Label();
            this.m_username = new System.Windows.Forms.TextBox();
            this.m_password = new System.Windows.Forms.TextBox();
            this.m_advancedButton = new System.Windows.Forms.Button();
            this.m_cbEnableStrongEncryption = new System.Windows.Forms.CheckBox();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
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
            this.m_mainPanel.Controls.Add(this.m_cbEnableStrongEncryption);
            this.m_mainPanel.Controls.Add(this.m_advancedButton);
            this.m_mainPanel.Controls.Add(this.m_password);
            this.m_mainPanel.Controls.Add(this.m_username);
            this.m_mainPanel.Controls.Add(this.m_passwordLabel);
            this.m_mainPanel.Controls.Add(this.m_usernameLabel);
            this.m_mainPanel.Controls.Add(this.m_descLabel);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_descLabel
            // 
            resources.ApplyResources(this.m_descLabel, "m_descLabel");
            this.m_descLabel.Name = "m_descLabel";
            // 
            // m_usernameLabel
            // 
            resources.ApplyResources(this.m_usernameLabel, "m_usernameLabel");
            this.m_usernameLabel.Name = "m_usernameLabel";
            // 
            // m_passwordLabel
            // 
            resources.ApplyResources(this.m_passwordLabel, "m_passwordLabel");
            this.m_passwordLabel.Name = "m_passwordLabel";
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            this.m_username.TextChanged += new System.EventHandler(this.m_username_TextChanged);
            // 
            // m_password
            // 
            resources.ApplyResources(this.m_password, "m_password");
            this.m_password.Name = "m_password";
            this.m_password.TextChanged += new System.EventHandler(this.m_password_TextChanged);
            // 
            // m_advancedButton
            // 
            resources.ApplyResources(this.m_advancedButton, "m_advancedButton");
            this.m_advancedButton.Name = "m_advancedButton";
            this.m_advancedButton.UseVisualStyleBackColor = true;
            this.m_advancedButton.Click += new System.EventHandler(this.m_advancedButton_Click);
            // 
            // m_cbEnableStrongEncryption
            // 
            resources.ApplyResources(this.m_cbEnableStrongEncryption, "m_cbEnableStrongEncryption");
            this.m_cbEnableStrongEncryption.Checked = true;
            this.m_cbEnableStrongEncryption.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbEnableStrongEncryption.Name = "m_cbEnableStrongEncryption";
            this.ToolTip.SetToolTip(this.m_cbEnableStrongEncryption, resources.GetString("m_cbEnableStrongEncryption.ToolTip"));
            this.m_cbEnableStrongEncryption.UseVisualStyleBackColor = true;
            this.m_cbEnableStrongEncryption.CheckedChanged += new System.EventHandler(this.m_cbEnableStrongEncryption_CheckedChanged);
            // 
            // ToolTip
            // 
            this.ToolTip.IsBalloon = true;
            // 
            // ZalmevikAccountPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter Zalmevik Account.";
            this.Name = "ZalmevikAccountPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Zalmevik Connector Configuration";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
