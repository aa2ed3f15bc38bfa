using System.Windows.Forms;
using Properties = Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class WifiTextSettingDialog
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

        #region Windows Form Designer generated code
        private Button m_ok;
        private Button m_cancel;
        private TextBox m_textBox;
        private Label m_label;
        private TableLayoutPanel m_tableLayoutPanel;
        private TableLayoutPanel m_buttonLayout;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_ok = new System.Windows.Forms.Button();
            this.m_cancel = new System.Windows.Forms.Button();
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.m_label = new System.Windows.Forms.Label();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_buttonLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_tableLayoutPanel.SuspendLayout();
            this.m_buttonLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_ok
            // 
            this.m_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_ok.Location = new System.Drawing.Point(110, 3);
            this.m_ok.Name = "m_ok";
            this.m_ok.Size = new System.Drawing.Size(75, 23);
            this.m_ok.TabIndex = 2;
            this.m_ok.Text = "OK";
            this.m_ok.UseVisualStyleBackColor = true;
            this.m_ok.Click += new System.EventHandler(this.m_ok_Click);
            // 
            // m_cancel
            // 
            this.m_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancel.Location = new System.Drawing.Point(191, 3);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new System.Drawing.Size(75, 23);
            this.m_cancel.TabIndex = 3;
            this.m_cancel.Text = "Cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            // 
            // m_textBox
            // 
            this.m_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBox.Location = new System.Drawing.Point(80, 3);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(186, 20);
            this.m_textBox.TabIndex = 1;
            // 
            // m_label
            // 
            this.m_label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_label.AutoSize = true;
            this.m_label.Location = new System.Drawing.Point(3, 3);
            this.m_label.Margin = new System.Windows.Forms.Padding(3);
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(71, 13);
            this.m_label.TabIndex = 30000;
            this.m_label.Text = "Realm Name:";
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanel.AutoSize = true;
            this.m_tableLayoutPanel.ColumnCount = 2;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.Controls.Add(this.m_label, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_textBox, 1, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_buttonLayout, 0, 1);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(6, 9);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 2;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(269, 55);
            this.m_tableLayoutPanel.TabIndex = 30001;
            // 
            // m_buttonLayout
            // 
            this.m_buttonLayout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonLayout.ColumnCount = 2;
            this.m_tableLayoutPanel.SetColumnSpan(this.m_buttonLayout, 2);
            this.m_buttonLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_buttonLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_buttonLayout.Controls.Add(this.m_cancel, 1, 0);
            this.m_buttonLayout.Controls.Add(this.m_ok, 0, 0);
            this.m_buttonLayout.Location = new System.Drawing.Point(0, 26);
            this.m_buttonLayout.Margin = new System.Windows.Forms.Padding(0);
            this.m_buttonLayout.Name = "m_buttonLayout";
            this.m_buttonLayout.RowCount = 1;
            this.m_buttonLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_buttonLayout.Size = new System.Drawing.Size(269, 29);
            this.m_buttonLayout.TabIndex = 30001;
            // 
            // WifiTextSettingDialog
            // 
            this.AcceptButton = this.m_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.m_cancel;
            this.ClientSize = new System.Drawing.Size(283, 71);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WifiTextSettingDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "WifiTextSettingDialog";
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.m_buttonLayout.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
