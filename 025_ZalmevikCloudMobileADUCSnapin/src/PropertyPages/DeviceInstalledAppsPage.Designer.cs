namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    public partial class DeviceInstalledAppsPage
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///     true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceInstalledAppsPage));
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_listView = new System.Windows.Forms.ListView();
            this.m_appNameColumn = new System.Windows.Forms.ColumnHeader();
            this.m_versionColumn = new System.Windows.Forms.ColumnHeader();
            this.m_label = new System.Windows.Forms.Label();
            this.m_properties = new System.Windows.Forms.Button();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // m_tableLayoutPanel
            //
            resources.ApplyResources(this.m_tableLayoutPanel, "m_tableLayoutPanel");
            this.m_tableLayoutPanel.Controls.Add(this.m_listView, 0, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_label, 0, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_properties, 0, 3);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.Resize += new System.EventHandler(this.TableLayoutPanelResize);
            //
            // m_listView
            //
            this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_appNameColumn,
            this.m_versionColumn});
            resources.ApplyResources(this.m_listView, "m_listView");
            this.m_listView.FullRowSelect = true;
            this.m_listView.HideSelection = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.View = System.Windows.Forms.View.Details;
            this.m_listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.m_listView_ColumnClick);
            this.m_listView.ItemActivate += new System.EventHandler(this.m_Items_DoubleClick);
            this.m_listView.SelectedIndexChanged += new System.EventHandler(this.m_listView_SelectedIndexChanged);
            //
            // m_appNameColumn
            //
            resources.ApplyResources(this.m_appNameColumn, "m_appNameColumn");
            //
            // m_versionColumn
            //
            resources.ApplyResources(this.m_versionColumn, "m_versionColumn");
            //
            // m_label
            //
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            //
            // m_properties
            //
            resources.ApplyResources(this.m_properties, "m_properties");
            this.m_properties.Name = "m_properties";
            this.m_properties.UseVisualStyleBackColor = true;
            this.m_properties.Click += new System.EventHandler(this.m_properties_Click);
            //
            // DeviceInstalledAppsPage
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Name = "DeviceInstalledAppsPage";
            this.Title = "Installed Applications";
            this.Load += new System.EventHandler(this.PageLoad);
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.Windows.Forms.ListView m_listView;
        private System.Windows.Forms.ColumnHeader m_appNameColumn;
        private System.Windows.Forms.ColumnHeader m_versionColumn;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.Button m_properties;
    }
}
