/*
 * Agreement dialog that appends an OS-specific note to the info text, keeps Next disabled until
 * the checkbox is checked, and closes with DialogResult true for Next or false for Cancel.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.WinAgent.ServiceConfig.Model;
using System.Windows;
using System.Windows.Controls;

namespace Zalmevik.WinAgent.ServiceConfig.View
{
    /// <summary>
    /// Interaction logic for IdentityAgreement.xaml
    /// </summary>
    public partial class IdentityAgreement : Window
    {
        public IdentityAgreement()
        {
            InitializeComponent();

            // Add Information Text
            var IsWorkstation = OSProductInfo.IsWorkstation();
            // IsWorkstation is nullable, so when the OS kind cannot be determined (null) the
            // server note is shown.
            if (IsWorkstation != null && IsWorkstation.Value)
            {
                m_info.Text += "For cloud-enabled features in workstation operating systems, please use the Jalnetra Agent.";
            }
            else
            {
                m_info.Text += "For cloud-enabled features in server operating systems, please use the Zalmevik Client that is provided with Privileged Access Service.";
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and returns this
            // value to the caller.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            var current = m_checkBox.IsChecked;
            // IsChecked is bool?, so an indeterminate (null) state keeps Next disabled, just like
            // unchecked.
            m_nextButton.IsEnabled = current.HasValue && current.Value;
        }
    }
}
