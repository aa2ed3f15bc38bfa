/*
 * Lists audit stores loaded from a Connection and lets the user check which ones to enable for
 * reporting, and also lets the user pick the computer that will run the reporting engine. When the
 * page loads, LoadData starts LoadDataThread and adds a placeholder row. The thread reports each
 * store as a progress object. The progress handler turns each store into a row placed ahead of the
 * placeholder, and the placeholder goes away when loading ends. GetSelectedAuditStores and
 * ReportingEngine give the choices back to the wizard. ComputerPicker turns the picked computer
 * into a LANGROUP\account name by calling NetWkstaGetInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    public partial class SelectPublishersPage : WizardPage
    {
        /// <summary>
        /// Holds the running loader so that Dispose can release it; each LoadData call replaces it.
        /// </summary>
        private LoadDataThread m_thread = null;
        private Connection m_connection;

        /// <summary>
        /// Starts as SystemInfo.GetComputerAccountName() and is replaced only when a picker choice
        /// succeeds.
        /// </summary>
        private string m_reportingEngine;

        public SelectPublishersPage(Connection connection)
        {
            m_connection = connection;
            // Loading is tied to the Load event, so no worker starts until the page is first
            // loaded.
            this.Load += new System.EventHandler(SelectPublishersPage_Load);

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            m_lbl_ReportingEngineServerName.Text = SystemInfo.GetComputerAccountName();
            m_reportingEngine = SystemInfo.GetComputerAccountName();
        }

        void SelectPublishersPage_Load(object sender, EventArgs e)
        {
            LoadData();
        }

        protected void LoadData()
        {
            // A new worker is made on every call, and any earlier reference in m_thread is
            // overwritten.
            m_thread = new LoadDataThread();
            m_thread.ProgressChanged += new EventHandler<WorkerThread<LoadDataThread.ProgressData, LoadDataThread.ResultData>.ProgressChangedEventArgs>(LoadDataProgress);
            m_thread.Completed += new EventHandler<WorkerThread<LoadDataThread.ProgressData, LoadDataThread.ResultData>.CompletedEventArgs>(LoadDataCompleted);
            m_thread.Start(this, m_connection);

            // The placeholder row is keyed by the LOADING_ITEM resource; AddAuditStoreItem inserts
            // new stores at its index so that it stays after them.
            AddLoadingItem();
        }

        private void LoadDataProgress(object sender, WorkerThread<LoadDataThread.ProgressData, LoadDataThread.ResultData>.ProgressChangedEventArgs e)
        {
            // One event can carry several progress objects, and they are applied in order.
            foreach (LoadDataThread.ProgressData progressData in e.ProgressObjects)
            {
                // Remove loading Item, if load completed.
                if (!progressData.IsLoading)
                {
                    // The final report has IsLoading false, so the placeholder is removed here;
                    // LoadDataCompleted removes it again if that report never arrived.
                    RemoveLoadingItem();
                }

                // Add the audit store item, if any
                if (progressData.AuditStore != null)
                {
                    // The progress struct is reused, so the final IsLoading=false report still
                    // carries the last store; AddAuditStoreItem finds that row by key and only
                    // refreshes it.
                    AddAuditStoreItem((ReportingDataSource)progressData.AuditStore);
                }

            }
        }

        private void LoadDataCompleted(object sender, WorkerThread<LoadDataThread.ProgressData, LoadDataThread.ResultData>.CompletedEventArgs e)
        {
            // Covers runs that threw before their final report; RemoveLoadingItem does nothing
            // when the row is already gone.
            RemoveLoadingItem();

            // Rows added before the failure stay in the list; the error is only logged and shown.
            if (e.Error != null)
            {
                Log.Error("Error occurs when loading Audit Stores, error={0}", e.Error.Message);
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        private partial class LoadDataThread : WorkerThread<LoadDataThread.ProgressData, LoadDataThread.ResultData>
        {
            /// <summary> The thread reports the audit stores as progress; it gives no result. </summary>
            internal struct ResultData { }

            internal struct ProgressData
            {
                public bool IsLoading;
                public ReportingDataSource? AuditStore;
            }

            protected override string Name
            {
                get { return "Load Audit Stores thread."; }
            }

            protected override void Run(object[] arguments)
            {
                // Only arguments[0] is read, and it is cast to Connection.
                if (arguments == null || arguments.Length < 1) throw new ArgumentException("arguments");

                Connection connection = (Connection)arguments[0];
                // If LoadInstall throws, no progress is reported, and the placeholder stays until
                // LoadDataCompleted.
                Installation install = connection.LoadInstall();
            
                ProgressData progress = new ProgressData();
                progress.IsLoading = true;
                progress.AuditStore = null;
                // This first report has no store, so the handler neither adds nor removes
                // anything.
                ReportProgress(progress);

                // Cancellation is checked once before the loop, not between stores.
                if (!IsCancellationPending)
                {
                    foreach (AuditStore auditStore in install.AuditStores)
                    {
                        ReportingDataSource dataSource = new ReportingDataSource(auditStore, true);
                        // ProgressData is a struct, so each ReportProgress call passes the values
                        // current at that moment.
                        progress.AuditStore = dataSource;
                        ReportProgress(progress);
                    }       // foreach
                }       // if

                progress.IsLoading = false;
                ReportProgress(progress);

                // Records whether a cancel was requested, even when every store was already
                // reported.
                IsCancelled = IsCancellationPending;
            }       // run

        }       // LoadDataThread

        /// <summary>
        /// Adds a "loading" item to the audit stores list view.
        /// </summary>
        private void AddLoadingItem()
        {
            AddLoadingItem(m_auditStoresList);
        }

        private void AddLoadingItem(ListView listView)
        {
            // Text and Name are both the resource string, and Name is the key that ContainsKey and
            // RemoveByKey look up.
            ListViewItem loadingItem = new ListViewItem(Zalmevik.DirectAudit.Common.Properties.Resources.LOADING_ITEM);
            loadingItem.Font = new Font(loadingItem.Font, FontStyle.Italic);
            loadingItem.Name = Zalmevik.DirectAudit.Common.Properties.Resources.LOADING_ITEM;

            listView.Items.Add(loadingItem);
        }


        /// <summary>
        /// Removes the loading item from <see cref="m_auditStoresList"/>.
        /// </summary>
        private void RemoveLoadingItem()
        {
            // The guard makes repeated calls harmless, as LoadDataProgress and LoadDataCompleted
            // can both call this.
            if (m_auditStoresList.Items.ContainsKey(Zalmevik.DirectAudit.Common.Properties.Resources.LOADING_ITEM))
            {
                m_auditStoresList.Items.RemoveByKey(Zalmevik.DirectAudit.Common.Properties.Resources.LOADING_ITEM);
            }
        }

        private void AddAuditStoreItem(ReportingDataSource data)
        {
            ListViewItem item = null;

            ListView listView = m_auditStoresList;
            // A null list makes the update a no-op.
            if (listView == null) return;

            // Figure out if the audit store already exists in the view or is new.
            string auditStoreId = data.AuditStoreId.ToString(CultureInfo.CurrentCulture);
            // Rows are keyed by the store id as text, so a store reported twice updates its
            // existing row instead of adding a duplicate.
            if (listView.Items.ContainsKey(auditStoreId))
            {
                item = listView.Items[auditStoreId];
            }
            else
            {
                // New item, determine where the item should be placed in the list. Check to the "Loading" item will
                // take the first index, if it exists.
                int insertIndex = listView.Items.Count;
                if (listView.Items.ContainsKey(Zalmevik.DirectAudit.Common.Properties.Resources.LOADING_ITEM))
                {
                    // Example: rows [A, Loading] give Count 2, but the placeholder's index 1 is
                    // used, so B goes in before it and the list becomes [A, B, Loading].
                    insertIndex = listView.Items[Zalmevik.DirectAudit.Common.Properties.Resources.LOADING_ITEM].Index;
                }

                // Create the list view item.
                item = new ListViewItem(new string[] { data.AuditStoreName, string.Empty });
                item.Name = auditStoreId;
                listView.Items.Insert(insertIndex, item);
            }

            // Update the item to reflect the latest data.
            item.Text = data.AuditStoreName;
            // GetSelectedAuditStores reads the data back from Tag, and rows with no Tag are
            // skipped there.
            item.Tag = data;
            item.ImageIndex = 0;
            // Every update checks the row, so a store reported again is re-checked even if the
            // user unchecked it.
            item.Checked = true;

            // The row is selected only if another row is already selected, so nothing becomes
            // selected while the selection is empty.
            if (listView.SelectedItems.Count > 0)
            {
                item.Selected = true;
            }
        }

        public IEnumerable<ReportingDataSource> GetSelectedAuditStores()
        {
            List<ReportingDataSource> list = new List<ReportingDataSource>();

            // This reads every row's Tag as a ReportingDataSource. Rows without a Tag, such as
            // the loading row, are skipped. Unchecked
            // stores are returned too, with EnableReporting set to false.
            foreach (ListViewItem i in m_auditStoresList.Items)
            {
                if (i.Tag == null) continue;
                ReportingDataSource dataSource = (ReportingDataSource)i.Tag;
                // ReportingDataSource is a value type, so this sets the unboxed copy that goes
                // into the list; the boxed value in Tag keeps its stored flag.
                dataSource.EnableReporting = i.Checked;
                list.Add(dataSource);
            }
            return list;
        }

        public string ReportingEngine
        {
            get { return m_reportingEngine; }
        }

        private void m_btn_SelectReportingEngineServer_Click(object sender, EventArgs e)
        {
            // The forest's server host name is used both as the picker's target computer and as
            // its domain controller.
            string domain = ADForest.CreateInstance().ServerHostName;
            ComputerPicker picker = new ComputerPicker(domain);
            if (picker.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // SelectedComputerName runs a network lookup in its getter, so it sits inside
                    // the try; if it fails, the earlier engine and label stay as they were.
                    m_reportingEngine = picker.SelectedComputerName;
                    m_lbl_ReportingEngineServerName.Text = m_reportingEngine;
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to retrieve information of the selected computer. {0}", ex.Message);
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.ERROR_RETRIEVE_COMPUTER_NAME, ex);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // The loader is disposed only on the disposing path and only inside the components
                // check, then cleared so it is not disposed twice.
                if (m_thread != null)
                {
                    m_thread.Dispose();
                    m_thread = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.m_auditStoresList = new System.Windows.Forms.ListView();
            this.m_lbl_ReportingEngine = new System.Windows.Forms.Label();
            this.m_lbl_ReportingEngineServerName = new System.Windows.Forms.Label();
            this.m_btn_SelectReportingEngineServer = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.label2);
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_mainPanel.Controls.Add(this.m_btn_SelectReportingEngineServer);
            this.m_mainPanel.Controls.Add(this.m_lbl_ReportingEngineServerName);
            this.m_mainPanel.Controls.Add(this.m_lbl_ReportingEngine);
            this.m_mainPanel.Controls.Add(this.m_auditStoresList);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            this.m_mainPanel.TabIndex = 0;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 126;
            // 
            // m_auditStoresList
            // 
            this.m_auditStoresList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.m_auditStoresList.CheckBoxes = true;
            this.m_auditStoresList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.m_auditStoresList.FullRowSelect = true;
            this.m_auditStoresList.HideSelection = false;
            this.m_auditStoresList.Location = new System.Drawing.Point(0, 21);
            this.m_auditStoresList.Name = "m_auditStoresList";
            this.m_auditStoresList.Size = new System.Drawing.Size(428, 94);
            this.m_auditStoresList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_auditStoresList.TabIndex = 0;
            this.m_auditStoresList.UseCompatibleStateImageBehavior = false;
            this.m_auditStoresList.View = System.Windows.Forms.View.Details;
            // 
            // m_lbl_ReportingEngine
            // 
            this.m_lbl_ReportingEngine.AutoSize = true;
            this.m_lbl_ReportingEngine.Location = new System.Drawing.Point(3, 156);
            this.m_lbl_ReportingEngine.Name = "m_lbl_ReportingEngine";
            this.m_lbl_ReportingEngine.Size = new System.Drawing.Size(126, 13);
            this.m_lbl_ReportingEngine.TabIndex = 1;
            this.m_lbl_ReportingEngine.Text = "Reporting Engine Server:";
            // 
            // m_lbl_ReportingEngineServerName
            // 
            this.m_lbl_ReportingEngineServerName.AutoSize = true;
            this.m_lbl_ReportingEngineServerName.Location = new System.Drawing.Point(130, 156);
            this.m_lbl_ReportingEngineServerName.Name = "m_lbl_ReportingEngineServerName";
            this.m_lbl_ReportingEngineServerName.Size = new System.Drawing.Size(0, 13);
            this.m_lbl_ReportingEngineServerName.TabIndex = 2;
            // 
            // m_btn_SelectReportingEngineServer
            // 
            this.m_btn_SelectReportingEngineServer.Location = new System.Drawing.Point(353, 156);
            this.m_btn_SelectReportingEngineServer.Name = "m_btn_SelectReportingEngineServer";
            this.m_btn_SelectReportingEngineServer.Size = new System.Drawing.Size(75, 23);
            this.m_btn_SelectReportingEngineServer.TabIndex = 3;
            this.m_btn_SelectReportingEngineServer.Text = "Select";
            this.m_btn_SelectReportingEngineServer.UseVisualStyleBackColor = true;
            this.m_btn_SelectReportingEngineServer.Click += new System.EventHandler(this.m_btn_SelectReportingEngineServer_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(326, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Please choose one or more Audit Stores to be enabled for reporting.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 135);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(326, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Please choose a computer account to run the Reporting Engine on.";
            // 
            // SelectPublishersPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.m_helpProvider.SetShowHelp(this, false);
            this.Name = "SelectPublishersPage";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        private IContainer components;
        private ListView m_auditStoresList;
        private ColumnHeader columnHeader1;
        private Label m_lbl_ReportingEngine;
        private Label m_lbl_ReportingEngineServerName;
        private Button m_btn_SelectReportingEngineServer;
        private Label label1;
        private Label label2;
    }

    /// <summary>
    /// Pick a computer.
    /// </summary>
    class ComputerPicker : ObjectPicker
    {
        /// <summary>
        /// The picker has one scope, which spans the global catalog, the target, up-level domain
        /// trees and down-level domains, starts at that scope, and filters up-level results by
        /// operating system.
        /// </summary>
        public ComputerPicker(String targetComputer)
        {
            Log.Verbose("Target computer: {0}", targetComputer);

            Scope scopeInProgress = new Scope();
            scopeInProgress.Types =
                    ObjectPickerScopeType.GlobalCatalog |
                    ObjectPickerScopeType.Target |
                    ObjectPickerScopeType.UpLevelDomainTree |
                    ObjectPickerScopeType.DownLevelDomain;

            scopeInProgress.Flags =
                    ObjectPickerScopeFlag.StartingScope |
                    ObjectPickerScopeFlag.DownLevel;

            scopeInProgress.UpLevelFilters =
                    ObjectPickerUplevelFilter.OperatingSystem;

            scopeInProgress.DomainController = targetComputer;

            Scopes.Add(scopeInProgress);

            // These attributes are requested so that SelectedComputerName can read DnsHostName and
            // SamAccountName from the chosen item.
            AdditionalAttributes.Add(AttributeType.DnsHostName);
            AdditionalAttributes.Add(AttributeType.SamAccountName);
            AdditionalAttributes.Add(AttributeType.NetBiosName);

            TargetComputer = targetComputer;
            Options = ObjectPickerOptions.None;
        }

        public String SelectedComputerName
        {
            get
            {
                // Reads the first selected item, so at least one must be selected; it is used only
                // after the dialog returns OK.
                string fqdn = SelectedItems[0].AdditionalAttributes[AttributeType.DnsHostName].ToString();
                Log.Verbose("Reporting Engine DNS name = {0}", fqdn);
                string netbios = SelectedItems[0].AdditionalAttributes[AttributeType.SamAccountName].ToString();
                
                // Keeps everything after the first dot, so "a.b.c" gives "b.c"; with no dot,
                // IndexOf gives -1 and the whole name is kept.
                string parentFQDN = fqdn.Substring(fqdn.IndexOf(".") + 1);
                Log.Verbose("Reporting Engine parent DNS name = {0}", parentFQDN);

                IntPtr buff = IntPtr.Zero;

                // Level 100 fills a WKSTA_INFO_100 for the server named by the parent DNS name;
                // any nonzero status becomes a Win32Exception.
                int ret = NetWkstaGetInfo(parentFQDN, 100, out buff);
                if (ret != 0)
                {
                    throw new System.ComponentModel.Win32Exception(ret);
                }

                WKSTA_INFO_100 info = (WKSTA_INFO_100)Marshal.PtrToStructure(buff, typeof(WKSTA_INFO_100));
                // Example: a langroup of "X" and an account of "PC$" give "X\PC$".
                string dn = info.wki100_langroup+ "\\" + netbios;
                // The buffer is freed only after PtrToStructure has copied its strings into
                // managed fields.
                NetApiBufferFree(buff);
                return dn;
            }
        }

        [DllImport("netapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int NetWkstaGetInfo(string server, int level, out IntPtr info);

        [DllImport("netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr pBuf);

        /// <summary>
        /// The fields follow the native WKSTA_INFO_100 order, which sequential layout keeps for
        /// PtrToStructure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private class WKSTA_INFO_100
        {
            public int wki100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wki100_computername;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wki100_langroup;
            public int wki100_ver_major;
            public int wki100_ver_minor;
        } 
    }
}
