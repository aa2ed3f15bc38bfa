/*
 * Represents the identity entry among the service options, with a fixed cloud icon. Connect makes
 * the identity settings dialog owned by the caller's window and shows it modally. It then returns
 * the WPF result: true, false, or null.
 */
using System;
using Zalmevik.WinAgent.ServiceConfig.View;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// ViewModel for identity service
    /// </summary>
    public class IdentityServiceOption : ViewModelBase, IServiceOption
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ServiceType Type { get; set; }

        public string ImagePath
        {
            get { return "Images/cloud.jpg"; }
        }

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public IdentityServiceOption()
        {
        }
        #endregion Constructor

        /// <summary>
        /// Open identity setting window for user
        /// </summary>
        public bool? Connect(System.Windows.Window parent)
        {
            IdentityPage dlg = new IdentityPage();
            // The owner has to be set before ShowDialog is called, so the dialog stays above its
            // parent window.
            dlg.Owner = parent;
            using (new CurrentActiveWindow(dlg))
            {
                // This blocks until the dialog closes; CurrentActiveWindow is disposed only after
                // that.
                return dlg.ShowDialog();
            }
        }
    }
}
