/*
 * Base for group policy property pages that adds Previous and Next buttons and saves through the
 * group policy editor interface. The buttons step through policies via the PropertyPages
 * collection assigned after construction. Changed events from the API page are forwarded to
 * ContentChanged. ApplyData tells the editor the policy changed, passing true for an HKLM key and
 * false otherwise.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    public class BasePage: Util.UI.PropertyPage
    {
        internal static readonly Guid ZALMEVIK_GP_EXTENSION = new Guid("{8A4701CC-426E-4B78-86EA-11E79CAEF76A}");
        internal static readonly Guid REGISTRY_GP_EXTENSION = new Guid("{35378EAC-683F-11D2-A89A-00C04FBBCFA2}");

        protected RegistryKey m_regKey;
        private GpeInformation m_gpe;
        private Button bnPrev;
        private Button bnNext;
        private PropertyPages m_pages = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasePage));
            this.bnPrev = new System.Windows.Forms.Button();
            this.bnNext = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // bnPrev
            // 
            resources.ApplyResources(this.bnPrev, "bnPrev");
            this.bnPrev.Name = "bnPrev";
            this.bnPrev.UseVisualStyleBackColor = true;
            this.bnPrev.Click += new System.EventHandler(this.bnPrev_Click);
            // 
            // bnNext
            // 
            resources.ApplyResources(this.bnNext, "bnNext");
            this.bnNext.Name = "bnNext";
            this.bnNext.UseVisualStyleBackColor = true;
            this.bnNext.Click += new System.EventHandler(this.bnNext_Click);
            // 
            // BasePage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.bnNext);
            this.Controls.Add(this.bnPrev);
            this.Name = "BasePage";
            this.ResumeLayout(false);
        }
        
        public BasePage()
        {
        }

        public BasePage(Zalmevik.DirectControl.GroupPolicy.API.PropertyPage page,
            RegistryKey regKey, GpeInformation gpe)
        {
            // Builds the two buttons before storing the key and editor reference and subscribing
            // to the page's Changed event.
            InitializeComponent();
            // Init the private member and register for event
            m_regKey = regKey;
            m_gpe = gpe;
            page.Changed += new System.EventHandler(this.page_Changed);
        }

        internal PropertySheet PropertySheet
        {
            set 
            {
                // Setter only; it passes the sheet through to the base page.
                base.PropertySheet = value;
            }
        }

        internal PropertyPages PropertyPages
        {
            set
            {
                // Must be assigned before Previous or Next is clicked, since both handlers call
                // into it.
                m_pages = value;
            }
        }

        /// <summary>
        /// Returns true only when PolicyChanged completes. Any exception is logged and shown as a
        /// warning, and the page reports false.
        /// </summary>
        protected override bool ApplyData()
        {
            bool result = false;
            try
            {
                // The first argument is true for an HKLM key and false for every other registry
                // type; both calls pass the same two extension GUIDs.
                if (m_regKey.RegType == RegistryType.HKLM)
                {
                    m_gpe.PolicyChanged(true, REGISTRY_GP_EXTENSION, ZALMEVIK_GP_EXTENSION);
                }
                else
                {
                    m_gpe.PolicyChanged(false, REGISTRY_GP_EXTENSION, ZALMEVIK_GP_EXTENSION);
                }
                result = true;
            }
            catch (System.IO.FileLoadException fle)
            {
                // Send warning message when the file is using by other threads. 
                Trace.Error("Error occurs when writing registry.pol, file name: {0}, fusion log: {1}, error: {2}",
                      fle.FileName, fle.FusionLog, fle.Message);
                // A FileLoadException gets its own message, with the file name and fusion log
                // written to the trace.
                Util.MessageBox.ShowWarning(Strings.Get("ErrorSaveGoupPolicyFileIsUsing"));
            }
            catch (Exception e)
            {
                // Send error message when there is exception occurs. 
                Trace.Error("Error occurs when saving the group policy, error: {0}", e.Message);
                Util.MessageBox.ShowWarning(Strings.Get("ErrorSaveGoupPolicy", e.Message));
            }
            return result;
        }

        /// <summary>
        /// Called from outside the page to set each navigation button's enabled state
        /// independently.
        /// </summary>
        internal void EnableNextPreviousButtons(bool enableNext, bool enablePrev)
        {
            bnNext.Enabled = enableNext;
            bnPrev.Enabled = enablePrev;
        }

        private void bnPrev_Click(object sender, EventArgs e)
        {
            m_pages.GoToPreviousPolicy();
        }

        private void bnNext_Click(object sender, EventArgs e)
        {
            m_pages.GoToNextPolicy();
        }

        private void page_Changed(object sender, EventArgs e)
        {
            ContentChanged(sender, e);
        }
    }
}
