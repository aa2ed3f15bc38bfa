namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
	partial class LDAPProfileDialog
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LDAPProfileDialog));
			this.m_ssl = new System.Windows.Forms.CheckBox();
			this.m_name = new System.Windows.Forms.TextBox();
			this.m_profileNameLabel = new System.Windows.Forms.Label();
			this.m_listPanel = new System.Windows.Forms.Panel();
			this.m_list = new System.Windows.Forms.ListView();
			this.m_description = new System.Windows.Forms.ColumnHeader();
			this.m_scope = new System.Windows.Forms.ColumnHeader();
			this.m_searchBase = new System.Windows.Forms.ColumnHeader();
			this.m_moveDown = new System.Windows.Forms.Button();
			this.m_moveUp = new System.Windows.Forms.Button();
			this.m_add = new System.Windows.Forms.Button();
			this.m_remove = new System.Windows.Forms.Button();
			this.m_edit = new System.Windows.Forms.Button();
			this.m_valueLabel = new System.Windows.Forms.Label();
			this.m_searchSettings = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.m_host = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.m_username = new System.Windows.Forms.TextBox();
			this.m_listPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_ssl
			// 
			resources.ApplyResources(this.m_ssl, "m_ssl");
			this.m_ssl.Name = "m_ssl";
			this.m_ssl.UseVisualStyleBackColor = true;
			// 
			// m_name
			// 
			resources.ApplyResources(this.m_name, "m_name");
			this.m_name.Name = "m_name";
			// 
			// m_profileNameLabel
			// 
			resources.ApplyResources(this.m_profileNameLabel, "m_profileNameLabel");
			this.m_profileNameLabel.Name = "m_profileNameLabel";
			// 
			// m_listPanel
			// 
			resources.ApplyResources(this.m_listPanel, "m_listPanel");
			this.m_listPanel.Controls.Add(this.m_list);
			this.m_listPanel.Controls.Add(this.m_moveDown);
			this.m_listPanel.Controls.Add(this.m_moveUp);
			this.m_listPanel.Controls.Add(this.m_add);
			this.m_listPanel.Controls.Add(this.m_remove);
			this.m_listPanel.Controls.Add(this.m_edit);
			this.m_listPanel.Controls.Add(this.m_valueLabel);
			this.m_listPanel.Name = "m_listPanel";
			// 
			// m_list
			// 
			resources.ApplyResources(this.m_list, "m_list");
			this.m_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.m_description,
			this.m_scope,
			this.m_searchBase});
			this.m_list.FullRowSelect = true;
			this.m_list.HideSelection = false;
			this.m_list.Name = "m_list";
			this.m_list.UseCompatibleStateImageBehavior = false;
			this.m_list.View = System.Windows.Forms.View.Details;
			this.m_list.SelectedIndexChanged += new System.EventHandler(this.List_SelectedIndexChanged);
			this.m_list.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.m_list_MouseDoubleClick);
			// 
			// m_description
			// 
			resources.ApplyResources(this.m_description, "m_description");
			// 
			// m_scope
			// 
			resources.ApplyResources(this.m_scope, "m_scope");
			// 
			// m_searchBase
			// 
			resources.ApplyResources(this.m_searchBase, "m_searchBase");
			// 
			// m_moveDown
			// 
			resources.ApplyResources(this.m_moveDown, "m_moveDown");
			this.m_moveDown.Name = "m_moveDown";
			this.m_moveDown.UseVisualStyleBackColor = true;
			// 
			// m_moveUp
			// 
			resources.ApplyResources(this.m_moveUp, "m_moveUp");
			this.m_moveUp.Name = "m_moveUp";
			this.m_moveUp.UseVisualStyleBackColor = true;
			// 
			// m_add
			// 
			resources.ApplyResources(this.m_add, "m_add");
			this.m_add.Name = "m_add";
			this.m_add.UseVisualStyleBackColor = true;
			this.m_add.Click += new System.EventHandler(this.OnAddClick);
			// 
			// m_remove
			// 
			resources.ApplyResources(this.m_remove, "m_remove");
			this.m_remove.Name = "m_remove";
			this.m_remove.UseVisualStyleBackColor = true;
			this.m_remove.Click += new System.EventHandler(this.OnRemoveClick);
			// 
			// m_edit
			// 
			resources.ApplyResources(this.m_edit, "m_edit");
			this.m_edit.Name = "m_edit";
			this.m_edit.UseVisualStyleBackColor = true;
			this.m_edit.Click += new System.EventHandler(this.OnEditClick);
			// 
			// m_valueLabel
			// 
			resources.ApplyResources(this.m_valueLabel, "m_valueLabel");
			this.m_valueLabel.Name = "m_valueLabel";
			// 
			// m_searchSettings
			// 
			resources.ApplyResources(this.m_searchSettings, "m_searchSettings");
			this.m_searchSettings.Name = "m_searchSettings";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// m_host
			// 
			resources.ApplyResources(this.m_host, "m_host");
			this.m_host.Name = "m_host";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// m_username
			// 
			resources.ApplyResources(this.m_username, "m_username");
			this.m_username.Name = "m_username";
			// 
			// LDAPProfileDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_username);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_searchSettings);
			this.Controls.Add(this.m_host);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.m_listPanel);
			this.Controls.Add(this.m_ssl);
			this.Controls.Add(this.m_name);
			this.Controls.Add(this.m_profileNameLabel);
			this.Name = "LDAPProfileDialog";
			this.Controls.SetChildIndex(this.m_profileNameLabel, 0);
			this.Controls.SetChildIndex(this.m_name, 0);
			this.Controls.SetChildIndex(this.m_ssl, 0);
			this.Controls.SetChildIndex(this.m_listPanel, 0);
			this.Controls.SetChildIndex(this.label8, 0);
			this.Controls.SetChildIndex(this.m_host, 0);
			this.Controls.SetChildIndex(this.m_searchSettings, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.m_username, 0);
			this.m_listPanel.ResumeLayout(false);
			this.m_listPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.CheckBox m_ssl;
		private System.Windows.Forms.TextBox m_name;
		private System.Windows.Forms.Label m_profileNameLabel;
		private System.Windows.Forms.Panel m_listPanel;
		private System.Windows.Forms.ListView m_list;
		private System.Windows.Forms.Button m_moveDown;
		private System.Windows.Forms.Button m_moveUp;
		private System.Windows.Forms.Button m_add;
		private System.Windows.Forms.Button m_remove;
		private System.Windows.Forms.Button m_edit;
		private System.Windows.Forms.Label m_valueLabel;
		private System.Windows.Forms.TextBox m_searchSettings;
		private System.Windows.Forms.ColumnHeader m_description;
		private System.Windows.Forms.ColumnHeader m_scope;
		private System.Windows.Forms.ColumnHeader m_searchBase;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox m_host;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox m_username;
	}
}
