/*
 * Edits the agent's local account management settings through a private Model bound to the
 * designer-built controls. The constructor points the BindingSource at a new Model, which loads
 * its values from AgentSettings at creation; each setter raises PropertyChanged, so bound controls
 * refresh when the model changes. The Can* properties switch controls off when RegistryReader
 * reports the matching value under the agent key. OK runs validation first and commits to
 * AgentSettings only when it passes; on an error the dialog stays open with the user's edits.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    public partial class ConfigureLocalAccountMgmtDialog : Form
    {
        private readonly Model m_model;

        public ConfigureLocalAccountMgmtDialog()
        {
            InitializeComponent();
            m_model = new Model();
            // The bindings were created inside InitializeComponent against m_bindingSource.
            // Setting DataSource afterwards attaches all of them to the model's properties at
            // once.
            m_bindingSource.DataSource = m_model;
        }

        /// <summary>
        /// Returns true only when Validate throws nothing. A SecurityVulnerabilityException shows a
        /// fixed resource message, and another ZalmevikException shows its own message. Any other
        /// exception type is not caught here.
        /// </summary>
        private bool ValidateData()
        {
            bool isDataValid = false;

            try
            {
                m_model.Validate();
                isDataValid = true;
            }
            catch (DirectAuthorize.Common.SecurityVulnerabilityException securityVulnerabilityEx)
            {
                // Override the default message, don't print the command line
                MessageBox.ShowError(Resources.ERROR_NOTIFICATION_SECURITY_VULNERABILITY);
            }
            catch (ZalmevikException zalmevikEx)
            {
                MessageBox.ShowError(zalmevikEx.Message);
            }
            return isDataValid;
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form. That happens only after a successful
            // Commit, so a failed check writes nothing.
            if (ValidateData())
            {
                m_model.Commit();
                DialogResult = DialogResult.OK;
            }
        }

        private void BrowseButtonClick(object sender, EventArgs e)
        {
            m_model.BrowseNotificationCommand();
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marking the event handled stops the default help handling after the fixed page
            // opens.
            HelpUtils.ShowHelp(this, "DZ_WinAgent_D_localacctmgmt_enabling.html");
            hevent.Handled = true;
        }

        private class Model : INotifyPropertyChanged
        {
            /// <summary>
            /// The empty delegate gives the event a subscriber from the start, so raising it works
            /// before any binding attaches.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            private bool m_isEnabled;
            private bool m_isEnforced;
            private int m_syncInterval;
            private string m_notificationCli;

            public Model()
            {
                PropertyChanged += ModelPropertyChanged;
                LoadData();
            }

            private void LoadData()
            {
                IsEnabled = AgentSettings.EnableLocalAccountManage;
                // Only the Yes setter is used here. It ignores false, so a stored false leaves
                // m_isEnforced at its default false, which still reads as No.
                IsEnforcedYesChecked = AgentSettings.EnforceLocalAccountManage;
                NotificationCommand = AgentSettings.LocalAccountNotificationCli;
                // The cast truncates fractional minutes. For example, 90.5 minutes loads as 90.
                SyncInterval = (int)AgentSettings.LocalAccountSyncInterval.TotalMinutes;
            }

            public bool IsEnabled
            {
                get { return m_isEnabled; }
                set { ChangeProperty(ref m_isEnabled, value, "IsEnabled"); }
            }

            public string NotificationCommand
            {
                get { return m_notificationCli; }
                set { ChangeProperty(ref m_notificationCli, value, "NotificationCommand"); }
            }

            /// <summary>
            /// Both radio properties share m_isEnforced. Setters ignore false because the button
            /// being unchecked also pushes false, so only the newly checked button decides. Both
            /// names are raised so both buttons refresh.
            /// </summary>
            public bool IsEnforcedYesChecked
            {
                get { return m_isEnforced; }
                set
                {
                    if (value)
                    {
                        ChangeProperty(ref m_isEnforced, value, "IsEnforcedYesChecked", "IsEnforcedNoChecked");
                    }
                }
            }

            public bool IsEnforcedNoChecked
            {
                get { return !m_isEnforced; }
                set
                {
                    if (value)
                    {
                        // Checking No stores !true, which is false.
                        ChangeProperty(ref m_isEnforced, !value, "IsEnforcedYesChecked", "IsEnforcedNoChecked");
                    }
                }
            }

            public int SyncInterval
            {
                get { return m_syncInterval; }
                set { ChangeProperty(ref m_syncInterval, value, "SyncInterval"); }
            }

            /// <summary>
            /// Each Can* property returns false when the value is found, disabling the bound
            /// controls. It queries the registry on each read, with no caching.
            /// </summary>
            public bool CanEnable
            {
                get { return !RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE, true); }
            }

            public bool CanEnforce
            {
                get { return !RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ENFORCE_LOCAL_ACCOUNT_MANAGE, true); }
            }

            public bool CanChangeNotificationCommand
            {
                get { return !RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LOCAL_ACCOUNT_NOTIFICATION_CLI, true); }
            }

            public bool CanChangeSyncInterval
            {
                get { return !RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LOCAL_ACCOUNT_SYNC_INTERVAL, true); }
            }

            /// <summary>
            /// The checks apply only when the feature is enabled; a disabled setup passes even with
            /// a zero interval. A null or empty command skips command validation.
            /// </summary>
            public void Validate()
            {
                if (IsEnabled)
                {
                    if (SyncInterval == 0)
                    {
                        throw new ZalmevikException(Resources.ERROR_SYNC_INTERVAL_ZERO);
                    }

                    if (!string.IsNullOrEmpty(NotificationCommand))
                    {
                        // will throw exception if validation fails
                        Validation.ValidateNotificationCommand(NotificationCommand);
                    }
                }
            }

            /// <summary>
            /// Writes all four values, whatever IsEnabled or the Can* flags say. SyncInterval
            /// returns to a TimeSpan, so 90 becomes 90 minutes.
            /// </summary>
            public void Commit()
            {
                AgentSettings.EnableLocalAccountManage = IsEnabled;
                AgentSettings.EnforceLocalAccountManage = IsEnforcedYesChecked;
                AgentSettings.LocalAccountNotificationCli = NotificationCommand;
                AgentSettings.LocalAccountSyncInterval = TimeSpan.FromMinutes(SyncInterval);
            }

            public void BrowseNotificationCommand()
            {
                using (OpenFileDialog dlog = new OpenFileDialog())
                {
                    // Cancelling the file dialog leaves the command unchanged. Otherwise the
                    // setter notifies the text box of the chosen path.
                    if (dlog.ShowDialog() == DialogResult.OK)
                    {
                        NotificationCommand = dlog.FileName;
                    }
                }
            }
            private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            }

            /// <summary>
            /// Assigns and notifies only when the value differs under default equality, which is
            /// ordinal for strings. Every listed name is raised, so dependent bindings refresh too.
            /// </summary>
            private void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
            {
                if (!EqualityComparer<T>.Default.Equals(field, value))
                {
                    field = value;

                    if (PropertyChanged == null)
                        return;

                    foreach (var propertyName in propertyNames)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }
            }
        }
    }
}
