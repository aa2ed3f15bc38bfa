/*
 * Backs a Windows Forms list of network adapters. A refresh cancels any running worker, bumps a
 * cycle counter, clears the bound list and starts a BackgroundWorker that enumerates adapters and
 * reports them in batches. The progress handler turns each adapter into an AdapterModel with an
 * icon index and drops batches whose cycle no longer matches. UILock is shared by the refresh
 * entry points, the progress handler and the selection handler: code that checks it does nothing
 * while it is held. Selection in the view is mirrored into SelectedAdapter, and the rename,
 * enable, disable and refresh actions work on that adapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    public class NetworkManagerModel: BaseModel
    {
        /// <summary>
        /// One batch handed from the worker to the progress handler, tagged with the cycle ID the
        /// worker was started with so that stale batches can be recognized.
        /// </summary>
        private class Progress
        {
            public Progress(int cycle, IAdapter[] adaps)
            {
                this.Cycle = cycle;
                this.Adapters = adaps;
            }

            public int Cycle { get; set; }
            public IAdapter[] Adapters { get; set; }
        }

        /// <summary>
        /// The refresh entry points and the selection handler skip their work while this is held,
        /// so a click or a selection event during a list rebuild is ignored.
        /// </summary>
        private UILock m_lock = new UILock();

        BackgroundWorker m_worker = null;
        ListViewModel<AdapterModel> m_adaptersModel = null;
        private IAdapter m_selectedAdapter = null;
        private Dictionary<Constants.NetworkImage, int> m_dicImageIndex = null;
        // the cycle ID.
        private int m_cycle = 0;
        /// <summary>
        /// Cleared by StartWorker and set as the last step of the completed handler;
        /// WaitWorkerThreadComplete polls it.
        /// </summary>
        private bool m_isThreadCompleted = false;

        /// <summary>
        /// When set through SetAdapters, the worker enumerates this source instead of creating a
        /// new Adapters instance.
        /// </summary>
        private IEnumAdapters m_existingAdapters = null;

        // events

        public event EventHandler RefreshStart = (a, b) => { };
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check; RefreshEnd
        /// passes on the worker's completion args, so subscribers can read Error and Cancelled.
        /// </summary>
        public event RunWorkerCompletedEventHandler RefreshEnd = (a, b) => { };
        public event EventHandler MenusUpdated = (a, b) => { };

        // functions

        public NetworkManagerModel(ListView adapterView,
            Dictionary<Constants.NetworkImage, int> dicImageIndex)
        {
            var adapters = new SortableBindingList<AdapterModel>(new List<AdapterModel>(), true);
            m_adaptersModel = new ListViewModel<AdapterModel>(adapters, adapterView);
            // Routes selection changes in the view into SelectedAdapter through
            // AdaptersViewPropertyChagned.
            m_adaptersModel.PropertyChanged += AdaptersViewPropertyChagned;

            m_dicImageIndex = dicImageIndex;

            // Captured once here and not re-checked later.
            IsLocalAdminGroup = Wrapper.Common.Helpers.IsRunAsAdmin();
        }

        public ListViewModel<AdapterModel> AdaptersModel { get { return m_adaptersModel; } }

        /// <summary>
        /// The worker reads the field when DoWork runs, so this only affects refreshes started
        /// after the call; it returns this so calls can be chained.
        /// </summary>
        public NetworkManagerModel SetAdapters(IEnumAdapters existingAdpaters)
        {
            this.m_existingAdapters = existingAdpaters;
            return this;
        }

        public IAdapter SelectedAdapter
        {
            get { return m_selectedAdapter; }
            set
            {
                m_selectedAdapter = value;
                // Raised on every set, even when the value is unchanged, so menus can re-read the
                // Show flags below.
                this.MenusUpdated(this, new EventArgs());
            }
        }

        public bool ShowRenameContextMenuItem { get { return SelectedAdapter != null; } }
        /// <summary>
        /// With no selection every flag is false; enable is offered only for a disabled adapter and
        /// disable only for an enabled one.
        /// </summary>
        public bool ShowEnableContextMenuItem { get { return SelectedAdapter != null ? !SelectedAdapter.IsEnabled : false; } }
        public bool ShowDisableContextMenuItem { get { return SelectedAdapter != null ? SelectedAdapter.IsEnabled : false; } }
        public bool ShowIpv4PropertiesContextMenuItem { get { return SelectedAdapter != null ? SelectedAdapter.SupportIpv4 : false; } }
        public bool ShowIpv6PropertiesContextMenuItem { get { return SelectedAdapter != null ? SelectedAdapter.SupportIpv6 : false; } }
        public bool IsLocalAdminGroup { private set; get; }

        /// <summary>
        /// Waits in 50 ms steps until the completed handler sets the flag; it only returns true.
        /// </summary>
        public bool WaitWorkerThreadComplete()
        {
            for (; !m_isThreadCompleted; ) Thread.Sleep(50);
            return true;
        }

        /// <summary>
        /// private functions
        /// </summary>
        private void SyncModelSelectedItem()
        {
            // When several rows are selected, only the first one becomes SelectedAdapter.
            if (m_adaptersModel.IsSelected == true)
            {
                var model = m_adaptersModel.GetSelectedItems().First();
                this.SelectedAdapter = model.Adapter;
            }
            else
            {
                this.SelectedAdapter = null;
            }
        }

        /// <summary>
        /// The order matters: EndWorker bumps the cycle before the list is cleared, so batches the
        /// old worker still reports are discarded. The selection is then re-synced against the
        /// empty list. If WMI is not running, the exception is thrown after the list has been
        /// cleared and before a new worker starts, so the list stays empty.
        /// </summary>
        private void RefreshUI()
        {
            EndWorker();

            m_adaptersModel.SortableBindingList.Clear();
            this.SyncModelSelectedItem();
            if (!Wrapper.Common.Helpers.IsWmiRunning()) throw new ApplicationException(Resources.WarningWmiNotRunning);
            StartWorker();
        }

        private AdapterModel CreateModelFromAdapter(IAdapter adapter)
        {
            // Check if the network is in enable status
            var key = Constants.NetworkImage.Unknown;
            var model = AdapterModel.Create(adapter);
            // Example: an enabled but disconnected Wifi adapter gets WifiDisconnected, a disabled
            // Wifi adapter gets WifiOffline whatever its connection, and every non-Wifi type uses
            // the Ethernet images; the initial Unknown key is always replaced.
            if (model.NetworkType == NetworkType.Wifi) key =
                                        model.IsEnabled ?
                                            model.IsDisconnected ?
                                                Constants.NetworkImage.WifiDisconnected :
                                                Constants.NetworkImage.Wifi :
                                        Constants.NetworkImage.WifiOffline;
            else key = model.IsEnabled ?
                                    model.IsDisconnected ?
                                        Constants.NetworkImage.EthernetUnplugged :
                                        Constants.NetworkImage.EtherNet :
                                    Constants.NetworkImage.EhternetOffline;

            try
            {
                // A key that is not in the dictionary gives -1, and so does any exception from the
                // lookup, which is logged.
                model.ImageIndex = m_dicImageIndex.Keys.Contains(key) ? m_dicImageIndex[key] : -1;
            }
            catch (Exception e)
            {
                Log.Warning("Failed to get the image by key: {0}, error:{1}", key.ToString(), e.Message);
                model.ImageIndex = -1;
            }           
            return model;
        }

        /// <summary>
        /// The current m_cycle is passed as the worker argument, so every batch that worker reports
        /// carries it; the handlers attached here are detached in GetAdaptersRunWorkerCompleted.
        /// </summary>
        private void StartWorker()
        {
            Log.Verbose("Start refresh worker thread, cycle ID: {0}", m_cycle);
            m_isThreadCompleted = false;
            m_worker = new BackgroundWorker();
            m_worker.WorkerReportsProgress = true;
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += this.GetAdaptersDoWork;
            m_worker.ProgressChanged += this.GetAdaptersProgressChanged;
            m_worker.RunWorkerCompleted += this.GetAdaptersRunWorkerCompleted;

            m_worker.RunWorkerAsync(m_cycle);
            this.RefreshStart(this, new EventArgs());
        }

        /// <summary>
        /// CancelAsync only requests cancellation. The old worker keeps running until it checks
        /// CancellationPending, and its completed handler still fires. The cycle is bumped even
        /// when no worker exists: the first refresh moves it from 0 to 1, and the new worker is
        /// tagged 1.
        /// </summary>
        private void EndWorker()
        {
            Log.Verbose("Stop refresh worker thread, cycle ID: {0}", m_cycle);
            if (m_worker != null)
            {
                m_worker.CancelAsync();
                m_worker = null;
            }

            ++m_cycle;
        }

        /// <summary>
        /// Cancellation is checked only between adapters, so a slow step inside the enumeration is
        /// not interrupted.
        /// </summary>
        private void GetAdaptersDoWork(object sender, DoWorkEventArgs e)
        {
            List<IAdapter> adaps = new List<IAdapter>();
            BackgroundWorker worker = sender as BackgroundWorker;

            var lastProgressTime = DateTime.Now;

            bool isWorkerCancelled = false;

            var cycle = (int)e.Argument;
            IEnumAdapters enumSource = null;

            if (this.m_existingAdapters != null)
            {
                enumSource = this.m_existingAdapters;
            }
            else
            {
                // A fresh Adapters enumerator is created on each run when no source was set.
                enumSource = new global::Zalmevik.DirectAuthorize.Wrapper.Network.Common.Adapters();
            }

            foreach (IAdapter av in enumSource.GetAdapters())
            {
                if (worker.CancellationPending)
                {
                    Log.Verbose("Cancellation detected, cycle ID: {0}", cycle);
                    e.Cancel = isWorkerCancelled = true;
                    break;
                }

                adaps.Add(av);

                var nowTime = DateTime.Now;
                // Example: if adapters arrive at 0.2 s, 0.4 s and 0.6 s, nothing is sent until the
                // third one, because only then is more than 0.5 s elapsed; all three go out as one
                // batch and the timer restarts from 0.6 s.
                if (nowTime.Subtract(lastProgressTime).TotalSeconds > 0.5)
                {
                    // ToArray gives a new array, so the Clear below does not empty the batch that
                    // was reported.
                    worker.ReportProgress(0, new Progress(cycle, adaps.ToArray()));
                    adaps.Clear();
                    lastProgressTime = nowTime;
                }
            }

            //Extra safe path to flush adapter list when we didn't reach the rate-limited progress time and haven't been cancelled yet.
            Log.Verbose("adaps count: {0}", adaps.Count);
            // After a cancellation, adapters still buffered are not reported.
            if (!isWorkerCancelled && adaps.Count > 0)
            {
                worker.ReportProgress(0, new Progress(cycle, adaps.ToArray()));
                adaps.Clear();
            }
        }

        /// <summary>
        /// The lock is held while rows are added, so the selection handler ignores the
        /// PropertyChanged events these adds raise; the selection is synced once at the end
        /// instead.
        /// </summary>
        private void GetAdaptersProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // acquire the control access
            using (m_lock.Acquire())
            {
                var progress = (Progress)e.UserState;
                // we don't need dead thread output.
                if (progress.Cycle != this.m_cycle) return;

                foreach (var a in progress.Adapters)
                {
                    var model = this.CreateModelFromAdapter(a);
                    m_adaptersModel.SortableBindingList.Add(model);
                }

                this.SyncModelSelectedItem();
            }
        }

        /// <summary>
        /// Runs for a finished, failed or cancelled worker alike: it detaches the handlers and
        /// disposes the worker. An error is only logged, not rethrown, and RefreshEnd is raised in
        /// every case.
        /// </summary>
        private void GetAdaptersRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.DoWork -= this.GetAdaptersDoWork;
            worker.ProgressChanged -= this.GetAdaptersProgressChanged;
            worker.RunWorkerCompleted -= this.GetAdaptersRunWorkerCompleted;

            worker.Dispose();
            worker = null;

            if (e.Error != null)
            {
                Log.Warning("Failed to load network adapters.");
                Log.Warning(e.Error.ToString());
            }
            this.RefreshEnd(this, e);
            // Set only after RefreshEnd subscribers have returned.
            m_isThreadCompleted = true;
        }

        /// <summary>
        /// FormLoaded and the three click handlers below differ only in their log message; each one
        /// skips the refresh if the lock is already held.
        /// </summary>
        public void FormLoaded()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    this.RefreshUI();
                }
            }
        }

        public void F5Clicked()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    Log.Information("F5 button clicked.");
                    this.RefreshUI();
                }
            }
        }

        public void RefreshMenuClicked()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    Log.Information("Refresh button clicked.");
                    this.RefreshUI();
                }
            }
        }

        public void RefreshContextMenuClicked()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    Log.Information("Refresh context menu clicked.");
                    this.RefreshUI();
                }
            }
        }

        /// <summary>
        /// Returns false with a null errorMessage when nothing is selected, the name is blank, or
        /// only letter case differs (for example "Ethernet" to "ETHERNET"). errorMessage is set
        /// only for a duplicate name. Exceptions from IAdapter.Rename propagate to the caller.
        /// </summary>
        public bool Rename(string newName, out string errorMessage)
        {
            bool isRenameSuccessfully = false;
            errorMessage = null;

            if (SelectedAdapter != null && !string.IsNullOrWhiteSpace(newName))
            {
                // If the name not changed, do nothing.
                if (SelectedAdapter.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)) return isRenameSuccessfully;

                // Check if is name already existed
                if (IsNameAlreadyExisted(SelectedAdapter.Id, newName))
                {
                    errorMessage = Resources.WarningNameAlreadyExisted;
                }
                else
                {
                    SelectedAdapter.Rename(newName);
                    isRenameSuccessfully = true;
                }
            }

            return isRenameSuccessfully;
        }

        public void Enable()
        {
            if (SelectedAdapter != null)
            {
                SelectedAdapter.Enable();
            }
        }

        public void Disable()
        {
            if (SelectedAdapter != null)
            {
                SelectedAdapter.Disable();
            }
        }

        /// <summary>
        /// With isPerformEnableDisable set, the adapter is refreshed until IsEnabled changes, at
        /// most 5 times. The first refresh has no sleep and each later one is followed by a 1 s
        /// sleep, so the caller can block for about 4 s. This includes a sleep after the refresh
        /// that shows the change.
        /// </summary>
        public void RefreshSelectedAdapter(bool isPerformEnableDisable = false)
        {
            if (SelectedAdapter != null)
            {
                IAdapter selectedAdapter = SelectedAdapter;
                if (isPerformEnableDisable)
                {
                    var lastStatus = selectedAdapter.IsEnabled;
                    int i = 0;
                    do
                    {
                        selectedAdapter.Refresh();
                        if (i > 0)
                            Thread.Sleep(1000);
                        i++;
                    } while (selectedAdapter.IsEnabled == lastStatus && i < 5);
                }
                else
                {
                    selectedAdapter.Refresh();
                }

                // Replaces the first row whose adapter Id equals the selected one with a newly
                // built model, so the icon index is recomputed; rows whose adapter has no Id are
                // skipped.
                for (int i = 0; i < this.AdaptersModel.SortableBindingList.Count; ++i)
                {
                    var adapter = AdaptersModel.SortableBindingList[i];
                    if (adapter.Adapter.Id.HasValue && selectedAdapter.Id == adapter.Adapter.Id)
                    {
                        AdapterModel newModel = CreateModelFromAdapter(selectedAdapter);
                        this.AdaptersModel.SortableBindingList[i] = newModel;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the changed property is SelectedItem and the lock is free; rebuilds and
        /// progress batches hold the lock and sync the selection themselves.
        /// </summary>
        private void AdaptersViewPropertyChagned(object sender, PropertyChangedEventArgs e)
        {
            // acquire the control access
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (this.IsPropertyMatched(e.PropertyName, () => m_adaptersModel.SelectedItem))
                    {
                        SyncModelSelectedItem();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the Id is null or nothing is selected. Otherwise it enumerates a
        /// fresh Adapters instance, not the SetAdapters source, and compares names
        /// case-insensitively against every other adapter. Entries that are not the concrete
        /// Adapter type are ignored.
        /// </summary>
        private bool IsNameAlreadyExisted(Guid? currentAdapId, string newName)
        {
            bool isExisted = false;

            if (!currentAdapId.HasValue || SelectedAdapter == null) return isExisted;

            Adapters enumAdapter = new Adapters();
            foreach (var adapter in enumAdapter.GetAdapters())
            {
                var eachIAdapter = adapter as Adapter;
                if (eachIAdapter != null && currentAdapId != eachIAdapter.Id)
                {
                    if (newName.Equals(eachIAdapter.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return isExisted;
        }
    }
    #region AdapterModel

    /// <summary>
    /// Row model for the adapter list. The column properties read straight through to the wrapped
    /// IAdapter each time they are read, and only ImageIndex is stored. It is set by
    /// CreateModelFromAdapter, and instances are made only through Create because the constructor
    /// is private.
    /// </summary>
    public class AdapterModel : BaseModel
    {
        public IAdapter Adapter { get; private set; }

        private AdapterModel() { }

        public static AdapterModel Create(IAdapter adap)
        {
            AdapterModel result = new AdapterModel();
            result.Adapter = adap;
            return result;
        }

        [ListViewColumn(Name = "Name")]
        public string Name { get { return this.Adapter.Name; } }

        [ListViewColumn(Name = "Status")]
        public string Status { get { return this.Adapter.Status; } }

        [ListViewColumn(Name = "Description")]
        public string Description { get { return this.Adapter.Description; } }

        public bool IsEnabled { get { return this.Adapter.IsEnabled; } }

        public bool IsDisconnected { get { return this.Adapter.IsDisconnected; } }

        public NetworkType NetworkType { get { return Adapter.NetworkType; } }

        [ListViewIconIndex]
        public int ImageIndex { get; set; }
    }

    #endregion
}
