/*
 * Defines the Windows session target type, registered under the key "wingui". It lists the columns
 * a query may read and builds a T-SQL SELECT over Session joined with WashSession, SessionDetail,
 * WashEvent, the latest Status row of each session and SessionReviewer. It also converts raw
 * column values for display. GetSqlStatement maps the selected columns through ProcessColumns and
 * appends group statistic columns through AddStatisticalColumns. Unless the query is grouped by
 * audit store, it then adds FROM, WHERE and ORDER BY text and lets AddAgentConnectedQuery change
 * those pieces. Parse wraps each result row in a WindowsSession, and GetPropertyValue shares the
 * user name between the User and Account lookups through that session's UserNameCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
	[TargetKey(SessionType.Windows, "wingui")]
    public class WindowsAudit : TargetType
    {
		#region ctor
		/// <summary>
		/// Each AddProperty pairs a property with the Session column it reads. GetPropertyValue
		/// later converts several of these raw values, such as IsADUser, Zone and ClientAddress.
		/// </summary>
		public WindowsAudit()
		{
            //Access and account need custom mapping
            AddProperty(IsADUser, Session.IsAdUser);
            AddProperty(ADUser, Session.AdUserSid);
            AddProperty(Zone, Session.Zone);
            AddProperty(ClientAddress, Session.ClientAddress);
            AddProperty(MachinePrincipal, Session.MachinePrincipal);
            AddProperty(IsHeadRecord, Session.IsHeadRecord);
            AddProperty(AgentConnected, Session.AgentConnected);
            AddProperty(VideoAvailable, Session.VideoAvailable);
        }
		#endregion

        #region enum
        /// <summary>
        /// Describes the [MaxTimeTable] derived table that the SQL text below builds: one row per
        /// session holding the latest Status time of that session.
        /// </summary>
        [Table("MaxTimeTable", true)]
        private enum MaxTimeTable
        {
            [Column(SqlDbType.UniqueIdentifier)]
            SessionId,
            [Column(SqlDbType.DateTime)]
            MaxTime
        }
        #endregion

		#region Abstract members implementation
		protected internal override Enum[] AvailableFromColumns
		{
			get
			{
                // A new array is built on each access, and DbColumns returns this same list. It
                // holds every Session and WashSession value, but only the named SessionDetail,
                // Status and AuditStoreDatabase columns.
                List<Enum> enums = new List<Enum>();
                #region Session

                Session[] sessions = (Session[])Enum.GetValues(typeof(Session));
                foreach (Session session in sessions)
                {
                    enums.Add(session);
                }

                #endregion

                #region WashSession
                WashSession[] wingSessions = (WashSession[])Enum.GetValues(typeof(WashSession));
                foreach (WashSession wingSession in wingSessions)
                {
                    enums.Add(wingSession);
                }

				#endregion

				#region SessionDetail
				enums.Add(SessionDetail.Comment);
                #endregion

                #region Status
                enums.Add(Status.SessionId);
                enums.Add(Status.State);
                enums.Add(Status.Auditor);
                enums.Add(Status.Time);
                #endregion

                #region AuditStoreId
                enums.Add(AuditStoreDatabase.Id);
                #endregion

                return enums.ToArray();
			}
		}

        protected internal override string GetSqlStatement()
        {
            // Both short overloads default displayTotalLogonTime to true, so a UserName grouping
            // computes the real total logon time.
            return GetSqlStatement(true, null);
        }

        protected internal override string GetSqlStatement(string additionalWhereClause)
        {
            return GetSqlStatement(true, additionalWhereClause);
        }

	    protected internal override string GetSqlStatement(bool displayTotalLogonTime, string additionalWhereClause)
		{
            Enum[] columns = SelectedColumns;
            // ProcessColumns also resets m_validColumnCount, so it must run before anything reads
            // that count for this statement.
            object[] mappedColumns = ProcessColumns(columns);
            string selectColumns = AddStatisticalColumns(SqlHelper.List(mappedColumns), displayTotalLogonTime);

            // With group factories present, a constant Windows SessionType cast to TINYINT is
            // added as [SessionType]. ProcessColumns skips the real Session.SessionType in this
            // case, so the column name is not repeated.
            if (GroupFactories.Count > 0)
            {
                selectColumns = string.Format(CultureInfo.CurrentCulture, "{0},{1}", selectColumns,
                    SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Session.SessionType.ToString())));
            }

            // This bare SELECT has no FROM clause. It is the result only when
            // IsQueryWithGroupByAuditStore is true, optionally with NotReturnRowWhereClause
            // appended.
            string sql = SqlHelper.Build("SELECT DISTINCT", selectColumns);

            if (!IsQueryWithGroupByAuditStore)
            {
                // Starts empty and goes in front of the SELECT; AddAgentConnectedQuery may fill
                // it.
                string columnPara = string.Empty;
                string from = SqlHelper.Build("SELECT DISTINCT", selectColumns);
                // The Status subquery joins each Status row to its session's MAX(Time), which
                // keeps only the latest status per session. The LEFT JOIN keeps sessions that have
                // no status at all. If two Status rows share the latest time, both match, and
                // DISTINCT only removes rows that are fully identical.
                string join =
                    " FROM " + " [Session] " +
                    " WITH (NOLOCK) " + " INNER JOIN " +
                    " [WashSession] " + " ON " +
                    " [Session].[SessionId] " + " = " +
                    " [WashSession].[SessionId] " + " LEFT JOIN " +
                    " [SessionDetail] " + " ON " +
                    " [Session].[SessionId] " + " = " +
                    " [SessionDetail].[SessionId] " + " LEFT JOIN " +
                    " [WashEvent] " + " ON " +
                    " [Session].[SessionId] " + " = " +
                    " [WashEvent].[SessionId] " +
                    " LEFT JOIN " +
                        "(SELECT   " +
                            "[Status].[SessionId] ," +
                            "[Status].[State] ," +
                            "[Status].[Auditor] ," +
                            "[Status].[Time]  " +
                        " FROM" +
                            " [Status]" +
                        " INNER JOIN " +
                            "(SELECT  " +
                                " [Status].[SessionId] " +
                                ", MAX( " +
                                " [Status].[Time] " +
                                " ) AS MaxTime" +
                            " FROM" +
                                " [Status]" +
                            " GROUP BY" +
                                " [Status].[SessionId] " +
                            " ) AS " +
                            " [MaxTimeTable] " +
                        " ON" +
                        " [MaxTimeTable].[SessionId]" +
                        " =" +
                        " [Status].[SessionId]" +
                        " AND " +
                        " [MaxTimeTable].[MaxTime]" +
                        " =" +
                        " [Status].[Time]" +
                        " ) AS " +
                        " [Status] " +
                        " ON" +
                        " [Session].[SessionId]" +
                        " =" +
                        " [Status].[SessionId]"
                        + " LEFT OUTER JOIN SessionReviewer  ON Session.SessionId = SessionReviewer.SessionId ";
                // Filters to SessionType 1 and rows that are not duplicates, then applies the
                // audit trail and user filters. An empty additional clause becomes (1=1), so the
                // AND chain stays valid SQL.
                string where = string.Format(
                    " WHERE " + " [Session].[SessionType] " + " =" + " 1 " +
                    " AND [Session].[IsDuplicated] = 0 " +
                    " AND {0} " +
                    " AND " + " {1} " + " AND {2} ", AuditTrailsWhereClause, WhereClause,
                    string.IsNullOrEmpty(additionalWhereClause) ? "(1=1)" : additionalWhereClause);
                // No ORDER BY is emitted when OrderByClause is empty. Otherwise
                // FilterOrderByClause may replace the clause with one that sorts on the
                // day-truncated StartTime alias.
                string orderBy = string.IsNullOrEmpty(OrderByClause) ? string.Empty : SqlHelper.Build("ORDER BY", FilterOrderByClause(OrderByClause));

                // Passed by ref so the agent-connected logic can rewrite the prefix, the joins or
                // the filter. It has to run after the three pieces are built and before they are
                // joined into the final text.
                AddAgentConnectedQuery(ref columnPara, ref join, ref where);
                sql = SqlHelper.Build(columnPara, from, join, where, orderBy);
            }
            else if (HasNotReturnRowWhereClause())
            {
                // Only applies to the audit-store grouping path, where sql still lacks a FROM
                // clause.
                sql = SqlHelper.Build(sql, "WHERE", NotReturnRowWhereClause);
            }
			return sql;
		}

	    /// <summary>
	    /// Appends a constant "(SELECT 1) AS name" column for each statistic the current grouping
	    /// needs. The aliased FROM text is built on every call, but only the UserName grouping with
	    /// displayTotalLogonTime passes it on, to GetTotalLogonTimeQuery.
	    /// </summary>
	    private string AddStatisticalColumns(string selectClause, bool displayTotalLogonTime)
		{
            Enum group = GroupByColumn;
		    StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append(selectClause);

            // Session is aliased as A here, so the two filter strings are rewritten through
            // SessionTableChangeToAliasA to refer to A instead of [Session].
            string from = string.Format(" FROM " + " [Session] " + " A " +
                " INNER JOIN " +
                " [WashSession] " + " ON " +
                " A.[SessionId] " + " = " +
                " [WashSession].[SessionId] " + " LEFT JOIN " +
                " [SessionDetail] " + " ON " +
                " A.[SessionId] " + " = " +
                " [SessionDetail].[SessionId] " + " LEFT JOIN " +
                " [WashEvent] " + " ON " +
                " A.[SessionId] " + " = " +
                " [WashEvent].[SessionId] " +
                " LEFT JOIN " +
                    "(SELECT   " +
                        "[Status].[SessionId] ," +
                        "[Status].[State] ," +
                        "[Status].[Auditor] ," +
                        "[Status].[Time]  " +
                    " FROM" +
                        " [Status]" +
                    " INNER JOIN " +
                        "(SELECT  " +
                            " [Status].[SessionId] " +
                            ", MAX( " +
                            " [Status].[Time] " +
                            " ) AS MaxTime" +
                        " FROM" +
                            " [Status]" +
                        " GROUP BY" +
                            " [Status].[SessionId] " +
                        " ) AS " +
                        " [MaxTimeTable] " +
                    " ON" +
                    " [MaxTimeTable].[SessionId]" +
                    " =" +
                    " [Status].[SessionId]" +
                    " AND " +
                    " [MaxTimeTable].[MaxTime]" +
                    " =" +
                    " [Status].[Time]" +
                    " ) AS " +
                    " [Status] " +
                    " ON" +
                    " A.[SessionId]" +
                    " =" +
                    " [Status].[SessionId]"
                    + " LEFT OUTER JOIN SessionReviewer  ON A.SessionId = SessionReviewer.SessionId "
                            + " WHERE " + " A.[SessionType] " + " =" + " 1 " +
                            " AND " + " {0} " + " AND " + " {1} ",
                            SessionTableChangeToAliasA(AuditTrailsWhereClause2), SessionTableChangeToAliasA(
                                WhereClause));


            // UserName grouping adds sessions, machines and logon time. MachineName adds sessions
            // and users, and StartTime adds sessions, machines and users. Any other group column
            // adds nothing.
            if (group != null)
            {
                if (group.Equals(Session.UserName))
                {
                    sqlBuilder.Append(",");
                    sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalSessions)));
                    sqlBuilder.Append(",");
                    sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalMachines)));
                    sqlBuilder.Append(",");
                    // When the total is not wanted, a BIGINT constant still supplies the
                    // TotalLogonTime column, so the column list stays the same.
                    sqlBuilder.Append(displayTotalLogonTime ? GetTotalLogonTimeQuery(from) : SqlHelper.Build("(SELECT CAST(1 AS BIGINT)) AS", string.Format("{0}", GroupStatistic.TotalLogonTime)));
                }
                else if (group.Equals(Session.MachineName))
                {
                    sqlBuilder.Append(",");
                    sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalSessions)));
                    sqlBuilder.Append(",");
                    sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalUsers)));
                }
                else if (group.Equals(Session.StartTime))
                {
                    sqlBuilder.Append(",");
                    sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalSessions)));
                    sqlBuilder.Append(",");
                    sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalMachines)));
                    sqlBuilder.Append(",");
                    sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalUsers)));
                }
            }
            else if (IsQueryWithGroupByAuditStore)
		    {
                sqlBuilder.Append(",");
                sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalSessions)));
                sqlBuilder.Append(",");
                sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalMachines)));
                sqlBuilder.Append(",");
                sqlBuilder.Append(SqlHelper.Build("(SELECT 1) AS ", String.Format("{0}", GroupStatistic.TotalUsers)));
		    }

		    return sqlBuilder.ToString();
		}

        /// <summary>
        /// Replaces every occurrence, including any inside string literals; for example
        /// "[Session].[UserName] = 'x'" becomes "A.[UserName] = 'x'". A null argument throws
        /// NullReferenceException.
        /// </summary>
        private string SessionTableChangeToAliasA(string str)
        {
            return str.Replace("[Session]", "A");
        }

        private object[] ProcessColumns(Enum[] selectedColumns)
        {
            List<object> mappedColumns = new List<object>();
            Enum group = GroupByColumn;
            int length = selectedColumns.Length;
            // The count only includes columns passed through unchanged at the end of the loop;
            // every special-cased column is left out.
            m_validColumnCount = 0;

            foreach (Enum selectedColumn in selectedColumns)
            {
                // Compared by name rather than by enum value, so a member called AuditStoreId in
                // any enum takes this branch. The AuditDatabaseId check below works the same way.
                if (selectedColumn.ToString().Equals(Session.AuditStoreId.ToString()))
                {
                    mappedColumns.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString())));
                    continue;
                }
                if(selectedColumn.Equals(AuditStore.Id))
                {
                    mappedColumns.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", AuditStore.Id.ToString())));
                    continue;
                }
                if (selectedColumn.Equals(Session.AuditStoreName))
                {
                    // Emitted as a string literal with quotes doubled, so a'b becomes 'a''b', and
                    // a null name becomes ''.
                    mappedColumns.Add(SqlHelper.Build(string.Format("'{0}' AS [{1}]", (AuditStoreName ?? string.Empty).Replace("'", "''"), Session.AuditStoreName.ToString())));
                    continue;
                }
                if (selectedColumn.ToString().Equals(Session.AuditDatabaseId.ToString()))
                {
                    mappedColumns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]", Session.AuditDatabaseId.ToString())));
                    continue;
                }
                if (selectedColumn.Equals(AuditStoreDatabase.Id))
                {
                    mappedColumns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]", AuditStoreDatabase.Id.ToString())));
                    continue;
                }
                // Only when grouping by StartTime with StartTime as the sole selected column. The
                // time is cut back to midnight, so a 14:30 start groups under 00:00 of the same
                // day.
                if (group != null && group.Equals(Session.StartTime) && length == 1 &&
                    selectedColumn.Equals(Session.StartTime))
                {
                    mappedColumns.Add(SqlHelper.Build(" DATEADD(day, DATEDIFF(day,0,", " [Session].[StartTime] ", " ), 0) AS ", string.Format("[{0}]", Session.StartTime.ToString())));
                    continue;
                }
                if (selectedColumn.Equals(Session.VideoAvailable))
                {
                    // Computed as 1 when any WashData row exists for the session and 0 otherwise,
                    // instead of reading the stored column.
                    mappedColumns.Add("VideoAvailable = CAST (CASE WHEN EXISTS( SELECT 1 FROM WashData WHERE SessionId = Session.SessionId) THEN 1 ELSE 0 END AS BIT)");
                    continue;
                }
                // Group statistic names are dropped here because AddStatisticalColumns appends
                // them with their own values.
                if (Array.Exists(Enum.GetNames(typeof(GroupStatistic)), selectedColumn.ToString().Equals))
                {
                    continue;
                }
				if (selectedColumn.Equals(Session.SessionType) && GroupFactories.Count > 0)
				{
					continue;
				}
                // When ProcessColumnList returns false, the raw enum is added and counted as a
                // valid column.
                if (!ProcessColumnList(mappedColumns, selectedColumn))
                {
                    m_validColumnCount += 1;
                    mappedColumns.Add(selectedColumn);
                }
            }
            return mappedColumns.ToArray();
        }
		
        private string FilterOrderByClause(string str)
        {
            string result = str;

            Enum group = GroupByColumn;
            // The match is case-insensitive but needs the spaces around " [Session].[StartTime] ".
            // When it matches, the whole clause is replaced, so any other sort keys in it are
            // dropped.
            if (group != null &&
                group.Equals(Session.StartTime) &&
                str.IndexOf(" [Session].[StartTime] ", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                // IsAscending is always false in this class, so the result here is always
                // "[StartTime] DESC".
                result = string.Format("[{0}] {1}", Session.StartTime.ToString(), IsAscending ? "ASC" : "DESC");
            }

            return result;
        }

        #region TargetType Members

        public override string Name
        {
            get { return "Windows session"; }
        }

        protected internal override Enum[] DbColumns
        {
            get { return AvailableFromColumns; }
        }

        /// <summary>
        /// Together with IsAscending, the default order is newest start time first.
        /// </summary>
        protected internal override Enum SortColumn
        {
            get
            {
                return Session.StartTime;
            }
        }

        protected internal override bool IsAscending
        {
            get
            {
                return false;
            }
        }
        public override Output Parse(QueryRun.Output queryOutput)
        {
            // Each result row becomes one WindowsSession that keeps this factory as its
            // OutputFactory.
            return WindowsSession.CreateInstance(this, queryOutput);
        }

        public override object Clone()
        {
            // The new instance's constructor registers the property mappings again, and
            // CloneBaseMembersTo then copies the base state.
            WindowsAudit other = new WindowsAudit();
            CloneBaseMembersTo(other);

            return other;
        }

		public override object GetPropertyValue(Output output, Property property)
        {
            // The base lookup supplies the raw value; the branches below only change the type or
            // the missing-value form of certain properties.
            object value = base.GetPropertyValue(output, property);

            WindowsSession winguiOutput = output as WindowsSession;

            if (property.Equals(User))
            {
                if (winguiOutput != null)
                {
                    // A non-string value is stored as null, which the Account branch treats as
                    // having no cached name.
                    winguiOutput.UserNameCache = value as string;
                }
            }

            if (property.Equals(Account))
            {
                string accountValue = value as string;
                if (string.IsNullOrEmpty(accountValue) && winguiOutput != null)
                {
                    // An empty account falls back to the cached user name, so reading User before
                    // Account avoids a second GetDisplayValue lookup.
                    value = !string.IsNullOrEmpty(winguiOutput.UserNameCache) ? winguiOutput.UserNameCache : winguiOutput.GetDisplayValue(User);
                }
            }

            if (property.Equals(MachineAddress))
            {
                // The address is stored as an Int64 and turned into text. Any other value, DBNull
                // included, becomes null.
                value = value is Int64 ? Conversion.ConvertIPAddressToString((Int64)value) : null;
            }
            else if (property.Equals(StartTime))
            {
                // SpecifyKind only labels the value as UTC; the clock time is not shifted.
                value = value is DateTime ? DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(ReviewStatus))
            {
                // DBNull becomes SessionStatus.None, and the value is converted to the enum's
                // underlying numeric type rather than to the enum itself.
                value = Convert.ChangeType(value == DBNull.Value ? SessionStatus.None : value, Enum.GetUnderlyingType(typeof(SessionStatus)));
            }
            else if (property.Equals(EndTime))
            {
                value = value is DateTime ? DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(State))
            {
                // A missing state is reported as -1 instead of DBNull.
                value = value == DBNull.Value ? -1 : value;
            }
            else if (property.Equals(StatusModifyTime))
            {
                value = value is DateTime ? DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(IsADUser))
            {
                // DBNull and any non-bool value become false.
                value = value is bool ? (bool)value : false;
            }
            else if (property.Equals(IsHeadRecord))
            {
                value = value is bool ? (bool)value : false;
            }
            else if (property.Equals(Zone))
            {
                // Anything that is not a Guid, DBNull included, becomes null.
                value = value is Guid ? value : null;
            }
            else if (property.Equals(ClientAddress))
            {
                value = value is Int64 ? Conversion.ConvertIPAddressToString((Int64) value) : null;
            }

            return value;
        }

        #endregion

        public override String ToString()
        {
            return Name;
        }
	}
#endregion
}
