namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    partial class DeviceInstalledAppsPageDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceInstalledAppsPageDialog));
            this.m_appCacheSizeLabel = new System.Windows.Forms.Label();
            this.m_appCacheSize = new System.Windows.Forms.Label();
            this.m_appTotalSize = new System.Windows.Forms.Label();
            this.m_appTotalSizeLabel = new System.Windows.Forms.Label();
            this.m_lastAppUsage = new System.Windows.Forms.Label();
            this.m_lastAppUsageLabel = new System.Windows.Forms.Label();
            this.m_lastLaunchTime = new System.Windows.Forms.Label();
            this.m_lastLaunchTimeLabel = new System.Windows.Forms.Label();
            this.m_appCodeSize = new System.Windows.Forms.Label();
            this.m_appCodeSizeLabel = new System.Windows.Forms.Label();
            this.m_appDataSize = new System.Windows.Forms.Label();
            this.m_appDataSizeLabel = new System.Windows.Forms.Label();
            this.m_lastCountPerMonth = new System.Windows.Forms.Label();
            this.m_lastCountPerMonthLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_ok = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_appCacheSizeLabel
            // 
            resources.ApplyResources(this.m_appCacheSizeLabel, "m_appCacheSizeLabel");
            this.m_appCacheSizeLabel.Name = "m_appCacheSizeLabel";
            // 
            // m_appCacheSize
            // 
            resources.ApplyResources(this.m_appCacheSize, "m_appCacheSize");
            this.m_appCacheSize.Name = "m_appCacheSize";
            // 
            // m_appTotalSize
            // 
            resources.ApplyResources(this.m_appTotalSize, "m_appTotalSize");
            this.m_appTotalSize.Name = "m_appTotalSize";
            // 
            // m_appTotalSizeLabel
            // 
            resources.ApplyResources(this.m_appTotalSizeLabel, "m_appTotalSizeLabel");
            this.m_appTotalSizeLabel.Name = "m_appTotalSizeLabel";
            // 
            // m_lastAppUsage
            // 
            resources.ApplyResources(this.m_lastAppUsage, "m_lastAppUsage");
            this.m_lastAppUsage.Name = "m_lastAppUsage";
            // 
            // m_lastAppUsageLabel
            // 
            resources.ApplyResources(this.m_lastAppUsageLabel, "m_lastAppUsageLabel");
            this.m_lastAppUsageLabel.Name = "m_lastAppUsageLabel";
            // 
            // m_lastLaunchTime
            // 
            resources.ApplyResources(this.m_lastLaunchTime, "m_lastLaunchTime");
            this.m_lastLaunchTime.Name = "m_lastLaunchTime";
            // 
            // m_lastLaunchTimeLabel
            // 
            resources.ApplyResources(this.m_lastLaunchTimeLabel, "m_lastLaunchTimeLabel");
            this.m_lastLaunchTimeLabel.Name = "m_lastLaunchTimeLabel";
            // 
            // m_appCodeSize
            // 
            resources.ApplyResources(this.m_appCodeSize, "m_appCodeSize");
            this.m_appCodeSize.Name = "m_appCodeSize";
            // 
            // m_appCodeSizeLabel
            // 
            resources.ApplyResources(this.m_appCodeSizeLabel, "m_appCodeSizeLabel");
            this.m_appCodeSizeLabel.Name = "m_appCodeSizeLabel";
            // 
            // m_appDataSize
            // 
            resources.ApplyResources(this.m_appDataSize, "m_appDataSize");
            this.m_appDataSize.Name = "m_appDataSize";
            // 
            // m_appDataSizeLabel
            // 
            resources.ApplyResources(this.m_appDataSizeLabel, "m_appDataSizeLabel");
            this.m_appDataSizeLabel.Name = "m_appDataSizeLabel";
            // 
            // m_lastCountPerMonth
            // 
            resources.ApplyResources(this.m_lastCountPerMonth, "m_lastCountPerMonth");
            this.m_lastCountPerMonth.Name = "m_lastCountPerMonth";
            // 
            // m_lastCountPerMonthLabel
            // 
            resources.ApplyResources(this.m_lastCountPerMonthLabel, "m_lastCountPerMonthLabel");
            this.m_lastCountPerMonthLabel.Name = "m_lastCountPerMonthLabel";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_appTotalSize, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_appTotalSizeLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_lastAppUsage, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_appDataSize, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_lastAppUsageLabel, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_appDataSizeLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_lastLaunchTime, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.m_appCacheSizeLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_appCacheSize, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_appCodeSize, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_appCodeSizeLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_lastCountPerMonth, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.m_lastCountPerMonthLabel, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.m_lastLaunchTimeLabel, 0, 5);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_ok
            // 
            resources.ApplyResources(this.m_ok, "m_ok");
            this.m_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_ok.Name = "m_ok";
            this.m_ok.UseVisualStyleBackColor = true;
            // 
            // DeviceInstalledAppsPageDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_ok;
            this.Controls.Add(this.m_ok);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceInstalledAppsPageDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label m_appCacheSizeLabel;
        private System.Windows.Forms.Label m_appCacheSize;
        private System.Windows.Forms.Label m_appTotalSize;
        private System.Windows.Forms.Label m_appTotalSizeLabel;
        private System.Windows.Forms.Label m_lastAppUsage;
        private System.Windows.Forms.Label m_lastAppUsageLabel;
        private System.Windows.Forms.Label m_lastLaunchTime;
        private System.Windows.Forms.Label m_lastLaunchTimeLabel;
        private System.Windows.Forms.Label m_appCodeSize;
        private System.Windows.Forms.Label m_appCodeSizeLabel;
        private System.Windows.Forms.Label m_appDataSize;
        private System.Windows.Forms.Label m_appDataSizeLabel;
        private System.Windows.Forms.Label m_lastCountPerMonth;
        private System.Windows.Forms.Label m_lastCountPerMonthLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button m_ok;
    }
}
