/*
 * Builds the SQL text that searches Unix sessions in an audit store, and turns each result row
 * back into unified property values. It handles two schemas. In a combined Windows-and-Unix store,
 * Session rows are filtered to the Unix session type and joined to details, commands and status. A
 * Unix-only store is built on USession and UStatus. SearchAuditStoreDatabaseType picks the branch
 * wherever the two differ. GetSqlStatement runs ProcessColumns, then ProcessFilter, then
 * AddStatisticalColumns, and then adds the FROM, WHERE and ORDER BY text. Two static maps, filled
 * once by the static constructor, link each unified Property to its column per schema and back,
 * and GetProperty and GetPropertyValue read them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    /// <summary>
    /// This class represent a unix target type
    /// </summary>
    [TargetKey(2, "shellui")]
    public class UnixAudit : TargetType
    {
        /// <summary>
        /// Map a unified property to the corresponding enum for both databse tables
        /// </summary>
        private static readonly Dictionary<AuditStoreDatabaseType, Dictionary<Property, Enum>> PropertyToEnumMap;

        /// <summary>
        /// Map a column enum to a unified property for both database tables
        /// </summary>
        private static readonly Dictionary<AuditStoreDatabaseType, Dictionary<Enum, Property>> EnumToProperyMap;

        /// <summary>
        /// Each outer map gets one inner dictionary per schema before any pair is added, because
        /// the add helpers index the outer dictionaries directly and would throw
        /// KeyNotFoundException otherwise. Pairs go in through Dictionary.Add, so listing a
        /// property or a column twice for the same schema throws ArgumentException, and the type
        /// then fails to initialize with a TypeInitializationException.
        /// </summary>
        static UnixAudit()
        {
            //initialize property map to enum
            PropertyToEnumMap = new Dictionary<AuditStoreDatabaseType, Dictionary<Property, Enum>>();
            // The inner dictionaries are held in locals only to register them; later code always
            // reaches them through the outer maps.
            var windowsAndUnixPropertyToEnumMap = new Dictionary<Property, Enum>();
            var unixPropertyToEnumMap = new Dictionary<Property, Enum>();
            PropertyToEnumMap.Add(AuditStoreDatabaseType.WindowsAndUnix, windowsAndUnixPropertyToEnumMap);
            PropertyToEnumMap.Add(AuditStoreDatabaseType.Unix, unixPropertyToEnumMap);

            //initialize Enum to property map
            EnumToProperyMap = new Dictionary<AuditStoreDatabaseType, Dictionary<Enum, Property>>();
            var windowsAndUnixEnumToPropertyMap = new Dictionary<Enum, Property>();
            var unixEnumToPropertyMap = new Dictionary<Enum, Property>();
            EnumToProperyMap.Add(AuditStoreDatabaseType.WindowsAndUnix, windowsAndUnixEnumToPropertyMap);
            EnumToProperyMap.Add(AuditStoreDatabaseType.Unix, unixEnumToPropertyMap);

            //add properties corresponding to Windows and Unix
            AddWindowsAndUnixPropertyEnumMap(TargetType.User, Session.UserName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.Machine, Session.MachineName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.MachineAddress, Session.MachineAddress);
            AddWindowsAndUnixPropertyEnumMap(TargetType.AuditStore, Session.AuditStoreName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.StartTime, Session.StartTime);
            // ReviewStatus, StatusModifyBy and StatusModifyTime map to columns of the joined
            // latest-status subquery, and Comment maps to SessionDetail, so these values exist
            // only when those joins are part of the query.
            AddWindowsAndUnixPropertyEnumMap(TargetType.ReviewStatus, Status.State);
            AddWindowsAndUnixPropertyEnumMap(TargetType.Comment, SessionDetail.Comment);
            AddWindowsAndUnixPropertyEnumMap(TargetType.EndTime, Session.EndTime);
            AddWindowsAndUnixPropertyEnumMap(TargetType.State, Session.State);
            AddWindowsAndUnixPropertyEnumMap(TargetType.ClientName, Session.ClientName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.StatusModifyBy, Status.Auditor);
            AddWindowsAndUnixPropertyEnumMap(TargetType.StatusModifyTime, Status.Time);
            AddWindowsAndUnixPropertyEnumMap(TargetType.DisplayName, Session.DisplayName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.IsADUser, Session.IsAdUser);
            AddWindowsAndUnixPropertyEnumMap(TargetType.ADUser, Session.AdUserSid);
            AddWindowsAndUnixPropertyEnumMap(TargetType.Zone, Session.Zone);
            AddWindowsAndUnixPropertyEnumMap(TargetType.ClientAddress, Session.ClientAddress);
            AddWindowsAndUnixPropertyEnumMap(TargetType.MachinePrincipal, Session.MachinePrincipal);
            AddWindowsAndUnixPropertyEnumMap(TargetType.Account, Session.UnixName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.TTYName, Session.Tty);
            AddWindowsAndUnixPropertyEnumMap(TargetType.IsHeadRecord, Session.IsHeadRecord);
            AddWindowsAndUnixPropertyEnumMap(TargetType.AgentConnected, Session.AgentConnected);
            AddWindowsAndUnixPropertyEnumMap(TargetType.VideoAvailable, Session.VideoAvailable);

            //add properties corresponding to Unix
            AddUnixPropertyEnumMap(TargetType.User, USession.UserName);
            // Both blocks cover the same set of properties, so a property that resolves for one
            // schema also resolves for the other.
            AddUnixPropertyEnumMap(TargetType.Machine, USession.MachineName);
            AddUnixPropertyEnumMap(TargetType.MachineAddress, USession.MachineAddress);
            AddUnixPropertyEnumMap(TargetType.AuditStore, USession.AuditStoreName);
            AddUnixPropertyEnumMap(TargetType.StartTime, USession.StartTime);
            AddUnixPropertyEnumMap(TargetType.ReviewStatus, UStatus.State);
            // In the Unix-only schema the comment lives on USession itself, so no detail table is
            // joined for it.
            AddUnixPropertyEnumMap(TargetType.Comment, USession.Comment);
            AddUnixPropertyEnumMap(TargetType.EndTime, USession.EndTime);
            AddUnixPropertyEnumMap(TargetType.State, USession.State);
            AddUnixPropertyEnumMap(TargetType.ClientName, USession.ClientName);
            AddUnixPropertyEnumMap(TargetType.StatusModifyBy, UStatus.Auditor);
            AddUnixPropertyEnumMap(TargetType.StatusModifyTime, UStatus.Time);
            AddUnixPropertyEnumMap(TargetType.DisplayName, USession.DisplayName);
            AddUnixPropertyEnumMap(TargetType.IsADUser, USession.IsAdUser);
            AddUnixPropertyEnumMap(TargetType.ADUser, USession.AdUserSid);
            AddUnixPropertyEnumMap(TargetType.Zone, USession.Zone);
            AddUnixPropertyEnumMap(TargetType.ClientAddress, USession.ClientAddress);
            AddUnixPropertyEnumMap(TargetType.MachinePrincipal, USession.MachinePrincipal);
            AddUnixPropertyEnumMap(TargetType.Account, USession.UnixName);
            AddUnixPropertyEnumMap(TargetType.TTYName, USession.Tty);
            AddUnixPropertyEnumMap(TargetType.IsHeadRecord, USession.IsHeadRecord);
            AddUnixPropertyEnumMap(TargetType.AgentConnected, USession.AgentConnected);
            AddUnixPropertyEnumMap(TargetType.VideoAvailable, USession.VideoAvailable);
        }

        /// <summary>
        /// Stores the pair in both directions for the combined schema, so a column read from a
        /// result row maps back to the same property that chose it.
        /// </summary>
        private static void AddWindowsAndUnixPropertyEnumMap(Property property, Enum column)
        {
            PropertyToEnumMap[AuditStoreDatabaseType.WindowsAndUnix].Add(property, column);
            EnumToProperyMap[AuditStoreDatabaseType.WindowsAndUnix].Add(column, property);
        }

        /// <summary>
        /// Same two-way registration for the Unix-only schema; duplicate keys throw here just as
        /// they do for the combined schema.
        /// </summary>
        private static void AddUnixPropertyEnumMap(Property property, Enum column)
        {
            PropertyToEnumMap[AuditStoreDatabaseType.Unix].Add(property, column);
            EnumToProperyMap[AuditStoreDatabaseType.Unix].Add(column, property);
        }

        /// <summary>
        /// Available from tables
        /// </summary>
        protected internal override Enum[] AvailableFromColumns
        {
            // Builds a new array on each read. For the combined schema it holds every member of
            // the Session enum, the SessionDetail comment and the four status columns. For the
            // Unix-only schema it holds every USession member and the four UStatus columns. Both
            // cases end with AuditStoreDatabase.Id.
            get
            {
                List<Enum> columns = new List<Enum>();
                if (SearchAuditStoreDatabaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    columns.AddRange(from column in (Session[])Enum.GetValues(typeof(Session)) select (Enum)column);
                    columns.Add(SessionDetail.Comment);
                    columns.Add(Status.SessionId);
                    columns.Add(Status.State);
                    columns.Add(Status.Auditor);
                    columns.Add(Status.Time);
                }
                else
                {
                    columns.AddRange(from column in (USession[])Enum.GetValues(typeof(USession)) select (Enum)column);
                    columns.Add(UStatus.Session_Id);
                    columns.Add(UStatus.State);
                    columns.Add(UStatus.Auditor);
                    columns.Add(UStatus.Time);
                }
                columns.Add(AuditStoreDatabase.Id);
                return columns.ToArray();
            }
        }

        /// <summary>
        /// Gets Sql statement corresponding to the target
        /// </summary>
        protected internal override string GetSqlStatement()
        {
            var selectedColumns = SelectedColumns;
            // ProcessColumns runs first. It resets m_validColumnCount and decides, for each
            // selected column, whether it becomes a literal, an aliased expression or the plain
            // column.
            var processedColumns = ProcessColumns(selectedColumns);

            // This must run before any WhereClause text is read, both in AddStatisticalColumns and
            // below, so that NOT predicates in a Unix-only store already point at Unix columns.
            ProcessFilter();
            // Statistic subqueries, if any, follow the selected columns in the same SELECT list.
            string statement = AddStatisticalColumns(SqlHelper.List(processedColumns));
            // When grouping, ProcessColumns skipped Session.SessionType. It is appended here,
            // last, as a TinyInt constant for the Unix session type aliased [SessionType], so it
            // follows the statistic columns.
            if (GroupFactories.Count > 0)
            {
                statement = string.Format(CultureInfo.CurrentCulture, "{0},{1}", statement,
                                          SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Unix), "AS",
                                                          string.Format("[{0}]", Session.SessionType)));
            }

            // DISTINCT is needed because the left joins to command rows can repeat one session
            // once per matching row.
            var selectClause = SqlHelper.Build("SELECT DISTINCT", statement);
            // When grouping by audit store, the statistic subqueries carry their own FROM and
            // WHERE, so the outer SELECT gets no FROM. Only NotReturnRowWhereClause is added, and
            // only when the base reports one.
            if (!IsQueryWithGroupByAuditStore)
            {
                if (SearchAuditStoreDatabaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    // Starts empty; the agent-connected and video-available helpers may fill it,
                    // and whatever they put there is placed ahead of the SELECT.
                    string agentConnectedQuery = string.Empty;
                    // The inner derived table finds MAX(Time) per session. Joining Status back on
                    // both session id and that time keeps only each session's latest status row,
                    // and the MaxTimeTable alias holds that aggregate. Sessions with no status row
                    // still appear because the join is a LEFT JOIN.
                    string fromClause =
                        SqlHelper.Build("FROM", typeof (Session),
                            "LEFT JOIN", typeof (SessionDetail),
                            "ON", Session.SessionId, "=", SessionDetail.SessionId,
                            "LEFT JOIN", typeof (Command),
                            "ON", Session.SessionId, "=", Command.SessionId,
                            "LEFT JOIN (SELECT ", SqlHelper.List(Status.SessionId, Status.State, Status.Auditor, Status.Time),
                            "FROM", typeof (Status),
                            "INNER JOIN",
                            "(SELECT ", Status.SessionId, ", MAX(", Status.Time, ") AS MaxTime FROM", typeof (Status),
                            "GROUP BY", Status.SessionId,
                            ") AS", typeof (MaxTimeTable),
                            "ON", MaxTimeTable.SessionId, "=", Status.SessionId, "AND", MaxTimeTable.MaxTime, "=",
                            Status.Time,
                            ") AS", typeof (Status),
                            "ON", Session.SessionId, "=", Status.SessionId);
                    // The combined store also holds Windows sessions, so SessionType = Unix
                    // restricts rows to Unix ones before the audit-trail and user filters are
                    // ANDed on.
                    string whereClause =
                        SqlHelper.Build("WHERE", Session.SessionType, "=", SessionType.Unix, "AND", AuditTrailsWhereClause, "AND",
                            WhereClause);

                    // ORDER BY is added only when the base supplies one. It passes through
                    // FilterOrderByClause so that a day-truncated StartTime is ordered by its
                    // alias.
                    string orderClause = string.IsNullOrEmpty(OrderByClause)
                                             ? string.Empty
                                             : SqlHelper.Build("ORDER BY", FilterOrderByClause(OrderByClause));
                    // Both helpers take the prefix, FROM and WHERE text by ref and may extend
                    // them. The video helper runs second and sees whatever the agent-connected
                    // helper added.
                    AddAgentConnectedQuery(ref agentConnectedQuery, ref fromClause, ref whereClause);
                    AddVideoAvailableQuery(ref agentConnectedQuery, ref fromClause, ref whereClause);
                    selectClause = SqlHelper.Build(agentConnectedQuery,
                        selectClause,
                        fromClause,
                        whereClause,
                        orderClause);
                }
                else
                {
                    // Unix-only schema: USession is the base table, the latest UStatus row per
                    // session is joined the same way, and UCommand is left joined on the session
                    // id. No session-type condition is added here.
                    selectClause = SqlHelper.Build(
                        selectClause,
                        "FROM", typeof (USession),
                        "LEFT JOIN (SELECT ", SqlHelper.List(UStatus.Session_Id, UStatus.State, UStatus.Auditor, UStatus.Time),
                        "FROM", typeof (UStatus),
                        "INNER JOIN", "(SELECT ", UStatus.Session_Id, ", MAX(", UStatus.Time, ") AS MaxTime FROM",
                        typeof (Status),
                        "GROUP BY", UStatus.Session_Id, ") AS", typeof (MaxTimeTable),
                        "ON", MaxTimeTable.Session_Id, "=", UStatus.Session_Id, "AND", MaxTimeTable.MaxTime, "=",
                        UStatus.Time, ") AS", typeof (UStatus), "ON", USession.Id, "=", UStatus.Session_Id,
                        "LEFT JOIN", typeof (UCommand), "ON", USession.Id, "=", UCommand.Session_Id,
                        "WHERE", AuditTrailsWhereClause, "AND", WhereClause,
                        string.IsNullOrEmpty(OrderByClause)
                            ? string.Empty
                            : SqlHelper.Build("ORDER BY", FilterOrderByClause(OrderByClause)));
                }
            }
            else if (HasNotReturnRowWhereClause())
            {
                // Without this clause the grouped-by-store SELECT has no WHERE at all.
                selectClause = SqlHelper.Build(selectClause, "WHERE", NotReturnRowWhereClause);
            }
            return selectClause;
        }

        /// <summary>
        /// Gets where clauses to construct Sql statement correpsonding to the target
        /// </summary>
        public override string WhereClause
        {
            // Each read calls ProcessFilter first, so the Unix predicate factories are set up
            // before the base builds the text. Repeated reads set the same columns again.
            get
            {
                ProcessFilter();
                return base.WhereClause;
            }
        }

        /// <summary>
        /// Acts only for a Unix-only store; in the combined schema the filters are left untouched.
        /// GetNotFiltersAndPredicates returns predicates grouped by key. Comment predicates with a
        /// Unix comment factory are pointed at USession.Comment. Text and command predicates with
        /// Unix factories get URawData.Session_Id and USession.Id, the pair that ties their
        /// subquery to the outer session row. Predicates under other keys or with other factories
        /// are left as they are.
        /// </summary>
        private void ProcessFilter()
        {
            if (SearchAuditStoreDatabaseType == AuditStoreDatabaseType.Unix)
            {
                Dictionary<String, List<Filter>> notCondDict = Filter.GetNotFiltersAndPredicates(this.Filter);
                if (notCondDict.ContainsKey("comment"))
                {
                    foreach (Filter filter in notCondDict["comment"])
                    {
                        // The as cast yields null for a Filter that is not a Predicate, and such
                        // entries are skipped.
                        Predicate predicateObj = filter as Predicate;
                        if (predicateObj != null)
                        {
                            var commentPredicateFactoryObj = predicateObj.Factory as UnixCommentPredicateFactory;
                            if (commentPredicateFactoryObj != null)
                            {
                                commentPredicateFactoryObj.SetDbColumn(USession.Comment);
                            }
                        }
                    }
                }

                if (notCondDict.ContainsKey("text"))
                {
                    foreach (Filter filter in notCondDict["text"])
                    {
                        // Same pattern as the comment loop: non-Predicate filters and factories of
                        // another type are skipped.
                        Predicate predicateObj = filter as Predicate;
                        if (predicateObj != null)
                        {
                            var textPredicateFactoryObj = predicateObj.Factory as UnixTextPredicateFactory;
                            if (textPredicateFactoryObj != null)
                            {
                                textPredicateFactoryObj.SetSubQueryDbColumns(URawData.Session_Id, USession.Id);
                            }
                        }
                    }
                }

                if (notCondDict.ContainsKey("command"))
                {
                    foreach (Filter filter in notCondDict["command"])
                    {
                        // Same pattern again for command predicates.
                        Predicate predicateObj = filter as Predicate;
                        if (predicateObj != null)
                        {
                            var commandPredicateFactoryObj = predicateObj.Factory as UnixCommandPredicateFactory;
                            if (commandPredicateFactoryObj != null)
                            {
                                commandPredicateFactoryObj.SetSubQueryDbColumns(URawData.Session_Id, USession.Id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add aggregation functions
        /// </summary>
        /// <param name="selectClause">the SELECT clause</param>
        /// <returns></returns>
        private string AddStatisticalColumns(string selectClause)
        {
            // A combined store takes its own path, because its FROM text joins Session,
            // SessionDetail and Status and needs the session-type condition.
            if (SearchAuditStoreDatabaseType == AuditStoreDatabaseType.WindowsAndUnix)
            {
                return AddStatisticalColumnsForMirage(selectClause);
            }
            Enum groupByColumn = GroupByColumn;
            StringBuilder statisticalColumns = new StringBuilder();
            statisticalColumns.Append(selectClause);
            // baseString is a reusable FROM … WHERE fragment over USession aliased A, with each
            // session's latest status joined. Each statistic below is a correlated scalar subquery
            // that appends AND conditions to it, comparing a column of A with the same column of
            // the outer, unaliased USession row. SessionTableChangeToAliasA rewrites the Session
            // table name in the filter text to A, so the filters apply to the inner rows.
            string baseString =
                SqlHelper.Build("FROM", typeof (USession), "A", "LEFT JOIN (SELECT ",
                    SqlHelper.List(UStatus.Session_Id, UStatus.State, UStatus.Auditor, UStatus.Time),
                    "FROM", typeof (UStatus),
                    "INNER JOIN", "(SELECT ", UStatus.Session_Id, ", MAX(", UStatus.Time, ") AS MaxTime FROM",
                    typeof (Status),
                    "GROUP BY", UStatus.Session_Id, ") AS", typeof (MaxTimeTable),
                    "ON", MaxTimeTable.Session_Id, "=", UStatus.Session_Id, "AND", MaxTimeTable.MaxTime, "=",
                    UStatus.Time, ") AS", typeof (UStatus), "ON", Adot(USession.Id), "=", UStatus.Session_Id,
                    "WHERE", SessionTableChangeToAliasA(AuditTrailsWhereClause2), "AND", SessionTableChangeToAliasA(WhereClause));

            // With no group column and no grouping by audit store, the select list is returned
            // unchanged. A group column other than the three checked below also adds nothing.
            if (groupByColumn != null)
            {
                // Enum.Equals compares both enum type and value, so these branches match only when
                // GroupByColumn is a Session member.
                if (groupByColumn.Equals(Session.UserName))
                {
                    statisticalColumns.Append(",");
                    // Counts the distinct filtered sessions that share the outer row's user name.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.Id), ")",
                                                              baseString, "AND", Adot(USession.UserName), "=",
                                                              USession.UserName, ") AS",
                                                              GroupStatistic.TotalSessions.ToString()));
                    statisticalColumns.Append(",");
                    // Counts the distinct machines that user logged on to within the filtered set.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.MachineName), ")",
                                                              baseString, "AND", Adot(USession.UserName), "=",
                                                              USession.UserName, ") AS",
                                                              GroupStatistic.TotalMachines.ToString()));
                    statisticalColumns.Append(",");
                    // Sums logon time over sessions B whose id is in the filtered set for this
                    // user and that are in progress or have an end time. An open session is
                    // measured up to GetUtcDate(). Casting a datetime difference to FLOAT gives
                    // days, and multiplying by 864000000000 (10,000,000 ticks per second × 86,400
                    // seconds) gives ticks. For example, 1.5 days becomes 1,296,000,000,000, cast
                    // to BIGINT. ISNULL returns 0 when no row matches.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT ISNULL(CAST(SUM(CAST(ISNULL(", Bdot(USession.EndTime),
                                                              ",GetUtcDate()) -", Bdot(USession.StartTime),
                                " AS FLOAT)*864000000000) AS BIGINT),0) " +
                                                              " FROM ", typeof (Session), "B", "WHERE",
                                                              Bdot(USession.Id), "IN (SELECT DISTINCT", Adot(USession.Id),
                                                              baseString,
                                                              "AND (", USession.State, "=", GatewayDatabase.State.InProgress, "OR NOT",
                                                              Adot(USession.EndTime), "IS NULL)", "AND",
                                                              Adot(USession.UserName),
                                                              "=", USession.UserName, ")" + ")" + " AS",
                                                              GroupStatistic.TotalLogonTime.ToString()));
                }
                else if (groupByColumn.Equals(Session.MachineName))
                {
                    statisticalColumns.Append(",");
                    // Per machine, counts the distinct sessions in the filtered set.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.Id), ")",
                                                              baseString, "AND", Adot(USession.MachineName), "=",
                                                              USession.MachineName, ") AS",
                                                              GroupStatistic.TotalSessions.ToString()));
                    statisticalColumns.Append(",");
                    // Per machine, counts the distinct user names in the filtered set.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.UserName), ")",
                                                              baseString, "AND", Adot(USession.MachineName), "=",
                                                              USession.MachineName, ") AS",
                                                              GroupStatistic.TotalUsers.ToString()));
                }
                else if (groupByColumn.Equals(Session.StartTime))
                {
                    statisticalColumns.Append(",");
                    // DATEADD(day, DATEDIFF(day,0,x),0) truncates the outer start time to
                    // midnight. Adding 86399 seconds gives 23:59:59 of the same day, so each count
                    // covers the whole calendar day of the outer row. This matches the
                    // day-truncated StartTime that ProcessColumns emits. For example, a start at
                    // 14:15 gives a window from 00:00:00 to 23:59:59 of that day.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.Id), ")",
                                                              baseString, "AND", Adot(USession.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0))", ") AS",
                                                              GroupStatistic.TotalSessions.ToString()));
                    statisticalColumns.Append(",");
                    // Distinct machines seen on that calendar day.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.MachineName), ")",
                                                              baseString, "AND", Adot(USession.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0))", ") AS",
                                                              GroupStatistic.TotalMachines.ToString()));
                    statisticalColumns.Append(",");
                    // Distinct users seen on that calendar day.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.UserName), ")",
                                                              baseString, "AND", Adot(USession.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0))", ") AS",
                                                              GroupStatistic.TotalUsers.ToString()));
                }
            }
            else if (IsQueryWithGroupByAuditStore)
            {
                // Grouping by audit store adds no correlating condition, so each count runs over
                // the whole filtered set of the store.
                statisticalColumns.Append(",");
                statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.Id), ")",
                                                          baseString, ") AS",
                                                          GroupStatistic.TotalSessions.ToString()));
                statisticalColumns.Append(",");
                statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.MachineName), ")",
                                                          baseString, ") AS",
                                                          GroupStatistic.TotalMachines.ToString()));
                statisticalColumns.Append(",");
                statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(USession.UserName), ")",
                                                          baseString, ") AS",
                                                          GroupStatistic.TotalUsers.ToString()));
            }

            // The result is the original select list plus zero, two or three statistic columns,
            // each preceded by a comma.
            return statisticalColumns.ToString();
        }

        /// <summary>
        /// Mirrors AddStatisticalColumns for the combined schema. The shared fragment joins Session
        /// A to SessionDetail and to each session's latest Status, and adds SessionType = Unix,
        /// rewritten to alias A, ahead of the audit-trail and user filters.
        /// </summary>
        private string AddStatisticalColumnsForMirage(string selectClause)
        {
            Enum groupByColumn = GroupByColumn;
            StringBuilder statisticalColumns = new StringBuilder();
            statisticalColumns.Append(selectClause);
            string sql = SqlHelper.Build("FROM", typeof(Session), "A", "LEFT JOIN", typeof(SessionDetail),
                "ON", Adot(Session.SessionId), "=", SessionDetail.SessionId,
                "LEFT JOIN (SELECT ", SqlHelper.List(Status.SessionId, Status.State, Status.Auditor, Status.Time),
                "FROM", typeof(Status),
                "INNER JOIN", "(SELECT ", Status.SessionId, ", MAX(", Status.Time, ") AS MaxTime FROM",
                                        typeof(Status),
                                        "GROUP BY", Status.SessionId, ") AS", typeof(MaxTimeTable),
                                        "ON", MaxTimeTable.SessionId, "=", Status.SessionId, "AND", MaxTimeTable.MaxTime,
                                        "=", Status.Time, ") AS", typeof(Status), "ON", Adot(Session.SessionId), "=",
                                        Status.SessionId, "WHERE", SessionTableChangeToAliasA(SqlHelper.Build(Session.SessionType, "=", SessionType.Unix)), "AND", 
                                        SessionTableChangeToAliasA(AuditTrailsWhereClause2), "AND", SessionTableChangeToAliasA(WhereClause));

            // As in the Unix-only version, only the user, machine and start-time group columns add
            // statistics, and only when they are Session members.
            if (groupByColumn != null)
            {
                if (groupByColumn.Equals(Session.UserName))
                {
                    statisticalColumns.Append(",");
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.SessionId), ")",
                                                              sql, "AND", Adot(Session.UserName), "=",
                                                              Session.UserName, ") AS",
                                                              GroupStatistic.TotalSessions.ToString()));
                    statisticalColumns.Append(",");
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.MachineName), ")",
                                                              sql, "AND", Adot(Session.UserName), "=",
                                                              Session.UserName, ") AS",
                                                              GroupStatistic.TotalMachines.ToString()));
                    statisticalColumns.Append(",");
                    // Total logon time for the combined schema is built by GetTotalLogonTimeQuery
                    // from the same fragment, not inlined as in the Unix-only version.
                    statisticalColumns.Append(GetTotalLogonTimeQuery(sql));
                }
                else if (groupByColumn.Equals(Session.MachineName))
                {
                    statisticalColumns.Append(",");
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.SessionId), ")",
                                                              sql, "AND", Adot(Session.MachineName), "=",
                                                              Session.MachineName, ") AS",
                                                              GroupStatistic.TotalSessions.ToString()));
                    statisticalColumns.Append(",");
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.UserName), ")",
                                                              sql, "AND", Adot(Session.MachineName), "=",
                                                              Session.MachineName, ") AS",
                                                              GroupStatistic.TotalUsers.ToString()));
                }
                else if (groupByColumn.Equals(Session.StartTime))
                {
                    statisticalColumns.Append(",");
                    // Uses the same midnight-to-23:59:59 window as the Unix-only version, based on
                    // Session.StartTime.
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.SessionId), ")",
                                                              sql, "AND", Adot(Session.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,", Session.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,", Session.StartTime, "), 0))", ") AS",
                                                              GroupStatistic.TotalSessions.ToString()));
                    statisticalColumns.Append(",");
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.MachineName), ")",
                                                              sql, "AND", Adot(Session.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,", Session.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,", Session.StartTime, "), 0))", ") AS",
                                                              GroupStatistic.TotalMachines.ToString()));
                    statisticalColumns.Append(",");
                    statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.UserName), ")",
                                                              sql, "AND", Adot(Session.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,", Session.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,", Session.StartTime, "), 0))", ") AS",
                                                              GroupStatistic.TotalUsers.ToString()));
                }
            }
            else if (IsQueryWithGroupByAuditStore)
            {
                // Audit-store grouping counts sessions, machines and users over the whole filtered
                // set, with no correlation to the outer row.
                statisticalColumns.Append(",");
                statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.SessionId), ")",
                                                          sql, ") AS",
                                                          GroupStatistic.TotalSessions.ToString()));
                statisticalColumns.Append(",");
                statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.MachineName), ")",
                                                          sql, ") AS",
                                                          GroupStatistic.TotalMachines.ToString()));
                statisticalColumns.Append(",");
                statisticalColumns.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Session.UserName), ")",
                                                          sql, ") AS",
                                                          GroupStatistic.TotalUsers.ToString()));
            }

            return statisticalColumns.ToString();
        }


        /// <summary>
        /// Takes the Session table text that SqlHelper.Build produces, trimmed. string.Replace is
        /// ordinal and case-sensitive, and every occurrence of that text in the clause is replaced
        /// with A.
        /// </summary>
        private string SessionTableChangeToAliasA(string str)
        {
            var tableName = SqlHelper.Build(typeof (Session)).Trim();
            return str.Replace(tableName, "A");
        }


        /// <summary>
        /// Map Share columns to SQL specific columns
        /// </summary>
        /// <param name="selectedColumns">all the columns to be selected</param>
        /// <returns></returns>
        private object[] ProcessColumns(Enum[] selectedColumns)
        {
            // Returns a mix of plain enum columns and prebuilt SQL strings, which the caller
            // passes to SqlHelper.List.
            var columns = new List<object>();
            Enum groupByColumn = GroupByColumn;
            int columnCount = selectedColumns.Length;
            // Reset on each call and incremented only for columns that are added unchanged at the
            // end of the loop.
            m_validColumnCount = 0;
            foreach (Enum column in selectedColumns)
            {
                // Matched by member name rather than by enum type, so a member named AuditStoreId
                // in any enum takes this branch. It emits this instance's AuditStoreId value under
                // that column name.
                if (column.ToString().Equals(USession.AuditStoreId.ToString()))
                {
                    columns.Add(
                        SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", USession.AuditStoreId.ToString())));
                }
                else if (column.Equals(AuditStore.Id))
                {
                    columns.Add(
                        SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", AuditStore.Id.ToString())));
                }
                else if (column.ToString().Equals(USession.AuditStoreName.ToString()))
                {
                    // The store name is inlined as a SQL string literal. Single quotes are
                    // doubled, so x'y becomes 'x''y'. A null name becomes an empty literal ''.
                    columns.Add(
                        SqlHelper.Build(string.Format("'{0}' AS [{1}]", (AuditStoreName ?? string.Empty).Replace("'", "''"),
                                                      USession.AuditStoreName.ToString())));
                }
                else if (column.ToString().Equals(USession.AuditDatabaseId.ToString()))
                {
                    // The database id is likewise emitted as this instance's value rather than
                    // read from a table.
                    columns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS",
                                                string.Format("[{0}]", USession.AuditDatabaseId.ToString())));
                }
                else if (column.Equals(AuditStoreDatabase.Id))
                {
                    columns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS",
                                                string.Format("[{0}]", AuditStoreDatabase.Id.ToString())));
                }
                else if (column.Equals(USession.IsHeadRecord))
                {
                    // Unix sessions are always reported as head records, so a constant bit 1 is
                    // emitted under the Session column name.
                    columns.Add(
                        SqlHelper.Build("CAST(1 AS bit) AS", string.Format("[{0}]", Session.IsHeadRecord.ToString())));
                }
                else if (column.Equals(USession.AgentSid))
                {
                    // A typed NULL keeps the AgentSid column in the result shape, even though the
                    // Unix query has no value for it.
                    columns.Add(
                        SqlHelper.Build("CAST(NULL AS varbinary) AS",
                                        string.Format("[{0}]", Session.AgentSid.ToString())));
                }
                else if (column.Equals(USession.SessionType))
                {
                    // The session type is a constant TinyInt for Unix, aliased with the Session
                    // column name.
                    columns.Add(SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Unix), "AS",
                                                string.Format("[{0}]", Session.SessionType.ToString())));
                }
                else if (groupByColumn != null && groupByColumn.Equals(USession.StartTime) && columnCount == 1 &&
                         column.Equals(USession.StartTime))
                {
                    // Applies only when grouping by StartTime with exactly one selected column.
                    // The start time is truncated to midnight but keeps its column name, so rows
                    // group by day and line up with the day windows of the statistic subqueries.
                    columns.Add(
                        SqlHelper.Build("DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0) AS",
                                        string.Format("[{0}]", USession.StartTime.ToString())));
                }
                else if (groupByColumn != null && groupByColumn.Equals(Session.StartTime) && columnCount == 1 &&
                         column.Equals(Session.StartTime))
                {
                    columns.Add(
                        SqlHelper.Build("DATEADD(day, DATEDIFF(day,0,", Session.StartTime, "), 0) AS",
                                        string.Format("[{0}]", Session.StartTime.ToString())));
                }
                else if (!Array.Exists(Enum.GetNames(typeof (GroupStatistic)), column.ToString().Equals))
                {
                    // Outside grouping, AgentConnected is emitted as a constant true. When
                    // grouping, it falls through to ProcessColumnList like any other column.
                    if (column.Equals(USession.AgentConnected) && GroupFactories.Count == 0)
                    {
                        columns.Add(SqlHelper.Build("CAST(1 AS bit) AS",
                                                    string.Format("[{0}]", Session.AgentConnected.ToString())));
                    }
                    else if (column.Equals(USession.VideoAvailable) || column.Equals(Session.VideoAvailable))
                    {
                        // A Unix-only store reports video as always available. The combined store
                        // uses the VideoAvailableStatus.VideoAvailable expression.
                        if (SearchAuditStoreDatabaseType == AuditStoreDatabaseType.Unix)
                        {
                            columns.Add(SqlHelper.Build("CAST(1 AS bit) AS",
                                string.Format("[{0}]", Session.VideoAvailable.ToString())));
                        }
                        else
                        {
                            columns.Add(SqlHelper.Build(VideoAvailableStatus.VideoAvailable));
                        }
                    }
                    else if (column.Equals(Session.SessionType) && GroupFactories.Count > 0)
                    {
                        // Skip this column field when group by query was made. It will be 
                        // inserted to preceding index later.
                    }
                    else
                    {
                        // ProcessColumnList gets the first chance to add the column. Only when it
                        // returns false is the column added as is and counted as valid.
                        if (!ProcessColumnList(columns, column))
                        {
                            m_validColumnCount++;
                            columns.Add(column);
                        }
                    }
                }
            }
            // The order of the list follows selectedColumns, except for the skipped entries and
            // the SessionType column that GetSqlStatement appends later.
            return columns.ToArray();
        }

        private string FilterOrderByClause(string str)
        {
            string filterOrderBy = str;
            Enum groupByColumn = GroupByColumn;
            if (groupByColumn != null && groupByColumn.Equals(USession.StartTime))
            {
                // The search is case-insensitive for the built StartTime column text. When it is
                // found, the whole ORDER BY list is replaced, not just that term, with [StartTime]
                // and a direction. As IsAscending is written here, the direction is DESC.
                if (str.IndexOf(SqlHelper.Build(USession.StartTime), StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    filterOrderBy = string.Format("[{0}] {1}", USession.StartTime.ToString(),
                                                  IsAscending ? "ASC" : "DESC");
                }
            }
            // In every other case the original ORDER BY text is returned untouched.
            return filterOrderBy;
        }

        /// <summary>
        /// Gets name
        /// </summary>
        public override string Name
        {
            // ToString returns this same display name.
            get { return "UNIX session"; }
        }

        /// <summary>
        /// Gets all columns in database that campatible with this target
        /// </summary>
        protected internal override Enum[] DbColumns
        {
            // The columns are the same ones offered for selection, so they also depend on the
            // schema being searched.
            get { return AvailableFromColumns; }
        }

        protected internal override Enum SortColumn
        {
            // Together with IsAscending returning false, the default order is newest start time
            // first.
            get { return USession.StartTime; }
        }

        protected internal override bool IsAscending
        {
            get { return false; }
        }

        /// <summary>
        /// Holds the User value from the last GetPropertyValue call for User, and is used as the
        /// fallback for Account. It is per-instance state. Reading User before Account on the same
        /// row gives that row's user name; reading Account first falls back to the previous row's
        /// user or to empty.
        /// </summary>
        private String m_userNameSave = String.Empty;

        /// <summary>
        /// Parse query results for unix query
        /// </summary>
        /// <param name="queryOutput"></param>
        /// <returns></returns>
        public override Output Parse(StoredProcedures.QueryRun.Output queryOutput)
        {
            // UnixSession.CreateInstance receives this target along with the raw output, so row
            // values can be read back through GetPropertyValue.
            return UnixSession.CreateInstance(this, queryOutput);
        }

        /// <summary>
        /// Clone current object
        /// </summary>
        /// <returns>cloned object</returns>
        public override object Clone()
        {
            // The static maps are shared, not copied. The saved user name starts empty in the
            // clone.
            var clone = new UnixAudit();
            this.CloneBaseMembersTo(clone);
            return clone;
        }

        /// <summary>
        /// Return a corresponding column given a unified property
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override Property GetProperty(Enum column)
        {
            // Only USession and Session columns are looked up, in the map of the schema their enum
            // type implies. Any other column, or one that is not mapped, returns null.
            var type = column.GetType();
            Property property = null;

            if (type == typeof (USession) || type == typeof (Session))
            {
                var databaseType = GetDatabaseTypeFromColumnEnum(column);
                EnumToProperyMap[databaseType].TryGetValue(column, out property);
            }

            return property;
        }
        
        /// <summary>
        /// Get a property value corresponding to the query output
        /// </summary>
        /// <param name="output">output</param>
        /// <param name="property">the unified property</param>
        /// <returns>corresponding value</returns>
        public override object GetPropertyValue(Output output, Property property)
        {
            // The schema is decided per row, so one result set can mix rows from both kinds of
            // store.
            var databaseType = GetDatabaseTypeFromOutput(output);
            object propertyValue = null;
            Enum outColumn; //the column name in the query output

            //Get the column name in the query output for both tables
            if (PropertyToEnumMap[databaseType].TryGetValue(property, out outColumn))
            {
                // A property with no column for that schema leaves propertyValue null, and the
                // conversions below then run on null.
                propertyValue = output[outColumn];
            }

            if (property.Equals(User))
            {
                m_userNameSave = propertyValue as string;
            }
            if (property.Equals(Account))
            {
                var accountName = propertyValue as string;
                // An empty account name, a null one, or a value that is not a string falls back to
                // the saved user name.
                if (string.IsNullOrEmpty(accountName))
                {
                    propertyValue = m_userNameSave;
                }
            }

            // Addresses are stored as long integers. Anything else, including DBNull, becomes
            // null.
            if (property.Equals(TargetType.MachineAddress))
            {
                //Convert long machine address to string
                propertyValue = propertyValue is long ? Conversion.ConvertIPAddressToString((long) propertyValue) : null;
            }
            else if (property.Equals(TargetType.StartTime))
            {
                // DateTime.SpecifyKind marks the value as UTC without shifting it; non-DateTime
                // values such as DBNull become null.
                propertyValue = propertyValue is DateTime ? DateTime.SpecifyKind((DateTime) propertyValue, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(TargetType.ReviewStatus))
            {
                //convert DBNull to SessionStatus.None
                propertyValue = Convert.ChangeType(
                    (propertyValue == DBNull.Value) ? SessionStatus.None : propertyValue,
                    Enum.GetUnderlyingType(typeof (SessionStatus)));
            }
            else if (property.Equals(TargetType.EndTime))
            {
                propertyValue = propertyValue is DateTime ? DateTime.SpecifyKind((DateTime) propertyValue, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(TargetType.State))
            {
                // A missing state is reported as -1 instead of DBNull.
                propertyValue = (propertyValue == DBNull.Value) ? -1 : propertyValue;
            }
            else if (property.Equals(TargetType.StatusModifyTime))
            {
                propertyValue = propertyValue is DateTime ? DateTime.SpecifyKind((DateTime) propertyValue, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(TargetType.IsADUser))
            {
                // Any value that is not a bool, including DBNull, is reported as false.
                propertyValue = propertyValue is bool ? (bool) propertyValue : false;
            }
            else if (property.Equals(TargetType.IsHeadRecord))
            {
                propertyValue = propertyValue is bool ? (bool) propertyValue : false;
            }
            else if (property.Equals(TargetType.Zone))
            {
                // Only a Guid is kept; anything else becomes null.
                propertyValue = propertyValue is Guid ? propertyValue : null;
            }
            else if (property.Equals(TargetType.ClientAddress))
            {
                propertyValue = propertyValue is long ? Conversion.ConvertIPAddressToString((long) propertyValue) : null;
            }

            // Properties without a conversion branch are returned as read, which can include
            // DBNull.
            return propertyValue;
        }

        /// <summary>
        /// Determine the database type for the query output.
        /// If the Unix session id column is not null, the database type for the corresponding query is Unix.
        /// Otherwise, the database type is Windows and Unix.
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        private static AuditStoreDatabaseType GetDatabaseTypeFromOutput(Output output)
        {
            // USession.Id is checked first, so a row carrying both ids counts as Unix-only. A row
            // where both are DBNull keeps the combined default.
            AuditStoreDatabaseType databaseType = AuditStoreDatabaseType.WindowsAndUnix;
            if (!(output[USession.Id] is DBNull))
            {
                databaseType = AuditStoreDatabaseType.Unix;
            }
            else if (!(output[Session.SessionId] is DBNull))
            {
                databaseType = AuditStoreDatabaseType.WindowsAndUnix;
            }
            return databaseType;
        }

        /// <summary>
        /// Determine the database type for the given column
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private static AuditStoreDatabaseType GetDatabaseTypeFromColumnEnum(Enum column)
        {
            // Only the enum type matters here. Any type other than USession maps to the combined
            // schema.
            AuditStoreDatabaseType databaseType = AuditStoreDatabaseType.WindowsAndUnix;
            if (column.GetType() == typeof (USession))
            {
                databaseType = AuditStoreDatabaseType.Unix;
            }
            else if (column.GetType() == typeof (Session))
            {
                databaseType = AuditStoreDatabaseType.WindowsAndUnix;
            }
            return databaseType;
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns>name</returns>
        public override string ToString()
        {
            return Name;
        }

        public override bool IsSupportedType(AuditStoreDatabaseType auditStoreDatabaseType)
        {
            // Any other store type returns false.
            return auditStoreDatabaseType.Equals(AuditStoreDatabaseType.Unix) ||
                   auditStoreDatabaseType.Equals(AuditStoreDatabaseType.WindowsAndUnix);
        }

        /// <summary>
        /// MaxTimeTable stands for the subquery selecting the latest status time per session,
        /// it is to work around using of aggregate inside aggregate function
        /// </summary>
        [TableAttribute("MaxTimeTable", true)]
        private enum MaxTimeTable
        {
            /// <summary>
            /// SessionId serves the combined schema and Session_Id the Unix-only one. MaxTime
            /// matches the "AS MaxTime" alias written in the status subqueries.
            /// </summary>
            [ColumnAttribute(SqlDbType.UniqueIdentifier)] SessionId,
            [ColumnAttribute(SqlDbType.UniqueIdentifier)] Session_Id,
            [ColumnAttribute(SqlDbType.DateTime)] MaxTime
        }
    }
}
