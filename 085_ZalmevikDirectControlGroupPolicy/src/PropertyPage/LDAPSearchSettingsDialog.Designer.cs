namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class LDAPSearchSettingsDialog
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LDAPSearchSettingsDialog));
            this.m_searchBase = new System.Windows.Forms.TextBox();
            this.m_searchBaseLabel = new System.Windows.Forms.Label();
            this.m_description = new System.Windows.Forms.TextBox();
            this.m_profileNameLabel = new System.Windows.Forms.Label();
            this.m_scope = new System.Windows.Forms.ComboBox();
            this.m_scopeLabel = new System.Windows.Forms.Label();
            this.m_OK = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_searchBase
            // 
            resources.ApplyResources(this.m_searchBase, "m_searchBase");
            this.m_searchBase.Name = "m_searchBase";
            // 
            // m_searchBaseLabel
            // 
            resources.ApplyResources(this.m_searchBaseLabel, "m_searchBaseLabel");
            this.m_searchBaseLabel.Name = "m_searchBaseLabel";
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // m_profileNameLabel
            // 
            resources.ApplyResources(this.m_profileNameLabel, "m_profileNameLabel");
            this.m_profileNameLabel.Name = "m_profileNameLabel";
            // 
            // m_scope
            // 
            resources.ApplyResources(this.m_scope, "m_scope");
            this.m_scope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_scope.FormattingEnabled = true;
            this.m_scope.Items.AddRange(new object[] {
            resources.GetString("m_scope.Items"),
            resources.GetString("m_scope.Items1"),
            resources.GetString("m_scope.Items2")});
            this.m_scope.Name = "m_scope";
            // 
            // m_scopeLabel
            // 
            resources.ApplyResources(this.m_scopeLabel, "m_scopeLabel");
            this.m_scopeLabel.Name = "m_scopeLabel";
            // 
            // m_OK
            // 
            resources.ApplyResources(this.m_OK, "m_OK");
            this.m_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_OK.Name = "m_OK";
            this.m_OK.UseVisualStyleBackColor = true;
            this.m_OK.Click += new System.EventHandler(this.m_OK_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // LDAPSearchSettingsDialog
            // 
            this.AcceptButton = this.m_OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_OK);
            this.Controls.Add(this.m_scopeLabel);
            this.Controls.Add(this.m_scope);
            this.Controls.Add(this.m_searchBase);
            this.Controls.Add(this.m_searchBaseLabel);
            this.Controls.Add(this.m_description);
            this.Controls.Add(this.m_profileNameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LDAPSearchSettingsDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox m_searchBase;
        private System.Windows.Forms.Label m_searchBaseLabel;
        private System.Windows.Forms.TextBox m_description;
        private System.Windows.Forms.Label m_profileNameLabel;
        private System.Windows.Forms.ComboBox m_scope;
        private System.Windows.Forms.Label m_scopeLabel;
        private System.Windows.Forms.Button m_OK;
        private System.Windows.Forms.Button m_cancelButton;
    }
}
