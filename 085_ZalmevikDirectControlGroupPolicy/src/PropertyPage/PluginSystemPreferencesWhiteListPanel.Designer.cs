namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginSystemPreferencesWhiteListPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginSystemPreferencesWhiteListPanel));
            this.m_restrictedItems = new System.Windows.Forms.CheckedListBox();
            this.m_enableAll = new System.Windows.Forms.Button();
            this.m_enableNone = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_restrictedItems
            // 
            this.m_restrictedItems.CheckOnClick = true;
            this.m_restrictedItems.FormattingEnabled = true;
            this.m_restrictedItems.Items.AddRange(new object[] {
            resources.GetString("m_restrictedItems.Items"),
            resources.GetString("m_restrictedItems.Items1"),
            resources.GetString("m_restrictedItems.Items2"),
            resources.GetString("m_restrictedItems.Items3"),
            resources.GetString("m_restrictedItems.Items4"),
            resources.GetString("m_restrictedItems.Items5"),
            resources.GetString("m_restrictedItems.Items6"),
            resources.GetString("m_restrictedItems.Items7"),
            resources.GetString("m_restrictedItems.Items8"),
            resources.GetString("m_restrictedItems.Items9"),
            resources.GetString("m_restrictedItems.Items10"),
            resources.GetString("m_restrictedItems.Items11"),
            resources.GetString("m_restrictedItems.Items12"),
            resources.GetString("m_restrictedItems.Items13"),
            resources.GetString("m_restrictedItems.Items14"),
            resources.GetString("m_restrictedItems.Items15"),
            resources.GetString("m_restrictedItems.Items16"),
            resources.GetString("m_restrictedItems.Items17"),
            resources.GetString("m_restrictedItems.Items18"),
            resources.GetString("m_restrictedItems.Items19"),
            resources.GetString("m_restrictedItems.Items20"),
            resources.GetString("m_restrictedItems.Items21"),
            resources.GetString("m_restrictedItems.Items22"),
            resources.GetString("m_restrictedItems.Items23"),
            resources.GetString("m_restrictedItems.Items24"),
            resources.GetString("m_restrictedItems.Items25"),
            resources.GetString("m_restrictedItems.Items26"),
            resources.GetString("m_restrictedItems.Items27"),
            resources.GetString("m_restrictedItems.Items28"),
            resources.GetString("m_restrictedItems.Items29"),
            resources.GetString("m_restrictedItems.Items30"),
            resources.GetString("m_restrictedItems.Items31"),
            resources.GetString("m_restrictedItems.Items32"),
            resources.GetString("m_restrictedItems.Items33"),
            resources.GetString("m_restrictedItems.Items34"),
            resources.GetString("m_restrictedItems.Items35")});
            resources.ApplyResources(this.m_restrictedItems, "m_restrictedItems");
            this.m_restrictedItems.Name = "m_restrictedItems";
            this.m_restrictedItems.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.SelectedItemChanged);
            // 
            // m_enableAll
            // 
            resources.ApplyResources(this.m_enableAll, "m_enableAll");
            this.m_enableAll.Name = "m_enableAll";
            this.m_enableAll.UseVisualStyleBackColor = true;
            this.m_enableAll.Click += new System.EventHandler(this.EnableAllItems);
            // 
            // m_enableNone
            // 
            resources.ApplyResources(this.m_enableNone, "m_enableNone");
            this.m_enableNone.Name = "m_enableNone";
            this.m_enableNone.UseVisualStyleBackColor = true;
            this.m_enableNone.Click += new System.EventHandler(this.EnableNoneItmes);
            // 
            // PluginSystemPreferencesWhiteListPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_enableNone);
            this.Controls.Add(this.m_enableAll);
            this.Controls.Add(this.m_restrictedItems);
            this.Name = "PluginSystemPreferencesWhiteListPanel";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.CheckedListBox m_restrictedItems;
        private System.Windows.Forms.Button m_enableAll;
        private System.Windows.Forms.Button m_enableNone;
    }
}
