using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    partial class DiagnosticsTestPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.TableLayoutPanel m_headerPanel;
        private System.Windows.Forms.PictureBox m_expandIcon;
        private System.Windows.Forms.Label m_nameLabel;
        private System.Windows.Forms.TableLayoutPanel m_resultPanel;
        private System.Windows.Forms.TextBox m_progress;
        private System.Windows.Forms.Label m_successLabel;
        private System.Windows.Forms.Label m_failureLabel;
        private System.Windows.Forms.Label m_warningLabel;
        private System.Windows.Forms.Label m_progressLabel;
        private System.Windows.Forms.Label m_notStartLabel;
        private System.Windows.Forms.Label m_notApplicableLabel;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_headerPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_expandIcon = new System.Windows.Forms.PictureBox();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_resultPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_successLabel = new System.Windows.Forms.Label();
            this.m_notApplicableLabel = new System.Windows.Forms.Label();
            this.m_failureLabel = new System.Windows.Forms.Label();
            this.m_warningLabel = new System.Windows.Forms.Label();
            this.m_progressLabel = new System.Windows.Forms.Label();
            this.m_notStartLabel = new System.Windows.Forms.Label();
            this.m_progress = new System.Windows.Forms.TextBox();
            this.m_mainLayout.SuspendLayout();
            this.m_headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_expandIcon)).BeginInit();
            this.m_resultPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.AutoSize = true;
            this.m_mainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_mainLayout.ColumnCount = 1;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.Controls.Add(this.m_headerPanel, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_progress, 0, 1);
            this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(0, 0);
            this.m_mainLayout.Margin = new System.Windows.Forms.Padding(0);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 2;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.Size = new System.Drawing.Size(243, 170);
            this.m_mainLayout.TabIndex = 0;
            // 
            // m_headerPanel
            // 
            this.m_headerPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_headerPanel.AutoSize = true;
            this.m_headerPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_headerPanel.ColumnCount = 3;
            this.m_headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_headerPanel.Controls.Add(this.m_expandIcon, 0, 0);
            this.m_headerPanel.Controls.Add(this.m_nameLabel, 1, 0);
            this.m_headerPanel.Controls.Add(this.m_resultPanel, 2, 0);
            this.m_headerPanel.Location = new System.Drawing.Point(3, 3);
            this.m_headerPanel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.m_headerPanel.Name = "m_headerPanel";
            this.m_headerPanel.RowCount = 1;
            this.m_headerPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.AutoSize));
            this.m_headerPanel.Size = new System.Drawing.Size(237, 114);
            this.m_headerPanel.TabIndex = 1;
            // 
            // m_expandIcon
            // 
            this.m_expandIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.m_expandIcon.Image = global::Zalmevik.DirectAuthorize.Agent.Config.Properties.Resources.navigate_right;
            this.m_expandIcon.Location = new System.Drawing.Point(3, 3);
            this.m_expandIcon.Name = "m_expandIcon";
            this.m_expandIcon.Size = new System.Drawing.Size(16, 16);
            this.m_expandIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_expandIcon.TabIndex = 2;
            this.m_expandIcon.TabStop = false;
            this.m_expandIcon.Click += new System.EventHandler(this.m_expandIcon_Click);
            // 
            // m_nameLabel
            // 
            this.m_nameLabel.AutoSize = true;
            this.m_nameLabel.Location = new System.Drawing.Point(22, 6);
            this.m_nameLabel.Margin = new System.Windows.Forms.Padding(0, 6, 3, 6);
            this.m_nameLabel.Name = "m_nameLabel";
            this.m_nameLabel.Size = new System.Drawing.Size(35, 13);
            this.m_nameLabel.TabIndex = 3;
            this.m_nameLabel.Text = "Name";
            // 
            // m_resultPanel
            // 
            this.m_resultPanel.AutoSize = true;
            this.m_resultPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_resultPanel.ColumnCount = 1;
            this.m_resultPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.m_resultPanel.Controls.Add(this.m_successLabel, 0, 0);
            this.m_resultPanel.Controls.Add(this.m_notApplicableLabel, 0, 1);
            this.m_resultPanel.Controls.Add(this.m_failureLabel, 0, 2);
            this.m_resultPanel.Controls.Add(this.m_warningLabel, 0, 3);
            this.m_resultPanel.Controls.Add(this.m_progressLabel, 0, 4);
            this.m_resultPanel.Controls.Add(this.m_notStartLabel, 0, 5);
            this.m_resultPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_resultPanel.Location = new System.Drawing.Point(155, 0);
            this.m_resultPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_resultPanel.Name = "m_resultPanel";
            this.m_resultPanel.RowCount = 6;
            this.m_resultPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_resultPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_resultPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_resultPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_resultPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_resultPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_resultPanel.Size = new System.Drawing.Size(82, 114);
            this.m_resultPanel.TabIndex = 4;
            // 
            // m_successLabel
            // 
            this.m_successLabel.AutoSize = true;
            this.m_successLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_successLabel.Location = new System.Drawing.Point(3, 3);
            this.m_successLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_successLabel.Name = "m_successLabel";
            this.m_successLabel.Size = new System.Drawing.Size(76, 13);
            this.m_successLabel.TabIndex = 5;
            this.m_successLabel.Text = "Success";
            this.m_successLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // m_notApplicableLabel
            // 
            this.m_notApplicableLabel.AutoSize = true;
            this.m_notApplicableLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_notApplicableLabel.Location = new System.Drawing.Point(3, 22);
            this.m_notApplicableLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_notApplicableLabel.Name = "m_notApplicableLabel";
            this.m_notApplicableLabel.Size = new System.Drawing.Size(76, 13);
            this.m_notApplicableLabel.TabIndex = 10;
            this.m_notApplicableLabel.Text = "Not Applicable";
            this.m_notApplicableLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // m_failureLabel
            // 
            this.m_failureLabel.AutoSize = true;
            this.m_failureLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_failureLabel.Location = new System.Drawing.Point(3, 41);
            this.m_failureLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_failureLabel.Name = "m_failureLabel";
            this.m_failureLabel.Size = new System.Drawing.Size(76, 13);
            this.m_failureLabel.TabIndex = 6;
            this.m_failureLabel.Text = "Failure";
            this.m_failureLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // m_warningLabel
            //
            this.m_warningLabel.AutoSize = true;
            this.m_warningLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_warningLabel.Location = new System.Drawing.Point(3, 60);
            this.m_warningLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_warningLabel.Name = "m_warningLabel";
            this.m_warningLabel.Size = new System.Drawing.Size(76, 13);
            this.m_warningLabel.TabIndex = 7;
            this.m_warningLabel.Text = "Warning";
            this.m_warningLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // m_progressLabel
            // 
            this.m_progressLabel.AutoSize = true;
            this.m_progressLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_progressLabel.Location = new System.Drawing.Point(3, 79);
            this.m_progressLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_progressLabel.Name = "m_progressLabel";
            this.m_progressLabel.Size = new System.Drawing.Size(76, 13);
            this.m_progressLabel.TabIndex = 8;
            this.m_progressLabel.Text = "Testing";
            this.m_progressLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // m_notStartLabel
            // 
            this.m_notStartLabel.AutoSize = true;
            this.m_notStartLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_notStartLabel.Location = new System.Drawing.Point(3, 98);
            this.m_notStartLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_notStartLabel.Name = "m_notStartLabel";
            this.m_notStartLabel.Size = new System.Drawing.Size(76, 13);
            this.m_notStartLabel.TabIndex = 9;
            this.m_notStartLabel.Text = "Not Started";
            this.m_notStartLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // m_progress
            // 
            this.m_progress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_progress.Location = new System.Drawing.Point(18, 120);
            this.m_progress.Margin = new System.Windows.Forms.Padding(18, 3, 3, 0);
            this.m_progress.MinimumSize = new System.Drawing.Size(4, 50);
            this.m_progress.Multiline = true;
            this.m_progress.Name = "m_progress";
            this.m_progress.ReadOnly = true;
            this.m_progress.Size = new System.Drawing.Size(222, 50);
            this.m_progress.TabIndex = 20;
            // 
            // DiagnosticsTestPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_mainLayout);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "DiagnosticsTestPanel";
            this.Size = new System.Drawing.Size(243, 170);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_expandIcon)).EndInit();
            this.m_resultPanel.ResumeLayout(false);
            this.m_resultPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
