/*
 * Models saved audit queries and runs them against an audit database. QueryBase keeps the
 * connection and an audit-store helper, and reads the parsed AqlCommand's target types to work out
 * output phases and property columns. It sends the group-expanded AQL through QueryRun and turns
 * each returned row into an Output using the factory of the matching target type. Query adds a
 * stored query known by id: its fields load lazily through QueryGet, Commit writes them back
 * through QueryUpdate, and ownership and permissions each go through their own stored procedure.
 * Each SqlException is logged and then passed to ExceptionHandler.HandleSqlException.
 */
#define CODE_ANALYSIS

extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

#pragma warning disable 618
namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Query can be built two ways: with only an id, where every field is fetched on first use, or
    /// with all fields, where it counts as loaded at once. Members that need stored data call
    /// LoadData first.
    /// </summary>
    public class Query : QueryBase
    {
        /// <summary>
        /// Kept only for its AllowRemoveQuery flag, which AllowRemove checks before any per-query
        /// permission.
        /// </summary>
        private Installation m_install;

        private int m_id;
        private string m_name;
        private string m_description;
        private string m_aql;
        private AqlCommand m_aqlCommand;
        private bool m_isPredefined;
        private Trustee m_owner;

        /// <summary>
        /// Set by the full constructor or by a successful LoadData. Once true, LoadData does
        /// nothing, so values edited in memory are not overwritten by database values.
        /// </summary>
        private bool m_loaded;

        /// <summary>
        /// Both stay null until first read and then cache the stored procedure's answer. No method
        /// in this class clears them, so later reads on the same instance reuse the first answer.
        /// </summary>
        private QueryRight? m_userRights;
        private bool? m_isOwner;

        /// <summary>
        /// Both fields hold the same value, because both are built by GetFullPermission.
        /// </summary>
        public static readonly QueryRight FullPermission = GetFullPermission();
        public static readonly QueryRight OwnerPermission = GetFullPermission();

        /// <summary>
        /// ORs every defined QueryRight value into one mask. For flags 1, 2 and 4 the loop gives
        /// 0|1|2|4 = 7.
        /// </summary>
        private static QueryRight GetFullPermission()
        {
            // Starting from zero means an enum with no values gives an empty mask.
            QueryRight rights = 0;

            foreach (QueryRight right in Enum.GetValues(typeof(QueryRight)))
            {
                rights |= right;
            }

            return rights;
        }

        /// <summary>
        /// Sets only the id and does not touch the database. An id with no stored query is only
        /// detected later, when LoadData throws ObjectNotFoundException.
        /// </summary>
        internal Query(Installation install, int id) : base(install.Connection)
        { 
            m_install = install;
            m_id = id;
        }

        /// <summary>
        /// The AQL is parsed here, so any exception from AqlCommand.Parse is raised by the
        /// constructor. The owner SID is always wrapped as a user trustee.
        /// </summary>
        internal Query(Installation install, int id, string name, string description, string aql, bool isPredefined, byte[] ownerSid) : base(install.Connection)
        {
            m_install = install;

            m_id = id;
            m_name = name;
            m_description = description;
            m_aql = aql;
            m_aqlCommand = AqlCommand.Parse(m_aql);
            m_isPredefined = isPredefined;
            m_owner = new Trustee(ownerSid, TrusteeType.User);

            // Marks the object as loaded so that LoadData never calls QueryGet for a query built
            // from known data.
            m_loaded = true;
        }

        /// <summary>
        /// Id is set by both constructors, so reading it never triggers a database call.
        /// </summary>
        public int Id
        {
            get
            {
                return m_id;
            }
        }

        public override string Name
        {
            get
            {
                LoadData();

                return m_name;
            }
            set
            {
                // Loading before the assignment matters. If it came after, a later LoadData would
                // replace the new value with the stored one, because m_loaded would still be
                // false.
                LoadData();

                m_name = value;
            }
        }

        public override string Description
        {
            get
            {
                LoadData();

                return m_description;
            }
            set
            {
                LoadData();

                m_description = value;
            }
        }

        public override string Aql
        {
            get
            {
                LoadData();

                return m_aql;
            }
            set
            {
                // Loads first for the same reason as the Name setter. The new text is then parsed
                // at once, so an invalid value fails here and not in Run.
                LoadData();

                m_aql = value;
                // Re-parsing keeps m_aqlCommand in step with m_aql. Run and the phase helpers read
                // only the parsed command.
                m_aqlCommand = AqlCommand.Parse(m_aql);
            }
        }

        public override AqlCommand AqlCommand
        {
            get
            {
                LoadData();
                return m_aqlCommand;
            }
        }

        public bool IsPredefined
        {
            get
            {
                LoadData();

                return m_isPredefined;
            }
        }

        /// <summary>
        /// Predefined queries are never editable. Reading this may trigger LoadData through
        /// IsPredefined.
        /// </summary>
        public override bool IsEditable
        {
            get
            {
                return !IsPredefined;
            }
        }

        /// <summary>
        /// Fetches the stored row for m_id with QueryGet and fills every field from it, including a
        /// freshly parsed AqlCommand and the owner trustee. A result Count of zero means no such
        /// query and raises ObjectNotFoundException. That is not a SqlException, so the catch below
        /// does not handle it and it reaches the caller.
        /// </summary>
        private void LoadData()
        {
            if (!m_loaded)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.QueryGet: {0} {1}", Connection.ConnectionString, m_id);

                    var get = StoredProcedure<QueryGet, QueryGet.Input, QueryGet.Output, QueryGet.Variables>.ExecuteNonQuery(Connection.ConnectionString, new QueryGet.Input(m_id));

                    Log.Verbose("GatewayDatabase.QueryGet result: {0} {1} {2} {3} {4}", 
                                get.Name, 
                                get.Description, 
                                get.Definition, 
                                get.IsPredefined, 
                                Convert.ToBase64String(get.OwnerSid));
                    
                    if (get.Count > 0)
                    {
                        // The flag is set before the fields are filled, so any later call sees the
                        // object as loaded.
                        m_loaded = true;

                        m_name = get.Name;
                        m_description = get.Description;
                        m_aql = get.Definition;
                        m_aqlCommand = AqlCommand.Parse(m_aql);
                        m_isPredefined = get.IsPredefined;
                        m_owner = new Trustee(get.OwnerSid, TrusteeType.User);

                        Log.Verbose("Query owner: {0} {1}", m_owner.Name, m_owner.Sid.ToString());
                    }
                    else
                    {
                        throw new ObjectNotFoundException(Resources.ERROR_QUERY_NOT_FOUND);
                    }
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to get query. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);

                    ExceptionHandler.HandleSqlException(e);
                }
            }
        }

        /// <summary>
        /// Loads first, so fields that were never edited are sent with their stored values instead
        /// of nulls. Only name, description and AQL are written; the predefined flag and the owner
        /// are not.
        /// </summary>
        public override void Commit()
        {
            LoadData();

            try
            {
                Log.Verbose("GatewayDatabase.QueryUpdate: {0} {1} {2} {3} {4}", Connection.ConnectionString, m_id, m_name, m_description, m_aql);

                var update = StoredProcedure<QueryUpdate, QueryUpdate.Input, QueryUpdate.Output, QueryUpdate.Variables>
                    .ExecuteNonQuery(
                    Connection.ConnectionString,
                    new QueryUpdate.Input(
                        m_id,
                        m_name,
                        m_description,
                        m_aql
                        ));

                Log.Verbose("GatewayDatabase.QueryUpdate result: {0}", update.Count);

                // A zero update count means the id matched no row. This path raises
                // DirectAuditException, not the ObjectNotFoundException used by LoadData.
                if (update.Count == 0)
                {
                    throw new DirectAuditException(Resources.ERROR_QUERY_NOT_FOUND);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to update query. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);

                ExceptionHandler.HandleSqlException(e);
            }
        }

        public override void GetOutputPhaseProperties(int iPhase, [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]out ICollection<Property> commonProperties, [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]out ICollection<Property> uncommonProperties)
        {
            base.GetOutputPhaseProperties(iPhase, out commonProperties, out uncommonProperties);
        }

        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery)
        {
            return base.Run(auditDatabaseId, expandedGroups, isAuditRoleQuery);
        }

        /// <summary>
        /// The owner comes from the loaded row or the full constructor, or from the last successful
        /// ChangeOwner.
        /// </summary>
        public Trustee Owner
        {
            get
            {
                LoadData();
                return m_owner;
            }
        }

        /// <summary>
        /// Rejects a null owner before any database work. The cached m_owner changes only after
        /// QueryChangeOwner returns without a SqlException. The procedure's row count is logged but
        /// not checked.
        /// </summary>
        public void ChangeOwner(Trustee owner)
        {
            if(owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            LoadData();

            try
            {
                Log.Verbose("Change query owner: {0} {1}", owner.Name, owner.Sid.ToString());
                Log.Verbose("GatewayDatabase.QueryChangeOwner: {0} {1} {2}", Connection.ConnectionString, m_id, Convert.ToBase64String(owner.SidBytes));

                var changeOwner = StoredProcedure<QueryChangeOwner, QueryChangeOwner.Input, QueryChangeOwner.Output, QueryChangeOwner.Variables>.ExecuteNonQuery(
                    Connection.ConnectionString,
                    new QueryChangeOwner.Input(
                        m_id,
                        owner.SidBytes
                        ));

                Log.Verbose("GatewayDatabase.QueryChangeOwner result: {0}", changeOwner.Count);

                m_owner = owner;
            }
            catch (SqlException e)
            {
                Log.Error("Failed to change owner of query (id={2}, connection={0}) Reason: {1})", Connection.ConnectionString, e.Message, m_id);

                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// IsOwner is evaluated first, so for the owner the GetQueryPermission call is skipped.
        /// Each Allow* property below follows this same order.
        /// </summary>
        public bool AllowRead
        {
            get
            {
                return IsOwner || CheckAccessRight(QueryRight.Read);
            }
        }

        public override bool AllowModify
        {
            get
            {
                return IsOwner || CheckAccessRight(QueryRight.Modify);
            }
        }

        public bool AllowRemove
        {
            get
            {
                // The installation-wide remove flag is checked first, so when it is set neither
                // ownership nor permission is queried.
                return m_install.AllowRemoveQuery || IsOwner || CheckAccessRight(QueryRight.Delete);
            }
        }

        public bool AllowChangePermission
        {
            get
            {
                return IsOwner || CheckAccessRight(QueryRight.ChangePermission);
            }
        }

        /// <summary>
        /// Fetches the current user's rights on this query with GetQueryPermission and casts the
        /// stored integer to QueryRight. The result is cached in m_userRights for the life of this
        /// instance.
        /// </summary>
        public QueryRight UserAccessRights
        {
            get
            {
                if (!m_userRights.HasValue)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.QueryUpdate: {0} {1}", Connection.ConnectionString, m_id);

                        var rights = StoredProcedure<GetQueryPermission, GetQueryPermission.Input, GetQueryPermission.Output, GetQueryPermission.Variables>
                            .ExecuteNonQuery(
                            Connection.ConnectionString,
                            new GetQueryPermission.Input(
                                m_id
                                ));

                        Log.Verbose("GatewayDatabase.QueryUpdate result: {0}", rights.AccessRight);

                        m_userRights = (QueryRight)rights.AccessRight;
                    }
                    catch (SqlException e)
                    {
                        Log.Error("Failed to get query permission. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);

                        ExceptionHandler.HandleSqlException(e);
                    }
                }

                return m_userRights.Value;
            }
        }

        /// <summary>
        /// Asks IsQueryOwner whether the connection's user owns this query, then caches the answer
        /// in m_isOwner.
        /// </summary>
        public bool IsOwner
        {
            get
            {
                if (!m_isOwner.HasValue)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.IsQueryOwner: {0} {1}", Connection.ConnectionString, m_id);

                        var isOwner = StoredProcedure<IsQueryOwner, IsQueryOwner.Input, IsQueryOwner.Output, IsQueryOwner.Variables>
                            .ExecuteNonQuery(
                            Connection.ConnectionString,
                            new IsQueryOwner.Input(
                                m_id
                                ));

                        Log.Verbose("GatewayDatabase.IsQueryOwner result: {0}", isOwner.Result);

                        m_isOwner = isOwner.Result;
                    }
                    catch (SqlException e)
                    {
                        Log.Error("Failed to check if current user is the query owner (id={2}, connection={0}) Reason: {1}", Connection.ConnectionString, e.Message, m_id);

                        ExceptionHandler.HandleSqlException(e);
                    }
                }

                return m_isOwner.Value;
            }
        }

        /// <summary>
        /// Requires every requested bit to be granted, not just one. With rights Read|Modify,
        /// asking for Modify gives true and asking for Read|Delete gives false.
        /// </summary>
        private bool CheckAccessRight(QueryRight rights)
        {
            if ((UserAccessRights & rights) != rights)
                return false;
            return true;
        }

        /// <summary>
        /// Lazily lists the access entries of one query. It supplies EnumerableBase with the
        /// QueryPermissionList rows, a guarded step through them, and a conversion of each row into
        /// an AccessControlEntry.
        /// </summary>
        private class AccessControlCollection : EnumerableBase<AccessControlEntry, QueryPermissionList.Output>
        {
            private Connection m_connection;
            private int m_queryId;

            internal AccessControlCollection(Connection connection, int queryId)
            {
                m_connection = connection;
                m_queryId = queryId;
            }

            protected override AccessControlEntry CreateItem(QueryPermissionList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.QueryPermissionList result: {0} {1} {2} {3}", itemData.QueryId, Convert.ToBase64String(itemData.TrusteeSid), itemData.TrusteeType, itemData.AccessRight);

                // The stored trustee type is an integer and is cast straight to TrusteeType.
                Trustee trustee = new Trustee(itemData.TrusteeSid, (TrusteeType)itemData.TrusteeType);

                Log.Verbose("Trustee: {0}", trustee.Name, trustee.Sid.ToString());

                return new AccessControlEntry(trustee, itemData.AccessRight);
            }

            /// <summary>
            /// Uses Execute, which returns rows, unlike the ExecuteNonQuery calls elsewhere. If the
            /// SqlException handler returns, the method yields null.
            /// </summary>
            protected override IEnumerable<QueryPermissionList.Output> GetInternalCollection()
            {
                IEnumerable<QueryPermissionList.Output> collection = null;

                try
                {
                    Log.Verbose("GatewayDatabase.QueryPermissionList: {0} {1}", m_connection.ConnectionString, m_queryId);

                    collection = StoredProcedure<QueryPermissionList, QueryPermissionList.Input, QueryPermissionList.Output, QueryPermissionList.Variables>
                        .Execute(
                        m_connection.ConnectionString,
                        new QueryPermissionList.Input(
                            m_queryId
                            ));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list query aces. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);

                    ExceptionHandler.HandleSqlException(e);
                }

                return collection;
            }

            /// <summary>
            /// Reading the rows may itself raise SqlException, so each step is guarded. If the
            /// handler returns, false is returned and the enumeration ends.
            /// </summary>
            protected override bool MoveInternalCollection(System.Collections.Generic.IEnumerator<QueryPermissionList.Output> enumerator)
            {
                bool result = false;

                try
                {
                    result = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list query aces. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);

                    ExceptionHandler.HandleSqlException(e);
                }

                return result;
            }
        }

        /// <summary>
        /// Each read builds a new collection, so every enumeration runs the permission query again
        /// and reflects the current stored entries.
        /// </summary>
        public IEnumerable<AccessControlEntry> Permissions
        {
            get
            {
                return new AccessControlCollection(Connection, m_id);
            }
        }

        /// <summary>
        /// Stores one entry for the trustee with the given rights mask. It returns the new entry
        /// only when the procedure reports at least one affected row; otherwise it returns null.
        /// </summary>
        public AccessControlEntry AddPermission(Trustee trustee, QueryRight accessRights)
        {
            if (trustee == null)
            {
                throw new ArgumentNullException("trustee");
            }

            AccessControlEntry ace = null;

            try
            {
                Log.Verbose("Add permission to trustee: {0} {1}", trustee.Name, trustee.Sid.ToString());
                Log.Verbose("GatewayDatabase.QueryPermissionAdd: {0} {1} {2} {3} {4}", Connection.ConnectionString, m_id, Convert.ToBase64String(trustee.SidBytes), (int)trustee.Type, (int)accessRights);

                var add = StoredProcedure<QueryPermissionAdd, QueryPermissionAdd.Input, QueryPermissionAdd.Output, QueryPermissionAdd.Variables>
                    .ExecuteNonQuery(
                    Connection.ConnectionString,
                    new QueryPermissionAdd.Input(
                        m_id,
                        trustee.SidBytes,
                        (int)trustee.Type,
                        (int)accessRights
                        ));

                Log.Verbose("GatewayDatabase.QueryPermissionAdd result: {0}", add.Count);

                if (add.Count > 0)
                {
                    ace = new AccessControlEntry(trustee, (int)accessRights);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add query ace. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);

                ExceptionHandler.HandleSqlException(e);
            }

            return ace;
        }

        /// <summary>
        /// Deletes the entry whose trustee SID matches. The affected count is only logged, so
        /// removing a trustee with no entry is not reported.
        /// </summary>
        public void RemovePermission(byte[] trusteeSid)
        {
            try
            {
                Log.Verbose("GatewayDatabase.QueryPermissionRemove: {0} {1} {2}", Connection.ConnectionString, m_id, Convert.ToBase64String(trusteeSid));

                var remove = StoredProcedure<QueryPermissionRemove, QueryPermissionRemove.Input, QueryPermissionRemove.Output, QueryPermissionRemove.Variables>
                    .ExecuteNonQuery(
                    Connection.ConnectionString,
                    new QueryPermissionRemove.Input(
                        m_id,
                        trusteeSid
                        ));

                Log.Verbose("GatewayDatabase.QueryPermissionRemove result: {0}", remove.Count);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove query ace. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);

                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Turns every entry into an AceEntry holding SID bytes, type, name and rights, then
        /// serializes the array with BinaryFormatter. The bytes go to QueryPermissionSet as one
        /// value.
        /// </summary>
        public void SetPermission(AccessControlEntry[] aces)
        {
            var aceEntries = new List<AceEntry>();

            foreach (var ace in aces)
            {
                Log.Verbose("AceEntry: {0} {1} {2} {3}", ace.Trustee.Name, ace.Trustee.Sid.ToString(), ace.Trustee.Type, ace.AccessRights);

                aceEntries.Add(new AceEntry( ace.Trustee.SidBytes,
                                (int)ace.Trustee.Type,
                                ace.Trustee.Name,
                                ace.AccessRights));
            }

            // Serialization runs before the try block, so a failure there is not handled as a
            // SqlException.
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, aceEntries.ToArray());

            try
            {
                Log.Verbose("GatewayDatabase.QueryPermissionSet: {0} {1}", Connection.ConnectionString, m_id);

                var set = StoredProcedure<QueryPermissionSet, QueryPermissionSet.Input, QueryPermissionSet.Output, QueryPermissionSet.Variables>
                    .ExecuteNonQuery(
                    Connection.ConnectionString,
                    new QueryPermissionSet.Input(
                        m_id,
                        ms.GetBuffer()
                        ));

                Log.Verbose("GatewayDatabase.QueryPermissionSet result: {0}", set.Count);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set query permission. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);

                ExceptionHandler.HandleSqlException(e);
            }
        }
    }

    /// <summary>
    /// Base for stored and local queries. Subclasses supply the AQL text and its parsed AqlCommand,
    /// and this class derives phases, columns and results from that command.
    /// </summary>
    public abstract class QueryBase
    {
        private Connection m_connection;

        /// <summary>
        /// Owns the list of audit store ids that LimitedAuditStoreIds reads and writes.
        /// </summary>
        private AuditStoreDatabasesHelper m_auditStoreDatabaseHelper;

        public abstract AqlCommand AqlCommand { get; }

        public abstract string Name { get; set; }
        public abstract string Description { get; set; }
        public abstract string Aql { get; set; }

        public abstract bool AllowModify { get; }

        public abstract void Commit();

        public abstract bool IsEditable { get; }

        protected QueryBase(Connection connection)
        {
            m_connection = connection;

            // The helper and LimitedAuditStoreIds are set up here, so both are ready before any
            // subclass constructor body runs.
            m_auditStoreDatabaseHelper = new AuditStoreDatabasesHelper(connection);

            LimitedAuditStoreIds = new List<int>();
        }

        protected Connection Connection
        {
            get
            {
                return m_connection;
            }
        }

        /// <summary>
        /// Subclasses may override this; the base always reports support.
        /// </summary>
        public virtual bool SupportVersion1Database
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// One phase per group factory plus a final phase for the target type itself. Two group
        /// factories give 2 + 1 = 3 phases: indexes 0 and 1 select group factories, and index 2
        /// selects the target type. Only the first target type is read.
        /// </summary>
        public int OutputPhaseCount
        {
            get
            {
                // AQL limitation: all target types should have the same number of outfactories.
                var first = AqlCommand.TargetTypes.GetEnumerator();
                first.MoveNext();

                long groupFactoriesCount = first.Current.GroupFactories.Count;
                return (int)groupFactoriesCount + 1;
            }
        }

        /// <summary>
        /// Returns the first ORDER BY column of the first target type, or null when that target
        /// type has none.
        /// </summary>
        public Order? OrderByColumn
        {
            get
            {
                Order? orderby = null;
                var first = AqlCommand.TargetTypes.GetEnumerator();
                first.MoveNext();
                List<Order> orders = first.Current.OrderByColumns;
                if (orders.Count > 0)
                {
                    orderby = orders[0];
                }

                return orderby;
            }
        }

        /// <summary>
        /// Passes straight through to the helper, so callers and GetAuditStoreDatabases share one
        /// list.
        /// </summary>
        public List<Int32> LimitedAuditStoreIds 
        { 
            get 
            {
                return m_auditStoreDatabaseHelper.LimitedAuditStoreIds; 
            }
            set 
            {
                m_auditStoreDatabaseHelper.LimitedAuditStoreIds = value;
            }
        }

        /// <summary>
        /// For each target type, picks the factory of phase iPhase and counts how many target types
        /// list each property. A property found in all of them becomes common; any other becomes
        /// uncommon. With three target types, a property in all three is common and one in two is
        /// uncommon. Key matching depends on how Property compares.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public virtual void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();

            Dictionary<Property, int> propertyCounter = new Dictionary<Property, int>();

            // AQL limitation: all target types should have the same number of outfactories and properties.
            foreach (var targetType in AqlCommand.TargetTypes)
            {
                OutputFactory factToHandle;
                // An index at or past the group factory count selects the target type itself,
                // which is the final phase that OutputPhaseCount counts.
                if (targetType.GroupFactories.Count <= iPhase)
                {
                    factToHandle = targetType;
                }
                else
                {
                    factToHandle = targetType.GroupFactories[iPhase];
                }

                // AQL limitation: all target types should have the same number of properties.
                foreach (var p in factToHandle.Properties)
                {
                    int count;
                    if (propertyCounter.TryGetValue(p, out count))
                    {
                        propertyCounter[p] =  count + 1;
                    }
                    else
                    {
                        propertyCounter.Add(p, 1);
                    }
                }
            }

            foreach(KeyValuePair<Property,  Int32> entry in propertyCounter)
            {
                // Only a count equal to the number of target types marks a property as shared.
                if (entry.Value == AqlCommand.TargetTypes.Count)
                {
                    commonProperties.Add(entry.Key);
                }
                else
                {
                    uncommonProperties.Add(entry.Key);
                }
            }
        }

        /// <summary>
        /// Takes the name from the first target type only, using the same phase choice as
        /// GetOutputPhaseProperties. It returns an empty string when there are no target types.
        /// </summary>
        public string GetOutputPhaseName(int iPhase)
        {
            // note named the same in all the targets, pick the first
            string name = string.Empty;

            foreach (var targetType in AqlCommand.TargetTypes)
            {
                OutputFactory factToHandle;
                if (targetType.GroupFactories.Count <= iPhase)
                {
                    factToHandle = targetType;
                }
                else
                {
                    factToHandle = targetType.GroupFactories[iPhase];
                }
                name = factToHandle.Name;

                break;
            }

            return name;
        }

        /// <summary>
        /// Finds the target type whose Key equals the row's TargetTypeKey and parses the row with
        /// that type's factory for phase numExpandedGroups. It returns null when no key matches; if
        /// several match, the last one wins.
        /// </summary>
        protected Output GetOutput(QueryRun.Output queryOutput, int numExpandedGroups)
        {
            Output b = null;

            foreach (var targetType in AqlCommand.TargetTypes)
            {
                if (targetType.Key == queryOutput.TargetTypeKey)
                {
                    OutputFactory factToHandle;
                    if (targetType.GroupFactories.Count <= numExpandedGroups)
                    {
                        factToHandle = targetType;
                    }
                    else
                    {
                        factToHandle = targetType.GroupFactories[numExpandedGroups];
                    }

                    b = factToHandle.Parse(queryOutput);
                }
            }

            return b;
        }

        /// <summary>
        /// An iterator, so the AQL is built and QueryRun is executed only when the result is first
        /// enumerated. The number of expanded groups picks the phase: none selects group factory 0,
        /// or the target type if there are no group factories. Rows that no target type parses are
        /// skipped.
        /// </summary>
        public virtual IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery)
        {
            string aqlStatementForGroups = AqlCommand.GetAqlStatementForGroups(expandedGroups);
            IEnumerable<QueryRun.Output> queryOutputs = QueryRun.Execute(m_connection.ConnectionString,
                                                                    new QueryRun.Input(aqlStatementForGroups, auditDatabaseId, isAuditRoleQuery));
            foreach (var queryOutput in queryOutputs)
            {
                Output o = GetOutput(queryOutput, expandedGroups.Count);
                if (o != null)
                {
                    yield return o;
                }
            }
        }

        /// <summary>
        /// The form the report queries override; displayTotalLogonTime is theirs to use.
        /// </summary>
        public virtual IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery, bool displayTotalLogonTime)
        {
            // The extra flag is ignored here. The call goes through the virtual three-argument
            // Run, so a subclass override of that form is used.
            return Run(auditDatabaseId, expandedGroups, isAuditRoleQuery);
        }

        public Database[] GetAuditStoreDatabases()
        {
            // The result is filtered by the LimitedAuditStoreIds held in the same helper.
            return m_auditStoreDatabaseHelper.GetAuditStoreDatabases();
        }

        /// <summary>
        /// Returns null by default, meaning no lower-level query exists for a group row.
        /// </summary>
        public virtual QueryBase GetNextLevelQuery(Output groupOutput)
        {
            return null;
        }
    }
}
#pragma warning restore 618
