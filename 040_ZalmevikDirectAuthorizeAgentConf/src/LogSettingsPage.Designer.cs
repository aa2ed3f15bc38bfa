namespace Zalmevik.DirectAuthorize.Agent.Config
{
    partial class LogSettingsPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogSettingsPage));
            this.m_logSettingsLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_logFolderPathLabel = new System.Windows.Forms.Label();
            this.m_logFolderPath = new System.Windows.Forms.TextBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_browseLogFolderButton = new System.Windows.Forms.Button();
            this.m_traceLevelLabel = new System.Windows.Forms.Label();
            this.m_noLogMessageOption = new System.Windows.Forms.RadioButton();
            this.m_errorMessagesOption = new System.Windows.Forms.RadioButton();
            this.m_warningMessagesOption = new System.Windows.Forms.RadioButton();
            this.m_informationalMessagesOption = new System.Windows.Forms.RadioButton();
            this.m_verboseMessagesOption = new System.Windows.Forms.RadioButton();
            this.m_traceMessagesOption = new System.Windows.Forms.RadioButton();
            this.m_descriptionGroupBox = new System.Windows.Forms.GroupBox();
            this.m_description = new System.Windows.Forms.Label();
            this.m_warningLabel = new System.Windows.Forms.Label();
            this.m_logSettingsLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.m_descriptionGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_logSettingsLayout
            // 
            resources.ApplyResources(this.m_logSettingsLayout, "m_logSettingsLayout");
            this.m_logSettingsLayout.Controls.Add(this.m_logFolderPathLabel, 0, 0);
            this.m_logSettingsLayout.Controls.Add(this.m_logFolderPath, 1, 0);
            this.m_logSettingsLayout.Controls.Add(this.m_browseLogFolderButton, 2, 0);
            this.m_logSettingsLayout.Controls.Add(this.m_traceLevelLabel, 0, 1);
            this.m_logSettingsLayout.Controls.Add(this.m_noLogMessageOption, 0, 2);
            this.m_logSettingsLayout.Controls.Add(this.m_errorMessagesOption, 0, 3);
            this.m_logSettingsLayout.Controls.Add(this.m_warningMessagesOption, 0, 4);
            this.m_logSettingsLayout.Controls.Add(this.m_informationalMessagesOption, 0, 5);
            this.m_logSettingsLayout.Controls.Add(this.m_verboseMessagesOption, 0, 6);
            this.m_logSettingsLayout.Controls.Add(this.m_traceMessagesOption, 0, 7);
            this.m_logSettingsLayout.Controls.Add(this.m_descriptionGroupBox, 0, 8);
            this.m_logSettingsLayout.Controls.Add(this.m_warningLabel, 0, 9);
            this.m_logSettingsLayout.Name = "m_logSettingsLayout";
            // 
            // m_logFolderPathLabel
            // 
            resources.ApplyResources(this.m_logFolderPathLabel, "m_logFolderPathLabel");
            this.m_logFolderPathLabel.Name = "m_logFolderPathLabel";
            // 
            // m_logFolderPath
            // 
            resources.ApplyResources(this.m_logFolderPath, "m_logFolderPath");
            this.m_logFolderPath.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "LogFolderPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_logFolderPath.Name = "m_logFolderPath";
            // 
            // m_browseLogFolderButton
            // 
            resources.ApplyResources(this.m_browseLogFolderButton, "m_browseLogFolderButton");
            this.m_browseLogFolderButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "BrowseButtonEnable", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_browseLogFolderButton.Name = "m_browseLogFolderButton";
            this.m_browseLogFolderButton.UseVisualStyleBackColor = true;
            this.m_browseLogFolderButton.Click += new System.EventHandler(this.BrowseLogFolderButtonClick);
            // 
            // m_traceLevelLabel
            // 
            resources.ApplyResources(this.m_traceLevelLabel, "m_traceLevelLabel");
            this.m_logSettingsLayout.SetColumnSpan(this.m_traceLevelLabel, 3);
            this.m_traceLevelLabel.Name = "m_traceLevelLabel";
            // 
            // m_noLogMessageOption
            // 
            resources.ApplyResources(this.m_noLogMessageOption, "m_noLogMessageOption");
            this.m_logSettingsLayout.SetColumnSpan(this.m_noLogMessageOption, 3);
            this.m_noLogMessageOption.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "NoLogMessageChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_noLogMessageOption.Name = "m_noLogMessageOption";
            this.m_noLogMessageOption.TabStop = true;
            this.m_noLogMessageOption.UseVisualStyleBackColor = true;
            // 
            // m_errorMessagesOption
            // 
            resources.ApplyResources(this.m_errorMessagesOption, "m_errorMessagesOption");
            this.m_logSettingsLayout.SetColumnSpan(this.m_errorMessagesOption, 3);
            this.m_errorMessagesOption.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "ErrorMessagesChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_errorMessagesOption.Name = "m_errorMessagesOption";
            this.m_errorMessagesOption.TabStop = true;
            this.m_errorMessagesOption.UseVisualStyleBackColor = true;
            // 
            // m_warningMessagesOption
            // 
            resources.ApplyResources(this.m_warningMessagesOption, "m_warningMessagesOption");
            this.m_logSettingsLayout.SetColumnSpan(this.m_warningMessagesOption, 3);
            this.m_warningMessagesOption.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "WarningMessagesChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_warningMessagesOption.Name = "m_warningMessagesOption";
            this.m_warningMessagesOption.TabStop = true;
            this.m_warningMessagesOption.UseVisualStyleBackColor = true;
            // 
            // m_informationalMessagesOption
            // 
            resources.ApplyResources(this.m_informationalMessagesOption, "m_informationalMessagesOption");
            this.m_logSettingsLayout.SetColumnSpan(this.m_informationalMessagesOption, 3);
            this.m_informationalMessagesOption.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "InformationalMessagesChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_informationalMessagesOption.Name = "m_informationalMessagesOption";
            this.m_informationalMessagesOption.TabStop = true;
            this.m_informationalMessagesOption.UseVisualStyleBackColor = true;
            // 
            // m_verboseMessagesOption
            // 
            resources.ApplyResources(this.m_verboseMessagesOption, "m_verboseMessagesOption");
            this.m_logSettingsLayout.SetColumnSpan(this.m_verboseMessagesOption, 3);
            this.m_verboseMessagesOption.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "VerboseMessagesChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_verboseMessagesOption.Name = "m_verboseMessagesOption";
            this.m_verboseMessagesOption.TabStop = true;
            this.m_verboseMessagesOption.UseVisualStyleBackColor = true;
            // 
            // m_traceMessagesOption
            // 
            resources.ApplyResources(this.m_traceMessagesOption, "m_traceMessagesOption");
            this.m_logSettingsLayout.SetColumnSpan(this.m_traceMessagesOption, 3);
            this.m_traceMessagesOption.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "TraceMessagesChecked", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_traceMessagesOption.Name = "m_traceMessagesOption";
            this.m_traceMessagesOption.TabStop = true;
            this.m_traceMessagesOption.UseVisualStyleBackColor = true;
            // 
            // m_descriptionGroupBox
            // 
            resources.ApplyResources(this.m_descriptionGroupBox, "m_descriptionGroupBox");
            this.m_logSettingsLayout.SetColumnSpan(this.m_descriptionGroupBox, 3);
            this.m_descriptionGroupBox.Controls.Add(this.m_description);
            this.m_descriptionGroupBox.Name = "m_descriptionGroupBox";
            this.m_descriptionGroupBox.TabStop = false;
            // 
            // m_description
            // 
            this.m_description.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Description", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // m_warningLabel
            // 
            resources.ApplyResources(this.m_warningLabel, "m_warningLabel");
            this.m_logSettingsLayout.SetColumnSpan(this.m_warningLabel, 3);
            this.m_warningLabel.Name = "m_warningLabel";
            // 
            // LogSettingsPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_logSettingsLayout);
            this.Name = "LogSettingsPage";
            this.Title = "Log Settings";
            this.m_logSettingsLayout.ResumeLayout(false);
            this.m_logSettingsLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.m_descriptionGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.BindingSource m_bindingSource;
        private System.Windows.Forms.TableLayoutPanel m_logSettingsLayout;
        private System.Windows.Forms.Label m_logFolderPathLabel;
        private System.Windows.Forms.TextBox m_logFolderPath;
        private System.Windows.Forms.Button m_browseLogFolderButton;
        private System.Windows.Forms.Label m_traceLevelLabel;
        private System.Windows.Forms.RadioButton m_noLogMessageOption;
        private System.Windows.Forms.RadioButton m_errorMessagesOption;
        private System.Windows.Forms.RadioButton m_warningMessagesOption;
        private System.Windows.Forms.RadioButton m_informationalMessagesOption;
        private System.Windows.Forms.RadioButton m_verboseMessagesOption;
        private System.Windows.Forms.RadioButton m_traceMessagesOption;
        private System.Windows.Forms.GroupBox m_descriptionGroupBox;
        private System.Windows.Forms.Label m_description;
        private System.Windows.Forms.Label m_warningLabel;
    }
}
