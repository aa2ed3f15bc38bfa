using System;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// Upgrades an audit store (or version 1) database to the version this console carries, while
    /// showing that it works; it closes by itself when done. Error holds what stopped the upgrade
    /// (null: it succeeded).
    /// </summary>
    public class UpgradeDatabaseDialog : Form
    {
        private readonly Connection m_connection;
        private readonly ImpersonateConnectionInfo m_info;
        private readonly VersionDatabaseType m_databaseType;
        private UpgradeThread m_thread;
        private Label m_statusLabel;
        private ProgressBar m_progressBar;

        public UpgradeDatabaseDialog(Connection connection, string server, string database, string additionalConnectionParameters, VersionDatabaseType databaseType)
            : this(connection, new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters), databaseType)
        {
        }

        public UpgradeDatabaseDialog(string server, string database, string additionalConnectionParameters, string username, string password, VersionDatabaseType databaseType)
            : this(null, new ImpersonateConnectionInfo(server, database, username, password, additionalConnectionParameters), databaseType)
        {
        }

        private UpgradeDatabaseDialog(Connection connection, ImpersonateConnectionInfo info, VersionDatabaseType databaseType)
        {
            m_connection = connection;
            m_info = info;
            m_databaseType = databaseType;
            InitializeComponent();
            m_statusLabel.Text = SafeFormat.Format("Upgrading database {0} on {1}...", info.Database, info.Server);
        }

        /// <summary>
        /// What stopped the upgrade; null when it succeeded.
        /// </summary>
        public Exception Error { get; private set; }

        private void UpgradeDatabaseDialog_Shown(object sender, EventArgs e)
        {
            m_thread = new UpgradeThread();
            m_thread.Completed += new EventHandler<UpgradeThread.CompletedEventArgs>(UpgradeCompleted);
            m_thread.Start(this, m_connection, m_info, m_databaseType);
        }

        private void UpgradeCompleted(object sender, UpgradeThread.CompletedEventArgs e)
        {
            Error = e.Error;
            DialogResult = e.Error == null ? DialogResult.OK : DialogResult.Abort;
            Close();
        }

        private void InitializeComponent()
        {
            this.m_statusLabel = new Label();
            this.m_progressBar = new ProgressBar();
            this.SuspendLayout();
            this.m_statusLabel.Location = new Point(12, 12);
            this.m_statusLabel.Name = "m_statusLabel";
            this.m_statusLabel.Size = new Size(360, 32);
            this.m_progressBar.Location = new Point(12, 50);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new Size(360, 20);
            this.m_progressBar.Style = ProgressBarStyle.Marquee;
            this.ClientSize = new Size(384, 86);
            this.ControlBox = false;
            this.Controls.Add(this.m_statusLabel);
            this.Controls.Add(this.m_progressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeDatabaseDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Upgrade Database";
            this.Shown += new EventHandler(this.UpgradeDatabaseDialog_Shown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Reads the version the database reports and runs the upgrade script from it to the
        /// version this console carries.
        /// </summary>
        private class UpgradeThread : WorkerThread<object, object>
        {
            protected override string Name
            {
                get { return "Upgrade database thread"; }
            }

            protected override void Run(object[] arguments)
            {
                Connection connection = (Connection)arguments[0];
                ImpersonateConnectionInfo info = (ImpersonateConnectionInfo)arguments[1];
                VersionDatabaseType databaseType = (VersionDatabaseType)arguments[2];
                DatabaseVersion existing = DatabaseVersionControl.Load(connection, info, databaseType);
                if (!existing.LoadSucceeded)
                {
                    throw existing.ErrorException;
                }
                Log.Verbose("Upgrade database {0} {1} from {2} to {3}", info.Server, info.Database, existing.Version, AvailableDatabaseVersion.Value);
                AuditStoreDatabase.Upgrade(info, existing.Version, AvailableDatabaseVersion.Value);
            }
        }
    }
}
