/*
 * Collects the installation name on the new-installation wizard. On load, the page disables the
 * name box and starts a worker. The worker checks the default name with the provider and appends
 * 1, 2, ... until validation stops reporting that the name already exists. The completed handler
 * then fills in the box and re-enables it. IsValid only needs a non-blank trimmed name, while the
 * Next handler checks the name against the provider again and cancels the step on failure.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

// Zalmevik Framework
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;

// DirectAudit
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Properties;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Zalmevik.Garratia.Windows.Threading;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;

namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// A wizard page used to specify the general information.
    /// </summary>
    public class GeneralPage : WizardPage
    {
        /// <summary>
        /// The provider is kept for both the background name search and the check at Next.
        /// </summary>
        public GeneralPage(Provider provider)
        {
            InitializeComponent();

            m_provider = provider;
        }

        /// <summary>
        /// Update the name with the default name.  As this may be a lengthy
        /// operation, doesn't operation in the foreground.
        /// </summary>
        private void GeneralPage_Load(object sender, EventArgs e)
        {
            m_name.Enabled = false;     // Disabled until name fetched.
            // Run reads the provider at index 0 and the default name at index 1 of its arguments,
            // so these two must keep this order in Start.
            m_initThread = new InitializeThread();
            // The handler is attached before Start so the worker cannot finish before anyone is
            // listening.
            m_initThread.Completed += m_initThread_Completed;
            m_initThread.Start(this, m_provider, Resources.DEFAULT_INSTALL_NAME);
            // The wait cursor stays until m_initThread_Completed resets it.
            this.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Called on UI thread when asynchronous search is complete.
        /// </summary>
        private void m_initThread_Completed(object sender, InitializeThread.CompletedEventArgs e)
        {
            m_name.Text = e.Result.Name;
            m_name.Enabled = true;     // Name is fetched, enable for user to edit.
            this.Cursor = Cursors.Default;

            // The box is re-enabled and the cursor restored before any error dialog, so the page
            // is usable once the dialog closes.
            if (e.Error != null) 
            {
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        private void m_name_TextChanged(object sender, EventArgs e)
        {
            // Passes every edit to StateChangedHandler so the page's validity, which depends only
            // on this text, can be rechecked.
            StateChangedHandler(sender, e);
        }

        private void GeneralPage_Next(object sender, Wizard.WizardEventArgs args)
        {
            try 
            {
                // The using block restores the cursor even when validation throws.
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    // Checked again at Next, because the name may have been edited or taken since
                    // the suggestion was made; a ZalmevikException keeps the wizard on this page.
                    Validation.ValidateInstallName(m_provider, DisplayName); 
                }
            }
            catch (ZalmevikException excp) 
            {
                MessageBox.ShowWarning(excp.Message);
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Gets the name associated with the installation.
        /// </summary>
        public string DisplayName
        {
            // Surrounding spaces are dropped, so "  Audit1 " yields "Audit1" for both IsValid and
            // validation.
            get { return m_name.Text.Trim(); }
        }

        /// <summary>
        /// Gets whether the information in the page is valid or not.
        /// </summary>
        public override bool IsValid
        {
            // A name of only spaces trims to length 0 and is invalid; whether the name is free is
            // left to the Next handler.
            get { return (DisplayName.Length > 0); }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The worker exists only once the page has loaded.
                if (m_initThread != null)
                {
                    m_initThread.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralPage));
            this.label1 = new System.Windows.Forms.Label();
            this.m_name = new System.Windows.Forms.TextBox();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_name);
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            this.m_name.TextChanged += new System.EventHandler(this.m_name_TextChanged);
            // 
            // GeneralPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the DirectAudit Installation name.";
            this.Name = "GeneralPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "General Information";
            this.Load += new System.EventHandler(this.GeneralPage_Load);
            this.Next += new Wizard.WizardEventHandler(this.GeneralPage_Next);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Background Thread

        /// <summary>
        /// Worker thread used to determine the default installation name.
        /// </summary>
        private class InitializeThread : WorkerThread<InitializeThread.ProgressData, InitializeThread.ResultData>
        {
            /// <summary> The thread reports no progress, only its result. </summary>
            public struct ProgressData { }

            public struct ResultData
            {
                public string Name;
                public ResultData(string name)
                {
                    Name = name;
                }
            };

            /// <summary>
            /// Joins the default name and the numeric suffix with nothing between them.
            /// </summary>
            const string INSTALL_NAME_FORMAT = "{0}{1}";

            /// <summary>
            /// Gets the friendly name of the thread.
            /// </summary>
            protected override string Name
            {
                get { return "Initialize the installation name thread"; }
            }
                
            /// <summary>
            /// Performs the actual thread work.
            /// </summary>
            /// <param name="arguments">
            /// The provider and the default installation name.
            /// </param>
            protected override void Run(object[] arguments)
            {
                Provider provider = (Provider)arguments[0];
                string defaultName = (string)arguments[1];

                // suffix counts attempts after the first; the first try uses the default name
                // unchanged.
                int suffix = 0;
                bool success = true;
                string name = defaultName;
                do
                {
                    success = true;
                    try
                    {
                        // Returning normally means the name is accepted, and success stays true,
                        // ending the loop.
                        Validation.ValidateInstallName(provider, name);
                    }
                    catch (AlreadyExistsException excp)
                    {
                        success = false;
                        suffix++;
                        // The suffix is always appended to defaultName, not to the previous try:
                        // with default "X", the tries are "X", "X1", "X2".
                        name = String.Format(System.Globalization.CultureInfo.CurrentCulture, INSTALL_NAME_FORMAT, defaultName, suffix.ToString(System.Globalization.CultureInfo.CurrentCulture));
                        Log.Verbose("Installation name already exists, error={0}", excp);
                    }
                    catch (ZalmevikException excp)
                    {
                        // Any other validation failure is logged and success stays true, so the
                        // loop ends and the current name becomes the suggestion.
                        Log.Error("Failed to validate installation name, error={0}", excp);
                    }
                } while (!success);
                
                // This is the value the page reads as e.Result.Name.
                Result = new ResultData(name);
            }
        }

        #endregion

        #region Private Members

        private Provider m_provider;                // Provider
        /// <summary>
        /// Kept so Dispose can release the worker started in GeneralPage_Load.
        /// </summary>
        private InitializeThread m_initThread;      // Interface fetch thread

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox m_name;
        private System.Windows.Forms.Label label1;

        #endregion
    }
}
