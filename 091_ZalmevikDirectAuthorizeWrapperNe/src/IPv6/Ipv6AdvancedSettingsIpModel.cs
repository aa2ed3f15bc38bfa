using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using System.Linq;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    /// <summary>
    /// View model for the IP address list in the advanced IPv6 settings. It fills the list from the
    /// IPv6 properties model and keeps the selection and button state in step with the list.
    /// </summary>
    public class Ipv6AdvancedSettingsIpModel : BaseModel
    {
        private ListViewModel<Ipv6IpModel> m_ipModels;
        private Ipv6IpModel m_ip;

        // To use the values from this model from the IPv6 properties model
        private IPv6PropertiesModel m_ipv4Model;

        /// <summary>
        /// Every public entry point and the list's change handler run under this lock. A selection
        /// change raised while one of them is running is ignored rather than handled again.
        /// </summary>
        private UILock m_lock = new UILock();
        private bool m_ipEnableButton = false;
        public Ipv6AdvancedSettingsIpModel(ListView ipView, IPv6PropertiesModel model) // IPv6 Model
        {
            SortableBindingList<Ipv6IpModel> l_ipsModelList = new
                SortableBindingList<Ipv6IpModel>(new
                System.Collections.Generic.List<Ipv6IpModel>(), false);
            m_ipModels = new ListViewModel<Ipv6IpModel>(l_ipsModelList, ipView); // For the Gui view
            m_ipModels.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(IpsViewPropertyChagned);

            m_ipv4Model = model;
        }

        /// <summary>
        /// Returns a new model built from a new Ipv6Object with the first entry's IP and mask, not
        /// the stored instance. Null when the list is empty.
        /// </summary>
        public Ipv6IpModel IpModel
        {
            // This is a get only for one, returns the first item or null if there are none. 
            get
            {
                Ipv6IpModel ipModel = null;

                if (m_ipModels.SortableBindingList.Count > 0)
                {
                    Ipv6IpModel ipResult = m_ipModels.SortableBindingList[0];

                    // A copy, so the caller can't change the object shown in the list.
                    Ipv6Object ipV = new Ipv6Object(ipResult.IP, ipResult.Prefix);

                    ipModel = Ipv6IpModel.Create(ipV);
                }

                return ipModel;
            }
        }

        #region shared properties
        public Ipv6IpModel SelectedIpModel
        {
            get
            {
                return m_ip;
            }

            set
            {
                m_ip = value;
            }
        }
        public ListViewModel<Ipv6IpModel> IpModels
        {
            get
            {
                return m_ipModels;
            }
        }
        #endregion

        /// <summary>
        /// Adding is possible only while addresses are static, even with an empty list.
        /// </summary>
        public bool IpEnableAddButton
        {
            get
            {
                return !m_ipv4Model.IsIpAutomaticObtained;
            }
        }
        /// <summary>
        /// Edit and remove need static addresses and at least one entry. A true value stored while
        /// DHCP is on still reads as false.
        /// </summary>
        public bool IpEnableButton
        {
            get
            {
                return !m_ipv4Model.IsIpAutomaticObtained && m_ipEnableButton;
            }
            set
            {
                ChangeProperty(ref m_ipEnableButton, value, nameof(IpEnableButton));
            }
        }

        /// <summary>
        /// Adds to the list without clearing it first, so each call appends the current settings
        /// again.
        /// </summary>
        public void LoadData()
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    // With no settings or address arrays the list stays as it is and the buttons
                    // are not updated.
                    if (m_ipv4Model == null || m_ipv4Model.Settings == null ||
                        m_ipv4Model.Settings.Addresses == null ||
                        m_ipv4Model.Settings.Netmasks == null)
                    {
                        return;
                    }

                    // With DHCP there is exactly one placeholder row and an empty mask. The button
                    // state is left unchanged because IpEnableButton already reads false.
                    if (m_ipv4Model.IsIpAutomaticObtained)
                    {
                        Ipv6Object ipObj = new Ipv6Object(Constants.AUTOMATIC_CONFIGURATION_ONLY_VALUE, string.Empty);
                        Ipv6IpModel ipModel = Ipv6IpModel.Create(ipObj);
                        m_ipModels.SortableBindingList.Add(ipModel);
                    }
                    else
                    {
                        // Addresses are paired with masks by index. Addresses beyond the mask
                        // array get an empty mask. With 3 addresses and 2 masks, the third row
                        // shows no mask.
                        for (int paircount = 0; paircount < m_ipv4Model.Settings.Addresses.Length; paircount++)
                        {
                            Ipv6Object ipObj;
                            if (paircount < m_ipv4Model.Settings.Netmasks.Length)
                            {
                                ipObj = new Ipv6Object(m_ipv4Model.Settings.Addresses[paircount].ToString(),
                                    m_ipv4Model.Settings.Netmasks[paircount].ToString());
                            }
                            else
                            {
                                ipObj = new Ipv6Object(m_ipv4Model.Settings.Addresses[paircount].ToString(), string.Empty);
                            }
                            
                            Ipv6IpModel ipModel = Ipv6IpModel.Create(ipObj);
                            m_ipModels.SortableBindingList.Add(ipModel);
                        }

                        UpdateButtonState();
                    }
                    
                }
            }
        }

        /// <summary>
        /// A null model is ignored. The new entry is selected, so SelectedIpModel points to it
        /// afterwards.
        /// </summary>
        public void AddItem(Ipv6IpModel ipModel)
        {
            if (ipModel == null) return;

            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    m_ipModels.SortableBindingList.Add(ipModel);
                    m_ipModels.PerformSelect(ipModel);
                    SyncModelSelectedItem();
                    UpdateButtonState();
                }
            }
        }

        /// <summary>
        /// Replaces the selected entry at the same position, so the order is kept. Without a
        /// selection, only the selection is synced.
        /// </summary>
        public void EditItem(Ipv6IpModel ipModel)
        {
            if (ipModel == null) return;

            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (SelectedIpModel != null)
                    {
                        int index = m_ipModels.SortableBindingList.IndexOf(SelectedIpModel);
                        if (index >= 0)
                        {
                            // Removing and then inserting at the same index puts the new model
                            // exactly where the old one was.
                            m_ipModels.SortableBindingList.RemoveAt(index);
                            m_ipModels.SortableBindingList.Insert(index, ipModel);
                            m_ipModels.PerformSelect(m_ipModels.SortableBindingList[index]);
                        }
                    }
                    SyncModelSelectedItem();
                }
            }
        }
        /// <summary>
        /// After the removal, the entry that moved into the removed slot is selected. If the last
        /// entry was removed, the one before it is selected. If the list is now empty, nothing is
        /// selected.
        /// </summary>
        public void RemoveItem()
        {
            // remove and change the selection, a little bit complicated
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (SelectedIpModel != null)
                    {
                        int index = m_ipModels.SortableBindingList.IndexOf(SelectedIpModel);
                        if (index >= 0)
                        {
                            int count = m_ipModels.SortableBindingList.Count;
                            // removing the last one must be handled specially
                            if (index == (count - 1))
                            {
                                m_ipModels.SortableBindingList.RemoveAt(index);
                                // With the last entry gone, index now points to the new last
                                // entry, or -1 if the list is empty.
                                --index;
                            }
                            else
                            {
                                m_ipModels.SortableBindingList.RemoveAt(index);
                            }

                            // At -1 nothing is left to select, and SyncModelSelectedItem clears
                            // SelectedIpModel.
                            if (index != -1)
                            {
                                m_ipModels.PerformSelect(m_ipModels.SortableBindingList[index]);
                            }
                        }
                    }
                    SyncModelSelectedItem();
                    UpdateButtonState();
                }
            }
        }

        #region private functions
        /// <summary>
        /// Reacts only to changes in the list's SelectedItem, so that SelectedIpModel follows
        /// clicks in the view.
        /// </summary>
        private void IpsViewPropertyChagned(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (IsPropertyMatched(e.PropertyName, () => m_ipModels.SelectedItem))
                    {
                        SyncModelSelectedItem();
                    }
                }
            }
        }
        private void SyncModelSelectedItem()
        {
            if (m_ipModels.IsSelected)
            {
                // With more than one selected entry, only the first counts.
                Ipv6IpModel ip = m_ipModels.GetSelectedItems().First();
                SelectedIpModel = ip;
            }
            else
            {
                SelectedIpModel = null;
            }
        }

        /// <summary>
        /// Sets the flag only when it must change, so PropertyChanged is raised only on a real
        /// transition. It reads IpEnableButton, which already includes the DHCP check.
        /// </summary>
        private void UpdateButtonState()
        {
            if (!this.IpEnableButton && m_ipModels.SortableBindingList.Count > 0)
            {
                IpEnableButton = true;
            }
            else if (this.IpEnableButton && m_ipModels.SortableBindingList.Count <= 0)
            {
                IpEnableButton = false;
            }
        }
        #endregion
    }
}
