using System;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// User control to host the option to set database active or not.
    /// </summary>
    public partial class SetActiveDatabaseOption : UserControl
    {
        private LoadOptionThread m_thread;
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        /// <summary>
        /// Initialize control object.
        /// </summary>
        public SetActiveDatabaseOption()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets if the user has selected to set the database as active. 
        /// </summary>
        public bool Checked
        {
            // Before loading completes this returns the designer default, unchecked.
            get { return this.m_setActiveOption.Checked; }
        }

        /// <summary>
        /// Load options.
        /// </summary>
        /// <param name="connection">API connection</param>
        /// <param name="auditStoreId">Id of the auditstore</param>
        public void StartLoad(Logic.Api.Connection connection, int auditStoreId)
        {
            // Options load only once per control; later calls are ignored, even with a different
            // audit store id.
            if (m_thread == null)
            {
                m_thread = new LoadOptionThread();
                m_thread.Completed += LoadOptionCompleted;

                m_thread.Start(this, connection, auditStoreId);
            }
        }

        /// <summary>
        /// Load option completed callback.
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Event argument</param>
        private void LoadOptionCompleted(object sender, LoadOptionThread.CompletedEventArgs e)
        {
            // With an active database present the box keeps its current state, so replacing it
            // needs the user to opt in. Without one, it is pre-checked whenever changes are
            // allowed.
            if (e.Result.HasActiveDatabase)
            {
                // change active database
                m_setActiveLabel.Text = Resources.CHANGE_ACTIVE_DB_DESC;
            }
            else
            {
                // set active database
                m_setActiveLabel.Text = Resources.SET_ACTIVE_DB_DESC;
                m_setActiveOption.Checked = e.Result.AllowChangeActiveDatabase;
            }

            // When changes are not allowed the whole control is disabled, so the check state shown
            // cannot be altered.
            this.Enabled = e.Result.AllowChangeActiveDatabase;

            if (this.LoadCompleted != null)
            {
                LoadCompleted(this, new LoadCompletedEventArgs(e.Error));
            }
        }

        /// <summary>
        /// Overridden base class dispose
        /// </summary>
        /// <param name="disposing">If true, disposes any disposable objects.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_thread != null)
                {
                    // The worker thread is owned by this control and released with it.
                    m_thread.Dispose();
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
