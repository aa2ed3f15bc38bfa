/*
 * Represents the audit entry among the selectable service options. It holds a settable Id, Name,
 * Description and Type, and a fixed icon path. Connect opens the audit settings dialog modally
 * over the given parent window and returns the dialog's result unchanged.
 */
using System;
using Zalmevik.WinAgent.ServiceConfig.View;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// ViewModel for audit service
    /// </summary>
    public class AuditServiceOption : ViewModelBase, IServiceOption
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ServiceType Type { get; set; }
      
        public string ImagePath
        {
            // The path is constant and does not depend on Id or Name.
            get { return "Images/audit.jpg"; }
        }

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AuditServiceOption()
        { 
        }
        #endregion Constructor

        /// <summary>
        /// Open audit setting window for user
        /// </summary>
        public bool? Connect(System.Windows.Window parent)
        {
            View.AuditPage dlg = new View.AuditPage();
            dlg.Owner = parent;
            // The CurrentActiveWindow object lives only while the modal dialog is open; using
            // disposes it after ShowDialog returns or throws.
            using (new CurrentActiveWindow(dlg))
            {
                return dlg.ShowDialog();
            }
        }
    }
}
