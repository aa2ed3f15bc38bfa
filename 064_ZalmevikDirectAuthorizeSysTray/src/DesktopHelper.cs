/*
 * Runs the tray's close, create and switch desktop actions. Each action first takes one named
 * cross-process mutex, and a call that finds the mutex already existing only logs and does
 * nothing. Close asks for confirmation, then asks Desktops to delete the desktop, and offers
 * retries, optionally forced, until the delete succeeds or the user cancels. Create fills a dialog
 * with roles and existing names from Desktops and shows the tray on the new desktop. Switch runs a
 * switch dialog and then raises DesktopSwitched; the two-name overload hands the target to a
 * DesktopThread that calls back into the single-name overload.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.SysTray.Properties;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.SysTray;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.SysTray
{
    class DesktopHelper
    {
        /// <summary>
        /// One name shared by all three operations, so a create, close or switch holding it blocks
        /// the others from any process.
        /// </summary>
        private const string DesktopMutexName = "Zalmevik.DirectAuthorize.Desktop.Mutex";

        public delegate void SwitchDesktopHandler();

        /// <summary>
        /// Starts with an empty handler so SwitchDesktop can raise it without a null check when
        /// nobody has subscribed.
        /// </summary>
        public static event SwitchDesktopHandler DesktopSwitched = () => { };
        
        public static void CloseDesktop(IWin32Window parent, string desktopName)
        {
            try
            {
                //Open Cross-Process Mutex
                Mutex desktopMutex;
                bool createNew;
                // createNew is true only when this call created the mutex; if another handle to
                // that name is still open it is false and the operation is skipped.
                using (desktopMutex = new Mutex(true, DesktopMutexName, out createNew))
                {
                    if (createNew)
                    {
                        DialogResult ret = MessageBox.ShowQuestion(parent, Resources.ConfirmCloseDesktop);
                        if (ret == DialogResult.Yes)
                        {
                            // The first delete attempt is always unforced; only a retry chosen in
                            // CloseDesktopDialog can turn force on.
                            bool force = false;
                            bool closing = false;
                            // Repeats while the user keeps choosing OK: if the first delete fails
                            // and the user picks force, the second call runs with force true;
                            // cancelling leaves closing false and ends the loop with the desktop
                            // still present.
                            do
                            {
                                closing = false;
                                // notify backend service to close the desktop
                                if (Desktops.DeleteDesktop(desktopName, force))
                                {
                                    // A successful delete ends the message loop running on the
                                    // calling thread.
                                    Application.ExitThread();
                                    break;
                                }
                                else
                                {
                                    using (CloseDesktopDialog dlg = new CloseDesktopDialog())
                                    {
                                        if (dlg.ShowDialog(parent) == DialogResult.OK)
                                        {
                                            closing = true;
                                            force = dlg.IsForceClose;
                                        }
                                    }
                                }
                            } while (closing);
                        }
                    }
                    else
                    {
                        Log.Information("Other desktop operation is in progress, cannot close the desktop.");
                    }
                }
            }
            catch (DirectAuthorizeException ex)
            {
                MessageBox.ShowWarning(SafeFormat.Format(Resources.ErrorCloseDesktop, ex.Message));
            }
        }

        public static void CreateDesktop(IWin32Window parent, bool simplify = false)
        {
            try
            {
                //Open Cross-Process Mutex
                Mutex desktopMutex;
                bool createNew;
                using (desktopMutex = new Mutex(true, DesktopMutexName, out createNew))
                {
                    if (createNew)
                    {
                        // In simplify mode the method returns without any dialog unless Desktops
                        // reports configured roles together with a computer SCP.
                        if (simplify && !Desktops.HasConfiguredSimplifyDesktop())
                        {
                            return;
                        }

                        Desktops.GetRolesDefinition(out var desktopRoles, out var networkRoles, out var isLocalUser);

                        using (CreateDesktopDialog dlg = new CreateDesktopDialog(desktopRoles, networkRoles,
                            isLocalUser, Desktops.GetDesktopNames(), simplify))
                        {
                            dlg.ShowDialog(parent);
                            // Desktop stays null when the dialog is closed without creating one,
                            // so only a created desktop gets a tray shown on it.
                            if (dlg.Desktop != null)
                            {
                                Program.ShowTrayOnDesktop(dlg.Desktop.DesktopName);
                            }
                        }
                    }
                    else
                    {
                        Log.Information("Other desktop operation is in progress, cannot create new desktop.");
                    }
                }
            }
            catch (DirectAuthorizeException dex)
            {
                Log.Error("Failed to create desktop. Reason: {0}", dex);
                // Simplify mode only logs the failure and shows no message box.
                if (!simplify)
                {
                    MessageBox.ShowError(dex.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create desktop. Reason: {0}", ex);
                if (!simplify)
                {
                    MessageBox.ShowError(SafeFormat.Format(Resources.ErrorCreateNewDesktop, ex.Message));
                }
            }
        }

        public static void SwitchDesktop(string currentDesktopName, string targetDesktopName)
        {
            // The target name travels as the thread's start argument and is cast back in
            // ThreadHotKeySwitchDesktop, which runs the mutex-guarded overload with no parent
            // window.
            DesktopThread th = new DesktopThread(currentDesktopName, ThreadHotKeySwitchDesktop);
            th.Start(targetDesktopName);
        }
        private static void ThreadHotKeySwitchDesktop(object data)
        {
            string targetDesktopName = (string)data;
            SwitchDesktop(targetDesktopName);
        }
        public static void SwitchDesktop(string desktopName, IWin32Window parent = null)
        {
            try
            {
                //Open Cross-Process Mutex
                Mutex desktopMutex;
                bool createNew;
                using (desktopMutex = new Mutex(true, DesktopMutexName, out createNew))
                {
                    if (createNew)
                    {
                        Log.Verbose("Switch to desktop {0}...", desktopName);
                        using (SwitchDesktopModel model = new SwitchDesktopModel(desktopName))
                        {
                            using (SwitchDesktopDialog dlg = new SwitchDesktopDialog(model, parent))
                            {
                                dlg.Show();
                            }
                        }

                        // Raised only by the call that obtained the mutex; a skipped switch raises
                        // nothing.
                        DesktopSwitched();
                    }
                    else
                    {
                        Log.Information("Other desktop operation is in progress, cannot switch desktop.");
                    }
                }
            }
            catch (DirectAuthorizeException dex)
            {
                // Agent errors already carry a user message and are shown as is; any other
                // exception is wrapped with the target desktop name.
                MessageBox.ShowWarning(dex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.ShowWarning(SafeFormat.Format(Resources.ErrorSwitchDesktop, desktopName, ex.Message));
            }
        }
        
    }
}
