namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    partial class IdentityPlatformFeatureUserControl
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
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.m_detailsButton = new System.Windows.Forms.Button();
            this.m_MfaSourceLabel = new System.Windows.Forms.Label();
            this.m_MfaSources = new System.Windows.Forms.ComboBox();
            this.m_mainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.ColumnCount = 2;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainLayout.Controls.Add(this.listView1, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_detailsButton, 1, 1);
            this.m_mainLayout.Controls.Add(this.m_MfaSourceLabel, 0, 3);
            this.m_mainLayout.Controls.Add(this.m_MfaSources, 0, 4);
            this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(0, 0);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 5;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.Size = new System.Drawing.Size(332, 255);
            this.m_mainLayout.TabIndex = 0;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.m_mainLayout.SetColumnSpan(this.listView1, 2);
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(3, 3);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(326, 115);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Feature";
            this.columnHeader1.Width = 189;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Status";
            this.columnHeader2.Width = 130;
            // 
            // m_detailsButton
            //
            this.m_detailsButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_detailsButton.Location = new System.Drawing.Point(254, 124);
            this.m_detailsButton.Name = "m_detailsButton";
            this.m_detailsButton.Size = new System.Drawing.Size(75, 23);
            this.m_detailsButton.TabIndex = 1;
            this.m_detailsButton.Text = "&Details...";
            this.m_detailsButton.UseVisualStyleBackColor = true;
            this.m_detailsButton.Click += new System.EventHandler(this.m_detailsButton_Click);
            //
            // m_MfaSourceLabel
            // 
            this.m_MfaSourceLabel.AutoSize = true;
            this.m_mainLayout.SetColumnSpan(this.m_MfaSourceLabel, 2);
            this.m_MfaSourceLabel.Location = new System.Drawing.Point(3, 150);
            this.m_MfaSourceLabel.Name = "m_MfaSourceLabel";
            this.m_MfaSourceLabel.Size = new System.Drawing.Size(256, 13);
            this.m_MfaSourceLabel.TabIndex = 2;
            this.m_MfaSourceLabel.Text = "Authentication Source for Privilege Elevation Service";
            // 
            // m_MfaSources
            // 
            this.m_mainLayout.SetColumnSpan(this.m_MfaSources, 2);
            this.m_MfaSources.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_MfaSources.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_MfaSources.FormattingEnabled = true;
            this.m_MfaSources.Location = new System.Drawing.Point(3, 166);
            this.m_MfaSources.Name = "m_MfaSources";
            this.m_MfaSources.Size = new System.Drawing.Size(326, 21);
            this.m_MfaSources.TabIndex = 3;
            this.m_MfaSources.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // IdentityPlatformFeatureUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_mainLayout);
            this.Name = "IdentityPlatformFeatureUserControl";
            this.Size = new System.Drawing.Size(332, 255);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button m_detailsButton;
        private System.Windows.Forms.Label m_MfaSourceLabel;
        private System.Windows.Forms.ComboBox m_MfaSources;
    }
}
