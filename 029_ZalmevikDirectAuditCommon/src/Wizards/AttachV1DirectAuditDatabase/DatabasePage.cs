/*
 * Wizard page where the user picks a version 1 DirectAudit database, either from a discovered list
 * or by choosing a server and database by hand. The two radio buttons switch which panel is
 * enabled and which source ServerName and DatabaseName read from. On Next, the page resolves the
 * server's FQDN and then runs ValidateDatabase with the current user, which checks rights,
 * existence, database type, setup readiness and version. Permission failures during that check are
 * only logged, and HasPermission then stays false. Other DirectAudit errors cancel the step. The
 * Advanced button stores extra connection-string parameters only after they pass validation.
 */
extern alias gateway;
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.Garratia.Windows;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;
using System.Security;
using Zalmevik.DirectAudit.Common.Dialogs;
using Microsoft.VisualBasic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.Garratia;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase
{
    /// <summary>
    /// Attach v1 DirectAudit database wizard page for database selection
    /// </summary>
    public partial class DatabasePage : WizardPage
    {
        #region WizardPage 
        /// <summary>
        /// ctor of Database page
        /// </summary>
        /// <param name="provider">Active directory information provider</param>
        /// <param name="connection">Gateway database connection</param>
        /// <param name="auditStoreId">The audit store that the user want to attach database to in the gateway database.</param>
        public DatabasePage(Logic.Api.AD.Provider provider, Connection connection, int auditStoreId) 
        {
            // InitializeComponent runs first so m_database exists before the provider and
            // connection are handed to it.
            InitializeComponent();
            m_provider = provider;
            m_connection = connection;
            m_auditStoreId = auditStoreId;

            // Pass this provider to the lists
            m_database.Provider = provider;
            // Only the manual database list gets the provider and connection here; the server and
            // discovered lists get the provider when loading starts in DatabasePage_Load.
            m_database.Connection = connection;
        }

        /// <summary>
        /// Override the base class IsValid to validate the page state
        /// </summary>
        public override bool IsValid
        {
            // Both names come from whichever source the selected radio button points to, so
            // switching modes re-evaluates validity.
            get
            {
                // return valid if the server list and the database list are not empty
                return ServerName.Length > 0 && DatabaseName.Length > 0;
            }
        }

        /// <summary>
        /// Gets fqdn server name, only available after validation.
        /// </summary>
        public string FqdnServerName
        {
            // Set only in DatabasePage_Next, so it stays null until Next has resolved the server.
            get { return m_fqdnServerName; }
        }

        #endregion

        #region Page states

        private string ServerName
        {
            get
            {
                // Starts empty so that, in discover mode with nothing selected, IsValid sees
                // length 0.
                string server = string.Empty;
                if (m_discoverOption.Checked)
                {
                    // Data from list
                    V1DirectAuditData? data = m_databaseList.SelectedItem;
                    // SelectedItem is nullable; no selection yields the empty string rather than
                    // an exception.
                    if (data != null)
                    {
                        server = data.Value.Server;
                    }
                }
                else
                {
                    // In manual mode the server comes straight from the server list's current
                    // item.
                    server = m_server.SelectedItem;
                }

                return server;
            }
        }

        /// <summary>
        /// Gets the database name selected by the user
        /// </summary>
        /// <value>The database name.</value>
        public string DatabaseName
        {
            get
            {
                // Mirrors ServerName: the discovered item's database in discover mode, otherwise
                // the manual list's item.
                string database = string.Empty;
                if (m_discoverOption.Checked)
                {
                    // Data from list
                    V1DirectAuditData? data = m_databaseList.SelectedItem;
                    if (data != null)
                    {
                        database = data.Value.Database;
                    }
                }
                else
                {
                    database = m_database.SelectedItem;
                }

                return database;
            }
        }

        /// <summary>
        /// Gets the additional connection parameters.
        /// </summary>
        /// <value>The additional connection parameters.</value>
        public string AdditionalConnectionParameters
        {
            // Null until a value entered through the Advanced button passes validation.
            get { return m_additionalConnectionParameters; }
        }

        /// <summary>
        /// Gets whether current user has the permission to attach using the database.
        /// </summary>
        public bool HasPermission
        {
            get { return m_hasPermission; }
        }

        #endregion 

        #region Validation

        /// <summary>
        /// Needs FqdnServerName, so it must run after DatabasePage_Next has resolved it. Any check
        /// that fails throws, and because the flag is cleared first, HasPermission is true only
        /// when every check passes. Null username and password, as passed from DatabasePage_Next,
        /// are forwarded unchanged to the connection info.
        /// </summary>
        public void ValidateDatabase(string username, string password)
        { 
            m_hasPermission = false;
            ImpersonateConnectionInfo connectionInfo =
                    new ImpersonateConnectionInfo(FqdnServerName, DatabaseName,
                    username, password, AdditionalConnectionParameters);

            // Server and name checks come before the rights and existence checks, so a bad name
            // fails without further queries.
            Validation.ValidateServer(m_connection, connectionInfo);
            Validation.ValidateDatabaseName(DatabaseName);

            // Check whether the database has been added
            if (!Validation.AllowManageAuditStoreDatabases(m_connection, m_auditStoreId))
            {
                // The user must be allowed to manage databases of this Audit Store before the
                // database itself is inspected.
                throw new DirectAuditException(Resources.ERROR_ADD_AUDIT_STORE_DB_INSUFFICIENT_RIGHT);
            }

            if (!Validation.DatabaseExists(m_connection, connectionInfo))
            {
                throw new DirectAuditException(Resources.ERROR_DATABASE_NOT_FOUND);
            }

            // Confirms the existing database is a version 1 DirectAudit database before its setup
            // state is read.
            Validation.ValidateV1DirectAuditDatabase(m_connection, connectionInfo);

            //Check v1 DirectAudit database setup status and permission
            if (!Validation.IsV1DirectAuditSetupReady(m_connection, connectionInfo))
            {
                // A database that is not set up yet needs setup rights, because the attach task
                // will set it up.
                Validation.ValidateSetupV1DatabasePermission(connectionInfo);
            }
            else
            {
                //Check the database's version
                DatabaseVersion databaseVersion = Validation.ValidateDatabaseVersion(m_connection, connectionInfo, DatabaseType.V1DirectAudit);

                // Set by ShowDatabaseUpgradeMessage to say whether the user chose to upgrade.
                bool upgradeUser;
                //Showing error message
                AddDatabaseWizardHelper.ShowDatabaseUpgradeMessage(databaseVersion, out upgradeUser);

                if (upgradeUser)
                {
                    //Show Upgrade Database dialog
                    using (UpgradeDatabaseDialog dlg = new UpgradeDatabaseDialog(FqdnServerName, DatabaseName, AdditionalConnectionParameters, username, password, VersionDatabaseType.V1DirectAudit))
                    {
                        // Modal over this page; an error the dialog recorded is rethrown, so a
                        // failed upgrade fails validation.
                        dlg.ShowDialog(this);
                        if (dlg.Error != null)
                        {
                            throw dlg.Error;
                        }
                    }
                }
            }

            // Reached only when no check above threw.
            m_hasPermission = true;
        }

        private void DatabasePage_Next(object sender, global::Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            // The wait cursor covers both FQDN resolution and validation, and the using block
            // restores the normal cursor.
            using (CursorSwitch cursor = new CursorSwitch(this, Cursors.WaitCursor))
            {
                try
                {
                    //Resolve the FQDN of the selected server instance
                    //Only the result FQDN name of the SQL instance name is saved no matter what server it is.
                    m_fqdnServerName = ServerInstance.GetFqdnServerName(m_provider.Forest, ServerName);
                }
                catch (DirectAuditException de)
                {
                    // An unresolved server cancels the move to the next page with a warning, and
                    // validation is then skipped.
                    args.Cancel = true;
                    global::Zalmevik.Garratia.Windows.MessageBox.ShowWarning(de.Message);
                }

                if (!args.Cancel)
                {
                    // Validate the connection
                    try
                    {
                        // Validates as the current user. Authentication and authorization failures
                        // are only logged, leaving HasPermission false without blocking Next. They
                        // are caught ahead of the general DirectAuditException handler, which
                        // cancels Next and shows the error.
                        ValidateDatabase(null, null);
                    }
                    catch (AuthenticationException ae) 
                    {
                        Log.Error("Current user do not have enough permission to validate database, error={0}", ae.Message);
                    }
                    catch (UnauthorizedException ue)
                    {
                        Log.Error("Current user do not have enough permission to validate database, error={0}", ue.Message);
                    }
                    catch (DirectAuditException de)
                    {
                        args.Cancel = true;
                        global::Zalmevik.Garratia.Windows.MessageBox.ShowError(de.Message);
                    }
                }
            }
        }

        #endregion
                        
        #region UI handler
        private void DatabasePage_Load(object sender, EventArgs e)
        {
            // Both lists start loading when the page loads, not in the constructor.
            m_server.StartLoad(m_provider);
            m_databaseList.StartLoad(m_provider);
        }

        private void m_discoverOption_CheckedChanged(object sender, EventArgs e)
        {
            // Only the chosen option's panel is enabled; each radio handler toggles its own panel,
            // and StateChangedHandler lets the wizard re-check IsValid.
            m_discoverPanel.Enabled = m_discoverOption.Checked;
            StateChangedHandler(sender, e);
        }

        private void m_selectOption_CheckedChanged(object sender, EventArgs e)
        {
            m_selectPanel.Enabled = m_selectOption.Checked;
            StateChangedHandler(sender, e);
        }

        private void m_server_SelectedItemChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
            // Passes the chosen server and the current extra parameters to the database list so it
            // can list that server's databases.
            m_database.ServerName = m_server.SelectedItem;
            m_database.AdditionalConnectionParameters = m_additionalConnectionParameters;
        }

        private void m_database_SelectedItemChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_databaseList_ItemSelectionChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_btnAdvanced_Click(object sender, EventArgs e)
        {
            // The previous parameters are offered as the default text, and the dialog uses the
            // default screen position (-1, -1).
            String input = Interaction.InputBox(
                    "Enter additional connection string parameters",
                    "Additional Connection Parameters",
                    m_additionalConnectionParameters, -1, -1);

            // The stored parameters are replaced only when the new text passes validation;
            // otherwise an error is shown and the old value is kept.
            try
            {
                // Validate
                Validation.ValidateAdditionalConnectionParameters(input);

                // OK
                m_additionalConnectionParameters = input;
            }
            catch (DirectAuditException de)
            {
                global::Zalmevik.Garratia.Windows.MessageBox.ShowError(de.Message);
            }
        }
        #endregion

        #region Member variables
        private int m_auditStoreId;
        private Logic.Api.AD.Provider m_provider;
        private Connection m_connection;
        private string m_fqdnServerName;
        /// <summary>
        /// Cleared at the start of ValidateDatabase and set true only at its end.
        /// </summary>
        private bool m_hasPermission = false;
        private DatabaseVersion m_databaseVersion;
        /// <summary>
        /// Used for both the database list's connections and the validation connection info.
        /// </summary>
        private string m_additionalConnectionParameters;
        #endregion

    }
}
