namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    partial class IncomingDatabasePage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IncomingDatabasePage));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_removeDatabaseButton = new System.Windows.Forms.Button();
            this.m_addDatabaseButton = new System.Windows.Forms.Button();
            this.m_databaseList = new Zalmevik.DirectAudit.Common.Controls.CustomListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.groupBox1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_removeDatabaseButton);
            this.groupBox1.Controls.Add(this.m_addDatabaseButton);
            this.groupBox1.Controls.Add(this.m_databaseList);
            this.groupBox1.Location = new System.Drawing.Point(0, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(442, 213);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Incoming Management Database Computers Filter";
            // 
            // m_removeDatabaseButton
            // 
            this.m_removeDatabaseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_removeDatabaseButton.Enabled = false;
            this.m_removeDatabaseButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_removeDatabaseButton.Location = new System.Drawing.Point(357, 184);
            this.m_removeDatabaseButton.Name = "m_removeDatabaseButton";
            this.m_removeDatabaseButton.Size = new System.Drawing.Size(75, 23);
            this.m_removeDatabaseButton.TabIndex = 12;
            this.m_removeDatabaseButton.Text = "&Remove";
            this.m_removeDatabaseButton.UseVisualStyleBackColor = true;
            this.m_removeDatabaseButton.Click += new System.EventHandler(this.m_removeDatabaseButton_Click);
            // 
            // m_addDatabaseButton
            // 
            this.m_addDatabaseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_addDatabaseButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_addDatabaseButton.Location = new System.Drawing.Point(276, 184);
            this.m_addDatabaseButton.Name = "m_addDatabaseButton";
            this.m_addDatabaseButton.Size = new System.Drawing.Size(75, 23);
            this.m_addDatabaseButton.TabIndex = 11;
            this.m_addDatabaseButton.Text = "&Add...";
            this.m_addDatabaseButton.UseVisualStyleBackColor = true;
            this.m_addDatabaseButton.Click += new System.EventHandler(this.m_addDatabaseButton_Click);
            // 
            // m_databaseList
            // 
            this.m_databaseList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_databaseList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.m_databaseList.FullRowSelect = true;
            this.m_databaseList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_databaseList.HideSelection = false;
            this.m_databaseList.Location = new System.Drawing.Point(11, 19);
            this.m_databaseList.Name = "m_databaseList";
            this.m_databaseList.Size = new System.Drawing.Size(421, 159);
            this.m_databaseList.SmallImageList = this.m_imageList;
            this.m_databaseList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_databaseList.TabIndex = 9;
            this.m_databaseList.UseCompatibleStateImageBehavior = false;
            this.m_databaseList.View = System.Windows.Forms.View.Details;
            this.m_databaseList.SelectedIndexChanged += new System.EventHandler(this.m_databaseList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Machine Name";
            this.columnHeader1.Width = 417;
            // 
            // m_imageList
            // 
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "computer.ico");
            // 
            // IncomingDatabasePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "IncomingDatabasePage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private Zalmevik.DirectAudit.Common.Controls.CustomListView m_databaseList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ImageList m_imageList;
        private System.Windows.Forms.Button m_removeDatabaseButton;
        private System.Windows.Forms.Button m_addDatabaseButton;
    }
}
