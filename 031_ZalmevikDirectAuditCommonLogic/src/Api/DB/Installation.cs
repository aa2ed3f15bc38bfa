/*
 * Represents one installation stored in a management (Audit Server) database and exposes its
 * settings, the current user's rights, and its child objects through stored procedure calls on a
 * single connection. Settings, the system id, the creation time and the user's rights are fetched
 * lazily on first use and cached in fields. Setters change only those fields until Commit,
 * CommitReporting, UpdateNotification or UpdateAuditOption writes them back. Each child list
 * (license keys, Audit Servers, Audit Stores, queries, roles, publications, permissions, alerts)
 * is a nested collection that runs a list procedure, and the add and remove methods run one
 * procedure each, most of them reporting the outcome to AuditTrail. Database failures are logged
 * and handed to ExceptionHandler.HandleSqlException, whose behaviour decides what the caller sees.
 */
extern alias audit;
extern alias gateway;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common.Logic.Properties;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Each instance keeps its own lazily filled cache. m_loaded, m_id, m_creationTime and the
    /// three rights flags are never reset once they are set, so a long-lived instance keeps showing
    /// the first values it read. Create a new Installation, for example with a new Connection, to
    /// see later changes made by other clients.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class Installation
    {
        public const int NameMaxLen = 64;
        /// <summary>
        /// Static initializers run in textual order, so FullPermission must stay above
        /// AdministratorPermission. If the two were swapped, AdministratorPermission would copy the
        /// field while it still held the default value 0.
        /// </summary>
        public static readonly InstallationRight FullPermission = GetFullPermission();
        public static readonly InstallationRight AdministratorPermission = FullPermission;
        /// <summary>
        /// Combines eight rights for publishing work. Unlike FullPermission, this set includes
        /// ManageReporting, so neither set is a subset of the other.
        /// </summary>
        public static readonly InstallationRight PublishPermission =
            InstallationRight.ModifyName | InstallationRight.ManageMangementDatabaseList | InstallationRight.ManageAuditDatabaseList
            | InstallationRight.ManageCollector | InstallationRight.ManageAuditedMachine | InstallationRight.ManagePublication
            | InstallationRight.ManageLicense | InstallationRight.ManageReporting;
        /// <summary>
        /// Holds only the ChangePermission bit, so a trustee granted this alone passes
        /// AllowChangePermission and no other Allow* check.
        /// </summary>
        public static readonly InstallationRight ChangePublishPermission = InstallationRight.ChangePermission;

        /// <summary>
        /// Enumerates the installation's license keys. CreateItem turns each LicenseList row into a
        /// LicenseKey that is judged against two instants fixed when the collection object is
        /// built: the installation's creation time and the current UTC time.
        /// </summary>
        class LicenseKeyCollection : EnumerableBase<LicenseKey, LicenseList.Output>
        {
            Connection m_connection;
            DateTime m_currentTime;
            DateTime m_creationTime;

            /// <summary>
            /// The creation time is supplied by the caller (Installation.LicenseKeys reads
            /// CreationTime), so this constructor itself runs no query.
            /// </summary>
            internal LicenseKeyCollection(Connection connection, DateTime creationTime)
            {
                m_connection = connection;
                m_creationTime = creationTime;
                // The current time is captured once here and not per item, so every key from one
                // collection object is evaluated against the same instant, even if enumeration is
                // slow or the object is enumerated more than once.
                m_currentTime = DateTime.UtcNow;
                Log.Verbose("Creation time: {0}, current time: {1}", creationTime, m_currentTime);
            }


            /// <summary>
            /// Runs once per row. It passes the raw key text and both stored timestamps to
            /// LicenseKey, which does any interpretation of the key.
            /// </summary>
            override protected LicenseKey CreateItem(LicenseList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.LicenseList result: {0}", itemData.LicenseKey);
                return new LicenseKey(itemData.LicenseKey, m_creationTime, m_currentTime);
            }

            /// <summary>
            /// Starts the LicenseList procedure on the gateway connection. If HandleSqlException
            /// returns instead of throwing, the initial null is what gets returned.
            /// </summary>
            override protected IEnumerable<LicenseList.Output> GetInternalCollection()
            {
                IEnumerable<LicenseList.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.LicenseList: {0}", m_connection.ConnectionString);
                    result = StoredProcedure<LicenseList, LicenseList.Input, LicenseList.Output, LicenseList.Variables>.Execute(m_connection.ConnectionString, new LicenseList.Input());
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list license keys. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            /// <summary>
            /// Rows may still be read from the database while the enumerator advances, so MoveNext
            /// is wrapped as well. A SqlException here is logged like one at start-up. If the
            /// handler returns, false ends the enumeration as though no rows remained.
            /// </summary>
            override protected bool MoveInternalCollection(IEnumerator<LicenseList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list license keys. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }
        }

        /// <summary>
        /// The installation's own copy of the connection, built in the constructor. Every procedure
        /// in this class that does not target a specific child database runs on its
        /// ConnectionString.
        /// </summary>
        Connection m_connection;
        /// <summary>
        /// Shared by LoadData and LoadDataV1 and set only after a row is found. Whichever loader
        /// runs first blocks the other. If NameV1 is read first, LoadData never runs on this
        /// instance, and the reporting, popup and audit-option fields keep their defaults.
        /// </summary>
        bool m_loaded = false;
        /// <summary>
        /// Null means SystemIdGet has not yet succeeded. Once set, the value is reused for the life
        /// of the instance.
        /// </summary>
        Guid? m_id;
        string m_name;
        string m_version;
        DateTime m_lastUpdateTime;
        /// <summary>
        /// DateTime.MinValue acts as the "not fetched" marker for CreationTime. A stored value
        /// equal to MinValue would therefore be fetched again on every read.
        /// </summary>
        DateTime m_creationTime;
        /// <summary>
        /// Null means not asked yet. IsAdministrator caches false when its query fails, so after
        /// one failure this instance never asks again.
        /// </summary>
        bool? m_isAdministrator;
        bool? m_isAuditor;
        /// <summary>
        /// Null until GetInstallationPermission succeeds. After that, CheckAccessRight reuses the
        /// cached bitmask for every Allow* check on this instance.
        /// </summary>
        InstallationRight? m_userRights;

        string m_reportingDatabaseServer;
        string m_reportingDatabaseName;
        string m_reportingEngine;
        /// <summary>
        /// Created eagerly so that the popup setters and LoadData can write into it before anything
        /// has been loaded.
        /// </summary>
        PopupInfo m_popupinfo = new PopupInfo();
        bool m_disableVideoAudit;
        bool m_disableSelfReview;
        bool m_disableSelfDelete;

        /// <summary>
        /// Opens its own short-lived connection with the given connection string and reads the GUID
        /// of whichever database that string selects. There is no catch here, so a SqlException
        /// reaches the caller; in SetupManagementDatabase and AddManagementDatabase it lands in
        /// their SqlException handlers.
        /// </summary>
        private static Guid GetDatabaseGuid(string connectionString)
        {
            Guid guid = Guid.Empty;
            // DB_ID() with no argument is the id of the current database. The query therefore
            // returns the GUID of the database named in the connection string, not of the server.
            string statement = "SELECT DATABASE_GUID FROM SYS.DATABASE_RECOVERY_STATUS WHERE DATABASE_ID = DB_ID()";
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand(statement))
                {
                    Log.Verbose("GetDatabaseGuid: {0} {1}", connectionString, statement);
                    object o = cmd.ExecuteScalar();
                    Log.Verbose("GetDatabaseGuid result: {0}", o);
                    // A NULL result arrives as DBNull, which fails this type test, so the method
                    // then returns Guid.Empty rather than throwing.
                    if (o is Guid)
                    {
                        guid = (Guid)o;
                    }
                }
            }
            return guid;
        }

        /// <summary>
        /// Returns the SID of the login the connection string authenticates as. This is used to
        /// make that login the administrator of newly created objects.
        /// </summary>
        private static byte[] GetUserSid(string connectionString)
        {
            byte[] sid = null;
            string statement = "SELECT SUSER_SID()";
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand(statement))
                {
                    Log.Verbose("GetUserSid: {0} {1}", connectionString, statement);
                    object o = cmd.ExecuteScalar();
                    Log.Verbose("GetUserSid result: {0}", o);
                    // The "as" cast yields null when the result is not a byte array, for example a
                    // DBNull for an unknown login, instead of throwing.
                    sid = o as byte[];
                }
            }
            return sid;
        }

        /// <summary>
        /// Prepares one database to act as an Audit Server of the installation identified by
        /// systemId and systemName. It does this in five steps on that database: make the
        /// connecting login its administrator, generate the encryption pass phrase, record the
        /// database's own GUID, server and name, write the installation identity while keeping
        /// earlier settings, and store the Active Directory site name. Each step has its own try
        /// block, so a failure is logged with a message naming that step. Whether the later steps
        /// still run depends on whether HandleSqlException returns.
        /// </summary>
        private static void SetupManagementDatabase(string server, string database, Guid systemId, string systemName)
        {
            string connectionString = Database.GetConnectionString(server, database, true);

            try
            {
                // The administrator is whoever this connection logs in as, which is normally the
                // account running the setup. That login's SID is what
                // ManagementDatabaseAdministratorSet stores.
                byte[] userSid = GetUserSid(connectionString);
                Log.Verbose("GatewayDatabase.ManagementDatabaseAdministratorSet: {0} {1}", connectionString, Convert.ToBase64String(userSid));
                ManagementDatabaseAdministratorSet.Output response = StoredProcedure<ManagementDatabaseAdministratorSet, ManagementDatabaseAdministratorSet.Input, ManagementDatabaseAdministratorSet.Output, ManagementDatabaseAdministratorSet.Variables>
                    .ExecuteNonQuery(connectionString, new ManagementDatabaseAdministratorSet.Input(userSid));
                Log.Verbose("GatewayDatabase.ManagementDatabaseAdministratorSet result: {0}", response.Count);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to set administrator. (connection={0}) Reason: {1}", connectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
            try
            {
                Log.Verbose("GatewayDatabase.EncryptPassPhraseGenerate: {0}", connectionString);
                StoredProcedure<EncryptPassPhraseGenerate, EncryptPassPhraseGenerate.Input, EncryptPassPhraseGenerate.Output, EncryptPassPhraseGenerate.Variables>
                   .ExecuteNonQuery(connectionString, new EncryptPassPhraseGenerate.Input());
            }
            catch (SqlException se)
            {
                Log.Error("Failed to generate encrypt passphrase. (connection={0}) Reason: {1}", connectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
            try
            {
                // The GUID comes from the target database itself, so the ManagementDatabaseSet row
                // identifies this physical database alongside the server and database names it was
                // reached with.
                Guid guid = GetDatabaseGuid(connectionString);
                Log.Verbose("GatewayDatabase.ManagementDatabaseSet: {0} {1} {2} {3}", connectionString, guid, server, database);
                ManagementDatabaseSet.Output response = StoredProcedure<ManagementDatabaseSet, ManagementDatabaseSet.Input, ManagementDatabaseSet.Output, ManagementDatabaseSet.Variables>
                    .ExecuteNonQuery(connectionString, new ManagementDatabaseSet.Input(guid, server, database));
                Log.Verbose("GatewayDatabase.ManagementDatabaseSet result: {0} {1}", response.Count, response.Id);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to set Audit Server. (connection={0}) Reason: {1}", connectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
            try
            {
                Log.Verbose("GatewayDatabase.InstallationSetV4: {0} {1} {2} {3}", connectionString, systemId, systemName, "Zalmevik.Vegas.Installation.1");
                // Reads any installation row that already exists before overwriting it. Running
                // setup again on a database that already holds an installation therefore keeps its
                // reporting, popup and video-audit settings instead of resetting them. With Count
                // 0, the empty-string and false defaults declared below are written instead.
                InstallationGetV4.Output historicalResponse = StoredProcedure<InstallationGetV4, InstallationGetV4.Input, InstallationGetV4.Output, InstallationGetV4.Variables>
                    .ExecuteNonQuery(connectionString, new InstallationGetV4.Input());
                string reportingDatabaseServer = string.Empty;
                string reportingDatabaseName = string.Empty;
                string reportingEngine = string.Empty;
                string popupMessage = string.Empty;
                string popupMessageFile = string.Empty;
                string popupImage = string.Empty;
                string popupImageFile = string.Empty;
                bool popupEnabled = false;
                bool disableVideoAudit = false;

                // Count is the number of rows the get returned. Only a positive count means the
                // previous values exist and can be carried forward.
                if (historicalResponse.Count > 0)
                {
                    reportingDatabaseServer = historicalResponse.ReportingDatabaseServer;
                    reportingDatabaseName = historicalResponse.ReportingDatabaseName;
                    reportingEngine = historicalResponse.ReportingEngine;
                    popupMessage = historicalResponse.PopupMessage;
                    popupMessageFile = historicalResponse.PopupMessageFile;
                    popupImage = historicalResponse.PopupImage;
                    popupImageFile = historicalResponse.PopupImageFile;
                    popupEnabled = historicalResponse.PopupEnabled;
                    disableVideoAudit = historicalResponse.DisableVideoAudit;
                }

                // Writes the new systemId and systemName together with the carried-forward or
                // default settings. AddManagementDatabase passes the existing Id and Name, so
                // every Audit Server of one installation ends up holding the same identity.
                InstallationSetV4.Output response = StoredProcedure<InstallationSetV4, InstallationSetV4.Input, InstallationSetV4.Output, InstallationSetV4.Variables>
                    .ExecuteNonQuery(connectionString, new InstallationSetV4.Input(systemId, systemName, "Zalmevik.Vegas.Installation.1", reportingDatabaseServer, reportingDatabaseName, reportingEngine,
                    popupMessage, popupMessageFile, popupImageFile, popupImage, popupEnabled, disableVideoAudit));
                Log.Verbose("GatewayDatabase.InstallationSetV4 result: {0}", response.Count);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to set installation. (connection={0}) Reason: {1}", connectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
            //update site information
            try
            {
                // The site lookup runs on the machine executing this code, not on the SQL Server.
                // The recorded site is therefore that of the setup machine.
                AdSite site = AdSite.GetCurrent();
                string currentSiteName = string.Empty;
                // When the machine is in no configured site, only a warning is logged and an empty
                // site name is still written, replacing any site stored earlier.
                if (site == null)
                {
                    Log.Warning("This machine does not belong to any configured site.  Please check your site configuration with Active Directory Sites and Services");
                }
                else
                {
                    currentSiteName = site.ToString();
                }
                Log.Verbose("GatewayDatabase.SiteInformationSet {0}", currentSiteName);
                StoredProcedure<SiteInformationSet, SiteInformationSet.Input, SiteInformationSet.Output, SiteInformationSet.Variables>.ExecuteNonQuery(
                    connectionString, new SiteInformationSet.Input(currentSiteName));
            }
            catch (SqlException se)
            {
                Log.Error("Failed to set site information. (connection={0}) Reason: {1}", connectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
            catch (Exception e)
            {
                // Unlike the earlier steps, this step logs non-SQL exceptions, such as those from
                // the directory lookup, before rethrowing them, so that failure reaches the log
                // and not only the caller.
                Log.Error("Exception found in getting site and forest information: {0}", e.Message);
                throw;
            }

        }

        /// <summary>
        /// Creates a brand-new installation. A fresh GUID becomes its system id, the named database
        /// is set up as its first Audit Server, and an Installation bound to that database and the
        /// given domain controller is returned.
        /// </summary>
        public static Installation Create(string name, string server, string database, string domainController)
        {
            string connectionString = Database.GetConnectionString(server, database, true);
            try
            {
                // If HandleSqlException swallows a failure inside setup, execution continues here
                // and the installation is still reported as created.
                SetupManagementDatabase(server, database, Guid.NewGuid(), name);
                AuditTrail.NotifyCreateInstallationSucceeded(name);
                return new Installation(new Connection(server, database, domainController));
            }
            catch(Exception e)
            {
                // SQL failures are turned into a message by AuditTrail.GetExceptionMessage and
                // other failures use their plain Message. Either way, the bare throw keeps the
                // original exception and stack trace for the caller.
                AuditTrail.NotifyCreateInstallationFailed(name, e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds the full right set by OR-ing every defined InstallationRight value except
        /// ManageReporting and ManageAlerts. Illustration: with values A=1, B=2 and
        /// ManageReporting=4, total becomes 1, then 3, and 4 is skipped, giving 3.
        /// </summary>
        private static InstallationRight GetFullPermission()
        {
            InstallationRight total = 0;

            // Enum.GetValues also returns any combined or zero-valued members. OR-ing a zero
            // member changes nothing, and a combined member only adds bits that are already
            // present.
            foreach (InstallationRight right in Enum.GetValues(typeof(InstallationRight)))
            {
                // Equals compares the numeric values, so any member that shares a value with
                // ManageReporting or ManageAlerts is skipped as well.
                if (right.Equals(InstallationRight.ManageReporting) || right.Equals(InstallationRight.ManageAlerts))
                {
                    continue;
                }

                total |= right;
            }

            return total;
        }
        
        /// <summary>
        /// Builds a new Connection from the fields of the one passed in, instead of keeping the
        /// caller's object. Later changes the caller makes to its own Connection therefore do not
        /// affect this installation.
        /// </summary>
        internal Installation(Connection connection)
        {
            // Windows-authenticated connections are rebuilt from server, database and domain
            // controller only. SQL-authenticated ones also carry the user name and password, so
            // the copy can still log in.
            if (!connection.isSQLAuthentication)
            {
                m_connection = new Connection(connection.ServerName, connection.DatabaseName, connection.DomainController);
            }
            else
            {
                m_connection = new Connection(connection.ServerName, connection.DatabaseName, connection.DomainController, connection.SqlUserName, connection.SqlUserPassword);
            }
        }

        /// <summary>
        /// The connection of this installation.
        /// </summary>
        public Connection Connection
        {
            get { return m_connection; }
        }

        /// <summary>
        /// The unique ID of this installation (identical with All system id).
        /// </summary>
        public Guid Id
        {
            get
            {
                // The system id is fetched only on first use. Reading Id in CommitReporting or in
                // the IsAdministrator log line may therefore trigger this query.
                if (m_id == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.SystemIdGet: {0}", m_connection.ConnectionString);
                        SystemIdGet.Output response = StoredProcedure<SystemIdGet, SystemIdGet.Input, SystemIdGet.Output, SystemIdGet.Variables>.ExecuteNonQuery(
                            m_connection.ConnectionString, new SystemIdGet.Input());
                        Log.Verbose("GatewayDatabase.SystemIdGet result: {0} {1}", response.Count, response.SystemId);
                        m_id = response.SystemId;
                    }
                    catch(SqlException se)
                    {
                        Log.Error("Failed to get system id. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                        ExceptionHandler.HandleSqlException(se);
                    }
                }
                // If the query failed and the handler returned, m_id is still null, and .Value
                // throws InvalidOperationException.
                return m_id.Value;
            }
        }

        /// <summary>
        /// The name of this installation.
        /// </summary>
        public string Name
        {
            // Every getter below that calls LoadData pays for a database round trip only on the
            // first call. After a successful load, m_loaded makes LoadData a no-op.
            get
            {
                LoadData();
                return m_name;
            }
            // The setter loads before it assigns. Without this, a later getter would trigger
            // LoadData and overwrite the new name with the stored one. The value is persisted only
            // when Commit runs.
            set
            {
                LoadData();
                m_name = value;
            }
        }

        /// <summary>
        /// Same as Name but uses the older InstallationGet procedure, which returns only name,
        /// version and last update time. Because m_loaded is shared, using this first stops Name
        /// and the other properties from ever loading the fuller V5 data on this instance.
        /// </summary>
        public string NameV1
        {
            get
            {
                LoadDataV1();
                return m_name;
            }
            set
            {
                LoadDataV1();
                m_name = value;
            }
        }

        /// <summary>
        /// The version of this installation.
        /// </summary>
        public string Version{ get { LoadData(); return m_version; } }

        /// <summary>
        /// The last update time of the installation.
        /// </summary>
        public DateTime LastUpdateTime{ get { LoadData(); return m_lastUpdateTime; } }

        /// <summary>
        /// The server of the reporting database. Null if no server is specifed.
        /// </summary>
        public string ReportingDatabaseServer 
        { 
            get { LoadData(); return m_reportingDatabaseServer; }
            // Loading before assigning keeps a later lazy load from replacing this value.
            // CommitReporting is what writes the reporting fields back.
            set { LoadData(); m_reportingDatabaseServer = value; }
        }

        /// <summary>
        /// The name of the reporting database. Null if no name is specified.
        /// </summary>
        public string ReportingDatabaseName
        {
            get { LoadData(); return m_reportingDatabaseName; }
            set { LoadData(); m_reportingDatabaseName = value; }
        }

        /// <summary>
        /// The name of reporting engine. Null if no engine is specified.
        /// </summary>
        public string ReportingEngine
        {
            get { LoadData(); return m_reportingEngine; }
            set { LoadData(); m_reportingEngine = value; }
        }

        public string PopupMessage
        {
            get { LoadData(); return m_popupinfo.PopupMessage; }
            // This setter, like the other popup and audit-option setters below, does not call
            // LoadData first. A value set before anything has loaded is overwritten as soon as any
            // getter triggers LoadData.
            set { m_popupinfo.PopupMessage = value; }
        }

        public string PopupMessageFile
        {
            get { LoadData(); return m_popupinfo.PopupMessageFile; }
            set { m_popupinfo.PopupMessageFile = value; }
        }

        public string PopupImageFile
        {
            get { LoadData(); return m_popupinfo.PopupImageFile; }
            set { m_popupinfo.PopupImageFile = value; }
        }

        public string PopupImage
        {
            get { LoadData(); return m_popupinfo.PopupImage; }
            set { m_popupinfo.PopupImage = value; }
        }

        public bool PopupEnabled
        {
            get { LoadData(); return m_popupinfo.PopupEnabled; }
            set { m_popupinfo.PopupEnabled = value; }
        }

        public bool DisableVideoAudit
        {
            get { LoadData(); return m_disableVideoAudit; }
            // Only the cached field changes. Nothing in this class writes it back;
            // UpdateAuditOption takes its values as arguments instead.
            set { m_disableVideoAudit = value; }
        }

        public bool DisableSelfReview
        {
            get { LoadData(); return m_disableSelfReview; }
            set { m_disableSelfReview = value; }
        }

        public bool DisableSelfDelete
        {
            get { LoadData(); return m_disableSelfDelete; }
            set { m_disableSelfDelete = value; }
        }

        /// <summary>
        /// True if reporting database is configured; otherwise false.
        /// </summary>
        public bool IsReportingConfigured
        {
            // True only if all three values are non-empty. For example, server "sql1", name "rpt"
            // and an empty engine gives false. The first of these getters triggers LoadData if
            // needed, and the others then reuse the cache.
            get { return !string.IsNullOrEmpty(ReportingDatabaseServer) && !string.IsNullOrEmpty(ReportingDatabaseName) && !string.IsNullOrEmpty(ReportingEngine); }
        }

        /// <summary>
        /// Loads every setting in one InstallationGetV5 call and sets m_loaded only when a row
        /// comes back.
        /// </summary>
        void LoadData()
        {
            if (!m_loaded)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.InstallationGetV5: {0}", m_connection.ConnectionString);
                    InstallationGetV5.Output response = StoredProcedure<InstallationGetV5, InstallationGetV5.Input, InstallationGetV5.Output, InstallationGetV5.Variables>.ExecuteNonQuery(
                        m_connection.ConnectionString, new InstallationGetV5.Input());
                    Log.Verbose("GatewayDatabase.InstallationGetV5 result: {0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                        response.Count, response.Name, response.Version, response.LastUpdateTime, response.ReportingDatabaseServer, response.ReportingDatabaseName, response.ReportingEngine, response.PopupMessageFile, response.PopupImageFile, response.PopupEnabled, response.DisableVideoAudit, response.DisableSelfReview, response.DisableSelfDelete);
                    // A count of zero means the database holds no installation row. The resulting
                    // ObjectNotFoundException is not a SqlException, so it passes through the
                    // catch to the caller. m_loaded stays false, so the next access queries again.
                    if (response.Count > 0)
                    {
                        // m_loaded is set before the fields are copied, but the copying cannot
                        // fail partway, so callers never see a half-filled cache marked as loaded.
                        m_loaded = true;
                        m_name = response.Name;
                        m_version = response.Version;
                        m_lastUpdateTime = response.LastUpdateTime;
                        m_reportingDatabaseServer = response.ReportingDatabaseServer;
                        m_reportingDatabaseName = response.ReportingDatabaseName;
                        m_reportingEngine = response.ReportingEngine;
                        m_popupinfo.PopupMessage = response.PopupMessage;
                        m_popupinfo.PopupMessageFile = response.PopupMessageFile;
                        m_popupinfo.PopupImageFile = response.PopupImageFile;
                        m_popupinfo.PopupImage = response.PopupImage;
                        m_popupinfo.PopupEnabled = response.PopupEnabled;
                        m_disableVideoAudit = response.DisableVideoAudit;
                        m_disableSelfReview = response.DisableSelfReview;
                        m_disableSelfDelete = response.DisableSelfDelete;
                    }
                    else
                    {
                        throw new ObjectNotFoundException(Resources.ERROR_INSTALL_NOT_FOUND);
                    }
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to get installation info. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
            }
        }

        /// <summary>
        /// Older loader that fills only name, version and last update time. It follows the same
        /// rules as LoadData: no row throws ObjectNotFoundException, and m_loaded is set only on
        /// success.
        /// </summary>
        void LoadDataV1()
        {
            if (!m_loaded)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.InstallationGet: {0}", m_connection.ConnectionString);
                    InstallationGet.Output response = StoredProcedure<InstallationGet, InstallationGet.Input, InstallationGet.Output, InstallationGet.Variables>.ExecuteNonQuery(
                        m_connection.ConnectionString, new InstallationGet.Input());
                    Log.Verbose("GatewayDatabase.InstallationGet result: {0} {1} {2} {3}",
                        response.Count, response.Name, response.Version, response.LastUpdateTime);
                    if (response.Count > 0)
                    {
                        m_loaded = true;
                        m_name = response.Name;
                        m_version = response.Version;
                        m_lastUpdateTime = response.LastUpdateTime;
                    }
                    else
                    {
                        throw new ObjectNotFoundException(Resources.ERROR_INSTALL_NOT_FOUND);
                    }
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to get installation info. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
            }
        }

        /// <summary>
        /// Commit the change of this installation.
        /// </summary>
        public void Commit()
        {
            // Persists only m_name. Reporting settings go through CommitReporting, and popup and
            // audit options through UpdateNotification and UpdateAuditOption.
            try
            {
                Log.Verbose("GatewayDatabase.InstallationNameUpdate: {0} {1}", m_connection.ConnectionString, m_name);
                InstallationNameUpdate.Output response = StoredProcedure<InstallationNameUpdate, InstallationNameUpdate.Input, InstallationNameUpdate.Output, InstallationNameUpdate.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new InstallationNameUpdate.Input(m_name));
                Log.Verbose("GatewayDatabase.InstallationNameUpdate result: {0}", response.Count);
                // Name is read after the update has succeeded. Either the cache already holds the
                // new name, or LoadData now reads it from the database, so the notification
                // carries the new name in both positions.
                AuditTrail.NotifyInstallationUpdateSucceeded(Name, "Name", m_name, "set for");
            }
            catch (SqlException se)
            {
                Log.Error("Failed to update installation name to {2}. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message, m_name);
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Name", m_name, "set for", AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch (Exception e)
            {
                // Non-SQL failures are reported to AuditTrail and rethrown unchanged, whereas SQL
                // failures are handed to HandleSqlException after their own notification.
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Name", m_name, "set for", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Pushes a new installation name into every database of every Audit Store. It first writes
        /// to each audit database directly and, if that fails, asks this installation's management
        /// database to relay the change using the database's server and name. A failure on both
        /// paths is only logged, so the loop goes on to the remaining databases. The management
        /// database's own name is changed by Commit, not here.
        /// </summary>
        public void UpdateInstalltionName(string name)
        {
            foreach (AuditStore auditStore in AuditStores)
            {
                foreach(AuditStoreDatabase db in auditStore.AuditStoreDatabases)
                {
                    // The direct attempt uses the audit database's own connection string, so it
                    // needs the caller to have access to that database.
                    try
                    {
                        // go to point-to database directly
                        StoredProcedure<DatabaseInstallationUpdate, DatabaseInstallationUpdate.Input, DatabaseInstallationUpdate.Output, DatabaseInstallationUpdate.Variables>.ExecuteNonQuery(
                                db.ConnectionString, new DatabaseInstallationUpdate.Input(name));
                    }
                    catch (SqlException se)
                    {
                        Log.Error("Failed to set database installation of Audit Store Database or v1 db directly. (connection={0}) Reason: {1}", db.ConnectionString, se.Message);
                        // The fallback runs on the management database with server and database
                        // names instead of a connection, which lets the update succeed when the
                        // audit database cannot be reached directly.
                        try
                        {
                            // go to audit server
                            Log.Verbose("GatewayDatabase.AuditStoreDatabaseInstallationUpdate: {0} {1} {2} {3}", m_connection.ConnectionString, db.ServerName, db.DatabaseName, name);
                            StoredProcedure<AuditStoreDatabaseInstallationUpdate, AuditStoreDatabaseInstallationUpdate.Input, AuditStoreDatabaseInstallationUpdate.Output, AuditStoreDatabaseInstallationUpdate.Variables>.ExecuteNonQuery(
                                m_connection.ConnectionString, new AuditStoreDatabaseInstallationUpdate.Input(db.ServerName, db.DatabaseName, name));
                        }
                        catch (SqlException se1)
                        {
                            // A second failure is swallowed, with full details written only at
                            // trace level. Only SqlExceptions are caught on both paths, so any
                            // other exception ends the whole loop.
                            Log.Error("Failed to set database installation of Audit Store Database or v1 db via Audit Server. (connection={0}) Reason: {1}", db.ConnectionString, se1.Message);
                            Log.Trace("Exception: {0}", se1);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Commit the change (of reporting information) of this installation.
        /// </summary>
        public void CommitReporting()
        {
            // Writes the three reporting fields exactly as they are cached. Any that were never
            // loaded or set are sent as null. Id is read here, which may first run SystemIdGet.
            try
            {
                Log.Verbose("GatewayDatabase.InstallationReportingUpdate: {0} {1} {2} {3} {4} {5}", m_connection.ConnectionString, m_id, m_name, m_reportingDatabaseServer, m_reportingDatabaseName, m_reportingEngine);
                InstallationReportingUpdate.Output response = StoredProcedure<InstallationReportingUpdate, InstallationReportingUpdate.Input, InstallationReportingUpdate.Output, InstallationReportingUpdate.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new InstallationReportingUpdate.Input(Id, m_reportingDatabaseServer, m_reportingDatabaseName, m_reportingEngine));
                Log.Verbose("GatewayDatabase.InstallationReportingUpdate result: {0}", response.Count);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to update installation reporting settings. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
        }

        /// <summary>
        /// Check if current use is administrator of this installation.
        /// </summary>
        public bool IsAdministrator
        {
            // Asks the database once whether the current login administers this management
            // database and caches the answer. Every Allow* property checks this first.
            get
            {
                if (m_isAdministrator == null)
                {
                    try
                    {
                        // Reading Id for this log line runs SystemIdGet if the id has not been
                        // fetched yet. That call has its own error handling, separate from the
                        // catch below.
                        Log.Verbose("GatewayDatabase.IsManagementDatabaseAdministrator: {0} {1}", Connection.ConnectionString,
                        Id);
                        IsManagementDatabaseAdministrator.Output response =
                            StoredProcedure<IsManagementDatabaseAdministrator, IsManagementDatabaseAdministrator.Input,
                                IsManagementDatabaseAdministrator.Output, IsManagementDatabaseAdministrator.Variables>.ExecuteNonQuery(
                                Connection.ConnectionString, new IsManagementDatabaseAdministrator.Input());
                        Log.Verbose("GatewayDatabase.IsManagementDatabaseAdministrator result: {0}", response.Result);
                        m_isAdministrator = response.Result;
                    }
                    catch (SqlException se)
                    {
                        // A failure is cached as false for the life of this instance. Every later
                        // Allow* check then depends only on CheckAccessRight, and the query is not
                        // retried.
                        m_isAdministrator = false;
                        Log.Error("Failed to check if current user is installation administrator. (connection={0}) Reason: {1}", Connection.ConnectionString, se);
                        //Will not throw exception, Since query access will bring exception if same user is both login and Audit store owner.
                    }
                }
                    
                return m_isAdministrator.Value;
            }
        }

        /// <summary>
        /// Check if current user can modify the name of this installation.
        /// </summary>
        public bool AllowModifyName
        {
            get
            {
                // Administrators pass every Allow* check. Because of the short-circuit ||,
                // GetInstallationPermission is queried only when the user is not an administrator,
                // and then the single named bit must be present in UserAccessRights.
                return IsAdministrator || CheckAccessRight(InstallationRight.ModifyName);
            }
        }

        /// <summary>
        /// Check if the current user can modify the license settings of this installation.
        /// </summary>
        public bool AllowManageLicense
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageLicense);
            }
        }

        /// <summary>
        /// Check if the current user can manage the list of Audit Servers of this installation.
        /// </summary>
        public bool AllowManageManagementDatabaseList
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageMangementDatabaseList);
            }
        }

        /// <summary>
        /// Check if the current user can manage the list of Audit Stores of this installation.
        /// </summary>
        public bool AllowManageAuditDatabaseList
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageAuditDatabaseList);
            }
        }

        /// <summary>
        /// Check if the current user can list queries (doesn't include query results.
        /// </summary>
        public bool AllowListQuery
        {
            get
            {
                // Listing queries is also allowed to auditors, so a user with no installation
                // rights at all can still list queries if IsAuditor returns true.
                return IsAdministrator || AllowPerformAudit || CheckAccessRight(InstallationRight.ManageQuery);
            }
        }

        /// <summary>
        /// Check if the current user can remove a query.
        /// </summary>
        public bool AllowRemoveQuery
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageQuery);
            }
        }

        /// <summary>
        /// Check if the current user can add a query.
        /// </summary>
        public bool AllowAddQuery
        {
            get 
            { 
                // Adding a query needs no installation right bit. Administrator or auditor status
                // alone decides.
                return IsAdministrator || AllowPerformAudit; 
            }
        }

        /// <summary>
        /// Check if the current user is auditor of this installation.
        /// </summary>
        public bool AllowPerformAudit
        {
            get
            {
                // Unlike IsAdministrator, a failure here goes to HandleSqlException and is not
                // cached as false.
                if(m_isAuditor == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.IsAuditor: {0}", m_connection.ConnectionString);
                        IsAuditor.Output response = StoredProcedure<IsAuditor, IsAuditor.Input, IsAuditor.Output, IsAuditor.Variables>.ExecuteNonQuery(
                             m_connection.ConnectionString, new IsAuditor.Input());
                        Log.Verbose("GatewayDatabase.IsAuditor result: {0}", response.Result);
                        m_isAuditor = response.Result;
                    }
                    catch(SqlException se)
                    {
                        Log.Error("Failed to check whether the current user is auditor. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                        ExceptionHandler.HandleSqlException(se);
                    }
                }
                // If the handler returned after a failure, m_isAuditor is still null and .Value
                // throws InvalidOperationException.
                return m_isAuditor.Value;
            }
        }
        public bool AllowManageAuditRole
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageAuditRole);
            }
        }

        public bool AllowManagePublication
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManagePublication);
            }
        }

        public bool AllowManageCollector
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageCollector);
            }
        }

        public bool AllowManageAuditedMachine
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageAuditedMachine);
            }
        }

        public bool AllowChangePermission
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ChangePermission);
            }
        }

        public bool AllowManageReporting
        {
            get
            {
                // ManageReporting is left out of FullPermission. A non-administrator who was
                // granted FullPermission therefore fails this check unless the bit was granted
                // separately.
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageReporting);
            }
        }

        public bool AllowManageAlerts
        {
            get
            {
                // ManageAlerts is also excluded from FullPermission, so the same rule as for
                // ManageReporting applies here.
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageAlerts);
            }
        }
        public bool AllowManagePopup
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManagePopup);
            }
        }

        public bool AllowManageAuditOption
        {
            get
            {
                return IsAdministrator || CheckAccessRight(InstallationRight.ManageAuditOption);
            }
        }

        /// <summary>
        /// Right of current user in this installation.
        /// </summary>
        public InstallationRight UserAccessRights
        {
            get
            {
                // The access right arrives as an integer and is cast straight to
                // InstallationRight. Bits with no named member are kept in the value.
                if (m_userRights == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.GetInstallationPermission: {0}", m_connection.ConnectionString);
                        GetInstallationPermission.Output response = StoredProcedure<GetInstallationPermission, GetInstallationPermission.Input, GetInstallationPermission.Output, GetInstallationPermission.Variables>.ExecuteNonQuery(
                            m_connection.ConnectionString, new GetInstallationPermission.Input());
                        Log.Verbose("GatewayDatabase.GetInstallationPermission result: {0}", response.AccessRight);
                        m_userRights = (InstallationRight)response.AccessRight;
                    }
                    catch(SqlException se)
                    {
                        Log.Error("Failed to get installation permission. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                        ExceptionHandler.HandleSqlException(se);
                    }
                }
                // If the handler returned after a failure, the nullable is still empty and .Value
                // throws InvalidOperationException.
                return m_userRights.Value;
            }
        }

        /// <summary>
        /// Requires every requested bit, not just one of them. Example: rights =
        /// ModifyName|ManageLicense. Asking for ManageLicense gives an AND equal to the request, so
        /// true. Asking for ModifyName|ManageQuery gives an AND that lacks ManageQuery, so false.
        /// </summary>
        private bool CheckAccessRight(InstallationRight rights)
        {
            if ((UserAccessRights & rights) != rights) return false;
            return true;
        }

        internal DateTime CreationTime
        {
            get
            {
                // MinValue means not fetched. The value is cached only after a successful
                // CreationTimeGet.
                if(m_creationTime == DateTime.MinValue)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.CreationTimeGet: {0}", Connection.ConnectionString);
                        CreationTimeGet.Output response = StoredProcedure<CreationTimeGet, CreationTimeGet.Input, CreationTimeGet.Output, CreationTimeGet.Variables>.ExecuteNonQuery(
                            Connection.ConnectionString, new CreationTimeGet.Input());
                        Log.Verbose("GatewayDatabase.CreationTimeGet result: {0}", response.CreationTime);
                        m_creationTime = response.CreationTime;
                    }
                    catch(SqlException se)
                    {
                        Log.Error("Failed to get creation time. (connection={0}) Reason: {1}", Connection.ConnectionString, se.Message);
                        ExceptionHandler.HandleSqlException(se);
                    }
                }
                return m_creationTime;
            }
        }

        #region License Keys
        /// <summary>
        /// A list of license keys of this installation.
        /// </summary>
        public IEnumerable<LicenseKey> LicenseKeys
        {
            get
            {
                // Each read builds a new collection. CreationTime is resolved at this point,
                // possibly with a query, before any enumeration begins.
                return new LicenseKeyCollection(m_connection, CreationTime);
            }
        }

        /// <summary>
        /// Add a license key to this installation.
        /// </summary>
        /// <param name="licenseKey"> The license key to add.</param>
        /// <returns></returns>
        public LicenseKey AddLicenseKey(string licenseKey)
        {
            LicenseKey result = null;
            // The key is wrapped before the insert, and license.Key, not the raw argument, is what
            // gets stored. The audit trail records the raw licenseKey string.
            LicenseKey license = new LicenseKey(licenseKey, CreationTime, DateTime.UtcNow);
            try
            {
                Log.Verbose("GatewayDatabase.LicenseAdd: {0} {1}", m_connection.ConnectionString, license.Key);
                LicenseAdd.Output response = StoredProcedure<LicenseAdd, LicenseAdd.Input, LicenseAdd.Output, LicenseAdd.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new LicenseAdd.Input(license.Key));
                Log.Verbose("GatewayDatabase.LicenseAdd result: {0}", response.Count);
                // A count of zero leaves result null. The success notification below is still
                // sent, so only the return value shows whether a row was added.
                if (response.Count > 0)
                {
                    result = license;
                }
                AuditTrail.NotifyInstallationUpdateSucceeded(Name, "License", licenseKey, "added to");
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add license key. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyInstallationUpdateFailed(Name, "License", licenseKey, "added to", AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyInstallationUpdateFailed(Name, "License", licenseKey, "added to", e.Message);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Remove the spcecified license key from this installation.
        /// </summary>
        /// <param name="licenseKey">The license key to remove.</param>
        public void RemoveLicenseKey(string licenseKey)
        {
            // Removes by the exact string passed in. Success is reported to AuditTrail as soon as
            // the procedure returns, whatever row count it reports.
            try
            {
                Log.Verbose("GatewayDatabase.LicenseRemove: {0} {1}", m_connection.ConnectionString, licenseKey);
                LicenseRemove.Output response = StoredProcedure<LicenseRemove, LicenseRemove.Input, LicenseRemove.Output, LicenseRemove.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new LicenseRemove.Input(licenseKey));
                Log.Verbose("GatewayDatabase.LicenseRemove: {0}", response.Count);
                AuditTrail.NotifyInstallationUpdateSucceeded(Name, "License", licenseKey, "removed from");
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove license key. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyInstallationUpdateFailed(Name, "License", licenseKey, "removed from", AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyInstallationUpdateFailed(Name, "License", licenseKey, "removed from", e.Message);
                throw;
            }
        }

        /// <summary>
        /// The per-thread work item for GetNumberOfSeatsUsed. Each thread writes only to its own
        /// AuditedMachinesList, and the caller reads the lists only after every AutoEvent has been
        /// signalled, so the lists need no lock.
        /// </summary>
        class StateInfo
        {
            /// <summary>
            /// Signalled exactly once by the worker's finally block. This is what lets the waiting
            /// thread continue even when the worker fails.
            /// </summary>
            public AutoResetEvent AutoEvent;
            public string ConnectionString;
            public  AuditStoreDatabase Database;
            public LicenseType AgentType;
            public List<AuditedMachine> AuditedMachinesList;
        }

        /// <summary>
        /// Thread body that collects the audited machines of one Audit Store database whose type
        /// matches the requested license type. Any exception is logged at verbose level and
        /// swallowed, so a failing store simply contributes no machines.
        /// </summary>
        static void GetConnectedAgents(Object state)
        {
            StateInfo stateInfo = (StateInfo)state;
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseConnectedAgentList, connection: {0}, databaseid: {1}, agenttype: {2}", stateInfo.ConnectionString, stateInfo.Database.Name, stateInfo.AgentType);
                // Databases that are not in the Connected state are skipped entirely, so their
                // machines are not counted.
                if (stateInfo.Database.Status == DatabaseStatus.Connected)
                {
                    foreach (Collector collector in stateInfo.Database.Collectors)
                    {
                        foreach (var m in collector.AuditedMachines)
                        {
                            Log.Verbose("Used  license type {0}: Auditstore {1}, Collector {2}, AuditMachine {3}", (int)stateInfo.AgentType, stateInfo.Database.Name, collector.Name, m.Name);
                            // Only two pairings count: UNIX server licenses with Unix machines and
                            // Windows server licenses with Windows machines. Machines of any other
                            // type are ignored.
                            if ((stateInfo.AgentType == LicenseType.UnixServer && m.Type == AuditedMachineType.Unix) ||
                                (stateInfo.AgentType == LicenseType.WindowsServer && m.Type == AuditedMachineType.Windows))
                            {
                                stateInfo.AuditedMachinesList.Add(m);
                            }
                        }
                    }
                }
            }
            catch (SqlException se)
            {
                Log.Verbose("Error occurred in getting the connected agent list, type: {0}, connection: {1}, reason: {2}", (int)stateInfo.AgentType, stateInfo.ConnectionString, ExceptionHandler.GetException(se).Message );                
            }
            catch (Exception ex)
            {
                Log.Verbose("Error occurred in getting the connected agent list, type: {0}, connection: {1}, reason: {2}", (int)stateInfo.AgentType, stateInfo.ConnectionString, ex.Message);
            }
            finally
            {
                // The event is set in finally, so the thread waiting in GetNumberOfSeatsUsed is
                // released on success and on failure alike.
                stateInfo.AutoEvent.Set();
            }
        }

        /// <summary>
        /// A thread-safe set of agent SIDs. Add ignores duplicates by SecurityIdentifier value
        /// equality, and Count is read under the same lock.
        /// </summary>
        class AgentSids
        {
            readonly List<SecurityIdentifier> m_sids = new List<SecurityIdentifier>();
            readonly object m_mutex = new object();

            public void Add(SecurityIdentifier agentSid)
            {
                lock (m_mutex)
                {
                    // The check and the insert are done under one lock, so two threads adding the
                    // same SID cannot both pass the Contains test.
                    if(!m_sids.Contains(agentSid))
                        m_sids.Add(agentSid);
                }
            }

            public int Count
            {
               
                get 
                { 
                    int count = 0;
                    lock (m_mutex)
                    {
                        count = m_sids.Count;
                    }
                    return count;
                }
            }

        }

        /// <summary>
        /// Get the number of seats used by agents having valid license of the specified license type 
        /// </summary>
        /// <param name="type">The license type of Agent</param>
        public int GetNumberOfSeatsUsed(LicenseType type)
        {
            // Counts distinct, recently active agents of one license type across all Audit Stores.
            // Only UnixServer and WindowsServer are counted; any other type returns 0. One thread
            // per store collects machines in parallel, and the results are then deduplicated on
            // this thread.
            List<string> agentSids = new List<string>();
            List<string> agentNames = new List<string>();
            Log.Verbose("Getting   license. type {0} ", type);
            List<StateInfo> stateInfoList = new List<StateInfo>();
            List<AutoResetEvent> autoEvents = new List<AutoResetEvent>();

            int result = 0;
            //ImmediateAppraiser performance issue, not to count for it
            //If add other option agent type, need to add here
            if (type == LicenseType.UnixServer || type == LicenseType.WindowsServer)
            {
                foreach (AuditStore store in AuditStores)
                {
                    // Each store gets its own unsignalled AutoResetEvent. The worker sets it once
                    // when done, and the loop below waits on each one in turn.
                    AutoResetEvent autoEvent = new AutoResetEvent(false);
                    autoEvents.Add(autoEvent);
                    // The store's active database is what gets scanned, and each store gets a new
                    // result list, so threads never share a list.
                    StateInfo stateInfo = new StateInfo() { AutoEvent = autoEvent, ConnectionString = m_connection.ConnectionString, Database = store.ActiveDatabase, AgentType = type, AuditedMachinesList = new List<AuditedMachine>() };
                    stateInfoList.Add(stateInfo);
                    Thread thread = new Thread(new ParameterizedThreadStart(GetConnectedAgents));
                    thread.Start(stateInfo);
                }
                foreach (AutoResetEvent autoEvent in autoEvents)
                {
                    // The events are awaited in the order the threads were started. Since each is
                    // set exactly once, the total wait equals the slowest store, whatever the
                    // order of completion.
                    autoEvent.WaitOne();
                }
                // This merge runs only after every worker has finished, so reading the lists here
                // does not race with the threads.
                foreach (StateInfo stateInfo in stateInfoList)
                {
                    foreach (var m in stateInfo.AuditedMachinesList)
                    {
                        Log.Verbose("Used  license type {0}: Auditstore {1}, AuditMachine {2}", (int)stateInfo.AgentType, stateInfo.Database.Name, m.Name);
                        //Add the count if the last update time of that machine is not passed over 45 days
                        if ((DateTime.Now.ToUniversalTime() < m.LastUpdateTime.ToUniversalTime().AddDays(45)) &&
                            !agentNames.Contains(m.Name, StringComparer.OrdinalIgnoreCase) &&
                            !agentSids.Contains(m.Sid.ToString()))
                        {
                            // A machine is counted only if it updated within 45 days and neither
                            // its name (case-insensitive) nor its SID string has been counted yet.
                            // Example: a machine last updated 44 days ago counts and one updated
                            // 46 days ago does not; "HostA" and "hosta" count once; two names with
                            // the same SID count once.
                            agentSids.Add(m.Sid.ToString());
                            agentNames.Add(m.Name);
                        }
                    }
                }
                // The two lists always grow together, so the SID count equals the number of
                // accepted machines.
                result = agentSids.Count;
            }

            Log.Verbose("Used license count of license type {0}: {1}", (int)type, result);
            return result;
        }

        #endregion

        #region Management Databases
        /// <summary>
        /// A list of Audit Servers of this installation.
        /// </summary>
        public IEnumerable<ManagementDatabase> ManagementDatabases
        {
            // A new collection is built on every read, so each enumeration re-runs
            // ManagementDatabaseList, and counting and searching it issue separate queries.
            get { return new ManagementDatabaseCollection(this); }
        }

        /// <summary>
        /// Lists the Audit Servers registered in this installation's database. Each row's id, GUID,
        /// server and database become a ManagementDatabase bound to the owning Installation.
        /// </summary>
        class ManagementDatabaseCollection : EnumerableBase<ManagementDatabase, ManagementDatabaseList.Output>
        {
            Installation m_install;

            internal ManagementDatabaseCollection(Installation install)
            {
                m_install = install;
            }

            override protected ManagementDatabase CreateItem(ManagementDatabaseList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.ManagementDatabaseList result: {0} {1} {2} {3}",
                    itemData.Id, itemData.Guid, itemData.Server, itemData.Database);
                return new ManagementDatabase(m_install, itemData.Id, itemData.Guid, itemData.Server, itemData.Database);
            }

            override protected IEnumerable<ManagementDatabaseList.Output> GetInternalCollection()
            {
                IEnumerable<ManagementDatabaseList.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.ManagementDatabaseList: {0}", m_install.Connection.ConnectionString);
                    result = StoredProcedure<ManagementDatabaseList, ManagementDatabaseList.Input, ManagementDatabaseList.Output, ManagementDatabaseList.Variables>.Execute(
                        m_install.Connection.ConnectionString, new ManagementDatabaseList.Input());
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list Audit Servers. (connection={0}) Reason: {1}", m_install.Connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            /// <summary>
            /// Wraps MoveNext so that a SqlException raised while rows are read is logged the same
            /// way. If the handler returns, false ends the enumeration.
            /// </summary>
            override protected bool MoveInternalCollection(IEnumerator<ManagementDatabaseList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list Audit Servers. (connection={0}) Reason: {1}", m_install.Connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }
        }

        /// <summary>
        /// Adds the Audit Server as the overload without parameters does, and keeps the additional
        /// connection parameters it is reached with on the returned database.
        /// </summary>
        public ManagementDatabase AddManagementDatabase(string server, string database, string additionalConnectionParameters)
        {
            ManagementDatabase result = AddManagementDatabase(server, database);
            if (result != null)
            {
                // Only the returned object is given the extra parameters. When the add yields
                // null, because no row was added or a failure was swallowed, there is nothing to
                // set.
                result.AdditionalConnectionParameters = additionalConnectionParameters;
            }
            return result;
        }

        /// <summary>
        /// Add an Audit Server connection to this installation.
        /// </summary>
        /// <param name="server">The SQL Server for the Audit Server.</param>
        /// <param name="database">The SQL Server database of the Audit Server.</param>
        /// <returns>Management database added.</returns>
        public ManagementDatabase AddManagementDatabase(string server, string database)
        {
            // Adds another Audit Server in two phases on two connections. First the new database
            // is set up with this installation's Id and Name, so it carries the same identity.
            // Then it is registered in this installation's own database under the GUID read from
            // the new database.
            ManagementDatabase result = null;
            // Setup runs outside the try below, so an exception from it reaches the caller without
            // an AddManagementDatabaseFailed notification.
            SetupManagementDatabase(server, database, Id, Name);
            try
            {
                // The GUID is read from the new database, the same value that
                // SetupManagementDatabase stored there, so both databases refer to it by the same
                // identifier.
                Guid guid = GetDatabaseGuid(Database.GetConnectionString(server, database, true));
                Log.Verbose("GatewayDatabase.ManagementDatabaseAdd: {0} {1} {2} {3}", m_connection.ConnectionString, guid, server, database);
                ManagementDatabaseAdd.Output response = StoredProcedure<ManagementDatabaseAdd, ManagementDatabaseAdd.Input, ManagementDatabaseAdd.Output, ManagementDatabaseAdd.Variables>.ExecuteNonQuery(
                        m_connection.ConnectionString, new ManagementDatabaseAdd.Input(guid, server, database));
                Log.Verbose("GatewayDatabase.ManagementDatabaseAdd result: {0} {1}", response.Count, response.Id);
                if (response.Count > 0)
                {
                    result = new ManagementDatabase(this, response.Id, guid, server, database);
                }
                AuditTrail.NotifyAddManagementDatabaseSucceeded(Name, result != null ? result.DatabaseName : "<none>");
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add Audit Server. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyAddManagementDatabaseFailed(Name, result != null ? result.DatabaseName : "<none>", AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyAddManagementDatabaseFailed(Name, result != null ? result.DatabaseName : "<none>", e.Message);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Remove an Audit Server connection from the installation.
        /// </summary>
        /// <param name="databaseId">The connection to remove.</param>
        public void RemoveManagementDatabase(int databaseId)
        {
            // Removes one Audit Server by id. If it was the last one, the removal is also reported
            // as removing the whole installation.
            ManagementDatabase auditServer = null;
            int nServerCount = 0;
            try
            {
                Log.Verbose("GatewayDatabase.ManagementDatabaseRemove: {0} {1}", m_connection.ConnectionString, databaseId);
                // The server and the count are read before the removal because afterwards they can
                // no longer be listed. Each read runs ManagementDatabaseList again.
                auditServer = ManagementDatabases.FirstOrDefault(x => x.Id == databaseId);
                nServerCount = ManagementDatabases.Count();
                ManagementDatabaseRemove.Output response = StoredProcedure<ManagementDatabaseRemove, ManagementDatabaseRemove.Input, ManagementDatabaseRemove.Output, ManagementDatabaseRemove.Variables>
                    .ExecuteNonQuery(m_connection.ConnectionString, new ManagementDatabaseRemove.Input(databaseId));
                Log.Verbose("GatewayDatabase.ManagementDatabaseRemove result: {0}", response.Count);
                if(auditServer != null)
                {
                    AuditTrail.NotifyRemoveManagementDatabaseSucceeded(Name, auditServer.Name);
                }
                // A count of 1 taken before the removal means this was the last Audit Server. For
                // example, one server before removal gives both the server and the installation
                // notifications.
                if(nServerCount == 1)
                {
                    AuditTrail.NotifyRemoveInstallationSucceeded(Name);
                }
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove Audit Server. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                if (auditServer != null)
                {
                    AuditTrail.NotifyRemoveManagementDatabaseFailed(Name, auditServer.Name, AuditTrail.GetExceptionMessage(se));
                }
                if (nServerCount == 1)
                {
                    AuditTrail.NotifyRemoveInstallationFailed(Name, AuditTrail.GetExceptionMessage(se));
                }
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                if (auditServer != null)
                {
                    AuditTrail.NotifyRemoveManagementDatabaseFailed(Name, auditServer.Name, e.Message);
                }
                if (nServerCount == 1)
                {
                    AuditTrail.NotifyRemoveInstallationFailed(Name, e.Message);
                }
                throw;
            }

        }
        /// <summary>
        /// Returns single managementDatabases instance
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ManagementDatabase GetManagementDatabase(int id)
        {
            // Only builds a handle from the id. This method does not check that the Audit Server
            // exists.
            return new ManagementDatabase(this, id);
        }
        #endregion


        #region Audit Stores
        /// <summary>
        /// Add an Audit Store to this installation.
        /// </summary>
        /// <param name="name">The name of the Audit Store.</param>
        /// <returns>The Audit Store added.</returns>
        public AuditStore AddAuditStore(string name, bool enableReporting)
        {
            // Creates an Audit Store with a new GUID and both trusted flags false, then makes the
            // current login its administrator. The returned object starts with active database id
            // 0 because the store has no database yet.
            AuditStore auditStore = null;
            try
            {
                Guid guid = Guid.NewGuid();
                Log.Verbose("GatewayDatabase.AuditStoreAddV3: {0} {1} {2} {3} {4}", m_connection.ConnectionString, guid, name, false, false);
                AuditStoreAddV3.Output response = StoredProcedure<AuditStoreAddV3, AuditStoreAddV3.Input, AuditStoreAddV3.Output, AuditStoreAddV3.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AuditStoreAddV3.Input(guid, name, false, false, enableReporting));
                Log.Verbose("GatewayDatabase.AuditStoreAddV3 result: {0} {1}", response.Count, response.Id);
                // The administrator is set only when the insert reported a row, and it uses the id
                // the insert returned. A zero-row insert therefore returns null, while the success
                // notification is still sent.
                if (response.Count > 0)
                {
                    // The SID is read over the installation's own connection, so the administrator
                    // is the login this Installation connects as.
                    byte[] userSid = GetUserSid(m_connection.ConnectionString);
                    Log.Verbose("GatewayDatabase.AuditStoreAdministratorSet: {0} {1} {2}", m_connection.ConnectionString, response.Id, Convert.ToBase64String(userSid));
                    AuditStoreAdministratorSet.Output response2 = StoredProcedure<AuditStoreAdministratorSet, AuditStoreAdministratorSet.Input, AuditStoreAdministratorSet.Output, AuditStoreAdministratorSet.Variables>.ExecuteNonQuery(
                        m_connection.ConnectionString, new AuditStoreAdministratorSet.Input(response.Id, userSid));
                    Log.Verbose("GatewayDatabase.AuditStoreAdministratorSet result: {0}", response2.Count);
                    auditStore = new AuditStore(this, response.Id, guid, name, false, false, 0 /*dummyDatabaseId*/, enableReporting);                    
                }
                AuditTrail.NotifyAddAuditStoreSucceeded(Name, name);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add Audit Store. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyAddAuditStoreFailed(Name, name, AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyAddAuditStoreFailed(Name, name, e.Message);
                throw;
            }
            return auditStore;
        }

        /// <summary>
        /// Add an Audit Store that serves the agents of the given systems.
        /// </summary>
        /// <param name="name">The name of the Audit Store.</param>
        /// <param name="affinity">The systems (Windows, UNIX or both) whose agents the Audit Store takes.</param>
        /// <returns>The Audit Store added.</returns>
        public AuditStore AddAuditStore(string name, bool enableReporting, AffinityType affinity)
        {
            // Same as the other overload but uses AuditStoreAddV5, which also takes an affinity
            // byte, so the store is created already limited to the given systems.
            AuditStore auditStore = null;
            try
            {
                Guid guid = Guid.NewGuid();
                Log.Verbose("GatewayDatabase.AuditStoreAddV5: {0} {1} {2} {3}", m_connection.ConnectionString, guid, name, affinity);
                AuditStoreAddV5.Output response = StoredProcedure<AuditStoreAddV5, AuditStoreAddV5.Input, AuditStoreAddV5.Output, AuditStoreAddV5.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AuditStoreAddV5.Input(guid, name, false, false, enableReporting, false, (byte)affinity));
                Log.Verbose("GatewayDatabase.AuditStoreAddV5 result: {0} {1}", response.Count, response.Id);
                if (response.Count > 0)
                {
                    byte[] userSid = GetUserSid(m_connection.ConnectionString);
                    StoredProcedure<AuditStoreAdministratorSet, AuditStoreAdministratorSet.Input, AuditStoreAdministratorSet.Output, AuditStoreAdministratorSet.Variables>.ExecuteNonQuery(
                        m_connection.ConnectionString, new AuditStoreAdministratorSet.Input(response.Id, userSid));
                    auditStore = new AuditStore(this, response.Id, guid, name, false, false, 0 /*dummyDatabaseId*/, enableReporting);
                    // The AuditStore constructor has no affinity parameter, so the value is
                    // assigned afterwards to keep the returned object consistent with what was
                    // stored.
                    auditStore.SystemTypeAffinity = affinity;
                }
                AuditTrail.NotifyAddAuditStoreSucceeded(Name, name);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add Audit Store. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyAddAuditStoreFailed(Name, name, AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch (Exception e)
            {
                AuditTrail.NotifyAddAuditStoreFailed(Name, name, e.Message);
                throw;
            }
            return auditStore;
        }

        /// <summary>
        /// Remove an Audit Store from this installation.
        /// </summary>
        /// <param name="auditStoreId">The id of the Audit Store to remove.</param>
        public void RemoveAuditStore(int auditStoreId)
        {
            // Removes an Audit Store by id. Its name is looked up first only for the audit-trail
            // message, so an unknown id is still sent to AuditStoreRemove but produces no
            // notification.
            AuditStore auditStore = null;
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreRemove: {0} {1}", m_connection.ConnectionString, auditStoreId);
                // Stops at the first match, but AuditStores still runs the full list query to find
                // it.
                foreach (var item in AuditStores.Where(store => (store.Id == auditStoreId)))
                {
                    auditStore = item;
                    break;
                }
                AuditStoreRemove.Output response = StoredProcedure<AuditStoreRemove, AuditStoreRemove.Input, AuditStoreRemove.Output, AuditStoreRemove.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AuditStoreRemove.Input(auditStoreId));
                Log.Verbose("GatewayDatabase.AuditStoreRemove result: {0}", response.Count);
                if (auditStore != null)
                {
                    AuditTrail.NotifyRemoveAuditStoreSucceeded(Name, auditStore.Name);
                }
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove Audit Store. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                if (auditStore != null)
                {
                    AuditTrail.NotifyRemoveAuditStoreFailed(Name, auditStore.Name, AuditTrail.GetExceptionMessage(se));
                }
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                if (auditStore != null)
                {
                    AuditTrail.NotifyRemoveAuditStoreFailed(Name, auditStore.Name, e.Message);
                }
                throw;
            }

        }

        /// <summary>
        /// Returns auditstore instance of given identity
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public AuditStore GetAuditStore(int id)
        {
            return new AuditStore(this, id);
        }

        /// <summary>
        /// Lists the installation's Audit Stores. The list rows give id, GUID, name, trusted flags
        /// and active database id, and false is passed for the final constructor argument for every
        /// item.
        /// </summary>
        class AuditStoreCollection : EnumerableBase<AuditStore, AuditStoreList.Output>
        {
            Installation m_install;

            internal AuditStoreCollection(Installation install)
            {
                m_install = install;
            }

            override protected AuditStore CreateItem(AuditStoreList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreList result: {0} {1} {2} {3} {4} {5} {6}", itemData.Id, itemData.Guid, itemData.Name, itemData.TrustedCollectorEnabled, itemData.TrustedAgentEnabled, itemData.ActiveDatabaseId, false);
                return new AuditStore(m_install, itemData.Id, itemData.Guid, itemData.Name, itemData.TrustedCollectorEnabled, itemData.TrustedAgentEnabled, itemData.ActiveDatabaseId, false);
            }

            override protected IEnumerable<AuditStoreList.Output> GetInternalCollection()
            {
                IEnumerable<AuditStoreList.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreList: {0}", m_install.Connection.ConnectionString);
                    result = StoredProcedure<AuditStoreList, AuditStoreList.Input, AuditStoreList.Output, AuditStoreList.Variables>.Execute(
                         m_install.Connection.ConnectionString, new AuditStoreList.Input());
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list Audit Stores. (connection={0}) Reason: {1}", m_install.Connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            override protected bool MoveInternalCollection(IEnumerator<AuditStoreList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list Audit Stores. (connection={0}) Reason: {1}", m_install.Connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }
        }

        /// <summary>
        /// A list of Audit Stores of this installation.
        /// </summary>
        public IEnumerable<AuditStore> AuditStores
        {
            // Every read returns a new collection, so each enumeration queries AuditStoreList
            // again. FindSiteAuditStore copies it into a list to avoid doing this twice.
            get { return new AuditStoreCollection(this); }
        }
        #endregion
        #region AuditStore site selection
        /// <summary>
        /// Find an Audit Store in this installation for currect site.
        /// </summary>
        /// <returns>The Audit Store.</returns>
        public AuditStore FindSiteAuditStore()
        {
            // There are some rules to find site Audit Store.
            //  1. Site is a better match than another if bits its subnet match in the same IP.
            //  2. Site is a better match if its site name is the name of the current AD site returned from API call.

            int bestMatch=0;
            // Stays null unless some subnet or site matches. Callers must handle a null result.
            AuditStore bestAuditStore=null;
            
            // Get all local IPs. 
            IPAddress[] myIps = Dns.GetHostAddresses("");
            // Materialized once so that both matching phases use the same snapshot and the list
            // query runs only once.
            List<AuditStore> auditStores = new List<AuditStore>();
            foreach (AuditStore store in AuditStores)
            {
                auditStores.Add(store);
            }  
            // Now do the match.
            foreach (AuditStore store in auditStores)
            {
                // Every subnet of every store is tested against every local IPv4 address. Only a
                // strictly higher Contains result replaces the current best, so on a tie the store
                // found first wins.
                foreach (Site site in store.Subnets)
                {
                    // The subnet is parsed from the site entry's Name, so site entries under
                    // Subnets are expected to be subnet strings.
                    Subnet mysiteSubnet = new Subnet(site.Name);
                    foreach (IPAddress ip in myIps)
                    {
                        // This will only work for IPv4
                        if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                            continue;
                        // Match it
                        int count = mysiteSubnet.Contains(ip);
                        // bestMatch starts at 0, so a result of 0 never selects a store. Example:
                        // store A returns 16 and store B returns 24 for the same address, so B is
                        // chosen.
                        if (count > bestMatch)
                        {
                            bestMatch = count;
                            bestAuditStore = store;
                            Log.Verbose("Best mask: {0}, best Audit Store: {1} {2}", bestMatch, bestAuditStore.Id, bestAuditStore.Name);
                        }
                    }
                }
            }
            // The Active Directory site is consulted only when no subnet matched, so a subnet
            // match always takes precedence over a site-name match.
            if(bestAuditStore==null)
            {
                // No site matched, try if we can find site for the site we are in by AD API call.
                AdSite site = AdSite.GetCurrent();
                // With no current site, the method returns null without looking at the stores'
                // site lists.
                if (site != null)
                {
                    Log.Verbose("Current site: {0}", site);
                    foreach (AuditStore store in auditStores)
                    {
                        foreach (Site auditStorestSite in store.ADSites)
                        {
                            // Found it.
                            if (((ADSite)auditStorestSite).AdSite.Equals(site))
                            {
                                // The first store, in list order, that has a matching site entry
                                // wins. The inner break and the outer check stop both loops.
                                bestAuditStore = store;
                                Log.Verbose("Best datbase: {0} {1}", bestAuditStore.Id, bestAuditStore.Name);
                                break;
                            }
                        }
                        if (bestAuditStore != null)
                            break;
                    }
                }
                // Else No AD API call support, or no Site configured.
            }
            return bestAuditStore;
        }

        #endregion

        #region Query Store
        /// <summary>
        /// A list of queries defined on this installation.
        /// </summary>
        public IEnumerable<Query> Queries
        {
            get 
            { 
                // A new collection on every read, so each enumeration runs QueryList again.
                return new QueryCollection(this); 
            }
        }
        /// <summary>
        /// Get the query (no result) with the specified id.
        /// </summary>
        /// <param name="queryId">The query id defined during add.</param>
        /// <returns>The query with the specified id.</returns>
        public Query GetQuery(int queryId)
        {
            // Builds a Query handle from the id alone. This method performs no lookup.
            return new Query(this, queryId);
        }
        
        /// <summary>
        /// Add a predifined query.
        /// </summary>
        /// <param name="name">The name of the predefined query.</param>
        /// <param name="description">The description of the predefined query.</param>
        /// <param name="definition">The SQL statement of the predefined query.</param>
        /// <returns>The predefined query added.</returns>
        public Query AddPredefinedQuery(string name, string description, string definition)
        {
            return AddQuery(name, description, definition, true);
        }

        /// <summary>
        /// Add a user defined query.
        /// </summary>
        /// <param name="name">The name of the query.</param>
        /// <param name="description">The description of the query.</param>
        /// <param name="definition">The SQL statement of the query.</param>
        /// <returns>The query added.</returns>
        public Query AddQuery(string name, string description, string definition)
        {
            return AddQuery(name, description, definition, false);
        }

        /// <summary>
        /// Inserts a query with the given predefined flag and builds the Query from the returned id
        /// and the owner SID recorded by the database. Returns null when no row was added. Unlike
        /// roles and Audit Stores, nothing is sent to AuditTrail here.
        /// </summary>
        private Query AddQuery(string name, string description, string definition, bool isPredefined)
        {
            Query query = null;
            try
            {
                Log.Verbose("GatewayDatabase.QueryAdd: {0} {1} {2} {3} {4}", m_connection.ConnectionString, name, description, definition, isPredefined);
                QueryAdd.Output response = StoredProcedure<QueryAdd, QueryAdd.Input, QueryAdd.Output, QueryAdd.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new QueryAdd.Input(name, description, definition, isPredefined));
                Log.Verbose("GatewayDatabase.QueryAdd result: {0} {1} {2}", response.Count, response.Id, Convert.ToBase64String(response.OwnerSid));
                if (response.Count > 0)
                {
                    query = new Query(this, response.Id, name, description, definition, isPredefined, response.OwnerSid);
                }
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add query. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
            return query;
        }

        /// <summary>
        /// Remove said query from the query store.
        /// </summary>
        /// <param name="queryId">The id of the query being removed.</param>
        public void RemoveQuery(int queryId)
        {
            // Deletes by id. There is no audit-trail notification, and the row count is only
            // logged.
            try
            {
                Log.Verbose("GatewayDatabase.QueryRemove: {0} {1}", m_connection.ConnectionString, queryId);
                QueryRemove.Output response = StoredProcedure<QueryRemove, QueryRemove.Input, QueryRemove.Output, QueryRemove.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new QueryRemove.Input(queryId));
                Log.Verbose("GatewayDatabase.QueryRemove result: {0}", response.Count);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove query. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
        }
        /// <summary>
        /// Lists queries. Rows whose Query object cannot be built are skipped by returning null for
        /// them rather than failing the whole listing.
        /// </summary>
        class QueryCollection : EnumerableBase<Query, QueryList.Output>
        {
            Installation m_install;

            internal QueryCollection(Installation install)
            {
                m_install = install;
            }

            override protected Query CreateItem(QueryList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.QueryList result: {0} {1} {2} {3} {4} {5}", 
                    itemData.Id, itemData.Name, itemData.Description, itemData.Definition, itemData.IsPredefined, Convert.ToBase64String(itemData.OwnerSid));
                Query retVal = null;
                try
                {
                    retVal = new Query(m_install, itemData.Id, itemData.Name, itemData.Description,
                                                            itemData.Definition, itemData.IsPredefined,
                                                            itemData.OwnerSid);
                }
                catch (UnauthorizedException)
                {
                    // UnauthorizedException is rethrown so that a permission failure still stops
                    // the listing instead of being silently skipped.
                    throw;
                }
                catch (Exception ex)
                {
                    // skip any queries that can't be read (probably use permission problem),
                    // but don't throw them (causing the whole list to fail)
                    Log.Verbose("Exception - {0}", ex);
                }
                // Null for a row whose Query constructor threw anything other than
                // UnauthorizedException.
                return retVal;
            }

            override protected IEnumerable<QueryList.Output> GetInternalCollection()
            {
                IEnumerable<QueryList.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.QueryList: {0}", m_install.Connection.ConnectionString);
                    result = StoredProcedure<QueryList, QueryList.Input, QueryList.Output, QueryList.Variables>.Execute(
                        m_install.Connection.ConnectionString, new QueryList.Input());
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list queries. (connection={0}) Reason: {1}", m_install.Connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            override protected bool MoveInternalCollection(IEnumerator<QueryList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list queries. (connection={0}) Reason: {1}", m_install.Connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }
        }
        #endregion

        #region Role Store
        /// <summary>
        /// Lists audit roles with parent id 0, passing 0 as the last constructor argument of each
        /// AuditRole. The access right integer is cast to AuditTrailRight.
        /// </summary>
        class AuditRoleCollection : EnumerableBase<AuditRole, AuditRoleListByParentId.Output>
        {
            Installation m_install;
            Connection m_connection;

            internal AuditRoleCollection(Installation install)
            {
                m_install = install;
                m_connection = install.Connection;
            }

            override protected AuditRole CreateItem(AuditRoleListByParentId.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditRoleListByParentId result: {0} {1} {2} {3} {4} {5}"
                    , itemData.Id, itemData.Name, itemData.Description, itemData.Definition, itemData.AccessRight, itemData.IsPredefined);
                return new AuditRole(m_install, itemData.Id, itemData.Name, itemData.Description,
                    itemData.Definition, (AuditTrailRight)(itemData.AccessRight), itemData.IsPredefined, 0);
            }

            override protected IEnumerable<AuditRoleListByParentId.Output> GetInternalCollection()
            {
                IEnumerable<AuditRoleListByParentId.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditRoleListByParentId: {0}", m_connection.ConnectionString);
                    result = StoredProcedure<AuditRoleListByParentId, AuditRoleListByParentId.Input, AuditRoleListByParentId.Output, AuditRoleListByParentId.Variables>
                                            .Execute(m_connection.ConnectionString, new AuditRoleListByParentId.Input(0));
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list audit roles. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            override protected bool MoveInternalCollection(IEnumerator<AuditRoleListByParentId.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list audit roles. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

        }

        /// <summary>
        /// A list of audit roles defined on this installation.
        /// </summary>
        public IEnumerable<AuditRole> AuditRoles
        {
            get 
            { 
                return new AuditRoleCollection(this); 
            }
        }

        /// <summary>
        /// Get the audit role with the specified id.
        /// </summary>
        /// <param name="id">The role id defined during add.</param>
        /// <returns>The audit role with the specified id.</returns>
        public AuditRole GetAuditRole(int id)
        {
            // Builds an AuditRole handle from the id alone, with no lookup in this method.
            return new AuditRole(this, id);
        }

        /// <summary>
        /// Add a predefined audit role.
        /// </summary>
        /// <param name="name">The name of the predefined audit role.</param>
        /// <param name="description">The description of the predefined audit role.</param>
        /// <param name="definition">The SQL statement of the predefined audit role.</param>
        /// <param name="accessRight">The access rights define by the predefined audit role.</param>
        /// <returns>The predefined audit role added.</returns>
        public AuditRole AddPredefinedAuditRole(string name, string description, string definition, AuditTrailRight accessRight)
        {
            return AddAuditRole(name, description, definition, accessRight, true);
        }

        /// <summary>
        /// Add a user defined audit role.
        /// </summary>
        /// <param name="name">The name of the audit role.</param>
        /// <param name="description">The description of the audit role.</param>
        /// <param name="definition">The SQL statement of the audit role.</param>
        /// <param name="accessRight">The access rights define by the audit role.</param>
        /// <returns>The predefined user added.</returns>
        public AuditRole AddAuditRole(string name, string description, string definition, AuditTrailRight accessRight)
        {
            return AddAuditRole(name, description, definition, accessRight, false);
        }

        /// <summary>
        /// Inserts a role with parent id 0, matching the parent id that AuditRoleCollection lists,
        /// and casts the access rights to int for the procedure. Returns null when no row was
        /// added, though the success notification is still sent.
        /// </summary>
        private AuditRole AddAuditRole(string name, string description, string definition, AuditTrailRight accessRight, bool isPredefined)
        {
            AuditRole auditRole = null;
            try
            {
                Log.Verbose("GatewayDatabase.AuditRoleAdd: {0} {1} {2} {3} {4} {5}", m_connection.ConnectionString, name, description, definition, accessRight, isPredefined);
                AuditRoleAdd.Output response = StoredProcedure<AuditRoleAdd, AuditRoleAdd.Input, AuditRoleAdd.Output, AuditRoleAdd.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AuditRoleAdd.Input(name, description, definition, (int)accessRight, isPredefined, 0));
                Log.Verbose("GatewayDatabase.AuditRoleAdd result: {0} {1}", response.Count, response.Id);
                if (response.Count > 0)
                {
                    auditRole = new AuditRole(this, response.Id, name, description, definition, accessRight, isPredefined, 0);
                }
                AuditTrail.NotifyAddAuditRoleSucceeded(Name, name);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add audit role '{2}'. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message, name);
                AuditTrail.NotifyAddAuditRoleFailed(Name, name, AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyAddAuditRoleFailed(Name, name, e.Message);
                throw;
            }
            return auditRole;
        }
        
        /// <summary>
        /// Remove said audit role from the audit role store.  Will fail if the audit role is embedded as a role string 
        /// in any audit role.
        /// </summary>
        /// <param name="roleId">The id of the audit role being removed.</param>
        public void RemoveAuditRole(int roleId)
        {
            // Looks up the role's name first, only for the audit-trail message, so removing an
            // unknown id still calls AuditRoleRemove but sends no notification.
            AuditRole role = null;
            try
            {
                Log.Verbose("GatewayDatabase.AuditRoleRemove: {0} {1}", m_connection.ConnectionString, roleId);
                foreach (
                    var item in
                        AuditRoles.Where(
                            r => (r.Id == roleId)))
                {
                    role = item;
                    break;
                }
                AuditRoleRemove.Output response = StoredProcedure<AuditRoleRemove, AuditRoleRemove.Input, AuditRoleRemove.Output, AuditRoleRemove.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AuditRoleRemove.Input(roleId));
                Log.Verbose("GatewayDatabase.AuditRoleRemove result: {0}", response.Count);
                if (role != null)
                {
                    AuditTrail.NotifyDeleteAuditRoleSucceeded(Name, role.Name);
                }
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove audit role (id={2} (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message, roleId);
                if (role != null)
                {
                    AuditTrail.NotifyDeleteAuditRoleFailed(Name, role.Name, AuditTrail.GetExceptionMessage(se));
                }
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                if (role != null)
                {
                    AuditTrail.NotifyDeleteAuditRoleFailed(Name, role.Name, e.Message);
                }
                throw;
            }
        }
        #endregion

        #region Publication Locations

        /// <summary>
        /// Lists publication locations. Each Publication receives the installation's last update
        /// time captured when the collection was created.
        /// </summary>
        class PublicationCollection : EnumerableBase<Publication, PublicationList.Output>
        {
            Connection m_connection;
            DateTime m_installUpdateTime;

            internal PublicationCollection(Connection connection, DateTime installUpdateTime)
            {
                m_connection = connection;
                m_installUpdateTime = installUpdateTime;
            }

            override protected Publication CreateItem(PublicationList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.PublicationList result: {0} {1} {2} {3}", itemData.Location, itemData.LastPublishedTime,
                    Convert.ToBase64String(itemData.LastPublishedBy), m_installUpdateTime);
                return new Publication(itemData.Location, itemData.LastPublishedTime, itemData.LastPublishedBy, m_installUpdateTime);
            }

            override protected IEnumerable<PublicationList.Output> GetInternalCollection()
            {
                IEnumerable<PublicationList.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.PublicationList: {0}", m_connection.ConnectionString);
                    result = StoredProcedure<PublicationList, PublicationList.Input, PublicationList.Output, PublicationList.Variables>.Execute(
                        m_connection.ConnectionString, new PublicationList.Input());
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list publications. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            override protected bool MoveInternalCollection(IEnumerator<PublicationList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list publications. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }
        }

        /// <summary>
        /// A list of audit publication locations of this installation.
        /// </summary>
        public IEnumerable<Publication> Publications
        {
            get 
            { 
                // LastUpdateTime is read here, which may run LoadData, so every Publication in the
                // list compares against the same installation timestamp.
                return new PublicationCollection(m_connection, LastUpdateTime); 
            }
        }
        /// <summary>
        /// Add a publication location.
        /// </summary>
        /// <param name="location">The publication location to add.</param>
        public Publication AddPublication(string location)
        {
            Publication publication = null;
            try
            {
                Log.Verbose("GatewayDatabase.PublicationAdd: {0} {1}", m_connection.ConnectionString, location);
                PublicationAdd.Output response = StoredProcedure<PublicationAdd, PublicationAdd.Input, PublicationAdd.Output, PublicationAdd.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new PublicationAdd.Input(location));
                Log.Verbose("GatewayDatabase.PublicationAdd result: {0}", response.Count);
                if (response.Count > 0)
                {
                    // A new location has never been published, so it is built with
                    // DateTime.MinValue and no publisher SID. Unlike removal and update, adding a
                    // location sends nothing to AuditTrail.
                    publication = new Publication(location, DateTime.MinValue, null, LastUpdateTime);
                }
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add publication location. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
            return publication;
        }
        /// <summary>
        /// Remove a publication location.
        /// </summary>
        /// <param name="location">The publication location to remove.</param>
        public void RemovePublication(string location)
        {
            try
            {
                Log.Verbose("GatewayDatabase.PublicationRemove: {0} {1}", m_connection.ConnectionString, location);
                PublicationRemove.Output response = StoredProcedure<PublicationRemove, PublicationRemove.Input, PublicationRemove.Output, PublicationRemove.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new PublicationRemove.Input(location));
                Log.Verbose("GatewayDatabase.PublicationRemove result: {0}", response.Count);
                // Reported as a successful removal whatever row count the procedure returns.
                AuditTrail.NotifyInstallationUpdateSucceeded(Name, "Publication", location, "removed from");
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove publication location. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Publication", location, "removed from", AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Publication", location, "removed from", e.Message);
                throw;
            }
        }
        /// <summary>
        /// Update a publication location.
        /// </summary>
        /// <param name="location">The publication location to update.</param>
        public Publication UpdatePublication(string location, DateTime lastPublishedTime)
        {
            // Records a publish at lastPublishedTime. The database returns who published, and the
            // returned Publication uses lastPublishedTime for both its publish time and its
            // installation-update time argument.
            Publication publication = null;
            try
            {
                Log.Verbose("GatewayDatabase.PublicationUpdate: {0} {1} {2}", m_connection.ConnectionString, location, lastPublishedTime);
                PublicationUpdate.Output response = StoredProcedure<PublicationUpdate, PublicationUpdate.Input, PublicationUpdate.Output, PublicationUpdate.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new PublicationUpdate.Input(location, lastPublishedTime));
                Log.Verbose("GatewayDatabase.PublicationUpdate result: {0} {1}", response.Count, Convert.ToBase64String(response.LastPublishedBy));
                if (response.Count > 0)
                {
                    publication = new Publication(location, lastPublishedTime, response.LastPublishedBy, lastPublishedTime);
                }
                AuditTrail.NotifyInstallationUpdateSucceeded(Name, "Publication", location, "added to");
            }
            catch (SqlException se)
            {
                Log.Error("Failed to update the publication. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Publication", location, "added to", AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch (Exception e)
            {
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Publication", location, "added to", e.Message);
                throw;
            }
            return publication;
        }
        #endregion

        #region Access Control Entries

        /// <summary>
        /// Lists the installation's access control entries. Each row's SID and trustee type become
        /// a Trustee paired with the raw integer access right.
        /// </summary>
        class AccessControlCollection : EnumerableBase<AccessControlEntry, InstallationPermissionList.Output>
        {
            Connection m_connection;
            internal AccessControlCollection(Connection connection)
            {
                m_connection = connection;
            }

            override protected AccessControlEntry CreateItem(InstallationPermissionList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.InstallationPermissionList result: {0} {1} {2}", 
                    Convert.ToBase64String(itemData.TrusteeSid), itemData.TrusteeType, itemData.AccessRight);
                // Building the Trustee from the SID is what produces the Name logged on the next
                // line.
                Trustee trustee = new Trustee(itemData.TrusteeSid, (TrusteeType)itemData.TrusteeType);
                Log.Verbose("Trustee: {0} {1}", trustee.Name, trustee.Sid.ToString());
                return new AccessControlEntry(trustee, itemData.AccessRight);
            }

            override protected IEnumerable<InstallationPermissionList.Output> GetInternalCollection()
            {
                IEnumerable<InstallationPermissionList.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.InstallationPermissionList: {0}", m_connection.ConnectionString);
                    result = StoredProcedure<InstallationPermissionList, InstallationPermissionList.Input, InstallationPermissionList.Output, InstallationPermissionList.Variables>.Execute(
                        m_connection.ConnectionString, new InstallationPermissionList.Input());
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list installation aces. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            override protected bool MoveInternalCollection(IEnumerator<InstallationPermissionList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list installation aces. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }
        }

        /// <summary>
        /// A list of permissions of this installation.
        /// </summary>
        public IEnumerable<AccessControlEntry> Permissions
        {
            get
            {
                return new AccessControlCollection(m_connection);
            }
        }
        /// <summary>
        /// Add a permission to this installation.
        /// </summary>
        /// <param name="trustee">The trustee.</param>
        /// <param name="accessRights">The plain permission.</param>
        public AccessControlEntry AddPermission(Trustee trustee, InstallationRight accessRights)
        {
            // The null check is outside the try, so a null trustee throws without any AuditTrail
            // notification.
            if (trustee == null)
            {
                throw new ArgumentNullException("trustee");
            }

            AccessControlEntry result = null;
            try
            {
                Log.Verbose("Add permission to trustee: {0} {1}", trustee.Name, trustee.Sid.ToString());
                Log.Verbose("GatewayDatabase.InstallationPermissionAdd: {0} {1} {2} {3}", m_connection.ConnectionString, 
                    Convert.ToBase64String(trustee.SidBytes), trustee.Type, accessRights);
                InstallationPermissionAdd.Output response = StoredProcedure<InstallationPermissionAdd, InstallationPermissionAdd.Input, InstallationPermissionAdd.Output, InstallationPermissionAdd.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new InstallationPermissionAdd.Input(trustee.SidBytes, (int)trustee.Type, (int)accessRights));
                Log.Verbose("GatewayDatabase.InstallationPermissionAdd result: {0}", response.Count);
                // Returns null when the procedure added no row. The success notification below is
                // still sent.
                if (response.Count > 0)
                {
                    result = new AccessControlEntry(trustee, (int)accessRights);
                }
                AuditTrail.NotifyInstallationPermissionsUpdateSucceeded(Name, trustee.Name, accessRights.ToString());
            }
            catch (SqlException se)
            {
                Log.Error("Failed to add installation ace. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyInstallationPermissionsUpdateFailed(Name, trustee.Name, accessRights.ToString(), AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyInstallationPermissionsUpdateFailed(Name, trustee.Name, accessRights.ToString(), e.Message);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Removes every right of one trustee by raw SID bytes. Nothing is sent to AuditTrail, and
        /// the row count is only logged.
        /// </summary>
        public void RemovePermission(byte[] trusteeSid)
        {
            try
            {
                Log.Verbose("GatewayDatabase.InstallationPermissionRemove: {0} {1}", m_connection.ConnectionString, Convert.ToBase64String(trusteeSid));
                InstallationPermissionRemove.Output response = StoredProcedure<InstallationPermissionRemove, InstallationPermissionRemove.Input, InstallationPermissionRemove.Output, InstallationPermissionRemove.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new InstallationPermissionRemove.Input(trusteeSid));
                Log.Verbose("GatewayDatabase.InstallationPermissionRemove result: {0}", response.Count);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove installation ace. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
        }
        /// <summary>
        /// Replaces the installation's permissions with the given entries in one stored procedure
        /// call. Each entry is converted to an AceEntry, the array is serialized with
        /// BinaryFormatter into a single binary argument, and one audit-trail message per trustee
        /// name is sent on success or failure.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public void SetPermission(AccessControlEntry[] aces)
        {
            List<AceEntry> acesEntries = new List<AceEntry>();
            // Keyed by trustee name, so if two entries share a name only the last one's rights
            // appear in the audit trail. For example, "ops" with ModifyName and then "ops" with
            // ManageLicense records only ManageLicense.
            Dictionary<string, string> applyLogs = new Dictionary<string,string>();
            foreach (AccessControlEntry ace in aces)
            {
                Log.Verbose("AceEntry: {0} {1} {2} {3}", ace.Trustee.Name, ace.Trustee.Sid.ToString(), ace.Trustee.Type,
                    ace.AccessRights);
                acesEntries.Add(new AceEntry(ace.Trustee.SidBytes, (int)ace.Trustee.Type, ace.Trustee.Name, ace.AccessRights));
                applyLogs[ace.Trustee.Name] = ((InstallationRight)ace.AccessRights).ToString();
            }

            // The serialization happens before the try, so a failure here propagates without any
            // audit-trail notification.
            MemoryStream stream = new MemoryStream();
#pragma warning disable SYSLIB0011
#pragma warning disable SYSLIB0050
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
#pragma warning restore SYSLIB0050
#pragma warning restore SYSLIB0011
            formatter.Serialize(stream, acesEntries.ToArray());
            try
            {
                Log.Verbose("GatewayDatabase.InstallationPermissionRemove: {0}", m_connection.ConnectionString);
                InstallationPermissionSet.Output response = StoredProcedure<InstallationPermissionSet, InstallationPermissionSet.Input, InstallationPermissionSet.Output, InstallationPermissionSet.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new InstallationPermissionSet.Input(stream.GetBuffer()));
                Log.Verbose("GatewayDatabase.InstallationPermissionRemove result: {0}", response.Count);
                // Notifications are sent per distinct trustee name, not per entry passed in.
                foreach (string key in applyLogs.Keys)
                {
                    AuditTrail.NotifyInstallationPermissionsUpdateSucceeded(Name, key, applyLogs[key]);
                }
            }
            catch (SqlException se)
            {
                Log.Error("Failed to set installation permission. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                foreach (string key in applyLogs.Keys)
                {
                    AuditTrail.NotifyInstallationPermissionsUpdateFailed(Name, key, applyLogs[key], AuditTrail.GetExceptionMessage(se));
                }
                ExceptionHandler.HandleSqlException(se);
            }
            catch (Exception e)
            {
                foreach (string key in applyLogs.Keys)
                {
                    AuditTrail.NotifyInstallationPermissionsUpdateFailed(Name, key, applyLogs[key], e.Message);
                }
                throw;
            }
        }
        #endregion

        #region Alert Store
        /// <summary>
        /// Lists the installation's alerts. Each item is built on the installation's Connection and
        /// the type byte is cast to AlertType.
        /// </summary>
        class AlertCollection : EnumerableBase<Alert, AlertList.Output>
        {
            Installation m_install;
            Connection m_connection;

            internal AlertCollection(Installation install)
            {
                // Guards the constructor so a missing Installation fails with
                // ArgumentNullException before install.Connection is read.
                if (install == null)
                    throw new ArgumentNullException("install");

                m_install = install;
                m_connection = install.Connection;
            }

            override protected Alert CreateItem(AlertList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AlertList result: {0} {1} {2} {3} {4} {5} {6} {7} {8}",
                    itemData.Id,
                    itemData.Name,
                    itemData.Query,
                    itemData.Template,
                    itemData.Type,
                    itemData.CreatedBy,
                    itemData.CreatedOn,
                    itemData.Enabled,
                    itemData.EventID);
                return new Alert(m_connection, itemData.Id, itemData.Name, itemData.Query, itemData.Template,
                    (AlertType)itemData.Type, itemData.CreatedBy, itemData.CreatedOn, itemData.Enabled, itemData.EventID);
            }

            override protected IEnumerable<AlertList.Output> GetInternalCollection()
            {
                IEnumerable<AlertList.Output> result = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AlertList: {0}", m_connection.ConnectionString);
                    result = StoredProcedure<AlertList, AlertList.Input, AlertList.Output, AlertList.Variables>.Execute(
                        m_connection.ConnectionString, new AlertList.Input());
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list alerts. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }

            override protected bool MoveInternalCollection(IEnumerator<AlertList.Output> enumerator)
            {
                // Rejects a null enumerator before the try, so this ArgumentNullException is not
                // treated as a SQL failure.
                if (enumerator == null)
                    throw new ArgumentNullException("enumerator");

                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException se)
                {
                    Log.Error("Failed to list alerts. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                    ExceptionHandler.HandleSqlException(se);
                }
                return result;
            }
        }

        /// <summary>
        /// A list of audit alerts of this installation.
        /// </summary>
        public IEnumerable<Alert> Alerts
        {
            get
            {
                return new AlertCollection(this);
            }
        }

        /// <summary>
        /// Get the audit alert with the specified id.
        /// </summary>
        /// <param name="id">The id of the alert.</param>
        /// <returns>The audit alert with the specified id.</returns>
        public Alert GetAlert(int id)
        {
            // Builds an Alert handle from the id and this installation's connection. No lookup
            // happens in this method.
            return new Alert(this.Connection, id);
        }

        /// <summary>
        /// Inserts an alert after checking that name and query are not empty. An ArgumentException
        /// for either one carries the parameter name as its message. Returns null when no row was
        /// added. No audit-trail notification is sent.
        /// </summary>
        public Alert AddAlert(string name, string query, string template, AlertType type, string createdBy, DateTime createdOn, Boolean enabled, int eventID)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("name");

            if (String.IsNullOrEmpty(query))
                throw new ArgumentException("query");

            // An empty or null creator defaults to the Windows account running this process, not
            // to the SQL login.
            if (String.IsNullOrEmpty(createdBy))
                createdBy = WindowsIdentity.GetCurrent().Name;

            Alert alert = null;
            try
            {
                Log.Verbose("GatewayDatabase.AlertAdd: {0} {1} {2} {3} {4} {5} {6} {7} {8}",
                    m_connection.ConnectionString,
                    name,
                    query,
                    template,
                    type,
                    createdBy,
                    createdOn,
                    enabled,
                    eventID);
                // AlertType is narrowed to a byte for the procedure, so its values must fit in 0
                // to 255.
                AlertAdd.Output response = StoredProcedure<AlertAdd, AlertAdd.Input, AlertAdd.Output, AlertAdd.Variables>
                    .ExecuteNonQuery(m_connection.ConnectionString,
                    new AlertAdd.Input(name, query, template, (byte)type, createdBy, createdOn, enabled, eventID));
                Log.Verbose("GatewayDatabase.AlertAdd result: {0} {1}", response.Count, response.Id);
                if (response.Count > 0)
                {
                    alert = new Alert(this.Connection, response.Id, name, query, template, type, createdBy, createdOn, enabled, eventID);
                }
            }
            catch(SqlException se)
            {
                Log.Error("Failed to add alert '{2}'. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message, name);
                ExceptionHandler.HandleSqlException(se);
            }

            return alert;
        }

        /// <summary>
        /// Writes every field of the given alert by its Id. The same object is returned unchanged
        /// whatever the row count, so the return value does not signal whether a row matched.
        /// </summary>
        public Alert UpdateAlert(Alert alert)
        {
            if (alert == null)
                throw new ArgumentNullException("alert");

            try
            {
                Log.Verbose("GatewayDatabase.AlertUpdate: {0} {1} {2} {3} {4} {5} {6} {7} {8}",
                    m_connection.ConnectionString,
                    alert.Name,
                    alert.Query,
                    alert.Template,
                    alert.Type,
                    alert.CreatedBy,
                    alert.CreatedOn,
                    alert.Enabled,
                    alert.EventID);
                AlertUpdate.Output response = StoredProcedure<AlertUpdate, AlertUpdate.Input, AlertUpdate.Output, AlertUpdate.Variables>
                    .ExecuteNonQuery(m_connection.ConnectionString,
                    new AlertUpdate.Input(alert.Id, alert.Name, alert.Query, alert.Template, (byte)alert.Type, alert.CreatedBy, alert.CreatedOn, alert.Enabled, alert.EventID));
                Log.Verbose("GatewayDatabase.AlertUpdate result: {0}", response.Count);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to update alert '{2}'. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message, alert.Name);
                ExceptionHandler.HandleSqlException(se);
            }

            return alert;
        }

        /// <summary>
        /// Deletes by id. The row count is only logged and nothing goes to AuditTrail.
        /// </summary>
        public void RemoveAlert(int alertId)
        {
            try
            {
                Log.Verbose("GatewayDatabase.AlertRemove: {0} {1}", m_connection.ConnectionString, alertId);
                AlertRemove.Output response = StoredProcedure<AlertRemove, AlertRemove.Input, AlertRemove.Output, AlertRemove.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AlertRemove.Input(alertId));
                Log.Verbose("GatewayDatabase.AlertRemove result: {0}", response.Count);
            }
            catch (SqlException se)
            {
                Log.Error("Failed to remove alert (id={2} (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message, alertId);
                ExceptionHandler.HandleSqlException(se);
            }
        }

        /// <summary>
        /// Asks the database whether an alert with this name exists.
        /// </summary>
        public bool IsDuplicateAlertName(string name)
        {
            try
            {
                Log.Verbose("GatewayDatabase.AlertNameExists: {0} {1}", m_connection.ConnectionString, name);
                AlertNameExists.Output response = StoredProcedure<AlertNameExists, AlertNameExists.Input, AlertNameExists.Output, AlertNameExists.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AlertNameExists.Input(name));
                Log.Verbose("GatewayDatabase.AlertNameExists result: {0} ", response.Exists);
                return response.Exists;
            }
            catch (SqlException se)
            {
                Log.Error("Failed to check if alert name '{2}' already exists. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message, name);
                ExceptionHandler.HandleSqlException(se);
            }

            // Reached only when HandleSqlException returns after a failure, so an unchecked name
            // then reads as not a duplicate.
            return false;
        }


        #endregion

        #region Notification

        /// <summary>
        /// Writes all popup fields from popupInfo in one call and records "Enabled" or "Disabled"
        /// in the audit trail. The cached m_popupinfo is not updated, so this instance's Popup*
        /// getters keep showing the values loaded earlier.
        /// </summary>
        public void UpdateNotification(PopupInfo popupInfo)
        {
            // A null popupInfo counts as "Disabled" for the audit-trail message.
            string description = popupInfo != null && popupInfo.PopupEnabled ? "Enabled" : "Disabled";
            try
            {
                Log.Verbose("GatewayDatabase.UpdateNotification: {0} {1} {2}", m_connection.ConnectionString, popupInfo.PopupMessageFile, popupInfo.PopupImageFile);
                StoredProcedure<InstallationPopupUpdate, InstallationPopupUpdate.Input, InstallationPopupUpdate.Output, InstallationPopupUpdate.Variables>.ExecuteNonQuery(
                        m_connection.ConnectionString, new InstallationPopupUpdate.Input(popupInfo.PopupMessage, popupInfo.PopupMessageFile, popupInfo.PopupImageFile, popupInfo.PopupImage, popupInfo.PopupEnabled));
                AuditTrail.NotifyInstallationUpdateSucceeded(Name, "Notification", description, "set for");
            }
            catch (SqlException se)
            {
                Log.Error("Failed to update installationPopup data. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Notification", description, "set for", AuditTrail.GetExceptionMessage(se));
                ExceptionHandler.HandleSqlException(se);
            }
            catch(Exception e)
            {
                AuditTrail.NotifyInstallationUpdateFailed(Name, "Notification", description, "set for", e.Message);
                throw;
            }
        }
        /// <summary>
        /// Writes the three audit options passed in, not the cached fields. The cached values
        /// behind DisableVideoAudit, DisableSelfReview and DisableSelfDelete stay as they were, and
        /// nothing is sent to AuditTrail.
        /// </summary>
        public void UpdateAuditOption(bool disableVideoAudit, bool disableSelfReview, bool disableSelfDelete)
        {
            try
            {
                Log.Verbose("UpdateAuditOption: {0} {1} {2} {3}", m_connection.ConnectionString, disableVideoAudit, disableSelfReview, disableSelfDelete);
                InstallationAuditOptionUpdateV1.Output response = StoredProcedure<InstallationAuditOptionUpdateV1, InstallationAuditOptionUpdateV1.Input, InstallationAuditOptionUpdateV1.Output, InstallationAuditOptionUpdateV1.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new InstallationAuditOptionUpdateV1.Input(disableVideoAudit, disableSelfReview, disableSelfDelete));
                Log.Verbose("InstallationAuditOptionUpdateV1 result: {0}", response.Count);
            }
            catch(SqlException se)
            {
                Log.Error("Failed to update InstallationAuditOption data. (connection={0}) Reason: {1}", m_connection.ConnectionString, se.Message);
                ExceptionHandler.HandleSqlException(se);
            }
        }
        #endregion
    }
}
