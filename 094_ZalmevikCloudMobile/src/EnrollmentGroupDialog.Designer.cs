namespace Zalmevik.Cloud.Mobile
{
    partial class EnrollmentGroupDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnrollmentGroupDialog));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_groupLabel = new System.Windows.Forms.Label();
            this.m_group = new System.Windows.Forms.TextBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_groupCreateButton = new System.Windows.Forms.Button();
            this.m_groupBrowseButton = new System.Windows.Forms.Button();
            this.m_containerLabel = new System.Windows.Forms.Label();
            this.m_container = new System.Windows.Forms.TextBox();
            this.m_containerBrowseButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_groupLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_group, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_groupCreateButton, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_groupBrowseButton, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_containerLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_container, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_containerBrowseButton, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_okButton, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_cancelButton, 3, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_groupLabel
            // 
            resources.ApplyResources(this.m_groupLabel, "m_groupLabel");
            this.m_groupLabel.Name = "m_groupLabel";
            // 
            // m_group
            // 
            resources.ApplyResources(this.m_group, "m_group");
            this.m_group.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "GroupName", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_group.Name = "m_group";
            // 
            // m_bindingSource
            // 
            this.m_bindingSource.DataSource = typeof(EnrollmentGroupDialog.Model);
            // 
            // m_groupCreateButton
            // 
            resources.ApplyResources(this.m_groupCreateButton, "m_groupCreateButton");
            this.m_groupCreateButton.Name = "m_groupCreateButton";
            this.m_groupCreateButton.UseVisualStyleBackColor = true;
            this.m_groupCreateButton.Click += new System.EventHandler(this.GroupCreateButtonClick);
            // 
            // m_groupBrowseButton
            // 
            resources.ApplyResources(this.m_groupBrowseButton, "m_groupBrowseButton");
            this.m_groupBrowseButton.Name = "m_groupBrowseButton";
            this.m_groupBrowseButton.UseVisualStyleBackColor = true;
            this.m_groupBrowseButton.Click += new System.EventHandler(this.GroupBrowseButtonClick);
            // 
            // m_containerLabel
            // 
            resources.ApplyResources(this.m_containerLabel, "m_containerLabel");
            this.m_containerLabel.Name = "m_containerLabel";
            // 
            // m_container
            // 
            resources.ApplyResources(this.m_container, "m_container");
            this.tableLayoutPanel1.SetColumnSpan(this.m_container, 2);
            this.m_container.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "DeviceContainer", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_container.Name = "m_container";
            // 
            // m_containerBrowseButton
            // 
            resources.ApplyResources(this.m_containerBrowseButton, "m_containerBrowseButton");
            this.m_containerBrowseButton.Name = "m_containerBrowseButton";
            this.m_containerBrowseButton.UseVisualStyleBackColor = true;
            this.m_containerBrowseButton.Click += new System.EventHandler(this.ContainerBrowseButtonClick);
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsValid", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // EnrollmentGroupDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnrollmentGroupDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Label m_containerLabel;
        private System.Windows.Forms.BindingSource m_bindingSource;
        private System.Windows.Forms.Button m_containerBrowseButton;
        private System.Windows.Forms.TextBox m_container;
        private System.Windows.Forms.Label m_groupLabel;
        private System.Windows.Forms.TextBox m_group;
        private System.Windows.Forms.Button m_groupCreateButton;
        private System.Windows.Forms.Button m_groupBrowseButton;
    }
}
