/*
 * A WinForms user control that lists the v1 DirectAudit installations a Provider finds, in a
 * two-column list of server and database filled from a background worker. StartLoad clears the
 * list, starts the worker with the provider, adds a placeholder "loading" row and raises
 * LoadStarted. Each installation the worker reports as progress is inserted above that
 * placeholder. On completion the placeholder is removed and LoadCompleted carries any error.
 * SelectedItem reads the data back from the selected row's Tag. One worker is created on the first
 * load, reused by later loads and disposed with the control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Properties;


namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class V1DirectAuditList : UserControl
    {
        public V1DirectAuditList()
        {
            InitializeComponent();
        }

        public event EventHandler LoadStarted;
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        public event EventHandler ItemSelectionChanged;

        /// <summary>
        /// Returns null when nothing is selected, or when the first selected row's Tag is not
        /// V1DirectAuditData, as with the loading placeholder, whose Tag is never set.
        /// </summary>
        public V1DirectAuditData? SelectedItem
        {
            get
            {
                V1DirectAuditData? selectedItem = null;
                if (m_databaseList.SelectedItems.Count > 0)
                {
                    var item = m_databaseList.SelectedItems[0].Tag;
                    if (item is V1DirectAuditData)
                        selectedItem = (V1DirectAuditData)item;
                }
                return selectedItem;
            }
        }

        private void AddLoadingItem()
        {
            // The resource text serves as both caption and key, so RemoveLoadingItem and
            // LoadDatabaseProgress can find this row by key.
            var item = new ListViewItem(Resources.LOADING_ITEM);
            item.Name = Resources.LOADING_ITEM;
            m_databaseList.Items.Add(item);
        }

        private void RemoveLoadingItem()
        {
            if (m_databaseList.Items.ContainsKey(Resources.LOADING_ITEM))
            {
                m_databaseList.Items.RemoveByKey(Resources.LOADING_ITEM);
            }
        }

        public void StartLoad(Provider provider)
        {
            m_provider = provider;
            m_databaseList.Items.Clear();
            // Handlers are attached only when the worker is first created, so repeated loads do
            // not subscribe them twice.
            if (m_thread == null)
            {
                m_thread = new InitializeThread();
                m_thread.ProgressChanged += LoadDatabaseProgress;
                m_thread.Completed += LoadDatabaseCompleted;
            }
            // The placeholder is added after the worker starts, so progress arriving before it
            // exists is appended at the end of the list.
            m_thread.Start(this, new object[] { m_provider });
            AddLoadingItem();
            if (LoadStarted != null)
                LoadStarted(this, EventArgs.Empty);
        }

        private void LoadDatabaseCompleted(object? sender, InitializeThread.CompletedEventArgs e)
        {
            RemoveLoadingItem();
            if (LoadCompleted != null)
                LoadCompleted(this, new LoadCompletedEventArgs(e.Error));
        }

        private void LoadDatabaseProgress(object? sender, InitializeThread.ProgressChangedEventArgs e)
        {
            foreach (var data in e.ProgressObjects)
            {
                // Rows are keyed by Location, so an installation reported again with the same
                // Location adds no second row.
                if (m_databaseList.Items.ContainsKey(data.Location) == false)
                {
                    // New rows go just before the placeholder, so it stays last. With rows A and B
                    // and the placeholder at index 2, a new row is inserted at 2 and the
                    // placeholder moves to 3.
                    int index = m_databaseList.Items.Count;
                    if (m_databaseList.Items.ContainsKey(Resources.LOADING_ITEM))
                        index = m_databaseList.Items.IndexOfKey(Resources.LOADING_ITEM);

                    var item = new ListViewItem(new string[] { data.Server, data.Database });
                    item.Name = data.Location;
                    item.Tag = data;
                    m_databaseList.Items.Insert(index, item);
                    // Only the first row added to an empty selection is selected, so a freshly
                    // loaded list starts with one item chosen.
                    if (m_databaseList.SelectedItems.Count == 0)
                        item.Selected = true;
                }
            }
        }

        private void m_databaseList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ItemSelectionChanged != null)
                ItemSelectionChanged(this, EventArgs.Empty);
        }

        private partial class InitializeThread : WorkerThread<V1DirectAuditData, InitializeThread.ResultData>
        {
            /// <summary> The thread reports the installations it finds, and no result. </summary>
            public struct ResultData { }

            public InitializeThread()
            {
            }

            protected override string Name => "Load v1 directaudit thread.";

            protected override void Run(object[]? arguments)
            {
                // The provider must be the first argument, as StartLoad passes it; a null provider
                // reports nothing.
                var provider = (Provider?)arguments![0];
                if (provider != null)
                {
                    foreach (var v1 in provider.FindV1DirectAudit())
                    {
                        // Cancellation is checked before each installation. A DirectAuditException
                        // while building its data is logged, and that installation is skipped
                        // without ending the loop.
                        if (IsCancellationPending)
                            break;
                        Log.Verbose("Found v1 directaudit '{0}'", v1.Location);
                        try
                        {
                            base.ReportProgress(new V1DirectAuditData(v1));
                        }
                        catch (DirectAuditException ex)
                        {
                            Log.Error("invalid v1 directaudit, error={0}", ex.Message);
                        }
                    }
                }

                // Records whether the loop stopped because cancellation was requested.
                base.IsCancelled = IsCancellationPending;
            }
        }

        private IContainer? components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // The worker is disposed with the control and the field is cleared.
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
            this.m_databaseList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // m_databaseList
            // 
            this.m_databaseList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader3});
            this.m_databaseList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_databaseList.FullRowSelect = true;
            this.m_databaseList.HideSelection = false;
            this.m_databaseList.Location = new System.Drawing.Point(0, 0);
            this.m_databaseList.Name = "m_databaseList";
            this.m_databaseList.Size = new System.Drawing.Size(410, 187);
            this.m_databaseList.TabIndex = 2;
            this.m_databaseList.UseCompatibleStateImageBehavior = false;
            this.m_databaseList.View = System.Windows.Forms.View.Details;
            this.m_databaseList.SelectedIndexChanged += new System.EventHandler(this.m_databaseList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Server";
            this.columnHeader1.Width = 250;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Database";
            this.columnHeader3.Width = 120;
            // 
            // V1DirectAuditList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_databaseList);
            this.Name = "V1DirectAuditList";
            this.Size = new System.Drawing.Size(410, 187);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// These fields are assigned in InitializeComponent, which the constructor calls, so they
        /// are never null once the control exists.
        /// </summary>
        private ListView m_databaseList = default!;
        private ColumnHeader columnHeader1 = default!;
        private ColumnHeader columnHeader3 = default!;
        private InitializeThread? m_thread;
        private Provider? m_provider;

        #endregion
    }
}
