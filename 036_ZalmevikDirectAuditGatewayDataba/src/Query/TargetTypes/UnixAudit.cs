using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    /// <summary>
    /// Provide all user-available columns for UNIX audit trail query.
    /// </summary>
    [TargetKey(2, "shellui")]
    public class UnixAudit : TargetType
    {
        /// <summary>
        /// Map each property to its corresponding enum column
        /// </summary>
        private static readonly Dictionary<Property, Enum> PropertyToEnumMap = new Dictionary<Property, Enum>();
        /// <summary>
        /// Map each enum column to its corresponding property
        /// </summary>
        private static readonly Dictionary<Enum, Property> EnumToProperyMap = new Dictionary<Enum, Property>();

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        static UnixAudit()
        {
            //initialize the map relationship between properties and all available columns.
            AddWindowsAndUnixPropertyEnumMap(TargetType.User, Session.UserName);
            // Order here does not matter, but every property that GetPropertyValue converts must
            // be mapped, or its value stays null.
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

        #endregion

        /// <summary>
        /// Add map relationship between property and Unix/Windows audit trail column enum.
        /// </summary>
        /// <param name="property">property</param>
        /// <param name="column">Unix audit trail column enum</param>
        private static void AddWindowsAndUnixPropertyEnumMap(Property property, Enum column)
        {
            // Dictionary.Add throws on a duplicate key, so each property and each column may be
            // registered only once. A repeat in the static constructor makes the whole type fail
            // to initialise.
            PropertyToEnumMap.Add(property, column);
            // The reverse map has to stay one-to-one with the forward map. GetProperty and
            // GetPropertyValue rely on a round trip through the two.
            EnumToProperyMap.Add(column, property);
        }

        #region Protected members

        /// <summary>
        /// All columns from which can select to construct a user-defined report for UNIX.
        /// </summary>
        protected internal override Enum[] AvailableFromColumns
        {
            get
            {
                List<Enum> tempList = new List<Enum>();

                //Add user session columns into this list.
                foreach (Session s in (Session[])Enum.GetValues(typeof(Session)))
                {
                    tempList.Add(s);
                }
                //Add columns from other tables.
                tempList.Add(SessionDetail.Comment);
                tempList.Add(Status.SessionId);
                tempList.Add(Status.State);
                tempList.Add(Status.Auditor);
                tempList.Add(Status.Time);
                tempList.Add(AuditStoreDatabase.Id);

                return tempList.ToArray();
            }
        }

        protected internal override string GetSqlStatement()
        {
            return GetSqlStatement(true, null);
        }

        protected internal override string GetSqlStatement(string additionalWhereClause)
        {
            return GetSqlStatement(true, additionalWhereClause);
        }

        protected internal override string GetSqlStatement(bool displayTotalLogonTime, string additionalWhereClause)
        {
            object[] columns = ProcessColumns(SelectedColumns);

            string selectClause = AddStatisticalColumns(SqlHelper.List(columns), displayTotalLogonTime);
            // if session is grouped, session type column should be ignored.
            if (GroupFactories.Count > 0)
            {
                // In grouped queries the SessionType column is skipped in ProcessColumns, so a
                // constant UNIX type is appended here so every row still carries it.
                selectClause = string.Format(CultureInfo.CurrentCulture, "{0},{1}",
                    selectClause, SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Unix), "AS", string.Format("[{0}]", Session.SessionType.ToString())));
            }
            string sqlStatement =
                SqlHelper.Build("SELECT DISTINCT", selectClause);
            // When grouped by audit store, the statement gets no FROM; it selects only constants
            // and the store columns.
            if (!IsQueryWithGroupByAuditStore)
            {
                string hintClause = string.Empty;

                // The Status subquery joins each session to the Status rows whose Time equals that
                // session's MAX(Time), so only the latest review state is joined.
                string fromClause =
                    @" FROM " + SqlHelper.WrapTable("Session") + @" WITH (NOLOCK) "
                    + @" LEFT JOIN " + SqlHelper.WrapTable("SessionDetail") + @" ON "
                    + SqlHelper.WrapColumn("Session", "SessionId") + @" = "
                    + SqlHelper.WrapColumn("SessionDetail", "SessionId")
                    + @" LEFT JOIN " + SqlHelper.WrapTable("Command") + @" ON "
                    + SqlHelper.WrapColumn("Session", "SessionId") + @" = "
                    + SqlHelper.WrapColumn("Command", "SessionId")
                    + @" LEFT JOIN (SELECT " 
                    + SqlHelper.WrapColumn("Status", "SessionId") + @", " 
                    + SqlHelper.WrapColumn("Status", "State") + @", " 
                    + SqlHelper.WrapColumn("Status", "Auditor") + @", " 
                    + SqlHelper.WrapColumn("Status", "Time") + @"  FROM "
                    + SqlHelper.WrapTable("Status") + @" INNER JOIN "
                    + @" (SELECT " + SqlHelper.WrapColumn("Status", "SessionId") + @" , MAX("
                    + SqlHelper.WrapColumn("Status", "Time") + @") AS MaxTime FROM "
                    + SqlHelper.WrapTable("Status") + @" GROUP BY "
                    + SqlHelper.WrapColumn("Status", "SessionId") + @") AS "
                    + SqlHelper.WrapTable("MaxTimeTable") + @" ON "
                    + SqlHelper.WrapColumn("MaxTimeTable", "SessionId") + @" = "
                    + SqlHelper.WrapColumn("Status", "SessionId") + @" AND "
                    + SqlHelper.WrapColumn("MaxTimeTable", "MaxTime") + @" = "
                    + SqlHelper.WrapColumn("Status", "Time")
                    + @") AS " + SqlHelper.WrapTable("Status") + @" ON "
                    + SqlHelper.WrapColumn("Session", "SessionId") + @" = "
                    + SqlHelper.WrapColumn("Status", "SessionId")
                    + @" LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId ";
                // SessionType 2 restricts rows to the same key given in TargetKey, and
                // IsDuplicated = 0 leaves out duplicated sessions. An empty extra clause becomes
                // (1=1) so the AND chain stays valid SQL.
                string whereClause =
                    string.Format(
                    @" WHERE {0} = 2 AND [Session].[IsDuplicated] = 0 AND {1} AND {2} AND {3} ",
                    SqlHelper.WrapColumn("Session", "SessionType"),
                    AuditTrailsWhereClause,
                    WhereClause,
                    string.IsNullOrEmpty(additionalWhereClause) ? "(1=1)" : additionalWhereClause);
                // Without an OrderByClause no ORDER BY is emitted at all.
                string orderbyClause =
                    string.IsNullOrEmpty(OrderByClause) ? string.Empty : (SqlHelper.Build("ORDER BY",
                    FilterOrderByClause(OrderByClause)));

                // This may rewrite the hint, FROM and WHERE parts, so it must run after they are
                // built and before they are joined.
                AddAgentConnectedQuery(ref hintClause, ref fromClause, ref whereClause);

                sqlStatement =
                    SqlHelper.Build(
                    hintClause,
                    sqlStatement,
                    fromClause,
                    whereClause,
                    orderbyClause);
            }
            else if (HasNotReturnRowWhereClause())
            {
                //If the whereclause for filtering out unneeded audit store databases is constructed, 
                //append "WHERE 1 =2" to the end of whole SELECT statement so that the whole database search for unneed
                //audit store can be skipped.
                sqlStatement =
                                SqlHelper.Build(
                                sqlStatement, "WHERE", NotReturnRowWhereClause);
            }
            return sqlStatement;
        }

        public override string WhereClause
        {
            get
            {
                return base.WhereClause;
            }
        }

        /// <summary>
        /// Adding statistical columns to the whole sql query string.
        /// </summary>
        /// <param name="selectClause">indicate the select clause to start</param>
        /// <param name="displayTotalLogonTime">Indicating whether to display "Total Logon Time" or simply display "1".</param>
        /// <returns>The whole sql query string after adding statistical columns</returns>
        private string AddStatisticalColumns(string selectClause, bool displayTotalLogonTime)
        {
            return AddStatisticalColumnsForMirage(selectClause, displayTotalLogonTime);
        }

        /// <summary>
        /// Adding statistical columns when using Mirage query mode.
        /// </summary>
        /// <param name="selectClause">indicate the select clause to start</param>
        /// <param name="displayTotalLogonTime">Indicating whether to display "Total Logon Time" or simply display "1".</param>
        /// <returns>The whole sql query string after adding statistical columns</returns>
        private string AddStatisticalColumnsForMirage(string selectClause, bool displayTotalLogonTime)
        {
            Enum groupby = GroupByColumn;
            StringBuilder sb = new StringBuilder();
            sb.Append(selectClause);

            // {0} and {1} are filled with the audit trail and user filters after "[Session]" is
            // rewritten to alias A, so they bind to this inner FROM.
            string tableAndWhereClauseBase =
                string.Format(
                    @" FROM " + SqlHelper.WrapTable("Session") + @"  A "
                    + @" LEFT JOIN " + SqlHelper.WrapTable("SessionDetail") + @" ON "
                    + SqlHelper.WrapColumn("A", "SessionId") + @" = "
                    + SqlHelper.WrapColumn("SessionDetail", "SessionId")
                    + @" LEFT JOIN (SELECT "
                    + SqlHelper.WrapColumn("Status", "SessionId") + @", "
                    + SqlHelper.WrapColumn("Status", "State") + @", "
                    + SqlHelper.WrapColumn("Status", "Auditor") + @", "
                    + SqlHelper.WrapColumn("Status", "Time") + @"  FROM "
                    + SqlHelper.WrapTable("Status") + @" INNER JOIN "
                    + @" (SELECT " + SqlHelper.WrapColumn("Status", "SessionId") + @" , MAX("
                    + SqlHelper.WrapColumn("Status", "Time") + @") AS MaxTime FROM "
                    + SqlHelper.WrapTable("Status") + @" GROUP BY "
                    + SqlHelper.WrapColumn("Status", "SessionId") + @") AS "
                    + SqlHelper.WrapTable("MaxTimeTable") + @" ON "
                    + SqlHelper.WrapColumn("MaxTimeTable", "SessionId") + @" = "
                    + SqlHelper.WrapColumn("Status", "SessionId") + @" AND "
                    + SqlHelper.WrapColumn("MaxTimeTable", "MaxTime") + @" = "
                    + SqlHelper.WrapColumn("Status", "Time")
                    + @") AS " + SqlHelper.WrapTable("Status") + @" ON "
                    + SqlHelper.WrapColumn("A", "SessionId") + @" = "
                    + SqlHelper.WrapColumn("Status", "SessionId")
                    + @" LEFT OUTER JOIN SessionReviewer ON A.SessionId = SessionReviewer.SessionId "
                    + @" WHERE "
                    + @" A.[SessionType]" + @" = 2 " + @" AND "
                    + @" {0} " + @" AND "
                    + @" {1} ",
                    SessionTableChangeToAliasA(AuditTrailsWhereClause2),
                    SessionTableChangeToAliasA(WhereClause));

            // Each group shape fixes certain statistics to 1, because within such a group that
            // count cannot exceed one.
            if (groupby != null)
            {
                // if groupby is UserName, Statistic "Total Users" will be 1.
                if (groupby.Equals(Session.UserName))
                {
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sb.Append(",");
                    // When total logon time is not wanted, 1 is cast to BIGINT so the column keeps
                    // the same type as the computed total.
                    sb.Append(displayTotalLogonTime ? GetTotalLogonTimeQuery(tableAndWhereClauseBase) : SqlHelper.Build(@"(SELECT CAST(1 AS BIGINT)) AS", GroupStatistic.TotalLogonTime.ToString()));
                    return sb.ToString(); ;
                }

                // if groupby is MachineName, Statistic "Total Machines" will be 1.
                if (groupby.Equals(Session.MachineName))
                {
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                    return sb.ToString();
                }

                //If groupby is Start Time, Sessions, Users, Machines will all be 1
                if (groupby.Equals(Session.StartTime))
                {
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                    return sb.ToString();
                }
            }
            else
            {

                // The audit store grouped query has no FROM, so all three statistics are constant
                // 1.
                if (IsQueryWithGroupByAuditStore)
                {
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sb.Append(",");
                    sb.Append(SqlHelper.Build(@"(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                    return sb.ToString();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Use the definition of {0} and {1} which is exactly what base.WhereClause/this.WhereClause returns.
        /// Replace the sessiontable with A if and only if TargetType hasn't changed yet.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string SessionTableChangeToAliasA(string str)
        {
            // This is a plain text replace: "[Session].[StartTime]" becomes "A.[StartTime]".
            // "[SessionDetail]" is untouched because its bracket does not close after "Session".
            return str.Replace("[Session]", "A");
        }

        /// <summary>
        /// Manipulation the input array of columns. 
        /// Those cells which are represent by columns in "GroupStatistic" enumeration should be escaped during constructs of sql statement string.
        /// </summary>
        /// <param name="selectedColumns">original selected columns by users</param>
        /// <returns>packed column objects for constructing the sql statement string</returns>
        private object[] ProcessColumns(Enum[] selectedColumns)
        {
            List<object> tempList = new List<object>();
            Enum groupby = GroupByColumn;
            int selectedColumnsLength = selectedColumns.Length;

            //Only columns that can be displayed shall be counted toward m_validColumnCount
            m_validColumnCount = 0;
            // Columns arrive as members of different enum types that can share a name. Enum.Equals
            // returns false across types, so some branches compare names as strings to catch both.
            foreach (Enum col in selectedColumns)
            {
                // must use string compare here, or else column AuditDatabaseId won't be distinguished.
                if (col.ToString().Equals(USession.AuditStoreId.ToString()))
                {
                    tempList.Add(SqlHelper.Build(
                        AuditStoreId,
                        "AS",
                        string.Format(@"[{0}]",
                        USession.AuditStoreId.ToString())
                        ));
                }
                else if (col.Equals(Tables.AuditStore.Id))
                {
                    tempList.Add(SqlHelper.Build(
                        AuditStoreId,
                        "AS",
                        string.Format(@"[{0}]",
                        Tables.AuditStore.Id.ToString())
                        ));
                }
                else if (col.ToString().Equals(USession.AuditStoreName.ToString()))
                {
                    tempList.Add(SqlHelper.Build(
                        string.Format("'{0}' AS [{1}]", (AuditStoreName ?? string.Empty).Replace("'", "''"), USession.AuditStoreName.ToString())
                        ));
                }
                else if (col.ToString().Equals(USession.AuditDatabaseId.ToString()))
                {
                    tempList.Add(SqlHelper.Build(
                        AuditStoreDatabaseId,
                        "AS",
                        string.Format(@"[{0}]",
                        USession.AuditDatabaseId.ToString())
                        ));
                }
                else if (col.Equals(AuditStoreDatabase.Id))
                {
                    tempList.Add(SqlHelper.Build(
                        AuditStoreDatabaseId,
                        "AS",
                        string.Format(@"[{0}]",
                        AuditStoreDatabase.Id.ToString())
                        ));
                }
                else if (col.Equals(USession.IsHeadRecord))
                {
                    // Each row returned here is reported as a head record.
                    tempList.Add(SqlHelper.Build(
                        "CAST(1 AS bit) AS",
                        string.Format(@"[{0}]",
                        Session.IsHeadRecord.ToString())
                        ));
                }
                else if (col.Equals(USession.AgentSid))
                {
                    // No agent SID is returned for UNIX sessions; a typed NULL keeps the column
                    // shape.
                    tempList.Add(SqlHelper.Build(
                        "CAST(NULL AS varbinary) AS",
                        string.Format(@"[{0}]",
                        Session.AgentSid.ToString())
                        ));
                }
                else if (col.Equals(USession.SessionType))
                {
                    tempList.Add(SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Unix),
                        "AS",
                        string.Format(@"[{0}]",
                        Session.SessionType.ToString())
                        ));
                }
                else if (groupby != null && groupby.Equals(USession.StartTime) && selectedColumnsLength == 1 && col.Equals(USession.StartTime))
                {
                    tempList.Add(SqlHelper.Build(
                        "DATEADD(day, DATEDIFF(day,0,",
                        USession.StartTime, "), 0) AS",
                        string.Format(@"[{0}]", USession.StartTime.ToString())
                        ));
                }
                else if (groupby != null && groupby.Equals(Session.StartTime) && selectedColumnsLength == 1 && col.Equals(Session.StartTime))
                {
                    tempList.Add(SqlHelper.Build(
                        " DATEADD(day, DATEDIFF(day,0, ",
                        SqlHelper.WrapColumn("Session", "StartTime"),
                        " ), 0) AS ",
                        string.Format(@"[{0}]", Session.StartTime.ToString())
                        ));
                }
                else
                {
                    // GroupStatistic columns are not physical columns. AddStatisticalColumns
                    // produces them, so they are dropped here to avoid selecting them twice.
                    if (Array.Exists<string>(Enum.GetNames(typeof(GroupStatistic)), col.ToString().Equals))
                        continue;
                    // Outside grouping, AgentConnected is always reported as true.
                    if (col.Equals(USession.AgentConnected) && GroupFactories.Count == 0)
                    {
                        tempList.Add(SqlHelper.Build(
                                            "CAST(1 AS bit) AS",
                                            string.Format(@"[{0}]",
                                            Session.AgentConnected.ToString())
                                            ));
                    }
                    else if (col.Equals(USession.VideoAvailable) || col.Equals(Session.VideoAvailable))
                    {
                        // A session counts as having video exactly when at least one RawData row
                        // exists for it.
                        tempList.Add(@"VideoAvailable = CAST (CASE WHEN EXISTS( SELECT 1 FROM RawData WHERE SessionId = Session.SessionId) THEN 1 ELSE 0 END AS BIT)");
                    }
                    else if (col.Equals(Session.SessionType) && GroupFactories.Count > 0)
                    {
                        // it's a always type column, ignore it in grouped scenario.
                        continue;
                    }
                    else
                    {
                        // Process the special session columns within the "ProcessColumnList" function in the upper class TargetType. 
                        if (!ProcessColumnList(tempList, col))
                        {
                            m_validColumnCount++;
                            tempList.Add(col);
                        }
                    }
                }
            }
            return tempList.ToArray();
        }

        // Convert order by column from Query::Tables::UAudit::Session to UnixAudit::Session because they are incompatible
        private string FilterOrderByClause(string str)
        {
            string orderby = str;
            Enum groupby = GroupByColumn;
            // When grouped by StartTime, the select list holds the day-truncated expression
            // aliased [StartTime]. Ordering is rewritten to that alias so it sorts by the same
            // value, using IsAscending, which is DESC here.
            if (groupby != null && groupby.Equals(USession.StartTime) && str.IndexOf(SqlHelper.Build(USession.StartTime), System.StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                orderby = string.Format("[{0}] {1}", USession.StartTime.ToString(),
                    IsAscending ? "ASC" : "DESC");

            }

            return orderby;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Name of current targe type.
        /// </summary>
        public override string Name
        {
            get { return "UNIX session"; }
        }

        /// <summary>
        /// Physical columns from DB for Unix which is visible to the user. 
        /// </summary>
        protected internal override Enum[] DbColumns
        {
            get
            {
                return AvailableFromColumns;
            }
        }

        /// <summary>
        /// Column based on which we sort the audit trail.
        /// This value will be used for paging, export and a bunch of cases.
        /// </summary>
        protected internal override Enum SortColumn
        {
            // StartTime is the default sort and paging key; with IsAscending false, the newest
            // sessions come first.
            get { return USession.StartTime; }
        }

        /// <summary>
        /// The default order by method for this type
        /// This value will be used for paging, export and a bunch of cases.
        /// 
        /// False means DESC order
        /// True means ASC order
        /// </summary>
        protected internal override bool IsAscending
        {
            get { return false; } // false == DESC
        }

        #region Query Database Methods

        /// <summary>
        /// Obtain sensible information from each row of query output.
        /// </summary>
        /// <param name="queryOutput">A row of query output.</param>
        /// <returns>An object containing audit trail data.</returns>
        public override Output Parse(QueryRun.Output queryOutput)
        {
            return UnixSession.CreateInstance(this, queryOutput);
        }

        public override object Clone()
        {
            // Only the base members are copied; this class has no instance state of its own.
            UnixAudit unixAudit = new UnixAudit();
            this.CloneBaseMembersTo(unixAudit);
            return unixAudit;
        }

        public override Property GetProperty(Enum column)
        {
            Type columnType = column.GetType();
            Property property = null;

            // only select column types from UnixSession.USession and Session will return valid propery values
            if (columnType == typeof(USession) || columnType == typeof(Session))
            {
                // TryGetValue leaves property null for unmapped columns, and any other enum type
                // also yields null.
                EnumToProperyMap.TryGetValue(column, out property);
            }
            return property;
        }

        public override object GetPropertyValue(Output output, Property property)
        {
            object propertyValue = null;
            Enum column;
            // An unmapped property leaves the value null; the conversions below then turn that
            // into their defaults.
            if (PropertyToEnumMap.TryGetValue(property, out column))
            {
                propertyValue = output[column];
            }

            // make sure we cache UnixSession.UserName for Account
            UnixSession unixSession = output as UnixSession;
            // The user name is cached so a later Account lookup on the same row can fall back to
            // it.
            if (property.Equals(TargetType.User) && unixSession != null)
            {
                unixSession.UserNameCache = propertyValue as string;
            }

            // convert Account to user name if Account from db is empty(old version audit trail)
            if (property.Equals(TargetType.Account))
            {
                string unixNameFromDb = propertyValue as string;
                if (string.IsNullOrEmpty(unixNameFromDb) && unixSession != null)
                {
                    // An empty Account falls back to the cached user name, or else to the
                    // displayed user value.
                    propertyValue = !string.IsNullOrEmpty(unixSession.UserNameCache) ? unixSession.UserNameCache : unixSession.GetDisplayValue(TargetType.User);
                }
            }

            if (property.Equals(TargetType.MachineAddress))
            {
                // Only a long is turned into an address string; DBNull or any other type becomes
                // null.
                propertyValue = propertyValue is long ? Conversion.ConvertIPAddressToString((long)propertyValue) : null;
            }
            else if (property.Equals(TargetType.StartTime))
            {
                // Times are marked as UTC without shifting the clock value; a missing time becomes
                // null.
                propertyValue = propertyValue is DateTime ? DateTime.SpecifyKind((DateTime)propertyValue, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(TargetType.ReviewStatus))
            {
                // A missing review state counts as SessionStatus.None. The result is returned as
                // the enum's underlying integer type, not as the enum.
                propertyValue = Convert.ChangeType(propertyValue == DBNull.Value ? SessionStatus.None : propertyValue, Enum.GetUnderlyingType(typeof(SessionStatus)));
            }
            else if (property.Equals(TargetType.EndTime))
            {
                propertyValue = propertyValue is DateTime ? DateTime.SpecifyKind((DateTime)propertyValue, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(TargetType.State))
            {
                // A missing session state is reported as -1.
                propertyValue = propertyValue == DBNull.Value ? -1 : propertyValue;
            }
            else if (property.Equals(TargetType.StatusModifyTime))
            {
                propertyValue = propertyValue is DateTime ? DateTime.SpecifyKind((DateTime)propertyValue, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(TargetType.IsADUser))
            {
                // Any non-bool value, including DBNull, reads as false.
                propertyValue = propertyValue is bool ? (bool)propertyValue : false;
            }
            else if (property.Equals(TargetType.IsHeadRecord))
            {
                propertyValue = propertyValue is bool ? (bool)propertyValue : false;
            }
            else if (property.Equals(TargetType.Zone))
            {
                // Only a Guid zone is kept; anything else becomes null.
                propertyValue = propertyValue is Guid ? propertyValue : null;
            }
            else if (property.Equals(TargetType.ClientAddress))
            {                
                propertyValue = propertyValue is long ? Conversion.ConvertIPAddressToString((long)propertyValue) : null;
            }
            return propertyValue;
        }

        /// <summary>
        /// Converts this instance to a System.String representation.
        /// </summary>
        /// <returns>Returns a system.String representation of this instance.</returns>
        public override string ToString()
        {
            return this.Name;
        }

        #endregion


        #endregion

        /// <summary>
        /// Latest status time of each session.
        /// </summary>
        [Table("MaxTimeTable", true)]
        private enum MaxTimeTable
        {
            /// <summary>
            /// The enum describes the MaxTimeTable derived table aliased in the status join.
            /// </summary>
            [Column(SqlDbType.UniqueIdentifier)]
            SessionId = 0,
            [Column(SqlDbType.UniqueIdentifier)]
            Session_Id = 1,
            [Column(SqlDbType.DateTime)]
            MaxTime = 2,
        }
    }
}
