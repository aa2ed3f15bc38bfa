/*
 * Attaches a version 1 DirectAudit database to an Audit Store, or only generates its setup script,
 * depending on AttachDatabaseData.IsGenerateScript. The constructor stores the connection and
 * wizard data, and Run reads both. In attach mode, Run sets up the database if it is not ready and
 * grants the current management database's outgoing account. It then checks SQL Server SPNs, which
 * can end the run early, adds the database to the chosen Audit Store, adds the other management
 * databases' outgoing accounts, and publishes to AD. Non-fatal failures are collected into
 * AttachDatabaseResult.ErrorMessages instead of being thrown.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;
using System.Globalization;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using System.Security.Permissions;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase
{
    /// <summary>
    /// Attach v1 DirectAudit database task that implements the connection validation, N-Tier account setup
    /// and commit of attach database.
    /// </summary>
    public sealed class AttachDatabaseTask : AddDatabaseTaskBase
    {
        #region const

        /// <summary>
        /// Maximum progress in attached database
        /// 1. Check setup status
        /// 2. Create database if needed
        /// 3. Get management database
        /// 4. Add database to audit store
        /// 5. Add accounts to database
        /// </summary>
        private const int ATTACH_PROGRESS_MAX = 5;

        /// <summary>
        /// File name pattern with four placeholders, passed unformatted to
        /// CreateScriptTask.CreateV1DirectAuditDatabaseScriptFile, which fills it in.
        /// </summary>
        private const string SETUP_DATABASE = "V1DirectAudit_Setup_Database_{0}_{1}_{2}{3}.sql";
        #endregion        

        #region private

        /// <summary>
        /// Static so the script can be produced without a task instance; it only forwards to
        /// CreateScriptTask with this class's file name pattern.
        /// </summary>
        internal static string CreateDatabaseScriptFile(Connection m_connection, string database, string scriptLocation)
        {
            return CreateScriptTask.CreateV1DirectAuditDatabaseScriptFile(m_connection, database, scriptLocation, SETUP_DATABASE);
        }

        #endregion private

        #region AttachDatabaseTask

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection">API connection.</param>
        /// <param name="data">Wizard data.</param>
        /// <param name="progFunc">Progress reporting.</param>
        public AttachDatabaseTask(
            Connection connection,
            AttachDatabaseData data,
            ProgressFunc progFunc)
            :
            base(progFunc)
        {
            // Run reads both fields; the data struct is held as a copy, so later changes to the
            // caller's struct do not reach the task.
            m_connection = connection;
            m_data = data;
        }

        /// <summary>
        /// Gets the max value for progress.
        /// </summary>
        /// <value>The progress max.</value>
        protected override int ProgressMax
        {
            get 
            { 
                // Must agree with the number of ReportProgress calls on each path of Run: five in
                // attach mode and one in script mode.
                if (!m_data.IsGenerateScript)
                    return ATTACH_PROGRESS_MAX;
                else
                    return SCRIPT_PROGRESS_MAX;
            }
        }

        /// <summary>
        /// Gets or sets the status, with data bindings to the progress meeter.
        /// </summary>
        /// <value>The progress status.</value>
        protected override string ProgressStatus
        {
            get
            {
                if (!m_data.IsGenerateScript)
                {
                    // Status text follows the same mode flag as ProgressMax, so the meter's label
                    // and range always describe the same path.
                    return Resources.ADD_V1_DB_PROGRESS;
                }
                else
                {
                    return Resources.ADD_V1_DB_PROGRESS_SCRIPT;
                }
            }
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling")]
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode=true)]
        public AttachDatabaseResult Run(AddDatabaseShowMessageBox showMessageBox)
        {
            Log.Verbose("Attach DirectAudit v1 database to the Audit Store");
            Log.Verbose("Name: {0}, Server: {1}, Database: {2} AdditionalConnectionParameters: {3}", m_data.Name, m_data.Server, m_data.Database, m_data.AdditionalConnectionParameters);

            // Collects non-fatal errors from every step; only the SPN failure below stops the run,
            // and everything else goes on and is reported at the end.
            StringBuilder errMsg = new StringBuilder();            
            AttachDatabaseResult result = new AttachDatabaseResult();
            // Copied first so the caller can tell which result fields are filled, including on the
            // early SPN return.
            result.IsGenerateScript = m_data.IsGenerateScript;
            if (!m_data.IsGenerateScript)
            {
                //Database connection info
                ImpersonateConnectionInfo connectionInfo = new ImpersonateConnectionInfo(m_data.Server, m_data.Database, m_data.UserName, m_data.Password, m_data.AdditionalConnectionParameters);
                // One Installation instance serves the management database lookup, the Audit Store
                // lookup, the management database loop and AD publication.
                Installation install = m_connection.LoadInstall();
                //Show the current user
                WindowsIdentity current = WindowsIdentity.GetCurrent();
                // current.Name is also passed to V1DirectAuditDatabase.Setup below when the
                // database still needs setting up.
                Log.Verbose("Current user: {0} ({1})", current.Name, current.User.ToString());

                // First of five progress steps in attach mode.
                ReportProgress();

                //1. Setup v1 DirectAudit database
                if (!Validation.IsV1DirectAuditSetupReady(m_connection, connectionInfo))
                {
                    Log.Verbose("Set up V1 DirectAudit database");
                    // Runs only when the setup check fails, so an already prepared database is not
                    // set up again.
                    V1DirectAuditDatabase.Setup(connectionInfo, current.Name);
                }

                //2. Setup v1 DirectAudit database accounts
                Log.Verbose("Setup Audit Server database account");
                // The management database is the one this connection belongs to, found by
                // m_connection.DatabaseId; its outgoing account is granted access first.
                ManagementDatabase managementDatabase = install.GetManagementDatabase(m_connection.DatabaseId);
                Account account = managementDatabase.OutgoingAccount;
                // A system account is rejected: the error is recorded with the management database
                // and user name, and the attach continues without granting it.
                if (!account.IsSystemAccount)
                {
                    V1DirectAuditDatabase.SetupAuditServerAccount(connectionInfo, account);
                }
                else
                { 
                    //V1DirectAudit database cannot use local system and Audit Service account as database account.
                    errMsg.AppendFormat(
                        CultureInfo.CurrentCulture,
                        Resources.ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_V1_DB,
                        managementDatabase.Name, account.UserName);
                    errMsg.AppendLine();
                }

                // Second step; the status text switches to the SPN message while the check runs.
                ReportProgress(Resources.ADD_V1_DB_PROGRESS_FIXSPN);

                //Check SPN
                Log.Verbose("Check SQL Server SPN for V1 DirectAudit database");
                byte[] sid;
                string name;
                IList<string> required;
                // Fills the SPNs required for the SQL instance's service account, plus that
                // account's name and SID, all through out parameters.
                AuditStoreDatabase.GetSqlInstanceRequiredSPNs(m_connection, connectionInfo, out required, out name, out sid);
                
                // Copied to an array because CheckServiceAccountSPN and Log.ArrayToString take
                // string arrays.
                string[] requiredSPNs = new string[required.Count];
                required.CopyTo(requiredSPNs, 0);
                // The SID may be null, in which case the literal "null" is logged instead of hex
                // bytes.
                Log.Verbose(
                    "Required SQL Server SPN for service account '{0}' (SID '{1}'): {2}",
                    name,
                    sid != null ? BitConverter.ToString(sid) : "null",
                    Log.ArrayToString(requiredSPNs));

                CheckServiceAccountSPNResult spnResult = CheckServiceAccountSPN(m_connection, requiredSPNs, sid, showMessageBox);
                // The run returns early only when the SPNs are invalid and fixing them failed. If
                // they are invalid but the fix did not fail, the attach continues. On early return
                // the database is not added to the Audit Store and V1DirectAuditDatabase keeps its
                // default value.
                if (!spnResult.Valid && spnResult.SPNFixFailed)
                {
                    result.SPNFixFailed = spnResult.SPNFixFailed;
                    result.FixSPNScript = spnResult.FixSPNScript;
                    errMsg.AppendLine(spnResult.ErrorMessage);
                    result.ErrorMessages = errMsg.ToString();

                    return result;
                }

                ReportProgress();

                //3. Attach to Audit Store                
                Log.Verbose("Attach V1 DirectAudit database to Audit Store");
                // The target Audit Store comes from the wizard's AuditStoreId; the database is
                // registered under the user's friendly name.
                AuditStore auditStore = install.GetAuditStore(m_data.AuditStoreId);                
                V1DirectAuditDatabase database = auditStore.AddV1DirectAuditDatabase(
                    m_data.Name, m_data.Server, m_data.Database, m_data.AdditionalConnectionParameters);

                ReportProgress();

                //4. Add V1DirectAudit database accounts to this database
                Log.Verbose("Add Audit Server database accounts to this database");
                // Accounts already in the database are skipped in the loop below. If reading them
                // fails, the list stays partial or empty and more add attempts may follow.
                List<Account> excludeAccounts = new List<Account>();
                try
                {
                    foreach (Account acct in database.DatabaseAccounts)
                        excludeAccounts.Add(acct);
                }
                catch (DirectAuditException ex)
                { 
                    // This exception should not affect the function because the ExcludeAccounts is just used 
                    // as new account exclusion input for InstallUtility ManagementDatabase.
                    // It will log in log file so user would notice the main exception in new management UI.
                    Log.Error("Failed to get existing database accounts in this database, error={0}", ex.Message);
                }
                // Each management database's outgoing account is added separately, so one failure
                // is recorded and the loop moves on to the next.
                foreach (ManagementDatabase db in install.ManagementDatabases)
                {
                    Account outgoingAccount = null;
                    try
                    {                        
                        // Outgoing database account of this Audit Store database
                        outgoingAccount = db.OutgoingAccount;
                        // Add the database account to the Audit Store database
                        if (!excludeAccounts.Contains(outgoingAccount))
                        {
                            // System accounts are refused here for the same reason as in step 2,
                            // with the same error text.
                            if(!outgoingAccount.IsSystemAccount)
                            {
                                Log.Verbose("Add database account '{0}'", outgoingAccount.UserName);
                                database.AddDatabaseAccount(
                                    outgoingAccount.UserName, outgoingAccount.IsWindowsAuthentication);
                            }
                            else
                            {
                                errMsg.AppendFormat(
                                    CultureInfo.CurrentCulture,
                                    Resources.ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_V1_DB,
                                    db.Name, outgoingAccount.UserName);
                                errMsg.AppendLine();
                            }
                        }
                    }
                    catch (DirectAuditException ex)
                    {                        
                        Log.Error("Failed to add database account of Audit Server '{0}' to this database, error={1}", db.Name, ex.Message);
                        // Only collect error messages to be showed on success page.
                        // Database account that failed to be added to the database may cause Audit Server
                        // fail to connect the database.
                        bool sqlAccountOwnerNotExists =
                            outgoingAccount != null &&
                            !outgoingAccount.IsWindowsAuthentication &&
                            ex is ObjectNotFoundException;
                        string errDetail = sqlAccountOwnerNotExists ?
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Resources.ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_THIS_DB,
                                outgoingAccount.UserName,
                                db.Name) :
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Resources.ERROR_ADD_DATABASE_ACCOUNT_TO_THIS_DB,
                                db.Name,
                                ex.Message);
                        errMsg.Append(errDetail);
                        errMsg.AppendLine();
                    }
                }                

                // Fourth step, after all accounts have been tried.
                ReportProgress();

                //5. Publish to AD
                Log.Verbose("Publish information to AD");
                try
                {
                    // Publishing covers the whole installation, not only the new database; a
                    // failure is logged and added to the error text but does not undo the attach.
                    ADPublication adPublication = new ADPublication(install);
                    adPublication.PublishAll();
                }
                catch (DirectAuditException de)
                {
                    Log.Error("Failed to publish to AD, error={0}", de.Message);
                    errMsg.AppendLine(de.Message);
                }

                // Empty when no step failed; the caller gets this text together with the new
                // database's data.
                result.ErrorMessages = errMsg.ToString();

                //Create return result
                result.V1DirectAuditDatabase = new DatabaseData(database);
            }
            else
            { 
                // Script mode does a single step, matching SCRIPT_PROGRESS_MAX, and touches no
                // server state other than what script creation reads.
                ReportProgress();
                Log.Verbose("Generating SQL database script to setup v1 DirectAudit database");               
                // The result holds the created script file as returned by CreateScriptTask, for
                // the wizard to show.
                result.SetupDatabaseScriptFile = AttachDatabaseTask.CreateDatabaseScriptFile(
                    m_connection, m_data.Database, m_data.ScriptLocation);
            }

            return result;
        }
        #endregion


        #region Private

        private Connection m_connection;
        private AttachDatabaseData m_data;
        /// <summary>
        /// One step, for the single ReportProgress call in script mode.
        /// </summary>
        private const int SCRIPT_PROGRESS_MAX = 1;
        #endregion
    }
}
