namespace Zalmevik.DirectAuthorize.Auth.Center
{
    partial class RightRunAsPage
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RightRunAsPage));
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.m_runAsUserLabel = new System.Windows.Forms.Label();
            this.m_runAsUser = new System.Windows.Forms.Label();
            this.m_runAsGroupLabel = new System.Windows.Forms.Label();
            this.m_runAsGroup = new System.Windows.Forms.Label();
            this.m_runAsGroupsLabel = new System.Windows.Forms.Label();
            this.m_authenticationLabel = new System.Windows.Forms.Label();
            this.m_authentication = new System.Windows.Forms.Label();
            this.m_runAsGroups = new System.Windows.Forms.ListBox();
            this.m_separator = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.m_runAsUserLabel, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_runAsUser, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_runAsGroupLabel, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.m_runAsGroup, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.m_runAsGroupsLabel, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.m_authenticationLabel, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.m_authentication, 1, 5);
            this.tableLayoutPanel2.Controls.Add(this.m_runAsGroups, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.m_separator, 0, 4);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // m_runAsUserLabel
            // 
            resources.ApplyResources(this.m_runAsUserLabel, "m_runAsUserLabel");
            this.m_runAsUserLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowRunAsUser", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsUserLabel.Name = "m_runAsUserLabel";
            // 
            // m_runAsUser
            // 
            resources.ApplyResources(this.m_runAsUser, "m_runAsUser");
            this.m_runAsUser.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "RunAsUser", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsUser.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowRunAsUser", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsUser.Name = "m_runAsUser";
            this.m_runAsUser.UseMnemonic = false;
            // 
            // m_runAsGroupLabel
            // 
            resources.ApplyResources(this.m_runAsGroupLabel, "m_runAsGroupLabel");
            this.m_runAsGroupLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowRunAsGroup", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsGroupLabel.Name = "m_runAsGroupLabel";
            // 
            // m_runAsGroup
            // 
            resources.ApplyResources(this.m_runAsGroup, "m_runAsGroup");
            this.m_runAsGroup.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "RunAsGroup", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsGroup.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowRunAsGroup", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsGroup.Name = "m_runAsGroup";
            this.m_runAsGroup.UseMnemonic = false;
            // 
            // m_runAsGroupsLabel
            // 
            resources.ApplyResources(this.m_runAsGroupsLabel, "m_runAsGroupsLabel");
            this.tableLayoutPanel2.SetColumnSpan(this.m_runAsGroupsLabel, 2);
            this.m_runAsGroupsLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowRunAsGroups", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsGroupsLabel.Name = "m_runAsGroupsLabel";
            // 
            // m_authenticationLabel
            // 
            resources.ApplyResources(this.m_authenticationLabel, "m_authenticationLabel");
            this.m_authenticationLabel.Name = "m_authenticationLabel";
            // 
            // m_authentication
            // 
            resources.ApplyResources(this.m_authentication, "m_authentication");
            this.m_authentication.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Authentication", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_authentication.Name = "m_authentication";
            this.m_authentication.UseMnemonic = false;
            // 
            // m_runAsGroups
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.m_runAsGroups, 2);
            this.m_runAsGroups.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.m_bindingSource, "ShowRunAsGroups", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_runAsGroups.FormattingEnabled = true;
            resources.ApplyResources(this.m_runAsGroups, "m_runAsGroups");
            this.m_runAsGroups.Name = "m_runAsGroups";
            // 
            // m_separator
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.m_separator, 2);
            resources.ApplyResources(this.m_separator, "m_separator");
            this.m_separator.Name = "m_separator";
            this.m_separator.TabStop = false;
            // 
            // RightRunAsPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "RightRunAsPage";
            this.Title = "Run As";
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.BindingSource m_bindingSource;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label m_runAsUserLabel;
        private System.Windows.Forms.Label m_runAsUser;
        private System.Windows.Forms.Label m_runAsGroupLabel;
        private System.Windows.Forms.Label m_runAsGroup;
        private System.Windows.Forms.Label m_runAsGroupsLabel;
        private System.Windows.Forms.Label m_authenticationLabel;
        private System.Windows.Forms.Label m_authentication;
        private System.Windows.Forms.ListBox m_runAsGroups;
        private System.Windows.Forms.GroupBox m_separator;
    }
}
