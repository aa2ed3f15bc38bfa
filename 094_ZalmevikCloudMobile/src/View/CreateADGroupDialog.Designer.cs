namespace Zalmevik.Cloud.Mobile.View
{
    partial class CreateADGroupDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateADGroupDialog));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_descriptionLabel = new System.Windows.Forms.Label();
            this.m_upperSeparator = new System.Windows.Forms.GroupBox();
            this.m_lowerSeparator = new System.Windows.Forms.GroupBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_groupLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_containerLabel = new System.Windows.Forms.Label();
            this.m_container = new System.Windows.Forms.TextBox();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_groupNameLabel = new System.Windows.Forms.Label();
            this.m_groupName = new System.Windows.Forms.TextBox();
            this.m_groupName2KLabel = new System.Windows.Forms.Label();
            this.m_groupName2K = new System.Windows.Forms.TextBox();
            this.m_scopeGroupBox = new System.Windows.Forms.GroupBox();
            this.m_scopeLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_domainLocalOption = new System.Windows.Forms.RadioButton();
            this.m_globalOption = new System.Windows.Forms.RadioButton();
            this.m_universalOption = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.m_groupLayout.SuspendLayout();
            this.m_scopeGroupBox.SuspendLayout();
            this.m_scopeLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_descriptionLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_upperSeparator, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_lowerSeparator, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_okButton, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_cancelButton, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_groupLayout, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_descriptionLabel
            // 
            resources.ApplyResources(this.m_descriptionLabel, "m_descriptionLabel");
            this.m_descriptionLabel.Name = "m_descriptionLabel";
            // 
            // m_upperSeparator
            // 
            resources.ApplyResources(this.m_upperSeparator, "m_upperSeparator");
            this.tableLayoutPanel1.SetColumnSpan(this.m_upperSeparator, 2);
            this.m_upperSeparator.Name = "m_upperSeparator";
            this.m_upperSeparator.TabStop = false;
            // 
            // m_lowerSeparator
            // 
            resources.ApplyResources(this.m_lowerSeparator, "m_lowerSeparator");
            this.tableLayoutPanel1.SetColumnSpan(this.m_lowerSeparator, 2);
            this.m_lowerSeparator.Name = "m_lowerSeparator";
            this.m_lowerSeparator.TabStop = false;
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_groupLayout
            // 
            resources.ApplyResources(this.m_groupLayout, "m_groupLayout");
            this.tableLayoutPanel1.SetColumnSpan(this.m_groupLayout, 2);
            this.m_groupLayout.Controls.Add(this.m_containerLabel, 0, 0);
            this.m_groupLayout.Controls.Add(this.m_container, 0, 1);
            this.m_groupLayout.Controls.Add(this.m_browseButton, 1, 1);
            this.m_groupLayout.Controls.Add(this.m_groupNameLabel, 0, 2);
            this.m_groupLayout.Controls.Add(this.m_groupName, 0, 3);
            this.m_groupLayout.Controls.Add(this.m_groupName2KLabel, 0, 4);
            this.m_groupLayout.Controls.Add(this.m_groupName2K, 0, 5);
            this.m_groupLayout.Controls.Add(this.m_scopeGroupBox, 0, 6);
            this.m_groupLayout.Name = "m_groupLayout";
            // 
            // m_containerLabel
            // 
            resources.ApplyResources(this.m_containerLabel, "m_containerLabel");
            this.m_groupLayout.SetColumnSpan(this.m_containerLabel, 2);
            this.m_containerLabel.Name = "m_containerLabel";
            // 
            // m_container
            // 
            resources.ApplyResources(this.m_container, "m_container");
            this.m_container.Name = "m_container";
            this.m_container.TextChanged += new System.EventHandler(this.m_container_TextChanged);
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.m_browseButton_Click);
            // 
            // m_groupNameLabel
            // 
            resources.ApplyResources(this.m_groupNameLabel, "m_groupNameLabel");
            this.m_groupLayout.SetColumnSpan(this.m_groupNameLabel, 2);
            this.m_groupNameLabel.Name = "m_groupNameLabel";
            // 
            // m_groupName
            // 
            resources.ApplyResources(this.m_groupName, "m_groupName");
            this.m_groupLayout.SetColumnSpan(this.m_groupName, 2);
            this.m_groupName.Name = "m_groupName";
            this.m_groupName.TextChanged += new System.EventHandler(this.m_groupName_TextChanged);
            // 
            // m_groupName2KLabel
            // 
            resources.ApplyResources(this.m_groupName2KLabel, "m_groupName2KLabel");
            this.m_groupLayout.SetColumnSpan(this.m_groupName2KLabel, 2);
            this.m_groupName2KLabel.Name = "m_groupName2KLabel";
            // 
            // m_groupName2K
            // 
            resources.ApplyResources(this.m_groupName2K, "m_groupName2K");
            this.m_groupLayout.SetColumnSpan(this.m_groupName2K, 2);
            this.m_groupName2K.Name = "m_groupName2K";
            this.m_groupName2K.TextChanged += new System.EventHandler(this.m_groupName2K_TextChanged);
            this.m_groupName2K.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_groupName2K_KeyPress);
            // 
            // m_scopeGroupBox
            // 
            resources.ApplyResources(this.m_scopeGroupBox, "m_scopeGroupBox");
            this.m_groupLayout.SetColumnSpan(this.m_scopeGroupBox, 2);
            this.m_scopeGroupBox.Controls.Add(this.m_scopeLayout);
            this.m_scopeGroupBox.Name = "m_scopeGroupBox";
            this.m_scopeGroupBox.TabStop = false;
            // 
            // m_scopeLayout
            // 
            resources.ApplyResources(this.m_scopeLayout, "m_scopeLayout");
            this.m_scopeLayout.Controls.Add(this.m_domainLocalOption, 0, 0);
            this.m_scopeLayout.Controls.Add(this.m_globalOption, 0, 1);
            this.m_scopeLayout.Controls.Add(this.m_universalOption, 0, 2);
            this.m_scopeLayout.Name = "m_scopeLayout";
            // 
            // m_domainLocalOption
            // 
            resources.ApplyResources(this.m_domainLocalOption, "m_domainLocalOption");
            this.m_domainLocalOption.Checked = true;
            this.m_domainLocalOption.Name = "m_domainLocalOption";
            this.m_domainLocalOption.TabStop = true;
            this.m_domainLocalOption.UseVisualStyleBackColor = true;
            // 
            // m_globalOption
            // 
            resources.ApplyResources(this.m_globalOption, "m_globalOption");
            this.m_globalOption.Name = "m_globalOption";
            this.m_globalOption.UseVisualStyleBackColor = true;
            // 
            // m_universalOption
            // 
            resources.ApplyResources(this.m_universalOption, "m_universalOption");
            this.m_universalOption.Name = "m_universalOption";
            this.m_universalOption.UseVisualStyleBackColor = true;
            // 
            // CreateADGroupDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateADGroupDialog";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.m_groupLayout.ResumeLayout(false);
            this.m_groupLayout.PerformLayout();
            this.m_scopeGroupBox.ResumeLayout(false);
            this.m_scopeGroupBox.PerformLayout();
            this.m_scopeLayout.ResumeLayout(false);
            this.m_scopeLayout.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label m_descriptionLabel;
        private System.Windows.Forms.GroupBox m_upperSeparator;
        private System.Windows.Forms.GroupBox m_lowerSeparator;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.TableLayoutPanel m_groupLayout;
        private System.Windows.Forms.Label m_containerLabel;
        private System.Windows.Forms.TextBox m_container;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.Label m_groupNameLabel;
        private System.Windows.Forms.TextBox m_groupName;
        private System.Windows.Forms.Label m_groupName2KLabel;
        private System.Windows.Forms.TextBox m_groupName2K;
        private System.Windows.Forms.GroupBox m_scopeGroupBox;
        private System.Windows.Forms.TableLayoutPanel m_scopeLayout;
        private System.Windows.Forms.RadioButton m_domainLocalOption;
        private System.Windows.Forms.RadioButton m_globalOption;
        private System.Windows.Forms.RadioButton m_universalOption;
    }
}
