/*
 * Keeps an ordered, editable list of DNS server addresses shown in a WinForms ListView through a
 * ListViewModel. The first row is read back as the preferred server and the second as the
 * alternate. LoadData fills the list from the addresses given to the constructor. The add, edit,
 * remove, move and select methods then change the list and its selection. Each of them and the
 * view's selection handler run under one UILock, so selection events raised by the code's own
 * edits are ignored and the methods sync SelectedDnsModel themselves. DnsEnableButton follows
 * whether the list has any rows.
 */
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    public class AdvancedSettingsDnsModel : BaseModel
    {
        /// <summary>
        /// Guard shared by every public mutator and the selection handler. While one of them holds
        /// it, the others return without doing anything, so events fired by their own list edits
        /// are not handled twice.
        /// </summary>
        private UILock m_lock = new UILock();

        private ListViewModel<DnsModel> m_dnsModels;
        private bool m_dnsEnableButton = false;
        private DnsModel m_dnsModel;
        private IPAddress[] m_dns;

        public AdvancedSettingsDnsModel(ListView dnsView, IPAddress[] dns)
        {
            SortableBindingList<DnsModel> availableAppModels = new SortableBindingList<DnsModel>(new System.Collections.Generic.List<DnsModel>(), false);

            // Construct new ListViewModel
            m_dnsModels = new ListViewModel<DnsModel>(availableAppModels, dnsView);
            // This subscription lets user clicks in the view reach SelectedDnsModel through
            // DnsViewPropertyChagned.
            m_dnsModels.PropertyChanged += new PropertyChangedEventHandler(DnsViewPropertyChagned);

            m_dns = dns;
        }

        public DnsModel PreferredDnsModel
        {
            get
            {
                DnsModel model = null;
                if (m_dnsModels.SortableBindingList.Count > 0)
                {
                    DnsModel dnsmodel = m_dnsModels.SortableBindingList[0];
                    // Builds a new model around a new DnsObject with the same string, so the
                    // caller gets a copy rather than the row in the list. Returns null when the
                    // list is empty.
                    model = DnsModel.Create(new DnsObject(dnsmodel.Dns));
                }
                return model;
            }
        }

        public DnsModel AlternateDnsModel
        {
            get
            {
                DnsModel model = null;
                if (m_dnsModels.SortableBindingList.Count > 1)
                {
                    DnsModel dnsmodel = m_dnsModels.SortableBindingList[1];
                    // Built the same way from the second row; null when fewer than two rows exist.
                    model = DnsModel.Create(new DnsObject(dnsmodel.Dns));
                }
                return model;
            }
        }

        /// <summary>
        /// Kept in step with the view by SyncModelSelectedItem; the edit, move and remove methods
        /// use it to find their row.
        /// </summary>
        public DnsModel SelectedDnsModel
        {
            get { return m_dnsModel; }
            set { m_dnsModel = value; }
        }

        public ListViewModel<DnsModel> DnsModels
        {
            get { return m_dnsModels; }
        }

        public bool DnsEnableButton
        {
            get { return m_dnsEnableButton; }
            // Goes through ChangeProperty so a bound button can follow the list becoming empty or
            // non-empty.
            set { ChangeProperty(ref m_dnsEnableButton, value, "DnsEnableButton"); }
        }

        public void LoadData()
        { 
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // A null address array leaves the list untouched and skips the button update.
                    if (m_dns == null)
                    {
                        return;
                    }

                    // Appends one row per address in array order, so the first address becomes the
                    // preferred server.
                    for (int i = 0; i < m_dns.Length; i++)
                    {
                        DnsObject newObject = new DnsObject(m_dns[i].ToString());
                        DnsModel selDnsModel = DnsModel.Create(newObject);
                        m_dnsModels.SortableBindingList.Add(selDnsModel);
                    }

                    UpdateButtonState();                                                                      
                }
            }
        }

        public void ItemMoveUp()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (this.SelectedDnsModel != null)
                    {
                        int index = m_dnsModels.SortableBindingList.IndexOf(this.SelectedDnsModel);
                        // Index 0 is already at the top, and -1 means the selection is not in the
                        // list.
                        if (index > 0)
                        {
                            // Inserts the copy first and removes the old row second. E.g. with
                            // [A,B,C] and C at 2, inserting at 1 gives [A,C,B,C], then removing
                            // index 3 leaves [A,C,B].
                            m_dnsModels.SortableBindingList.Insert(index - 1, this.SelectedDnsModel);
                            m_dnsModels.PerformSelect(this.SelectedDnsModel);
                            m_dnsModels.SortableBindingList.RemoveAt(index + 1);
                        }
                    }
                }
            }
        }

        public void ItemMoveDown()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (this.SelectedDnsModel != null)
                    {
                        int index = m_dnsModels.SortableBindingList.IndexOf(this.SelectedDnsModel);
                        // Skips a missing item and the last row, which cannot move further down.
                        if (index != -1 && index < (m_dnsModels.SortableBindingList.Count - 1))
                        {
                            // Inserts two places on so the copy lands after the next row, then
                            // drops the original. E.g. with [A,B,C] and A at 0, inserting at 2
                            // gives [A,B,A,C]; removing index 0 gives [B,A,C], and index 1 points
                            // at A.
                            m_dnsModels.SortableBindingList.Insert(index + 2, this.SelectedDnsModel);
                            m_dnsModels.SortableBindingList.RemoveAt(index);
                            m_dnsModels.PerformSelect(m_dnsModels.SortableBindingList[index + 1]);
                        }
                    }
                }
            }
        }

        public void AddItem(DnsModel dnsModel)
        {
            if (dnsModel == null)
                return;

            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // Appends and selects the new row, then syncs explicitly because the lock
                    // suppresses the view handler.
                    m_dnsModels.SortableBindingList.Add(dnsModel);
                    m_dnsModels.PerformSelect(dnsModel);
                    SyncModelSelectedItem();
                    UpdateButtonState();
                }
            }
        }

        public void EditItem(DnsModel dnsModel)
        {
            if (dnsModel == null)
                return;

            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (this.SelectedDnsModel != null)
                    {
                        int index = m_dnsModels.SortableBindingList.IndexOf(this.SelectedDnsModel);
                        if (index >= 0)
                        {
                            // Replaces the selected row in place, so its position and thus its
                            // preferred or alternate role is kept.
                            m_dnsModels.SortableBindingList.RemoveAt(index);
                            m_dnsModels.SortableBindingList.Insert(index, dnsModel);
                            m_dnsModels.PerformSelect(m_dnsModels.SortableBindingList[index]);
                        }
                    }

                    // Runs even when nothing was replaced, so SelectedDnsModel ends up matching
                    // the view's selection.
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
                    if (this.SelectedDnsModel != null)
                    {
                        int index = m_dnsModels.SortableBindingList.IndexOf(this.SelectedDnsModel);
                        if (index >= 0)
                        {
                            int count = m_dnsModels.SortableBindingList.Count;
                            // When the last row goes, selection steps back to the new last row;
                            // otherwise the next row slides into the same index and is selected.
                            // E.g. in [A,B,C], removing C selects B and removing B selects C.
                            // Removing the only row leaves index -1 and no selection.
                            if (index == count - 1)
                            {
                                m_dnsModels.SortableBindingList.RemoveAt(index);
                                index--;
                            }
                            else
                            {
                                m_dnsModels.SortableBindingList.RemoveAt(index);
                            }

                            if (index != -1)
                            {
                                m_dnsModels.PerformSelect(m_dnsModels.SortableBindingList[index]);
                            }
                        }
                    }

                    SyncModelSelectedItem();
                    UpdateButtonState();
                }
            }
        }

        public void SetSelectedItem(int selectedIndex)
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // Ignores -1 and indexes past the end instead of throwing.
                    if (selectedIndex != -1)
                    {
                        if (m_dnsModels.SortableBindingList.Count > selectedIndex)
                        {
                            m_dnsModels.PerformSelect(m_dnsModels.SortableBindingList[selectedIndex]);
                            SyncModelSelectedItem();
                        }
                    }
                }
            }
        }

        public int GetSelectedItemIndex()
        {
            // Gives -1 when nothing is selected or the selected model is no longer in the list.
            return m_dnsModels.SortableBindingList.IndexOf(this.SelectedDnsModel);
        }

        private void DnsViewPropertyChagned(object sender, PropertyChangedEventArgs e)
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // Acts only on a change of the view's selected item, and only when no method
                    // holds the lock, as when the user clicks a row.
                    if (IsPropertyMatched(e.PropertyName, () => m_dnsModels.SelectedItem))
                    {
                        SyncModelSelectedItem();
                    }
                }
            }
        }

        private void SyncModelSelectedItem()
        {
            if (m_dnsModels.IsSelected)
            {
                // With several rows selected, only the first one is kept.
                DnsModel xAppModel = m_dnsModels.GetSelectedItems().First();
                this.SelectedDnsModel = xAppModel;
            }
            else
            {
                this.SelectedDnsModel = null;
            }
        }

        private void UpdateButtonState()
        {
            // Sets the flag only on a transition: true once the list has rows, false once it is
            // empty.
            if (!this.DnsEnableButton && m_dnsModels.SortableBindingList.Count > 0)
            {
                this.DnsEnableButton = true;
            }
            else if (this.DnsEnableButton && m_dnsModels.SortableBindingList.Count <= 0)
            {
                this.DnsEnableButton = false;
            }
        }
    }

    public class DnsObject
    {
        public DnsObject(
            string dns)
        {
            this.Dns = dns;
        }

        public string Dns
        {
            get;
            set;
        }
    }

    public class DnsModel : BaseModel
    {
        /// <summary>
        /// The private constructor forces creation through Create, which attaches the DnsObject.
        /// </summary>
        private DnsModel()
        {
        }

        public static DnsModel Create(DnsObject dnsObject)
        {
            DnsModel model = new DnsModel();
            model.DnsObject = dnsObject;
            return model;
        }

        public DnsObject DnsObject
        {
            get;
            private set;
        }

        [ListViewColumn(Name = "Dns", Width = 266)]
        public string Dns
        {
            get
            {
                return this.DnsObject.Dns;
            }
        }
    }
}
