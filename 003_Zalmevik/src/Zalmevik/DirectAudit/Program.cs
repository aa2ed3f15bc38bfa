/*
 * Runs the notification popup. It acts only when given one argument equal to cdapopup, in any
 * case. It then sends logs to a mail slot listener and skips machines not joined to an AD forest.
 * It shows the Notification form only for an audited user, and only when the form reports itself
 * initialized.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Permissions;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.Common.Logic;


namespace Zalmevik.DirectAudit {
    static class Program {
        /// <summary>
        /// Compared with the lowercased argument, so it must stay lowercase to ever match.
        /// </summary>
        static readonly string Popup = "cdapopup";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] args) {
            // Any other argument count exits at once, before logging is set up.
            if (args.Length != 1)
                return;

            // Make sure display box is disabled for DefaultTraceListeners because controller
            // runs under SYSTEM account and has window station/desktop/msgbox issues
            foreach (System.Diagnostics.TraceListener listener in Debug.Listeners) {
                if (listener is System.Diagnostics.DefaultTraceListener) {
                    ((System.Diagnostics.DefaultTraceListener)listener).AssertUiEnabled = false;
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MailSlotTraceListener mailSlotTraceListener = new MailSlotTraceListener(
                "Agent",
                "ZALMEVIK_DIRECTAUDIT_AGENT"
            );
            Log.Listeners.Add(mailSlotTraceListener);
            Log.LoggingLevel = AgentSettings.LoggingLevel;
            Event.EventSource = "Notification";
            Log.Verbose( "Notification is started. Param " + args[0].ToLower() );

            // controller params are read from SCP, and then local file 
            if ( args[0].ToLower() == Popup ) {
                if ( !ADForest.IsJoined() ) {
                    Log.Verbose("Skipping cdanotification as the system is not joined to an AD forest");
                    return;
                }
                /////////////////////////////////////////////
                AuditedUserHelper helper = new AuditedUserHelper();
                WindowsIdentity currentUser = null;
                bool isOverrideAudit;
                // If reading the token fails, currentUser stays null and is still passed to the
                // audit check.
                try {
                    currentUser = WindowsIdentity.GetCurrent();
                }
                catch (Exception e) {
                    Log.Verbose("Failed to check session token - Exception: {0}", e);
                }
                if (helper.UserIsAudited(currentUser, out isOverrideAudit)) {
                    Notification notification = new Notification();
                    // Must be set before Application.Run, because the form's Load handler reads
                    // it. A form whose constructor found no data, or found the popup disabled, is
                    // never shown.
                    notification.IsOverrideAudit = isOverrideAudit;
                    if (notification.Initalized) {
                        Application.Run(notification);
                    }
                }
            }
        }
    }
}
