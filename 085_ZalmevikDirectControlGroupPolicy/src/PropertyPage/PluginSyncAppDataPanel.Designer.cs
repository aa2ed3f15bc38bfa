namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginSyncAppDataPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginSyncAppDataPanel));
            this.m_exportLabel = new System.Windows.Forms.Label();
            this.m_exportContacts = new System.Windows.Forms.ComboBox();
            this.m_exportSPlanner = new System.Windows.Forms.ComboBox();
            this.m_exportContactsLabel = new System.Windows.Forms.Label();
            this.m_exportSPlannerLabel = new System.Windows.Forms.Label();
            this.m_importSPlannerLabel = new System.Windows.Forms.Label();
            this.m_importContactsLabel = new System.Windows.Forms.Label();
            this.m_importSPlanner = new System.Windows.Forms.ComboBox();
            this.m_importContacts = new System.Windows.Forms.ComboBox();
            this.m_importLabel = new System.Windows.Forms.Label();
            this.m_notificationLabel = new System.Windows.Forms.Label();
            this.m_notification = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_exportLabel
            // 
            resources.ApplyResources(this.m_exportLabel, "m_exportLabel");
            this.m_exportLabel.Name = "m_exportLabel";
            // 
            // m_exportContacts
            // 
            this.m_exportContacts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_exportContacts.FormattingEnabled = true;
            this.m_exportContacts.Items.AddRange(new object[] {
            resources.GetString("m_exportContacts.Items"),
            resources.GetString("m_exportContacts.Items1"),
            resources.GetString("m_exportContacts.Items2")});
            resources.ApplyResources(this.m_exportContacts, "m_exportContacts");
            this.m_exportContacts.Name = "m_exportContacts";
            this.m_exportContacts.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_exportSPlanner
            // 
            this.m_exportSPlanner.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_exportSPlanner.FormattingEnabled = true;
            this.m_exportSPlanner.Items.AddRange(new object[] {
            resources.GetString("m_exportSPlanner.Items"),
            resources.GetString("m_exportSPlanner.Items1"),
            resources.GetString("m_exportSPlanner.Items2")});
            resources.ApplyResources(this.m_exportSPlanner, "m_exportSPlanner");
            this.m_exportSPlanner.Name = "m_exportSPlanner";
            this.m_exportSPlanner.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_exportContactsLabel
            // 
            resources.ApplyResources(this.m_exportContactsLabel, "m_exportContactsLabel");
            this.m_exportContactsLabel.Name = "m_exportContactsLabel";
            // 
            // m_exportSPlannerLabel
            // 
            resources.ApplyResources(this.m_exportSPlannerLabel, "m_exportSPlannerLabel");
            this.m_exportSPlannerLabel.Name = "m_exportSPlannerLabel";
            // 
            // m_importSPlannerLabel
            // 
            resources.ApplyResources(this.m_importSPlannerLabel, "m_importSPlannerLabel");
            this.m_importSPlannerLabel.Name = "m_importSPlannerLabel";
            // 
            // m_importContactsLabel
            // 
            resources.ApplyResources(this.m_importContactsLabel, "m_importContactsLabel");
            this.m_importContactsLabel.Name = "m_importContactsLabel";
            // 
            // m_importSPlanner
            // 
            this.m_importSPlanner.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_importSPlanner.FormattingEnabled = true;
            this.m_importSPlanner.Items.AddRange(new object[] {
            resources.GetString("m_importSPlanner.Items"),
            resources.GetString("m_importSPlanner.Items1"),
            resources.GetString("m_importSPlanner.Items2")});
            resources.ApplyResources(this.m_importSPlanner, "m_importSPlanner");
            this.m_importSPlanner.Name = "m_importSPlanner";
            this.m_importSPlanner.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_importContacts
            // 
            this.m_importContacts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_importContacts.FormattingEnabled = true;
            this.m_importContacts.Items.AddRange(new object[] {
            resources.GetString("m_importContacts.Items"),
            resources.GetString("m_importContacts.Items1"),
            resources.GetString("m_importContacts.Items2")});
            resources.ApplyResources(this.m_importContacts, "m_importContacts");
            this.m_importContacts.Name = "m_importContacts";
            this.m_importContacts.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_importLabel
            // 
            resources.ApplyResources(this.m_importLabel, "m_importLabel");
            this.m_importLabel.Name = "m_importLabel";
            // 
            // m_notificationLabel
            // 
            resources.ApplyResources(this.m_notificationLabel, "m_notificationLabel");
            this.m_notificationLabel.Name = "m_notificationLabel";
            // 
            // m_notification
            // 
            this.m_notification.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_notification.FormattingEnabled = true;
            this.m_notification.Items.AddRange(new object[] {
            resources.GetString("m_notification.Items"),
            resources.GetString("m_notification.Items1"),
            resources.GetString("m_notification.Items2")});
            resources.ApplyResources(this.m_notification, "m_notification");
            this.m_notification.Name = "m_notification";
            this.m_notification.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            // 
            // PluginSyncAppDataPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_notification);
            this.Controls.Add(this.m_notificationLabel);
            this.Controls.Add(this.m_importSPlannerLabel);
            this.Controls.Add(this.m_importContactsLabel);
            this.Controls.Add(this.m_importSPlanner);
            this.Controls.Add(this.m_importContacts);
            this.Controls.Add(this.m_importLabel);
            this.Controls.Add(this.m_exportSPlannerLabel);
            this.Controls.Add(this.m_exportContactsLabel);
            this.Controls.Add(this.m_exportSPlanner);
            this.Controls.Add(this.m_exportContacts);
            this.Controls.Add(this.m_exportLabel);
            this.Name = "PluginSyncAppDataPanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label m_exportLabel;
        private System.Windows.Forms.ComboBox m_exportContacts;
        private System.Windows.Forms.ComboBox m_exportSPlanner;
        private System.Windows.Forms.Label m_exportContactsLabel;
        private System.Windows.Forms.Label m_exportSPlannerLabel;
        private System.Windows.Forms.Label m_importSPlannerLabel;
        private System.Windows.Forms.Label m_importContactsLabel;
        private System.Windows.Forms.ComboBox m_importSPlanner;
        private System.Windows.Forms.ComboBox m_importContacts;
        private System.Windows.Forms.Label m_importLabel;
        private System.Windows.Forms.Label m_notificationLabel;
        private System.Windows.Forms.ComboBox m_notification;
    }
}
