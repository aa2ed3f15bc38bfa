/*
 * Defines the query target for sessions stored with SessionType 3 and wraps their result rows as
 * X11Session. The two-argument GetSqlStatement does the building, and the other overloads call
 * into it. It turns SelectedColumns into SQL fragments in ProcessColumns, then appends group
 * statistic columns in AddStatisticalColumns. Unless the query is grouped by audit store, it then
 * adds the joined FROM, the WHERE filters and an optional ORDER BY. ProcessColumns resets and
 * counts m_validColumnCount on each call. After a query runs, Parse wraps the output,
 * GetPropertyValue normalises raw reader values per property, and X11Session supplies the cache
 * key and the column lists used to merge head and latest records.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// X11 audit TargetType
    /// </summary>
    [TargetKey(3, "x11gui")]
    public class X11Audit : TargetType
    {
        /// <summary>
        /// Initializes a new instance and registers the session properties.
        /// </summary>
        public X11Audit()
        {
            // Each call pairs a query property with its Session column. GetPropertyValue later
            // post-processes IsADUser, IsHeadRecord, Zone and ClientAddress by property identity,
            // so these pairings must stay consistent with it.
            this.AddProperty(IsADUser, Tables.Session.IsAdUser);
            this.AddProperty(ADUser, Tables.Session.AdUserSid);
            this.AddProperty(Zone, Tables.Session.Zone);
            this.AddProperty(ClientAddress, Tables.Session.ClientAddress);
            this.AddProperty(MachinePrincipal, Tables.Session.MachinePrincipal);
            this.AddProperty(IsHeadRecord, Tables.Session.IsHeadRecord);
            this.AddProperty(AgentConnected, Tables.Session.AgentConnected);
            this.AddProperty(VideoAvailable, Tables.Session.VideoAvailable);
        }

        /// <summary>
        /// Available from columns
        /// </summary>
        protected internal override Enum[] AvailableFromColumns
        {
            get
            {
                // A new list is built on every get, in a fixed order: all Session columns, all
                // X11CaptureFormat columns, then the single SessionDetail, Status and
                // AuditStoreDatabase columns. DbColumns returns this same set.
                List<Enum> columns = new List<Enum>();

                Tables.Session[] sessions = (Tables.Session[])Enum.GetValues(typeof(Tables.Session));
                foreach (Tables.Session column in sessions)
                    columns.Add(column);

                X11CaptureFormat[] X11CaptureFormats = (X11CaptureFormat[])Enum.GetValues(typeof(X11CaptureFormat));
                foreach (X11CaptureFormat column in X11CaptureFormats)
                    columns.Add(column);

                columns.Add(SessionDetail.Comment);

                // Only these four Status columns are exposed because the FROM clause joins Status
                // as a derived table that projects exactly SessionId, State, Auditor and Time.
                columns.Add(Status.SessionId);
                columns.Add(Status.State);
                columns.Add(Status.Auditor);
                columns.Add(Status.Time);

                columns.Add(AuditStoreDatabase.Id);

                return columns.ToArray();
            }
        }

        /// <summary>
        /// gets the sql statement of get x11 audit data.
        /// </summary>
        /// <returns>the sql statement</returns>
        protected internal override string GetSqlStatement()
        {
            // Both shorter overloads pass true, so a query grouped by user gets a real
            // TotalLogonTime subquery rather than the constant placeholder.
            return GetSqlStatement(true, null);
        }

        /// <summary>
        /// Gets the SQL statement.
        /// </summary>
        /// <param name="additionalWhereClause">The additional where clause.</param>
        /// <returns></returns>
        protected internal override string GetSqlStatement(string additionalWhereClause)
        {
            return GetSqlStatement(true, additionalWhereClause);
        }

        /// <summary>
        /// Gets the SQL statement.
        /// </summary>
        /// <param name="displayTotalLogonTime">if set to <c>true</c> [display total logon time].</param>
        /// <param name="additionalWhereClause">The additional where clause.</param>
        /// <returns></returns>
        protected internal override string GetSqlStatement(bool displayTotalLogonTime, string additionalWhereClause)
        {
            Enum[] selectedColumns = SelectedColumns;
            // ProcessColumns must run before the select list is finished, because it decides which
            // columns become literal fragments and which are skipped.
            object[] columns = ProcessColumns(selectedColumns);

            string selectColumns = AddStatisticalColumns(SqlHelper.List(columns), displayTotalLogonTime);

            // When group factories exist, ProcessColumns drops SessionType from the list. This
            // appends it back as a constant TinyInt of SessionType.X11 aliased [SessionType], so
            // the output still carries that column.
            if (GroupFactories.Count > 0)
            {
                selectColumns = string.Format(CultureInfo.CurrentCulture, "{0},{1}", selectColumns, SqlHelper.Build(Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.Convert(System.Data.SqlDbType.TinyInt, SessionType.X11), "AS", string.Format("[{0}]", Tables.Session.SessionType.ToString())));
            }
            // DISTINCT collapses identical rows, which the one-to-many LEFT JOINs to X11Event and
            // SessionReviewer can repeat for one session.
            string sql = SqlHelper.Build("SELECT DISTINCT", selectColumns);

            // when query with group by auditstore, no need X11Event table
            if (!IsQueryWithGroupByAuditStore)
            {
                string hint = string.Empty;
                string from = sql;
                // The Status derived table keeps, per session, only the rows whose Time equals
                // that session's MAX(Time), i.e. the latest status; two rows sharing that Time
                // would both survive. The INNER JOIN to X11CaptureFormat drops sessions that have
                // no capture format row.
                string tables = @" FROM  [Session]  WITH (NOLOCK)  INNER JOIN   [X11CaptureFormat]  ON  [Session].[SessionId]  =  [X11CaptureFormat].[SessionId]  LEFT JOIN  [SessionDetail]  ON  [Session].[SessionId]  =  [SessionDetail].[SessionId]  LEFT JOIN  [X11Event]  ON  [Session].[SessionId]  =  [X11Event].[SessionId]  LEFT JOIN (SELECT    [Status].[SessionId] ,  [Status].[State] ,  [Status].[Auditor] ,  [Status].[Time]   FROM  [Status]  INNER JOIN (SELECT   [Status].[SessionId]  , MAX(  [Status].[Time]  ) AS MaxTime FROM  [Status]  GROUP BY  [Status].[SessionId]  ) AS  [MaxTimeTable]  ON  [MaxTimeTable].[SessionId]  =  [Status].[SessionId]  AND  [MaxTimeTable].[MaxTime]  =  [Status].[Time]  ) AS  [Status]  ON  [Session].[SessionId]  =  [Status].[SessionId]  LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId ";
                // Restricts rows to SessionType 3 and IsDuplicated = 0. A null or empty additional
                // clause becomes (1=1) so the AND chain stays valid; for example, null yields "...
                // AND <WhereClause> AND (1=1)".
                string sesWhereClause = string.Format(@" WHERE  [Session].[SessionType]  = 3 AND [Session].[IsDuplicated] = 0 AND {0}  AND  {1}  AND {2} ", AuditTrailsWhereClause, WhereClause, string.IsNullOrEmpty(additionalWhereClause) ? "(1=1)" : additionalWhereClause);

                // The ORDER BY is added only when OrderByClause is non-empty, and
                // FilterOrderByClause may replace it when the query is grouped by StartTime.
                string sharePrefix = string.IsNullOrEmpty(OrderByClause) ? string.Empty : SqlHelper.Build("ORDER BY", FilterOrderByClause(OrderByClause));

                // AddAgentConnectedQuery may rewrite the hint, tables and where text through ref.
                // It must run after all three are built and before they are assembled.
                AddAgentConnectedQuery(ref hint, ref tables, ref sesWhereClause);
                // Despite its name, 'from' holds the SELECT DISTINCT text. The parts are joined in
                // the order hint, select, tables, where, order by.
                sql = SqlHelper.Build(hint, from, tables, sesWhereClause, sharePrefix);
            }
            else if (HasNotReturnRowWhereClause())
            {
                // In the audit-store grouping the statement has no FROM and only selects the
                // column fragments and statistics. A WHERE with NotReturnRowWhereClause is
                // appended only when HasNotReturnRowWhereClause reports one.
                sql = SqlHelper.Build(sql, "WHERE", NotReturnRowWhereClause);
            }
            return sql;
        }

        /// <summary>
        /// Adds the statistical columns.
        /// </summary>
        /// <param name="selectClause">The select clause.</param>
        /// <returns></returns>
        private string AddStatisticalColumns(string selectClause, bool displayTotalLogonTime)
        {
            // Appends statistic columns after the given select list, chosen by GroupByColumn.
            // UserName adds TotalSessions, TotalMachines and TotalLogonTime. MachineName adds
            // TotalSessions and TotalUsers. StartTime, or no group column with an audit-store
            // grouping, adds TotalSessions, TotalMachines and TotalUsers. Any other group column
            // adds nothing. Every count is a constant (SELECT 1).
            Enum groupByColumn = GroupByColumn;
            System.Text.StringBuilder result = new StringBuilder();
            result.Append(selectClause);

            // Add group by columns.
            string qClause = string.Format(@" FROM  [Session]  A  INNER JOIN   [X11CaptureFormat]  ON  A.[SessionId]  =  [X11CaptureFormat].[SessionId]  LEFT JOIN  [SessionDetail]  ON  A.[SessionId]  =  [SessionDetail].[SessionId]  LEFT JOIN  [X11Event]  ON  A.[SessionId]  =  [X11Event].[SessionId]  LEFT JOIN (SELECT    [Status].[SessionId] ,  [Status].[State] ,  [Status].[Auditor] ,  [Status].[Time]   FROM  [Status]  INNER JOIN (SELECT   [Status].[SessionId]  , MAX(  [Status].[Time]  ) AS MaxTime FROM  [Status]  GROUP BY  [Status].[SessionId]  ) AS  [MaxTimeTable]  ON  [MaxTimeTable].[SessionId]  =  [Status].[SessionId]  AND  [MaxTimeTable].[MaxTime]  =  [Status].[Time]  ) AS  [Status]  ON  A.[SessionId]  =  [Status].[SessionId]  LEFT OUTER JOIN SessionReviewer ON A.SessionId = SessionReviewer.SessionId  WHERE   A.[SessionType]  = 3  AND  {0}  AND  {1} ", SessionTableChangeToAliasA(AuditTrailsWhereClause2), SessionTableChangeToAliasA(WhereClause));
            if (groupByColumn != null)
            {
                // Add statistical columns.
                if (groupByColumn.Equals(Tables.Session.UserName))
                {
                    result.Append(",");

                    result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    result.Append(",");

                    result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    result.Append(",");

                    // With displayTotalLogonTime false, the placeholder is cast to BIGINT, so the
                    // TotalLogonTime column keeps the same SQL type as the real subquery would
                    // return.
                    result.Append(displayTotalLogonTime ? GetTotalLogonTimeQuery(qClause) : SqlHelper.Build("(SELECT CAST(1 AS BIGINT)) AS", GroupStatistic.TotalLogonTime.ToString()));
                }
                else if (groupByColumn.Equals(Tables.Session.MachineName))
                {
                    result.Append(",");
                    result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    result.Append(",");

                    result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                }
                else if (groupByColumn.Equals(Tables.Session.StartTime))
                {
                    result.Append(",");
                    result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                    result.Append(",");

                    result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                    result.Append(",");

                    result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
                }
            }
            else if (IsQueryWithGroupByAuditStore)
            {
                result.Append(",");
                result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalSessions.ToString()));
                result.Append(",");

                result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalMachines.ToString()));
                result.Append(",");

                result.Append(SqlHelper.Build("(SELECT 1) AS ", GroupStatistic.TotalUsers.ToString()));
            }
            return result.ToString();
        }

        private string SessionTableChangeToAliasA(string str)
        {
            // This is a plain text replace of every "[Session]" occurrence, so
            // [Session].[UserName] becomes A.[UserName]; unbracketed Session references stay
            // unchanged. A null argument throws NullReferenceException.
            return str.Replace("[Session]", "A");
        }

        /// <summary>
        /// Processes the columns.
        /// </summary>
        /// <param name="selectedColumns">The selected columns.</param>
        /// <returns></returns>
        private object[] ProcessColumns(Enum[] selectedColumns)
        {
            // Maps each selected column either to a SQL text fragment or to the enum value itself.
            // Only enum values added as they stand are counted in m_validColumnCount, which is
            // reset to zero here first.
            List<Object> columns = new List<object>();
            Enum groupByColumn = GroupByColumn;
            int totalColumns = selectedColumns.Length;
            m_validColumnCount = 0;

            foreach (Enum column in selectedColumns)
            {
                // Matches by enum name rather than Equals, so any enum value named AuditStoreId
                // matches, whatever its enum type. The current AuditStoreId value is emitted as a
                // literal aliased [AuditStoreId].
                if (column.ToString().Equals(Tables.Session.AuditStoreId.ToString()))
                {
                    columns.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", Tables.Session.AuditStoreId.ToString())));
                }
                else if (column.Equals(Tables.AuditStore.Id))
                {
                    columns.Add(SqlHelper.Build(AuditStoreId, "AS", string.Format("[{0}]", Tables.AuditStore.Id.ToString())));
                }
                else if (column.Equals(Tables.Session.AuditStoreName))
                {
                    // The store name is embedded as a quoted SQL literal with single quotes
                    // doubled, e.g. a'b becomes 'a''b'. A null name formats as an empty literal
                    // ''.
                    string auditStoreName = AuditStoreName == null ? null : AuditStoreName.Replace("'", "''");
                    columns.Add(SqlHelper.Build(string.Format("'{0}' AS [{1}]", auditStoreName, Tables.Session.AuditStoreName.ToString())));
                }
                else if (column.ToString().Equals(Tables.Session.AuditDatabaseId.ToString()))
                {
                    columns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]", Tables.Session.AuditDatabaseId.ToString())));
                }
                else if (column.Equals(AuditStoreDatabase.Id))
                {
                    columns.Add(SqlHelper.Build(AuditStoreDatabaseId, "AS", string.Format("[{0}]", AuditStoreDatabase.Id.ToString())));
                }
                else if (groupByColumn != null && groupByColumn.Equals(Tables.Session.StartTime) && totalColumns == 1 && column.Equals(Tables.Session.StartTime))
                {
                    columns.Add(SqlHelper.Build(" DATEADD(day, DATEDIFF(day,0,  [Session].[StartTime]  ), 0) AS ", string.Format("[{0}]", Tables.Session.StartTime.ToString())));
                }
                else if (column.Equals(Tables.Session.VideoAvailable))
                {
                    // The result is a BIT that is 1 when any X11Data row exists for the session.
                    // The correlated reference to Session.SessionId needs the unaliased [Session]
                    // table from the main FROM clause.
                    columns.Add(@"VideoAvailable = CAST (CASE WHEN EXISTS( SELECT 1 FROM X11Data WHERE SessionId = Session.SessionId) THEN 1 ELSE 0 END AS BIT)");
                }
                else
                {
                    // GroupStatistic names are skipped here because AddStatisticalColumns emits
                    // those columns itself.
                    if (!Array.Exists(Enum.GetNames(typeof(GroupStatistic)), column.ToString().Equals))
                    {
                        if (column.Equals(Tables.Session.SessionType) && GroupFactories.Count > 0)
                            continue;

                        // When ProcessColumnList returns false, the raw enum column is added and
                        // counted. When it returns true, the column is neither added here nor
                        // counted.
                        if (!ProcessColumnList(columns, column))
                        {
                            m_validColumnCount = m_validColumnCount + 1;
                            columns.Add(column);
                        }
                    }
                }
            }
            return columns.ToArray();
        }

        /// <summary>
        /// When grouping by StartTime and the clause contains " [Session].[StartTime] "
        /// (case-insensitive, with the surrounding spaces), the whole clause is replaced by an
        /// order on the [StartTime] output alias, discarding any other terms. The direction comes
        /// from IsAscending, which this class returns as false, so the result is "[StartTime]
        /// DESC".
        /// </summary>
        private string FilterOrderByClause(string str)
        {
            string currentStr = str;
            Enum groupByColumn = GroupByColumn;
            if (groupByColumn != null)
            {
                if (groupByColumn.Equals(Tables.Session.StartTime) && str.IndexOf(" [Session].[StartTime] ", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    currentStr = string.Format("[{0}] {1}", Tables.Session.StartTime.ToString(), IsAscending ? "ASC" : "DESC");
                }
            }
            return currentStr;
        }

        #region "Overridden from TargetType"
        /// <summary>
        /// Name of the TargetType
        /// </summary>
        public override string Name
        {
            get { return "Linux Desktop session"; }
        }
        /// <summary>
        /// database columns of the TargetType
        /// </summary>
        protected internal override Enum[] DbColumns
        {
            // The selectable and database column sets are the same list, rebuilt on every access.
            get { return AvailableFromColumns; }
        }

        /// <summary>
        /// Returns the default sort column of queries over this TargetType
        /// </summary>
        protected internal override Enum SortColumn
        {
            get { return Tables.Session.StartTime; }
        }

        /// <summary>
        /// Returns if the default sort order is ascending or descending
        /// </summary>
        protected internal override Boolean IsAscending
        {
            get { return false; }
        }

        /// <summary>
        /// This method converts the results of the storedproc QueryRun into an array of TargetOutputs
        /// The storedproc returns a DataSet, which is stored in QueryOutput. This method must convert
        /// this dataset to a set of instances derived from TargetOutput
        /// </summary>
        /// <param name="queryOutput">result of the queryrun procedure</param>
        /// <returns>parsed list of TargetOutputs</returns>
        public override Output Parse(QueryRun.Output queryOutput)
        {
            // Each call wraps the raw query output in a new X11Session bound to this target.
            return X11Session.CreateInstance(this, queryOutput);
        } //Parse
        #endregion

        /// <summary>
        /// clone the instance
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            // The new instance's constructor registers the properties again, and
            // CloneBaseMembersTo then copies the base state onto it.
            X11Audit result = new X11Audit();
            CloneBaseMembersTo(result);
            return result;
        }

        /// <summary>
        /// gets the value saved in the SqlDataReader associated with this property
        /// </summary>
        /// <param name="output">the target that has the current record</param>
        /// <param name="property">the property in question</param>
        /// <returns>the value from the data reader</returns>
        public override object GetPropertyValue(Output output, Property property)
        {
            // Order matters across calls: reading User stores its value on the session, and
            // Account falls back to that cached name when empty. If User was not read first,
            // Account uses GetDisplayValue(User) instead.
            object result = base.GetPropertyValue(output, property);

            X11Session session = output as X11Session;
            if (property.Equals(User) && session != null)
            {
                session.UserNameCache = result as string;
            }

            if (property.Equals(Account))
            {
                string value = result as string;
                if (string.IsNullOrEmpty(value) && session != null)
                {
                    result = string.IsNullOrEmpty(session.UserNameCache) ? session.GetDisplayValue(User) : session.UserNameCache;
                }
            }

            if (property.Equals(MachineAddress))
            {
                // Addresses are stored as Int64 and converted to strings by Conversion; any
                // non-Int64 value, such as DBNull, becomes null.
                result = result is Int64 ? Conversion.ConvertIPAddressToString((Int64)result) : null;
            }
            else if (property.Equals(StartTime))
            {
                // Only the Kind is changed to Utc; the clock value is not shifted. A DBNull yields
                // null.
                result = result is DateTime ? DateTime.SpecifyKind((DateTime)result, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(ReviewStatus))
            {
                // DBNull maps to SessionStatus.None, and the value is then converted to the enum's
                // underlying integral type, so callers receive a number rather than a
                // SessionStatus.
                result = Convert.ChangeType(result == DBNull.Value ? SessionStatus.None : result, Enum.GetUnderlyingType(typeof(SessionStatus)));
            }
            else if (property.Equals(EndTime))
            {
                result = result is DateTime ? DateTime.SpecifyKind((DateTime)result, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(State))
            {
                result = result == DBNull.Value ? -1 : result; // Set the invalid State value when it's not existed
            }
            else if (property.Equals(StatusModifyTime))
            {
                result = result is DateTime ? DateTime.SpecifyKind((DateTime)result, DateTimeKind.Utc) : null;
            }
            else if (property.Equals(IsADUser))
            {
                // Any non-boolean value, including DBNull, reads as false; IsHeadRecord below
                // follows the same rule.
                result = result is Boolean ? (Boolean)result : false;
            }
            else if (property.Equals(IsHeadRecord))
            {
                result = result is Boolean ? (Boolean)result : false;
            }
            else if (property.Equals(Zone))
            {
                // Only a Guid passes through; anything else becomes null.
                result = result is Guid ? result : null;
            }
            else if (property.Equals(ClientAddress))
            {
                result = result is Int64 ? Conversion.ConvertIPAddressToString((Int64)result) : null;
            }
            return result;
        }

        /// <summary>
        /// Returns a display string of this query type.
        /// </summary>
        /// <returns>The display string.</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Describes the two columns of the MaxTimeTable derived table, with their SQL types,
        /// matching the subquery used in both FROM clauses.
        /// </summary>
        [Table("MaxTimeTable", true)]
        private enum MaxTimeTable
        {
            [Column(System.Data.SqlDbType.UniqueIdentifier)]
            SessionId,
            [Column(System.Data.SqlDbType.DateTime)]
            MaxTime
        }
    } // X11Audit

    /// <summary>
    /// The output of one X11 audit
    /// </summary>
    public class X11Session : SessionBase
    {
        /// <summary>
        /// Lists the columns returned through HeadRecordMergedColumns: store ids, comment, head
        /// flag, capture format fields and latest-status fields.
        /// </summary>
        private static readonly IList<Enum> X11SessionHeadRecordMergedColumns = new Enum[] {
            AuditStoreDatabase.Id,
            Tables.Session.AuditDatabaseId,
            SessionDetail.Comment,
            Tables.Session.IsHeadRecord,
            X11CaptureFormat.ColorMap,
            X11CaptureFormat.PixelFormat,
            Status.Auditor,
            Status.State,
            Status.Time
        };

        /// <summary>
        /// Lists the end-of-session columns returned through LatestRecordMergedColumns.
        /// </summary>
        private static readonly IList<Enum> X11SessionLatestRecordMergedColumns = new Enum[] {
            Tables.Session.AgentConnected,
            Tables.Session.EndTime,
            Tables.Session.State,
            Tables.Session.VideoAvailable
        };

        /// <summary>
        /// Starts empty, so Account falls back to GetDisplayValue(User) until a User value has been
        /// read.
        /// </summary>
        private string m_userNameCache = string.Empty;

        internal static X11Session CreateInstance(X11Audit x11gui, QueryRun.Output queryOutput)
        {
            X11Session X11Audit = new X11Session(x11gui, queryOutput);
            return X11Audit;
        }

        protected X11Session(X11Audit x11gui, QueryRun.Output queryOutput)
            : base(x11gui, queryOutput)
        {
        }

        /// <summary>
        /// Gets set the cached value of UserNameCache.
        /// </summary>
        internal string UserNameCache
        {
            get { return m_userNameCache; }
            set { m_userNameCache = value; }
        }

        /// <summary>
        /// Gets the output factory
        /// </summary>
        public new X11Audit OutputFactory
        {
            get
            {
                return (X11Audit)base.OutputFactory;
            }
        }

        /// <summary>
        /// Gets internal key to cache the output.
        /// </summary>
        protected override string InternalKey
        {
            get
            {
                // Builds "auditStoreId:sessionId" with the Guid in N format, e.g. store 7 gives
                // "7:" followed by 32 hex digits with no hyphens. A DBNull in either column throws
                // ApplicationException.
                object val = this[Tables.Session.AuditStoreId];
                if (val is DBNull)
                {
                    throw new ApplicationException("Missing AuditStoreName in QueryRun.Output");
                }

                int auditStoreId = (int)val;
                val = this[Tables.Session.SessionId];
                if (val is DBNull)
                {
                    throw new ApplicationException("Missing SessionId in QueryRun.Output");
                }

                Guid sessionId = (Guid)val;

                string strSessionId = sessionId.ToString("N"); // 00000000000000000000000000000000 format.

                return String.Join(":", new string[] { auditStoreId.ToString(), strSessionId });
            }
        }

        protected override IList<Enum> HeadRecordMergedColumns
        {
            get { return X11SessionHeadRecordMergedColumns; }
        }

        protected override IList<Enum> LatestRecordMergedColumns
        {
            get { return X11SessionLatestRecordMergedColumns; }
        }

        /// <summary>
        /// This and the two overrides below unbox directly, so DBNull or a value of another type
        /// throws InvalidCastException. Only GetVideoAvailable maps DBNull to false.
        /// </summary>
        protected override bool GetIsHeadRecord(SessionBase session)
        {
            return (bool)session[Tables.Session.IsHeadRecord];
        }

        protected override bool GetAgentConnected(SessionBase session)
        {
            return (bool)session[Tables.Session.AgentConnected];
        }

        protected override State GetState(SessionBase session)
        {
            return (State)session[Tables.Session.State];
        }

        protected override bool GetVideoAvailable(SessionBase session)
        {
            // A session with no VideoAvailable value reads as false rather than throwing.
            var videoAvailable = session[Tables.Session.VideoAvailable];
            if (videoAvailable is DBNull)
            {
                return false;
            }
            else
            {
                return (Boolean)videoAvailable;
            }
        }
    } // X11Session
}
