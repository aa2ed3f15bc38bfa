/*
 * Second identity dialog: it hosts an MfaUserList control, hands it, together with the first
 * step's view model and the IdentityInfo, to the step-2 view model, and keeps the Next button in
 * step with the control.
 */
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.WinAgent.ServiceConfig.Model;
using Zalmevik.WinAgent.ServiceConfig.Util;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System.Windows;

namespace Zalmevik.WinAgent.ServiceConfig.View
{
    /// <summary>
    /// Interaction logic for IdentityStep2.xaml
    /// </summary>
    public partial class IdentityStep2 : Window
    {
        private MfaUserList m_mfaControl;
        public IdentityStep2(IdentityStep1 step1, IdentityInfo info)
        {
            InitializeComponent();

            m_mfaControl = new MfaUserList();
            m_wfHost.Child = m_mfaControl;

            // Every change in the MFA list re-evaluates whether Next is enabled.
            m_mfaControl.Changed += (obj, evt) => 
            {
                UpdateControls();
            };

            var vm = new ViewModel.IdentityStep2(step1, info, m_mfaControl);
            vm.Parent = this;
            vm.CloseAction = CloseAction;
            DataContext = vm;
            Closed += (sender, evt) => vm.Dispose();
            this.HandleSessionDisconnect();
        }

        private void CloseAction(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch
            {
            }
        }

        private void UpdateControls()
        {
            // Next is enabled only when the list is not loading and either MFA is off (host
            // disabled), all domain users apply, or at least one user is listed; for example, MFA
            // checked with an empty list keeps Next disabled.
            m_Next.IsEnabled = !m_mfaControl.IsLoading && (!m_wfHost.IsEnabled || m_mfaControl.AllDomainUsers || m_mfaControl.MfaUsers.Count > 0);
        }

        private void CheckBox_Checked_Changed(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate checkbox disables the hosted list, which
            // UpdateControls treats as MFA not required.
            m_wfHost.IsEnabled = m_mfaCheckBox.IsChecked.HasValue ? m_mfaCheckBox.IsChecked.Value : false;
            UpdateControls();
        }
    }
}
