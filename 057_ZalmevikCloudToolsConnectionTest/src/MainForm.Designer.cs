namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    partial class MainForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_mainPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_routinesPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_label = new System.Windows.Forms.Label();
            this.m_resultPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_successMessage = new System.Windows.Forms.Label();
            this.m_failureMessage = new System.Windows.Forms.Label();
            this.m_resultMessage = new System.Windows.Forms.Label();
            this.m_resultIcon = new System.Windows.Forms.PictureBox();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_exportResultButton = new System.Windows.Forms.Button();
            this.m_mainPanel.SuspendLayout();
            this.m_routinesPanel.SuspendLayout();
            this.m_resultPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_resultIcon)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainPanel
            // 
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_mainPanel.Controls.Add(this.m_routinesPanel, 0, 0);
            this.m_mainPanel.Controls.Add(this.m_resultPanel, 0, 1);
            this.m_mainPanel.Controls.Add(this.m_cancelButton, 0, 2);
            this.m_mainPanel.Controls.Add(this.tableLayoutPanel1, 0, 3);
            this.m_mainPanel.Name = "m_mainPanel";
            // 
            // m_routinesPanel
            // 
            resources.ApplyResources(this.m_routinesPanel, "m_routinesPanel");
            this.m_routinesPanel.Controls.Add(this.m_label, 0, 0);
            this.m_routinesPanel.Name = "m_routinesPanel";
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            // 
            // m_resultPanel
            // 
            resources.ApplyResources(this.m_resultPanel, "m_resultPanel");
            this.m_resultPanel.Controls.Add(this.m_successMessage, 1, 0);
            this.m_resultPanel.Controls.Add(this.m_failureMessage, 1, 1);
            this.m_resultPanel.Controls.Add(this.m_resultMessage, 1, 2);
            this.m_resultPanel.Controls.Add(this.m_resultIcon, 0, 0);
            this.m_resultPanel.Name = "m_resultPanel";
            // 
            // m_successMessage
            // 
            resources.ApplyResources(this.m_successMessage, "m_successMessage");
            this.m_successMessage.Name = "m_successMessage";
            // 
            // m_failureMessage
            // 
            resources.ApplyResources(this.m_failureMessage, "m_failureMessage");
            this.m_failureMessage.Name = "m_failureMessage";
            // 
            // m_resultMessage
            // 
            resources.ApplyResources(this.m_resultMessage, "m_resultMessage");
            this.m_resultMessage.Name = "m_resultMessage";
            // 
            // m_resultIcon
            // 
            resources.ApplyResources(this.m_resultIcon, "m_resultIcon");
            this.m_resultIcon.Name = "m_resultIcon";
            this.m_resultPanel.SetRowSpan(this.m_resultIcon, 3);
            this.m_resultIcon.TabStop = false;
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.CancelButtonClicked);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_closeButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_exportResultButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_closeButton
            // 
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.UseVisualStyleBackColor = true;
            this.m_closeButton.Click += new System.EventHandler(this.CancelButtonClicked);
            // 
            // m_exportResultButton
            // 
            resources.ApplyResources(this.m_exportResultButton, "m_exportResultButton");
            this.m_exportResultButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_exportResultButton.Name = "m_exportResultButton";
            this.m_exportResultButton.UseVisualStyleBackColor = true;
            this.m_exportResultButton.Click += new System.EventHandler(this.ExportButtonClicked);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_mainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_routinesPanel.ResumeLayout(false);
            this.m_routinesPanel.PerformLayout();
            this.m_resultPanel.ResumeLayout(false);
            this.m_resultPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_resultIcon)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_mainPanel;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.TableLayoutPanel m_routinesPanel;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.TableLayoutPanel m_resultPanel;
        private System.Windows.Forms.Label m_successMessage;
        private System.Windows.Forms.Label m_failureMessage;
        private System.Windows.Forms.Button m_closeButton;
        private System.Windows.Forms.PictureBox m_resultIcon;
        private System.Windows.Forms.Label m_resultMessage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button m_exportResultButton;
    }
}
