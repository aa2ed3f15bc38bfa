/*
 * Represents one audit store recorded in the gateway database, and manages its settings, access
 * checks, sites, trusted computers, permissions and attached audit databases. A store built from
 * an id loads its values lazily: the first property read runs a gateway stored procedure through
 * LoadData or LoadDataV1, and m_loaded stops any later load. Property setters change only the
 * in-memory values and set dirty flags, and Commit writes the flagged fields back. List-style
 * properties return small nested collection classes, which run their list procedure each time they
 * are enumerated. Most changes are also reported through AuditTrail, first as a success or failure
 * notice, and SQL errors then go to ExceptionHandler.HandleSqlException.
 */
extern alias audit;
extern alias gateway;
namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml.Serialization;
    using Zalmevik.Garratia;
    using Zalmevik.Garratia.DirectoryServices;
    using audit::Zalmevik.DirectAudit.AuditDatabase;
    using audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
    using Zalmevik.DirectAudit.AuditTrail.Common;
    using Zalmevik.DirectAudit.Common.Logic.Properties;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase;
    using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
    using AuditDatabase = audit::Zalmevik.DirectAudit.AuditDatabase;
    using Serializer = Zalmevik.DirectAudit.AuditTrail.Serializer;
    using DatabaseVersion = Zalmevik.DirectAudit.Common.Logic.DatabaseVersion;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class AuditStore
    {
        /// <summary>
        /// The installation that owns this store. The list-row constructor leaves it null, so
        /// Install and any member that reads m_install see null for such a store.
        /// </summary>
        private Installation m_install;
        /// <summary>
        /// Connection object taken from the installation at construction. The nested collections
        /// and the database add and remove methods read its ConnectionString each time, while the
        /// single-row calls use the m_connectionString copy.
        /// </summary>
        private Connection m_connection;
        /// <summary>
        /// String copied from the installation's connection in the constructor. Because it is a
        /// copy, a later change to the installation's connection string does not reach the calls
        /// that use this field.
        /// </summary>
        private string m_connectionString;
        /// <summary>
        /// Becomes true once the store's values are in place, either from the full constructors or
        /// from the first successful load. It is never reset, and both LoadData and LoadDataV1
        /// return at once when it is set, so whichever loader runs first decides the values every
        /// later read sees.
        /// </summary>
        private bool m_loaded;
        private int m_id;
        private Guid m_guid;
        private string m_name;
        private bool m_trustedAgentEnabled;
        private bool m_trustedCollectorEnabled;
        /// <summary>
        /// Active database object built by AuditStoreDatabase.Initiate from the loaded active
        /// database id. ChangeActiveDatabase replaces it only after the gateway has accepted the
        /// switch.
        /// </summary>
        private AuditStoreDatabase m_activeAuditStoreDatabase;
        private bool m_isReportingEnabled;
        /// <summary>
        /// Marks the name for Commit. Every assignment through Name or NameV1 sets it, even one
        /// that repeats the current value, and nothing in this class clears it.
        /// </summary>
        private bool m_nameDirty;
        /// <summary>
        /// Dirty flags for the trusted-agent and trusted-collector switches. They are set only by
        /// an assignment that changes the value. SetTrustedAgent and SetTrustedCollector read them
        /// to decide whether to add an enabled or disabled notice.
        /// </summary>
        private bool m_trustedAgentEnabledDirty;
        private bool m_trustedCollectorEnabledDirty;
        private bool m_isReportingEnabledDirty;

        // Properties
        /// <summary>
        /// Audit store id
        /// </summary>
        public int Id
        {
            get
            {
                return m_id;
            }
        }

        /// <summary>
        /// Get the installation
        /// </summary>
        public Installation Install
        {
            get
            {
                return m_install;
            }
        }

        public Guid Guid
        {
            // Reading Guid may run LoadData. On a lazily built store, the first read therefore
            // queries the gateway, and it throws ObjectNotFoundException when no row has this id.
            get
            {
                LoadData();
                return m_guid;
            }
        }

        public string Name
        {
            get
            {
                LoadData();
                return m_name;
            }
            // The store is loaded before the assignment. Otherwise a later first load would
            // overwrite the new name with the stored one, since LoadData replaces every field it
            // reads.
            set
            {
                LoadData();
                m_name = value;
                m_nameDirty = true;
            }
        }

        public string NameV1
        {
            // Loads through LoadDataV1, which uses the older AuditStoreGetById procedure and reads
            // no reporting flag. If this accessor triggers the first load, IsReportingEnabled
            // keeps its default false, because LoadData will not run afterwards.
            get
            {
                LoadDataV1();
                return m_name;
            }
            set
            {
                LoadDataV1();
                m_name = value;
                m_nameDirty = true;
            }
        }

        public bool TrustedAgentEnabled
        {
            get
            {
                LoadData();
                return m_trustedAgentEnabled;
            }
            set
            {
                // The load comes first so the comparison below is made against the stored value
                // and not the default false. Without it, assigning false to a store whose stored
                // value is true would not mark the field dirty.
                LoadData();
                // The dirty flag is set once any assignment changes the value and stays set, so
                // Commit writes the latest value.
                m_trustedAgentEnabledDirty |= m_trustedAgentEnabled != value;
                m_trustedAgentEnabled = value;
            }
        }

        public bool TrustedCollectorEnabled
        {
            get
            {
                LoadData();
                return m_trustedCollectorEnabled;
            }
            set
            {
                // Loads first for the same reason as TrustedAgentEnabled, so the change test
                // compares against the stored value.
                LoadData();
                // As with TrustedAgentEnabled, the flag stays set once any assignment changes the
                // value.
                m_trustedCollectorEnabledDirty |= m_trustedCollectorEnabled != value;
                m_trustedCollectorEnabled = value;
            }
        }

        /// <summary>
        /// True when loading produced a non-null active database object. DisconnectedCollectorCount
        /// and both collector listings test it before they touch the active database.
        /// </summary>
        public bool HasActiveAuditStoreDatabase
        {
            get
            {
                LoadData();
                return m_activeAuditStoreDatabase != null;
            }
        }

        public AuditStoreDatabase ActiveDatabase
        {
            get
            {
                LoadData();
                return m_activeAuditStoreDatabase;
            }
        }

        public bool IsReportingEnabled
        {
            get
            {
                LoadData();
                return m_isReportingEnabled;
            }
            // Unlike the trusted switches, any assignment here marks the field dirty, so Commit
            // sends the reporting update even when the value did not change.
            set
            {
                LoadData();
                m_isReportingEnabled = value;
                m_isReportingEnabledDirty = true;
            }
        }

        /// <summary>
        /// Lazy constructor that keeps only the id and the connection details. Every value-backed
        /// property loads on first read. install is dereferenced at once for its Connection, so a
        /// null installation throws NullReferenceException here.
        /// </summary>
        internal AuditStore(Installation install, int id)
        {
            m_id = id;

            m_install = install;
            m_connection = install.Connection;
            m_connectionString = install.Connection.ConnectionString;
        }

        /// <summary>
        /// Full constructor that chains to the lazy one for the connection fields, then takes every
        /// value from the caller and sets m_loaded, so no load query ever runs for this object.
        /// Note the argument order: the collector flag comes before the agent flag.
        /// </summary>
        internal AuditStore(Installation install, int id, Guid guid, string name, bool trustedCollectorEnabled, bool trustedAgentEnabled, int activeDatabaseId, bool isReportingEnabled)
            : this(install, id)
        {
            m_guid = guid;
            m_name = name;
            m_trustedCollectorEnabled = trustedCollectorEnabled;
            m_trustedAgentEnabled = trustedAgentEnabled;
            m_activeAuditStoreDatabase = AuditStoreDatabase.Initiate(install, this, activeDatabaseId);
            m_isReportingEnabled = isReportingEnabled;

            m_loaded = true;
        }

        /// <summary>
        /// A store read from a management database's audit store list, with no installation: its
        /// values are the row's, and nothing more is loaded for it.
        /// </summary>
        public AuditStore(GatewayDatabase.StoredProcedures.AuditStoreListV3.Output row)
        {
            // The connection fields stay null here, so the collection and database members that
            // read m_connection or m_install see null for a store built this way.
            m_id = row.Id;
            m_guid = row.Guid;
            m_name = row.Name;
            m_trustedAgentEnabled = row.TrustedAgentEnabled;
            m_trustedCollectorEnabled = row.TrustedCollectorEnabled;
            // Initiate receives a null installation because none is known here, and it receives
            // this store so the database object can refer back to it.
            m_activeAuditStoreDatabase = AuditStoreDatabase.Initiate(null, this, row.ActiveDatabaseId);
            m_isReportingEnabled = row.IsReportingEnabled;
            m_loaded = true;
        }

        #region Soem DB Level Permission names
        /// <summary>
        /// Holds every defined right OR-ed together. AdministratorPermission on the next line
        /// copies it, which works because static field initializers run in textual order, so
        /// FullPermission is assigned first.
        /// </summary>
        public static readonly AuditStoreRight FullPermission = GetFullPermission();
        public static readonly AuditStoreRight AdministratorPermission = FullPermission;
        /// <summary>
        /// Five store rights for publishing. It leaves out ChangePermission, ManageTrace and
        /// ManageSQLLogin, and ChangePublishPermission grants ChangePermission on its own.
        /// </summary>
        public static readonly AuditStoreRight PublishPermission = AuditStoreRight.ModifyName | AuditStoreRight.ManageSite | AuditStoreRight.ManageCollector | AuditStoreRight.ManageAuditedMachine | AuditStoreRight.ManageDatabase;
        public static readonly AuditStoreRight ChangePublishPermission = AuditStoreRight.ChangePermission;

        /// <summary>
        /// OR-s together every value of AuditStoreRight. OR-ing a value twice, or OR-ing zero,
        /// changes nothing, so composite or zero members do not alter the result. For example,
        /// members 1, 2 and 4 give 7, and an extra member 3 still gives 7.
        /// </summary>
        static AuditStoreRight GetFullPermission()
        {
            AuditStoreRight permission = 0;

            foreach (AuditStoreRight right in Enum.GetValues(typeof(AuditStoreRight)))
            {
                permission |= right;
            }
            return permission;
        }
        #endregion

        /// <summary>
        /// Loads the store's row through AuditStoreGetByIdV3 on first need. A positive Count means
        /// the row exists, and the row's values fill every field, including the reporting flag. A
        /// SqlException is logged with the connection string and then passed to
        /// ExceptionHandler.HandleSqlException.
        /// </summary>
        private void LoadData()
        {
            if (m_loaded)
            {
                return;
            }

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreGetByIdV3: {0} {1}", m_connectionString, this.Id);
                GatewayDatabase.StoredProcedures.AuditStoreGetByIdV3.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreGetByIdV3>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreGetByIdV3.Input(this.Id));
                Log.Verbose("GatewayDatabase.AuditStoreGetByIdV3 result: {0} {1} {2} {3} {4} {5} {6}",
                    output.Count, output.Guid, output.Name, output.TrustedAgentEnabled, output.TrustedCollectorEnabled, output.ActiveDatabaseId, output.IsReportingEnabled);

                if (output.Count > 0)
                {
                    // m_loaded is set together with the fields, so each later property read skips
                    // the query.
                    m_loaded = true;
                    m_guid = output.Guid;
                    m_name = output.Name;
                    m_trustedAgentEnabled = output.TrustedAgentEnabled;
                    m_trustedCollectorEnabled = output.TrustedCollectorEnabled;
                    // Passes m_install, which a lazily built store always has, so the active
                    // database object is tied to this installation.
                    m_activeAuditStoreDatabase = AuditStoreDatabase.Initiate(m_install, this, output.ActiveDatabaseId);
                    m_isReportingEnabled = output.IsReportingEnabled;
                }
                else
                {
                    // Raised inside the try block, but it is not a SqlException, so it passes the
                    // catch and reaches the caller unchanged. m_loaded stays false, so the next
                    // property read queries again.
                    throw new ObjectNotFoundException(Resources.ERROR_AUDIT_STORE_NOT_FOUND);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to get Audit Store info. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Same flow as LoadData but through the older AuditStoreGetById procedure. It fills the
        /// name, GUID, trusted switches and active database but not the reporting flag. It only
        /// runs when reached through NameV1.
        /// </summary>
        private void LoadDataV1()
        {
            if (m_loaded)
            {
                return;
            }

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreGetById: {0} {1}", m_connectionString, this.Id);
                GatewayDatabase.StoredProcedures.AuditStoreGetById.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreGetById>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreGetById.Input(this.Id));
                Log.Verbose("GatewayDatabase.AuditStoreGetByIdV3 result: {0} {1} {2} {3} {4} {5}",
                    output.Count, output.Guid, output.Name, output.TrustedAgentEnabled, output.TrustedCollectorEnabled, output.ActiveDatabaseId);

                if (output.Count > 0)
                {
                    m_loaded = true;
                    m_guid = output.Guid;
                    m_name = output.Name;
                    m_trustedAgentEnabled = output.TrustedAgentEnabled;
                    m_trustedCollectorEnabled = output.TrustedCollectorEnabled;
                    m_activeAuditStoreDatabase = AuditStoreDatabase.Initiate(m_install, this, output.ActiveDatabaseId);
                }
                else
                {
                    throw new ObjectNotFoundException(Resources.ERROR_AUDIT_STORE_NOT_FOUND);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to get Audit Store info. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Writes each flagged field with its own procedure, in the order name, trusted agent,
        /// trusted collector, reporting. Each write has its own try block, and the dirty flags are
        /// not cleared afterwards, so a second Commit sends again every field that was ever
        /// flagged. Only unflagged fields are skipped, and no write is made when nothing is
        /// flagged.
        /// </summary>
        public void Commit()
        {
            #region Commit changes for basic information
            if (this.m_nameDirty)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreNameUpdate: {0} {1} {2}", m_connectionString, this.Id, m_name);
                    GatewayDatabase.StoredProcedures.AuditStoreNameUpdate.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreNameUpdate>.
                        ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreNameUpdate.Input(this.Id, m_name));
                    Log.Verbose("GatewayDatabase.AuditStoreNameUpdate result: {0}", output.Count);

                    // Both the store name and the new value given to the notice are m_name, the
                    // name that was just written.
                    AuditTrail.NotifyAuditStoreUpdateSucceeded(
                        this.Install.Name,
                        this.m_name,
                        "Name",
                        m_name,
                        "set for");
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to update Audit Store name to {2}. (connection={0}) Reason: {1}",
                        m_connectionString, e.Message, m_name);
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.m_name,
                        "Name",
                        m_name,
                        "set for",
                        AuditTrail.GetExceptionMessage(e));
                    ExceptionHandler.HandleSqlException(e);
                }
                catch (Exception ex)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.m_name,
                        "Name",
                        m_name,
                        "set for",
                        ex.Message);
                    throw;
                }
            }

            // The three switch updates below are only logged, not reported to the audit trail,
            // unlike the name change above.
            if (m_trustedAgentEnabledDirty)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentEnabledSet: {0} {1} {2}", m_connectionString, this.Id, m_trustedAgentEnabled);
                    GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentEnabledSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentEnabledSet>.
                        ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentEnabledSet.Input(this.Id, m_trustedAgentEnabled));
                    Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentEnabledSet result: {0}", output.Count);
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to update Audit Store trusted agent enabled to {2}. (connection={0}) Reason: {1}",
                        m_connectionString, e.Message, m_trustedAgentEnabled);
                    ExceptionHandler.HandleSqlException(e);
                }
            }

            if (m_trustedCollectorEnabledDirty)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorEnabledSet: {0} {1} {2}", m_connectionString, this.Id, m_trustedCollectorEnabled);
                    GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorEnabledSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorEnabledSet>.
                        ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorEnabledSet.Input(this.Id, m_trustedCollectorEnabled));
                    Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorEnabledSet result: {0}", output.Count);
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to update Audit Store trusted collector enabled to {2}. (connection={0}) Reason: {1}",
                        m_connectionString, e.Message, m_trustedCollectorEnabled);
                    ExceptionHandler.HandleSqlException(e);
                }
            }

            if (this.m_isReportingEnabledDirty)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreReportingUpdate: {0} {1} {2}", m_connectionString, this.Id, m_isReportingEnabled);
                    GatewayDatabase.StoredProcedures.AuditStoreReportingUpdate.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreReportingUpdate>.
                        ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreReportingUpdate.Input(this.Id, m_isReportingEnabled));
                    Log.Verbose("GatewayDatabase.AuditStoreReportingUpdate result: {0}", output.Count);
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to update Audit Store IsReportingEnabled to {2}. (connection={0}) Reason: {1}",
                        m_connectionString, e.Message, m_isReportingEnabled);
                    ExceptionHandler.HandleSqlException(e);
                }
            }
            #endregion
        }

        #region Administrator
        /// <summary>
        /// Cached administrator. It is null both before the first query and when the gateway
        /// records no administrator for the store.
        /// </summary>
        private Trustee m_administrator = null;
        public Trustee Administrator
        {
            get
            {
                // Only a non-null result is cached. When the store has no administrator (Count 0),
                // every read runs AuditStoreAdministratorGet again.
                if (m_administrator == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.AuditStoreAdministratorGet: {0} {1}", m_connectionString, Id);
                        GatewayDatabase.StoredProcedures.AuditStoreAdministratorGet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreAdministratorGet>.
                            ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreAdministratorGet.Input(Id));
                        Log.Verbose("GatewayDatabase.AuditStoreAdministratorGet result: {0} {1}",
                            output.Count,
                            Convert.ToBase64String(output.TrusteeSid));

                        if (output.Count > 0)
                        {
                            // The trustee type is not returned by the gateway, so it is stored as
                            // a user.
                            m_administrator = new Trustee(output.TrusteeSid, TrusteeType.User);
                            Log.Verbose("Audit Store administrator: {0} {1}", m_administrator.Name, m_administrator.Sid.ToString());
                        }
                    }
                    catch (SqlException e)
                    {
                        Log.Error("Failed to get Audit Store administrator. (connection={0}) Reason: {1}",
                            m_connectionString, e.Message);
                        ExceptionHandler.HandleSqlException(e);
                    }
                }

                return m_administrator;
            }
        }

        /// <summary>
        /// Replaces the administrator in two gateway calls. The old administrator's permission
        /// entry is removed first, then the new SID is set. If the set fails, the removal has
        /// already been made. The cached administrator changes only after both calls succeed. The
        /// null check runs before any database call.
        /// </summary>
        public void ChangeAdministrator(Trustee administrator)
        {
            if (administrator == null)
            {
                throw new ArgumentNullException("administrator");
            }

            try
            {
                // Administrator can return null when no administrator is recorded, in which case
                // there is no old permission entry to remove.
                Trustee oldAdministrator = this.Administrator;

                if (oldAdministrator != null)
                {
                    Log.Verbose("Remove Audit Store Permission: {0} {1}", oldAdministrator.Name, oldAdministrator.Sid.ToString());
                    Log.Verbose("GatewayDatabase.AuditStorePermissionRemove: {0} {1}", m_connectionString, Convert.ToBase64String(oldAdministrator.SidBytes));
                    GatewayDatabase.StoredProcedures.AuditStorePermissionRemove.Output ouput = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStorePermissionRemove>.
                       ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStorePermissionRemove.Input(this.Id, oldAdministrator.SidBytes));
                    Log.Verbose("GatewayDatabase.AuditStorePermissionRemove result: {0}", ouput.Count);
                }

                Log.Verbose("Change Audit Store administrator: {0} {1}", administrator.Name, administrator.Sid.ToString());
                Log.Verbose("GatewayDatabase.AuditStoreAdministratorSet: {0} {1}", m_connectionString, Convert.ToBase64String(administrator.SidBytes));
                GatewayDatabase.StoredProcedures.AuditStoreAdministratorSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreAdministratorSet>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreAdministratorSet.Input(this.Id, administrator.SidBytes));
                Log.Verbose("GatewayDatabase.AuditStoreAdministratorSet result: {0}", output.Count);

                // Caching the passed trustee means later reads return it with the type the caller
                // gave, without another query.
                m_administrator = administrator;

                AuditTrail.NotifyAuditStoreUpdateSucceeded(
                    this.Install.Name,
                    this.Name,
                    "Administrator",
                    administrator.Name,
                    "set for");
            }
            catch (SqlException e)
            {
                Log.Error("Failed to change administrator of Audit Store (connection={0}) Reason: {1})",
                    m_connectionString, e.Message);
                AuditTrail.NotifyAuditStoreUpdateFailed(
                    this.Install.Name,
                    this.Name,
                    "Administrator",
                    administrator.Name,
                    "set for",
                    AuditTrail.GetExceptionMessage(e));
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                AuditTrail.NotifyAuditStoreUpdateFailed(
                    this.Install.Name,
                    this.Name,
                    "Administrator",
                    administrator.Name,
                    "set for",
                    ex.Message);
                throw;
            }
        }
        #endregion
        #region Access Control

        /// <summary>
        /// Three-state cache: null until first checked. A SqlException during the check stores
        /// false without rethrowing, so a failed check denies this path for the rest of the
        /// object's life, and the Allow properties fall back to their other tests.
        /// </summary>
        private bool? m_isAdministrator;
        public bool IsAdministrator
        {
            get
            {
                if (m_isAdministrator == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.IsAuditStoreAdministrator: {0} {1}", m_connectionString, Id);
                        GatewayDatabase.StoredProcedures.IsAuditStoreAdministrator.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.IsAuditStoreAdministrator>.
                            ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.IsAuditStoreAdministrator.Input(Id));
                        Log.Verbose("GatewayDatabase.IsAuditStoreAdministrator result: {0}", output.Result);
                        m_isAdministrator = output.Result;
                    }
                    catch (SqlException e)
                    {
                        m_isAdministrator = false;
                        Log.Error("Failed to check if current user is database administrator. (connection={0}) Reason: {1}",
                            m_connectionString, e.Message);
                    }
                }

                return m_isAdministrator.Value;
            }
        }


        public bool AllowChangePermission
        {
            get
            {
                // The operands are evaluated left to right with short-circuiting. The
                // installation-level check comes first, then the store administrator check, then
                // the rights mask. UserAccessRights is only queried when both earlier checks are
                // false.
                return this.Install.IsAdministrator || IsAdministrator || CheckAccessRight(AuditStoreRight.ChangePermission);
            }
        }

        public bool AllowModifyName
        {
            get
            {
                return this.Install.IsAdministrator || IsAdministrator || CheckAccessRight(AuditStoreRight.ModifyName);
            }
        }

        public bool AllowManageSite
        {
            get
            {
                return this.Install.IsAdministrator || IsAdministrator || CheckAccessRight(AuditStoreRight.ManageSite);
            }
        }

        public bool AllowManageTrace
        {
            get
            {
                // No installation-level check here. Only the store administrator or the
                // ManageTrace right grants trace management.
                return IsAdministrator || CheckAccessRight(AuditStoreRight.ManageTrace);
            }
        }

        public bool AllowRemoveAuditStore
        {
            get
            {
                // No per-store right grants removal. Either the installation allows managing the
                // audit database list, or the caller is the store administrator.
                return this.Install.AllowManageAuditDatabaseList || IsAdministrator;
            }
        }

        public bool AllowManageAuditedMachine
        {
            get
            {
                // The installation part uses the installation's own audited-machine permission
                // rather than its administrator flag. The same pattern applies to
                // AllowManageCollector.
                return this.Install.AllowManageAuditedMachine || IsAdministrator || CheckAccessRight(AuditStoreRight.ManageAuditedMachine);
            }
        }

        public bool AllowManageCollector
        {
            get
            {
                return this.Install.AllowManageCollector || IsAdministrator || CheckAccessRight(AuditStoreRight.ManageCollector);
            }
        }

        public bool AllowChangeAdministrator
        {
            get
            {
                // Only the two administrator checks apply; no entry in the store's rights mask can
                // grant changing the administrator.
                return this.Install.IsAdministrator || IsAdministrator;
            }
        }

        public bool AllowManageDatabase
        {
            get
            {
                return this.Install.IsAdministrator || IsAdministrator || CheckAccessRight(AuditStoreRight.ManageDatabase);
            }
        }

        public bool AllowManageAccount
        {
            get
            {
                return this.Install.IsAdministrator || IsAdministrator || CheckAccessRight(AuditStoreRight.ManageSQLLogin);
            }
        }

        /// <summary>
        /// Cached rights mask of the current user for this store. It stays null until the first
        /// successful GetAuditStorePermission call.
        /// </summary>
        private AuditStoreRight? m_userRights;
        public AuditStoreRight UserAccessRights
        {
            get
            {
                if (m_userRights == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.GetAuditStorePermission: {0} {1}", m_connectionString, this.Id);
                        GatewayDatabase.StoredProcedures.GetAuditStorePermission.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.GetAuditStorePermission>.
                            ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.GetAuditStorePermission.Input(this.Id));
                        Log.Verbose("GatewayDatabase.GetAuditStorePermission result: {0}", output.AccessRight);
                        // The integer from the gateway is cast straight to the enum, so every bit
                        // it carries is kept, even bits that no enum member names.
                        m_userRights = (AuditStoreRight)output.AccessRight;
                    }
                    catch (SqlException e)
                    {
                        Log.Error("Failed to get Audit Store permission. (connection={0}) Reason: {1}",
                            m_connectionString, e.Message);
                        ExceptionHandler.HandleSqlException(e);
                    }
                }

                return m_userRights.Value;
            }
        }

        /// <summary>
        /// Requires every bit in rights, not just one. With user rights ModifyName|ManageSite,
        /// asking for ManageSite gives true, and asking for ModifyName|ManageCollector gives false
        /// because the mask drops ManageCollector.
        /// </summary>
        private bool CheckAccessRight(AuditStoreRight rights)
        {
            if ((this.UserAccessRights & rights) != rights)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region ADSite
        public IEnumerable<Site> ADSites
        {
            // A new collection is built on each read, so each enumeration runs AuditStoreSiteList
            // again. ADSites and Subnets differ only in the SiteType passed.
            get
            {
                return new SiteCollection(m_connection, this, SiteType.ADSite);
            }
        }

        public IEnumerable<Site> Subnets
        {
            get
            {
                return new SiteCollection(m_connection, this, SiteType.Subnet);
            }
        }

        /// <summary>
        /// Streams one store's sites of one type. GetInternalCollection runs the list procedure,
        /// MoveInternalCollection advances with SQL error handling, and CreateItem turns each row
        /// into a Site.
        /// </summary>
        class SiteCollection : EnumerableBase<Site, GatewayDatabase.StoredProcedures.AuditStoreSiteList.Output>
        {
            private Connection m_connection;
            private AuditStore m_auditStore;
            private SiteType m_type;

            internal SiteCollection(Connection connection, AuditStore auditStore, SiteType type)
            {
                m_connection = connection;
                m_auditStore = auditStore;
                m_type = type;
            }

            protected override Site CreateItem(GatewayDatabase.StoredProcedures.AuditStoreSiteList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreSiteList result: {0}", itemData.Name);

                // The Site is loaded by name using the collection's own type, not a type taken
                // from the row.
                return Site.Load(itemData.Name, m_type);
            }

            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreSiteList.Output> GetInternalCollection()
            {
                // Stays null when the procedure throws a SqlException and the handler returns.
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreSiteList.Output> collection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreSiteList: {0} {1} {2}",
                        m_connection.ConnectionString, m_auditStore.Id, m_type);

                    collection = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreSiteList>.
                        Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreSiteList.Input(m_auditStore.Id, (int)m_type));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list Audit Store sites. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return collection;
            }

            /// <summary>
            /// A SqlException raised while advancing is logged and handed to the same handler as
            /// one raised when the procedure starts. If the handler returns, false ends the
            /// enumeration.
            /// </summary>
            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreSiteList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list Audit Store sites. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the loaded Site only when the procedure reports a positive Count. It returns
        /// null when Count is zero, or after a handled SqlException. No audit notice is sent.
        /// </summary>
        public Site AddSite(string name, SiteType type)
        {
            Site site = null;

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreSiteAdd: {0} {1} {2} {3}", m_connectionString, Id, name, type);
                GatewayDatabase.StoredProcedures.AuditStoreSiteAdd.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreSiteAdd>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreSiteAdd.Input(Id, name, (int)type));
                Log.Verbose("GatewayDatabase.AuditStoreSiteAdd result: {0}", output.Count);

                if (output.Count > 0)
                {
                    site = Site.Load(name, type);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add Audit Store site. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }

            return site;
        }

        /// <summary>
        /// The Count is only logged, so removing a name that is not present gives no error here,
        /// and no audit notice is sent.
        /// </summary>
        public void RemoveSite(string name)
        {
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreSiteRemove: {0} {1} {2}", m_connectionString, Id, name);
                GatewayDatabase.StoredProcedures.AuditStoreSiteRemove.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreSiteRemove>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreSiteRemove.Input(Id, name));
                Log.Verbose("GatewayDatabase.AuditStoreSiteRemove result: {0}", output.Count);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove Audit Store site. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Replaces the store's whole site list in one call, sending a binary-serialized SiteEntry
        /// array. The serialization runs before the try block, so a failure there throws without
        /// any failure notice.
        /// </summary>
        public void SetSites(Site[] sites)
        {
            List<GatewayDatabase.SiteEntry> siteEntries = new List<GatewayDatabase.SiteEntry>();
            foreach (Site site in sites)
            {
                Log.Verbose("Site entry: {0} {1}", site.Name, site.Type);
                siteEntries.Add(new GatewayDatabase.SiteEntry(site.Name, (int)site.Type));
            }

            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter streamFormatter = new BinaryFormatter();
            streamFormatter.Serialize(memoryStream, siteEntries.ToArray());

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreSiteSet: {0} {1}", m_connectionString, Id);
                // GetBuffer hands over the stream's internal array, whose length can be larger
                // than the serialized length in memoryStream.Length.
                GatewayDatabase.StoredProcedures.AuditStoreSiteSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreSiteSet>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreSiteSet.Input(Id, memoryStream.GetBuffer()));
                Log.Verbose("GatewayDatabase.AuditStoreSiteSet result: {0}", output.Count);

                // One notice per passed site, sent after the procedure succeeds. An empty array
                // clears the list and produces no notice at all.
                foreach (Site tmpSite in sites)
                {
                    AuditTrail.NotifyAuditStoreUpdateSucceeded(
                        this.Install.Name,
                        this.Name,
                        "Scope",
                        string.Format("{0} ({1})", tmpSite.Name, tmpSite.Type),
                        "set for");
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set sites. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                foreach (Site tmpSite in sites)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Scope",
                        string.Format("{0} ({1})", tmpSite.Name, tmpSite.Type),
                        "set for",
                        AuditTrail.GetExceptionMessage(e));
                }
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                foreach (Site tmpSite in sites)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Scope",
                        string.Format("{0} ({1})", tmpSite.Name, tmpSite.Type),
                        "set for",
                        ex.Message);
                }
                throw;
            }
        }
        #endregion

        #region Collector

        /// <summary>
        /// Gets the number of connected collectors.
        /// </summary>
        public int ConnectedCollectorCount
        {
            get
            {
                // Sums the connected collectors over every listed database, active or not. A
                // database whose Status is not Connected adds nothing and logs a warning. For
                // example, connected databases with 2 and 3 plus one disconnected database give 5.
                int count = 0;
                IEnumerable<AuditStoreDatabase> databases = this.AuditStoreDatabases;
                foreach (AuditStoreDatabase db in databases)
                {
                    if (db.Status == DatabaseStatus.Connected)
                    {
                        count += db.ConnectedCollectorCount;
                    }
                    else
                    {
                        Log.Warning("No connected Collector count retrieved from Disconnected database '{0}'", db.Name);
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// The systems (Windows, UNIX or both) whose agents this Audit Store takes, as it was added.
        /// </summary>
        public AffinityType SystemTypeAffinity { get; internal set; }

        /// <summary>
        /// Gets the number of disconnected collectors.
        /// </summary>
        public int DisconnectedCollectorCount
        {
            get
            {
                // Unlike ConnectedCollectorCount, only the active database is asked. The result is
                // 0 when there is no active database or when it is not connected.
                int count = 0;
                if (this.HasActiveAuditStoreDatabase)
                {
                    if (m_activeAuditStoreDatabase.Status == DatabaseStatus.Connected)
                    {
                        count = m_activeAuditStoreDatabase.DisconnectedCollectorCount;
                    }
                    else
                    {
                        Log.Warning("No disconnected Collector count retrieved from Disconnected database '{0}'", m_activeAuditStoreDatabase.Name);
                    }
                }

                return count;
            }
        }

        public IEnumerable<Collector> Collectors
        {
            // A lazy iterator: nothing runs until it is enumerated, and each enumeration queries
            // again. It first yields every collector of the connected active database and records
            // their ids. It then yields, from each other connected database, only the retired
            // collectors whose id is not recorded. For example, active A and B plus an old
            // database with retired A, retired C and non-retired D yield A, B, C.
            get
            {
                List<string> ids = new List<string>();

                if (this.HasActiveAuditStoreDatabase)
                {
                    if (ActiveDatabase.Status == DatabaseStatus.Connected)
                    {
                        foreach (Collector collector in ActiveDatabase.CollectorsV2)
                        {
                            ids.Add(collector.Id);//add to the active list
                            yield return collector;
                        }
                    }
                    else
                    {
                        Log.Warning("No Collectors retrieved from Disconnected database '{0}'", ActiveDatabase.Name);
                    }
                }
                IEnumerable<AuditStoreDatabase> databases = this.AuditStoreDatabases;
                foreach (AuditStoreDatabase database in databases)
                {
                    if (!database.IsActiveDatabase)
                    {
                        if (database.Status == DatabaseStatus.Connected)
                        {
                            foreach (Collector collector in database.CollectorsV2)
                            {
                                if (collector.Status == CollectorStatus.Retired && !ids.Contains(collector.Id))
                                {
                                    yield return collector;
                                }
                            }
                        }
                        else
                        {
                            Log.Warning("No Collectors retrieved from Disconnected database '{0}'", database.Name);
                        }
                    }
                }
            }
        }

        public IEnumerable<Collector> CollectorsV1
        {
            // Same selection rules as Collectors, but it reads each database's Collectors list
            // instead of CollectorsV2.
            get
            {
                List<string> ids = new List<string>();

                if (this.HasActiveAuditStoreDatabase)
                {
                    if (ActiveDatabase.Status == DatabaseStatus.Connected)
                    {
                        foreach (Collector collector in ActiveDatabase.Collectors)
                        {
                            ids.Add(collector.Id);//add to the active list
                            yield return collector;
                        }
                    }
                    else
                    {
                        Log.Warning("No Collectors retrieved from Disconnected database '{0}'", ActiveDatabase.Name);
                    }
                }
                IEnumerable<AuditStoreDatabase> databases = this.AuditStoreDatabases;
                foreach (AuditStoreDatabase database in databases)
                {
                    if (!database.IsActiveDatabase)
                    {
                        if (database.Status == DatabaseStatus.Connected)
                        {
                            foreach (Collector collector in database.Collectors)
                            {
                                if (collector.Status == CollectorStatus.Retired && !ids.Contains(collector.Id))
                                {
                                    yield return collector;
                                }
                            }
                        }
                        else
                        {
                            Log.Warning("No Collectors retrieved from Disconnected database '{0}'", database.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches Collectors for the first SID match and throws ObjectNotFoundException when none
        /// is found, so it never returns null. Enumerating Collectors may query every connected
        /// database.
        /// </summary>
        public Collector GetCollector(byte[] sid)
        {
            Collector result = null;
            // BitConverter.ToString gives uppercase hex pairs joined by dashes, for example {0x01,
            // 0xAB} becomes "01-AB". Two SIDs match only when their lengths and bytes are equal,
            // and a null sid throws ArgumentNullException here.
            string sidString = BitConverter.ToString(sid);
            foreach (Collector collector in this.Collectors)
            {
                if (BitConverter.ToString(collector.SidBytes).Equals(sidString, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = collector;
                    break;
                }
            }

            if (result == null)
            {
                throw new ObjectNotFoundException(Resources.ERROR_COLLECTOR_NOT_FOUND);
            }

            return result;
        }

        public IEnumerable<TrustedComputer> TrustedCollectors
        {
            get
            {
                // A fresh collection on each read, so the trusted collector list is re-queried on
                // each enumeration.
                return new TrustedCollectorCollection(m_connection, this);
            }
        }

        /// <summary>
        /// Streams the store's trusted collectors from AuditStoreTrustedCollectorList. It follows
        /// the same three-step pattern as SiteCollection.
        /// </summary>
        class TrustedCollectorCollection : EnumerableBase<TrustedComputer, GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorList.Output>
        {
            private Connection m_connection;
            private AuditStore m_auditStore;

            internal TrustedCollectorCollection(Connection connection, AuditStore auditStore)
            {
                m_connection = connection;
                m_auditStore = auditStore;
            }

            protected override TrustedComputer CreateItem(GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorList result: {0}", itemData.Id);

                // Each item is built from the forest of the connection and the row's id.
                return new TrustedComputer(m_connection.ADForest, itemData.Id);
            }

            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorList.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorList.Output> collection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorList: {0} {1}",
                        m_connection.ConnectionString, m_auditStore.Id);
                    collection = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorList>.
                        Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorList.Input(m_auditStore.Id));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list trusted collectors. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return collection;
            }

            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list trusted collectors. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns a TrustedComputer for the id only when the gateway reports a positive Count.
        /// Otherwise it returns null, and no audit notice is sent.
        /// </summary>
        public TrustedComputer AddTrustedCollector(string trustedId)
        {
            TrustedComputer trustedComputer = null;

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorAdd: {0} {1} {2}", m_connectionString, Id, trustedId);
                GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorAdd.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorAdd>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorAdd.Input(Id, trustedId));
                Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorAdd result: {0}", output.Count);

                if (output.Count > 0)
                {
                    trustedComputer = new TrustedComputer(m_connection.ADForest, trustedId);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add trusted collector. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }

            return trustedComputer;
        }

        /// <summary>
        /// Removes by id and only logs the Count, so an id that is not listed does not cause an
        /// error here.
        /// </summary>
        public void RemoveTrustedCollector(string trustedId)
        {
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorRemove: {0} {1} {2}", m_connectionString, Id, trustedId);
                GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorRemove.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorRemove>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorRemove.Input(Id, trustedId));
                Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorRemove result: {0}", output.Count);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove trusted collector. (connection={0}) Reason: {1}",
                    m_connectionString, e);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Replaces the full trusted collector list with a binary-serialized TrustedComputerEntry
        /// array built from each collector's Id. The notices give each collector's Name and Type,
        /// one per passed collector.
        /// </summary>
        public void SetTrustedCollector(TrustedComputer[] collectors)
        {
            List<GatewayDatabase.TrustedComputerEntry> trustedCollectorEntries = new List<GatewayDatabase.TrustedComputerEntry>();
            foreach (TrustedComputer collector in collectors)
            {
                Log.Verbose("TrustedComputerEntry: {0}", collector.Id);
                trustedCollectorEntries.Add(new GatewayDatabase.TrustedComputerEntry(collector.Id));
            }

            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter streamFormatter = new BinaryFormatter();
            streamFormatter.Serialize(memoryStream, trustedCollectorEntries.ToArray());

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorSet: {0} {1}", m_connectionString, Id);
                GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorSet>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedCollectorSet.Input(Id, memoryStream.GetBuffer()));
                Log.Verbose("GatewayDatabase.AuditStoreTrustedCollectorSet result: {0}", output.Count);

                // This method does not write the enabled switch; Commit does. The notice reports
                // the in-memory value, and only when the switch has been changed since the store
                // was built or loaded.
                if (this.m_trustedCollectorEnabledDirty)
                {
                    AuditTrail.NotifyAuditStoreUpdateSucceeded(
                        this.Install.Name,
                        this.Name,
                        "Trusted Collectors",
                        m_trustedCollectorEnabled ? "Enabled" : "Disabled",
                        "set for");
                }

                foreach (TrustedComputer tmpCollector in collectors)
                {
                    AuditTrail.NotifyAuditStoreUpdateSucceeded(
                        this.Install.Name,
                        this.Name,
                        "Trusted Collectors",
                        string.Format("{0} ({1})", tmpCollector.Name, tmpCollector.Type),
                        "set for");
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set trusted collectors. (connection={0}) Reason: {1}",
                    m_connectionString, e);
                if (this.m_trustedCollectorEnabledDirty)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Collectors",
                        m_trustedCollectorEnabled ? "Enabled" : "Disabled",
                        "set for",
                        AuditTrail.GetExceptionMessage(e));
                }
                foreach (TrustedComputer tmpCollector in collectors)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Collectors",
                        string.Format("{0} ({1})", tmpCollector.Name, tmpCollector.Type),
                        "set for",
                        AuditTrail.GetExceptionMessage(e));
                }
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                if (this.m_trustedCollectorEnabledDirty)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Collectors",
                        m_trustedCollectorEnabled ? "Enabled" : "Disabled",
                        "set for",
                        ex.Message);
                }
                foreach (TrustedComputer tmpCollector in collectors)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Collectors",
                        string.Format("{0} ({1})", tmpCollector.Name, tmpCollector.Type),
                        "set for",
                        ex.Message);
                }
                throw;
            }
        }
        #endregion

        #region Agent

        public IEnumerable<TrustedComputer> TrustedAgents
        {
            get
            {
                // A fresh collection on each read, so the trusted agent list is re-queried on each
                // enumeration.
                return new TrustedAgentCollection(m_connection, this);
            }
        }

        /// <summary>
        /// Streams the store's trusted agents from AuditStoreTrustedAgentList, following the same
        /// pattern as TrustedCollectorCollection.
        /// </summary>
        class TrustedAgentCollection : EnumerableBase<TrustedComputer, GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentList.Output>
        {
            private Connection m_connection;
            private AuditStore m_auditStore;

            internal TrustedAgentCollection(Connection connection, AuditStore auditStore)
            {
                m_connection = connection;
                m_auditStore = auditStore;
            }

            protected override TrustedComputer CreateItem(GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentList result: {0}", itemData.Id);

                return new TrustedComputer(m_connection.ADForest, itemData.Id);
            }

            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentList.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentList.Output> collection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentList: {0} {1}",
                        m_connection.ConnectionString, m_auditStore.Id);
                    collection = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentList>.
                        Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentList.Input(m_auditStore.Id));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list trusted agents. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return collection;
            }

            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list trusted agents. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return result;
            }
        }

        /// <summary>
        /// Like AddTrustedCollector, it returns null when the gateway reports a zero Count.
        /// </summary>
        public TrustedComputer AddTrustedAgent(string trustedId)
        {
            TrustedComputer trustedComputer = null;

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentAdd: {0} {1} {2}", m_connectionString, Id, trustedId);
                GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentAdd.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentAdd>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentAdd.Input(Id, trustedId));
                Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentAdd result: {0}", output.Count);

                if (output.Count > 0)
                {
                    trustedComputer = new TrustedComputer(m_connection.ADForest, trustedId);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add trusted agent. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }

            return trustedComputer;
        }

        public void RemoveTrustedAgent(string trustedId)
        {
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentRemove: {0} {1} {2}", m_connectionString, Id, trustedId);
                GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentRemove.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentRemove>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentRemove.Input(Id, trustedId));
                Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentRemove result: {0}", output.Count);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove trusted agent. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Mirror of SetTrustedCollector for agents. Serialization runs outside the try block, and
        /// the enabled-state notice depends on m_trustedAgentEnabledDirty, while the switch itself
        /// is only written by Commit.
        /// </summary>
        public void SetTrustedAgent(TrustedComputer[] agents)
        {
            List<GatewayDatabase.TrustedComputerEntry> trustedAgentEntries = new List<GatewayDatabase.TrustedComputerEntry>();
            foreach (TrustedComputer agent in agents)
            {
                Log.Verbose("TrustedComputerEntry: {0}", agent.Id);
                trustedAgentEntries.Add(new GatewayDatabase.TrustedComputerEntry(agent.Id));
            }

            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter streamFormatter = new BinaryFormatter();
            streamFormatter.Serialize(memoryStream, trustedAgentEntries.ToArray());

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentSet: {0} {1}", m_connectionString, Id);
                GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentSet>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreTrustedAgentSet.Input(Id, memoryStream.GetBuffer()));
                Log.Verbose("GatewayDatabase.AuditStoreTrustedAgentSet result: {0}", output.Count);

                if (this.m_trustedAgentEnabledDirty)
                {
                    AuditTrail.NotifyAuditStoreUpdateSucceeded(
                        this.Install.Name,
                        this.Name,
                        "Trusted Agents",
                        m_trustedAgentEnabled ? "Enabled" : "Disabled",
                        "set for");
                }

                foreach (TrustedComputer tmpAgent in agents)
                {
                    AuditTrail.NotifyAuditStoreUpdateSucceeded(
                        this.Install.Name,
                        this.Name,
                        "Trusted Agents",
                        string.Format("{0} ({1})", tmpAgent.Name, tmpAgent.Type),
                        "set for");
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set trusted agents. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                if (this.m_trustedAgentEnabledDirty)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Agents",
                        m_trustedAgentEnabled ? "Enabled" : "Disabled",
                        "set for",
                        AuditTrail.GetExceptionMessage(e));
                }
                foreach (TrustedComputer tmpAgent in agents)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Agents",
                        string.Format("{0} ({1})", tmpAgent.Name, tmpAgent.Type),
                        "set for",
                        AuditTrail.GetExceptionMessage(e));
                }
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                if (this.m_trustedAgentEnabledDirty)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Agents",
                        m_trustedAgentEnabled ? "Enabled" : "Disabled",
                        "set for",
                        ex.Message);
                }
                foreach (TrustedComputer tmpAgent in agents)
                {
                    AuditTrail.NotifyAuditStoreUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        "Trusted Agents",
                        string.Format("{0} ({1})", tmpAgent.Name, tmpAgent.Type),
                        "set for",
                        ex.Message);
                }
                throw;
            }
        }
        #endregion

        #region Permission
        public IEnumerable<AccessControlEntry> Permissions
        {
            get
            {
                // A fresh collection on each read, so each enumeration lists the permission
                // entries again.
                return new AccessControlCollection(m_connection, this);
            }
        }

        class AccessControlCollection : EnumerableBase<AccessControlEntry, GatewayDatabase.StoredProcedures.AuditStorePermissionList.Output>
        {
            private Connection m_connection;
            private AuditStore m_auditStore;

            internal AccessControlCollection(Connection connection, AuditStore auditStore)
            {
                m_connection = connection;
                m_auditStore = auditStore;
            }

            protected override AccessControlEntry CreateItem(GatewayDatabase.StoredProcedures.AuditStorePermissionList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStorePermissionList result: {0} {1} {2}",
                    Convert.ToBase64String(itemData.TrusteeSid), itemData.TrusteeType, itemData.AccessRight);

                // The trustee type comes from the row's integer, unlike Administrator, which
                // always uses User.
                Trustee trustee = new Trustee(itemData.TrusteeSid, (TrusteeType)itemData.TrusteeType);

                Log.Verbose("Trustee: {0} {1}", trustee.Name, trustee.Sid.ToString());

                // The access right is passed on as the raw integer from the row.
                return new AccessControlEntry(trustee, itemData.AccessRight);
            }

            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStorePermissionList.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStorePermissionList.Output> collection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStorePermissionList: {0} {1}", m_connection.ConnectionString, m_auditStore.Id);
                    collection = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStorePermissionList>.
                        Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStorePermissionList.Input(m_auditStore.Id));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list Audit Store aces. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return collection;
            }

            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStorePermissionList.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list Audit Store aces. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return result;
            }
        }

        /// <summary>
        /// Adds one entry and returns it only when Count is positive, otherwise it returns null.
        /// The null check runs before any call. Both the trustee type and the rights are sent as
        /// integers.
        /// </summary>
        public AccessControlEntry AddPermission(Trustee trustee, AuditStoreRight accessRights)
        {
            if (trustee == null)
            {
                throw new ArgumentNullException("trustee");
            }

            AccessControlEntry entry = null;
            try
            {
                Log.Verbose("Add permission to trustee: {0} {1}", trustee.Name, trustee.Sid.ToString());
                Log.Verbose("GatewayDatabase.AuditStorePermissionAdd: {0} {1} {2} {3} {4}",
                    m_connectionString, Id, Convert.ToBase64String(trustee.SidBytes), trustee.Type, accessRights);
                GatewayDatabase.StoredProcedures.AuditStorePermissionAdd.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStorePermissionAdd>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStorePermissionAdd.Input(Id, trustee.SidBytes, (int)trustee.Type, (int)accessRights));
                Log.Verbose("GatewayDatabase.AuditStorePermissionAdd result: {0}", output.Count);

                if (output.Count > 0)
                {
                    entry = new AccessControlEntry(trustee, (int)accessRights);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add Audit Store ace. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }

            return entry;
        }

        /// <summary>
        /// Removes the entry for one SID through the same procedure ChangeAdministrator uses, and
        /// only logs the Count.
        /// </summary>
        public void RemovePermission(byte[] trusteeSid)
        {
            try
            {
                Log.Verbose("GatewayDatabase.AuditStorePermissionRemove: {0} {1} {2}",
                    m_connectionString, Id, Convert.ToBase64String(trusteeSid));
                GatewayDatabase.StoredProcedures.AuditStorePermissionRemove.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStorePermissionRemove>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStorePermissionRemove.Input(Id, trusteeSid));
                Log.Verbose("GatewayDatabase.AuditStorePermissionRemove result: {0}", output.Count);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove Audit Store ace. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public void SetPermission(AccessControlEntry[] aces)
        {
            // Replaces all permission entries in one call. The dictionary groups the audit notices
            // by trustee name.
            List<GatewayDatabase.AceEntry> aceEntries = new List<GatewayDatabase.AceEntry>();
            Dictionary<string, string> permissions = new Dictionary<string, string>();
            foreach (AccessControlEntry ace in aces)
            {
                Log.Verbose("AceEntry: {0} {1} {2} {3}",
                    ace.Trustee.Name, ace.Trustee.Sid.ToString(), ace.Trustee.Type, ace.AccessRights);
                aceEntries.Add(new GatewayDatabase.AceEntry(ace.Trustee.SidBytes, (int)ace.Trustee.Type, ace.Trustee.Name, ace.AccessRights));
                // Indexer assignment instead of Add, so duplicate names do not throw. All aces
                // still go to the procedure, but only the last rights per name are reported. For
                // example, aces for the same name with ModifyName and then ManageSite give one
                // notice with ManageSite.
                permissions[ace.Trustee.Name] = ((AuditStoreRight)ace.AccessRights).ToString();
            }

            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter streamFormatter = new BinaryFormatter();
            streamFormatter.Serialize(memoryStream, aceEntries.ToArray());

            try
            {
                Log.Verbose("GatewayDatabase.AuditStorePermissionSet: {0} {1}", m_connectionString, Id);
                GatewayDatabase.StoredProcedures.AuditStorePermissionSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStorePermissionSet>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStorePermissionSet.Input(Id, memoryStream.GetBuffer()));
                Log.Verbose("GatewayDatabase.AuditStorePermissionSet result: {0}", output.Count);

                // One notice per distinct trustee name, using the enum's ToString text of the
                // rights.
                foreach (string trustee in permissions.Keys)
                {
                    AuditTrail.NotifyAuditStorePermissionsUpdateSucceeded(
                        this.Install.Name,
                        this.Name,
                        trustee,
                        permissions[trustee]);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set Audit Store permission. (connection={0}) Reason: {1}",
                    m_connectionString, e.Message);
                foreach (string trustee in permissions.Keys)
                {
                    AuditTrail.NotifyAuditStorePermissionsUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        trustee,
                        permissions[trustee],
                        AuditTrail.GetExceptionMessage(e));
                }
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                foreach (string trustee in permissions.Keys)
                {
                    AuditTrail.NotifyAuditStorePermissionsUpdateFailed(
                        this.Install.Name,
                        this.Name,
                        trustee,
                        permissions[trustee],
                        ex.Message);
                }
                throw;
            }
        }
        #endregion

        #region AuditStoreDatabase
        public IEnumerable<AuditStoreDatabase> AuditStoreDatabases
        {
            get
            {
                // Lists only databases of type WindowsAndUnix; the Unix-type ones come from
                // V1DirectAuditDatabases. The listing reads its connection through m_install, so
                // it needs a store built with an installation.
                return new AuditStoreDatabaseCollection(m_install, this);
            }
        }

        class AuditStoreDatabaseCollection : EnumerableBase<AuditStoreDatabase, GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output>
        {
            private Installation m_install;
            private AuditStore m_auditStore;

            internal AuditStoreDatabaseCollection(Installation install, AuditStore auditStore)
            {
                m_install = install;
                m_auditStore = auditStore;
            }

            protected override AuditStoreDatabase CreateItem(GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseListByType result: {0} {1} {2} {3} {4} {5}",
                    itemData.Id, itemData.AuditStoreId, itemData.Guid, itemData.Name, itemData.Server, itemData.Database);

                // Each item is built from the row's id, GUID, name, server and database, tied to
                // this installation and store.
                return AuditStoreDatabase.Initiate(m_install, m_auditStore, itemData.Id, itemData.Guid, itemData.Name, itemData.Server, itemData.Database);
            }

            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output> collection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseListByType: {0}",
                        m_install.Connection.ConnectionString);
                    collection = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType>.
                        Execute(m_install.Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Input(m_auditStore.Id, (int)GatewayDatabase.AuditStoreDatabaseType.WindowsAndUnix));
                }
                catch (SqlException e)
                {
                    // Not shown here: when the handler returns, this stays null.
                    Log.Error("Failed to list Audit Stores. (connection={0}) Reason: {1}",
                        m_install.Connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return collection;
            }

            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list Audit Stores. (connection={0}) Reason: {1}",
                        m_install.Connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return result;
            }
        }

        /// <summary>
        /// Adds the database as the overload without parameters does, and keeps the additional
        /// connection parameters it is reached with on the returned database.
        /// </summary>
        public AuditStoreDatabase AddAuditStoreDatabase(string name, string server, string database, string additionalConnectionParameters, bool isAttach)
        {
            AuditStoreDatabase storeDatabase = AddAuditStoreDatabase(name, server, database, isAttach);
            // The extra parameters are set only when a database object came back; a null result is
            // passed through unchanged.
            if (storeDatabase != null)
            {
                storeDatabase.AdditionalConnectionParameters = additionalConnectionParameters;
            }
            return storeDatabase;
        }

        /// <summary>
        /// Registers an existing database with this store in four steps. It first makes sure the
        /// database has a GUID, then records this installation's name for it, then adds the gateway
        /// row, and finally sends an attach or add notice depending on isAttach. A failure at any
        /// step skips the later ones, and the failure notice uses the same attach or add choice.
        /// </summary>
        public AuditStoreDatabase AddAuditStoreDatabase(string name, string server, string database, bool isAttach)
        {
            AuditStoreDatabase storeDatabase = null;
            Guid databaseGuid = Guid.Empty;
            int id = -1;
            try
            {
                AuditStoreDatabaseType type = AuditStoreDatabaseType.WindowsAndUnix;

                // The GUID is read directly from the database, with the gateway as fallback. When
                // the result equals Guid.Empty, a new GUID is generated and written back the same
                // way, so the database keeps that GUID when it is added again later.
                databaseGuid = GetAuditStoreDatabaseGuid(server, database);
                if (databaseGuid == Guid.Empty)
                {
                    databaseGuid = Guid.NewGuid();
                    SetAuditStoreDatabaseGuid(server, database, databaseGuid);
                }

                Log.Verbose("GatewayDatabase.AuditStoreDatabaseAdd: {0} {1} {2} {7} {3} {4} {5} {6}", m_connection.ConnectionString, this.m_id, databaseGuid, name, server, database, type, this.m_install.Name);
                // When no installation name is recorded for the database, it is set, trying the
                // database first. Otherwise the name is replaced through the gateway only.
                if (string.IsNullOrEmpty(GetAuditStoreDatabaseInstallation(server, database)))
                {
                    SetAuditStoreDatabaseInstallation(server, database, this.m_install.Name);
                }
                else
                {
                    UpdateAuditStoreDatabaseInstallation(server, database, this.m_install.Name);
                }
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseAdd.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAdd>.ExecuteNonQuery(m_connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.AuditStoreDatabaseAdd.Input(this.m_id, databaseGuid, name, server, database, (int)type));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseAdd result: {0} {1}", output.Count, output.Id);

                // A database object is returned only when the gateway reports a positive Count.
                // Its id is the one the gateway assigned.
                if (output.Count > 0)
                {
                    id = output.Id;
                    storeDatabase = AuditStoreDatabase.Initiate(this.m_install, this, id, databaseGuid, name, server, database);
                }

                // The success notice is sent whenever no exception occurred, including when Count
                // was zero and null is returned.
                if (isAttach)
                {
                    AuditTrail.NotifyAttachAuditStoreDatabaseSucceeded(this.Install.Name, this.Name, name);
                }
                else
                {
                    AuditTrail.NotifyAddAuditStoreDatabaseSucceeded(this.Install.Name, this.Name, name);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add Audit Store. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                if (isAttach)
                {
                    AuditTrail.NotifyAttachAuditStoreDatabaseFailed(this.Install.Name, this.Name, name, AuditTrail.GetExceptionMessage(e));
                }
                else
                {
                    AuditTrail.NotifyAddAuditStoreDatabaseFailed(this.Install.Name, this.Name, name, AuditTrail.GetExceptionMessage(e));
                }
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                if (isAttach)
                {
                    AuditTrail.NotifyAttachAuditStoreDatabaseFailed(this.Install.Name, this.Name, name, ex.Message);
                }
                else
                {
                    AuditTrail.NotifyAddAuditStoreDatabaseFailed(this.Install.Name, this.Name, name, ex.Message);
                }
                throw;
            }

            return storeDatabase;
        }

        /// <summary>
        /// Looks up the database by id before removing it, so its name is known for the notice.
        /// When no listed database has the id, the removal still runs but no notice of either kind
        /// is sent. Listing errors are caught by the same handlers as removal errors.
        /// </summary>
        public void RemoveAuditStoreDatabase(int databaseId)
        {
            AuditStoreDatabase database = null;

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseRemove: {0} {1}", m_connection.ConnectionString, databaseId);
                // Where with break takes only the first listed database with this id, and stops
                // the enumeration early.
                foreach (AuditStoreDatabase adb in this.AuditStoreDatabases.Where(item => item.Id == databaseId))
                {
                    database = adb;
                    break;
                }
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseRemove.Output
                    output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseRemove>.ExecuteNonQuery(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseRemove.Input(databaseId));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseRemove result: {0}", output.Count);

                if (database != null)
                {
                    AuditTrail.NotifyDetachAuditStoreDatabaseSucceeded(this.Install.Name, this.Name, database.Name);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove Audit Store. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                if (database != null)
                {
                    AuditTrail.NotifyDetachAuditStoreDatabaseFailed(this.Install.Name, this.Name, database.Name, AuditTrail.GetExceptionMessage(e));
                }
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                if (database != null)
                {
                    AuditTrail.NotifyDetachAuditStoreDatabaseFailed(this.Install.Name, this.Name, database.Name, ex.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// For each event of each category of each product, serializes the event's parameters and
        /// formats to XML and writes one event definition row. After all rows are written, the
        /// definitions are copied to the gateway. Both steps run on the installation's connection.
        /// A SqlException at any point stops the remaining rows and the copy.
        /// </summary>
        public void AddAuditTrailMessages(AuditEventDefinition definition)
        {
            try
            {
                Log.Verbose("Adding Audit trail definitions : {0} ", this.m_connection.ConnectionString);
                foreach (AuditEventDefinitionProduct product in definition.Products)
                {
                    Log.Verbose("Product  Name:{0}, Vendor:{1} Version:{2}", product.Name,product.Vendor,product.Version);
                    foreach (AuditEventDefinitionCategory category in product.Categories)
                    {
                        Log.Verbose("Category  Name:{0}", category.Name);
                        foreach (AuditEventDefinitionEvent eventID in category.EventIDs)
                        {
                            Log.Verbose("Event  Id:{0}, Level:{1} Param Count:{2}, Format count:{3}", 
                                eventID.EventID, eventID.Level,(Int16)eventID.Parameters.Count ,eventID.Formats.Count );

                            // Parameters and display formats are each serialized to an XML string,
                            // and both go to the update procedure with the parameter count.
                            string xmldefinition = Serializer.SerializeToXML(eventID.Parameters.ToArray(), null);
                            string xmldisplayformats = Serializer.SerializeToXML(eventID.Formats.ToArray(), null);
                            Log.Verbose("Param XML string  Id:{0}, Format XML string :{1} ",
                            xmldefinition,xmldisplayformats);

                            StoredProcedure<AuditDatabase.StoredProcedures.AuditTrailEventDefUpdate>.
                                    ExecuteNonQuery(m_connection.ConnectionString, new AuditDatabase.StoredProcedures.AuditTrailEventDefUpdate.Input(product.Name,
                                        product.Vendor, product.Version, category.Name,
                                        eventID.EventID, eventID.EventName, eventID.Level, (Int16)eventID.Parameters.Count, xmldisplayformats, xmldefinition));
                        }
                    }
                }
                Log.Verbose("Completed the Audittrail db update. Trying to copy to gateway db", new object[0]);
                //by default update the default version of existing audittrail in gateway db with recent one.
                StoredProcedure<GatewayDatabase.StoredProcedures.AuditTrailEventDefCopy>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditTrailEventDefCopy.Input(GatewayDatabase.StoredProcedures.AuditTrailEventDefCopy.Copy_FromAuditStoreToMaster, 0));
                Log.Verbose("Completed  copying to Gateway db", new object[0]);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add audit trail. (connection={0}) Reason: {1}", this.m_connection.ConnectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        #endregion

        #region AuditStoreDatabaseRotation
        /// <summary>
        /// Builds the database object for an id through Initiate, without listing the store's
        /// databases first.
        /// </summary>
        public AuditStoreDatabase GetAuditStoreDatabase(int databaseId)
        {
            return AuditStoreDatabase.Initiate(m_install, this, databaseId);
        }

        /// <summary>
        /// Switches the active database in a fixed order. Event definitions are copied from the
        /// master to the new database, open Unix sessions are copied from the old active database,
        /// and only then is the gateway told about the new active database. The cached active
        /// database changes last, after all steps succeed. A null argument throws before any call.
        /// </summary>
        public void ChangeActiveDatabase(AuditStoreDatabase newActiveDatabase)
        {
            if (newActiveDatabase == null)
            {
                throw new ArgumentNullException("newActiveAuditStoreDatabase");
            }

            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseSet: {0}, {1}, {2}", m_connectionString, Id, newActiveDatabase.Id);
                StoredProcedure<GatewayDatabase.StoredProcedures.AuditTrailEventDefCopy>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditTrailEventDefCopy.Input(GatewayDatabase.StoredProcedures.AuditTrailEventDefCopy.Copy_FromMasterToAuditStore, newActiveDatabase.Id));
                
                // ActiveDatabase may run LoadData here, and it still returns the old database
                // because the gateway has not been switched yet.
                CopyOldActiveDatabaseData(m_connectionString, ActiveDatabase, newActiveDatabase);

                GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseSet.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseSet>.
                    ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseSet.Input(Id, newActiveDatabase.Id));
                Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseSet result: {0}", output.Count);

                m_activeAuditStoreDatabase = newActiveDatabase;
                AuditTrail.NotifySetAuditStoreDatabaseActiveSucceeded(this.Install.Name, this.Name, newActiveDatabase.Name);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to change active database of Audit Store (connection={0}) Reason: {1})",
                    m_connectionString, e.Message);
                AuditTrail.NotifySetAuditStoreDatabaseActiveFailed(this.Install.Name, this.Name, newActiveDatabase.Name, AuditTrail.GetExceptionMessage(e));
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                AuditTrail.NotifySetAuditStoreDatabaseActiveFailed(this.Install.Name, this.Name, newActiveDatabase.Name, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Copies every open Unix session that the gateway lists for the old database into the new
        /// one. A SqlException on one row is logged and skipped so the remaining rows are still
        /// copied. A failure of the listing itself is not caught here and reaches
        /// ChangeActiveDatabase. Nothing is copied when either database is null.
        /// </summary>
        private void CopyOldActiveDatabaseData(string connectionString, AuditStoreDatabase preActiveDatabase, AuditStoreDatabase newActiveDatabase)
        {
            // If there is no current or new active database, do nothing
            if (preActiveDatabase != null && newActiveDatabase != null)
            {
                IEnumerable<GatewayDatabase.StoredProcedures.ActiveUnixSessionList.Output> outputs =
                    StoredProcedure<GatewayDatabase.StoredProcedures.ActiveUnixSessionList>.Execute(connectionString,
                    new GatewayDatabase.StoredProcedures.ActiveUnixSessionList.Input(preActiveDatabase.Id));
                foreach (GatewayDatabase.StoredProcedures.ActiveUnixSessionList.Output result in outputs)
                {
                    try
                    {
                        // A null agent SID becomes an empty array, and the AD user SID is only
                        // passed for AD users, with an empty array otherwise. The last two
                        // arguments are always null and false.
                        AuditDatabase.StoredProcedures.UnixSessionAdd.Input input = new AuditDatabase.StoredProcedures.UnixSessionAdd.Input(result.SessionId, result.Zone,
                            result.MachineName, result.MachineAddress, result.MachinePrincipal, result.AgentSid == null ? new byte[0] : result.AgentSid, result.StartTime,
                            result.UserName, result.UnixName, result.DisplayName, result.IsAdUser, result.IsAdUser ? result.AdUserSid : new byte[0], result.Tty,
                            result.ClientName, result.ClientAddress, (AuditDatabase.SessionState)result.State, null, false);
                        StoredProcedure<AuditDatabase.StoredProcedures.UnixSessionAdd>.ExecuteNonQuery(newActiveDatabase.ConnectionString, input);
                    }
                    catch (SqlException e)
                    {
                        Log.Error("Copy data when doing database rotation meet some error: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first that fails. It checks the server, the
        /// database name, that the database exists, the version, the rules in
        /// ValidateSetActiveAuditStoreDatabase, and finally that the gateway already has the
        /// database registered. Only SqlException is caught; the validation and not-found
        /// exceptions reach the caller.
        /// </summary>
        public void ValidateSetActiveAuditStoreDatabaseSDK(AuditStoreDatabase newActiveDatabase)
        {
            if (newActiveDatabase == null)
            {
                throw new ArgumentNullException("newActiveAuditStoreDatabase");
            }

            try
            {
                Validation.ValidateServer(m_connection, newActiveDatabase.ServerName);
                Validation.ValidateDatabaseName(newActiveDatabase.DatabaseName);
                if (!Validation.DatabaseExists(this.m_connection, newActiveDatabase.ServerName, newActiveDatabase.DatabaseName))
                {
                    throw new DirectAuditException(Resources.ERROR_DATABASE_NOT_FOUND);
                }
                DatabaseVersion databaseVersion = Validation.ValidateDatabaseVersion(m_connection, newActiveDatabase.ServerName, newActiveDatabase.DatabaseName, DatabaseType.AuditStoreDatabase);
                // A null version result skips this check. Otherwise an older, non-breaking
                // difference is enough to reject the database.
                if (databaseVersion != null && databaseVersion.HasDifference(DatabaseVersionDifferenceType.NonBreakingAndOlder))
                {
                    throw new IncompatibleDatabaseVersionException(Resources.ERROR_DATABASE_VERSION_INCOMPATIBLE);
                }

                Validation.ValidateSetActiveAuditStoreDatabase(m_connection, newActiveDatabase.ServerName, newActiveDatabase.DatabaseName);

                Log.Verbose("GatewayDatabase.AuditStoreDatabaseExists: {0} {1} {2}", m_connectionString, newActiveDatabase.ServerName, newActiveDatabase.DatabaseName);
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseExists.Output
                    output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseExists>.ExecuteNonQuery(m_connectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseExists.Input(newActiveDatabase.ServerName, newActiveDatabase.DatabaseName));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseExists result: {0}", output.Exists);
                // Even a database that passes every check on its server is rejected unless the
                // gateway lists it.
                if (!output.Exists)
                {
                    throw new ObjectNotFoundException(Resources.ERROR_AUDIT_STORE_DB_NOT_FOUND);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Error occurs when validating Set Active Audit Store Database {0} {1} {2}, error={3}",
                m_connectionString, newActiveDatabase.ServerName, newActiveDatabase.DatabaseName, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Reads the GUID directly from the database first. If that throws a SqlException, it is
        /// logged and the gateway's recorded GUID is used instead. Only a failure of the gateway
        /// call reaches the handler. The result starts as Guid.Empty, which AddAuditStoreDatabase
        /// treats as the cue to generate a new GUID.
        /// </summary>
        private Guid GetAuditStoreDatabaseGuid(string server, string database)
        {
            Guid auditDatabaseGuid = Guid.Empty;

            string connectionStr = Database.GetConnectionString(server, database, true);
            try
            {
                auditDatabaseGuid = AuditDatabase.StoredProcedures.DatabaseGuidGet.ExecuteNonQuery(connectionStr, new AuditDatabase.StoredProcedures.DatabaseGuidGet.Input()).Guid;
            }
            catch (SqlException e)
            {
                Log.Error("Failed to get database guid of Audit Store Database or v1 db directly. (connection={0}) Reason: {1}",
                    connectionStr, e.Message);
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGuidGet: {0} {1} {2}", m_connection.ConnectionString, server, database);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseGuidGet.Output output =
                        StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseGuidGet>.ExecuteNonQuery(m_connection.ConnectionString,
                        new GatewayDatabase.StoredProcedures.AuditStoreDatabaseGuidGet.Input(server, database));

                    auditDatabaseGuid = output.Guid;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGuidGet result: {0}", output.Guid);
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get database guid of Audit Store Database or v1 db via Audit Server. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            return auditDatabaseGuid;
        }

        /// <summary>
        /// Writes the GUID directly into the database, falling back to the gateway's
        /// AuditStoreDatabaseGuidSetV2, which also receives this store's id. Only the fallback's
        /// SqlException reaches the handler.
        /// </summary>
        private void SetAuditStoreDatabaseGuid(string server, string database, Guid guid)
        {
            string connectionStr = Database.GetConnectionString(server, database, true);
            try
            {
                StoredProcedure<AuditDatabase.StoredProcedures.DatabaseGuidSet>.ExecuteNonQuery(connectionStr, new AuditDatabase.StoredProcedures.DatabaseGuidSet.Input(guid));
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set database guid of Audit Store Database or v1 db directly. (connection={0}) Reason: {1}",
                    connectionStr, e.Message);
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGuidSetV2: {0} {1} {2} {3} {4}", m_connection.ConnectionString, server, database, guid, this.m_id);
                    StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseGuidSetV2>.ExecuteNonQuery(m_connection.ConnectionString,
                        new GatewayDatabase.StoredProcedures.AuditStoreDatabaseGuidSetV2.Input(server, database, guid, this.m_id));
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to set database guid of Audit Store Database or v1 db via Audit Server. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// Reads the installation name directly from the database, falling back to the gateway. The
        /// direct failure is not logged here, unlike the GUID and set paths. The name starts as
        /// string.Empty, which the callers' IsNullOrEmpty test treats as none recorded.
        /// </summary>
        private string GetAuditStoreDatabaseInstallation(string server, string database)
        {
            string installationName = string.Empty;
            string connectionStr = Database.GetConnectionString(server, database, true);
            try
            {
                Log.Verbose("GatewayDatabase.DatabaseInstallationGet: {0} {1} {2}", connectionStr, server, database);
                AuditDatabase.StoredProcedures.DatabaseInstallationGet.Output output =
                    AuditDatabase.StoredProcedures.DatabaseInstallationGet.ExecuteNonQuery(connectionStr, new AuditDatabase.StoredProcedures.DatabaseInstallationGet.Input());
                installationName = output.InstallationName;
                Log.Verbose("GatewayDatabase.DatabaseInstallationGet result: {0}", output.InstallationName);
            }
            catch (SqlException)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseInstallationGet: {0} {1} {2}", m_connection.ConnectionString, server, database);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseInstallationGet.Output output =
                        StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseInstallationGet>.ExecuteNonQuery(m_connection.ConnectionString,
                        new GatewayDatabase.StoredProcedures.AuditStoreDatabaseInstallationGet.Input(server, database));

                    installationName = output.InstallationName;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseInstallationGet result: {0}", output.InstallationName);
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get database installation of Audit Store Database via Audit Server. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }

            return installationName;
        }

        /// <summary>
        /// Same direct-then-gateway pattern as SetAuditStoreDatabaseGuid, writing the installation
        /// name instead.
        /// </summary>
        private void SetAuditStoreDatabaseInstallation(string server, string database, string installationName)
        {
            string connectionStr = Database.GetConnectionString(server, database, true);
            try
            {
                StoredProcedure<AuditDatabase.StoredProcedures.DatabaseInstallationSet>.ExecuteNonQuery(connectionStr,
                    new AuditDatabase.StoredProcedures.DatabaseInstallationSet.Input(installationName));
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set database installation of Audit Store Database or v1 db directly. (connection={0}) Reason: {1}",
                    connectionStr, e.Message);
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseInstallationSet: {0} {1} {2} {3}", m_connection.ConnectionString, server, database, installationName);
                    StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseInstallationSet>.ExecuteNonQuery(m_connection.ConnectionString,
                        new GatewayDatabase.StoredProcedures.AuditStoreDatabaseInstallationSet.Input(server, database, installationName));
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to set database installation name of Audit Store Database or v1 db via Audit Server. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// Unlike the set path, the update goes through the gateway procedure only, with no direct
        /// attempt.
        /// </summary>
        private void UpdateAuditStoreDatabaseInstallation(string server, string database, string installationName)
        {
            string connectionStr = Database.GetConnectionString(server, database, true);
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseInstallationUpdate: {0} {1} {2} {3}", m_connection.ConnectionString, server, database, installationName);
                StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseInstallationUpdate>.ExecuteNonQuery(m_connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.AuditStoreDatabaseInstallationUpdate.Input(server, database, installationName));
            }
            catch (SqlException e)
            {
                Log.Error("Failed to update database installation name of Audit Store Database or v1 db via Audit Server. (connection={0}) Reason: {1}",
                    m_connection.ConnectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Asks SQL Server for the SID of the login behind the connection. The as cast gives null
        /// when the result is DBNull or not a byte array. Both the command and the connection are
        /// disposed by their using blocks.
        /// </summary>
        private static byte[] GetUserSid(string connectionString)
        {
            byte[] sid = null;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                string strQuery = "SELECT SUSER_SID()";
                using (SqlCommand command = connection.CreateCommand(strQuery))
                {
                    Log.Verbose("GetUserSid: {0} {1}", connectionString, strQuery);
                    object result = command.ExecuteScalar();
                    Log.Verbose("GetUserSid result: {0}", result);

                    sid = result as byte[];
                }
            }

            return sid;
        }

        /// <summary>
        /// Cleans up the given audit store database and records the result in the audit trail.
        /// </summary>
        /// <param name="name">database name</param>
        /// <param name="server">The database server instance.</param>
        /// <param name="database">The database name.</param>
        public void CleanupDatabase(string name, string server, string database)
        {
            try
            {
                Database.CleanupDatabase(server, database);

                AuditTrail.NotifyDeleteAuditStoreDatabaseSucceeded(
                    this.Install.Name,
                    this.Name,
                    name);
            }
            catch (Exception e)
            {
                // A SqlException is described through GetExceptionMessage and any other exception
                // by its Message. The exception is then rethrown with its stack kept.
                AuditTrail.NotifyDeleteAuditStoreDatabaseFailed(
                    this.Install.Name,
                    this.Name,
                    name,
                    (e is SqlException) ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message);
                throw;
            }
        }
        #endregion

        #region V1AuditDatabase
        public IEnumerable<V1DirectAuditDatabase> V1DirectAuditDatabases
        {
            get
            {
                // A fresh collection on each read, listing this store's Unix-type databases.
                return new V1DirectAuditDatabaseCollection(m_install, this);
            }
        }

        /// <summary>
        /// Same listing procedure as AuditStoreDatabaseCollection but filtered to Unix type. Each
        /// row becomes a V1DirectAuditDatabase built with its constructor instead of Initiate.
        /// </summary>
        class V1DirectAuditDatabaseCollection : EnumerableBase<V1DirectAuditDatabase, GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output>
        {
            private Installation m_install;
            private AuditStore m_auditStore;

            internal V1DirectAuditDatabaseCollection(Installation install, AuditStore auditStore)
            {
                m_install = install;
                m_auditStore = auditStore;
            }

            protected override V1DirectAuditDatabase CreateItem(GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseListByType result: {0} {1} {2} {3} {4} {5}",
                    itemData.Id, itemData.AuditStoreId, itemData.Guid, itemData.Name, itemData.Server, itemData.Database);

                return new V1DirectAuditDatabase(m_install, m_auditStore, itemData.Id, itemData.Guid, itemData.Name, itemData.Server, itemData.Database);
            }

            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output> collection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditDatabaseList: {0}",
                        m_install.Connection.ConnectionString);
                    collection = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType>.
                        Execute(m_install.Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Input(m_auditStore.Id, (int)GatewayDatabase.AuditStoreDatabaseType.Unix));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list Audit Store Databases. (connection={0}) Reason: {1}",
                        m_install.Connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return collection;
            }

            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreDatabaseListByType.Output> enumerator)
            {
                bool result = false;
                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list v1 DirectAudit databases. (connection={0}) Reason: {1}",
                        m_install.Connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }

                return result;
            }
        }

        /// <summary>
        /// Attaches the version-1 database as the overload without parameters does, and keeps the
        /// additional connection parameters it is reached with on the returned database.
        /// </summary>
        public V1DirectAuditDatabase AddV1DirectAuditDatabase(string name, string server, string database, string additionalConnectionParameters)
        {
            V1DirectAuditDatabase storeDatabase = AddV1DirectAuditDatabase(name, server, database);
            // As with the newer overload, the parameters are only set when a database object came
            // back.
            if (storeDatabase != null)
            {
                storeDatabase.AdditionalConnectionParameters = additionalConnectionParameters;
            }
            return storeDatabase;
        }

        /// <summary>
        /// Follows the same GUID, installation-name and gateway-row steps as AddAuditStoreDatabase,
        /// but with type Unix. It always sends the v1 attach notice, which has no attach or add
        /// choice. The success notice is also sent when Count is zero and null is returned.
        /// </summary>
        public V1DirectAuditDatabase AddV1DirectAuditDatabase(string name, string server, string database)
        {
            V1DirectAuditDatabase storeDatabase = null;
            Guid databaseGuid = Guid.Empty;
            int id = -1;
            try
            {
                AuditStoreDatabaseType type = AuditStoreDatabaseType.Unix;

                databaseGuid = GetAuditStoreDatabaseGuid(server, database);
                if (databaseGuid == Guid.Empty)
                {
                    databaseGuid = Guid.NewGuid();
                    SetAuditStoreDatabaseGuid(server, database, databaseGuid);
                }

                Log.Verbose("GatewayDatabase.AuditDatabaseAdd: {0} {1} {2} {3} {4} {5} {6}", m_connection.ConnectionString, this.m_id, databaseGuid, name, server, database, type);
                if (string.IsNullOrEmpty(GetAuditStoreDatabaseInstallation(server, database)))
                {
                    SetAuditStoreDatabaseInstallation(server, database, this.m_install.Name);
                }
                else
                {
                    UpdateAuditStoreDatabaseInstallation(server, database, this.m_install.Name);
                }
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseAdd.Output output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAdd>.ExecuteNonQuery(m_connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.AuditStoreDatabaseAdd.Input(this.m_id, databaseGuid, name, server, database, (int)type));
                Log.Verbose("GatewayDatabase.AuditDatabaseAdd result: {0} {1}", output.Count, output.Id);

                if (output.Count > 0)
                {
                    id = output.Id;
                    storeDatabase = new V1DirectAuditDatabase(this.m_install, this, id, databaseGuid, name, server, database);
                }

                AuditTrail.NotifyAttachV1AuditStoreDatabaseSucceeded(this.Install.Name, this.Name, name);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add v1 DirectAudit database. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                AuditTrail.NotifyAttachV1AuditStoreDatabaseFailed(this.Install.Name, this.Name, name, AuditTrail.GetExceptionMessage(e));
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                AuditTrail.NotifyAttachV1AuditStoreDatabaseFailed(this.Install.Name, this.Name, name, ex.Message);
                throw;
            }

            return storeDatabase;
        }

        /// <summary>
        /// Same lookup-then-remove flow as RemoveAuditStoreDatabase, but it looks among the v1
        /// databases. It uses the same gateway procedure and the same detach notices.
        /// </summary>
        public void RemoveV1DirectAuditDatabase(int databaseId)
        {
            V1DirectAuditDatabase database = null;

            try
            {
                Log.Verbose("GatewayDatabase.AuditDatabaseRemove: {0} {1}", m_connection.ConnectionString, databaseId);

                foreach (V1DirectAuditDatabase adb in this.V1DirectAuditDatabases.Where(item => item.Id == databaseId))
                {
                    database = adb;
                    break;
                }
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseRemove.Output
                    output = StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseRemove>.ExecuteNonQuery(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseRemove.Input(databaseId));
                Log.Verbose("GatewayDatabase.AuditDatabaseRemove result: {0}", output.Count);

                if (database != null)
                {
                    AuditTrail.NotifyDetachAuditStoreDatabaseSucceeded(this.Install.Name, this.Name, database.Name);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove v1 DirectAudit database. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                if (database != null)
                {
                    AuditTrail.NotifyDetachAuditStoreDatabaseFailed(this.Install.Name, this.Name, database.Name, AuditTrail.GetExceptionMessage(e));
                }
                ExceptionHandler.HandleSqlException(e);
            }
            catch (Exception ex)
            {
                if (database != null)
                {
                    AuditTrail.NotifyDetachAuditStoreDatabaseFailed(this.Install.Name, this.Name, database.Name, ex.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Builds the v1 database object from its id alone, with no listing or gateway call in this
        /// method.
        /// </summary>
        public V1DirectAuditDatabase GetV1DirectAuditDatabase(int id)
        {
            return new V1DirectAuditDatabase(m_install, this, id);
        }
        #endregion
    }
}
