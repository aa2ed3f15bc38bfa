namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    partial class IncomingUserPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IncomingUserPage));
            this.m_userList = new Zalmevik.DirectAudit.Common.Controls.CustomListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.m_removeUserButton = new System.Windows.Forms.Button();
            this.m_addUserButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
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
            // m_userList
            // 
            this.m_userList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_userList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
            this.m_userList.FullRowSelect = true;
            this.m_userList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_userList.HideSelection = false;
            this.m_userList.Location = new System.Drawing.Point(11, 19);
            this.m_userList.Name = "m_userList";
            this.m_userList.Size = new System.Drawing.Size(421, 159);
            this.m_userList.SmallImageList = this.m_imageList;
            this.m_userList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_userList.TabIndex = 8;
            this.m_userList.UseCompatibleStateImageBehavior = false;
            this.m_userList.View = System.Windows.Forms.View.Details;
            this.m_userList.SelectedIndexChanged += new System.EventHandler(this.m_userList_SelectedIndexChanged);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Account name";
            this.columnHeader3.Width = 410;
            // 
            // m_imageList
            // 
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "user.ico");
            // 
            // m_removeUserButton
            // 
            this.m_removeUserButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_removeUserButton.Enabled = false;
            this.m_removeUserButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_removeUserButton.Location = new System.Drawing.Point(357, 184);
            this.m_removeUserButton.Name = "m_removeUserButton";
            this.m_removeUserButton.Size = new System.Drawing.Size(75, 23);
            this.m_removeUserButton.TabIndex = 10;
            this.m_removeUserButton.Text = "&Remove";
            this.m_removeUserButton.UseVisualStyleBackColor = true;
            this.m_removeUserButton.Click += new System.EventHandler(this.m_removeUserButton_Click);
            // 
            // m_addUserButton
            // 
            this.m_addUserButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_addUserButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_addUserButton.Location = new System.Drawing.Point(276, 184);
            this.m_addUserButton.Name = "m_addUserButton";
            this.m_addUserButton.Size = new System.Drawing.Size(75, 23);
            this.m_addUserButton.TabIndex = 9;
            this.m_addUserButton.Text = "&Add...";
            this.m_addUserButton.UseVisualStyleBackColor = true;
            this.m_addUserButton.Click += new System.EventHandler(this.m_addUserButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_userList);
            this.groupBox1.Controls.Add(this.m_removeUserButton);
            this.groupBox1.Controls.Add(this.m_addUserButton);
            this.groupBox1.Location = new System.Drawing.Point(0, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(442, 213);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Incoming Users Filter";
            // 
            // IncomingUserPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "IncomingUserPage";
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

        private Zalmevik.DirectAudit.Common.Controls.CustomListView m_userList;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Button m_removeUserButton;
        private System.Windows.Forms.Button m_addUserButton;
        private System.Windows.Forms.ImageList m_imageList;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
