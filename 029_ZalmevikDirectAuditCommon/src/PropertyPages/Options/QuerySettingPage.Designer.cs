namespace Zalmevik.DirectAudit.Common.PropertyPages.Options
{
    public partial class QuerySettingPage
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
            this.m_querySettingTable = new System.Windows.Forms.TableLayoutPanel();
            this.m_displayTotalLogonTimeOption = new System.Windows.Forms.CheckBox();
            this.m_displayTotalLogonTimDesc = new System.Windows.Forms.Label();
            this.m_querySettingTable.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_querySettingTable
            // 
            this.m_querySettingTable.ColumnCount = 1;
            this.m_querySettingTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_querySettingTable.Controls.Add(this.m_displayTotalLogonTimeOption, 0, 0);
            this.m_querySettingTable.Controls.Add(this.m_displayTotalLogonTimDesc, 0, 1);
            this.m_querySettingTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_querySettingTable.Location = new System.Drawing.Point(8, 8);
            this.m_querySettingTable.Margin = new System.Windows.Forms.Padding(16, 12, 16, 12);
            this.m_querySettingTable.Name = "m_querySettingTable";
            this.m_querySettingTable.RowCount = 3;
            this.m_querySettingTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_querySettingTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_querySettingTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_querySettingTable.Size = new System.Drawing.Size(328, 176);
            this.m_querySettingTable.TabIndex = 0;
            // 
            // m_displayTotalLogonTimeOption
            // 
            this.m_displayTotalLogonTimeOption.AutoSize = true;
            this.m_displayTotalLogonTimeOption.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_displayTotalLogonTimeOption.Location = new System.Drawing.Point(3, 3);
            this.m_displayTotalLogonTimeOption.Name = "m_displayTotalLogonTimeOption";
            this.m_displayTotalLogonTimeOption.Size = new System.Drawing.Size(322, 17);
            this.m_displayTotalLogonTimeOption.TabIndex = 0;
            this.m_displayTotalLogonTimeOption.Text = "&Display Total Logon Time when grouped by users";
            this.m_displayTotalLogonTimeOption.UseVisualStyleBackColor = true;
            this.m_displayTotalLogonTimeOption.CheckedChanged += new System.EventHandler(this.m_displayTotalLogonTimeOption_CheckedChanged);
            // 
            // m_displayTotalLogonTimDesc
            // 
            this.m_displayTotalLogonTimDesc.AutoSize = true;
            this.m_displayTotalLogonTimDesc.Location = new System.Drawing.Point(19, 23);
            this.m_displayTotalLogonTimDesc.Margin = new System.Windows.Forms.Padding(19, 0, 3, 0);
            this.m_displayTotalLogonTimDesc.Name = "m_displayTotalLogonTimDesc";
            this.m_displayTotalLogonTimDesc.Size = new System.Drawing.Size(249, 26);
            this.m_displayTotalLogonTimDesc.TabIndex = 1;
            this.m_displayTotalLogonTimDesc.Text = "Disable this option if you want to improve the query performance.";
            // 
            // QuerySettingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.m_querySettingTable);
            this.Name = "QuerySettingPage";
            this.Size = new System.Drawing.Size(344, 192);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Options_Query_Settings_HelpRequested);
            this.m_querySettingTable.ResumeLayout(false);
            this.m_querySettingTable.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_querySettingTable;
        private System.Windows.Forms.CheckBox m_displayTotalLogonTimeOption;
        private System.Windows.Forms.Label m_displayTotalLogonTimDesc;
    }
}
