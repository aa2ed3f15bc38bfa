using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    /// <summary>
    /// Main form: the network adapters with their status. The context menu enables, disables and
    /// renames the selected adapter and opens its IPv4 or IPv6 properties; every change is written
    /// to the audit trail.
    /// </summary>
    public class NetworkManager : Form
    {
        private readonly NetworkManagerModel m_model;
        private IContainer components = null;
        private MenuStrip m_menu;
        private ToolStripMenuItem m_fileMenu;
        private ToolStripMenuItem m_exitMenuItem;
        private ToolStripMenuItem m_viewMenu;
        private ToolStripMenuItem m_refreshMenuItem;
        private ListView m_lvAdapters;
        private ImageList m_images;
        private ContextMenuStrip m_contextMenu;
        private ToolStripMenuItem m_enableMenuItem;
        private ToolStripMenuItem m_disableMenuItem;
        private ToolStripMenuItem m_renameMenuItem;
        private ToolStripMenuItem m_ipv4MenuItem;
        private ToolStripMenuItem m_ipv6MenuItem;
        private ToolStripMenuItem m_refreshContextMenuItem;
        private StatusStrip m_status;
        private ToolStripStatusLabel m_statusLabel;

        public NetworkManager()
        {
            InitializeComponent();
            Icon = Resources.ethernetManagement;

            var imageIndex = new Dictionary<Constants.NetworkImage, int>();
            AddImage(imageIndex, Constants.NetworkImage.EtherNet, Resources.ethernet);
            AddImage(imageIndex, Constants.NetworkImage.EhternetOffline, Resources.ethernetOffline);
            AddImage(imageIndex, Constants.NetworkImage.EthernetUnplugged, Resources.ethernet_unplugged);
            AddImage(imageIndex, Constants.NetworkImage.Wifi, Resources.wifi);
            AddImage(imageIndex, Constants.NetworkImage.WifiOffline, Resources.wifiOffine);
            AddImage(imageIndex, Constants.NetworkImage.WifiDisconnected, Resources.wifi_notconnected);

            m_model = new NetworkManagerModel(m_lvAdapters, imageIndex);
            m_model.RefreshStart += ModelRefreshStart;
            m_model.RefreshEnd += ModelRefreshEnd;
            m_model.MenusUpdated += ModelMenusUpdated;
            ModelMenusUpdated(this, EventArgs.Empty);
        }

        private void AddImage(Dictionary<Constants.NetworkImage, int> imageIndex, Constants.NetworkImage key, Icon icon)
        {
            imageIndex[key] = m_images.Images.Count;
            m_images.Images.Add(icon);
        }

        #region Model events

        private void ModelRefreshStart(object sender, EventArgs e)
        {
            UseWaitCursor = true;
            m_statusLabel.Text = "Refreshing...";
        }

        private void ModelRefreshEnd(object sender, RunWorkerCompletedEventArgs e)
        {
            UseWaitCursor = false;
            m_statusLabel.Text = string.Format("{0} items", m_lvAdapters.Items.Count);
        }

        private void ModelMenusUpdated(object sender, EventArgs e)
        {
            m_enableMenuItem.Visible = m_model.ShowEnableContextMenuItem;
            m_disableMenuItem.Visible = m_model.ShowDisableContextMenuItem;
            m_renameMenuItem.Visible = m_model.ShowRenameContextMenuItem;
            m_ipv4MenuItem.Visible = m_model.ShowIpv4PropertiesContextMenuItem;
            m_ipv6MenuItem.Visible = m_model.ShowIpv6PropertiesContextMenuItem;
        }

        #endregion

        #region UI events

        private void NetworkManager_Load(object sender, EventArgs e)
        {
            RunRefresh(m_model.FormLoaded);
        }

        private void NetworkManager_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RunRefresh(m_model.F5Clicked);
                e.Handled = true;
            }
        }

        private void m_refreshMenuItem_Click(object sender, EventArgs e)
        {
            RunRefresh(m_model.RefreshMenuClicked);
        }

        private void m_refreshContextMenuItem_Click(object sender, EventArgs e)
        {
            RunRefresh(m_model.RefreshContextMenuClicked);
        }

        /// <summary>
        /// A refresh that cannot start (WMI not running) is shown to the user.
        /// </summary>
        private void RunRefresh(Action refresh)
        {
            try
            {
                refresh();
            }
            catch (ApplicationException ex)
            {
                m_statusLabel.Text = string.Empty;
                MessageBox.ShowWarning(this, ex.Message);
            }
        }

        private void m_exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void m_enableMenuItem_Click(object sender, EventArgs e)
        {
            ChangeAdapter(m_model.Enable, Resources.WarningCannotEnable, true);
        }

        private void m_disableMenuItem_Click(object sender, EventArgs e)
        {
            ChangeAdapter(m_model.Disable, Resources.WarningCannotDisable, true);
        }

        private void m_renameMenuItem_Click(object sender, EventArgs e)
        {
            if (m_lvAdapters.SelectedItems.Count > 0)
                m_lvAdapters.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// The new name is taken by the adapter; the edit is cancelled when it is refused, and the
        /// list shows the adapter's name again after the refresh.
        /// </summary>
        private void m_lvAdapters_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            e.CancelEdit = true;
            if (e.Label == null)
                return;
            string errorMessage = null;
            bool renamed = false;
            ChangeAdapter(() => renamed = m_model.Rename(e.Label, out errorMessage), Resources.WarningCannotRename, false);
            if (!renamed && errorMessage != null)
                MessageBox.ShowWarning(this, errorMessage);
        }

        private void m_ipv4MenuItem_Click(object sender, EventArgs e)
        {
            if (m_model.SelectedAdapter == null)
                return;
            using (var dlg = new IPv4Properties(m_model.SelectedAdapter))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
            RefreshSelectedAdapter(false);
        }

        private void m_ipv6MenuItem_Click(object sender, EventArgs e)
        {
            if (m_model.SelectedAdapter == null)
                return;
            using (var dlg = new IPv6Properties(m_model.SelectedAdapter))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
            RefreshSelectedAdapter(false);
        }

        private void m_contextMenu_Opening(object sender, CancelEventArgs e)
        {
            ModelMenusUpdated(sender, e);
        }

        #endregion

        /// <summary>
        /// Runs a change of the selected adapter, audits it, and shows the adapter again.
        /// </summary>
        private void ChangeAdapter(Action change, string failureFormat, bool isEnableDisable)
        {
            var adapter = m_model.SelectedAdapter;
            if (adapter == null)
                return;
            string name = adapter.Name;
            try
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    change();
                }
                Helplers.LogSuccessEvent(DzWrappersAuditTrail.OpTypeAdapter.Modify, name);
            }
            catch (Exception ex)
            {
                Log.Warning("Change of adapter '{0}' failed: {1}", name, ex);
                Helplers.LogFailureEvent(DzWrappersAuditTrail.OpTypeAdapter.Modify, name, ex.Message);
                MessageBox.ShowWarning(this, string.Format(failureFormat, ex.Message));
            }
            RefreshSelectedAdapter(isEnableDisable);
        }

        private void RefreshSelectedAdapter(bool isPerformEnableDisable)
        {
            try
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    m_model.RefreshSelectedAdapter(isPerformEnableDisable);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Refresh of the selected adapter failed: {0}", ex);
                MessageBox.ShowWarning(this, string.Format(Resources.WarningCannotRefreshAdapter, ex.Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_menu = new MenuStrip();
            this.m_fileMenu = new ToolStripMenuItem();
            this.m_exitMenuItem = new ToolStripMenuItem();
            this.m_viewMenu = new ToolStripMenuItem();
            this.m_refreshMenuItem = new ToolStripMenuItem();
            this.m_lvAdapters = new ListView();
            this.m_images = new ImageList(this.components);
            this.m_contextMenu = new ContextMenuStrip(this.components);
            this.m_enableMenuItem = new ToolStripMenuItem();
            this.m_disableMenuItem = new ToolStripMenuItem();
            this.m_renameMenuItem = new ToolStripMenuItem();
            this.m_ipv4MenuItem = new ToolStripMenuItem();
            this.m_ipv6MenuItem = new ToolStripMenuItem();
            this.m_refreshContextMenuItem = new ToolStripMenuItem();
            this.m_status = new StatusStrip();
            this.m_statusLabel = new ToolStripStatusLabel();
            this.m_menu.SuspendLayout();
            this.m_contextMenu.SuspendLayout();
            this.m_status.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_menu
            // 
            this.m_menu.Items.AddRange(new ToolStripItem[] { this.m_fileMenu, this.m_viewMenu });
            this.m_menu.Name = "m_menu";
            this.m_fileMenu.DropDownItems.AddRange(new ToolStripItem[] { this.m_exitMenuItem });
            this.m_fileMenu.Text = "&File";
            this.m_exitMenuItem.Text = "E&xit";
            this.m_exitMenuItem.Click += new EventHandler(this.m_exitMenuItem_Click);
            this.m_viewMenu.DropDownItems.AddRange(new ToolStripItem[] { this.m_refreshMenuItem });
            this.m_viewMenu.Text = "&View";
            this.m_refreshMenuItem.Text = "&Refresh";
            this.m_refreshMenuItem.ShortcutKeyDisplayString = "F5";
            this.m_refreshMenuItem.Click += new EventHandler(this.m_refreshMenuItem_Click);
            // 
            // m_images
            // 
            this.m_images.ColorDepth = ColorDepth.Depth32Bit;
            this.m_images.ImageSize = new Size(32, 32);
            // 
            // m_lvAdapters
            // 
            this.m_lvAdapters.ContextMenuStrip = this.m_contextMenu;
            this.m_lvAdapters.Dock = DockStyle.Fill;
            this.m_lvAdapters.LabelEdit = true;
            this.m_lvAdapters.MultiSelect = false;
            this.m_lvAdapters.Name = "m_lvAdapters";
            this.m_lvAdapters.SmallImageList = this.m_images;
            this.m_lvAdapters.LargeImageList = this.m_images;
            this.m_lvAdapters.TabIndex = 0;
            this.m_lvAdapters.AfterLabelEdit += new LabelEditEventHandler(this.m_lvAdapters_AfterLabelEdit);
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.Items.AddRange(new ToolStripItem[] {
                this.m_enableMenuItem, this.m_disableMenuItem, this.m_renameMenuItem, new ToolStripSeparator(),
                this.m_ipv4MenuItem, this.m_ipv6MenuItem, new ToolStripSeparator(), this.m_refreshContextMenuItem });
            this.m_contextMenu.Name = "m_contextMenu";
            this.m_contextMenu.Opening += new CancelEventHandler(this.m_contextMenu_Opening);
            this.m_enableMenuItem.Text = "&Enable";
            this.m_enableMenuItem.Click += new EventHandler(this.m_enableMenuItem_Click);
            this.m_disableMenuItem.Text = "&Disable";
            this.m_disableMenuItem.Click += new EventHandler(this.m_disableMenuItem_Click);
            this.m_renameMenuItem.Text = "Rena&me";
            this.m_renameMenuItem.Click += new EventHandler(this.m_renameMenuItem_Click);
            this.m_ipv4MenuItem.Text = "Internet Protocol Version &4 (TCP/IPv4) Properties";
            this.m_ipv4MenuItem.Click += new EventHandler(this.m_ipv4MenuItem_Click);
            this.m_ipv6MenuItem.Text = "Internet Protocol Version &6 (TCP/IPv6) Properties";
            this.m_ipv6MenuItem.Click += new EventHandler(this.m_ipv6MenuItem_Click);
            this.m_refreshContextMenuItem.Text = "&Refresh";
            this.m_refreshContextMenuItem.Click += new EventHandler(this.m_refreshContextMenuItem_Click);
            // 
            // m_status
            // 
            this.m_status.Items.AddRange(new ToolStripItem[] { this.m_statusLabel });
            this.m_status.Name = "m_status";
            // 
            // NetworkManager
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(640, 420);
            this.Controls.Add(this.m_lvAdapters);
            this.Controls.Add(this.m_status);
            this.Controls.Add(this.m_menu);
            this.KeyPreview = true;
            this.MainMenuStrip = this.m_menu;
            this.Name = "NetworkManager";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Zalmevik Network Manager";
            this.Load += new EventHandler(this.NetworkManager_Load);
            this.KeyDown += new KeyEventHandler(this.NetworkManager_KeyDown);
            this.m_menu.ResumeLayout(false);
            this.m_menu.PerformLayout();
            this.m_contextMenu.ResumeLayout(false);
            this.m_status.ResumeLayout(false);
            this.m_status.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
