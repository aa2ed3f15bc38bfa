using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.WinAgent.ServiceConfig.View;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace Zalmevik.WinAgent.ServiceConfig
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Window
    {
        // Because we don't destroying the Window, we also need to redirect the focus to some
        // other element, to allow the window to display the next time it is opened
        public MainPage()
        : base()
        {
            {
                InitializeComponent();

                // wire up UI to ViewModel
                ViewModel.MainPage vm = new ViewModel.MainPage();
                vm.Parent = this;
                this.DataContext = vm;

                // hearing of window events
                this.Closing += vm.OnClosing;
                this.Activated += vm.OnActivated;
                this.Deactivated += vm.OnDeactivated;
                // Disposal waits for Closed, so a close that is cancelled during Closing leaves
                // the view model usable.
                this.Closed += (sender, evt) => vm.Dispose();

                vm.ClearFocusAction = new Action(ClearFocusAction);
            }
            Util.SessionDisconnectExtension.HandleSessionDisconnect(this);
        }

        /// <summary>
        /// Clears the focused element of the scope and then focuses the window itself, so no child
        /// control keeps keyboard focus. The view model calls this through ClearFocusAction.
        /// </summary>
        private void ClearFocusAction()
        {
            var scope = FocusManager.GetFocusScope(this);
            FocusManager.SetFocusedElement(scope, null);
            this.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown bubbles up to the window, so F1 reaches here from focused children unless
            // one of them handles it first.
            if (e.Key == Key.F1)
            {
                Zalmevik.DirectAuthorize.Common.HelpUtils.ShowHelp(null, "DZ_WinAgent_D_Agent_Config.html");

                // prevent VM.HelpLinkAction from being called multiple times
                ClearFocusAction();
            }
        }
    }
}
