/*
 * Keeps an editable list of gateway addresses shown in a WinForms ListView through a
 * ListViewModel. The first row is read back as the gateway. LoadData fills the list from the
 * constructor's addresses, and the add, edit and remove methods change rows and selection. Each of
 * them and the view's selection handler run under one UILock, so events from the code's own edits
 * are ignored and SelectedGatewayModel is synced explicitly. GatewayEnableButton follows whether
 * the list has rows.
 */
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    public class AdvancedSettingsGatewayModel : BaseModel
    {
        /// <summary>
        /// Guard shared by the mutators and the selection handler. A call made while another holds
        /// it returns without doing anything.
        /// </summary>
        private UILock m_lock = new UILock();

        private ListViewModel<GatewayModel> m_gatewayModels;
        private bool m_gatewayEnableButton = false;
        private GatewayModel m_gateway;
        private IPAddress[] m_gateways;

        public AdvancedSettingsGatewayModel(ListView gatewayView, IPAddress[] gateways)
        {
            SortableBindingList<GatewayModel> availableAppModels = new SortableBindingList<GatewayModel>(new System.Collections.Generic.List<GatewayModel>(), false);

            m_gatewayModels = new ListViewModel<GatewayModel>(availableAppModels, gatewayView);
            // Lets user selection in the view reach SelectedGatewayModel through
            // GatewayViewPropertyChagned.
            m_gatewayModels.PropertyChanged += new PropertyChangedEventHandler(GatewayViewPropertyChagned);
            m_gateways = gateways;
        }

        public GatewayModel GatewayModel
        {
            get
            {
                GatewayModel model = null;
                if (m_gatewayModels.SortableBindingList.Count > 0)
                {
                    GatewayModel gatewayModel = m_gatewayModels.SortableBindingList[0];
                    // Builds a new model and object with the first row's string, so callers get a
                    // copy. Returns null when the list is empty.
                    model = GatewayModel.Create(new GatewayObject(gatewayModel.Gateway));
                }
                return model;
            }
        }

        public GatewayModel SelectedGatewayModel
        {
            get { return m_gateway; }
            set { m_gateway = value; }
        }

        public ListViewModel<GatewayModel> GatewayModels
        {
            get { return m_gatewayModels; }
        }

        public bool GatewayEnableButton
        {
            get { return m_gatewayEnableButton; }
            set { ChangeProperty(ref m_gatewayEnableButton, value, "GatewayEnableButton"); }
        }

        public void LoadData()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // A null array leaves the list empty and skips the button update.
                    if (m_gateways == null)
                    {
                        return;
                    }

                    // Appends one row per address in array order, so the first address is the one
                    // GatewayModel returns.
                    for (int i = 0; i < m_gateways.Length; i++)
                    {
                        GatewayObject newObject = new GatewayObject(m_gateways[i].ToString());
                        GatewayModel selDnsModel = GatewayModel.Create(newObject);
                        m_gatewayModels.SortableBindingList.Add(selDnsModel);
                    }

                    UpdateButtonState();
                }
            }
        }

        public void AddItem(GatewayModel dnsModel)
        {
            if (dnsModel == null)
                return;

            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // Appends and selects the new row, then syncs by hand because the lock
                    // suppresses the view handler.
                    m_gatewayModels.SortableBindingList.Add(dnsModel);
                    m_gatewayModels.PerformSelect(dnsModel);
                    SyncModelSelectedItem();
                    UpdateButtonState();
                }
            }
        }

        public void EditItem(GatewayModel dnsModel)
        {
            if (dnsModel == null)
                return;

            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (this.SelectedGatewayModel != null)
                    {
                        int index = m_gatewayModels.SortableBindingList.IndexOf(this.SelectedGatewayModel);
                        if (index >= 0)
                        {
                            // Replaces the selected row at the same index, so its position in the
                            // list is kept.
                            m_gatewayModels.SortableBindingList.RemoveAt(index);
                            m_gatewayModels.SortableBindingList.Insert(index, dnsModel);
                            m_gatewayModels.PerformSelect(m_gatewayModels.SortableBindingList[index]);
                        }
                    }

                    // Runs even when nothing was replaced, keeping SelectedGatewayModel in step
                    // with the view.
                    SyncModelSelectedItem();
                }
            }
        }

        public void RemoveItem()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (this.SelectedGatewayModel != null)
                    {
                        int index = m_gatewayModels.SortableBindingList.IndexOf(this.SelectedGatewayModel);
                        if (index >= 0)
                        {
                            int count = m_gatewayModels.SortableBindingList.Count;
                            // Removing the last row moves selection back to the new last row;
                            // otherwise the next row takes the same index and is selected. E.g. in
                            // [A,B], removing B selects A, and removing the only row leaves index
                            // -1 and no selection.
                            if (index == count - 1)
                            {
                                m_gatewayModels.SortableBindingList.RemoveAt(index);
                                index--;
                            }
                            else
                            {
                                m_gatewayModels.SortableBindingList.RemoveAt(index);
                            }

                            if (index != -1)
                            {
                                m_gatewayModels.PerformSelect(m_gatewayModels.SortableBindingList[index]);
                            }
                        }
                    }

                    SyncModelSelectedItem();
                    UpdateButtonState();
                }
            }
        }

        private void GatewayViewPropertyChagned(object sender, PropertyChangedEventArgs e)
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // Acts only on a change of the view's selected item, and only when no method
                    // holds the lock.
                    if (IsPropertyMatched(e.PropertyName, () => m_gatewayModels.SelectedItem))
                    {
                        SyncModelSelectedItem();
                    }
                }
            }
        }

        private void SyncModelSelectedItem()
        {
            if (m_gatewayModels.IsSelected)
            {
                // With several rows selected, only the first one is kept.
                GatewayModel xAppModel = m_gatewayModels.GetSelectedItems().First();
                this.SelectedGatewayModel = xAppModel;
            }
            else
            {
                this.SelectedGatewayModel = null;
            }
        }

        private void UpdateButtonState()
        {
            // Changes the flag only on a transition: true once rows exist, false once the list is
            // empty.
            if (!this.GatewayEnableButton && m_gatewayModels.SortableBindingList.Count > 0)
            {
                this.GatewayEnableButton = true;
            }
            else if (this.GatewayEnableButton && m_gatewayModels.SortableBindingList.Count <= 0)
            {
                this.GatewayEnableButton = false;
            }
        }
    }

    public class GatewayObject
    {
        public GatewayObject(
            string gateway)
        {
            this.Gateway = gateway;
        }

        public string Gateway
        {
            get;
            set;
        }
    }

    public class GatewayModel : BaseModel
    {
        /// <summary>
        /// The private constructor forces creation through Create, which attaches the
        /// GatewayObject.
        /// </summary>
        private GatewayModel()
        { }

        public static GatewayModel Create(GatewayObject gatewayObject)
        {
            GatewayModel model = new GatewayModel();
            model.GatewayObject = gatewayObject;
            return model;
        }

        public GatewayObject GatewayObject
        {
            get;
            private set;
        }

        [ListViewColumn(Name = "Gateway", Width = 165)]
        public string Gateway
        {
            get
            {
                return this.GatewayObject.Gateway;
            }
        }
    }
}
