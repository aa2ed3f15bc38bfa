/*
 * Exposes proxy settings and the selection state of an enrollment group list to a data-bound
 * Windows Forms page, and runs a background check on the groups' containers. Settings and
 * selection change events are turned into change notifications for this model's own property
 * names, including the derived CanRemove, CanEdit, CanMoveUp and CanMoveDown flags.
 * StartCheckEnrollmentContainersPermissions checks a copy of the groups on a BackgroundWorker. The
 * completion handler stores the groups that need delegation and raises ShowNeedDelegationInfo.
 * DelegateEnrollmentContainersPermissions later applies the delegation to that stored list and
 * then clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Cloud.Mobile.Model;

namespace Zalmevik.Cloud.Mobile
{
    internal class ConfigIosModel : INotifyPropertyChanged
    {
        private readonly ProxySettings m_settings;
        private readonly ListViewSelectionModel<EnrollmentGroup> m_listViewModel;
        /// <summary>
        /// Filled by the worker completion handler and emptied by
        /// DelegateEnrollmentContainersPermissions; null means no delegation is pending.
        /// </summary>
        private List<EnrollmentGroup> m_groupsNeedDelegate = null;
        /// <summary>
        /// Raised with a null sender and null args, and only when a finished, uncancelled check
        /// found at least one group.
        /// </summary>
        public EventHandler ShowNeedDelegationInfo = null;

        public ConfigIosModel(ProxySettings settings, ListViewSelectionModel<EnrollmentGroup> listViewModel)
        {
            m_settings = settings;
            m_listViewModel = listViewModel;

            // Both subscriptions let this model pass on changes from its sources under its own
            // property names.
            m_settings.PropertyChanged += SettingsPropertyChanged;
            m_listViewModel.PropertyChanged += ListViewModelPropertyChanged;
        }

        public bool IsProxyInstalled
        {
            get { return m_settings.IsProxyInstalled; }
        }

        public bool IsRegistered
        {
            get { return m_settings.IsRegistered; }
        }

        public bool EnableExistingComputerEnroll
        {
            get { return m_settings.EnableExistingComputerEnroll; }
            set { m_settings.EnableExistingComputerEnroll = value; }
        }

        public int PolicyUpdateInterval
        {
            get { return m_settings.PolicyUpdateInterval; }
            set { m_settings.PolicyUpdateInterval = value; }
        }

        public string CertificateAuthority
        {
            get { return m_settings.CertificateAuthority; }
            set { m_settings.CertificateAuthority = value; }
        }

        public bool CanRemove
        {
            get { return m_listViewModel.SelectedCount > 0; }
        }

        public bool CanEdit
        {
            get { return m_listViewModel.SelectedCount == 1; }
        }

        public bool CanMoveUp
        {
            // False when nothing is selected or the first row is selected; for example, selected
            // indices {0, 2} give false.
            get { return m_listViewModel.SelectedCount > 0 && !m_listViewModel.SelectedIndices.Contains(0); }
        }

        public bool CanMoveDown
        {
            // The last index depends on ItemsCount: with 5 items, any selection that includes
            // index 4 disables moving down.
            get { return m_listViewModel.SelectedCount > 0 && !m_listViewModel.SelectedIndices.Contains(m_listViewModel.ItemsCount - 1); }
        }

        public void MoveUp()
        {
            m_listViewModel.MoveSelectedUp();
        }

        public void MoveDown()
        {
            m_listViewModel.MoveSelectedDown();
        }

        public void Remove()
        {
            m_listViewModel.RemoveSelected();
        }

        public void AddEnrollmentGroup(IWin32Window owner)
        {
            m_settings.AddEnrollmentGroup(owner);
        }

        public void EditEnrollmentGroup(IWin32Window owner)
        {
            // With no selection this passes null; CanEdit allows editing only when exactly one
            // item is selected.
            EnrollmentGroup group = m_listViewModel.SelectedItems.FirstOrDefault();
            m_settings.EditEnrollmentGroup(owner, group);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no subscribers there is nobody to notify, so the name mapping is skipped.
            if (PropertyChanged == null)
                return;

            // Only the five mirrored setting names are passed on, with the settings object kept as
            // sender; all other names are dropped.
            switch (e.PropertyName)
            {
                case "IsProxyInstalled":
                    PropertyChanged(sender, new PropertyChangedEventArgs("IsProxyInstalled"));
                    break;
                case "IsRegistered":
                    PropertyChanged(sender, new PropertyChangedEventArgs("IsRegistered"));
                    break;
                case "EnableExistingComputerEnroll":
                    PropertyChanged(sender, new PropertyChangedEventArgs("EnableExistingComputerEnroll"));
                    break;
                case "PolicyUpdateInterval":
                    PropertyChanged(sender, new PropertyChangedEventArgs("PolicyUpdateInterval"));
                    break;
                case "CertificateAuthority":
                    PropertyChanged(sender, new PropertyChangedEventArgs("CertificateAuthority"));
                    break;
                default: 
                    break;
            }
        }

        private void ListViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged == null)
                return;

            // SelectedCount affects all four flags, SelectedIndices affects only the two move
            // flags, and ItemsCount affects only CanMoveDown because the last index shifts with
            // the count.
            switch (e.PropertyName)
            {
                case "SelectedCount":
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanRemove"));
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanEdit"));
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanMoveUp"));
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanMoveDown"));
                    break;
                case "SelectedIndices":
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanMoveUp"));
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanMoveDown"));
                    break;
                case "ItemsCount":
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanMoveDown"));
                    break;
                default:
                    break;
            }
        }

        public void StartCheckEnrollmentContainersPermissions()
        {
            StartCheckEnrollmentContainersPermissionsWorker();
        }

        public void CancelCheckEnrollmentContainersPermissions()
        {
            StopCheckEnrollmentContainersPermissionsWorker();
        }

        #region Delegation
        private BackgroundWorker m_checkEnrollmentContainersPermissionsWorker;

        private void StartCheckEnrollmentContainersPermissionsWorker()
        {
            // A start request while the current worker is busy is ignored. After a stop clears the
            // field, a new worker can start while the old one is still finishing.
            if (m_checkEnrollmentContainersPermissionsWorker != null && m_checkEnrollmentContainersPermissionsWorker.IsBusy)
                return;

            m_checkEnrollmentContainersPermissionsWorker = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true
            };
            m_checkEnrollmentContainersPermissionsWorker.DoWork += CheckEnrollmentContainersPermissionsWorkerDoWork;
            m_checkEnrollmentContainersPermissionsWorker.RunWorkerCompleted += CheckEnrollmentContainersPermissionsWorkerCompleted;
            // The worker gets its own copy of the group list, so it reads a fixed set even if the
            // settings list changes during the check.
            m_checkEnrollmentContainersPermissionsWorker.RunWorkerAsync(
                new List<EnrollmentGroup>(m_settings.EnrollmentGroups));
        }

        public void DelegateEnrollmentContainersPermissions()
        {
            // Does nothing unless a finished check left at least one group pending.
            if (m_groupsNeedDelegate != null && m_groupsNeedDelegate.Any())
            {
                foreach (EnrollmentGroup group in m_groupsNeedDelegate)
                {
                    // need delegate only if still exists
                    if (m_settings.EnrollmentGroups.Any(existingGroup => existingGroup.Container == group.Container))
                    {
                        EnrollmentGroupHelper.DelegateDeleteChildComputerPermission(group.Container);
                    }
                }
                // Cleared so that a repeated call does nothing until another check finds groups.
                m_groupsNeedDelegate = null;
            }
        }

        private void CheckEnrollmentContainersPermissionsWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When the check fails, the error is logged and any pending list from an earlier check
            // stays as it was.
            if (e.Error != null)
            {
                Log.Error("Error occurred when checking enrollment containers permissions: {0}", e.Error);
                return;
            }
            if (e.Cancelled)
                return;
            var groupsNeedDelegate = e.Result as List<EnrollmentGroup>;
            if (e.Cancelled == false && groupsNeedDelegate != null && groupsNeedDelegate.Any())
            {
                // Stores a copy before notifying, so handlers of ShowNeedDelegationInfo can call
                // DelegateEnrollmentContainersPermissions right away.
                m_groupsNeedDelegate = new List<EnrollmentGroup>(groupsNeedDelegate);

                if (ShowNeedDelegationInfo != null)
                {
                    ShowNeedDelegationInfo(null, null);
                }
            }
        }

        private void StopCheckEnrollmentContainersPermissionsWorker()
        {
            if (m_checkEnrollmentContainersPermissionsWorker == null)
                return;
            // CancelAsync only requests a stop, and DoWork checks for it between groups. The field
            // is cleared so that the next start builds a new worker.
            m_checkEnrollmentContainersPermissionsWorker.CancelAsync();
            m_checkEnrollmentContainersPermissionsWorker = null;
        }

        /// <summary>
        /// Static and running on the worker thread. It reads only its argument and never touches
        /// this model's fields.
        /// </summary>
        private static void CheckEnrollmentContainersPermissionsWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            var groups = (List<EnrollmentGroup>)e.Argument;
            // The result list is created before the loop, so a partial list exists if the loop
            // stops early.
            e.Result = new List<EnrollmentGroup>();
            foreach (EnrollmentGroup group in groups)
            {
                if (worker.CancellationPending)
                    break;
                if (EnrollmentGroupHelper.NeedDeleteChildComputerPermission(group.Container))
                {
                    ((List<EnrollmentGroup>)e.Result).Add(group);
                }
            }
            // Marks the run as cancelled whenever a stop was requested, even after the last group
            // was checked, so the completion handler discards the result.
            e.Cancel = worker.CancellationPending;
        }

        #endregion Delegation
    }
}
