namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    partial class RoutinePanel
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoutinePanel));
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_successLabel = new System.Windows.Forms.LinkLabel();
            this.m_failLabel = new System.Windows.Forms.LinkLabel();
            this.m_infoLabel = new System.Windows.Forms.LinkLabel();
            this.m_progressPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_progressIcon = new ProgressIcon();
            this.m_detailsLabel = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.m_result = new System.Windows.Forms.Label();
            this.m_progress = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.m_progressPanel.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
            this.m_nameLabel.Name = "m_nameLabel";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_nameLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_successLabel, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_failLabel, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_infoLabel, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_progressPanel, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_successLabel
            // 
            resources.ApplyResources(this.m_successLabel, "m_successLabel");
            this.m_successLabel.Name = "m_successLabel";
            this.m_successLabel.TabStop = true;
            this.m_successLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);
            // 
            // m_failLabel
            // 
            resources.ApplyResources(this.m_failLabel, "m_failLabel");
            this.m_failLabel.Name = "m_failLabel";
            this.m_failLabel.TabStop = true;
            this.m_failLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);
            // 
            // m_infoLabel
            // 
            resources.ApplyResources(this.m_infoLabel, "m_infoLabel");
            this.m_infoLabel.Name = "m_infoLabel";
            this.m_infoLabel.TabStop = true;
            this.m_infoLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);
            // 
            // m_progressPanel
            // 
            resources.ApplyResources(this.m_progressPanel, "m_progressPanel");
            this.m_progressPanel.Controls.Add(this.m_progressIcon, 0, 0);
            this.m_progressPanel.Controls.Add(this.m_detailsLabel, 1, 0);
            this.m_progressPanel.Name = "m_progressPanel";
            // 
            // m_progressIcon
            // 
            this.m_progressIcon.Active = true;
            this.m_progressIcon.Color = System.Drawing.Color.DarkRed;
            resources.ApplyResources(this.m_progressIcon, "m_progressIcon");
            this.m_progressIcon.Name = "m_progressIcon";
            this.m_progressIcon.RotationSpeed = 100;
            this.m_progressIcon.StylePreset = ProgressIcon.StylePresets.Firefox;
            // 
            // m_detailsLabel
            // 
            resources.ApplyResources(this.m_detailsLabel, "m_detailsLabel");
            this.m_detailsLabel.Name = "m_detailsLabel";
            this.m_detailsLabel.TabStop = true;
            this.m_detailsLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_result, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.m_progress, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // m_result
            // 
            resources.ApplyResources(this.m_result, "m_result");
            this.m_result.Name = "m_result";
            // 
            // m_progress
            // 
            resources.ApplyResources(this.m_progress, "m_progress");
            this.m_progress.Name = "m_progress";
            this.m_progress.ReadOnly = true;
            // 
            // RoutinePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "RoutinePanel";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.m_progressPanel.ResumeLayout(false);
            this.m_progressPanel.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label m_nameLabel;
        private ProgressIcon m_progressIcon;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.LinkLabel m_successLabel;
        private System.Windows.Forms.LinkLabel m_failLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label m_result;
        private System.Windows.Forms.TextBox m_progress;
        private System.Windows.Forms.TableLayoutPanel m_progressPanel;
        private System.Windows.Forms.LinkLabel m_detailsLabel;
        private System.Windows.Forms.LinkLabel m_infoLabel;
    }
}
