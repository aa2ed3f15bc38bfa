/*
 * Zone selection window bound to a ZonePage view model. Besides the close callback, it gives the
 * view model a LoadCompletedAction that moves keyboard focus to the zone list when loading
 * finishes. The view model is disposed on Closed.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.WinAgent.ServiceConfig.Model;
using Zalmevik.WinAgent.ServiceConfig.Util;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Zalmevik.WinAgent.ServiceConfig.View
{
    /// <summary>
    /// Interaction logic for ZonePage.xaml
    /// </summary>
    public partial class ZonePage : Window
    {
        public ZonePage()
        {
            InitializeComponent();

            ViewModel.ZonePage vm = new ViewModel.ZonePage();
            vm.Parent = this;
            DataContext = vm;
            vm.CloseAction = CloseAction;
            vm.LoadCompletedAction = LoadCompletedAction;

            Closed += (sender, evt) => vm.Dispose();
            this.HandleSessionDisconnect();
        }

        /// <summary>
        /// Invoked by the view model rather than by the window itself, so focus moves only when the
        /// view model reports that loading is done.
        /// </summary>
        private void LoadCompletedAction()
        {
            m_list.Focus();
        }

        /// <summary>
        /// A failed DialogResult assignment, such as on a non-modal window, is ignored.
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
