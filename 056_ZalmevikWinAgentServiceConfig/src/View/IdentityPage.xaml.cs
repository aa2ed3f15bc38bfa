/*
 * Hosts a proxy settings control in a Windows Forms host and binds the window to an IdentityStep1
 * view model built on the same ProxyServerModel, so the control and the view model work on one
 * shared object.
 */
using Zalmevik.DirectAuthorize.Agent.Common.Logic.Proxy;
using Zalmevik.DirectAuthorize.Agent.Config;
using Zalmevik.DirectAuthorize.Agent.Config.UserControls;
using Zalmevik.WinAgent.ServiceConfig.Util;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System.Windows;

namespace Zalmevik.WinAgent.ServiceConfig.View
{
    /// <summary>
    /// Interaction logic for IdentityStep1.xaml
    /// </summary>
    public partial class IdentityPage : Window
    {
        public IdentityPage()
        {
            InitializeComponent();

            // inital proxy control
            ProxyServerModel model = new ProxyServerModel();
            ProxyServerUserControl control = new ProxyServerUserControl(model);
            m_wfHost.Child = control;

            // load view model
            var vm = new IdentityStep1(model);
            vm.CloseAction = CloseAction;
            vm.Parent = this;
            DataContext = vm;

            vm.LoadProxySettings();

            // The view model is disposed whenever the window closes, whatever the dialog result.
            Closed += (sender, evt) => vm.Dispose();
            this.HandleSessionDisconnect();
        }

        /// <summary>
        /// Assigning DialogResult throws InvalidOperationException when the window was not shown
        /// with ShowDialog; the empty catch turns the callback into a no-op then.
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
