/*
 * Dialog window whose data context is ViewModel.AuditPage; the view model closes the window
 * through CloseAction and is disposed when the window closes.
 */
namespace Zalmevik.WinAgent.ServiceConfig.View
{
    using System.Windows;
    using Zalmevik.Garratia;

    public partial class AuditPage : Window
    {
        public AuditPage()
        {
            InitializeComponent();

            var vm = new ViewModel.AuditPage();
            vm.Parent = this;
            DataContext = vm;
            vm.CloseAction = CloseAction;
            Closed += (sender, evt) => vm.Dispose();
            // handle unexpected disconnect
            Util.SessionDisconnectExtension.HandleSessionDisconnect(this);
        }

        private void CloseAction(bool result)
        {
            try
            {
                // Setting DialogResult throws when the window was not shown with ShowDialog, and
                // the empty catch ignores that.
                DialogResult = result;
            }
            catch { }
        }
    }
}
