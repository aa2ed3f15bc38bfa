extern alias gateway;
namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStore
{
    using System.Drawing;
    using System.Windows.Forms;
    using Zalmevik.Garratia.Windows.Wizard;
    using Zalmevik.DirectAudit.Common.Logic;
    using Zalmevik.DirectAudit.Common.Logic.Api;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase;

    /// <summary>
    /// AffinityPage is the page to get Affinity for AuditStore.
    /// </summary>
    public class AffinityPage : WizardPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton m_unixRadioBtn;
        private System.Windows.Forms.RadioButton m_winRadioBtn;
        private System.Windows.Forms.RadioButton m_winAndUnixRadioBtn;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Initializes a new instance of the <see cref="AffinityPage"/> class.
        /// </summary>
        public AffinityPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the affinity specified on this page.
        /// </summary>
        public AffinityType Affinity
        {
            get
            {
                if (this.m_winAndUnixRadioBtn.Checked)
                {
                    return AffinityType.WindowsAndUnix;
                }

                if (this.m_winRadioBtn.Checked)
                {
                    return AffinityType.Windows;
                }

                return AffinityType.Unix;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_winAndUnixRadioBtn = new System.Windows.Forms.RadioButton();
            this.m_winRadioBtn = new System.Windows.Forms.RadioButton();
            this.m_unixRadioBtn = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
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
            this.m_headerDescription.Text = "Select the type of systems served by this Audit Store.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new System.Drawing.Size(48, 13);
            this.m_headerTitle.Text = "Affinity";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_mainPanel.Controls.Add(this.m_unixRadioBtn);
            this.m_mainPanel.Controls.Add(this.m_winRadioBtn);
            this.m_mainPanel.Controls.Add(this.m_winAndUnixRadioBtn);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // m_winAndUnixRadioBtn
            // 
            this.m_winAndUnixRadioBtn.AutoSize = true;
            this.m_winAndUnixRadioBtn.Checked = true;
            this.m_winAndUnixRadioBtn.Location = new System.Drawing.Point(11, 33);
            this.m_winAndUnixRadioBtn.Name = "m_winAndUnixRadioBtn";
            this.m_winAndUnixRadioBtn.Size = new System.Drawing.Size(119, 17);
            this.m_winAndUnixRadioBtn.TabIndex = 0;
            this.m_winAndUnixRadioBtn.TabStop = true;
            this.m_winAndUnixRadioBtn.Text = "Windows &and UNIX";
            this.m_winAndUnixRadioBtn.UseVisualStyleBackColor = true;
            // 
            // m_winRadioBtn
            // 
            this.m_winRadioBtn.AutoSize = true;
            this.m_winRadioBtn.Location = new System.Drawing.Point(11, 57);
            this.m_winRadioBtn.Name = "m_winRadioBtn";
            this.m_winRadioBtn.Size = new System.Drawing.Size(69, 17);
            this.m_winRadioBtn.TabIndex = 1;
            this.m_winRadioBtn.Text = "&Windows";
            this.m_winRadioBtn.UseVisualStyleBackColor = true;
            // 
            // m_unixRadioBtn
            // 
            this.m_unixRadioBtn.AutoSize = true;
            this.m_unixRadioBtn.Location = new System.Drawing.Point(11, 81);
            this.m_unixRadioBtn.Name = "m_unixRadioBtn";
            this.m_unixRadioBtn.Size = new System.Drawing.Size(51, 17);
            this.m_unixRadioBtn.TabIndex = 2;
            this.m_unixRadioBtn.Text = "&UNIX";
            this.m_unixRadioBtn.UseVisualStyleBackColor = true;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(256, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Select the type of systems served by this Audit Store:";
            // 
            // AffinityPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Select the type of systems served by this Audit Store.";
            this.Name = "AffinityPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Affinity";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
