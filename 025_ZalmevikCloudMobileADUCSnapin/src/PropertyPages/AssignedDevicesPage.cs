/*
 * Shows the devices linked to a directory user on a property page and runs device commands on the
 * rows the user selects. LoadData starts a LoadComputersThread, and its status callbacks clear the
 * list, add rows and change the wait cursor. Every selection change rebuilds m_menuItems through
 * DeviceMenu.GetMenuItems. The buttons' states, the command handlers and the context menu all read
 * that shared list. DisposeResources stops the worker if it is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectControl.Util;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    public partial class AssignedDevicesPage : Zalmevik.Garratia.Windows.PropertyPage.PropertyPage
    {
        /// <summary>
        /// Command tree for the current selection, rebuilt by EnableButtons. It stays null until
        /// EnableButtons first runs, and AllowCommand treats null as "no command allowed".
        /// </summary>
        private IList<ContextMenuItem> m_menuItems;

        /// <summary>
        /// STOP_LOAD_COMPUTERS_TIMEOUT
        /// </summary>
        private const int STOP_LOAD_COMPUTERS_TIMEOUT = 10000;
        /// <summary>
        /// Created anew by each LoadData call. DisposeResources terminates it with
        /// STOP_LOAD_COMPUTERS_TIMEOUT if it has not finished.
        /// </summary>
        private LoadComputersThread m_loadComputersThread;
        private readonly string m_userADsPath;
        /// <summary>
        /// Set only when the worker reports Complete. Handlers set UseWaitCursor to its negation,
        /// so the page keeps its wait cursor while the load is still running.
        /// </summary>
        private bool m_hasLoaded;

        /// <summary>
        /// Compared ordinally and case-insensitively, so "User" or "INETORGPERSON" also qualify.
        /// </summary>
        private static readonly string[] OBJECTCLASSES = { "user", "inetOrgPerson" };

        /// <summary>
        /// Returns null for any other object class, so no page is offered. The entry is bound
        /// through the specified DC and its cache is refreshed before the page is built; an
        /// exception from that lookup propagates and no page is created.
        /// </summary>
        public static AssignedDevicesPage CreatePage(string adsPath, string objectClass)
        {
            if (!OBJECTCLASSES.Contains(objectClass, StringComparer.OrdinalIgnoreCase))
            {
                return null;
            }

            using (var de = ADHelper.GetDirectoryEntryFromSpecifiedDC(adsPath))
            {
                de.RefreshCache();
                return new AssignedDevicesPage(adsPath);
            };
        }
        /// <summary>
        /// Passes the entry's path and schema class name to the string overload.
        /// </summary>
        public static AssignedDevicesPage CreatePage(DirectoryEntry de)
        {
            return CreatePage(de.Path, de.SchemaClassName);
        }

        /// <summary>
        /// Private, so pages come only from CreatePage after the class check. Loading does not
        /// start here; it waits for LoadData.
        /// </summary>
        private AssignedDevicesPage(string userADsPath)
        {
            InitializeComponent();
            m_userADsPath = userADsPath;
        }

        /// <summary>
        /// The listener is registered before Start so that the callback is already attached when
        /// the worker reports its first status.
        /// </summary>
        protected override bool LoadData()
        {
            m_loadComputersThread = new LoadComputersThread(m_userADsPath);
            this.m_loadComputersThread.Listeners.Add(this, UpdateCallBack);
            this.m_loadComputersThread.Start();
            return base.LoadData();
        }
        protected override bool DisposeResources()
        {
            // The null check covers a page that is disposed before LoadData ever ran.
            if (m_loadComputersThread != null && !this.m_loadComputersThread.IsTerminated())
            {
                this.m_loadComputersThread.Terminate(STOP_LOAD_COMPUTERS_TIMEOUT);
            }
            return base.DisposeResources();
        }

        /// <summary>
        /// Each button is enabled only when a command of its type is enabled somewhere in the menu
        /// tree. Wipe and lock also accept the OSX variants. Remove-profile and unenroll share one
        /// panel cell, so exactly one of the two is visible at a time.
        /// </summary>
        private void EnableButtons()
        {
            // Lazy query; each row's Tag holds the Computer that UpdateCallBack stored for it.
            var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
            m_menuItems = DeviceMenu.GetMenuItems(computers, this, true);
            m_pingButton.Enabled = AllowCommand(m_menuItems, typeof(Ping));
            m_removeProfileButton.Visible = AllowCommand(m_menuItems, typeof(RemoveProfile));
            m_remoteWipeButton.Enabled = AllowCommand(m_menuItems, typeof(RemoteWipe)) || AllowCommand(m_menuItems, typeof(OSXRemoteWipe));
            m_lockButton.Enabled = AllowCommand(m_menuItems, typeof(RemoteLock)) || AllowCommand(m_menuItems, typeof(OSXRemoteLock));
            m_removePinButton.Enabled = AllowCommand(m_menuItems, typeof(RemoteUnlock));
            m_updatePolicyButton.Enabled = AllowCommand(m_menuItems, typeof(CheckAndUpdatePolicy));
            m_reinstallProfilesButton.Enabled = AllowCommand(m_menuItems, typeof(ReinstallProfile));
            m_propertiesButton.Enabled = AllowCommand(m_menuItems, typeof(Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem.PropertyPage));
            m_unenrollButton.Visible = !m_removeProfileButton.Visible;
            m_unenrollButton.Enabled = AllowCommand(m_menuItems, typeof(Unenroll));
        }

        /// <summary>
        /// Depth-first search of the tree for an enabled item whose exact runtime type equals the
        /// given type. A disabled item is skipped together with its subitems. For example, an
        /// enabled RemoteLock that sits under a disabled parent yields false.
        /// </summary>
        private bool AllowCommand(IList<ContextMenuItem> menuItems, Type type)
        {
            if (menuItems == null)
            {
                return false;
            }
            foreach (var i in menuItems)
            {
                if (!i.IsEnabled)
                {
                    continue;
                }
                
                if (i.GetType() == type)
                {
                    return true;
                }
                if (AllowCommand(i.SubItems, type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reacts to the worker's status reports, all of which are handled on this page.
        /// </summary>
        private void UpdateCallBack(WorkerThreadStatusCode status)
        {
            switch (status)
            {
                case WorkerThreadStatusCode.Starting:
                    // Buttons are refreshed before the list is cleared, then the wait cursor is
                    // shown for the duration of the load.
                    this.EnableButtons();
                    UseWaitCursor = true;
                    m_computerListView.Items.Clear();
                    break;
                case WorkerThreadStatusCode.Loading:
                    {
                        Computer c;
                        // Drains every computer queued since the previous Loading report. Image
                        // index 0 or 1 picks the enabled or disabled computer icon, and the
                        // Computer object goes into Tag for the handlers.
                        while (m_loadComputersThread.Data.Get(out c))
                        {
                            var item = new ListViewItem(c.Name, c.Enabled ? 0 : 1);
                            item.SubItems.Add(c.DeviceType);
                            item.SubItems.Add(c.OSFullName);
                            item.Tag = c;
                            m_computerListView.Items.Add(item);
                        }
                    }
                    break;
                case WorkerThreadStatusCode.Complete:
                    m_hasLoaded = true;
                    UseWaitCursor = false;
                    break;
                // Shows the worker's last error. UseWaitCursor is not changed here and m_hasLoaded
                // stays false.
                case WorkerThreadStatusCode.Exception:
                    if (m_loadComputersThread != null)
                    {
                        Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(m_loadComputersThread.Status.LastError);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Like the other command handlers, it shows a wait cursor only for the duration of the
        /// call, then restores the page-level cursor from m_hasLoaded.
        /// </summary>
        private void UnenrollButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                DeviceMenu.InvokeUnenroll(computers);
            }
            UseWaitCursor = !m_hasLoaded;
        }

        private void RemoveProfileButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                DeviceMenu.InvokeRemoveProfile(computers);
            }
            UseWaitCursor = !m_hasLoaded;
        }

        private void RemoteWipeButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                // Both checks run independently, so if the menu allows both the standard and the
                // OSX wipe, both are invoked on the same selection.
                if (AllowCommand(m_menuItems, typeof(RemoteWipe)))
                {
                    DeviceMenu.InvokeRemoteWipe(computers);
                }
                if (AllowCommand(m_menuItems, typeof(OSXRemoteWipe)))
                {
                    DeviceMenu.InvokeOSXRemoteWipe(computers);
                }
            }
            UseWaitCursor = !m_hasLoaded;

        }

        private void LockButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                // Same pattern as wipe: the standard and OSX lock commands may both be invoked.
                if (AllowCommand(m_menuItems, typeof(RemoteLock)))
                {
                    DeviceMenu.InvokeRemoteLock(computers);
                }
                if (AllowCommand(m_menuItems, typeof(OSXRemoteLock)))
                {
                    DeviceMenu.InvokeOSXRemoteLock(computers);
                }
            }
            UseWaitCursor = !m_hasLoaded;
        }

        private void RemovePinButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                DeviceMenu.InvokeRemoteUnlock(computers);
            }
            UseWaitCursor = !m_hasLoaded;
        }

        private void UpdatePolicyButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                DeviceMenu.InvokeCheckAndUpdatePolicy(computers);
            }
            UseWaitCursor = !m_hasLoaded;
        }

        private void ReinstallProfilesButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                DeviceMenu.InvokeReinstallProfiles(computers);
            }
            UseWaitCursor = !m_hasLoaded;
        }

        /// <summary>
        /// Also wired to double-click activation of a list row. It acts only when exactly one row
        /// is selected.
        /// </summary>
        private void PropertiesButton_Click(object sender, EventArgs e)
        {
            if (m_computerListView.SelectedItems.Count != 1)
            {
                return;
            }
            DeviceMenu.ShowProperties((Computer)m_computerListView.SelectedItems[0].Tag, this);
        }

        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
            // The menu opens only when at least one row is selected and every selected device
            // reports IsiOS; otherwise opening is cancelled.
            if (computers.Count() <= 0 || !computers.All(c => c.IsiOS))
            {
                e.Cancel = true;
                return;
            }
            // Rebuilt on each opening from m_menuItems, replacing the placeholder item added at
            // design time.
            m_contextMenu.Items.Clear();
            foreach (var menuItem in m_menuItems)
            {
                m_contextMenu.Items.Add(GetToolStripItem(menuItem));
            }
        }

        /// <summary>
        /// Mirrors a ContextMenuItem recursively into menu items that carry its enabled state. Only
        /// leaf items get a click handler, so clicking a parent just opens its submenu.
        /// </summary>
        private ToolStripMenuItem GetToolStripItem(ContextMenuItem item)
        {
            var toolStripMenuItem = new ToolStripMenuItem(item.Name) {Enabled = item.IsEnabled};
            if (!item.SubItems.Any())
            {
                toolStripMenuItem.Click += (o, args) => this.OnMenuStripClick(item);
            }

            foreach (var c in item.SubItems)
            {
                toolStripMenuItem.DropDownItems.Add(GetToolStripItem(c));
            }

            return toolStripMenuItem;
        }

        /// <summary>
        /// Runs the chosen command under a wait cursor, then restores the page-level cursor.
        /// </summary>
        private void OnMenuStripClick(ContextMenuItem menuItem)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                menuItem.Invoke();
            }
            UseWaitCursor = !m_hasLoaded;
        }

        /// <summary>
        /// Keeps button states and m_menuItems in step with the current selection.
        /// </summary>
        private void ComputerListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        /// <summary>
        /// Sends a ping to the selected devices; the button is enabled only when the menu tree
        /// allows Ping.
        /// </summary>
        private void m_pingButton_Click(object sender, EventArgs e)
        {
            using (var c = new CursorSwitch(this, Cursors.WaitCursor))
            {
                var computers = m_computerListView.SelectedItems.OfType<ListViewItem>().Select(s => (Computer)s.Tag);
                DeviceMenu.InvokePing(computers);
            }
            UseWaitCursor = !m_hasLoaded;
        }
    }
}
