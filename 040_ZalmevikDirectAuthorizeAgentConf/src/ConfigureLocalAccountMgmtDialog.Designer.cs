namespace Zalmevik.DirectAuthorize.Agent.Config
{
    partial class ConfigureLocalAccountMgmtDialog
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
            this.m_mainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_enableLocalAccountMgmt = new System.Windows.Forms.CheckBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_buttonsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_middleTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_enforcedLabel = new System.Windows.Forms.Label();
            this.m_enforcedYesRadioButton = new System.Windows.Forms.RadioButton();
            this.m_enforcedNoRadioButton = new System.Windows.Forms.RadioButton();
            this.m_notificationCmdLabel = new System.Windows.Forms.Label();
            this.m_notificationCmdTxt = new System.Windows.Forms.TextBox();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_syncIntervalLabel = new System.Windows.Forms.Label();
            this.m_syncIntervalTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_syncIntervalUnitLabel = new System.Windows.Forms.Label();
            this.m_syncIntervalUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_mainTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.m_buttonsTableLayoutPanel.SuspendLayout();
            this.m_middleTableLayoutPanel.SuspendLayout();
            this.m_syncIntervalTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_syncIntervalUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // m_mainTableLayoutPanel
            // 
            this.m_mainTableLayoutPanel.ColumnCount = 1;
            this.m_mainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_mainTableLayoutPanel.Controls.Add(this.m_enableLocalAccountMgmt, 0, 0);
            this.m_mainTableLayoutPanel.Controls.Add(this.m_buttonsTableLayoutPanel, 0, 2);
            this.m_mainTableLayoutPanel.Controls.Add(this.m_middleTableLayoutPanel, 0, 1);
            this.m_mainTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainTableLayoutPanel.Location = new System.Drawing.Point(24, 21);
            this.m_mainTableLayoutPanel.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.m_mainTableLayoutPanel.Name = "m_mainTableLayoutPanel";
            this.m_mainTableLayoutPanel.RowCount = 3;
            this.m_mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainTableLayoutPanel.Size = new System.Drawing.Size(1058, 403);
            this.m_mainTableLayoutPanel.TabIndex = 0;
            // 
            // m_enableLocalAccountMgmt
            // 
            this.m_enableLocalAccountMgmt.AutoSize = true;
            this.m_enableLocalAccountMgmt.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsEnabled", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_enableLocalAccountMgmt.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanEnable", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_enableLocalAccountMgmt.Location = new System.Drawing.Point(3, 3);
            this.m_enableLocalAccountMgmt.Name = "m_enableLocalAccountMgmt";
            this.m_enableLocalAccountMgmt.Size = new System.Drawing.Size(490, 36);
            this.m_enableLocalAccountMgmt.TabIndex = 1;
            this.m_enableLocalAccountMgmt.Text = "&Enable local account management";
            this.m_enableLocalAccountMgmt.UseVisualStyleBackColor = true;
            // 
            // m_buttonsTableLayoutPanel
            // 
            this.m_buttonsTableLayoutPanel.AutoSize = true;
            this.m_buttonsTableLayoutPanel.ColumnCount = 2;
            this.m_buttonsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_buttonsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_buttonsTableLayoutPanel.Controls.Add(this.m_okButton, 0, 0);
            this.m_buttonsTableLayoutPanel.Controls.Add(this.m_cancelButton, 1, 0);
            this.m_buttonsTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_buttonsTableLayoutPanel.Location = new System.Drawing.Point(3, 328);
            this.m_buttonsTableLayoutPanel.Name = "m_buttonsTableLayoutPanel";
            this.m_buttonsTableLayoutPanel.RowCount = 1;
            this.m_buttonsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_buttonsTableLayoutPanel.Size = new System.Drawing.Size(1052, 72);
            this.m_buttonsTableLayoutPanel.TabIndex = 2;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_okButton.Location = new System.Drawing.Point(644, 17);
            this.m_okButton.Margin = new System.Windows.Forms.Padding(8, 7, 0, 0);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(200, 55);
            this.m_okButton.TabIndex = 0;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(852, 17);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(8, 7, 0, 0);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(200, 55);
            this.m_cancelButton.TabIndex = 1;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_middleTableLayoutPanel
            // 
            this.m_middleTableLayoutPanel.AutoSize = true;
            this.m_middleTableLayoutPanel.ColumnCount = 3;
            this.m_middleTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_middleTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_middleTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_middleTableLayoutPanel.Controls.Add(this.m_enforcedLabel, 0, 0);
            this.m_middleTableLayoutPanel.Controls.Add(this.m_enforcedYesRadioButton, 0, 1);
            this.m_middleTableLayoutPanel.Controls.Add(this.m_enforcedNoRadioButton, 0, 2);
            this.m_middleTableLayoutPanel.Controls.Add(this.m_notificationCmdLabel, 0, 3);
            this.m_middleTableLayoutPanel.Controls.Add(this.m_notificationCmdTxt, 1, 3);
            this.m_middleTableLayoutPanel.Controls.Add(this.m_browseButton, 2, 3);
            this.m_middleTableLayoutPanel.Controls.Add(this.m_syncIntervalLabel, 0, 4);
            this.m_middleTableLayoutPanel.Controls.Add(this.m_syncIntervalTableLayoutPanel, 1, 4);
            this.m_middleTableLayoutPanel.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsEnabled", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_middleTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_middleTableLayoutPanel.Location = new System.Drawing.Point(42, 45);
            this.m_middleTableLayoutPanel.Margin = new System.Windows.Forms.Padding(42, 3, 3, 3);
            this.m_middleTableLayoutPanel.Name = "m_middleTableLayoutPanel";
            this.m_middleTableLayoutPanel.RowCount = 5;
            this.m_middleTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_middleTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_middleTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_middleTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_middleTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_middleTableLayoutPanel.Size = new System.Drawing.Size(1013, 277);
            this.m_middleTableLayoutPanel.TabIndex = 1;
            // 
            // m_enforcedLabel
            // 
            this.m_enforcedLabel.AutoSize = true;
            this.m_middleTableLayoutPanel.SetColumnSpan(this.m_enforcedLabel, 3);
            this.m_enforcedLabel.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanEnforce", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_enforcedLabel.Location = new System.Drawing.Point(3, 8);
            this.m_enforcedLabel.Margin = new System.Windows.Forms.Padding(3, 8, 3, 8);
            this.m_enforcedLabel.Name = "m_enforcedLabel";
            this.m_enforcedLabel.Size = new System.Drawing.Size(714, 32);
            this.m_enforcedLabel.TabIndex = 2;
            this.m_enforcedLabel.Text = "Do you want to enforce the local account management?";
            // 
            // m_enforcedYesRadioButton
            // 
            this.m_enforcedYesRadioButton.AutoSize = true;
            this.m_middleTableLayoutPanel.SetColumnSpan(this.m_enforcedYesRadioButton, 3);
            this.m_enforcedYesRadioButton.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsEnforcedYesChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_enforcedYesRadioButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanEnforce", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_enforcedYesRadioButton.Location = new System.Drawing.Point(40, 56);
            this.m_enforcedYesRadioButton.Margin = new System.Windows.Forms.Padding(40, 8, 3, 8);
            this.m_enforcedYesRadioButton.Name = "m_enforcedYesRadioButton";
            this.m_enforcedYesRadioButton.Size = new System.Drawing.Size(101, 36);
            this.m_enforcedYesRadioButton.TabIndex = 3;
            this.m_enforcedYesRadioButton.TabStop = true;
            this.m_enforcedYesRadioButton.Text = "&Yes";
            this.m_enforcedYesRadioButton.UseVisualStyleBackColor = true;
            // 
            // m_enforcedNoRadioButton
            // 
            this.m_enforcedNoRadioButton.AutoSize = true;
            this.m_middleTableLayoutPanel.SetColumnSpan(this.m_enforcedNoRadioButton, 3);
            this.m_enforcedNoRadioButton.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsEnforcedNoChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_enforcedNoRadioButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanEnforce", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_enforcedNoRadioButton.Location = new System.Drawing.Point(40, 108);
            this.m_enforcedNoRadioButton.Margin = new System.Windows.Forms.Padding(40, 8, 3, 8);
            this.m_enforcedNoRadioButton.Name = "m_enforcedNoRadioButton";
            this.m_enforcedNoRadioButton.Size = new System.Drawing.Size(88, 36);
            this.m_enforcedNoRadioButton.TabIndex = 4;
            this.m_enforcedNoRadioButton.TabStop = true;
            this.m_enforcedNoRadioButton.Text = "&No";
            this.m_enforcedNoRadioButton.UseVisualStyleBackColor = true;
            // 
            // m_notificationCmdLabel
            // 
            this.m_notificationCmdLabel.AutoSize = true;
            this.m_notificationCmdLabel.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanChangeNotificationCommand", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_notificationCmdLabel.Location = new System.Drawing.Point(8, 169);
            this.m_notificationCmdLabel.Margin = new System.Windows.Forms.Padding(8, 17, 8, 7);
            this.m_notificationCmdLabel.Name = "m_notificationCmdLabel";
            this.m_notificationCmdLabel.Size = new System.Drawing.Size(297, 32);
            this.m_notificationCmdLabel.TabIndex = 5;
            this.m_notificationCmdLabel.Text = "No&tification command:";
            // 
            // m_notificationCmdTxt
            // 
            this.m_notificationCmdTxt.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "NotificationCommand", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_notificationCmdTxt.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanChangeNotificationCommand", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_notificationCmdTxt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_notificationCmdTxt.Location = new System.Drawing.Point(343, 162);
            this.m_notificationCmdTxt.Margin = new System.Windows.Forms.Padding(0, 10, 0, 7);
            this.m_notificationCmdTxt.Name = "m_notificationCmdTxt";
            this.m_notificationCmdTxt.Size = new System.Drawing.Size(456, 38);
            this.m_notificationCmdTxt.TabIndex = 6;
            // 
            // m_browseButton
            // 
            this.m_browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_browseButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanChangeNotificationCommand", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_browseButton.Location = new System.Drawing.Point(813, 159);
            this.m_browseButton.Margin = new System.Windows.Forms.Padding(8, 7, 0, 7);
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.Size = new System.Drawing.Size(200, 55);
            this.m_browseButton.TabIndex = 7;
            this.m_browseButton.Text = "&Browse...";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.BrowseButtonClick);
            // 
            // m_syncIntervalLabel
            // 
            this.m_syncIntervalLabel.AutoSize = true;
            this.m_syncIntervalLabel.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanChangeSyncInterval", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_syncIntervalLabel.Location = new System.Drawing.Point(8, 238);
            this.m_syncIntervalLabel.Margin = new System.Windows.Forms.Padding(8, 17, 8, 7);
            this.m_syncIntervalLabel.Name = "m_syncIntervalLabel";
            this.m_syncIntervalLabel.Size = new System.Drawing.Size(327, 32);
            this.m_syncIntervalLabel.TabIndex = 7;
            this.m_syncIntervalLabel.Text = "&Synchronization interval:";
            // 
            // m_syncIntervalTableLayoutPanel
            // 
            this.m_syncIntervalTableLayoutPanel.ColumnCount = 2;
            this.m_middleTableLayoutPanel.SetColumnSpan(this.m_syncIntervalTableLayoutPanel, 2);
            this.m_syncIntervalTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_syncIntervalTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_syncIntervalTableLayoutPanel.Controls.Add(this.m_syncIntervalUnitLabel, 1, 0);
            this.m_syncIntervalTableLayoutPanel.Controls.Add(this.m_syncIntervalUpDown, 0, 0);
            this.m_syncIntervalTableLayoutPanel.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "CanChangeSyncInterval", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_syncIntervalTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_syncIntervalTableLayoutPanel.Location = new System.Drawing.Point(343, 221);
            this.m_syncIntervalTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_syncIntervalTableLayoutPanel.Name = "m_syncIntervalTableLayoutPanel";
            this.m_syncIntervalTableLayoutPanel.RowCount = 1;
            this.m_syncIntervalTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_syncIntervalTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 56F));
            this.m_syncIntervalTableLayoutPanel.Size = new System.Drawing.Size(670, 56);
            this.m_syncIntervalTableLayoutPanel.TabIndex = 7;
            // 
            // m_syncIntervalUnitLabel
            // 
            this.m_syncIntervalUnitLabel.AutoSize = true;
            this.m_syncIntervalUnitLabel.Location = new System.Drawing.Point(128, 17);
            this.m_syncIntervalUnitLabel.Margin = new System.Windows.Forms.Padding(8, 17, 8, 7);
            this.m_syncIntervalUnitLabel.Name = "m_syncIntervalUnitLabel";
            this.m_syncIntervalUnitLabel.Size = new System.Drawing.Size(133, 32);
            this.m_syncIntervalUnitLabel.TabIndex = 1;
            this.m_syncIntervalUnitLabel.Text = "minute(s)";
            // 
            // m_syncIntervalUpDown
            // 
            this.m_syncIntervalUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_syncIntervalUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "SyncInterval", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_syncIntervalUpDown.Location = new System.Drawing.Point(0, 18);
            this.m_syncIntervalUpDown.Margin = new System.Windows.Forms.Padding(0);
            this.m_syncIntervalUpDown.Name = "m_syncIntervalUpDown";
            this.m_syncIntervalUpDown.Size = new System.Drawing.Size(120, 38);
            this.m_syncIntervalUpDown.Maximum = new decimal(new int[] {
            -1, -1, -1, 0});
            this.m_syncIntervalUpDown.TabIndex = 0;
            // 
            // ConfigureLocalAccountMgmtDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(16F, 31F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(1106, 445);
            this.Controls.Add(this.m_mainTableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureLocalAccountMgmtDialog";
            this.Padding = new System.Windows.Forms.Padding(24, 21, 24, 21);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Local Account Management Configuration";
            this.m_mainTableLayoutPanel.ResumeLayout(false);
            this.m_mainTableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.m_buttonsTableLayoutPanel.ResumeLayout(false);
            this.m_middleTableLayoutPanel.ResumeLayout(false);
            this.m_middleTableLayoutPanel.PerformLayout();
            this.m_syncIntervalTableLayoutPanel.ResumeLayout(false);
            this.m_syncIntervalTableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_syncIntervalUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_mainTableLayoutPanel;
        private System.Windows.Forms.CheckBox m_enableLocalAccountMgmt;
        private System.Windows.Forms.TableLayoutPanel m_buttonsTableLayoutPanel;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.TableLayoutPanel m_middleTableLayoutPanel;
        private System.Windows.Forms.Label m_enforcedLabel;
        private System.Windows.Forms.RadioButton m_enforcedYesRadioButton;
        private System.Windows.Forms.RadioButton m_enforcedNoRadioButton;
        private System.Windows.Forms.Label m_notificationCmdLabel;
        private System.Windows.Forms.TextBox m_notificationCmdTxt;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.Label m_syncIntervalLabel;
        private System.Windows.Forms.TableLayoutPanel m_syncIntervalTableLayoutPanel;
        private System.Windows.Forms.Label m_syncIntervalUnitLabel;
        private System.Windows.Forms.BindingSource m_bindingSource;
        private System.Windows.Forms.NumericUpDown m_syncIntervalUpDown;
    }
}
