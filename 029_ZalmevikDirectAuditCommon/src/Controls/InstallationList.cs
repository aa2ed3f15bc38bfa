using System;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common.Controls
{

    /// <summary>
    /// User control to display install info.
    /// </summary>
    public partial class InstallationList : UserControl
    {
        public event EventHandler LoadStarted;                              // fired when load install started
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;    // fired when load install completed
        public event EventHandler ItemSelectionChanged;                // fired when install selection changed
        public new event EventHandler DoubleClick;                     // fired when double clicked on an install item


        private LoadInstallThread m_thread;             // background thread to load installs
        private Provider m_provider;                    // provider from LoadInstaations() for use in asynchronous background worker thread
        private Guid m_preSelectInstall;                // installation to pre-select when install is loaded, Guid.Empty to pre-select the first install


        /// <summary>
        /// Initialize installation list.
        /// </summary>
        public InstallationList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get the selected installation.
        /// </summary>
        public InstallData? SelectedInstall
        {
            get
            {
                InstallData? install = null;

                // The loading placeholder is a plain string and can be selected, so the item type
                // is checked before casting.
                if (m_installList.SelectedItems.Count > 0 &&
                    m_installList.SelectedItems[0] is InstallData)
                {
                    install = (InstallData)m_installList.SelectedItem;
                }

                return install;
            }
        }

        /// <summary>
        /// Add loading item to install list.
        /// </summary>
        private void AddLoadingItem()
        {
            // A placeholder string shown while the background load runs; it is removed when
            // loading completes.
            m_installList.Items.Add(Properties.Resources.LOADING_ITEM);
        }

        /// <summary>
        /// Remove loading item from list.
        /// </summary>
        private void RemoveLoadingItem()
        {
            if (m_installList.Items.Contains(Properties.Resources.LOADING_ITEM))
            {
                m_installList.Items.Remove(Properties.Resources.LOADING_ITEM);
            }
        }

        /// <summary>
        /// Load installations and select the first one.
        /// </summary>
        /// <param name="provider">Provider to load install from.</param>
        public void LoadInstallations(Provider provider)
        {
            LoadInstallations(provider, Guid.Empty);
        }

        /// <summary>
        /// Load installations and select a specific install.
        /// </summary>
        /// <param name="provider">Provider to load installations from.</param>
        /// <param name="selectedInstall">Installation to select after install list is loaded.</param>
        public void LoadInstallations(Provider provider, Guid selectedInstall)
        {
            // Kept in fields because the progress handler reads the pre-selection while items
            // arrive.
            m_provider = provider;
            m_preSelectInstall = selectedInstall;

            // Drops results of any earlier load, including an old placeholder.
            m_installList.Items.Clear();

            // The worker is created once and reused, so its handlers are attached only once and
            // repeated loads do not fire them twice.
            if (m_thread == null)
            {
                m_thread = new LoadInstallThread();
                m_thread.ProgressChanged += new EventHandler<WorkerThread<InstallData, LoadInstallThread.ResultData>.ProgressChangedEventArgs>(LoadInstallProgress);
                m_thread.Completed += new EventHandler<WorkerThread<InstallData, LoadInstallThread.ResultData>.CompletedEventArgs>(LoadInstallCompleted);
            }

            m_thread.Start(this, m_provider);

            AddLoadingItem();
            if (this.LoadStarted != null)
                this.LoadStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Load installations completed handler
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Event argument</param>
        private void LoadInstallCompleted(object sender, WorkerThread<InstallData, LoadInstallThread.ResultData>.CompletedEventArgs e)
        {
            // The placeholder is removed whether the load succeeded or failed; any error is handed
            // on to listeners.
            RemoveLoadingItem();

            if (this.LoadCompleted != null)
            {
                LoadCompleted(this, new LoadCompletedEventArgs(e.Error));
            }
        }

        /// <summary>
        /// Load installations progress  handler
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void LoadInstallProgress(object sender, WorkerThread<InstallData, LoadInstallThread.ResultData>.ProgressChangedEventArgs e)
        {
            foreach (InstallData data in e.ProgressObjects)
            {
                // only add if install is not already in the list
                if (!m_installList.Items.Contains(data))
                {
                    // add installation in the list, keep loading-item at the end 
                    int index = m_installList.Items.Count;
                    if (m_installList.Items.Contains(Properties.Resources.LOADING_ITEM))
                    {
                        index = m_installList.Items.IndexOf(Properties.Resources.LOADING_ITEM);
                    }

                    m_installList.Items.Insert(index, data);

                    // Only the first item matching the requested id is selected, and only while
                    // nothing is selected yet. With Guid.Empty the first item is selected.
                    if (m_installList.SelectedItems.Count == 0 &&
                        (m_preSelectInstall == Guid.Empty ||
                        data.InstallId == m_preSelectInstall))
                    {
                        m_installList.SelectedItem = data;
                    }
                }
            }
        }

        /// <summary>
        /// Fired when install selection changes
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void m_installList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.ItemSelectionChanged != null)
            {
                this.ItemSelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fired when install is double clicked
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void m_installList_DoubleClick(object sender, EventArgs e)
        {
            if (this.DoubleClick != null)
            {
                // Forwards the inner list box as sender, unlike the other events, which pass this
                // control.
                this.DoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Dispose custom object.
        /// </summary>
        /// <param name="disposing">Is disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The worker thread is owned by this control and released with it.
                if (m_thread != null)
                {
                    m_thread.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
