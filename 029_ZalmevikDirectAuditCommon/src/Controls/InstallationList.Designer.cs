namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class InstallationList
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox m_installList;

        /// <summary>
        /// Create and lay out the child controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallationList));
            this.m_installList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();

            resources.ApplyResources(this.m_installList, "m_installList");
            this.m_installList.FormattingEnabled = true;
            this.m_installList.Name = "m_installList";
            this.m_installList.Sorted = true;
            this.m_installList.SelectedIndexChanged += new System.EventHandler(this.m_installList_SelectedIndexChanged);
            this.m_installList.DoubleClick += new System.EventHandler(this.m_installList_DoubleClick);

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_installList);
            this.Name = "InstallationList";
            this.ResumeLayout(false);
        }
    }
}
