namespace Zalmevik.DirectAudit.Configuration.Controls
{
    partial class ServicePanel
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
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (m_thread != null)
                {
                    m_thread.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServicePanel));
            this.m_startButton = new System.Windows.Forms.Button();
            this.m_stopButton = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.m_currentStatus = new System.Windows.Forms.Label();
            this.m_restartButton = new System.Windows.Forms.Button();
            this.m_timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // m_startButton
            // 
            resources.ApplyResources(this.m_startButton, "m_startButton");
            this.m_startButton.Name = "m_startButton";
            this.m_startButton.UseVisualStyleBackColor = true;
            this.m_startButton.Click += new System.EventHandler(this.m_startButton_Click);
            // 
            // m_stopButton
            // 
            resources.ApplyResources(this.m_stopButton, "m_stopButton");
            this.m_stopButton.Name = "m_stopButton";
            this.m_stopButton.UseVisualStyleBackColor = true;
            this.m_stopButton.Click += new System.EventHandler(this.m_stopButton_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_currentStatus
            // 
            resources.ApplyResources(this.m_currentStatus, "m_currentStatus");
            this.m_currentStatus.Name = "m_currentStatus";
            // 
            // m_restartButton
            // 
            resources.ApplyResources(this.m_restartButton, "m_restartButton");
            this.m_restartButton.Name = "m_restartButton";
            this.m_restartButton.UseVisualStyleBackColor = true;
            this.m_restartButton.Click += new System.EventHandler(this.m_restartButton_Click);
            // 
            // m_timer
            // 
            this.m_timer.Tick += new System.EventHandler(this.m_timer_Tick);
            // 
            // ServicePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_startButton);
            this.Controls.Add(this.m_stopButton);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_currentStatus);
            this.Controls.Add(this.m_restartButton);
            this.Name = "ServicePanel";
            this.Load += new System.EventHandler(this.ServicePanel_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_startButton;
        private System.Windows.Forms.Button m_stopButton;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label m_currentStatus;
        private System.Windows.Forms.Button m_restartButton;
        private System.Windows.Forms.Timer m_timer;


    }
}
