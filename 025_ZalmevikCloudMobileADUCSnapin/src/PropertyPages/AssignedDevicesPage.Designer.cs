namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    partial class AssignedDevicesPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AssignedDevicesPage));
            this.m_desciptionLabel = new System.Windows.Forms.Label();
            this.m_computerListView = new System.Windows.Forms.ListView();
            this.m_nameColumn = new System.Windows.Forms.ColumnHeader();
            this.m_typeColumn = new System.Windows.Forms.ColumnHeader();
            this.m_osColumn = new System.Windows.Forms.ColumnHeader();
            this.m_contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_dummyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.m_remoteWipeButton = new System.Windows.Forms.Button();
            this.m_propertiesButton = new System.Windows.Forms.Button();
            this.m_removePinButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_updatePolicyButton = new System.Windows.Forms.Button();
            this.m_reinstallProfilesButton = new System.Windows.Forms.Button();
            this.m_pingButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_removeProfileButton = new System.Windows.Forms.Button();
            this.m_unenrollButton = new System.Windows.Forms.Button();
            this.m_contextMenu.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_desciptionLabel
            // 
            resources.ApplyResources(this.m_desciptionLabel, "m_desciptionLabel");
            this.tableLayoutPanel1.SetColumnSpan(this.m_desciptionLabel, 2);
            this.m_desciptionLabel.Name = "m_desciptionLabel";
            // 
            // m_computerListView
            // 
            this.m_computerListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_nameColumn,
            this.m_typeColumn,
            this.m_osColumn});
            this.m_computerListView.ContextMenuStrip = this.m_contextMenu;
            resources.ApplyResources(this.m_computerListView, "m_computerListView");
            this.m_computerListView.FullRowSelect = true;
            this.m_computerListView.HideSelection = false;
            this.m_computerListView.Name = "m_computerListView";
            this.tableLayoutPanel1.SetRowSpan(this.m_computerListView, 8);
            this.m_computerListView.SmallImageList = this.m_imageList;
            this.m_computerListView.UseCompatibleStateImageBehavior = false;
            this.m_computerListView.View = System.Windows.Forms.View.Details;
            this.m_computerListView.ItemActivate += new System.EventHandler(this.PropertiesButton_Click);
            this.m_computerListView.SelectedIndexChanged += new System.EventHandler(this.ComputerListView_SelectedIndexChanged);
            // 
            // m_nameColumn
            // 
            resources.ApplyResources(this.m_nameColumn, "m_nameColumn");
            // 
            // m_typeColumn
            // 
            resources.ApplyResources(this.m_typeColumn, "m_typeColumn");
            // 
            // m_osColumn
            // 
            resources.ApplyResources(this.m_osColumn, "m_osColumn");
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_dummyMenuItem});
            this.m_contextMenu.Name = "m_menuIOS";
            resources.ApplyResources(this.m_contextMenu, "m_contextMenu");
            this.m_contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenu_Opening);
            // 
            // m_dummyMenuItem
            // 
            this.m_dummyMenuItem.Name = "m_dummyMenuItem";
            resources.ApplyResources(this.m_dummyMenuItem, "m_dummyMenuItem");
            // 
            // m_imageList
            // 
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "computer.ico");
            this.m_imageList.Images.SetKeyName(1, "disabledComputer.ico");
            // 
            // m_remoteWipeButton
            // 
            resources.ApplyResources(this.m_remoteWipeButton, "m_remoteWipeButton");
            this.m_remoteWipeButton.Name = "m_remoteWipeButton";
            this.m_remoteWipeButton.UseVisualStyleBackColor = true;
            this.m_remoteWipeButton.Click += new System.EventHandler(this.RemoteWipeButton_Click);
            // 
            // m_propertiesButton
            // 
            resources.ApplyResources(this.m_propertiesButton, "m_propertiesButton");
            this.m_propertiesButton.Name = "m_propertiesButton";
            this.m_propertiesButton.UseVisualStyleBackColor = true;
            this.m_propertiesButton.Click += new System.EventHandler(this.PropertiesButton_Click);
            // 
            // m_removePinButton
            // 
            resources.ApplyResources(this.m_removePinButton, "m_removePinButton");
            this.m_removePinButton.Name = "m_removePinButton";
            this.m_removePinButton.UseVisualStyleBackColor = true;
            this.m_removePinButton.Click += new System.EventHandler(this.RemovePinButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_desciptionLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_remoteWipeButton, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_lockButton, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_removePinButton, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.m_updatePolicyButton, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.m_reinstallProfilesButton, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.m_propertiesButton, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.m_computerListView, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_pingButton, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_lockButton
            // 
            resources.ApplyResources(this.m_lockButton, "m_lockButton");
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.Click += new System.EventHandler(this.LockButton_Click);
            // 
            // m_updatePolicyButton
            // 
            resources.ApplyResources(this.m_updatePolicyButton, "m_updatePolicyButton");
            this.m_updatePolicyButton.Name = "m_updatePolicyButton";
            this.m_updatePolicyButton.UseVisualStyleBackColor = true;
            this.m_updatePolicyButton.Click += new System.EventHandler(this.UpdatePolicyButton_Click);
            // 
            // m_reinstallProfilesButton
            // 
            resources.ApplyResources(this.m_reinstallProfilesButton, "m_reinstallProfilesButton");
            this.m_reinstallProfilesButton.Name = "m_reinstallProfilesButton";
            this.m_reinstallProfilesButton.UseVisualStyleBackColor = true;
            this.m_reinstallProfilesButton.Click += new System.EventHandler(this.ReinstallProfilesButton_Click);
            // 
            // m_pingButton
            // 
            resources.ApplyResources(this.m_pingButton, "m_pingButton");
            this.m_pingButton.Name = "m_pingButton";
            this.m_pingButton.UseVisualStyleBackColor = true;
            this.m_pingButton.Click += new System.EventHandler(this.m_pingButton_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.m_removeProfileButton);
            this.panel1.Controls.Add(this.m_unenrollButton);
            this.panel1.Name = "panel1";
            // 
            // m_removeProfileButton
            // 
            resources.ApplyResources(this.m_removeProfileButton, "m_removeProfileButton");
            this.m_removeProfileButton.Name = "m_removeProfileButton";
            this.m_removeProfileButton.UseVisualStyleBackColor = true;
            this.m_removeProfileButton.Click += new System.EventHandler(this.RemoveProfileButton_Click);
            // 
            // m_unenrollButton
            // 
            resources.ApplyResources(this.m_unenrollButton, "m_unenrollButton");
            this.m_unenrollButton.Name = "m_unenrollButton";
            this.m_unenrollButton.UseVisualStyleBackColor = true;
            this.m_unenrollButton.Click += new System.EventHandler(this.UnenrollButton_Click);
            // 
            // AssignedDevicesPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "AssignedDevicesPage";
            this.Title = "Zalmevik Mobile";
            this.m_contextMenu.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_desciptionLabel;
        private System.Windows.Forms.ListView m_computerListView;
        private System.Windows.Forms.ColumnHeader m_nameColumn;
        private System.Windows.Forms.ColumnHeader m_osColumn;
        private System.Windows.Forms.Button m_remoteWipeButton;
        private System.Windows.Forms.Button m_propertiesButton;
        private System.Windows.Forms.ImageList m_imageList;
        private System.Windows.Forms.ContextMenuStrip m_contextMenu;
        private System.Windows.Forms.Button m_removePinButton;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button m_updatePolicyButton;
        private System.Windows.Forms.ToolStripMenuItem m_dummyMenuItem;
        private System.Windows.Forms.Button m_lockButton;
        private System.Windows.Forms.ColumnHeader m_typeColumn;
        private System.Windows.Forms.Button m_reinstallProfilesButton;
        private System.Windows.Forms.Button m_pingButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button m_removeProfileButton;
        private System.Windows.Forms.Button m_unenrollButton;
    }
}
