namespace Zalmevik.DirectAuthorize.Auth.Center
{
    partial class RoleAssignmentPropertiesDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoleAssignmentPropertiesDialog));
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_generalPage = new System.Windows.Forms.TabPage();
            this.m_generalLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_adNameLabel = new System.Windows.Forms.Label();
            this.m_adName = new System.Windows.Forms.TextBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_statusLabel = new System.Windows.Forms.Label();
            this.m_status = new System.Windows.Forms.Label();
            this.m_accountLabel = new System.Windows.Forms.Label();
            this.m_account = new System.Windows.Forms.Label();
            this.m_scopeLabel = new System.Windows.Forms.Label();
            this.m_scope = new System.Windows.Forms.Label();
            this.m_computerLabel = new System.Windows.Forms.Label();
            this.m_computer = new System.Windows.Forms.Label();
            this.m_computerRoleLabel = new System.Windows.Forms.Label();
            this.m_computerRole = new System.Windows.Forms.Label();
            this.m_roleGroupLabel = new System.Windows.Forms.Label();
            this.m_roleGroup = new System.Windows.Forms.Label();
            this.m_descriptionLabel = new System.Windows.Forms.Label();
            this.m_description = new System.Windows.Forms.Label();
            this.m_zoneLabel = new System.Windows.Forms.Label();
            this.m_zone = new System.Windows.Forms.TextBox();
            this.m_localRoleLabel = new System.Windows.Forms.Label();
            this.m_localRole = new System.Windows.Forms.Label();
            this.m_networkRoleLabel = new System.Windows.Forms.Label();
            this.m_networkRole = new System.Windows.Forms.Label();
            this.m_effectiveLabel = new System.Windows.Forms.Label();
            this.m_effective = new System.Windows.Forms.Label();
            this.m_expiresLabel = new System.Windows.Forms.Label();
            this.m_expires = new System.Windows.Forms.Label();
            this.m_customAttrPage = new System.Windows.Forms.TabPage();
            this.m_detailsButton = new System.Windows.Forms.Button();
            this.m_customAttrListView = new System.Windows.Forms.ListView();
            this.m_nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_valueColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_tabControl.SuspendLayout();
            this.m_generalPage.SuspendLayout();
            this.m_generalLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.m_customAttrPage.SuspendLayout();
            this.m_mainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_generalPage);
            this.m_tabControl.Controls.Add(this.m_customAttrPage);
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.m_generalLayout);
            resources.ApplyResources(this.m_generalPage, "m_generalPage");
            this.m_generalPage.Name = "m_generalPage";
            this.m_generalPage.UseVisualStyleBackColor = true;
            // 
            // m_generalLayout
            // 
            resources.ApplyResources(this.m_generalLayout, "m_generalLayout");
            this.m_generalLayout.Controls.Add(this.m_adNameLabel, 0, 0);
            this.m_generalLayout.Controls.Add(this.m_adName, 1, 0);
            this.m_generalLayout.Controls.Add(this.m_statusLabel, 0, 1);
            this.m_generalLayout.Controls.Add(this.m_status, 1, 1);
            this.m_generalLayout.Controls.Add(this.m_accountLabel, 0, 2);
            this.m_generalLayout.Controls.Add(this.m_account, 1, 2);
            this.m_generalLayout.Controls.Add(this.m_scopeLabel, 0, 3);
            this.m_generalLayout.Controls.Add(this.m_scope, 1, 3);
            this.m_generalLayout.Controls.Add(this.m_computerLabel, 0, 4);
            this.m_generalLayout.Controls.Add(this.m_computer, 1, 4);
            this.m_generalLayout.Controls.Add(this.m_computerRoleLabel, 0, 5);
            this.m_generalLayout.Controls.Add(this.m_computerRole, 1, 5);
            this.m_generalLayout.Controls.Add(this.m_roleGroupLabel, 0, 6);
            this.m_generalLayout.Controls.Add(this.m_roleGroup, 1, 6);
            this.m_generalLayout.Controls.Add(this.m_descriptionLabel, 0, 7);
            this.m_generalLayout.Controls.Add(this.m_description, 1, 7);
            this.m_generalLayout.Controls.Add(this.m_zoneLabel, 0, 8);
            this.m_generalLayout.Controls.Add(this.m_zone, 1, 8);
            this.m_generalLayout.Controls.Add(this.m_localRoleLabel, 0, 9);
            this.m_generalLayout.Controls.Add(this.m_localRole, 1, 9);
            this.m_generalLayout.Controls.Add(this.m_networkRoleLabel, 0, 10);
            this.m_generalLayout.Controls.Add(this.m_networkRole, 1, 10);
            this.m_generalLayout.Controls.Add(this.m_effectiveLabel, 0, 11);
            this.m_generalLayout.Controls.Add(this.m_effective, 1, 11);
            this.m_generalLayout.Controls.Add(this.m_expiresLabel, 0, 12);
            this.m_generalLayout.Controls.Add(this.m_expires, 1, 12);
            this.m_generalLayout.Name = "m_generalLayout";
            // 
            // m_adNameLabel
            // 
            resources.ApplyResources(this.m_adNameLabel, "m_adNameLabel");
            this.m_adNameLabel.Name = "m_adNameLabel";
            // 
            // m_adName
            // 
            resources.ApplyResources(this.m_adName, "m_adName");
            this.m_adName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_adName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ADName", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_adName.Name = "m_adName";
            this.m_adName.ReadOnly = true;
            this.m_adName.TabStop = false;
            // 
            // m_statusLabel
            // 
            resources.ApplyResources(this.m_statusLabel, "m_statusLabel");
            this.m_statusLabel.Name = "m_statusLabel";
            // 
            // m_status
            // 
            resources.ApplyResources(this.m_status, "m_status");
            this.m_status.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Status", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_status.Name = "m_status";
            this.m_status.UseMnemonic = false;
            // 
            // m_accountLabel
            // 
            resources.ApplyResources(this.m_accountLabel, "m_accountLabel");
            this.m_accountLabel.Name = "m_accountLabel";
            // 
            // m_account
            // 
            resources.ApplyResources(this.m_account, "m_account");
            this.m_account.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Account", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_account.Name = "m_account";
            this.m_account.UseMnemonic = false;
            // 
            // m_scopeLabel
            // 
            resources.ApplyResources(this.m_scopeLabel, "m_scopeLabel");
            this.m_scopeLabel.Name = "m_scopeLabel";
            // 
            // m_scope
            // 
            resources.ApplyResources(this.m_scope, "m_scope");
            this.m_scope.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Scope", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_scope.Name = "m_scope";
            this.m_scope.UseMnemonic = false;
            // 
            // m_computerLabel
            // 
            resources.ApplyResources(this.m_computerLabel, "m_computerLabel");
            this.m_computerLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowComputer", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_computerLabel.Name = "m_computerLabel";
            // 
            // m_computer
            // 
            resources.ApplyResources(this.m_computer, "m_computer");
            this.m_computer.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowComputer", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_computer.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Computer", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_computer.Name = "m_computer";
            this.m_computer.UseMnemonic = false;
            // 
            // m_computerRoleLabel
            // 
            resources.ApplyResources(this.m_computerRoleLabel, "m_computerRoleLabel");
            this.m_computerRoleLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowComputerRole", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_computerRoleLabel.Name = "m_computerRoleLabel";
            // 
            // m_computerRole
            // 
            resources.ApplyResources(this.m_computerRole, "m_computerRole");
            this.m_computerRole.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowComputerRole", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_computerRole.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ComputerRole", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_computerRole.Name = "m_computerRole";
            this.m_computerRole.UseMnemonic = false;
            // 
            // m_roleGroupLabel, same visibility as ComputerRole
            // 
            resources.ApplyResources(this.m_roleGroupLabel, "m_roleGroupLabel");
            this.m_roleGroupLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowComputerRole", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_roleGroupLabel.Name = "m_roleGroupLabel";
            // 
            // m_roleGroup, same visibility as ComputerRole
            // 
            resources.ApplyResources(this.m_roleGroup, "m_roleGroup");
            this.m_roleGroup.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowComputerRole", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_roleGroup.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "RoleGroup", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_roleGroup.Name = "m_roleGroup";
            this.m_roleGroup.UseMnemonic = false;
            // 
            // m_descriptionLabel
            // 
            resources.ApplyResources(this.m_descriptionLabel, "m_descriptionLabel");
            this.m_descriptionLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowDescription", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_descriptionLabel.Name = "m_descriptionLabel";
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowDescription", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_description.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Description", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_description.Name = "m_description";
            this.m_description.UseMnemonic = false;
            // 
            // m_zoneLabel
            // 
            resources.ApplyResources(this.m_zoneLabel, "m_zoneLabel");
            this.m_zoneLabel.Name = "m_zoneLabel";
            // 
            // m_zone
            // 
            resources.ApplyResources(this.m_zone, "m_zone");
            this.m_zone.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_zone.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Zone", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_zone.Name = "m_zone";
            this.m_zone.ReadOnly = true;
            this.m_zone.TabStop = false;
            // 
            // m_localRoleLabel
            // 
            resources.ApplyResources(this.m_localRoleLabel, "m_localRoleLabel");
            this.m_localRoleLabel.Name = "m_localRoleLabel";
            // 
            // m_localRole
            // 
            resources.ApplyResources(this.m_localRole, "m_localRole");
            this.m_localRole.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "LocalRole", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_localRole.Name = "m_localRole";
            this.m_localRole.UseMnemonic = false;
            // 
            // m_networkRoleLabel
            // 
            resources.ApplyResources(this.m_networkRoleLabel, "m_networkRoleLabel");
            this.m_networkRoleLabel.Name = "m_networkRoleLabel";
            // 
            // m_networkRole
            // 
            resources.ApplyResources(this.m_networkRole, "m_networkRole");
            this.m_networkRole.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "NetworkRole", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_networkRole.Name = "m_networkRole";
            this.m_networkRole.UseMnemonic = false;
            // 
            // m_effectiveLabel
            // 
            resources.ApplyResources(this.m_effectiveLabel, "m_effectiveLabel");
            this.m_effectiveLabel.Name = "m_effectiveLabel";
            // 
            // m_effective
            // 
            resources.ApplyResources(this.m_effective, "m_effective");
            this.m_effective.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Effective", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_effective.Name = "m_effective";
            this.m_effective.UseMnemonic = false;
            // 
            // m_expiresLabel
            // 
            resources.ApplyResources(this.m_expiresLabel, "m_expiresLabel");
            this.m_expiresLabel.Name = "m_expiresLabel";
            // 
            // m_expires
            // 
            resources.ApplyResources(this.m_expires, "m_expires");
            this.m_expires.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Expires", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_expires.Name = "m_expires";
            this.m_expires.UseMnemonic = false;
            // 
            // m_customAttrPage
            // 
            this.m_customAttrPage.Controls.Add(this.m_detailsButton);
            this.m_customAttrPage.Controls.Add(this.m_customAttrListView);
            resources.ApplyResources(this.m_customAttrPage, "m_customAttrPage");
            this.m_customAttrPage.Name = "m_customAttrPage";
            this.m_customAttrPage.UseVisualStyleBackColor = true;
            // 
            // m_detailsButton
            // 
            this.m_detailsButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "DetailsEnabled", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            resources.ApplyResources(this.m_detailsButton, "m_detailsButton");
            this.m_detailsButton.Name = "m_detailsButton";
            this.m_detailsButton.UseVisualStyleBackColor = true;
            this.m_detailsButton.Click += new System.EventHandler(this.m_detailsButton_Click);
            // 
            // m_customAttrListView
            // 
            this.m_customAttrListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_nameColumnHeader,
            this.m_valueColumnHeader});
            this.m_customAttrListView.FullRowSelect = true;
            this.m_customAttrListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_customAttrListView.HideSelection = false;
            resources.ApplyResources(this.m_customAttrListView, "m_customAttrListView");
            this.m_customAttrListView.MultiSelect = false;
            this.m_customAttrListView.Name = "m_customAttrListView";
            this.m_customAttrListView.UseCompatibleStateImageBehavior = false;
            this.m_customAttrListView.View = System.Windows.Forms.View.Details;
            this.m_customAttrListView.ItemActivate += new System.EventHandler(this.m_customAttrListView_ItemActivate);
            this.m_customAttrListView.SelectedIndexChanged += new System.EventHandler(this.m_customAttrListView_SelectedIndexChanged);
            // 
            // m_nameColumnHeader
            // 
            resources.ApplyResources(this.m_nameColumnHeader, "m_nameColumnHeader");
            // 
            // m_valueColumnHeader
            // 
            resources.ApplyResources(this.m_valueColumnHeader, "m_valueColumnHeader");
            // 
            // m_mainLayout
            // 
            resources.ApplyResources(this.m_mainLayout, "m_mainLayout");
            this.m_mainLayout.Controls.Add(this.m_tabControl, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_closeButton, 0, 1);
            this.m_mainLayout.Name = "m_mainLayout";
            // 
            // m_closeButton
            // 
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.UseVisualStyleBackColor = true;
            // 
            // RoleAssignmentPropertiesDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_closeButton;
            this.Controls.Add(this.m_mainLayout);
            this.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Title", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RoleAssignmentPropertiesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.m_tabControl.ResumeLayout(false);
            this.m_generalPage.ResumeLayout(false);
            this.m_generalLayout.ResumeLayout(false);
            this.m_generalLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.m_customAttrPage.ResumeLayout(false);
            this.m_mainLayout.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_generalPage;
        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.Button m_closeButton;
        private System.Windows.Forms.TableLayoutPanel m_generalLayout;
        private System.Windows.Forms.Label m_adNameLabel;
        private System.Windows.Forms.Label m_statusLabel;
        private System.Windows.Forms.Label m_status;
        private System.Windows.Forms.Label m_accountLabel;
        private System.Windows.Forms.Label m_account;
        private System.Windows.Forms.Label m_scopeLabel;
        private System.Windows.Forms.Label m_scope;
        private System.Windows.Forms.Label m_zoneLabel;
        private System.Windows.Forms.Label m_localRoleLabel;
        private System.Windows.Forms.Label m_localRole;
        private System.Windows.Forms.Label m_networkRoleLabel;
        private System.Windows.Forms.Label m_networkRole;
        private System.Windows.Forms.Label m_effectiveLabel;
        private System.Windows.Forms.Label m_effective;
        private System.Windows.Forms.Label m_expiresLabel;
        private System.Windows.Forms.Label m_expires;
        private System.Windows.Forms.BindingSource m_bindingSource;
        private System.Windows.Forms.Label m_computerLabel;
        private System.Windows.Forms.Label m_computer;
        private System.Windows.Forms.Label m_computerRoleLabel;
        private System.Windows.Forms.Label m_computerRole;
        private System.Windows.Forms.Label m_roleGroupLabel;
        private System.Windows.Forms.Label m_roleGroup;
        private System.Windows.Forms.Label m_descriptionLabel;
        private System.Windows.Forms.Label m_description;
        private System.Windows.Forms.TextBox m_adName;
        private System.Windows.Forms.TextBox m_zone;
        private System.Windows.Forms.TabPage m_customAttrPage;
        private System.Windows.Forms.ListView m_customAttrListView;
        private System.Windows.Forms.ColumnHeader m_nameColumnHeader;
        private System.Windows.Forms.ColumnHeader m_valueColumnHeader;
        private System.Windows.Forms.Button m_detailsButton;

        #endregion
    }
}
