/*
 * Describes the Windows session search target: it registers the queryable properties, turns the
 * selected columns and filter clauses into one SQL SELECT over the Session table joined with
 * WashSession, SessionDetail, WashEvent, the latest Status row and SessionReviewer, and
 * post-processes each value read back. GetSqlStatement first runs ProcessColumns to map columns to
 * SQL expressions, then AddStatisticalColumns to append placeholder group statistics, then adds
 * FROM, WHERE and ORDER BY unless the query is grouped by audit store. Parse wraps each returned
 * row in a WindowsSession. GetPropertyValue and WindowsSession share a cached user name, which
 * lets an empty Account value fall back to the user.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Data;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    /// <summary>
    /// Searches audited Windows sessions in the gateway database.
    /// </summary>
    [TargetKey(1, "wingui")]
    public class WindowsAudit:TargetType
    {
        /// <summary>
        /// Derived table giving, for each SessionId, the Status rows whose Time equals that
        /// session's latest Time; if two rows share the maximum Time, both are returned.
        /// </summary>
        private const string LatestStatusQuery =
            "SELECT    [Status].[SessionId] ,  [Status].[State] ,  [Status].[Auditor] ,  [Status].[Time]  "
            + " FROM  [Status]  INNER JOIN (SELECT   [Status].[SessionId]  , MAX(  [Status].[Time]  ) AS MaxTime FROM  [Status]  GROUP BY  [Status].[SessionId]  ) AS  [MaxTimeTable] "
            + " ON  [MaxTimeTable].[SessionId]  =  [Status].[SessionId]  AND  [MaxTimeTable].[MaxTime]  =  [Status].[Time]  ";

        /// <summary>
        /// Binds each property to the Session column it reads from; GetPropertyValue later reshapes
        /// several of these values.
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

        #region explicit override

        /// <summary>
        /// Builds a new list on every read: every member of Tables.Session and Tables.WashSession,
        /// followed by the listed SessionDetail, Status and AuditStoreDatabase columns. DbColumns
        /// returns this same list.
        /// </summary>
        protected internal override Enum[] AvailableFromColumns
        {
            get
            {
                List<Enum> columns = new List<Enum>();
                foreach (Tables.Session column in Enum.GetValues(typeof(Tables.Session)))
                {
                    columns.Add(column);
                }
                foreach (Tables.WashSession column in Enum.GetValues(typeof(Tables.WashSession)))
                {
                    columns.Add(column);
                }
                columns.Add(SessionDetail.Comment);
                columns.Add(Status.SessionId);
                columns.Add(Status.State);
                columns.Add(Status.Auditor);
                columns.Add(Status.Time);
                columns.Add(AuditStoreDatabase.Id);

                return columns.ToArray();
            }
        }

        protected internal override string GetSqlStatement()
        {
            // Defaults displayTotalLogonTime to true and adds no extra filter.
            return GetSqlStatement(true, null);
        }

        protected internal override string GetSqlStatement(string additionalWhereClause)
        {
            return GetSqlStatement(true, additionalWhereClause);
        }

        /// <summary>
        /// The SELECT list is built first; the rest of the statement depends on whether the query
        /// is grouped by audit store.
        /// </summary>
        protected internal override string GetSqlStatement(bool displayTotalLogonTime, string additionalWhereClause)
        {
            Enum[] selectedColumns = SelectedColumns;
            object[] selectedColumnsSql = ProcessColumns(selectedColumns);
            string selectClause = AddStatisticalColumns(SqlHelper.List(selectedColumnsSql), displayTotalLogonTime);
            //if grouping is applied append SessionType column
            if (GroupFactories.Count > 0)
            {
                // When grouping is in use, every row carries the constant SessionType.Windows as a
                // TinyInt column named SessionType; ProcessColumns drops the real SessionType
                // column in that case so it is not selected twice.
                selectClause = string.Format(CultureInfo.CurrentCulture, "{0},{1}",
                                             selectClause, SqlHelper.Build( SqlHelper.Convert( SqlDbType.TinyInt,  SessionType.Windows), "AS", string.Format("[{0}]", Tables.Session.SessionType)));
            }
            string sqlClause = SqlHelper.Build("SELECT DISTINCT", selectClause);
            // Without grouping by audit store, the full FROM/WHERE/ORDER BY statement is built
            // below.
            if (!IsQueryWithGroupByAuditStore)
            {
                string sessionIdJoin = string.Empty;

                string select = sqlClause; //"SELECT DISTINCT" should never be filtered
                string join = " FROM "
                        + " [Session] " + " WITH (NOLOCK) " + " INNER JOIN  "+ " [WashSession] " + " ON " + " [Session].[SessionId] " + " = " + " [WashSession].[SessionId] "
                        + " LEFT JOIN " + " [SessionDetail] " + " ON " + " [Session].[SessionId] " + " = " + " [SessionDetail].[SessionId] " 
                        + " LEFT JOIN " + " [WashEvent] " + " ON " + " [Session].[SessionId] " + " = " + " [WashEvent].[SessionId] "
                        + " LEFT JOIN " + "("+LatestStatusQuery+") AS " + " [Status] " + " ON " + " [Session].[SessionId] " + " = " + " [Status].[SessionId] "
                        + " LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId ";
                // SessionType = 1 and IsDuplicated = 0 restrict rows to non-duplicate Windows
                // sessions; a null or empty additionalWhereClause becomes (1=1) so the trailing
                // AND stays valid.
                string secondWhere = string.Format(" WHERE "
                        + " [Session].[SessionType] " + " = 1" + " AND [Session].[IsDuplicated] = 0"
                    + " AND {0} " + " AND " + " {1} "
                    + " AND {2} ",
                     AuditTrailsWhereClause, WhereClause, (string.IsNullOrEmpty(additionalWhereClause)? "(1=1)": additionalWhereClause));
                string orderby = string.IsNullOrEmpty ( OrderByClause ) 
                    ? string.Empty 
                    : SqlHelper.Build( "ORDER BY", FilterOrderByClause(OrderByClause));
                // sessionIdJoin, join and secondWhere are passed by ref and may all be rewritten;
                // sessionIdJoin is placed before the SELECT when the pieces are assembled below.
                AddAgentConnectedQuery(ref sessionIdJoin, ref join, ref secondWhere);

                sqlClause = SqlHelper.Build( sessionIdJoin, select, join, secondWhere, orderby);
            }
            else if (HasNotReturnRowWhereClause())
            {
                // Grouped by audit store: the statement has no FROM clause, and when a
                // NotReturnRowWhereClause exists it is appended directly after the select list.
                sqlClause = SqlHelper.Build(sqlClause, "WHERE", NotReturnRowWhereClause);
            }
            return sqlClause;
        }

        #endregion

        /// <summary>
        /// Appends one placeholder column per group statistic to the select list, choosing which
        /// statistics from the group-by column; with no group-by column and no audit-store
        /// grouping, the select list is returned unchanged.
        /// </summary>
        private string AddStatisticalColumns(string selectClause, bool displayTotalLogonTime)
        {
            Enum groupBy = GroupByColumn;
            StringBuilder sqlStatement = new StringBuilder();
            sqlStatement.Append(selectClause);
            // Copy of the main FROM/WHERE with the Session table aliased as A, used only for the
            // total logon time subquery; it uses AuditTrailsWhereClause2, and both filters are
            // rewritten to the alias.
            string joinTable = string.Format(" FROM " + " [Session] "+ " A "
                    + " INNER JOIN  " + " [WashSession] " + " ON " + " A.[SessionId] " + " = " + " [WashSession].[SessionId] "
                    + " LEFT JOIN " + " [SessionDetail] " + " ON " + " A.[SessionId] " + " = " + " [SessionDetail].[SessionId] " 
                    + " LEFT JOIN " + " [WashEvent] " + " ON " + " A.[SessionId] " + " = " + " [WashEvent].[SessionId] "
                    + " LEFT JOIN " + "(" + LatestStatusQuery + ") AS " + " [Status] " + " ON " + " A.[SessionId] " + " = " + " [Status].[SessionId] "
                    + " LEFT OUTER JOIN SessionReviewer ON A.SessionId = SessionReviewer.SessionId " 
                    + " WHERE  " + " A.[SessionType] " + " = " + "1" + " " + " AND " + " {0} " + " AND " + " {1} ",
                                          SessionTableChangeToAliasA(AuditTrailsWhereClause2), SessionTableChangeToAliasA(WhereClause));
            if(groupBy!=null)
            {
                // Grouped by user: TotalSessions and TotalMachines are constant 1, and
                // TotalLogonTime comes either from the real subquery or a constant BIGINT 1 when
                // displayTotalLogonTime is false.
                if(groupBy.Equals(Tables.Session.UserName))
                {
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(displayTotalLogonTime
                                            ? GetTotalLogonTimeQuery(joinTable)
                                            : SqlHelper.Build("(SELECT CAST(1 AS BIGINT)) AS",
                                                              GroupStatistic.TotalLogonTime.ToString()));
                }
                else if(groupBy.Equals(Tables.Session.MachineName))
                {
                    // Grouped by machine: TotalSessions and TotalUsers placeholders.
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                }
                else if(groupBy.Equals(Tables.Session.StartTime))
                {
                    // Grouped by start time: TotalSessions, TotalMachines and TotalUsers
                    // placeholders; any other group-by column adds no statistics.
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    sqlStatement.Append(",");
                    sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                }
            }
            else if(IsQueryWithGroupByAuditStore)
            {
                // Grouping by audit store adds the same three placeholders as grouping by start
                // time.
                sqlStatement.Append(",");
                sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                sqlStatement.Append(",");
                sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                sqlStatement.Append(",");
                sqlStatement.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
            }
            return sqlStatement.ToString();
        }

        //////////////////////////////////////////////////////////////////////////////////
        // Sql query statement                                                          //
        //////////////////////////////////////////////////////////////////////////////////
        private string SessionTableChangeToAliasA(string str)
        {
            // Plain text replacement of every "[Session]" occurrence, so "[Session].[UserName] =
            // 'x'" becomes "A.[UserName] = 'x'"; unbracketed names are left as they are.
            return str.Replace("[Session]", "A");
        }

        /// <summary>
        /// Process all select columns
        /// </summary>
        /// <param name="selectedColumns">selected columns for query</param>
        /// <returns></returns>
        private object[] ProcessColumns(Enum[] selectedColumns)
        {
            //physical column name and column alias name
            List<object> values = new List<object>();
            Enum groupBy = GroupByColumn;

            int cnt = selectedColumns.Length;
            // Reset for each statement; incremented only when a column is added as a raw enum
            // value, not for columns written out as SQL expressions.
            m_validColumnCount = 0;
            foreach (Enum item in selectedColumns)
            {
                // Matched by member name, so an AuditStoreId member of any enum is replaced by the
                // AuditStoreId value aliased as [AuditStoreId].
                if (item.ToString().Equals(Tables.Session.AuditStoreId.ToString()))
                {
                    values.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", Tables.Session.AuditStoreId)));
                }
                else if (item.Equals(Tables.AuditStore.Id))
                {
                    values.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", Tables.AuditStore.Id)));
                }
                else if (item.Equals(Tables.Session.AuditStoreName))
                {
                    // The audit store name is emitted as a string literal with single quotes
                    // doubled, so O'Neil becomes 'O''Neil'; a null name gives ''.
                    values.Add(SqlHelper.Build(string.Format("'{0}' AS [{1}]", (AuditStoreName ?? string.Empty).Replace("'", "''"), Tables.Session.AuditStoreName)));
                }
                else if (item.ToString().Equals(Tables.Session.AuditDatabaseId.ToString()))
                {
                    values.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]", Tables.Session.AuditDatabaseId)));
                }
                else if (item.Equals(AuditStoreDatabase.Id))
                {
                    values.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]", AuditStoreDatabase.Id)));
                }
                else if (groupBy != null && groupBy.Equals(Tables.Session.StartTime) && cnt == 1 && item.Equals(Tables.Session.StartTime))
                {
                    // Only when grouping by StartTime and StartTime is the single selected column:
                    // the time is truncated to midnight of its day, so 15:42 on a given day
                    // becomes 00:00 of that day and rows group per day.
                    values.Add(SqlHelper.Build(" DATEADD(day, DATEDIFF(day,0,  [Session].[StartTime]  ), 0) AS ", string.Format("[{0}]", Tables.Session.StartTime)));
                }
                else if (item.Equals(Tables.Session.VideoAvailable))
                {
                    // VideoAvailable is computed, not read: 1 when any WashData row exists for the
                    // session, else 0, cast to BIT.
                    values.Add("VideoAvailable = CAST (CASE WHEN EXISTS( SELECT 1 FROM WashData WHERE SessionId = Session.SessionId) THEN 1 ELSE 0 END AS BIT)");
                }
                else if (!Array.Exists(Enum.GetNames(typeof(GroupStatistic)), item.ToString().Equals))
                {
                    if (!item.Equals(Tables.Session.SessionType) || GroupFactories.Count <= 0)
                    {
                        // ProcessColumnList may add its own SQL for the column; only when it
                        // returns false is the enum added as is and counted.
                        if(!ProcessColumnList(values, item))
                        {
                            m_validColumnCount++;
                            values.Add(item);
                        }
                    }
                }
            }

            return values.ToArray();
        }

        private string FilterOrderByClause(string str)
        {
            string orderBy = str;

            Enum groupBy = GroupByColumn;
            // When grouping by StartTime and the order clause names " [Session].[StartTime] "
            // (case-insensitive, including the spaces), the whole clause is replaced by the
            // day-truncated alias; IsAscending is always false here, so the result is "[StartTime]
            // DESC".
            if (groupBy != null && groupBy.Equals(Tables.Session.StartTime) &&
                str.IndexOf(" [Session].[StartTime] ", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                orderBy = string.Format("[{0}] {1}", Tables.Session.StartTime, IsAscending ? "ASC" : "DESC");
            }
            return orderBy;
        }

        public override string Name { get { return "Windows session"; } }

        protected internal override Enum[] DbColumns { get { return AvailableFromColumns; } }

        protected internal override Enum SortColumn { get { return Tables.Session.StartTime; } }

        protected internal override bool IsAscending { get { return false; } }

        public override Output Parse(StoredProcedures.QueryRun.Output queryOutput)
        {
            // Each result row becomes a WindowsSession linked back to this target.
            return WindowsSession.CreateInstance(this, queryOutput);
        }

        public override object Clone()
        {
            // A new instance already has the constructor's property bindings; CloneBaseMembersTo
            // then copies the base-class state.
            WindowsAudit windowsAudit = new WindowsAudit();
            CloneBaseMembersTo(windowsAudit);
            return windowsAudit;
        }

        public override object GetPropertyValue(Output output, Property property)
        {
            // Starts from the base value and reshapes it per property; properties not named below
            // are returned unchanged.
            object propertyValue = base.GetPropertyValue(output, property);
            WindowsSession windowsSession = output as WindowsSession;
            if(property.Equals(User) && windowsSession!=null)
            {
                // Reading User stores its value on the session so a later read of Account can
                // reuse it.
                windowsSession.UserNameCache = propertyValue as string;
            }
            if (property.Equals(Account))
            {
                string accountValue = propertyValue as string;
                if(string.IsNullOrEmpty(accountValue) && windowsSession!=null)
                {
                    // An empty Account falls back to the cached user name, or, if nothing is
                    // cached yet, to the User display value.
                    propertyValue = !string.IsNullOrEmpty(windowsSession.UserNameCache)
                                        ? windowsSession.UserNameCache
                                        : windowsSession.GetDisplayValue(User);
                }
            }
            if( property.Equals( TargetType.MachineAddress ) )
            {
                // A long is converted to an IP address string; any other value, including DBNull,
                // becomes null.
                propertyValue = propertyValue is long
                                    ? Conversion.ConvertIPAddressToString( (long) propertyValue )
                                    : null;
            }
            else if( property.Equals( TargetType.StartTime ) )
            {
                // The kind is set to Utc without shifting the time; non-DateTime values become
                // null.
                propertyValue = propertyValue is DateTime
                                    ? DateTime.SpecifyKind( (DateTime) propertyValue, DateTimeKind.Utc )
                                    : null;
            }
            else if( property.Equals( TargetType.ReviewStatus ) )
            {
                // DBNull means SessionStatus.None; the value is returned as the enum's underlying
                // numeric type, not as SessionStatus.
                propertyValue = Convert.ChangeType( propertyValue == DBNull.Value ? SessionStatus.None : propertyValue, Enum.GetUnderlyingType( typeof(SessionStatus)) );
            }
            else if( property.Equals( TargetType.EndTime ) )
            {
                propertyValue = propertyValue is DateTime
                                    ? DateTime.SpecifyKind( (DateTime) propertyValue, DateTimeKind.Utc )
                                    : null;
            }
            else if( property.Equals(TargetType.State ))
            {
                // DBNull State is reported as -1.
                propertyValue = propertyValue == DBNull.Value ? -1 : propertyValue;
            }
            else if( property.Equals( StatusModifyTime ) )
            {
                propertyValue = propertyValue is DateTime
                                    ? DateTime.SpecifyKind( (DateTime) propertyValue, DateTimeKind.Utc )
                                    : null;
            }
            else if( property.Equals( IsADUser ) )
            {
                // Anything other than a boxed true, including DBNull, becomes false.
                propertyValue = propertyValue is bool && (bool)propertyValue;
            }
            else if ( property.Equals( IsHeadRecord ) )
            {
                propertyValue = propertyValue is bool && (bool)propertyValue;
            }
            else if( property.Equals( Zone ) )
            {
                // Non-Guid values such as DBNull become null.
                propertyValue = propertyValue is Guid ? propertyValue : null;
            }
            else if( property.Equals( ClientAddress ) )
            {
                propertyValue = propertyValue is long
                                    ? Conversion.ConvertIPAddressToString( (long) propertyValue )
                                    : null;
            }

            return propertyValue;
        }


        public override string ToString()
        {
            return Name;
        }

        [Table("MaxTimeTable", true)]
        private enum MaxTimeTable
        {
            [Column(SqlDbType.UniqueIdentifier)] SessionId,
            [Column(SqlDbType.DateTime)] MaxTime
        }
    }
}
