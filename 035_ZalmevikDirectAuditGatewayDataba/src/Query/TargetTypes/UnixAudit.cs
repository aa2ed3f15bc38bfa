/*
 * Builds the SQL query that lists audited UNIX sessions from the Session, SessionDetail, Status
 * and SessionReviewer tables, and turns result columns back into typed property values.
 * GetSqlStatement first runs ProcessColumns on the selected columns, then adds per-group statistic
 * columns through AddStatisticalColumns, and finally adds joins, filters and ordering unless the
 * query is grouped by audit store. Two static dictionaries, filled once by the type initializer,
 * link each TargetType property to one table column in both directions. GetProperty and
 * GetPropertyValue read those maps. GetPropertyValue also shares a cached user name with the
 * UnixSession output so that a later Account lookup can fall back on it.
 */
using System;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlTypes;
using System.Globalization;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Collections.Generic;
using System.Data;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    /// <summary>
    /// Registers the class under key 2 and the string shown. The SQL filter below uses the same
    /// number for [Session].[SessionType].
    /// </summary>
    [TargetKey(2, "shellui")]
    public class UnixAudit : TargetType
    {

        /// <summary>
        /// Maps each TargetType property to the single column that holds its value;
        /// GetPropertyValue reads it.
        /// </summary>
        static readonly Dictionary<Property, Enum> PropertyToEnumMap;
        /// <summary>
        /// Reverse of PropertyToEnumMap, keyed by column; GetProperty reads it.
        /// </summary>
        static readonly Dictionary<Enum, Property> EnumToProperyMap;

        /// <summary>
        /// Fills both maps once per AppDomain. Because Dictionary.Add throws on a repeated key,
        /// listing a property or a column twice makes the type initializer fail, and every later
        /// use of UnixAudit then throws TypeInitializationException.
        /// </summary>
        static UnixAudit()
        {
            PropertyToEnumMap = new Dictionary<Property, Enum>();
            EnumToProperyMap = new Dictionary<Enum, Property>();

            AddWindowsAndUnixPropertyEnumMap(TargetType.User, Session.UserName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.Machine, Session.MachineName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.MachineAddress, Session.MachineAddress);
            AddWindowsAndUnixPropertyEnumMap(TargetType.AuditStore, Session.AuditStoreName);
            AddWindowsAndUnixPropertyEnumMap(TargetType.StartTime, Session.StartTime);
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
            AddWindowsAndUnixPropertyEnumMap(TargetType.Size, Session.Size);
            AddWindowsAndUnixPropertyEnumMap(TargetType.SessionId, Session.SessionId);
        }

        /// <summary>
        /// Adds the pair to both maps together so that the two dictionaries stay exact inverses of
        /// each other.
        /// </summary>
        private static void AddWindowsAndUnixPropertyEnumMap(Property property, Enum column)
        {
            PropertyToEnumMap.Add(property, column);
            EnumToProperyMap.Add(column, property);
        }

        /// <summary>
        ///     Gets available columns.
        /// </summary>
        protected internal override Enum[] AvailableFromColumns
        {
            // Builds a new array on each call, holding every Session enum value followed by five
            // columns from other tables. Callers may change the array without touching the class.
            get
            {
                List<Enum> dbColumns = new List<Enum>();
                foreach (Session dbColumn in Enum.GetValues(typeof(Session)))
                    dbColumns.Add(dbColumn);
                dbColumns.Add(SessionDetail.Comment);
                dbColumns.Add(Status.SessionId);
                dbColumns.Add(Status.State);
                dbColumns.Add(Status.Auditor);
                dbColumns.Add(Status.Time);
                dbColumns.Add(AuditStoreDatabase.Id);

                return dbColumns.ToArray();
            }
        }

        protected internal override string GetSqlStatement()
        {
            // Defaults displayTotalLogonTime to true, so a user-grouped query computes the real
            // logon-time subquery.
            return GetSqlStatement(true, null);
        }

        protected internal override string GetSqlStatement(string additionalWhereClause)
        {
            return GetSqlStatement(true, additionalWhereClause);
        }

        /// <summary>
        /// Order matters here. ProcessColumns sets m_validColumnCount and decides which columns
        /// become literal expressions before the statistic columns are appended after them.
        /// </summary>
        protected internal override string GetSqlStatement(bool displayTotalLogonTime, string additionalWhereClause)
        {
            Enum[] dbColumns = SelectedColumns;
            object[] columnList = ProcessColumns(dbColumns);
            string selectClause = AddStatisticalColumns(SqlHelper.List(columnList), displayTotalLogonTime);
            // For a grouped query a constant SessionType column is appended here. ProcessColumns
            // drops Session.SessionType in that case, so the column appears only once.
            if (GroupFactories.Count > 0)
            {
                selectClause = string.Format(CultureInfo.CurrentCulture, "{0},{1}",
                    selectClause, SqlHelper.Build(new object[]{
                        SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Unix),
                        "AS", string.Format("[{0}]", 
                            Session.SessionType.ToString())}));                                        
            }
            string sql = SqlHelper.Build("SELECT DISTINCT", selectClause);

            // When grouped by audit store, the statement is only SELECT DISTINCT over constant
            // expressions with no FROM clause. The NotReturnRowWhereClause, when present, can
            // suppress that single row.
            if (!IsQueryWithGroupByAuditStore)
            {
                string agentConnectedWhereClause = string.Empty;
                string joinClause = " FROM  [Session]  WITH (NOLOCK)  LEFT JOIN  [SessionDetail]  ON  [Session].[SessionId]  =  [SessionDetail].[SessionId]  LEFT JOIN  [Command]  ON  [Session].[SessionId]  =  [Command].[SessionId]  LEFT JOIN (SELECT    [Status].[SessionId] ,  [Status].[State] ,  [Status].[Auditor] ,  [Status].[Time]   FROM  [Status]  INNER JOIN  (SELECT   [Status].[SessionId]  , MAX(  [Status].[Time]  ) AS MaxTime FROM  [Status]  GROUP BY  [Status].[SessionId]  ) AS  [MaxTimeTable]  ON  [MaxTimeTable].[SessionId]  =  [Status].[SessionId]  AND  [MaxTimeTable].[MaxTime]  =  [Status].[Time]  ) AS  [Status]  ON  [Session].[SessionId]  =  [Status].[SessionId]  LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId ";
                // Keeps only type-2, non-duplicated sessions. An empty additionalWhereClause
                // becomes (1=1) so the chain of ANDs stays valid SQL.
                string whereClause = string.Format(" WHERE  [Session].[SessionType]  = 2 AND [Session].[IsDuplicated] = 0 AND  {0}  AND  {1}  AND  {2} ", AuditTrailsWhereClause, WhereClause, string.IsNullOrEmpty(additionalWhereClause) ? "(1=1)" : additionalWhereClause);
                // Without a sort clause no ORDER BY is emitted at all, and the clause otherwise
                // passes through FilterOrderByClause.
                string orderByClause = string.IsNullOrEmpty(OrderByClause) ? string.Empty : SqlHelper.Build("ORDER BY", FilterOrderByClause(OrderByClause));
                // May rewrite any of the three strings passed by reference. Whatever it leaves in
                // agentConnectedWhereClause is placed ahead of the SELECT in the final statement.
                this.AddAgentConnectedQuery(ref agentConnectedWhereClause, ref joinClause, ref whereClause);
                sql = SqlHelper.Build(agentConnectedWhereClause, sql, joinClause, whereClause, orderByClause);
            }
            else
                //DE5802B : Filter duplicated auditstore row for query "Report by Database"
                if (this.HasNotReturnRowWhereClause())
                    sql = SqlHelper.Build(sql, "WHERE", NotReturnRowWhereClause);

            return sql;
        }

        /// <summary>
        /// Adds no behaviour; the value comes unchanged from the base class.
        /// </summary>
        public override string WhereClause
        {
            get
            {
                return base.WhereClause;
            }
        }

        /// <summary>
        /// Forwards to AddStatisticalColumnsForMirage with the same arguments.
        /// </summary>
        private string AddStatisticalColumns(string selectClause, bool displayTotalLogonTime)
        {
            return AddStatisticalColumnsForMirage(selectClause, displayTotalLogonTime);
        }

        /// <summary>
        /// Appends a placeholder column for each statistic the current grouping reports. Most are
        /// the constant (SELECT 1); only TotalLogonTime can be a real subquery.
        /// </summary>
        private string AddStatisticalColumnsForMirage(string selectClause, bool displayTotalLogonTime)
        {
            Enum groupByColumn = GroupByColumn;
            StringBuilder sqlStatement = new StringBuilder();
            sqlStatement.Append(selectClause);
            // Uses the same joins as the main query but aliases Session as A and omits the Command
            // join and the IsDuplicated filter. It takes AuditTrailsWhereClause2 rather than
            // AuditTrailsWhereClause. This text reaches SQL only through GetTotalLogonTimeQuery.
            string commandStatement = String.Format(" FROM  [Session]  A  LEFT JOIN  [SessionDetail]  ON  A.[SessionId]  =  [SessionDetail].[SessionId]  LEFT JOIN (SELECT    [Status].[SessionId] ,  [Status].[State] ,  [Status].[Auditor] ,  [Status].[Time]   FROM  [Status]  INNER JOIN  (SELECT   [Status].[SessionId]  , MAX(  [Status].[Time]  ) AS MaxTime FROM  [Status]  GROUP BY  [Status].[SessionId]  ) AS  [MaxTimeTable]  ON  [MaxTimeTable].[SessionId]  =  [Status].[SessionId]  AND  [MaxTimeTable].[MaxTime]  =  [Status].[Time]  ) AS  [Status]  ON  A.[SessionId]  =  [Status].[SessionId]  LEFT OUTER JOIN SessionReviewer ON A.SessionId = SessionReviewer.SessionId  WHERE   A.[SessionType]  = 2  AND  {0}  AND  {1} ", 
                                                        SessionTableChangeToAliasA(AuditTrailsWhereClause2),
                                                        SessionTableChangeToAliasA(WhereClause));
            // A group-by column other than UserName, MachineName or StartTime adds no statistic
            // columns.
            if (groupByColumn != null)
            {
                if (groupByColumn.Equals(Session.UserName))
                {
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sqlStatement.Append(",");
                    // With displayTotalLogonTime false, a constant BIGINT 1 keeps the column name
                    // and type without running the logon-time subquery.
                    sqlStatement.Append(displayTotalLogonTime ? 
                        GetTotalLogonTimeQuery(commandStatement) 
                        : SqlHelper.Build("(SELECT CAST(1 AS BIGINT)) AS", GroupStatistic.TotalLogonTime.ToString())); 

                }
                else if (groupByColumn.Equals(Session.MachineName))
                {
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                }
                else if (groupByColumn.Equals(Session.StartTime))
                {
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                }
            }
            else
            {
                // With no group-by column, statistics are added only for the audit-store grouping,
                // matching the no-FROM statement that GetSqlStatement builds for it.
                if (this.IsQueryWithGroupByAuditStore)
                {
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                }
            }
            return sqlStatement.ToString();
        }

        /// <summary>
        /// Plain text replacement of every "[Session]", so "[Session].[UserName] = 'x'" becomes
        /// "A.[UserName] = 'x'". A null argument throws.
        /// </summary>
        private string SessionTableChangeToAliasA(string str)
        { 
            return str.Replace("[Session]", "A");
        }

        /// <summary>
        /// Turns each selected column into either a SQL expression string or the enum itself, which
        /// is left for SqlHelper.List to render. The else-if order decides which rule wins. Only
        /// columns that reach the final fallback, where ProcessColumnList declines them, are
        /// counted in m_validColumnCount, which is reset to zero here.
        /// </summary>
        private object[] ProcessColumns(Enum[] selectedColumns)
        {
            List<object> columnList = new List<object>();
            Enum groupByColumn = GroupByColumn;
            int selectColumnCount = selectedColumns.Length;
            m_validColumnCount = 0;
            foreach (Enum dbColumn in selectedColumns)
            {
                // Compared by enum name rather than by value, so a column of any enum type named
                // AuditStoreId takes this branch.
                if (dbColumn.ToString().Equals(USession.AuditStoreId.ToString()))
                {
                    columnList.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]",
                        ((USession.AuditStoreId).ToString()))));
                }
                else if (dbColumn.Equals(AuditStore.Id))
                {
                    columnList.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]",
                        (AuditStore.Id).ToString())));
                }
                else if (dbColumn.ToString().Equals(USession.AuditStoreName.ToString()))
                {
                    // Emits the audit store name as a quoted literal with single quotes doubled,
                    // so a'b becomes 'a''b'. A null name formats as empty text, giving '' AS
                    // [AuditStoreName].
                    columnList.Add(SqlHelper.Build(string.Format("'{0}' AS [{1}]", AuditStoreName == null ? null : AuditStoreName.Replace("'", "''"), (USession.AuditStoreName).ToString())));
                }
                else if (dbColumn.ToString().Equals(USession.AuditDatabaseId.ToString()))
                {
                    columnList.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]",
                        (USession.AuditDatabaseId).ToString())));
                }
                else if (dbColumn.Equals(AuditStoreDatabase.Id))
                {
                    columnList.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]",
                        (AuditStoreDatabase.Id).ToString())));
                }
                else if (dbColumn.Equals(USession.IsHeadRecord))
                {
                    // Every row is reported as a head record; the column is a constant, not read
                    // from the table.
                    columnList.Add(SqlHelper.Build(@"CAST(1 AS bit) AS",
                        string.Format("[{0}]", Session.IsHeadRecord.ToString())));
                }
                else if (dbColumn.Equals(USession.AgentSid))
                {
                    columnList.Add(SqlHelper.Build(@"CAST(NULL AS varbinary) AS",
                        string.Format("[{0}]", Session.AgentSid.ToString())));
                }
                else if (dbColumn.Equals(USession.SessionType))
                {
                    columnList.Add(SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Unix), "AS", string.Format("[{0}]",
                        Session.SessionType.ToString())));
                }
                else if (groupByColumn != null && groupByColumn.Equals(USession.StartTime) && selectColumnCount == 1 && dbColumn.Equals(USession.StartTime))
                {
                    columnList.Add(SqlHelper.Build(@"DATEADD(day, DATEDIFF(day,0,", USession.StartTime, "), 0) AS", string.Format("[{0}]",
                        USession.StartTime.ToString())));
                }
                else if (groupByColumn != null && groupByColumn.Equals(Session.StartTime) && selectColumnCount == 1 && dbColumn.Equals(Session.StartTime))
                {
                    columnList.Add(SqlHelper.Build(@" DATEADD(day, DATEDIFF(day,0,  [Session].[StartTime]  ), 0) AS ", string.Format("[{0}]",
                        Session.StartTime.ToString())));
                }
                else if (Array.Exists<string>(Enum.GetNames(typeof(GroupStatistic)), dbColumn.ToString().Equals))
                {
                    continue;
                }
                else if (dbColumn.Equals(USession.AgentConnected) && GroupFactories.Count == 0)
                {
                    columnList.Add(SqlHelper.Build(@"CAST(1 AS bit) AS",
                        string.Format("[{0}]", Session.AgentConnected.ToString())));
                }
                else if (dbColumn.Equals(USession.VideoAvailable)|| dbColumn.Equals(Session.VideoAvailable))
                {
                    // Checked per row against RawData. The subquery refers to Session.SessionId,
                    // so it needs the Session table in the outer FROM.
                    columnList.Add(@"VideoAvailable = CAST (CASE WHEN EXISTS( SELECT 1 FROM RawData WHERE SessionId = Session.SessionId) THEN 1 ELSE 0 END AS BIT)");
                }
                else if (dbColumn.Equals(Session.SessionType) && GroupFactories.Count > 0)
                {
                    continue;
                }
                else if (!ProcessColumnList(columnList, dbColumn))
                {
                    m_validColumnCount++;
                    columnList.Add(dbColumn);
                }
            }
            return columnList.ToArray();
        }

        /// <summary>
        ///     Converts an ORDER BY clause from the original value to a value that executes
        ///     correctly against the database.
        /// </summary>
        /// <param name="str">
        ///     The original ORDER BY clause.
        /// </param>
        /// <returns>
        ///     The ORDER BY clause that should be executed against the database.
        /// </returns>
        private string FilterOrderByClause(string str)
        {
            // Returns the clause unchanged unless the query is grouped by StartTime.
            string orderByClause = str;
            
            //For date group
            Enum groupByColumn = GroupByColumn;
            if (groupByColumn != null && groupByColumn.Equals(USession.StartTime))
            {
                // Case-insensitive search for the rendered StartTime column name. When found, the
                // whole clause is replaced, and any other sort keys in it are dropped.
                int pos = str.IndexOf(SqlHelper.Build(USession.StartTime), StringComparison.InvariantCultureIgnoreCase);
                if (pos > -1)
                    orderByClause = string.Format("[{0}] {1}", ((USession.StartTime)).ToString(), IsAscending ? "ASC" : "DESC");
            }

            return orderByClause;
        }

        /// <summary>
        ///     Gets the name of the query.
        /// </summary>
        public override string Name
        {
            get
            {
                return "UNIX session";
            }
        }

        ///  <summary>
        ///      Gets the list of possible columns for query result
        ///  </summary>
         protected internal override Enum[] DbColumns
         {
             get
             {
                 return AvailableFromColumns;
             }
         }


        /// <summary>
        ///     The column by which the query result should be sorted by default.
        /// </summary>
        protected internal override Enum SortColumn
        {
            get { return USession.StartTime; }
        }

        /// <summary>
        ///     Gets whether the records in the result set should be sorted in ascending
        ///     order by default.
        /// </summary>
        protected internal override bool IsAscending
        {
            get { return false; }
        }

        /// <summary>
        ///     Creates an instance of the query output with a given output from the execution
        ///     of the SPROC for the current query.
        /// </summary>
        /// <param name="queryOutput">
        ///     The output from the execution of the SPROC.
        /// </param>
        /// <returns>
        ///     An instance of the query output whose values correspond to the result of the
        ///     stores procedure execution.
        /// </returns>
        public override Output Parse(Output queryOutput)
        {
            // Wraps the raw output in a UnixSession linked to this query, which GetPropertyValue
            // later recognises by type.
            return UnixSession.CreateInstance(this, queryOutput);
        }

        #region ICloneable Members

        /// <summary>
        ///     Creates a cloned object of the current instance.
        /// </summary>
        /// <returns>
        ///     A new object that shares the same property values as the current instance.
        /// </returns>
        public override object Clone()
        {
            // Builds a bare instance and lets the base class copy shared state. UnixAudit keeps no
            // instance fields of its own apart from what the base holds.
            UnixAudit clonedAudit = new UnixAudit();
            CloneBaseMembersTo(clonedAudit);

            return clonedAudit;
        }

        #endregion

        /// <summary>
        ///  Gets the Property that represents the specified column.
        /// </summary>
        /// <param name="column">
        ///  The column to map to a <see cref="Property"/>.
        /// </param>
        /// <returns>
        ///  The <see cref="Property"/> representing the specified column, if such a 
        ///  mapping exists; otherwise, null.
        /// </returns>
        public override Property GetProperty(Enum column)
        {
            // Dereferences column, so a null argument throws.
            Type columnTye = column.GetType();

            Property property = null;

            // Only Session and USession columns are looked up. Columns of other enum types return
            // null even when the map contains them, such as Status.State or SessionDetail.Comment.
            if (columnTye == typeof(USession) || columnTye == typeof(Session))
            {
                EnumToProperyMap.TryGetValue(column, out property);
            }

            return property;
        }


        /// <summary>
        ///     Gets the value of a given property from the database query output.
        /// </summary>
        /// <param name="output">
        ///     The database query output.
        /// </param>
        /// <param name="property">
        ///     The property whose value is returned.
        /// </param>
        /// <returns>
        ///     The value of the property.
        /// </returns>
        public override object GetPropertyValue(Output output, Property property)
        {
            // An unmapped property leaves val null, and the conversions below then give their
            // default for it. A null property throws in TryGetValue.
            object val = null;
            Enum column;
            if (PropertyToEnumMap.TryGetValue(property, out column))
                val = output[column];
            UnixSession session = output as UnixSession;

            //For unix session, the unixname is null, so there is an error when deleting unix session
            //So add to deal with this problem specially for unix session
            //if unix session name is empty, use UserNameCache or display value
            //See the getter OperateTarget
            if (property.Equals(TargetType.User) && session != null)
            {
                session.UserNameCache = val as string;
            }

            if (property.Equals(TargetType.Account))
            {
                string accountVal = val as string;
                // An empty, null or DBNull account is replaced by the cached user name, or failing
                // that by the User display value.
                if (string.IsNullOrEmpty(accountVal) && session != null)
                {
                    val = !string.IsNullOrEmpty(session.UserNameCache) ? session.UserNameCache :
                            session.GetDisplayValue(TargetType.User);
                }
            }

            // Each branch below normalises one raw column. A value of an unexpected type,
            // including DBNull, becomes null or a default instead of raising an error.
            if (property.Equals(TargetType.MachineAddress))
                val = val is long ? Zalmevik.DirectAudit.Common.Conversion.ConvertIPAddressToString((long)val) : null;

            else if (property.Equals(TargetType.StartTime))
				val = val is DateTime ? DateTime.SpecifyKind((DateTime)val, DateTimeKind.Utc) : null;
             
            else if (property.Equals(TargetType.ReviewStatus))
                val = Convert.ChangeType(val == DBNull.Value ? SessionStatus.None : val, Enum.GetUnderlyingType(typeof(SessionStatus)));
            else if (property.Equals(TargetType.EndTime))
                val = val is DateTime ? DateTime.SpecifyKind((DateTime)val, DateTimeKind.Utc) : null;
            else if (property.Equals(TargetType.State))
                val = val == DBNull.Value ? -1 : val;                
            else if (property.Equals(TargetType.StatusModifyTime))
				val = val is DateTime ? DateTime.SpecifyKind((DateTime)val, DateTimeKind.Utc) : null;
			else if (property.Equals(TargetType.IsADUser))
				val = val is bool ? (bool)val : false;
			else if (property.Equals(TargetType.IsHeadRecord))
				val = val is bool ? (bool)val : false;
			else if (property.Equals(TargetType.Zone))
				val = val is System.Guid ? val : null;
            else if (property.Equals(TargetType.ClientAddress))
                val = val is long ? Zalmevik.DirectAudit.Common.Conversion.ConvertIPAddressToString((long)val) : null;

            return val;        
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Mirrors the columns of the derived table aliased [MaxTimeTable] in the SQL joins, which
        /// holds the latest Status time per session.
        /// </summary>
        [Table("MaxTimeTable", true)]
        private enum MaxTimeTable
        {
            [Column(SqlDbType.UniqueIdentifier)]
            SessionId,
            [Column(SqlDbType.UniqueIdentifier)]
            Session_Id,
            [Column(SqlDbType.DateTime)]
            MaxTime,
        }
    }
}
