/*
 * Lets the user pick one of the management databases of a DirectAudit installation and connects
 * the session to it. The constructor stores the session and installation, and the Load handler
 * fills a three-column list from the installation's management databases. Each row keeps its
 * DatabaseData in its Tag. OK, or a double-click on a row, reads that Tag back and calls
 * Session.Connect. A DirectAuditException shows a warning and keeps the dialog open.
 */
#pragma warning disable 618
namespace Zalmevik.DirectAudit.Common.Dialogs
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Zalmevik.Garratia;
    using Zalmevik.Garratia.Windows;
    using Zalmevik.Garratia.DirectoryServices;
    using Zalmevik.DirectAudit.Common.Controls;
    using Zalmevik.DirectAudit.Common.Logic;
    using Zalmevik.DirectAudit.Common.Logic.Api.DB;
    using Session = Zalmevik.DirectAudit.Common.Session;
    using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;
    
    /// <summary>
    /// Dialog to select which instance of the DirectAudit database to connect to.
    /// </summary>
    public class SelectDatabaseDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Constructor for the data type.
        /// </summary>
        /// <param name="session">Logic that manages the database connection.</param>
        /// <param name="install">DirectAudit installation that contains the database.</param>
        public SelectDatabaseDialog(Session session, InstallData install)
        {
            // The session and installation are dereferenced here, so a null argument throws before
            // any control is created.
            Log.Verbose("Domain controller: {0}", session.DomainController);
            Log.Verbose("Installation name: {0}", install.Name);
            Log.Verbose("Installation GUID: {0}", install.InstallId);

            InitializeComponent();

            m_session = session;
            m_install = install;
        }

        /// <summary>
        /// Gets or sets the description of the dialog usage.
        /// </summary>
        public string Description
        {
            get { return m_description.Text; }
            set { m_description.Text = value; }
        }

        #region Event Handling
        /// <summary>
        /// Populates the DirectAudit databases associated with the selected DirectAudit installation.
        /// </summary>
        /// <param name="sender">Dialog that triggered the event.</param>
        /// <param name="e">Event arguments.</param>
        private void SelectDatabaseDialog_Load(object sender, System.EventArgs e)
        {
            // EndUpdate sits in the finally block so that list redrawing resumes even if reading
            // the database collection throws part way.
            try
            {
                m_databaseList.BeginUpdate();

                foreach (DatabaseData db in m_install.ManagementDatabases)
                {
                    ListViewItem item = new ListViewItem(
                        new string[] {
                                         db.Name, 
                                         db.Server, 
                                         db.Database});

                    // The OK handler casts this Tag back to DatabaseData, so every row added to
                    // the list must carry one.
                    item.Tag = db;
                    m_databaseList.Items.Add(item);
                }
            }
            finally
            {
                m_databaseList.EndUpdate();
            }

            // Selecting the first row raises SelectedIndexChanged, which enables OK. An empty
            // installation leaves no row selected.
            if (m_databaseList.Items.Count > 0)
            {
                m_databaseList.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Enables the OK button when any of the database names is selected.
        /// </summary>
        /// <param name="sender">Database name list.</param>
        /// <param name="e">Event arguments.</param>
        private void m_databaseList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Runs on every selection change, so OK is enabled exactly when at least one row is
            // selected.
            m_okButton.Enabled = m_databaseList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Connects to the selected DirectAudit database.
        /// </summary>
        /// <param name="sender">OK button.</param>
        /// <param name="e">Event argument.</param>
        private void m_okButton_Click(object sender, EventArgs e)
        {
            if (m_databaseList.SelectedItems.Count > 0)
            {
                // Only the first selected row is used.
                DatabaseData data = (DatabaseData) m_databaseList.SelectedItems[0].Tag;

                try
                {
                    // The wait cursor is scoped by the using block, so it covers only the Connect
                    // call, including the case where Connect throws.
                    using (new CursorSwitch(this, Cursors.WaitCursor))
                    {
                        // Server, database name and any extra connection parameters all come from
                        // the chosen DatabaseData. Exceptions other than DirectAuditException are
                        // not caught here.
                        m_session.Connect(data.Server, data.Database, data.AdditionalConnectionParameters);
                    }
                }
                catch (DirectAuditException ex)
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ex.Message);
                    // The OK button's DialogResult of OK would otherwise close the form. Resetting
                    // it to None keeps the dialog open so the user can pick another database after
                    // the warning.
                    base.DialogResult = DialogResult.None;
                }
            }
        }
        #endregion

        #region Private Implementation

        /// <summary>
        /// Both are assigned once in the constructor. The installation is read in Load, and the
        /// session is used when OK is clicked.
        /// </summary>
        private Session m_session;
        private InstallData m_install;

        /// <summary>
        /// Double-clicking goes through PerformClick, so it follows the same connect-and-close path
        /// as pressing OK.
        /// </summary>
        private void m_databaseList_DoubleClick(object sender, System.EventArgs e)
        {
            if (m_databaseList.SelectedItems.Count > 0)
            {
                // The selection check above means a double-click on empty space in the list does
                // nothing.
                m_okButton.PerformClick();
            }
        }
        #endregion

        #region GUI-Originated
        #region Message Handling

        private void SelectDatabaseDialog_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            // Opens the help page for this dialog when the user presses F1.
            HelpUtils.ShowHelp(this, "DA-AdGd_D_Select_DB.html");
        }
        #endregion

        /// <summary>
        /// Releases the resources.
        /// </summary>
        /// <param name="disposing">True if this is called by a Dispose() call.</param>
        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDatabaseDialog));
            this.m_description = new System.Windows.Forms.Label();
            this.m_databaseList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // m_databaseList
            // 
            resources.ApplyResources(this.m_databaseList, "m_databaseList");
            this.m_databaseList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.m_databaseList.FullRowSelect = true;
            this.m_databaseList.Name = "m_databaseList";
            this.m_databaseList.UseCompatibleStateImageBehavior = false;
            this.m_databaseList.View = System.Windows.Forms.View.Details;
            this.m_databaseList.SelectedIndexChanged += new System.EventHandler(this.m_databaseList_SelectedIndexChanged);
            this.m_databaseList.DoubleClick += new System.EventHandler(this.m_databaseList_DoubleClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // SelectDatabaseDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_databaseList);
            this.Controls.Add(this.m_description);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectDatabaseDialog";
            this.Load += new System.EventHandler(this.SelectDatabaseDialog_Load);
            this.ResumeLayout(false);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.SelectDatabaseDialog_HelpRequested);

        }
        #endregion

        #region Member Variables
        private Label m_description;
        private ListView m_databaseList;
        private Button m_okButton;
        private Button m_cancelButton;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion
    }
}
