using Zalmevik.DirectAudit.Configuration.Properties;

namespace Zalmevik.DirectAudit.Configuration.Dialogs
{
    public partial class AgentControlPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AgentControlPanel));
            this.m_currentCollector = new System.Windows.Forms.TextBox();
            this.m_currentInstallation = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_size = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_status = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_currentAuditStore = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_statusDescription = new System.Windows.Forms.RichTextBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_configuredInstallation = new System.Windows.Forms.Label();
            this.m_colorQuality = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.m_configureButton = new System.Windows.Forms.Button();
            this.m_spoolLocation = new System.Windows.Forms.TextBox();
            this.m_generalPage.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.groupBox4);
            this.m_generalPage.Controls.Add(this.groupBox3);
            this.m_generalPage.Controls.Add(this.label1);
            this.m_generalPage.Controls.SetChildIndex(this.label1, 0);
            this.m_generalPage.Controls.SetChildIndex(this.groupBox3, 0);
            this.m_generalPage.Controls.SetChildIndex(this.groupBox4, 0);
            // 
            // m_currentCollector
            // 
            resources.ApplyResources(this.m_currentCollector, "m_currentCollector");
            this.m_currentCollector.Name = "m_currentCollector";
            this.m_currentCollector.ReadOnly = true;
            this.m_currentCollector.TabStop = false;
            // 
            // m_currentInstallation
            // 
            resources.ApplyResources(this.m_currentInstallation, "m_currentInstallation");
            this.m_currentInstallation.Name = "m_currentInstallation";
            this.m_currentInstallation.UseMnemonic = false;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_size
            // 
            resources.ApplyResources(this.m_size, "m_size");
            this.m_size.Name = "m_size";
            this.m_size.UseMnemonic = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_status
            // 
            resources.ApplyResources(this.m_status, "m_status");
            this.m_status.Name = "m_status";
            this.m_status.UseMnemonic = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_currentAuditStore
            // 
            resources.ApplyResources(this.m_currentAuditStore, "m_currentAuditStore");
            this.m_currentAuditStore.Name = "m_currentAuditStore";
            this.m_currentAuditStore.UseMnemonic = false;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.m_statusDescription);
            this.groupBox3.Controls.Add(this.m_currentInstallation);
            this.groupBox3.Controls.Add(this.m_currentAuditStore);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.m_size);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.m_status);
            this.groupBox3.Controls.Add(this.m_currentCollector);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // m_statusDescription
            // 
            this.m_statusDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_statusDescription, "m_statusDescription");
            this.m_statusDescription.Name = "m_statusDescription";
            this.m_statusDescription.ReadOnly = true;
            this.m_statusDescription.TabStop = false;
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.m_spoolLocation);
            this.groupBox4.Controls.Add(this.m_configuredInstallation);
            this.groupBox4.Controls.Add(this.m_colorQuality);
            this.groupBox4.Controls.Add(this.label8);
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Controls.Add(this.m_configureButton);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // m_configuredInstallation
            // 
            resources.ApplyResources(this.m_configuredInstallation, "m_configuredInstallation");
            this.m_configuredInstallation.Name = "m_configuredInstallation";
            this.m_configuredInstallation.UseMnemonic = false;
            // 
            // m_colorQuality
            // 
            resources.ApplyResources(this.m_colorQuality, "m_colorQuality");
            this.m_colorQuality.Name = "m_colorQuality";
            this.m_colorQuality.UseMnemonic = false;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_configureButton
            // 
            resources.ApplyResources(this.m_configureButton, "m_configureButton");
            this.m_configureButton.Name = "m_configureButton";
            this.m_configureButton.UseVisualStyleBackColor = true;
            this.m_configureButton.Click += new System.EventHandler(this.m_configureButton_Click);
            // 
            // m_spoolLocation
            // 
            resources.ApplyResources(this.m_spoolLocation, "m_spoolLocation");
            this.m_spoolLocation.Name = "m_spoolLocation";
            this.m_spoolLocation.ReadOnly = true;
            this.m_spoolLocation.TabStop = false;
            // 
            // AgentControlPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "AgentControlPanel";
            this.Load += new System.EventHandler(this.AgentControlPanel_Load);
            this.m_generalPage.ResumeLayout(false);
            this.m_generalPage.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.AgentControlPanel_HelpRequested);
            this.Icon = Resources.agent_control_panel;
        }

        #endregion

        private System.Windows.Forms.TextBox m_currentCollector;
        private System.Windows.Forms.Label m_currentInstallation;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label m_size;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_status;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label m_currentAuditStore;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button m_configureButton;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label m_configuredInstallation;
        private System.Windows.Forms.Label m_colorQuality;
        private System.Windows.Forms.RichTextBox m_statusDescription;
        private System.Windows.Forms.TextBox m_spoolLocation;
    }
}
