namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginKioskModePanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginKioskModePanel));
            this.m_default = new System.Windows.Forms.RadioButton();
            this.m_zalmevik = new System.Windows.Forms.RadioButton();
            this.m_custom = new System.Windows.Forms.RadioButton();
            this.m_packageLabel = new System.Windows.Forms.Label();
            this.m_packageName = new System.Windows.Forms.TextBox();
            this.m_enableAutoUpdate = new System.Windows.Forms.CheckBox();
            this.m_autoUpdateTime = new System.Windows.Forms.DateTimePicker();
            this.m_autoUpdateTimeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_default
            // 
            resources.ApplyResources(this.m_default, "m_default");
            this.m_default.Checked = true;
            this.m_default.Name = "m_default";
            this.m_default.TabStop = true;
            this.m_default.UseVisualStyleBackColor = true;
            this.m_default.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_zalmevik
            // 
            resources.ApplyResources(this.m_zalmevik, "m_zalmevik");
            this.m_zalmevik.Name = "m_zalmevik";
            this.m_zalmevik.UseVisualStyleBackColor = true;
            this.m_zalmevik.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_custom
            // 
            resources.ApplyResources(this.m_custom, "m_custom");
            this.m_custom.Name = "m_custom";
            this.m_custom.UseVisualStyleBackColor = true;
            this.m_custom.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_packageLabel
            // 
            resources.ApplyResources(this.m_packageLabel, "m_packageLabel");
            this.m_packageLabel.Name = "m_packageLabel";
            // 
            // m_packageName
            // 
            resources.ApplyResources(this.m_packageName, "m_packageName");
            this.m_packageName.Name = "m_packageName";
            this.m_packageName.TextChanged += new System.EventHandler(this.m_packageName_TextChanged);
            // 
            // m_enableAutoUpdate
            // 
            resources.ApplyResources(this.m_enableAutoUpdate, "m_enableAutoUpdate");
            this.m_enableAutoUpdate.Checked = true;
            this.m_enableAutoUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_enableAutoUpdate.Name = "m_enableAutoUpdate";
            this.m_enableAutoUpdate.UseVisualStyleBackColor = true;
            this.m_enableAutoUpdate.CheckedChanged += new System.EventHandler(this.m_disableAutoUpdate_CheckedChanged);
            // 
            // m_autoUpdateTime
            // 
            resources.ApplyResources(this.m_autoUpdateTime, "m_autoUpdateTime");
            this.m_autoUpdateTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_autoUpdateTime.Name = "m_autoUpdateTime";
            this.m_autoUpdateTime.ShowUpDown = true;
            this.m_autoUpdateTime.ValueChanged += new System.EventHandler(this.m_autoUpdateTime_ValueChanged);
            // 
            // m_autoUpdateTimeLabel
            // 
            resources.ApplyResources(this.m_autoUpdateTimeLabel, "m_autoUpdateTimeLabel");
            this.m_autoUpdateTimeLabel.Name = "m_autoUpdateTimeLabel";
            // 
            // PluginKioskModePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_autoUpdateTimeLabel);
            this.Controls.Add(this.m_autoUpdateTime);
            this.Controls.Add(this.m_enableAutoUpdate);
            this.Controls.Add(this.m_packageName);
            this.Controls.Add(this.m_packageLabel);
            this.Controls.Add(this.m_custom);
            this.Controls.Add(this.m_zalmevik);
            this.Controls.Add(this.m_default);
            this.Name = "PluginKioskModePanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton m_default;
        private System.Windows.Forms.RadioButton m_zalmevik;
        private System.Windows.Forms.RadioButton m_custom;
        private System.Windows.Forms.Label m_packageLabel;
        private System.Windows.Forms.TextBox m_packageName;
        private System.Windows.Forms.CheckBox m_enableAutoUpdate;
        private System.Windows.Forms.DateTimePicker m_autoUpdateTime;
        private System.Windows.Forms.Label m_autoUpdateTimeLabel;
    }
}
