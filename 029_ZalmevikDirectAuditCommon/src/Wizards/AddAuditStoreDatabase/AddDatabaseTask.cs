/*
 * Adds a database to an Audit Store, or writes two SQL setup scripts for someone to run later in
 * its place. AddDatabaseTask.Run takes one of two branches based on IsGenerateScript. The create
 * branch loads the installation and rejects management databases newer than the embedded version.
 * It then creates the database if it is missing or empty, prepares accounts and checks SQL Server
 * SPNs. Next it registers the database with the store, copies management and collector accounts,
 * can make the database active, and publishes to AD. Problems from the later steps are gathered
 * into one error text rather than thrown. The outcome comes back in an AddDatabaseResult, which
 * holds a DatabaseData snapshot of the new database.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using DB = Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Logic.Api;
using System.Security.Permissions;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.Properties;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;


namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase
{
	/// <summary>
	/// Encapsulates the properties of an Audit Store database target.
	/// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
	public struct DatabaseData
	{
		/// <summary>
		/// Copies the identity and configuration fields in every case, but reads the usage,
		/// activity and IsRetired figures only when the database is Online. A null in those
		/// properties therefore means "not read", not zero or false. A null argument throws
		/// ArgumentNullException.
		/// </summary>
		public DatabaseData(Logic.Api.DB.AuditStoreDatabase database)
		{
			if (database == null)
				throw new ArgumentNullException("database");

			m_id = database.Id;
			m_guid = database.Guid;
			m_name = database.Name;
			m_server = database.ServerName;
			m_database = database.DatabaseName;
			m_additionalConnectionParameters = database.AdditionalConnectionParameters;
			m_machine = database.MachineName;
			m_isActive = database.IsActiveDatabase;
            m_allowDelete = database.AllowDelete;

			// A struct constructor must assign every field before it returns, and the Online
			// branch below may not run, so all the nullable figures start as null.
			m_isRetired = null;
			m_diskUsage = null;
			m_diskUsageUnallocated = null;
			m_recordCount = null;
			m_activeStartTime = null;
			m_activeEndTime = null;
			m_connectedCollectorCount = null;

			m_status = database.Status;

			if (m_status == Logic.Api.DB.DatabaseStatus.Online)
			{
				m_diskUsage = database.DiskUsage;
				m_diskUsageUnallocated = database.DiskUsageUnallocated;
				m_recordCount = database.RecordCount;
				m_activeStartTime = database.ActiveStartTime;
				m_activeEndTime = database.ActiveEndTime;
				m_connectedCollectorCount = database.ConnectedCollectorCount;
				m_isRetired = database.IsRetiredDatabase;
			}
		}

		public Guid Guid { get { return m_guid; } }
		public int Id { get { return m_id; } }
		public string Name { get { return m_name; } }
		public string Server { get { return m_server; } }
		public string Database { get { return m_database; } }
		public string AdditionalConnectionParameters { get { return m_additionalConnectionParameters; } }
		public string Machine { get { return m_machine; } }
		public bool IsActive { get { return m_isActive; } }
		public bool? IsRetired { get { return m_isRetired; } }
		public bool AllowDelete { get { return m_allowDelete; } }
		public DB.DatabaseStatus Status { get { return m_status; } }
		public int? DiskUsage { get { return m_diskUsage; } }
		public int? DiskUsageUnallocated { get { return m_diskUsageUnallocated; } }
		public int? RecordCount { get { return m_recordCount; } }
		public DateTime? ActiveStartTime { get { return m_activeStartTime; } }
		public DateTime? ActiveEndTime { get { return m_activeEndTime; } }
		public int? ConnectedCollectorCount { get { return m_connectedCollectorCount; } }

		/// <summary>
		/// Writes the type name and six identity fields, one per line, each prefixed with "&gt; ".
		/// Status, flags and the nullable figures are left out. A null string shows as nothing
		/// after "= ".
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.AppendLine(typeof(DatabaseData).FullName);
			buffer.Append("> m_id = ");
			buffer.AppendLine(m_id.ToString());
			buffer.Append("> m_guid = ");
			buffer.AppendLine(m_guid.ToString());
			buffer.Append("> m_name = ");
			buffer.AppendLine(m_name);
			buffer.Append("> m_server = ");
			buffer.AppendLine(m_server);
			buffer.Append("> m_database = ");
			buffer.AppendLine(m_database);
			buffer.Append("> m_machine = ");
			buffer.AppendLine(m_machine);
			return buffer.ToString();
		}

		private int m_id;
		private Guid m_guid;
		private string m_name;
		private string m_server;
		private string m_database;
		private string m_additionalConnectionParameters;
		private string m_machine;
		private bool m_isActive;
        private bool? m_isRetired;
		private bool m_allowDelete;
		private DB.DatabaseStatus m_status;

		private int? m_diskUsage;
		private int? m_diskUsageUnallocated;
		private int? m_recordCount;
		private DateTime? m_activeStartTime;
		private DateTime? m_activeEndTime;
		private int? m_connectedCollectorCount;
	}

	/// <summary>
	/// Status data of the task object.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
	public struct AddDatabaseResult
	{
		/// <summary>
		/// Stays at its default value in the script branch and when Run returns early after a
		/// failed SPN fix. It is filled only at the end of a completed create branch.
		/// </summary>
		public DatabaseData AuditStoreDatabase { get; set; }
		public bool IsGenerateScript { get; set; }
		public string SetupServerScriptFile { get; set; }
		public string SetupDatabaseScriptFile { get; set; }
		public string ErrorMessages { get; set; }

		/// <summary>
		/// Set only when the SPN check reports both invalid and a failed fix. In that case Run
		/// returns straight away with these two fields and the error text.
		/// </summary>
		public bool SPNFixFailed { get; set; }
		public string FixSPNScript { get; set; }

		/// <summary>
		/// SPNFixFailed and FixSPNScript are not included. On a default value, the nested
		/// DatabaseData.ToString prints empty strings.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.AppendLine(typeof(AddDatabaseResult).FullName);
			buffer.Append("> AuditStoreDatabase = ");
			buffer.AppendLine(AuditStoreDatabase.ToString());
			buffer.Append("> IsGenerateScript = ");
			buffer.AppendLine(IsGenerateScript.ToString());
			buffer.Append("> SetupServerScriptFile = ");
			buffer.AppendLine(SetupServerScriptFile);
			buffer.Append("> SetupDatabaseScriptFile = ");
			buffer.AppendLine(SetupDatabaseScriptFile);
			buffer.Append("> ErrorMessages = ");
			buffer.AppendLine(ErrorMessages);
			return buffer.ToString();
		}
	}

	/// <summary>
	/// Task to add a database target.
	/// </summary>
	public sealed class AddDatabaseTask : AddDatabaseTaskBase
	{
		#region Constructor

		public AddDatabaseTask(Connection connection, AddDatabaseData data, ProgressFunc progFunc)
			: base(progFunc)
		{
			m_connection = connection;
			m_data = data;
		}

		#endregion

		#region Constants

		/// <summary>
		/// These values must match the calls Run makes. The create branch calls ReportProgress
		/// seven times, counting the single call in whichever SPN branch runs. The script branch
		/// calls it twice.
		/// </summary>
		private const int SCRIPT_PROGRESS_MAX = 2;
		private const int CREATE_PROGRESS_MAX = 7;

		/// <summary>
		/// Name patterns with four placeholders, handed to CreateScriptTask. The Script1 and
		/// Script2 prefixes put the server script ahead of the database script in a sorted listing.
		/// </summary>
		private const string SETUP_SERVER = "Script1_AuditStore_Setup_Server_{0}_{1}_{2}{3}.sql";
		private const string SETUP_DATABASE = "Script2_AuditStore_Setup_Database_{0}_{1}_{2}{3}.sql";
		#endregion

		#region Protected properties

		protected override int ProgressMax
		{
			get
			{
				if (!m_data.IsGenerateScript)
					return CREATE_PROGRESS_MAX;
				return SCRIPT_PROGRESS_MAX;
			}
		}

		protected override string ProgressStatus
		{
			get
			{
				// The attach check comes first, so an attach request shows the attach text even
				// when IsGenerateScript is also set.
				if (m_data.IsAttach)
					return Resources.ATTACH_AUDIT_STORE_DB_PROGRESS;
				if (!m_data.IsGenerateScript)
					return Resources.ADD_AUDIT_STORE_DB_PROGRESS;
				return Resources.ADD_AUDIT_STORE_DB_PROGRESS_SCRIPT;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Thin wrappers that pass this class's private name patterns to CreateScriptTask. They are
		/// internal so other code can produce the same file names.
		/// </summary>
		internal static string CreateServerScriptFile(string database, string scriptLocation, bool isAwsRds)
		{
			return CreateScriptTask.CreateAuditStoreServerScriptFile(database, scriptLocation, SETUP_SERVER, isAwsRds);
		}

		internal static string CreateDatabaseScriptFile(Connection connection, string database, string scriptLocation, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled)
		{
			return CreateScriptTask.CreateAuditStoreDatabaseScriptFile(connection, database, scriptLocation, SETUP_DATABASE, customExecuteAs, isAwsRds, integrityCheckEnabled);
		}

		/// <summary>
		/// Exceptions from loading the installation, the version check, database setup and store
		/// registration propagate to the caller. After registration, failures in individual steps
		/// are logged and added to ErrorMessages, and the run continues.
		/// </summary>
		[SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public AddDatabaseResult Run(AddDatabaseShowMessageBox showMessageBox)
		{
			Log.Verbose("Add Audit Store database (Name: {0}, Server: {1}, Database: {2} AdditionalConnectionParameters: {3}) to the Audit Store (Id: {4})",
				m_data.Name, m_data.Server, m_data.Database, m_data.AdditionalConnectionParameters, m_data.AuditStoreId);

			StringBuilder errorMessages = new StringBuilder();
			AddDatabaseResult result = new AddDatabaseResult();
			result.IsGenerateScript = m_data.IsGenerateScript;
			// False selects the live create branch. True only writes the two script files and
			// makes no changes to any database.
			if (m_data.IsGenerateScript == false)
			{
				// Add database to the Audit Store

				ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(
					m_data.Server, m_data.Database, m_data.UserName, m_data.Password, m_data.AdditionalConnectionParameters);
				// When no setup user is given, the current Windows identity's name is stored back
				// into m_data. The Setup call below then receives that name.
				if (String.IsNullOrEmpty(m_data.SetupUserName))
				{
					WindowsIdentity setupIdentity = WindowsIdentity.GetCurrent();
					m_data.SetupUserName = setupIdentity.Name;
					Log.Verbose("Current user: {0} ({1})", setupIdentity.Name, setupIdentity.User.ToString());
				}
				DB.Installation installation = m_connection.LoadInstall();
				DB.AuditStore store = installation.GetAuditStore(m_data.AuditStoreId);

				foreach (DB.ManagementDatabase mDB in installation.ManagementDatabases)
				{
					// Any single management database newer than the embedded version stops the run
					// before anything is created. For example, embedded 2.0 against a management
					// database at 2.1 throws.
					if (mDB.DatabaseVersion > new Version(SqlHelper.EMBEDDED_DB_VERSION))
					{
						throw new IncompatibleDatabaseVersionException(Resources.ERROR_NEWER_MANAGEMENT_DATABASE);
					}
				}

				// Becomes true only when not attaching and the target database already exists with
				// content. Setup then does not run, so the integrity check setting is applied
				// separately after registration.
				bool logicalDatabaseExisting = false;

				// Increment progress...
				ReportProgress();

				// DataBase does not exist || empty database.
				if (((m_data.IsAttach == false) && (!Validation.DatabaseExists(info))) || Validation.IsEmptyDatabase(m_connection, info))
				{
					// Create the Audit Store database...
					Log.Verbose("Create Audit Store database");
					DB.AuditStoreDatabase.Setup(
						installation.Name,
						store.Name,
						info,
						string.Empty, // default authGroups
						string.Empty, // default Licenses
						string.Empty, // default schemaversion
						m_data.SetupUserName,
						m_data.CustomExecuteAs,
						m_data.IsAwsRdsSqlServer,
                        m_data.IntegrityCheckEnabled);
				}
				else if (m_data.IsAttach == false)
				{
					logicalDatabaseExisting = true;
				}

				Log.Verbose("Setup Audit Server database account");
				DB.ManagementDatabase managementDatabase = installation.GetManagementDatabase(m_connection.DatabaseId);
				DB.Account mDBAccount = managementDatabase.OutgoingAccount;
				// A system account is not set up on the new database. An error is recorded and the
				// run goes on.
				if (!mDBAccount.IsSystemAccount)
				{
					// Setup the database account...
					DB.AuditStoreDatabase.SetupAuditServerAccount(info, mDBAccount);
				}
				else
				{
					// There is a system account in the Management database
					errorMessages.AppendFormat(CultureInfo.CurrentCulture, Resources.ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_THIS_DB, managementDatabase.Name, mDBAccount.UserName).AppendLine();
				}

				Log.Verbose("Check SQL Server SPN for Audit Store database");
				IList<string> requiredSPNs;
				string serviceAccountName;
				byte[] serviceAccountSid;
				// SPNs are checked only when the instance reports at least one required SPN and a
				// service account name. Otherwise the else branch still advances progress by one
				// step.
				DB.AuditStoreDatabase.GetSqlInstanceRequiredSPNs(m_connection, info, out requiredSPNs, out serviceAccountName, out serviceAccountSid);
				if ((null != requiredSPNs) && (requiredSPNs.Count > 0) && (!string.IsNullOrEmpty(serviceAccountName)))
				{
					ReportProgress(Resources.ADD_AUDIT_STORE_DB_PROGRESS_FIXSPN);
					string[] requiredSPNArray = new string[requiredSPNs.Count];
					requiredSPNs.CopyTo(requiredSPNArray, 0);
					Log.Verbose(
						"Required SQL Server SPN for service account '{0}' (SID '{1}'): {2}",
						serviceAccountName,
						(null == serviceAccountSid) ? "null" : BitConverter.ToString(serviceAccountSid),
						Log.ArrayToString(requiredSPNArray));
					AddDatabaseTaskBase.CheckServiceAccountSPNResult checkResult = CheckServiceAccountSPN(
						m_connection, requiredSPNArray, serviceAccountSid, showMessageBox);
					// The only early return in the create branch. A database already created and
					// account setup already done above are not undone. An invalid result whose fix
					// did not fail continues normally.
					if (!checkResult.Valid && checkResult.SPNFixFailed)
					{
						result.SPNFixFailed = checkResult.SPNFixFailed;
						result.FixSPNScript = checkResult.FixSPNScript;
						errorMessages.AppendLine(checkResult.ErrorMessage);
						result.ErrorMessages = errorMessages.ToString();
						return result;
					}
				}
				else
				{
					ReportProgress();
				}

				// Increment progress...
				ReportProgress();

				//
				// Add database to Audit Store
				//

				Log.Verbose("Add Audit Store database to Audit Store");
				// Registers the database with the store, passing the attach flag through. The
				// returned object is the target for every account and activation step that
				// follows.
				DB.AuditStoreDatabase database = store.AddAuditStoreDatabase(
					m_data.Name, m_data.Server, m_data.Database, m_data.AdditionalConnectionParameters, m_data.IsAttach);

                // If the database already existed, apply the requested integrity check setting
                if (logicalDatabaseExisting)
                {
                    // A null IntegrityCheckEnabled leaves the existing database's setting
                    // unchanged. A value is written through the gateway stored procedure on the
                    // management connection.
                    if (m_data.IntegrityCheckEnabled.HasValue)
                    {
                        StoredProcedure<AuditStoreDatabaseIntegrityCheckEnabledStatusSet, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Input, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Output, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Variables>.ExecuteNonQuery(
                            m_connection.ConnectionString, new AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Input(database.Id, m_data.IntegrityCheckEnabled.Value));
                    }
                }

				// Increment progress...
				ReportProgress();

				//
				// Add database accounts
				//

				Log.Verbose("Add Audit Server database accounts to this database");

				// Get existing database accounts
				List<DB.Account> existingDBAccounts = new List<DB.Account>();
				// If reading the existing accounts fails, the list stays empty, so every
				// management database's account is then attempted. Each attempt has its own catch
				// below.
				try
				{
					foreach (DB.Account dbAccount in database.DatabaseAccounts)
						existingDBAccounts.Add(dbAccount);
				}
				catch (DirectAuditException dae)
				{
					Log.Error("Failed to get existing database accounts in this database, error={0}", dae.Message);
					// ignore adding database account
				}

				// Loop through each Audit Server
				foreach (DB.ManagementDatabase mDB in installation.ManagementDatabases)
				{
					DB.Account account = null;
					try
					{
						account = mDB.OutgoingAccount;

						// Accounts already on the database are skipped, so running again does not
						// add them twice.
						if (!existingDBAccounts.Contains(account))
						{
							if (!account.IsSystemAccount)
							{
								// Setup the account
								Log.Verbose("Add database account '{0}'", account.UserName);
								// Copy the account to the database.
								// Note, the AuthGroup on the Management Database has not been published...
								database.AddDatabaseAccount(account.UserName, account.IsWindowsAuthentication);
							}
							else
							{
								// There is a system account in the Management database
								errorMessages.AppendFormat(CultureInfo.CurrentCulture, Resources.ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_THIS_DB, mDB.Name, account.UserName).AppendLine();
							}
						}
					}
					catch (DirectAuditException dae)
					{
						Log.Error("Failed to add database account of Audit Server '{0}' to this database, error={1}", mDB.Name, dae.Message);
						// ignore adding database account
						string message = (null != account && (!account.IsWindowsAuthentication) && dae is ObjectNotFoundException) ?
							string.Format(CultureInfo.CurrentCulture, Resources.ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_THIS_DB, account.UserName, mDB.Name) :
							string.Format(CultureInfo.CurrentCulture, Resources.ERROR_ADD_DATABASE_ACCOUNT_TO_THIS_DB, mDB.Name, dae.Message);
						errorMessages.Append(message);
						errorMessages.AppendLine();
					}
				}

				// Increment progress...
				ReportProgress();

				Log.Verbose("Add Collector accounts to this database");
				// Becomes true only if copying the collector accounts succeeds. Activation below
				// depends on it, because making a database active without the collector accounts
				// is refused.
				bool HasCollectorAccounts = false;
				ActiveDatabaseTask task = new ActiveDatabaseTask(installation, store);
				try
				{
					task.CopyCollectorAccounts(database);
					HasCollectorAccounts = true;
				}
				catch (ActiveDatabaseTask.AddSqlAuthenticationAccountException e)
				{
					Log.Error("Failed to add Collector accounts to this database, error={0}", e.Message);
					errorMessages.AppendFormat(Resources.ERROR_ADD_SQL_AUTH_COLLECTOR_ACCOUNT_TO_THIS_DB, e.AccountName);
					errorMessages.AppendLine();
					// ignore adding accounts    
				}
				catch (DirectAuditException dae)
				{
					Log.Error("Failed to add Collector accounts to this database, error={0}", dae.Message);
					errorMessages.AppendFormat(Resources.ERROR_ADD_COLLECTOR_ACCOUNT_TO_THIS_DB, dae.Message);
					errorMessages.AppendLine();
					// ignore adding accounts
				}

				// Increment progress...
				ReportProgress();

				if (m_data.SetActive)
				{
					Log.Verbose("Set active database");
					// If the collector account copy failed, the database is not activated. The
					// error names the store's current active database, which stays in place.
					if (HasCollectorAccounts)
					{
						// Set this database as active database
						try
						{
							task.ChangeActiveDatabase(database);
						}
						catch (DirectAuditException dae)
						{
							Log.Error("Failed to set this database as active database, error={0}", dae.Message);
							errorMessages.AppendFormat(Resources.ERROR_CHANGE_ACTIVE_AUDIT_STORE_DB, dae.Message);
							errorMessages.AppendLine();
							// ignore chaning active database
						}
					}
					else
					{
						errorMessages.AppendFormat(Resources.ERROR_CHANGE_ACTIVE_AUDIT_STORE_DB_MISSING_COLLECTOR_ACCOUNT, store.ActiveDatabase.Name);
						errorMessages.AppendLine();
					}
				}

				// Increment progress...
				ReportProgress();

				// Publish information to AD
				Log.Verbose("Publish information to AD");
				// Runs last, after every database change. A publication failure adds only the
				// exception message to the error text.
				try
				{
					ADPublication adPublication = new ADPublication(installation);
					adPublication.PublishAll();
				}
				catch (DirectAuditException dae)
				{
					Log.Error("Failed to publish to AD, error={0}", dae.Message);
					// ignore publication to AD error
					errorMessages.AppendLine(dae.Message);
				}

				// ErrorMessages can be non-empty even when the database was added; the caller
				// shows it as warnings.
				result.ErrorMessages = errorMessages.ToString();
				result.AuditStoreDatabase = new DatabaseData(database);
			}
			else
			{
				// Increment progress...
				ReportProgress();

				// Generate script for adding database to Audit Store

				// Generating SQL Server database script
				Log.Verbose("Generating SQL server script to create Audit Store database");
				// The server script depends only on the database name, script location and AWS RDS
				// flag. The database script also takes m_connection, the custom EXECUTE AS value
				// and the integrity check setting.
				result.SetupServerScriptFile = CreateServerScriptFile(m_data.Database, m_data.ScriptLocation, m_data.IsAwsRdsSqlServer);

				// Increment progress...
				ReportProgress();

				// Generating SQL database script file...
				Log.Verbose("Generating SQL database script to create Audit Store database");
				result.SetupDatabaseScriptFile = CreateDatabaseScriptFile(m_connection, m_data.Database, m_data.ScriptLocation,
					m_data.CustomExecuteAs, m_data.IsAwsRdsSqlServer, m_data.IntegrityCheckEnabled);
			}
			return result;
		}
		#endregion

		#region Private member variables

		private Connection m_connection;
		private AddDatabaseData m_data;

		#endregion
	}
}
