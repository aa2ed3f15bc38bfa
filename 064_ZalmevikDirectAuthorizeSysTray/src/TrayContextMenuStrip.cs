using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.SysTray.Properties;
using AgentClient = Zalmevik.DirectAuthorize.Agent.Client.Client;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// The notification icon's menu: the Authorization Center, refreshing the authorization
    /// information, role desktops (new, switch, close), the offline MFA profile, clearing the
    /// re-authentication grace periods and the troubleshooting tools. The tray does the work.
    /// </summary>
    public class TrayContextMenuStrip : ContextMenuStrip
    {
        private const string AuthCenterExe = "Zalmevik.DirectAuthorize.Auth.Center.exe";

        private readonly IContextMeunAction m_action;
        private readonly NotifyIconModel m_model;
        private readonly string m_desktopName;
        private readonly ToolStripMenuItem m_desktopsItem;
        private readonly ToolStripMenuItem m_offlineItem;

        public TrayContextMenuStrip(IContextMeunAction action, NotifyIconModel model, string desktopName, bool isDefaultDesktop)
        {
            m_action = action;
            m_model = model;
            m_desktopName = desktopName;

            Items.Add(new ToolStripMenuItem(Resources.MenuOpenAuthCenter, null, (s, e) => OpenAuthCenter()));
            Items.Add(new ToolStripMenuItem(Resources.MenuRefreshAuthInfo, null, (s, e) => RefreshAuthInfo()));

            if (Desktop.IsPrivilegeDesktopSupported())
            {
                Items.Add(new ToolStripSeparator());
                m_desktopsItem = new ToolStripMenuItem(Resources.MenuOpenDesktop);
                m_desktopsItem.DropDownOpening += (s, e) => FillDesktops();
                m_desktopsItem.DropDownItems.Add(new ToolStripMenuItem("...")); // replaced when opened
                Items.Add(m_desktopsItem);
                if (!isDefaultDesktop)
                {
                    Items.Add(new ToolStripMenuItem(Resources.MenuCloseDesktop, null, (s, e) => DesktopHelper.CloseDesktop(this, m_desktopName)));
                }
            }

            Items.Add(new ToolStripSeparator());
            m_offlineItem = new ToolStripMenuItem(Resources.MenuOfflineProfile, null, (s, e) => m_action.PerformOfflineProfileSetup());
            Items.Add(m_offlineItem);

            var gracePeriod = new ToolStripMenuItem(Resources.MenuClearGracePeriod);
            gracePeriod.DropDownItems.Add(new ToolStripMenuItem(Resources.MenuClearGracePeriodMFA, null, (s, e) => m_action.PerformClearGracePeriod(true, false)));
            gracePeriod.DropDownItems.Add(new ToolStripMenuItem(Resources.MenuClearGracePeriodWindowsAuth, null, (s, e) => m_action.PerformClearGracePeriod(false, true)));
            Items.Add(gracePeriod);

            var troubleshooting = new ToolStripMenuItem(Resources.MenuTroubleshootingMainMenu);
            foreach (var tool in new[] { Resources.MenuTroubleshootingIdentityPlatform, Resources.MenuTroubleshootingPrivilegeElevation, Resources.MenuTroubleshootingAuditMonitoring })
            {
                string toolName = tool;
                troubleshooting.DropDownItems.Add(new ToolStripMenuItem(toolName, null, (s, e) => m_action.PerformTroubleshooting(toolName)));
            }
            Items.Add(troubleshooting);

            m_model.PropertyChanged += (s, e) => UpdateItems();
            UpdateItems();
        }

        private void UpdateItems()
        {
            m_offlineItem.Visible = m_model.AllowOfflineSetup;
        }

        /// <summary>
        /// "New desktop..." and the other desktops of this session, to switch to.
        /// </summary>
        private void FillDesktops()
        {
            m_desktopsItem.DropDownItems.Clear();
            m_desktopsItem.DropDownItems.Add(new ToolStripMenuItem(Resources.MenuOpenDesktop + "...", null, (s, e) => DesktopHelper.CreateDesktop(this)));
            var names = Desktops.GetDesktopNames();
            if (names.Count > 1)
            {
                m_desktopsItem.DropDownItems.Add(new ToolStripSeparator());
            }
            foreach (var name in names)
            {
                string target = name;
                var item = new ToolStripMenuItem(target, null, (s, e) => DesktopHelper.SwitchDesktop(target, this));
                item.Checked = string.Equals(target, m_desktopName, StringComparison.OrdinalIgnoreCase);
                item.Enabled = !item.Checked;
                m_desktopsItem.DropDownItems.Add(item);
            }
        }

        private void OpenAuthCenter()
        {
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AuthCenterExe);
            try
            {
                Process.Start(fileName);
            }
            catch (Win32Exception ex)
            {
                Log.Error("Failed to start {0}: {1}", fileName, ex);
                MessageBox.ShowError(ex.Message);
            }
        }

        private void RefreshAuthInfo()
        {
            try
            {
                AgentClient.RefreshCache();
                MessageBox.ShowInformation(Resources.RefreshAuthInfoSuccess);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to refresh the authorization information: {0}", ex);
                MessageBox.ShowError(SafeFormat.Format(Resources.RefreshAuthInfoFailed, ex.Message));
            }
        }
    }
}
