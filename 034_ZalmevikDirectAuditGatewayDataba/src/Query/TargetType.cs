/*
 * Provides the abstract base for session query targets: it links display properties to columns,
 * turns the user's Filter into a WHERE clause for one audit store, builds the ORDER BY text, and
 * supplies SQL fragments that derive an agent's live connection state and video availability. A
 * caller sets Filter, grouping and ordering and calls SetupAuditStoreDatabaseInfo before reading
 * WhereClause and OrderByClause; both are computed once and cached, so later changes to those
 * inputs are not seen. The GetSqlStatement overloads are left to subclasses. The protected helpers
 * give them a WITH clause and join for agent state (AddAgentConnectedQuery), computed State and
 * AgentConnected columns (ProcessColumnList) and rewritten state tests (ReplaceWhereClause), all
 * using the same connection rule.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    public abstract partial class TargetType : OutputFactory, ICloneable
    {
        /// <summary>
        /// m_key and m_keyword are filled together from TargetKeyAttribute by whichever of Key or
        /// Keyword is read first. m_whereClause, m_orderByClause and the two audit-trail statements
        /// are lazy caches that nothing in this class clears.
        /// </summary>
        private int? m_key;
        private string m_keyword;
        private Filter m_filter;
        private int m_auditStoreId;
        private string m_auditStoreName;
        private int m_auditStoreDatabaseId;
        private string m_whereClause;
        private string m_orderByClause;
        private string m_auditTrailsFilterStatement = null;
        private string m_auditTrailsFilterStatement2 = null;
        private int m_databaseType;
        /// <summary>
        /// Never assigned in this class, so it stays 0 unless a subclass sets it; at 0 with no
        /// grouping column, IsQueryWithGroupByAuditStore is true.
        /// </summary>
        protected int m_validColumnCount;
        private List<GroupFactory> m_groupFactories = new List<GroupFactory>();
        private List<Order> m_orderByColumns = new List<Order>();

        /// <summary>
        /// GetWhereClause uses this always-false condition when the filter names audit stores but
        /// none is the current one. The pattern accepts it only as the whole clause with optional
        /// parentheses, matching "(1=2)" but not "(1=2 OR x=1)" because whitespace is not allowed.
        /// </summary>
        protected const string NotReturnRowWhereClause = "1=2";
        protected const string NotReturnRowWhereClausePattern = @"^\S*\(*1=2\)*\S*$";
        /// <summary>
        /// Aliases for the two copies of the Session table in GetTotalLogonTimeQuery; Adot and Bdot
        /// prefix columns with them.
        /// </summary>
        protected const string SessionTableAliasA = "A";
        protected const string SessionTableAliasB = "B";
        /// <summary>
        /// Maps a column to the text that names it; for example, Bdot turns Session.AgentSid into
        /// B.[AgentSid]. Passing null to the join helpers uses the column unqualified.
        /// </summary>
        protected delegate string TableAliasDelegate(Enum column);        
        /// <summary>
        /// This is the same text that the SQL built in ProcessColumnList and ReplaceWhereClause
        /// compares Session.Tty against.
        /// </summary>
        public const string PassThroughKeyword = "pass-through";

        /// <summary>
        /// Links each shared display Property to the column it reads: most come from Session, the
        /// review fields from Status and Comment from SessionDetail. It then stores store ids and
        /// type -1 and an empty store name until SetupAuditStoreDatabaseInfo is called with real
        /// values.
        /// </summary>
        protected TargetType()
        {
            AddProperty(User, Session.UserName);
            AddProperty(DisplayName, Session.DisplayName);
            AddProperty(Account, Session.UnixName);
            AddProperty(Machine, Session.MachineName);
            AddProperty(MachineAddress, Tables.Session.MachineAddress);
            AddProperty(AuditStore, Session.AuditStoreName);
            AddProperty(StartTime, Session.StartTime);
            AddProperty(EndTime, Session.EndTime);
            AddProperty(State,  Session.State);
            AddProperty(ClientName, Session.ClientName);
            AddProperty(ReviewStatus, Status.State);
            AddProperty(StatusModifyBy, Status.Auditor);
            AddProperty(StatusModifyTime, Status.Time);
            AddProperty(Comment, SessionDetail.Comment);            

            // internal properties, which are not for display in audit store grid.
            this.SetupAuditStoreDatabaseInfo(-1, string.Empty, -1, -1);
        }

        protected int AuditStoreId
        {
            get { return this.m_auditStoreId; }
        }

        protected string AuditStoreName
        {
            get { return this.m_auditStoreName; }
        }

        protected int AuditStoreDatabaseId
        {
            get { return this.m_auditStoreDatabaseId; }
        }

        /// <summary>
        /// Return Database type of current selected audit store(the event that table's filter is on) 
        /// </summary>
        public AuditStoreDatabaseType SearchAuditStoreDatabaseType
        {
            // Casts the raw int stored by SetupAuditStoreDatabaseInfo; it is -1 from the
            // constructor until a real type is set.
            get { return (AuditStoreDatabaseType)this.m_databaseType; }
        }

        public int Key
        {
            get
            {
                // The attribute is read only while no key is cached. If the type carries no
                // attribute, m_key stays empty and reading Value throws InvalidOperationException.
                if (!m_key.HasValue)
                {
                    TargetKeyAttribute attribute = (TargetKeyAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TargetKeyAttribute));
                    if (attribute != null)
                    {
                        m_key = attribute.Key;
                        m_keyword = attribute.Keyword;
                    }
                }
                return m_key.Value;
            }
        }

        public string Keyword
        {
            get
            {
                // Unlike Key, a missing attribute does not throw here; the keyword stays null and
                // the lookup repeats on every read.
                if (m_keyword == null)
                {
                    TargetKeyAttribute attribute = (TargetKeyAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TargetKeyAttribute));
                    if (attribute != null)
                    {
                        m_key = attribute.Key;
                        m_keyword = attribute.Keyword;
                    }
                }
                return m_keyword;
            }
        }

        public Filter Filter
        {
            get
            {
                return m_filter;
            }

            set
            {
                m_filter = value;
            }
        }

        public List<GroupFactory> GroupFactories
        {
            get { return m_groupFactories; }
        }

        public List<Order> OrderByColumns
        {
            get { return m_orderByColumns; }
            set { m_orderByColumns = value; } // replace all the elements in the list.
        }

        /// <summary>
        /// Equals compares names ignoring case, so List.Contains in GetTargetAuditStores treats
        /// "Store1" and "STORE1" as one store and keeps the spelling seen first.
        /// </summary>
        public struct TargetAuditStore
        {
            public string Name;

            public TargetAuditStore(string name)
            {
                Name = name;
            }

            public override bool Equals(object obj)
            {
                if (obj is TargetAuditStore)
                {
                    return string.Equals(((TargetAuditStore)obj).Name, Name, StringComparison.OrdinalIgnoreCase);
                }
                return false;
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }
        }

        /// <summary>
        /// Collects the store names from the filter's store predicates, looking in the map from
        /// Filter.GetNotFiltersAndPredicates under "eventauditstore" for event queries and
        /// "auditstore" otherwise. Only StringPredicate entries with at least one target string
        /// contribute; each string becomes one store, in first-seen order without duplicates. With
        /// no filter or no such predicate the list is empty, which GetWhereClause reads as no store
        /// restriction.
        /// </summary>
        public IList<TargetAuditStore> GetTargetAuditStores(bool isAuditEvent)
        {
            List<TargetAuditStore> auditStores = new List<TargetAuditStore>();
            if (m_filter != null)
            {
                Dictionary<string, List<Filter>> filters = Filter.GetNotFiltersAndPredicates(m_filter);
                List<Filter> auditStoreFilters;
                if (filters.TryGetValue(isAuditEvent ? "eventauditstore" : "auditstore", out auditStoreFilters) && auditStoreFilters.Count > 0)
                {
                    foreach (Filter filter in auditStoreFilters)
                    {
                        StringPredicate predicate = filter as StringPredicate;
                        if (predicate != null && predicate.TargetStrings.Count > 0)
                        {
                            foreach (string s in predicate.TargetStrings)
                            {
                                TargetAuditStore auditStore = ParseAuditStoreInfo(s);
                                if (!auditStores.Contains(auditStore))
                                {
                                    auditStores.Add(auditStore);
                                }
                            }
                        }
                    }
                }
            }
            return auditStores;
        }

        /// <summary>
        /// Get all target audit stores from the filter.
        /// </summary>
        internal IList<TargetAuditStore> TargetAuditStores               
        {
            get
            {
                return GetTargetAuditStores(false);
            }
        }

        public virtual bool IsSupportedType(AuditStoreDatabaseType auditStoreDatabaseType)
        {
            return true;
        }

        /// <summary>
        /// Only the first group factory counts. Without one, all DbColumns are selected; with one,
        /// only its columns plus Session.SessionType are selected.
        /// </summary>
        protected internal Enum[] SelectedColumns
        {
            get
            {
                GroupFactory grouping = GroupFactories.Count > 0 ? GroupFactories[0] : null;
                List<Enum> selectedColumns = new List<Enum>();
                if (grouping == null)
                {
                    selectedColumns.AddRange(DbColumns);
                }
                else
                {
                    selectedColumns.AddRange(grouping.DbColumns);
                    selectedColumns.Add(Session.SessionType);
                }
                return selectedColumns.ToArray();
            }
        }

        private static TargetAuditStore ParseAuditStoreInfo(string auditStoreInfo)
        {
            TargetAuditStore auditStore = new TargetAuditStore(auditStoreInfo);

            return auditStore;
        }

        /// <summary>
        /// AuditStoreName is what GetWhereClause compares with the filter's store names, and
        /// AuditStoreDatabaseId feeds the audit-trail clauses. Call this before the first
        /// WhereClause read, because that result is cached.
        /// </summary>
        internal void SetupAuditStoreDatabaseInfo(int auditStoreId, string auditStoreName, int auditStoreDatabaseId, int type)
        {
            this.m_auditStoreId = auditStoreId;
            this.m_auditStoreName = auditStoreName;
            this.m_auditStoreDatabaseId = auditStoreDatabaseId;
            this.m_databaseType = type;
        }

        /// <summary>
        /// The first call caches the result whatever isAuditEvent is, so a later call with the
        /// other flag returns the same text. Example: a filter whose store predicate lists
        /// "S1","S2" and AuditStoreName "s2" gives the filter's other conditions in parentheses, or
        /// "(1=1)" if none remain. AuditStoreName "S3" gives "(1=2)", and no filter gives "(1=1)".
        /// </summary>
        public string GetWhereClause(bool isAuditEvent)
        {
            if (m_whereClause == null)
            {
                string whereClause = "1=1";
                Filter filter = Filter;
                if (filter != null)
                {
                    bool hasMatchedAuditStore = false;
                    IList<TargetAuditStore> targetAuditStores = GetTargetAuditStores(isAuditEvent);
                    if (targetAuditStores.Count > 0)
                    {
                        // Find matched one.
                        foreach (TargetAuditStore targetAuditStore in targetAuditStores)
                        {
                            if (string.Equals(AuditStoreName, targetAuditStore.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                hasMatchedAuditStore = true;
                                break;
                            }
                        }

                        // AuditStore changes the filter dynamically, it generates a new filter without considering Event.AuditStore or Session.AuditStore.
                        Dictionary<string, List<Filter>> filters = Filter.GetNotFiltersAndPredicates(filter);
                        if (isAuditEvent)
                        {
                            filters.Remove("eventauditstore");
                        }
                        else
                        {
                            filters.Remove("auditstore");
                        }
                        filter = Filter.GetFilter(filters);
                    }
                    else
                    {
                        // With no store predicate every store matches, and the full filter
                        // supplies the clause unchanged.
                        hasMatchedAuditStore = true;
                    }

                    if (hasMatchedAuditStore)
                    {
                        // A null rebuilt filter or a blank clause keeps the default 1=1, so the
                        // result always holds a condition.
                        if (filter != null)
                        {
                            string redundantWhereClause = filter.GetWhereClause() ?? string.Empty;
                            if (redundantWhereClause.Trim().Length > 0)
                            {
                                whereClause = redundantWhereClause;
                            }
                        }
                    }
                    else
                    {
                        // The selected audit stores are different from the target type, so there is no record match them.
                        whereClause = TargetType.NotReturnRowWhereClause;
                    }
                }

                // The parentheses keep an OR inside the filter from binding to conditions a caller
                // appends with AND.
                m_whereClause = string.Format("({0})", whereClause);
            }
            return m_whereClause;
        }

        public virtual string WhereClause
        {
            get
            {
                return GetWhereClause(false);
            }
        }

        /// <summary>
        /// The result is cached after the first non-null read. Without grouping, each
        /// OrderByColumns entry except AuditStore becomes "column ASC" or "column DESC", joined by
        /// commas; for example, [User asc, AuditStore desc, StartTime desc] gives two terms. If
        /// every entry is AuditStore the result is an empty string, and with no entries SortColumn
        /// and IsAscending are used. With grouping, a null sort column yields null, which is
        /// recomputed on each read.
        /// </summary>
        protected string OrderByClause
        {
            get
            {
                if (m_orderByClause == null)
                {
                    string orderByClause = null;

                    GroupFactory grouping = GroupFactories.Count > 0 ? GroupFactories[0] : null;
                    if (grouping == null)
                    {
                        if (OrderByColumns.Count > 0)
                        {
                            List<string> clauses = new List<string>();
                            foreach (Order order in OrderByColumns)
                            {
                                if (!order.Property.Equals(TargetType.AuditStore)) // The sort by audit store is done separately.
                                    clauses.Add(SqlHelper.Build(order.Column, order.IsAscending ? "ASC" : "DESC"));
                            }
                            orderByClause = string.Join(",", clauses.ToArray());
                        }
                        else
                        {
                            orderByClause = SqlHelper.Build(SortColumn, IsAscending ? "ASC" : "DESC");
                        }
                    }
                    else
                    {
                        if (grouping.SortColumn != null)
                        {
                            orderByClause = SqlHelper.Build(grouping.SortColumn, grouping.IsAscending ? "ASC" : "DESC");
                        }
                    }

                    m_orderByClause = orderByClause;
                }

                return m_orderByClause;
            }
        }

        /// <summary>
        /// This is the first group factory's sort column, or null when there is no grouping or that
        /// factory has no sort column.
        /// </summary>
        protected Enum GroupByColumn
        {
            get
            {
                GroupFactory grouping = GroupFactories.Count > 0 ? GroupFactories[0] : null;
                if (grouping != null)
                {
                    if (grouping.SortColumn != null)
                    {
                        return grouping.SortColumn;
                    }
                    return null;
                }

                return null;
            }
        }

        protected bool IsGroupByQuery
        {
            get
            {
                return GroupByColumn != null || IsQueryWithGroupByAuditStore;
            }
        }

        /// <summary>
        /// When this is true, IsGroupByQuery counts the query as grouped, which makes
        /// AddAgentConnectedQuery and AddVideoAvailableQuery skip their joins.
        /// </summary>
        protected bool IsQueryWithGroupByAuditStore
        {
            get
            {
                return GroupByColumn == null && m_validColumnCount == 0;
            }
        }

        /// <summary>
        /// Built by AccessRight for AuditStoreDatabaseId with read rights. A null or empty result
        /// is fetched again on the next read, so only non-empty statements are cached.
        /// AuditTrailsWhereClause2 does the same with two extra false arguments.
        /// </summary>
        protected string AuditTrailsWhereClause
        {
            get
            {
                if (string.IsNullOrEmpty(m_auditTrailsFilterStatement))
                {                    
                    GatewayDatabase.AccessRight right = new GatewayDatabase.AccessRight();
                    m_auditTrailsFilterStatement = right.GetAuditTrailsWhereClause(this.AuditStoreDatabaseId, AuditTrailRight.Read, GetType());
                }

                return m_auditTrailsFilterStatement;
            }
        }

        protected string AuditTrailsWhereClause2
        {
            get
            {
                if (string.IsNullOrEmpty(m_auditTrailsFilterStatement2))
                {
                    GatewayDatabase.AccessRight right = new GatewayDatabase.AccessRight();
                    m_auditTrailsFilterStatement2 = right.GetAuditTrailsWhereClause(this.AuditStoreDatabaseId, AuditTrailRight.Read, GetType(), false, false);
                }

                return m_auditTrailsFilterStatement2;
            }
        }

        /// <summary>
        /// Reading this fills both the WhereClause and AuditTrailsWhereClause caches. It is true
        /// when either clause is only the 1=2 condition, as in "(1=2)".
        /// </summary>
        protected bool HasNotReturnRowWhereClause()
        {
            return IsNotReturnRowWhereClause(WhereClause) || IsNotReturnRowWhereClause(AuditTrailsWhereClause);
        }

        protected bool IsNotReturnRowWhereClause(string whereClause)
        {
            return Regex.IsMatch(whereClause, NotReturnRowWhereClausePattern);
        }

        /// <summary>
        /// Specially process the column state. The state is a weird b/c it is related to
        /// AgentConnectionStatus. 
        /// </summary>
        /// <param name="column">The column that need to be processed.</param>
        /// <returns>Return true if the column has been proccesed, otherwise return false.</returns>
        protected bool ProcessColumnList(List<Object> listObject, Enum column)
        {
            // Only select the column "state" if it's not a group by query. Otherwise the group by 
            // clause need more constraint b/c the case expression is not groupable. Here needs to 
            // improve for the "Groupby" clause
            if (column.Equals(Session.State) && this.GroupFactories.Count == 0)
            {
                // Completed and Terminated are reported as stored; any other state is kept only if
                // the agent is connected or Tty is 'pass-through', and otherwise shows
                // Disconnected. Example: an InProgress session whose agent stopped updating reads
                // Disconnected. This needs AgentConnectedStatus joined, which
                // AddAgentConnectedQuery does for non-grouped queries.
                listObject.Add(SqlHelper.Build(
                    "CASE WHEN",
                    Session.State, "IN (", SqlHelper.List(GatewayDatabase.State.Completed, GatewayDatabase.State.Terminated), ")",
                    "OR", AgentConnectedStatus.AgentConnected, "= 1 OR", Session.Tty, "= 'pass-through' THEN", Session.State,
                    "ELSE", GatewayDatabase.State.Disconnected,
                    "END AS", Session.State.ToString()
                    ));
            }
            else if (column.Equals(Session.AgentConnected) && this.GroupFactories.Count == 0)
            {
                // The left join leaves AgentConnected NULL for sessions without an agent row;
                // ISNULL turns that into 0, so the column reads false instead of NULL.
                listObject.Add(SqlHelper.Build("CAST(ISNULL(", AgentConnectedStatus.AgentConnected, ", 0) AS BIT) AS", Session.AgentConnected.ToString()));
            }
            else
            {
                // For any other column, and for every column when grouping is set, nothing is
                // added to the list.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets total logon time(in 100 nanosecond) 
        /// </summary>
        /// <param name="fromAndWhereClause">From and Where clause</param>
        /// <returns>Returns SQL statement.</returns>
        protected string GetTotalLogonTimeQuery(string fromAndWhereClause)
        {
            // Each session counts EndTime minus StartTime, or up to the current UTC time while
            // EndTime is NULL. The datetime difference cast to FLOAT is in days, and 864000000000
            // = 24 × 3600 × 10,000,000 converts days to 100-nanosecond units. Example: a 1.5-hour
            // session is 0.0625 days, giving 54,000,000,000.
            string selectTotalLogonTime = SqlHelper.Build(
                "SELECT ISNULL(CAST(SUM(CAST(ISNULL(", Bdot(Session.EndTime), ",GetUtcDate()) -", Bdot(Session.StartTime), 
                "AS FLOAT)*864000000000) AS BIGINT),0)");
            
            string fromSession = SqlHelper.Build("FROM ", typeof(Session), SessionTableAliasB);
            
            // Correlates on Session.UserName from the outer query, so the sum is per user.
            // fromAndWhereClause must use alias A and end with a WHERE condition, since "AND" is
            // appended to it. A session counts if it is InProgress or has ended, and also its
            // agent is connected or it is Completed.
            string whereSessionId = SqlHelper.Build("WHERE",
                Bdot(Session.SessionId), "IN (SELECT DISTINCT", Adot(Session.SessionId), fromAndWhereClause,
                "AND (", Adot(Session.State), "=", GatewayDatabase.State.InProgress,  "OR NOT", Adot(Session.EndTime), "IS NULL)", "AND",
                Adot(Session.UserName), "=", Session.UserName, ") AND (", AgentConnectedStatus.AgentConnected, "= 1 OR",
                Bdot(Session.State), "=", GatewayDatabase.State.Completed, ")"                   
            );

            // The join is on B.[AgentSid], so the outer statement must carry the
            // AgentConnectedStatus WITH clause; AddAgentConnectedQuery supplies it when grouping
            // by user name.
            fromSession = JoinAgentConnectedStatus(fromSession, Bdot);

            return SqlHelper.Build("(", selectTotalLogonTime, fromSession, whereSessionId, ")", "AS", GroupStatistic.TotalLogonTime.ToString());
        }

        /// <summary>
        /// Assigns withClause instead of appending to it. A non-grouped query gets the WITH clause,
        /// the join and the rewritten state tests. A query grouped by user name gets only the WITH
        /// clause, which GetTotalLogonTimeQuery's join needs, and other grouped queries are left
        /// unchanged.
        /// </summary>
        protected void AddAgentConnectedQuery(ref string withClause, ref string fromClause, ref string resultWhereClause)
        {
            if (!this.IsGroupByQuery)
            {
                withClause = GetAgentConnectedStatusWithClause();
                fromClause = JoinAgentConnectedStatus(fromClause, null);
                resultWhereClause = ReplaceWhereClause(resultWhereClause);
            }
            else if (GroupByColumn != null && GroupByColumn.Equals(Session.UserName))
            {
                withClause = GetAgentConnectedStatusWithClause();
            }
        }
        //Added For Bug 36162 - Undetermined State Sessions
        protected void AddVideoAvailableQuery(ref string withClause, ref string fromClause, ref string resultWhereClause)
        {
            // withClause is not changed here. ReplaceWhereClause refers to AgentConnectedStatus,
            // so the agent join from AddAgentConnectedQuery must also be present.
            if (!this.IsGroupByQuery)
            {            
                fromClause = JoinVideoAvailableStatus(fromClause, null);
                resultWhereClause = ReplaceWhereClause(resultWhereClause);
            }
        }

        protected string GetAgentConnectedStatusWithClause()
        {
            // Produces one row per agent: connected is 0 once more than UpdateInterval + 1 seconds
            // have passed since LastUpdateTime, and 1 otherwise. Example: with UpdateInterval 60,
            // 62 seconds gives 0 and 61 seconds gives 1.
            return SqlHelper.Build(
                "WITH", typeof(AgentConnectedStatus), 
                "AS (",
                "SELECT", SqlHelper.List(
                    Agent.AgentSid, 
                    SqlHelper.Build(
                        "CASE WHEN DATEDIFF(SECOND,", Agent.LastUpdateTime, ", GETUTCDATE()) >", Agent.UpdateInterval, "+ 1",
                        "THEN 0 ELSE 1 END AS", AgentConnectedStatus.AgentConnected.ToString()
                    )), 
                "FROM", typeof(Agent),
                ")"
            );
        }

        protected string JoinAgentConnectedStatus(string fromClause, TableAliasDelegate sessionTableAliasDelegate)
        {
            // The LEFT JOIN keeps sessions with no matching agent row, leaving their
            // AgentConnected NULL.
            return SqlHelper.Build(fromClause,
                 "LEFT JOIN", typeof(AgentConnectedStatus), "ON",
                sessionTableAliasDelegate == null ? Session.AgentSid : sessionTableAliasDelegate(Session.AgentSid),
                "=", AgentConnectedStatus.AgentSid
                );
        }

        //Added For Bug 36162 - Undetermined State Sessions
        protected string JoinVideoAvailableStatus(string fromClause, TableAliasDelegate sessionTableAliasDelegate)
        {
            string videoTable, seqNumberColumn, sessionIdColumn;
            // Compares the exact runtime type, so only WindowsAudit itself reads
            // WashData.SequenceNumber; every other type, including any subclass of WindowsAudit,
            // reads RawData.Sequence.
            if (this.GetType() == typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.WindowsAudit))
            {
                // Data rows are grouped per session. A session with rows gets 1 unless every
                // sequence value is NULL, while a session with no rows finds no match in the LEFT
                // JOIN and gets NULL.
                videoTable = SqlHelper.Build("LEFT JOIN (SELECT", WashData.SessionId, ",",
                    "CAST(CASE WHEN MIN(", WashData.SequenceNumber, ") IS NULL THEN 0 ELSE 1 END AS BIT) AS VideoAvailable", "FROM", typeof(WashData),
                    "GROUP BY", WashData.SessionId, ")", "AS ", typeof(VideoAvailableStatus), "ON ",
                    VideoAvailableStatus.SessionId, "=", Session.SessionId);
            }
            else
            {
                videoTable = SqlHelper.Build("LEFT JOIN (SELECT", RawData.SessionId, ",",
                    "CAST(CASE WHEN MIN(", RawData.Sequence, ") IS NULL THEN 0 ELSE 1 END AS BIT) AS VideoAvailable", "FROM", typeof(RawData), "GROUP BY", RawData.SessionId, ")",
                    "AS ", typeof(VideoAvailableStatus), "ON ", VideoAvailableStatus.SessionId, "=", Session.SessionId);
            }

            return SqlHelper.Build(fromClause, videoTable); 
        }

        /// <summary>
        /// Rewrites only exact parenthesised equality tests on [Session].[State], matched
        /// case-insensitively with any spacing, so filtering agrees with the State column from
        /// ProcessColumnList. "(State = InProgress)" gains the condition that the agent is
        /// connected or Tty is pass-through. "(State = Disconnected)" also admits InProgress
        /// sessions whose agent is not connected and whose Tty is not pass-through. IN lists and
        /// other operators are not touched.
        /// </summary>
        protected string ReplaceWhereClause(string whereClause)
        {
            string pattern1 = string.Format(@"\(\s*\[Session\]\.\[State\]\s*=\s*{0}\s*\)", (int)GatewayDatabase.State.InProgress);
            Regex regex1 = new Regex(pattern1, RegexOptions.IgnoreCase);
            string expression = regex1.Replace(
                whereClause, 
                SqlHelper.Build(
                    "(", 
                    Session.State, "=", GatewayDatabase.State.InProgress, 
                    "AND (", 
                    AgentConnectedStatus.AgentConnected, "= 1 OR", Session.Tty, "='pass-through' ) )"
                )
            );

            string pattern2 = string.Format(@"\(\s*\[Session\]\.\[State\]\s*=\s*{0}\s*\)", (int)GatewayDatabase.State.Disconnected);
            Regex regex2 = new Regex(pattern2, RegexOptions.IgnoreCase);
            expression = regex2.Replace(expression, SqlHelper.Build(
                "(",
                Session.State, "=", GatewayDatabase.State.Disconnected, 
                "OR (", 
                Session.State, "=", GatewayDatabase.State.InProgress, "AND", AgentConnectedStatus.AgentConnected, "= 0 AND", Session.Tty, "!='pass-through' ) )"
            ));

            return expression;
        }

        /// <summary>
        /// Prefixes a column with alias A; for example, Session.StartTime becomes A.[StartTime].
        /// </summary>
        protected string Adot(Enum str)
        {
            return string.Format("{0}.[{1}]", SessionTableAliasA, str.ToString());
        }

        protected string Bdot(Enum str)
        {
            return string.Format("{0}.[{1}]", SessionTableAliasB, str.ToString());
        }

        /// <summary>
        /// Each group factory and the filter are copied through their own Clone. The order list is
        /// refilled with the same Order elements rather than copies of them.
        /// </summary>
        protected override void CloneBaseMembersTo(OutputFactory outputFactoryClone)
        {
            base.CloneBaseMembersTo(outputFactoryClone);

            TargetType clone = (TargetType)outputFactoryClone;

            clone.m_groupFactories.Clear();
            foreach (GroupFactory groupFactory in m_groupFactories)
            {
                clone.m_groupFactories.Add((GroupFactory)groupFactory.Clone());
            }

            clone.m_filter = (m_filter != null) ? (Filter)m_filter.Clone() : null;

            clone.m_orderByColumns.Clear();
            clone.m_orderByColumns.AddRange(m_orderByColumns);
        }

        protected string GetAuditorName(string sid)
        {
            return string.Empty;
        }

        protected internal abstract string GetSqlStatement();
        protected internal abstract string GetSqlStatement(string additionalWhereClause);
        protected internal abstract string GetSqlStatement(bool displayTotalLogonTime, string additionalWhereClause);
        protected internal abstract Enum[] AvailableFromColumns { get; }
    }
}
