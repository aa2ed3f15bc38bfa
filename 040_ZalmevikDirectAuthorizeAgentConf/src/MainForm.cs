using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Config.UserControls;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// The privilege elevation control panel: the zone the agent is joined to and its state,
    /// joining or changing the zone, the local account management settings, and the
    /// troubleshooting panel (diagnostics, authorization cache, logs). Everything shown comes
    /// from a Model, which refreshes itself when the agent's settings change.
    /// </summary>
    public class MainForm : Form
    {
        private readonly Model m_model;
        private readonly Label m_zoneValue = new Label();
        private readonly Label m_statusValue = new Label();
        private readonly Button m_changeZoneButton = new Button();
        private readonly Label m_enableValue = new Label();
        private readonly Label m_enforceValue = new Label();
        private readonly Label m_notificationValue = new Label();
        private readonly Label m_syncIntervalValue = new Label();
        private readonly Button m_configureButton = new Button();

        public MainForm() : this(new Model())
        {
        }

        /// <summary>
        /// Opened from the service configuration: the model, with its registry watcher, is also
        /// handed to the host's container (addDisposable) so the host can release it.
        /// </summary>
        public MainForm(Action<IDisposable> addDisposable) : this()
        {
            addDisposable?.Invoke(m_model);
        }

        private protected MainForm(Model model)
        {
            m_model = model;
            Text = "Zalmevik Agent Control Panel";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(440, 420);

            var tabs = new TabControl { Location = new Point(8, 8), Size = new Size(424, 372) };
            tabs.TabPages.Add(CreateMainPage());
            tabs.TabPages.Add(CreateTroubleshootingPage());
            var closeButton = new Button { Text = "Close", Location = new Point(357, 388), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            closeButton.Click += (sender, e) => Close();
            Controls.Add(tabs);
            Controls.Add(closeButton);
            CancelButton = closeButton;

            m_model.PropertyChanged += ModelPropertyChanged;
            UpdateControls();
        }

        internal Model Model => m_model;

        /// <summary>
        /// The first page; the identity platform panel shows its own settings there instead.
        /// </summary>
        protected virtual TabPage CreateMainPage()
        {
            var page = new TabPage("Zone") { Padding = new Padding(8) };

            var zoneGroup = new GroupBox { Text = "Zone", Location = new Point(8, 8), Size = new Size(400, 110) };
            AddRow(zoneGroup, 0, "Joined to:", m_zoneValue);
            AddRow(zoneGroup, 1, "Status:", m_statusValue);
            m_changeZoneButton.SetBounds(270, 74, 120, 25);
            m_changeZoneButton.Click += (sender, e) => m_model.ChangeZone(Handle);
            zoneGroup.Controls.Add(m_changeZoneButton);

            var accountGroup = new GroupBox { Text = "Local account management", Location = new Point(8, 128), Size = new Size(400, 150) };
            AddRow(accountGroup, 0, "Enabled:", m_enableValue);
            AddRow(accountGroup, 1, "Enforced:", m_enforceValue);
            AddRow(accountGroup, 2, "Notification command:", m_notificationValue);
            AddRow(accountGroup, 3, "Synchronization interval:", m_syncIntervalValue);
            m_configureButton.Text = "C&onfigure...";
            m_configureButton.SetBounds(270, 116, 120, 25);
            m_configureButton.Click += (sender, e) => m_model.ConfigureLocalAccountMgmt();
            accountGroup.Controls.Add(m_configureButton);

            page.Controls.Add(zoneGroup);
            page.Controls.Add(accountGroup);
            return page;
        }

        protected virtual TabPage CreateTroubleshootingPage()
        {
            var page = new TabPage("Troubleshooting") { Padding = new Padding(8) };
            page.Controls.Add(new ZoneSettingsTroubleshootingUserControl { Model = m_model, Dock = DockStyle.Fill });
            return page;
        }

        protected static void AddRow(Control parent, int row, string caption, Label value)
        {
            parent.Controls.Add(new Label { Text = caption, Location = new Point(10, 22 + row * 24), Size = new Size(140, 18) });
            value.Location = new Point(150, 22 + row * 24);
            value.Size = new Size(240, 18);
            value.AutoEllipsis = true;
            parent.Controls.Add(value);
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(UpdateControls);
            }
            else
            {
                UpdateControls();
            }
        }

        protected virtual void UpdateControls()
        {
            m_zoneValue.Text = m_model.CurrentZoneInfo;
            m_statusValue.Text = m_model.CurrentStatus;
            m_changeZoneButton.Text = m_model.ChangeZoneText;
            m_changeZoneButton.Enabled = m_model.CanJoin;
            m_enableValue.Text = m_model.EnableLocalAccountManagement;
            m_enforceValue.Text = m_model.EnforceLocalAccountManagement;
            m_notificationValue.Text = m_model.NotificationCommand;
            m_syncIntervalValue.Text = m_model.SyncInterval;
            m_configureButton.Enabled = m_model.CanConfigure;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_model.PropertyChanged -= ModelPropertyChanged;
            m_model.Dispose();
            base.OnFormClosed(e);
        }
    }
}
