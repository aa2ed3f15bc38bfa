using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.IO;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mfa.OfflineWizard;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.SysTray.Properties;
using Timer = System.Threading.Timer;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Wizard = Zalmevik.DirectAuthorize.Mfa.OfflineWizard.Wizard;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// The TrayContext represents the thread that is used to host the tray.
    /// </summary>
    public class TrayContext : ApplicationContext, IContextMeunAction
    {
        #region privite data members  
        private bool m_isLocked = false;
        private readonly TrayContextMenuStrip m_contextMenuStrip;
        private readonly Popup m_hostPopup;
        private readonly Popup m_offlinePopup;
        ScreensaverDetector m_screensaverDetector;
        BalloonStacker m_balloonStacker;
        private readonly WindowsFormsSynchronizationContext m_context;
        private readonly NotifyIconView m_view;
        private Timer m_auditStateTimer;
        /// <summary>
        /// The backoff starts at RETRY_GETTING_AGENT_INTERVAL seconds, with RETRY_MAX_TIME as its
        /// limit.
        /// </summary>
        private ExponentBackoff m_agentStateBackoff = new ExponentBackoff(TimeSpan.FromSeconds(RETRY_GETTING_AGENT_INTERVAL), RETRY_MAX_TIME);
        #endregion

        #region constant members 
        private const int RETRY_GETTING_AGENT_INTERVAL = 10; // 10 Seconds as initial interval
        private const int RETRY_MAX_TIME = 10;
        #endregion

        /// <summary>
        /// Subscrie notification 
        /// </summary>
        public void SubscribeNotification()
        {
            DesktopHelper.DesktopSwitched += DisplayFeedbackNotification;
        }

        /// <summary>
        /// Delegate function for showing feedback notification from non-UI thread
        /// </summary>
        private delegate void DispalyNotifictionHandler();
        /// <summary>
        /// Show feedback notification window
        /// </summary>
        public void DisplayFeedbackNotification()
        {
            // Desktop switch events may come from another thread, so the UI work is queued on the
            // popup's WPF dispatcher and this method does not wait for it.
            m_hostPopup.Dispatcher.BeginInvoke(new DispalyNotifictionHandler(DisplayFeedbackNotificationUI));
        }

        /// <summary>
        /// Passing data for audit notification
        /// </summary>
        public struct TattoValues
        {
            public string DesktopName;
            public string LocalRole;
            public string NetworkRole;
            public bool HideAudit;
            public string Audit;
        }
        /// <summary>
        /// Delegate function which passing data for updating audit notification
        /// </summary>
        private delegate void UpdateAuditNotificationHandler(TattoValues tattoVal);
        /// <summary>
        /// Update audit notification
        /// </summary>
        /// <param name="tattoVal">Values which must be updated</param>
        public void UpdateAuditNotification(TattoValues tattoVal)
        {
            // This is called from the audit timer thread, so the values are passed by value to the
            // dispatcher queue.
            m_hostPopup.Dispatcher.BeginInvoke(new UpdateAuditNotificationHandler(UpdateAuditNotificationUI), tattoVal);
        }

        private void SetTattoValues(out TattoValues values)
        {
            // full list of all desktops
            List<DesktopInfo> fullList;
            Client.GetAllDesktops(out fullList);
            // current desktop
            DesktopInfo currentDesktop = fullList.Single(d => d.DesktopName == Desktop.GetActiveDesktopName());

            values.DesktopName = currentDesktop.DesktopName;
            values.HideAudit = !currentDesktop.AuditEnabled;
            // "Currently auditing" is shown only when auditing is both available and active.
            values.Audit = (currentDesktop.AuditAvailable && currentDesktop.Auditing)
                ? Resources.AuditNotificationCurrentlyAuditing : Resources.AuditNotificationNotCurrentlyAuditing;
            // "self" stands for no role. Network roles are joined as "role/zone" pairs separated
            // by ", ".
            values.LocalRole = (currentDesktop.RoleReference == null) ? "self" : $"{currentDesktop.RoleReference.RoleName}/{currentDesktop.RoleReference.ZoneName}";
            values.NetworkRole = (currentDesktop.NetworkRoleReferences == null || !currentDesktop.NetworkRoleReferences.Any()) ?
                "self" : string.Join(", ", currentDesktop.NetworkRoleReferences.Select(r => $"{r.RoleName}/{r.ZoneName}").ToArray());
        }

        /// <summary>
        /// Update audit notification UI
        /// </summary>
        /// <param name="tattoVal">The values which need to be updated</param>
        public void UpdateAuditNotificationUI(TattoValues tattoVal)
        {
            var notification = (m_hostPopup.Child as WPFNotification);
            if(notification != null)
            {
                var desktop = notification.DesktopName;
                var index = desktop.IndexOf(":");
                if (index != -1)
                {
                    // This strips a label prefix up to the first colon, so "Desktop: Admin"
                    // becomes "Admin". When the colon is the last character, the whole text is
                    // trimmed and kept as it is.
                    desktop = (desktop.Length > index + 1) ? desktop.Substring(index + 1).Trim() : desktop.Trim();
                }
                var audit = notification.Audit;
                index = audit.IndexOf(":");
                if (index != -1)
                {
                    audit = (audit.Length > index + 1) ? audit.Substring(index + 1).Trim() : audit.Trim();
                }

                // Due to notification's "changed" event is only fired in UI dispatcher, need to detect
                // each time whether the value is same to avoid powershell ultility get raw ui load value.
                if (desktop.Equals(tattoVal.DesktopName, StringComparison.OrdinalIgnoreCase)
                    && (notification.HideAudit != tattoVal.HideAudit || !string.Equals(audit, tattoVal.Audit)))
                {
                    notification.HideAudit = tattoVal.HideAudit;
                    notification.Audit = tattoVal.Audit;
                }
            }
        }

        /// <summary>
        /// Display feedback notification UI
        /// </summary>
        public void DisplayFeedbackNotificationUI()
        {
            try
            {             
                TattoValues values;
                SetTattoValues(out values);

                var wnd = m_hostPopup.Child as WPFNotification;
                // The cast gives null if the child was replaced; the resulting exception is logged
                // by the catch below.
                wnd.DesktopName = values.DesktopName;
                wnd.LocalRole = values.LocalRole;
                wnd.NetworkRole = values.NetworkRole;
                wnd.HideAudit = values.HideAudit;
                wnd.Audit = values.Audit;
                wnd.Show(false);
            }
            catch (Exception ex)
            {
                Log.Error("Fail to launch WPF notification: {0}", ex);
            }
        }

        /// <summary>
        /// Display offline passcode notification UI
        /// </summary>
        public void DisplayOfflineNotificationUI()
        {
            try
            {
                // Get the settings from agent side
                if (!AgentSettings.EnableOfflinePasscode)
                {
                    Log.Verbose("Offline passcode configuration is disabled.");
                    return;
                }
                if (!AgentSettings.EnableOfflinePasscodeNotification)
                {
                    Log.Verbose("Offline Passcode notification is disabled.");
                    return;
                }
                string text = AgentSettings.OfflinePasscodeNotificationText;
              
                // Create offline panel
                m_offlinePopup.IsOpen = false;
                m_offlinePopup.Child.RaiseEvent(new RoutedEventArgs(OfflineNotification.OpenEvent));
                var wnd = m_offlinePopup.Child as OfflineNotification;
                wnd.Title = "Setup Zalmevik Offline MFA Profile";
                wnd.Description = (!string.IsNullOrEmpty(text)) ?
                    text:
                    "You are required to setup the offline multi-factor authentication on this computer when the computer is offline.";
                wnd.ExtraDescription = "You can also select \"Setup Offline MFA Profile\" from the Zalmevik notification icon menu.";
                // With RemoveOnClosed the stacker forgets this popup after it closes. The host
                // popup is appended as Persistent and stays stacked.
                m_balloonStacker.Append(m_offlinePopup, BalloonStacker.Mode.RemoveOnClosed);
                m_offlinePopup.IsOpen = true;
            }
            catch (Exception ex)
            {
                Log.Error("Fail to launch Offline notification: {0}", ex);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="desktopName">User desktop name</param>
        /// <param name="model">Notify icon model</param>
        public TrayContext(string desktopName, NotifyIconModel model)
        {
            // The OR adds TLS 1.0, 1.1 and 1.2 to the protocols already enabled without removing
            // any.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls
                                                | System.Net.SecurityProtocolType.Tls11
                                                | System.Net.SecurityProtocolType.Tls12;
            // initialize a screensaver detector to detect screen saver state change
            // Setup the detector to notify us about screen state changes every 500 milliseconds:
            m_screensaverDetector = new ScreensaverDetector(500);
            // The detector polls every 500 ms and raises this handler only on a state change.
            m_screensaverDetector.OnStateChanged += this.ScreenSaverStateChanged;

            // initialize a balloon stacker coordinator
            m_balloonStacker = new BalloonStacker();

            m_context = new WindowsFormsSynchronizationContext();

            bool desktopTattooShouldRemain = Desktop.DesktopTattooShouldRemain();

            // initailze the Wpf container
            m_hostPopup = new Popup
            {
                AllowsTransparency = true,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Child = new WPFNotification()
            };
            (m_hostPopup.Child as WPFNotification).IsPersistent = desktopTattooShouldRemain;
            m_balloonStacker.Append(m_hostPopup, BalloonStacker.Mode.Persistent);

            m_offlinePopup = new Popup
            {
                AllowsTransparency = true,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Child = new OfflineNotification()
            };

            bool allowOffline, offlineSetup;
            DateTime? lastSync;
            bool cacheIsTooOld;
            bool forceOfflineSetup;

            // Get offline info
            try
            {
                Client.GetMfaOfflineInfo(out allowOffline, out offlineSetup, out lastSync, out cacheIsTooOld, out forceOfflineSetup);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get MFA offline info: {0}", ex);
                // These fallbacks leave cacheIsTooOld true, so allowOfflineForMenu is false: a
                // failed query hides the offline menu and suppresses the setup prompt.
                allowOffline = false;
                offlineSetup = false;
                lastSync = null;
                cacheIsTooOld = true;
                forceOfflineSetup = false;
            }
            
            // Only display the Setup offline MFA Profile menu for local desktop 
            // Do not display the menu when offline feature is disbled or cache is too old.
            bool allowOfflineForMenu = (allowOffline && !cacheIsTooOld && AgentSettings.IdentityPlatformEnabled);
            
            // Initialize the context menu trip and add the menu items.
            var isDefaultDesktop = Desktop.IsDefaultDesktop(desktopName);
            m_contextMenuStrip = new TrayContextMenuStrip(this, model, desktopName, isDefaultDesktop);
            m_view = new NotifyIconView(model, m_balloonStacker, m_contextMenuStrip, desktopName);
            m_view.MouseLeftClicked += OnIconLeftClicked;

            model.AllowOfflineSetup = allowOfflineForMenu;
            // make sure acess to NotifyIcon must be in this thread(WinformsSynchronizationContext), it might throw unexpected InvalidOpertion
            m_context.Post(obj => m_view.Refresh(), null);

            // Update the association between the DZ and NW
            PerformGetZoneJoinValue();
            
            // Show notification when offline information is out-dated
            // Default desktop will display the notification only.
            if (isDefaultDesktop && allowOfflineForMenu && !offlineSetup && !forceOfflineSetup)
            {
                SendOrPostCallback showdlg = obj => DisplayOfflineNotificationUI();
                m_context.Post(showdlg, null);
            }

            // subscribe to desktop switching events as
            // 1. updating desktop name in notification window as user navigates through the desktops.
            // 2. diplaying the notification window as user switches between the desktops.
            SubscribeNotification();

            if (desktopTattooShouldRemain)
            {
                // Periodic audit polling only runs when the tattoo stays on screen. A transient
                // tattoo is refreshed each time it is shown.
                m_auditStateTimer = new Timer(CheckAuditState);
                m_auditStateTimer.Change(AgentSettings.AuditCheckInterval, Utilities.TimeSpanInfinite);
            }

            // if the agent is automatic desktop, then launch it
            if (isDefaultDesktop && Desktop.IsPrivilegeDesktopSupported())
            {
                if (Environment.OSVersion.Version.Major == 10)
                {
                    // Win10 semtimes has display problem on the automatic desktop, it might related to starting the dzdesktop
                    // immediately without the delay. If we delay more than 5 seconds, the dskapp is very likely to crash 
                    Log.Verbose("Need timeout at start before launching automatic desktop for Windows 10.");
                    // This sleep blocks the constructor, and so the tray thread, for the
                    // configured delay before the automatic desktop is created.
                    Thread.Sleep(DesktopSettings.AutoDesktopDelay);
                }
                DesktopHelper.CreateDesktop(m_contextMenuStrip, true);
            }

            ThreadExit += HandleThreadExit;
            // SystemEvents.SessionSwitch is a static event, so HandleThreadExit removes this
            // handler again; otherwise the instance would stay referenced after the tray exits.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(HandleSessionSwitch);
        }

        /// <summary>
        /// Update the tray icon to enable allow setup offline profile.
        /// </summary>
        private void UpdateTrayStripForAllowSetupOffline()
        {
            // The menu strip is the lock object shared with MachineLocked, so the flag test and
            // the clearing of the flag happen as one step against a concurrent lock event.
            lock (m_contextMenuStrip)
            {
                // m_isLocked is set on lock or disconnect and is cleared here only when the
                // identity platform is enabled. Until then, every unlock or connect tries the
                // refresh again.
                if (m_isLocked)
                {
                    // Need to check whether update is needed.
                    if(AgentSettings.IdentityPlatformEnabled)
                    {
                        bool allowOffline, offlineSetup;
                        DateTime? lastSync;
                        bool cacheIsTooOld, forceOfflineSetup;
                        try
                        {
                            Client.GetMfaOfflineInfo(out allowOffline, out offlineSetup, out lastSync, out cacheIsTooOld, out forceOfflineSetup);
                        }
                        catch(Exception ex)
                        {
                            Log.Error("Failed to get MFA offline info: {0}", ex);
                            allowOffline = false;
                            offlineSetup = false;
                            lastSync = null;
                            cacheIsTooOld= true;
                            forceOfflineSetup = false;
                        }
                        bool allowSetupOffline = allowOffline && !cacheIsTooOld && AgentSettings.IdentityPlatformEnabled;
                        // The model is assigned only on a change, which avoids needless menu
                        // refreshes.
                        if (allowSetupOffline != m_view.Model.AllowOfflineSetup)
                        {
                            Log.Verbose("Update Allow Offline Configuration to {0}", allowSetupOffline);
                            m_view.Model.AllowOfflineSetup = allowSetupOffline;
                        }
                        m_isLocked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mark the machine locked
        /// </summary>
        private void MachineLocked()
        {
            lock (m_contextMenuStrip)
            {
                m_isLocked = true;
            }
        }

        private void HandleSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch(e.Reason)
            {
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                case SessionSwitchReason.SessionUnlock:
                    UpdateTrayStripForAllowSetupOffline();
                    break;
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                case SessionSwitchReason.SessionLock:
                    MachineLocked();
                    break;
                default:
                    // Other reasons, such as logon or logoff, leave the lock state unchanged.
                    return;
            }
        }

        private void CheckAuditState(object state)
        {
            try
            {
                TattoValues values;
                SetTattoValues(out values);
                UpdateAuditNotification(values);
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to check audit state. {0}", ex);
            }
            finally
            {
                // The timer is one-shot and is re-armed in finally, so a failed check never stops
                // polling. The next check is only scheduled after this one has finished, so
                // callbacks never overlap.
                m_auditStateTimer.Change(AgentSettings.AuditCheckInterval, Utilities.TimeSpanInfinite);
            }
        }

        /// <summary>
        /// Perfrom menu item "Setup offline profile"
        /// </summary>
        public void PerformOfflineProfileSetup()
        {
            try
            {
                m_offlinePopup.IsOpen = false;

                // Show the profile setup wizard
                using (var wizard = new Wizard())
                {
                    wizard.ShowWizardDialog();
                }
            }
            catch (ZalmevikException ex)
            {
                MessageBox.ShowError(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show offline profile wizard: {0}", ex);
            }
        }

        /// <summary>
        /// Perfrom menu item "Clear grace period cache"
        /// </summary>
        /// <param name="mfa">MFA grace period</param>
        /// <param name="windowsAuth">Elevation grace period</param>
        public void PerformClearGracePeriod(bool mfa, bool windowsAuth)
        {
            // Clear the run as role grace period settings
            try
            {
                Client.ClearRunAsRoleGracePeriodCache(mfa, windowsAuth);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to clear run as role grace period: {0}", ex);
            }

            // Clear the securit questions identityVaulted grace period settings
            if (windowsAuth)
            {
                try
                {
                    Client.ClearRunWithVaultedAccountGracePeriodCache();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to clear with vaulted account grace period: {0}", ex);
                }
            }          
        }

        /// <summary>
        /// Perfrom troubleshooting
        /// </summary>
        /// <param name="toolName">Different troubleshooting tool name</param>
        public void PerformTroubleshooting(string toolName)
        {
            string argument = string.Empty;
            // The match is an exact, culture-neutral string comparison against the localized menu
            // text.
            if (toolName == Resources.MenuTroubleshootingIdentityPlatform)
            {
                argument = "/troubleshootingcip";
            }
            else if (toolName == Resources.MenuTroubleshootingPrivilegeElevation)
            {
                argument = "/troubleshootingzone";
            }
            else if (toolName == Resources.MenuTroubleshootingAuditMonitoring)
            {
                argument = "/troubleshootingaudit";
            }

            // When toolName matches none of the menu texts, the argument stays empty and the
            // config tool starts with no arguments.
            LaunchProgram("Zalmevik.DirectAuthorize.Agent.Config.exe", argument);
        }

        /// <summary>
        /// Launch a program with argument
        /// </summary>
        /// <param name="program">Executable program name</param>
        /// <param name="argument">Argument of the program</param>
        /// <returns>Return true if the program is started</returns>
        private bool LaunchProgram(string program, string argument)
        {
            string fileName = string.Empty;
            try
            {
                string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                fileName = Path.Combine(assemblyFolder, program);

                if (string.IsNullOrEmpty(argument))
                {
                    System.Diagnostics.Process.Start(fileName);
                }
                else
                {
                    System.Diagnostics.Process.Start(fileName, argument);
                }
                return true;
            }
            catch (Win32Exception exWin32)
            {
                // If UAC cannot pass, absolutely it cannot be launched. We need explain message and return to the caller gracefully.
                // From MSDN about native error code 1223(ERROR_CANCELLED): https://msdn.microsoft.com/en-us/library/windows/desktop/ms681382(v=vs.85).aspx
                //     The operation was canceled by the user.
                //     An antivirus program may cancel an operation that requires elevated access. For more information, see 
                //     User Account Control and Antivirus Software.
                if (exWin32.NativeErrorCode == 1223)
                {
                    Log.Trace("Launching program '{0}' with argument {1} is cancelled by user", fileName, argument.NoneIfNullOrEmpty());
                }
                else
                {
                    MessageBox.ShowError(string.Format("The program {0} cannot start. {1}.", fileName, exWin32.Message));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to launch program '{0}' with argument {1} : {2}", fileName, argument.NoneIfNullOrEmpty(), ex);
            }
            return false;
        }
      
        /// <summary>
        /// Perform get zone to network join value
        /// </summary>
        private void PerformGetZoneJoinValue()
        {
            bool isJoined;
            bool agentStateIsReady;
            Client.GetAgentState(out isJoined, out agentStateIsReady);

            if (!agentStateIsReady)
            {
                // The backoff starts at RETRY_GETTING_AGENT_INTERVAL seconds and is reset below
                // after a ready state, so a later not-ready state starts again from the shortest
                // interval.
                TimeSpan period = m_agentStateBackoff.Next();
                Log.Verbose("The dzagent state is not ready. need to retry later with interval {0}.", period);

                // get the join infomation after an interval.
                var timer = new Timer(obj =>
                {
                    // Each retry creates a new one-shot timer and disposes its own timer once the
                    // callback returns, so only the newest pending retry timer is alive. Retries
                    // go on with growing intervals until the agent reports ready.
                    PerformGetZoneJoinValue(); // this is recursive calling function, each level create another timer, and the only one survive.
                    ((Timer)obj).Dispose();
                });

                timer.Change(period, Utilities.TimeSpanInfinite);
                return;
            }
            Log.Verbose("The zone join = {0}", isJoined);

            m_agentStateBackoff.Reset();

            SendOrPostCallback updateJoin = state => OnZoneJoinChanged(isJoined);
            // This method runs on the constructor thread or on a thread-pool timer thread, so the
            // model update is posted to the Windows Forms context.
            m_context.Post(updateJoin, null);
        }

        private void OnZoneJoinChanged(bool isZoneJoined)
        {
            m_view.Model.IsZoneJoin = isZoneJoined;
            if (isZoneJoined)
            {
                // Joining a zone shows the notification straight away. An unjoined state only
                // updates the model.
                DisplayFeedbackNotificationUI();
            }
        }

        /// <summary>
        /// Screen saver state changed callback
        /// </summary>
        /// <param name="state">Screen state</param>
        private void ScreenSaverStateChanged(ScreensaverDetector.ScreensaverState state)
        {
            bool screensaver = false;
            switch (state)
            {
                case ScreensaverDetector.ScreensaverState.Running:
                    screensaver = true;
                    break;
                default:
                    break;
            }
            // Every state other than Running, including unknown ones, is reported as not running.
            Client.UpdateScreensaverStatus(screensaver);
        }

        /// <summary>
        /// When NotifyIcon is left clicked.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="evt">Event argument</param>
        private void OnIconLeftClicked(object sender, EventArgs evt)
        {
            // A persistent tattoo is already on screen, so a click shows the notification only
            // when it is transient and the zone is joined.
            if (!(m_hostPopup.Child as WPFNotification).IsPersistent
                        && (m_view.Model.IsZoneJoin))
            {
                DisplayFeedbackNotificationUI();
            }
        }

        /// <summary>
        /// Handle the exit of dztray.exe during console session.
        /// </summary>
        private void HandleThreadExit(object sender, EventArgs eventArgs)
        {
            // Make the notify icon invisible before exit the apllication. 
            // Avoid leaving ghost icons there
            m_view.Visible = false;

            // unsubscribe the grandchild events
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(HandleSessionSwitch);
        }
    }
}
