/*
 * Wizard page where the user picks a SQL Server and an existing Audit Store database, which is
 * checked when the user presses Next. On load it starts filling the server list and the set-active
 * option. Choosing a server passes that server name and any extra connection parameters to the
 * database list, and the Options button can change those parameters. IsValid stays false until
 * both names are filled in and the set-active option has finished loading. Next calls
 * ValidateDatabase, which resolves the server's FQDN, runs the checks in order and may offer a
 * database upgrade. Every failure cancels the move to the next page.
 */
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Installation = Zalmevik.DirectAudit.Common.Logic.Api.DB.Installation;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachAuditStoreDatabase
{
    public partial class DatabasePage : WizardPage
    {
        Provider m_provider;
        Connection m_connection;
        /// <summary>
        /// Passed to the set-active option loader and to the check for a database retired from
        /// another audit store.
        /// </summary>
        int m_auditStoreId;
        /// <summary>
        /// Filled only by ValidateDatabase, so FqdnServerName stays null until Next has run at
        /// least once.
        /// </summary>
        string m_fqdnServerName;
        /// <summary>
        /// Set when the set-active option reports completion, including on error, and required by
        /// IsValid.
        /// </summary>
        bool m_setActiveDatabaseOptionLoaded;
        DatabaseVersion m_databaseVersion;
        /// <summary>
        /// Null until the Options dialog returns parameters that pass validation; it is then passed
        /// to every Validation call and to the database list.
        /// </summary>
        string m_additionalConnectionParameters;

        /// <summary>
        /// The fields are stored before InitializeComponent, and the database list is set up after
        /// it, because the designer code sets MaxLength to 0 and Provider, Connection and
        /// DatabaseType to empty defaults.
        /// </summary>
        public DatabasePage(Provider  provider, Connection connection, int auditStoreId)
        {
            m_connection = connection;
            m_provider = provider;
            m_auditStoreId = auditStoreId;
            InitializeComponent();
            m_existingDatabase.MaxLength = 128;
            m_existingDatabase.DatabaseType = DatabaseType.AuditStoreDatabase;
            m_existingDatabase.Provider = provider;
            m_existingDatabase.Connection = connection;
        }

        public override bool IsValid
        {
            get
            {
                // The set-active flag is part of this check, so Next stays unavailable while that
                // control is still loading.
                return ServerName.Length > 0 && DatabaseName.Length > 0 && m_setActiveDatabaseOptionLoaded ;
            }
        }

        public bool SetActive
        {
            get { return m_setActiveDatabaseOption.Checked; }
        }

        public string FqdnServerName
        {
            get { return m_fqdnServerName; }
        }

        string ServerName
        {
            get { return m_existingServer.SelectedItem; }
        }

        public string DatabaseName
        {
            get { return m_existingDatabase.SelectedItem; }
        }

        public string AdditionalConnectionParameters
        {
            get { return m_additionalConnectionParameters; }
        }

        /// <summary>
        /// Returns the resource text for "none" when no parameters are set, whether the value is
        /// null or empty.
        /// </summary>
        public string AdditionalConnectionParametersDisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(m_additionalConnectionParameters))
                {
                    return m_additionalConnectionParameters;
                }
                return Properties.Resources.STRING_NONE;
            }
        }

        string ExistingFqdnServerName
        {
            get
            {
                string fqdnServerName = m_existingServer.SelectedItem;
                try
                {
                    fqdnServerName = ServerInstance.GetFqdnServerName(m_provider.Forest,
                            fqdnServerName);
                }
                catch (DirectAuditException ex)
                {
                    Zalmevik.Garratia.Log.Error("Error occurs when resolving the FQDN of the server name: {0}, error={1}", fqdnServerName, ex.Message);
                }
                return fqdnServerName;
            }
        }

        /// <summary>
        /// Throws when the database cannot be attached; DatabasePage_Next turns each exception into
        /// a cancelled step. The FQDN is resolved first because every later check uses
        /// FqdnServerName and not the typed name.
        /// </summary>
        void ValidateDatabase()
        {
            // Built with null credentials and used only on the AWS RDS path.
            var impersonateConn = new ImpersonateConnectionInfo(ServerName, DatabaseName, null, null, AdditionalConnectionParameters);

            // AWS RDS servers get their FQDN through a query over the connection; other servers
            // are resolved through the provider's forest.
            if(Validation.IsAwsRdsSqlServer(m_connection, ServerName, DatabaseName, AdditionalConnectionParameters))
            {
                m_fqdnServerName = ServerInstance.GetAwsRdsFqdnServerName(m_provider.Forest, m_connection, impersonateConn, ServerName);
            }
            else
            {
                m_fqdnServerName = ServerInstance.GetFqdnServerName(m_provider.Forest, ServerName);
            }
            Validation.ValidateServer(m_connection, FqdnServerName, DatabaseName, AdditionalConnectionParameters);
            Validation.ValidateDatabaseName(DatabaseName);
            if (!Validation.DatabaseExists(m_connection, FqdnServerName, DatabaseName, AdditionalConnectionParameters))
            {
                throw new DirectAuditException(Properties.Resources.ERROR_DATABASE_NOT_FOUND);
            }
            // Choosing Yes at the already-used prompt lets validation go on. Choosing No rethrows
            // the exception, which Next catches and cancels on without showing another message.
            try
            {
                Validation.ValidateAuditStoreDatabase(m_connection, FqdnServerName, DatabaseName, AdditionalConnectionParameters);
                Installation installation = m_connection.LoadInstall();
                Validation.ValidateAddAuditStoreDatabaseInstallation(FqdnServerName, DatabaseName, AdditionalConnectionParameters, 
                    installation.Name, m_connection);

            }
            catch (AlreadyUsedByAnotherInstallationException exp)
            {
                Zalmevik.Garratia.Log.Trace("This database is already used by another installation, error={0}",exp.Message);
                if (Zalmevik.Garratia.Windows.MessageBox.ShowWarningQuestion(
                    Properties.Resources.STRING_DATABASE_USERD_BY_ANOTHER_INSTALLATION,
                    MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    throw;
                }
            }
            catch (DirectAuditException ex)
            {
                // Any other audit-store failure is wrapped so the user sees the
                // invalid-existing-database message with the cause included.
                throw new DirectAuditException(
                    string.Format(CultureInfo.CurrentCulture, 
                    Properties.Resources.ERROR_INVALID_EXISTING_AUDIT_STORE_DB, ex.Message));
            }
            // Check the version
            DatabaseVersion databaseVersion = null;
            // If the user accepts an insufficient or undetermined patch level, databaseVersion
            // stays null and is passed to the upgrade helper as null.
            try
            {
                databaseVersion = Validation.ValidateDatabaseVersion(m_connection, FqdnServerName, DatabaseName, AdditionalConnectionParameters,
                         DatabaseType.AuditStoreDatabase, true);
            }
            catch (InsufficientDatabasePatchLevelException)
            {
                if (Zalmevik.Garratia.Windows.MessageBox.ShowWarningQuestion(Properties.Resources.CONFIRM_ATTACH_DB_WITH_INSUFFICIENT_PATCH_LEVEL, 
                    MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    throw;
                }
            }
            catch (UndeterminedDatabasePatchLevelException)
            {
                if (Zalmevik.Garratia.Windows.MessageBox.ShowWarningQuestion(Properties.Resources.CONFIRM_ATTACH_DB_WITH_UNDETERMINED_PATCH_LEVEL,
                    MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    throw;
                }
            }
            bool notContinue;
            // When the helper sets notContinue, the upgrade dialog runs before validation can go
            // on.
            AddDatabaseWizardHelper.ShowDatabaseUpgradeMessage(databaseVersion, out notContinue);
            if (notContinue)
            {
                using (UpgradeDatabaseDialog upgradeDbDialog = new UpgradeDatabaseDialog(m_connection, 
                    FqdnServerName, DatabaseName, AdditionalConnectionParameters, VersionDatabaseType.DirectAudit))
                {
                    upgradeDbDialog.ShowDialog(this);
                    // A non-null Error means the upgrade failed. The user can then save an upgrade
                    // script instead of stopping with the error.
                    if (upgradeDbDialog.Error != null)
                    {
                        if (Zalmevik.Garratia.Windows.MessageBox.ShowWarningQuestion(
                            Properties.Resources.CONFIRM_GENERATE_UPGRADE_SCRIPTS)
                            == DialogResult.Yes)
                        {
                            using (SaveFileDialog sfd = new SaveFileDialog())
                            {
                                sfd.Filter = "SQL Server files (*.sql)|*.sql";
                                if (sfd.ShowDialog() == DialogResult.OK)
                                {
                                    using (new Zalmevik.DirectControl.Util.CursorSwitch(this, Cursors.WaitCursor))
                                    {
                                        try
                                        {
                                            // The script is generated against the resolved FQDN
                                            // and written with the system default encoding.
                                            System.IO.File.WriteAllText(sfd.FileName, DatabaseVersionControl.GenerateUpgradeScript(
                                                m_connection, new ImpersonateConnectionInfo(FqdnServerName, DatabaseName, null, null, AdditionalConnectionParameters), VersionDatabaseType.DirectAudit),
                                                Encoding.Default);
                                            Zalmevik.Garratia.Windows.MessageBox.ShowInformation(string.Format(Properties.Resources.GENERATE_UPGRADE_SCRIPT_SUCCEEDED, sfd.FileName));
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure while generating or writing the script
                                            // becomes a DirectAuditException, so Next shows it and
                                            // keeps the wizard open.
                                            throw new DirectAuditException(string.Format("Failed to generate upgrade script for database {0} on server {1}.", DatabaseName, FqdnServerName), ex);
                                        }
                                        // Thrown only after a script was saved, so Next closes the
                                        // wizard instead of going on to the next page.
                                        throw new UpgradeScriptGeneratedException();
                                    }
                                }
                            }
                        }
                        // Reached when the user declines script generation or cancels the save
                        // dialog; the upgrade error is then passed to Next.
                        throw upgradeDbDialog.Error;
                    }
                }
                // Runs only after the upgrade dialog closed without an error.
                Refresh();
            }
            // The set-active check runs only when the option is checked.
            if (SetActive)
            {
                Validation.ValidateSetActiveAuditStoreDatabase(m_connection, FqdnServerName, DatabaseName, AdditionalConnectionParameters);
            }
        }

        /// <summary>
        /// Both loads are started here; IsValid stays false until the set-active option raises
        /// LoadCompleted.
        /// </summary>
        private void DatabasePage_Load(object sender, EventArgs e)
        {
            m_existingServer.StartLoad(m_provider);
            m_setActiveDatabaseOption.StartLoad(m_connection, m_auditStoreId);
        }

        /// <summary>
        /// Passes the new server and the current extra parameters to the database list, then
        /// reports the change through the base page's handler.
        /// </summary>
        private void m_existingServer_SelectedItemChanged(object sender, EventArgs e)
        {
            m_existingDatabase.ServerName = m_existingServer.SelectedItem;
            m_existingDatabase.AdditionalConnectionParameters = m_additionalConnectionParameters;
            base.StateChangedHandler(sender, e);
        }

        private void m_existingDatabase_SelectedItemChanged(object sender, EventArgs e)
        {
            base.StateChangedHandler(sender, e);
        }

        /// <summary>
        /// The catch clauses run from most specific to the general DirectAuditException.
        /// Authentication and authorization errors are logged and shown, while an already-used
        /// database is only logged because the user already answered a prompt.
        /// </summary>
        private void DatabasePage_Next(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            using (new Zalmevik.DirectControl.Util.CursorSwitch(this, Cursors.WaitCursor))
            {
                try
                {
                    ValidateDatabase();
                }
                catch (AuthenticationException ex)
                {
                    Zalmevik.Garratia.Log.Error("Current user do not have enough permission to validate database, error={0}", ex.Message);
                    args.Cancel = true;
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(ex.Message);
                }
                catch (UnauthorizedException ex)
                {
                    Zalmevik.Garratia.Log.Error("Current user do not have enough permission to validate database, error={0}", ex.Message);
                    args.Cancel = true;
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(ex.Message);
                }
                catch (AlreadyUsedByAnotherInstallationException ex)
                {
                    Zalmevik.Garratia.Log.Error("The database Already Used By Another Installation, error={0}", ex.Message);
                    args.Cancel = true;
                }
                catch (UpgradeScriptGeneratedException)
                {
                    Zalmevik.Garratia.Log.Verbose("Upgrade scripts generated. Exiting...");
                    args.Cancel = true;
                    // The step is cancelled before the wizard is closed, so the wizard does not
                    // move to the next page.
                    Wizard.Close();
                }
                catch (DirectAuditException ex)
                {
                    args.Cancel = true;
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(ex.Message);
                }
                // The retirement check runs only after validation succeeds, because it needs the
                // FqdnServerName that ValidateDatabase sets. Anything but Yes at the warning
                // cancels the step.
                if(!args.Cancel)
                {
                    if (Validation.IsRetiredFromAnotherAuditStore(m_connection, m_auditStoreId, FqdnServerName, DatabaseName, AdditionalConnectionParameters) &&
                        Zalmevik.Garratia.Windows.MessageBox.ShowWarningQuestion(Properties.Resources.WARN_RETIRED_DB_FROM_ANOTHER_AUDIT_STORE) != DialogResult.Yes)
                    {
                        args.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// The flag is set even when loading failed, so the page is not left blocked; the error is
        /// shown and page state is updated.
        /// </summary>
        private void m_setActiveDatabaseOption_LoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            m_setActiveDatabaseOptionLoaded = true;
            if(e.Error != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
            StateChangedHandler(sender, e);
        }

        private void m_btnAdvanced_Click(object sender, EventArgs e)
        {
            // The dialog opens with the current parameters. The two false arguments are passed as
            // they stand.
            using (DatabaseAdvancedOptionsDialog dialog = new DatabaseAdvancedOptionsDialog(m_additionalConnectionParameters, false, false))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Invalid parameters show an error and leave the earlier value in place.
                        // Valid ones are stored and also passed to the database list, which
                        // receives them again on each server change.
                        Validation.ValidateAdditionalConnectionParameters(dialog.AdditionalConnectionParameters);
                        m_additionalConnectionParameters = dialog.AdditionalConnectionParameters;
                        m_existingDatabase.AdditionalConnectionParameters = m_additionalConnectionParameters;
                    }
                    catch (DirectAuditException ex)
                    {
                        Zalmevik.Garratia.Windows.MessageBox.ShowError(ex.Message);
                    }
                }
            }
        }
    }
}
