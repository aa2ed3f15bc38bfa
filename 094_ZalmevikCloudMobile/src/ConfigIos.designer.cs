namespace Zalmevik.Cloud.Mobile
{
    partial class ConfigIos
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigIos));
            this.m_joiningContainerLabel = new System.Windows.Forms.Label();
            this.m_joiningContainerListView = new System.Windows.Forms.ListView();
            this.m_joiningColumnGroup = new System.Windows.Forms.ColumnHeader();
            this.m_joiningColumnContainer = new System.Windows.Forms.ColumnHeader();
            this.m_joiningMoveUpButton = new System.Windows.Forms.Button();
            this.m_joiningMoveDownButton = new System.Windows.Forms.Button();
            this.m_joiningAddButton = new System.Windows.Forms.Button();
            this.m_joiningEditButton = new System.Windows.Forms.Button();
            this.m_joiningRemoveButton = new System.Windows.Forms.Button();
            this.m_gpUpdateIntervalLabel = new System.Windows.Forms.Label();
            this.m_gpUpdateInterval = new System.Windows.Forms.TextBox();
            this.m_caLabel = new System.Windows.Forms.Label();
            this.m_ca = new System.Windows.Forms.ComboBox();
            this.m_enrollExistingComputers = new System.Windows.Forms.CheckBox();
            this.m_needDelegationButton = new MessageDisplay();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_joiningContainerLabel
            // 
            resources.ApplyResources(this.m_joiningContainerLabel, "m_joiningContainerLabel");
            this.m_joiningContainerLabel.Name = "m_joiningContainerLabel";
            // 
            // m_joiningContainerListView
            // 
            resources.ApplyResources(this.m_joiningContainerListView, "m_joiningContainerListView");
            this.m_joiningContainerListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_joiningColumnGroup,
            this.m_joiningColumnContainer});
            this.m_joiningContainerListView.FullRowSelect = true;
            this.m_joiningContainerListView.HideSelection = false;
            this.m_joiningContainerListView.Name = "m_joiningContainerListView";
            this.m_joiningContainerListView.UseCompatibleStateImageBehavior = false;
            this.m_joiningContainerListView.View = System.Windows.Forms.View.Details;
            // 
            // m_joiningColumnGroup
            // 
            resources.ApplyResources(this.m_joiningColumnGroup, "m_joiningColumnGroup");
            // 
            // m_joiningColumnContainer
            // 
            resources.ApplyResources(this.m_joiningColumnContainer, "m_joiningColumnContainer");
            // 
            // m_joiningMoveUpButton
            // 
            resources.ApplyResources(this.m_joiningMoveUpButton, "m_joiningMoveUpButton");
            this.m_joiningMoveUpButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanMoveUp", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_joiningMoveUpButton.Name = "m_joiningMoveUpButton";
            this.m_joiningMoveUpButton.UseVisualStyleBackColor = true;
            this.m_joiningMoveUpButton.Click += new System.EventHandler(this.JoiningMoveUpButtonClick);
            // 
            // m_joiningMoveDownButton
            // 
            resources.ApplyResources(this.m_joiningMoveDownButton, "m_joiningMoveDownButton");
            this.m_joiningMoveDownButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanMoveDown", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_joiningMoveDownButton.Name = "m_joiningMoveDownButton";
            this.m_joiningMoveDownButton.UseVisualStyleBackColor = true;
            this.m_joiningMoveDownButton.Click += new System.EventHandler(this.JoiningMoveDownButtonClick);
            // 
            // m_joiningAddButton
            // 
            resources.ApplyResources(this.m_joiningAddButton, "m_joiningAddButton");
            this.m_joiningAddButton.Name = "m_joiningAddButton";
            this.m_joiningAddButton.UseVisualStyleBackColor = true;
            this.m_joiningAddButton.Click += new System.EventHandler(this.JoiningAddButtonClick);
            // 
            // m_joiningEditButton
            // 
            resources.ApplyResources(this.m_joiningEditButton, "m_joiningEditButton");
            this.m_joiningEditButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanEdit", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_joiningEditButton.Name = "m_joiningEditButton";
            this.m_joiningEditButton.UseVisualStyleBackColor = true;
            this.m_joiningEditButton.Click += new System.EventHandler(this.JoiningEditButtonClick);
            // 
            // m_joiningRemoveButton
            // 
            resources.ApplyResources(this.m_joiningRemoveButton, "m_joiningRemoveButton");
            this.m_joiningRemoveButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanRemove", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_joiningRemoveButton.Name = "m_joiningRemoveButton";
            this.m_joiningRemoveButton.UseVisualStyleBackColor = true;
            this.m_joiningRemoveButton.Click += new System.EventHandler(this.JoiningRemoveButtonClick);
            // 
            // m_gpUpdateIntervalLabel
            // 
            resources.ApplyResources(this.m_gpUpdateIntervalLabel, "m_gpUpdateIntervalLabel");
            this.m_gpUpdateIntervalLabel.Name = "m_gpUpdateIntervalLabel";
            // 
            // m_gpUpdateInterval
            // 
            resources.ApplyResources(this.m_gpUpdateInterval, "m_gpUpdateInterval");
            this.m_gpUpdateInterval.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "PolicyUpdateInterval", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_gpUpdateInterval.Name = "m_gpUpdateInterval";
            this.m_gpUpdateInterval.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumericalFieldKeyPress);
            this.m_gpUpdateInterval.Leave += new System.EventHandler(this.NumericalFieldLeave);
            // 
            // m_caLabel
            // 
            resources.ApplyResources(this.m_caLabel, "m_caLabel");
            this.m_caLabel.Name = "m_caLabel";
            // 
            // m_ca
            // 
            resources.ApplyResources(this.m_ca, "m_ca");
            this.m_ca.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", this.m_bindingSource, "CertificateAuthority", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_ca.DisplayMember = "DisplayName";
            this.m_ca.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ca.FormattingEnabled = true;
            this.m_ca.Name = "m_ca";
            this.m_ca.ValueMember = "Value";
            // 
            // m_enrollExistingComputers
            // 
            resources.ApplyResources(this.m_enrollExistingComputers, "m_enrollExistingComputers");
            this.m_enrollExistingComputers.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "EnableExistingComputerEnroll", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_enrollExistingComputers.Name = "m_enrollExistingComputers";
            this.m_enrollExistingComputers.UseVisualStyleBackColor = true;
            // 
            // m_needDelegationButton
            // 
            resources.ApplyResources(this.m_needDelegationButton, "m_enrollmentContainerPermissionsError");
            this.m_needDelegationButton.Name = "m_enrollmentContainerPermissionsError";
            // 
            // ConfigIos
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_needDelegationButton);
            this.Controls.Add(this.m_enrollExistingComputers);
            this.Controls.Add(this.m_caLabel);
            this.Controls.Add(this.m_ca);
            this.Controls.Add(this.m_gpUpdateIntervalLabel);
            this.Controls.Add(this.m_joiningRemoveButton);
            this.Controls.Add(this.m_gpUpdateInterval);
            this.Controls.Add(this.m_joiningEditButton);
            this.Controls.Add(this.m_joiningAddButton);
            this.Controls.Add(this.m_joiningMoveDownButton);
            this.Controls.Add(this.m_joiningMoveUpButton);
            this.Controls.Add(this.m_joiningContainerListView);
            this.Controls.Add(this.m_joiningContainerLabel);
            this.DataBindings.Add(new System.Windows.Forms.Binding("IsVisible", this.m_bindingSource, "IsProxyInstalled", true));
            this.Name = "ConfigIos";
            this.Title = "Mobile Settings";
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label m_gpUpdateIntervalLabel;
        private System.Windows.Forms.TextBox m_gpUpdateInterval;
        private System.Windows.Forms.ListView m_joiningContainerListView;
        private System.Windows.Forms.ColumnHeader m_joiningColumnGroup;
        private System.Windows.Forms.ColumnHeader m_joiningColumnContainer;
        private System.Windows.Forms.Label m_joiningContainerLabel;
        private System.Windows.Forms.Button m_joiningAddButton;
        private System.Windows.Forms.Button m_joiningEditButton;
        private System.Windows.Forms.Button m_joiningRemoveButton;
        private System.Windows.Forms.Button m_joiningMoveUpButton;
        private System.Windows.Forms.Button m_joiningMoveDownButton;
        private System.Windows.Forms.Label m_caLabel;
        private System.Windows.Forms.ComboBox m_ca;
        private System.Windows.Forms.CheckBox m_enrollExistingComputers;
        private MessageDisplay m_needDelegationButton;
    }
}
