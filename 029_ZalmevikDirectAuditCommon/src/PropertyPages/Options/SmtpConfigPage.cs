/*
 * Hosts a SmtpConfigControl in a one-cell table layout as a property page. The page's load,
 * validate and apply steps go to that control before the base page handles them. Change
 * notifications from the control set m_modified and are passed on as page content changes, and the
 * control's own validation runs only after such a change. Only the constructor that takes a Snapin
 * subscribes to ConfigChanged, so a page built with the parameterless constructor never sets
 * m_modified.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.DirectAudit.Common.Controls;

namespace Zalmevik.DirectAudit.Common.PropertyPages.Options
{
    /// <summary>
    /// Property page for the SMTP configuration.
    /// </summary>
    public class SmtpConfigPage : Zalmevik.Garratia.Windows.PropertyPage.PropertyPage
    {
        #region Constants & Data Types
        /// <summary>
        /// Standard SMTP port, given to the control as its starting SmtpPort in
        /// InitializeComponent.
        /// </summary>
        const int DEFAULT_PORT = 25;
        #endregion

        #region Member data
        /// <summary>
        /// Set only by ContentChangedHandler and never cleared in this class, so after the first
        /// change every later validation includes the control's check.
        /// </summary>
        private bool m_modified;
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Member data
        private System.Windows.Forms.TableLayoutPanel m_mainPanel;
        private Zalmevik.DirectAudit.Common.Controls.SmtpConfigControl m_smtpConfig;
        #endregion
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SmtpConfigPage() : base("SMTP Configuration")
        {
            InitializeComponent();

        }

        public SmtpConfigPage(Snapin snapin) : this()
        {
            // ValidateData depends on this subscription to run the control's checks; without it
            // m_modified stays false.
            m_smtpConfig.ConfigChanged += new EventHandler(this.ContentChangedHandler);
        }

        #region Control event handlers
        protected override bool LoadData()
        {
            // Read SmtpConfigControl's data
            m_smtpConfig.LoadData();

            return (base.LoadData());
        }

        protected override bool ValidateData()
        {
            // The control's check runs only when the base validation passed and the user has
            // changed something, so an untouched page is never held back by the control's rules.
            bool ret = base.ValidateData();
            // ValidateData to use only when OnOK
            if (ret && m_modified)
            { 
                // ValidateDataToUse SmtpConfigControl
                ret = m_smtpConfig.ValidateDataToUse();
            }
            return ret;
        }

        protected override bool ApplyData()
        {
            // Write SmtpConfigControl's data
            m_smtpConfig.ApplyData();

            // The control is written before the base apply, and only the base page's result is
            // returned.
            return (base.ApplyData());
        }
        #endregion

        #region Utility functions

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            base.OnHelpRequested(hevent);
        }
        #endregion

        #region Event handlers for child controls
        private void ContentChangedHandler(Object sender, EventArgs e)
        {
            m_modified = true;
            // Passes the control's event on through the base page's ContentChanged, using the same
            // sender and arguments.
            ContentChanged(sender, e);
        }
        #endregion

         private void m_smtpConfig_Load(object sender, EventArgs e)
        {

        }

        private void m_mainPanel_Paint(object sender, PaintEventArgs e)
        {

        }

        private void m_warningLabel_Click(object sender, EventArgs e)
        {

        }
        #region Component Designer generated code
        private void EmailConfigurationPage_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "ADM_D_Options_SMTP_Configuration.html");
        }
        

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmtpConfigPage));
            this.m_mainPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_smtpConfig = new Zalmevik.DirectAudit.Common.Controls.SmtpConfigControl();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainPanel
            // 
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_mainPanel.Controls.Add(this.m_smtpConfig, 0, 0);
            this.m_mainPanel.Name = "m_mainPanel";
            this.m_mainPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.m_mainPanel_Paint);
            // 
            // m_smtpConfig
            // 
            this.m_smtpConfig.AuthName = "";
            this.m_smtpConfig.AuthPassword = "";
            resources.ApplyResources(this.m_smtpConfig, "m_smtpConfig");
            this.m_smtpConfig.EditPassword = false;
            this.m_smtpConfig.IsAuthenticate = false;
            this.m_smtpConfig.IsEnabledSsl = false;
            this.m_smtpConfig.Name = "m_smtpConfig";
            this.m_smtpConfig.RecipientEmail = "John@mail.example";
            this.m_smtpConfig.RecipientName = "John";
            this.m_smtpConfig.SaveData = true;
            this.m_smtpConfig.SenderEmail = "";
            this.m_smtpConfig.SenderName = "";
            this.m_smtpConfig.SmtpPort = DEFAULT_PORT;
            this.m_smtpConfig.SmtpServer = "";
            this.m_smtpConfig.Subject = "Re:  List sessions to be reviewed";
            this.m_smtpConfig.Load += new System.EventHandler(this.m_smtpConfig_Load);
            // 
            // SmtpConfigPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_mainPanel);
            this.Name = "SmtpConfigPage";
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
            this.HelpRequested += new HelpEventHandler(EmailConfigurationPage_HelpRequested);
        }
        #endregion
    }
}
