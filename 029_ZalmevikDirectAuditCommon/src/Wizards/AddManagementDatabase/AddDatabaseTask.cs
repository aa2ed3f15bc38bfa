extern alias gateway;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Properties;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;
using Subnet = Zalmevik.DirectAudit.Common.Logic.Api.Subnet;

namespace Zalmevik.DirectAudit.Common.Wizards.AddManagementDatabase
{
    /// <summary>
    /// Adds a management database to the installation, or only writes its two SQL setup scripts,
    /// depending on IsGenerateScript.
    /// </summary>
    public sealed class AddDatabaseTask : Task
    {
        /// <summary>
        /// Script Step(1) Setup Server, Step(2) Setup Database
        /// </summary>
        private const int SCRIPT_PROGRESS_MAX = 2;

        /// <summary>
        /// Create Step(1) Setup Server, Step(2) Upgrade administrator and setup owner, Step(3) Add DBB to installation,
        /// Step(4) add sites to DBB, Step(5) add account to audit stores, Step(6) Publish, Step(7) Grant administrator permissions
        /// </summary>
        private const int CREATE_PROGRESS_MAX = 7;

        /// <summary>
        /// The placeholders {0} to {3} are filled by CreateScriptTask. The Script1 and Script2
        /// prefixes give the order in which the scripts are run.
        /// </summary>
        private const string SETUP_SERVER = "Script1_Management_Setup_Server_{0}_{1}_{2}{3}.sql";
        internal const string SETUP_DATABASE = "Script2_Management_Database_{0}_{1}_{2}{3}.sql";

        /// <summary>
        /// The connection to use to connect for access to the installation
        /// </summary>
        private Connection m_connection;

        /// <summary>
        /// All data input from wizard
        /// </summary>
        private AddDatabaseData m_data;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="connection">The connection to use. Cannot be null.</param>
        /// <param name="data">The name of the data. Cannot be null.</param>
        /// <param name="progFunc">The progress function to use. This can be null.</param>
        public AddDatabaseTask(Connection connection, AddDatabaseData data, ProgressFunc progFunc)
            : base(progFunc)
        {
            m_connection = connection;
            m_data = data;
        }

        /// <summary>
        /// Gets the max specified by this task
        /// </summary>
        protected override int ProgressMax
        {
            get
            {
                // Must match the number of ReportProgress calls in each branch of Run. In create
                // mode, step 1 is skipped when the database already has content, so the bar can
                // end one short.
                return m_data.IsGenerateScript ? SCRIPT_PROGRESS_MAX : CREATE_PROGRESS_MAX;
            }
        }

        /// <summary>
        /// Gets the status specified by this task
        /// </summary>
        protected override string ProgressStatus
        {
            get
            {
                return m_data.IsGenerateScript ? Resources.ADD_MGNT_DB_PROGRESS_SCRIPT : Resources.ADD_MGNT_DB_PROGRESS_DATABASE;
            }
        }

        /// <summary>
        /// Create sql script file to create server.
        /// </summary>
        internal static string CreateServerScriptFile(string database, string scriptLocation)
        {
            return CreateScriptTask.CreateManagementServerScriptFile(database, scriptLocation, SETUP_SERVER);
        }

        /// <summary>
        /// Create sql script file to create database.
        /// </summary>
        internal static string CreateDatabaseScriptFile(string database, string scriptLocation, string customExecuteAs)
        {
            return CreateScriptTask.CreateManagementDatabaseScriptFile(database, scriptLocation, SETUP_DATABASE, customExecuteAs);
        }

        /// <summary>
        /// Record the user,who create this DBB,will be management administrator/owner
        /// Get all audit stores, get all v1 audit store databases add database account to each of them
        /// </summary>
        /// <returns>The result</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Database Creation requires accessing Configuration API and GatewayDataAccess classes.")]
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public AddDatabaseResult Run()
        {
            Log.Verbose("Add Audit Server to the installation");
            Log.Verbose("Name: {0}, Server: {1}, Database: {2} AdditionalConnectionParameters: {3}",
                m_data.Name, m_data.Server, m_data.Database, m_data.AdditionalConnectionParameters);

            StringBuilder errors = new StringBuilder();
            AddDatabaseResult result = new AddDatabaseResult();
            result.IsGenerateScript = m_data.IsGenerateScript;

            // Create a Audit Store in DA
            if (!m_data.IsGenerateScript)
            {
                // UserName and Password are used only in this branch. Script generation never
                // connects.
                ImpersonateConnectionInfo connInfo = new ImpersonateConnectionInfo(m_data.Server, m_data.Database, m_data.UserName, m_data.Password, m_data.AdditionalConnectionParameters);

                Installation installation = m_connection.LoadInstall();
                // Add the current user as administrator (same as the "Run As" user)
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                // The SID bytes are captured once and reused for SetupAdministrator and for the
                // final permission grant, so both refer to the same user.
                byte[] sidValue = new byte[currentUser.User.BinaryLength];
                currentUser.User.GetBinaryForm(sidValue, 0);
                Log.Verbose("Current user: {0} ({1})", currentUser.Name, currentUser.User.ToString());

                // Schema setup runs only for a missing or empty database. A populated one keeps
                // its content, and only the administrator and owner are refreshed.
                if (!Validation.DatabaseExists(connInfo) || Validation.IsEmptyDatabase(m_connection, connInfo))
                {
                    //****
                    //... REPORT PROGRESS : STEP 1 of 7
                    //****
                    ReportProgress();

                    Log.Verbose("Create Audit Server");
                    ManagementDatabase.Setup(installation.Name, connInfo, String.Empty, String.Empty, String.Empty, this.m_data.CustomExecuteAs);
                }

                //****
                //... REPORT PROGRESS : STEP 2 of 7
                //****
                ReportProgress();

                Log.Verbose("Upgrade Administrator");
                ManagementDatabase.SetupAdministrator(connInfo, currentUser.Name, sidValue);
                Log.Verbose("Setup owner");
                ManagementDatabase.SetupOwner(connInfo);

                //****
                //... REPORT PROGRESS : STEP 3 of 7
                //****
                ReportProgress();

                Log.Verbose("Add Audit Server to Installation");
                ManagementDatabase managementDB = installation.AddManagementDatabase(m_data.Server, m_data.Database, m_data.AdditionalConnectionParameters);
                managementDB.Name = m_data.Name;
                // The database is committed before the outgoing account and sites are set, so it
                // exists in the installation even if a later step throws.
                managementDB.Commit();

                Log.Verbose("Setting outgoing account to Audit Server");
                Account outgoingAccount = managementDB.OutgoingAccount;
                if (outgoingAccount == null)
                {
                    // When no account is configured, an empty default account is assigned, so the
                    // account check below always has an object.
                    managementDB.OutgoingAccount = new Account(String.Empty, String.Empty, true);
                    outgoingAccount = managementDB.OutgoingAccount;
                }

                //****
                //... REPORT PROGRESS : STEP 4 of 7
                //****
                ReportProgress();

                Log.Verbose("Add sites to Audit Server");
                List<Site> sites = new List<Site>();
                // ADSites and Subnets must be non-null arrays, because foreach over null throws.
                // Pass empty arrays when there are no sites.
                foreach (string definition in m_data.ADSites)
                {
                    sites.Add(new ADSite(definition));
                }
                foreach (string definition in m_data.Subnets)
                {
                    sites.Add(new Subnet(definition));
                }
                managementDB.SetSites(sites.ToArray());

                //****
                //... REPORT PROGRESS : STEP 5 of 7
                //****
                ReportProgress();

                Log.Verbose("Add database account to Audit Stores and v1 databases");
                // The outgoing account is added to each audit store database only for a non-system
                // account. A system account gets a single message instead.
                if (!(outgoingAccount).IsSystemAccount)
                {
                    foreach (AuditStore auditStore in installation.AuditStores)
                    {
                        foreach (AuditStoreDatabase db in auditStore.AuditStoreDatabases)
                        {
                            try
                            {
                                db.AddDatabaseAccount(outgoingAccount.UserName, outgoingAccount.IsWindowsAuthentication);
                            }
                            catch (DirectAuditException ex)
                            {
                                Log.Error("Failed to add this database account to Audit Store: {0}, error={1}",
                                                        db.Name,
                                                        ex.Message);
                                //Only log "database account" not found in Audit Store as database account and SQL driver are optional column and
                                //could also be the account for v1 databases that user chooses "Manually" for management configuring login.
                                //With this exception, we will not record the error message so later the audit store will still be loaded.
                                string error = (outgoingAccount != null && !outgoingAccount.IsWindowsAuthentication && ex is ObjectNotFoundException) ? String.Format(CultureInfo.CurrentCulture, Resources.ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_AUDIT_STORE_DB, outgoingAccount.UserName, db.Name) : String.Format(CultureInfo.CurrentCulture, Resources.ERROR_ADD_DATABASE_ACCOUNT_TO_AUDIT_STORE_DB, db.Name, ex.Message);
                                errors.Append(error);
                                errors.AppendLine();
                            }
                        }
                    }
                }
                else
                {
                    errors.AppendFormat(CultureInfo.CurrentCulture, Resources.ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_AUDIT_STORE_DBS, outgoingAccount.UserName).AppendLine();
                }

                //****
                //... REPORT PROGRESS : STEP 6 of 7
                //****
                ReportProgress();

                Log.Verbose("Publish information to AD");
                try
                {
                    ADPublication adPublication = new ADPublication(installation);
                    adPublication.PublishAll();
                }
                catch (DirectAuditException ex)
                {
                    Log.Error("Failed to publish to AD, error={0}", ex.Message);
                    // A publication failure is recorded but does not stop the permission grant
                    // below.
                    errors.Append(ex.Message);
                }

                //****
                //... REPORT PROGRESS : STEP 7 of 7
                //****
                ReportProgress();

                //Since this is the Database created by current user, he/she 
                //will be the administrator
                Log.Verbose("Granting administrator permissions to current user");
                Trustee trustee = new Trustee(sidValue, gateway::Zalmevik.DirectAudit.GatewayDatabase.TrusteeType.User);
                // The grant comes last, after publication, so it runs even when earlier steps only
                // logged errors.
                managementDB.AddPermission(trustee, ManagementDatabase.AdministratorPermission);

                // An empty ErrorMessages means full success. Callers use IsNullOrEmpty to choose
                // the success text.
                result.ErrorMessages = errors.ToString();
                result.Database = new DatabaseData(managementDB);
            }
            else
            {
                //****
                //... REPORT PROGRESS : STEP 1 of 2
                //****
                ReportProgress();

                Log.Verbose("Generate SQL server script to create Audit Server");
                // In script mode, Database and ErrorMessages stay at their defaults. Only the two
                // file paths are filled in.
                result.SetupServerScriptFile = CreateServerScriptFile(m_data.Database, m_data.ScriptLocation);

                //****
                //... REPORT PROGRESS : STEP 2 of 2
                //****
                ReportProgress();

                Log.Verbose("Generate SQL database script to create Audit Server");
                result.SetupDatabaseScriptFile = CreateDatabaseScriptFile(m_data.Database, m_data.ScriptLocation, m_data.CustomExecuteAs);
            }

            return result;
        }
    }
}
