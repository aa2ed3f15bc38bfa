/*
 * Describes the Windows session target type. It builds the SQL for a query and turns raw result
 * values into property values. GetSqlStatement asks ProcessColumns for the select list and
 * AddStatisticalColumns for per-group count subqueries. Unless the query groups by audit store, it
 * then adds a FROM that joins Session to WashSession, SessionDetail, WashEvent and each session's
 * latest Status row, a WHERE limited to Windows sessions, and an optional ORDER BY.
 * GetPropertyValue normalises each raw value. It keeps the last User value in a field so that a
 * later Account read of an empty account can fall back to it.
 */
using System.Collections.Generic;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;
using System.Globalization;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    [TargetKey(1, "wingui")]
    public class WindowsAudit : TargetType
    {
        /// <summary>
        /// Holds the User value from the most recent GetPropertyValue call. Account reads use it
        /// only if User was read first for the same row; otherwise they get the previous row's user
        /// or the initial empty string.
        /// </summary>
        private string m_userNameSave = string.Empty;

        /// <summary>
        /// Binds each Windows-specific property to the Session column that supplies its value.
        /// </summary>
        public WindowsAudit()
        {
            AddProperty(IsADUser, Tables.Session.IsAdUser);
            AddProperty(ADUser, Tables.Session.AdUserSid);
            AddProperty(Zone, Tables.Session.Zone);
            AddProperty(ClientAddress, Tables.Session.ClientAddress);
            AddProperty(MachinePrincipal, Tables.Session.MachinePrincipal);
            AddProperty(IsHeadRecord, Tables.Session.IsHeadRecord);
            AddProperty(AgentConnected, Tables.Session.AgentConnected);
            AddProperty(VideoAvailable, Tables.Session.VideoAvailable);
        }

        /// <summary>
        /// Built fresh on every get: every Session and WashSession member, then
        /// SessionDetail.Comment, four Status columns and AuditStoreDatabase.Id. DbColumns returns
        /// this same list.
        /// </summary>
        protected internal override Enum[] AvailableFromColumns
        {
            get  
            {
                var availableColumns = new List<Enum>();
                foreach (Session column in Enum.GetValues(typeof(Session)))
                {
                    availableColumns.Add(column);
                }
                foreach (WashSession column in Enum.GetValues(typeof(WashSession)))
                {
                    availableColumns.Add(column);
                }
                availableColumns.Add(SessionDetail.Comment);
                availableColumns.Add(Tables.Status.SessionId);
                availableColumns.Add(Tables.Status.State);
                availableColumns.Add(Tables.Status.Auditor);
                availableColumns.Add(Tables.Status.Time);
                availableColumns.Add(AuditStoreDatabase.Id);
                return availableColumns.ToArray();
            }

        }

        protected internal override string GetSqlStatement()
        {
            var selectedColumns = SelectedColumns;
            var columns = ProcessColumns(selectedColumns);
            // Statistic subqueries follow the ordinary columns in the select list.
            var selectClause = AddStatisticalColumns(SqlHelper.List(columns));
            // With group factories, ProcessColumns drops SessionType, so a constant TinyInt
            // Windows value is added here under the [SessionType] name.
            if (GroupFactories.Count > 0)
                selectClause = string.Format(CultureInfo.CurrentCulture, "{0},{1}", selectClause,
                    SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Tables.Session.SessionType)));
            var sql = SqlHelper.Build("SELECT DISTINCT", selectClause);
            // When grouping by audit store, the statement gets no outer FROM; its values come only
            // from the self-contained subqueries AddStatisticalColumns added, plus constants.
            if (!IsQueryWithGroupByAuditStore)
            {
                var execPrefix = string.Empty;
                var selectSql = sql;
                // The nested derived table keeps only the Status rows whose Time equals that
                // session's MAX(Time), so each session joins its latest status. Two rows that
                // share the latest Time both match.
                var fromClause = SqlHelper.Build(
                    "FROM", typeof(Session), "INNER JOIN ", typeof(WashSession), "ON", Tables.Session.SessionId,
                    "=", Tables.WashSession.SessionId,
                    "LEFT JOIN", typeof(SessionDetail), "ON", Tables.Session.SessionId, "=", Tables.SessionDetail.SessionId,
                    "LEFT JOIN", typeof(WashEvent), "ON", Tables.Session.SessionId, "=", Tables.WashEvent.SessionId,
                    "LEFT JOIN (SELECT ", SqlHelper.List(Tables.Status.SessionId, Tables.Status.State,
                    Tables.Status.Auditor, Tables.Status.Time), "FROM", typeof(Tables.Status),
                    "INNER JOIN (SELECT ", Tables.Status.SessionId, ", MAX(",
                    Tables.Status.Time, ") AS MaxTime FROM", typeof(Tables.Status),
                    "GROUP BY", Tables.Status.SessionId, ") AS", typeof(MaxTimeTable), "ON", MaxTimeTable.SessionId,
                    "=", Tables.Status.SessionId, "AND", MaxTimeTable.MaxTime, "=",
                    Tables.Status.Time, ") AS", typeof(Tables.Status), "ON", Tables.Session.SessionId, "=", Tables.Status.SessionId);
                // The session type filter is fixed; AuditTrailsWhereClause and WhereClause are
                // ANDed after it.
                var fromStatus = SqlHelper.Build("WHERE", Tables.Session.SessionType, "=", SessionType.Windows,
                    "AND", AuditTrailsWhereClause, "AND", WhereClause);
                var sortClause = string.IsNullOrEmpty(OrderByClause) ? string.Empty :
                    SqlHelper.Build("ORDER BY", FilterOrderByClause(OrderByClause));
                // Both helpers receive the prefix, FROM and WHERE by reference and may rewrite
                // them, so they run after those parts are built and before the final assembly.
                AddAgentConnectedQuery(ref execPrefix, ref fromClause, ref  fromStatus);
                AddVideoAvailableQuery(ref execPrefix, ref fromClause, ref fromStatus);
                // The exec prefix, if any was set, goes before SELECT.
                sql = SqlHelper.Build(execPrefix, selectSql, fromClause, fromStatus, sortClause);
            }
            else if (HasNotReturnRowWhereClause())
                sql = SqlHelper.Build(sql, "WHERE", NotReturnRowWhereClause);
            return sql;
        }

        /// <summary>
        /// Each statistic is a correlated subquery. Inside it Session is aliased A, through the "A"
        /// in the FROM, Adot-wrapped columns and SessionTableChangeToAliasA on the WHERE text. An
        /// unaliased Session column in the comparison therefore binds to the outer query's row. For
        /// example, TotalSessions for a user counts the distinct A session ids whose user name
        /// equals the outer row's user name.
        /// </summary>
        private string AddStatisticalColumns(string selectClause)
        {
            var groupByColumn = GroupByColumn;
            var resultSql = new StringBuilder();
            resultSql.Append(selectClause);
            string fromStatus = SqlHelper.Build(
                                    "FROM", typeof(Session), "A", "INNER JOIN ", typeof(WashSession), "ON", Adot(Tables.Session.SessionId),
                                        "=", Tables.WashSession.SessionId,
                                        "LEFT JOIN", typeof(SessionDetail), "ON", Adot(Tables.Session.SessionId), "=", Tables.SessionDetail.SessionId,
                                        "LEFT JOIN", typeof(WashEvent), "ON", Adot(Tables.Session.SessionId), "=", Tables.WashEvent.SessionId, 
                                        "LEFT JOIN (SELECT ", SqlHelper.List(Tables.Status.SessionId, Tables.Status.State,
                                        Tables.Status.Auditor, Tables.Status.Time), "FROM", typeof(Tables.Status),
                                        "INNER JOIN (SELECT ", Tables.Status.SessionId, ", MAX(",
                                        Tables.Status.Time, ") AS MaxTime FROM", typeof(Tables.Status),
                                        "GROUP BY", Tables.Status.SessionId, ") AS", typeof(MaxTimeTable), "ON", MaxTimeTable.SessionId,
                                        "=", Tables.Status.SessionId, "AND", MaxTimeTable.MaxTime, "=",
                                        Tables.Status.Time, ") AS", typeof(Tables.Status), "ON", Adot(Tables.Session.SessionId), "=", Tables.Status.SessionId,
                                    "WHERE",
                                    SessionTableChangeToAliasA(SqlHelper.Build(Tables.Session.SessionType, "=", SessionType.Windows)), "AND",
                                    SessionTableChangeToAliasA(AuditTrailsWhereClause2), "AND",
                                    SessionTableChangeToAliasA(WhereClause));
            // Statistics depend on the group column. UserName adds sessions, machines and total
            // logon time; MachineName adds sessions and users; StartTime adds sessions, machines
            // and users per day. Any other group column adds none.
            if (groupByColumn != null)
            {
                if (groupByColumn.Equals(Session.UserName))
                {
                    resultSql.Append(",");
                    resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.SessionId), ")",
                        fromStatus, "AND", Adot(Tables.Session.UserName), "=", Tables.Session.UserName, ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalSessions)));

                    resultSql.Append(",");
                    resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.MachineName), ")",
                        fromStatus, "AND", Adot(Tables.Session.UserName), "=", Tables.Session.UserName, ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalMachines)));
                    resultSql.Append(",");
                    resultSql.Append(GetTotalLogonTimeQuery(fromStatus));
                }
                else if (groupByColumn.Equals(Session.MachineName))
                {
                    resultSql.Append(",");
                    resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.SessionId), ")",
                        fromStatus, "AND", Adot(Tables.Session.MachineName), "=", Tables.Session.MachineName, ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalSessions)));

                    resultSql.Append(",");
                    resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.UserName), ")",
                        fromStatus, "AND", Adot(Tables.Session.MachineName), "=", Tables.Session.MachineName, ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalUsers)));
                }
                else if (groupByColumn.Equals(Session.StartTime))
                {
                    resultSql.Append(",");
                    // DATEADD(day, DATEDIFF(day,0,x),0) truncates x to midnight, and adding 86399
                    // seconds reaches 23:59:59. An outer start at 14:30 therefore counts sessions
                    // from 00:00:00 to 23:59:59 of that day.
                    resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.SessionId), ")",
                        fromStatus, "AND", Adot(Tables.Session.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,",
                    Tables.Session.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,",
                    Tables.Session.StartTime, "), 0))",
                        ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalSessions)));

                    resultSql.Append(",");
                    resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.MachineName), ")",
                        fromStatus, "AND", Adot(Tables.Session.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,",
                    Tables.Session.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,",
                    Tables.Session.StartTime, "), 0))",
                        ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalMachines)));

                    resultSql.Append(",");
                    resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.UserName), ")",
                        fromStatus, "AND", Adot(Tables.Session.StartTime), "BETWEEN DATEADD(day, DATEDIFF(day,0,",
                    Tables.Session.StartTime, "), 0) AND DATEADD(ss,86399,DATEADD(day, DATEDIFF(day,0,",
                    Tables.Session.StartTime, "), 0))", ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalUsers)));
                }
            }
            else if (IsQueryWithGroupByAuditStore)
            {
                resultSql.Append(",");
                resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.SessionId), ")",
                        fromStatus, ") AS",
                        Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalSessions)));
                resultSql.Append(",");
                resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.MachineName), ")",
                    fromStatus, ") AS",
                    Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalMachines)));
                resultSql.Append(",");
                resultSql.Append(SqlHelper.Build("(SELECT COUNT(DISTINCT", Adot(Tables.Session.UserName), ")",
                    fromStatus, ") AS",
                    Enum.GetName(typeof(GroupStatistic), GroupStatistic.TotalUsers)));
            }
            return resultSql.ToString();
        }

        /// <summary>
        /// Plain text replacement: every occurrence of the built Session table text becomes "A".
        /// </summary>
        private string SessionTableChangeToAliasA(string str)
        {
            return str.Replace(SqlHelper.Build(typeof(Session)).Trim(), "A");
        }

        /// <summary>
        /// Maps each selected column to a select-list item. Audit store and database ids become the
        /// AuditStoreId or AuditStoreDatabaseId value under the column's name, and the store name
        /// becomes a literal. m_validColumnCount is reset, then counts only columns added unchanged
        /// at the end.
        /// </summary>
        private object[] ProcessColumns(Enum[] selectedColumns)
        {
            var columns = new List<object>();
            var groupByColumn = GroupByColumn;
            var totalColulmns = selectedColumns.Length;
            m_validColumnCount = 0;
            foreach (var selectedColumn in selectedColumns)
            {
                // Matched by member name, so a member of another column enum with the same name
                // also takes this branch.
                if (selectedColumn.ToString().Equals(Tables.Session.AuditStoreId.ToString()))
                {
                    columns.Add(SqlHelper.Build(AuditStoreId, "AS", 
                        string.Format("[{0}]", Tables.Session.AuditStoreId.ToString())));
                }
                else if (selectedColumn.Equals(AuditStore.Id))
                {
                    columns.Add(SqlHelper.Build(AuditStoreId, "AS", 
                        string.Format("[{0}]", AuditStore.Id.ToString())));
                }
                else if (selectedColumn.Equals(Tables.Session.AuditStoreName))
                {
                    // Single quotes are doubled inside the literal, and a null name becomes ''.
                    // For example a'b is written 'a''b'.
                    columns.Add(SqlHelper.Build(
                        string.Format("'{0}' AS [{1}]", (AuditStoreName ?? string.Empty).Replace("'", "''"), Tables.Session.AuditStoreName.ToString())));
                }
                else if (selectedColumn.ToString().Equals(Tables.Session.AuditDatabaseId.ToString()))
                {
                    columns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", 
                        string.Format("[{0}]", Tables.Session.AuditDatabaseId.ToString())));
                }
                else if (selectedColumn.Equals(AuditStoreDatabase.Id))
                {
                    columns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", 
                        string.Format("[{0}]", AuditStoreDatabase.Id.ToString())));
                }
                else if (groupByColumn != null && groupByColumn.Equals(Tables.Session.StartTime)
                    && totalColulmns == 1 && selectedColumn.Equals(Tables.Session.StartTime))
                {
                    columns.Add(SqlHelper.Build("DATEADD(day, DATEDIFF(day,0,", Tables.Session.StartTime, "), 0) AS",
                        string.Format("[{0}]", Tables.Session.StartTime.ToString())));
                }
                else if (selectedColumn.Equals(Tables.Session.VideoAvailable))
                {
                    columns.Add(SqlHelper.Build(VideoAvailableStatus.VideoAvailable));
                }
                else if (!Array.Exists(Enum.GetNames(typeof(GroupStatistic)), selectedColumn.ToString().Equals))
                {
                    // SessionType is skipped under group factories, because GetSqlStatement
                    // appends a constant for it.
                    if (!(selectedColumn.Equals(Tables.Session.SessionType) && GroupFactories.Count > 0))
                    {
                        // When ProcessColumnList returns false, the raw column is added here and
                        // counted as valid.
                        if (!ProcessColumnList(columns, selectedColumn))
                        {
                            m_validColumnCount++;
                            columns.Add(selectedColumn);
                        }
                    }
                }
            }
            return columns.ToArray();
        }

        /// <summary>
        /// When grouping by StartTime and the clause mentions StartTime in any case, the whole
        /// clause is replaced by [StartTime], the day-truncated alias from ProcessColumns. Any
        /// other sort terms are dropped. In this class IsAscending is false, so the result is DESC.
        /// </summary>
        private string FilterOrderByClause(string str)
        {
            var orderSql = str;
            var groupByColumn = GroupByColumn;
            if (groupByColumn != null && groupByColumn.Equals(Tables.Session.StartTime)
                 && str.IndexOf(SqlHelper.Build(Tables.Session.StartTime),
                     StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                orderSql = string.Format("[{0}] {1}", Tables.Session.StartTime.ToString(),
                    IsAscending ? "ASC" : "DESC");
            }
            return orderSql;
        }

        public override bool IsSupportedType(AuditStoreDatabaseType auditStoreDatabaseType)
        {
            // Only WindowsAndUnix audit store databases are supported.
            return auditStoreDatabaseType.Equals(AuditStoreDatabaseType.WindowsAndUnix);
        }

        public override string Name { get { return "Windows session"; } }

        protected internal override Enum[] DbColumns { get { return AvailableFromColumns; } }

        /// <summary>
        /// With IsAscending false, the default order is newest start time first.
        /// </summary>
        protected internal override Enum SortColumn { get { return Tables.Session.StartTime; } }

        protected internal override bool IsAscending { get { return false; } }

        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            // Each result row is wrapped as a WindowsSession tied to this target type.
            return WindowsSession.CreateInstance(this, queryOutput);
        }

        public override object Clone()
        {
            // Only base members are copied, so the clone starts with an empty saved user name.
            var tmpWinAudit = new WindowsAudit();
            CloneBaseMembersTo(tmpWinAudit);
            return tmpWinAudit;
        }

        public override object GetPropertyValue(TargetType.Output output, Property property)
        {
            // The base value is post-processed by property. A property not matched below is
            // returned unchanged.
            var result = base.GetPropertyValue(output, property);
            if (property.Equals(User))
            {
                // A DBNull user is read as null.
                m_userNameSave = result as string;
            }

            if (property.Equals(Account))
            {
                // A DBNull account is read as null.
                var tmpAccount = result as string;
                // A null or empty account falls back to the saved user name, which is null if that
                // User value was DBNull.
                if (string.IsNullOrEmpty(tmpAccount))
                {
                    result = m_userNameSave;
                }
            }

            if (property.Equals(MachineAddress))
            {
                // The address is stored as a long and turned into text; any other value, DBNull
                // included, gives null.
                result = result is long ? Conversion.ConvertIPAddressToString((long)result) : null;
            }
            else if (property.Equals(StartTime))
            {
                // Marks the value as UTC without shifting the clock time.
                result = result is DateTime ? (object)DateTime.SpecifyKind((DateTime)result, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(ReviewStatus))
            {
                // DBNull becomes SessionStatus.None; the status is then returned as its underlying
                // numeric type, not as the enum.
                result = Convert.ChangeType(result == DBNull.Value ? SessionStatus.None : result, Enum.GetUnderlyingType(typeof(SessionStatus)));
            }
            else if (property.Equals(EndTime))
            {
                result = result is DateTime ? (object)DateTime.SpecifyKind((DateTime)result, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(State))
            {
                // DBNull state is reported as -1.
                result = result == DBNull.Value ? -1 : result;
            }
            else if (property.Equals(StatusModifyTime))
            {
                result = result is DateTime ? (object)DateTime.SpecifyKind((DateTime)result, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(IsADUser))
            {
                // DBNull or any non-bool value reads as false.
                result = result is bool ? (bool)result : false;
            }
            else if (property.Equals(IsHeadRecord))
            {
                result = result is bool ? (bool)result : false;
            }
            else if (property.Equals(Zone))
            {
                // Anything but a Guid, DBNull included, becomes null.
                result = result is Guid ? result : null;
            }
            else if (property.Equals(ClientAddress))
            {
                result = result is long ? Conversion.ConvertIPAddressToString((long)result) : null;
            }
            return result;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Describes the derived table in the FROM clauses, which holds one latest status time per
        /// session. Its column members give SessionId and MaxTime their SQL types.
        /// </summary>
        [TableAttribute("MaxTimeTable", true)]
        enum MaxTimeTable
        {
            [ColumnAttribute(SqlDbType.UniqueIdentifier)]
            SessionId,
            [ColumnAttribute(SqlDbType.DateTime)]
            MaxTime
        }

    }
}
