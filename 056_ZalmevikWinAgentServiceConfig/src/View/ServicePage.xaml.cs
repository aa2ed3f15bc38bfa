/*
 * Window that creates a ServicePage view model as its DataContext, lets it close the dialog
 * through CloseAction, disposes it on Closed and registers session-disconnect handling.
 */
using Zalmevik.WinAgent.ServiceConfig.Util;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System.Windows;

namespace Zalmevik.WinAgent.ServiceConfig.View
{
    /// <summary>
    /// Interaction logic for ServicePage.xaml
    /// </summary>
    public partial class ServicePage : Window
    {
        public ServicePage()
        {
            InitializeComponent();

            ViewModel.ServicePage vm = new ViewModel.ServicePage();
            vm.Parent = this;
            vm.CloseAction = CloseAction;
            DataContext = vm;
            Closed += (sender, evt) => vm.Dispose();
            this.HandleSessionDisconnect();
        }

        /// <summary>
        /// The empty catch swallows the exception DialogResult raises when the window is not modal.
        /// </summary>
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
    }
}
