/*
 * Defines five query classes that each run a gateway stored procedure against an audit database
 * and turn its rows into outputs through a group factory. A caller first asks
 * GetOutputPhaseProperties for the distinct properties of the factory the class uses, then
 * enumerates Run, which calls one procedure per enumeration and parses each row with the same
 * factory type. GroupByEvent and LoginReportGroupByQuery also offer GetNextLevelQuery, which turns
 * one group output back into a detail query that carries that group's value. The
 * privileged-activity and zone-admin classes refresh a per-instance event type list from the audit
 * store databases at the start of each enumeration, before their procedure runs.
 */
extern alias gateway;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.Garratia;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Class Group By Event.
    /// </summary>
    public class GroupByEvent : QueryBase
    {
        /// <summary>
        /// Constructor used internally by the DbConfiuration class when initializing queries.
        /// </summary>
        public GroupByEvent (Connection connection, TypeOfGroupBy typeOfGroupBy )
            : base(connection)
        {
            GroupBy = typeOfGroupBy;
        }

        /// <summary>
        /// Parses a fresh AqlCommand from a fixed AQL string on every get; the settable Aql
        /// property is not read by this getter.
        /// </summary>
        public override GatewayDatabase.Query.AqlCommand AqlCommand
        {
            get
            {
                return GatewayDatabase.Query.AqlCommand.Parse("1 type=wingui,shellui");
            }
        }

        /// <summary>
        /// Gets or sets query name
        /// </summary>
        /// <value>The query name</value>
        public override string Name { get; set; }

        /// <summary>
        /// Gets or sets query description
        /// </summary>
        /// <value>The query description</value>
        public override string Description { get; set; }

        public override string Aql { get; set; }

        /// <summary>
        /// Indicates whether query can be modified. True for userdefined queries, otherwise false.
        /// </summary>
        public override bool AllowModify { get { return true; } }

        /// <summary>
        /// If query <see cref="AllowModify"/> is True, calling <see cref="Commit"/> saves all changes.
        /// </summary>
        public override void Commit() { }

        /// <summary>
        /// Indicates whether query is editable.
        /// </summary>
        public override bool IsEditable { get { return true; } }

        public override bool SupportVersion1Database { get { return false; } }

        /// <summary>
        /// Typed as Enum, so a check such as GroupBy.Equals(TypeOfGroupBy.Machine) boxes the
        /// constant and matches only when the stored value is a TypeOfGroupBy with the same value.
        /// The constructor always stores one, and any later assignment must do the same for the
        /// branches below to match.
        /// </summary>
        public Enum GroupBy { get; set; }

        /// <summary>
        /// Reports the properties of the factory that Run will use for the same GroupBy value.
        /// iPhase is not read, and uncommonProperties is returned as an empty list. Properties are
        /// keyed in a dictionary, so one listed twice appears once in commonProperties. For
        /// example, factory properties [A, B, A] give counts {A:2, B:1}, and commonProperties then
        /// holds A and B.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<GatewayDatabase.Query.Property> commonProperties, out ICollection<GatewayDatabase.Query.Property> uncommonProperties)
        {
            commonProperties = new List<GatewayDatabase.Query.Property>();
            uncommonProperties = new List<GatewayDatabase.Query.Property>();

            // Keys depend on the Equals and GetHashCode of Property, the dictionary's default
            // comparer, to collapse repeats.
            var commonPropertiesDict = new Dictionary<GatewayDatabase.Query.Property, int>();
            GatewayDatabase.Query.OutputFactory factory = null;

            // Uses the same three-way factory choice as Run; the two must stay in step so the
            // reported properties match the parsed outputs.
            if (GroupBy.Equals(TypeOfGroupBy.Machine))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsEventMachineGroupFactory();
            }
            else if (GroupBy.Equals(TypeOfGroupBy.User))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsEventUserGroupFactory();
            }
            else if (GroupBy.Equals(TypeOfGroupBy.DzRole))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsEventDzRoleGroupFactory();
            }

            foreach (GatewayDatabase.Query.Property property in factory.Properties)
            {
                int count;

                // A repeated property updates the stored count instead of calling Add, which would
                // throw on a duplicate key.
                if (commonPropertiesDict.TryGetValue(property, out count) == true)
                {
                    commonPropertiesDict[property] = count + 1;
                }
                else
                {
                    commonPropertiesDict.Add(property, 1);
                }
            }

            // Only the distinct keys are copied out. An empty factory property list leaves
            // commonProperties empty.
            foreach (KeyValuePair<GatewayDatabase.Query.Property, int> kvp in commonPropertiesDict)
            {
                commonProperties.Add(kvp.Key);
            }
        }

        /// <summary>
        /// Runs as an iterator, so nothing here, including the stored procedure call, happens until
        /// the caller starts enumerating, and GroupBy and Connection are read at that moment.
        /// Machine and User grouping both call AuditEventGetGroupBy with a column name, while
        /// DzRole calls AuditEventGetRole with only the database id. expandedGroups and
        /// isAuditRoleQuery are not read.
        /// </summary>
        public override IEnumerable<GatewayDatabase.Query.Output> Run(int auditDatabaseId, IList<GatewayDatabase.Query.Group> expandedGroups, bool isAuditRoleQuery)
        {
            GatewayDatabase.Query.OutputFactory factory = null;
            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output> outputs = null;

            if (GroupBy.Equals(TypeOfGroupBy.Machine))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsEventMachineGroupFactory();
                // The group column is sent as the ToString of the AuditTrailEvent member, so
                // renaming that member changes the text the procedure receives.
                outputs = GatewayDatabase.StoredProcedures.AuditEventGetGroupBy.Execute(this.Connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.AuditEventGetGroupBy.Input(GatewayDatabase.Tables.AuditTrailEvent.Machine.ToString(), auditDatabaseId));
            }
            else if (GroupBy.Equals(TypeOfGroupBy.User))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsEventUserGroupFactory();
                outputs = GatewayDatabase.StoredProcedures.AuditEventGetGroupBy.Execute(this.Connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.AuditEventGetGroupBy.Input(GatewayDatabase.Tables.AuditTrailEvent.User.ToString(), auditDatabaseId));
            }
            else if (GroupBy.Equals(TypeOfGroupBy.DzRole))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsEventDzRoleGroupFactory();
                // The role procedure takes no column argument; auditDatabaseId alone selects what
                // it reads.
                outputs = GatewayDatabase.StoredProcedures.AuditEventGetRole.Execute(this.Connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.AuditEventGetRole.Input(auditDatabaseId));
            }

            // Each procedure row is parsed by the factory chosen above and yielded one at a time,
            // as the caller consumes them.
            foreach (GatewayDatabase.StoredProcedures.QueryRun.Output spOutput in outputs)
            {
                GatewayDatabase.Query.Output output = factory.Parse(spOutput);

                yield return output;
            }
        }

        /// <summary>
        /// Identifies the kind of group by trying casts in the order user, machine, role, then
        /// builds a QueryEvent that carries the group's value. The value goes into the first
        /// constructor argument and into one further positional slot that depends on the kind: the
        /// third for user, the fourth for machine and the seventh for role. Every other string slot
        /// is empty.
        /// </summary>
        public override QueryBase GetNextLevelQuery(GatewayDatabase.Query.Output groupOutput)
        {
           // User is only the starting value; it changes only when the output is not a user group
           // and a later cast succeeds.
           TypeOfGroupBy nextGroupBy = TypeOfGroupBy.User;

            GatewayDatabase.Query.Groups.EventUserGroup userGroup = groupOutput as GatewayDatabase.Query.Groups.EventUserGroup;
            GatewayDatabase.Query.Groups.EventMachineGroup machineGroup = null;
            GatewayDatabase.Query.Groups.EventDzRoleGroup roleGroup = null;

            // The machine and role casts run only when the user cast fails, so an output that is a
            // user group is always handled as one.
            if (userGroup == null)
            {
                machineGroup = groupOutput as GatewayDatabase.Query.Groups.EventMachineGroup;
                if (machineGroup != null)
                {
                    nextGroupBy = TypeOfGroupBy.Machine;
                }
                else
                {
                    roleGroup = groupOutput as GatewayDatabase.Query.Groups.EventDzRoleGroup;
                    if (roleGroup != null)
                    {
                        nextGroupBy = TypeOfGroupBy.DzRole;
                    }
                }
            }

            QueryEvent nextQuery = null;

            switch (nextGroupBy)
            {
                case TypeOfGroupBy.User:
                    // Reads the value through the factory's key and casts it with as, so a
                    // non-string entry becomes null instead of throwing. For example, a user group
                    // holding svc01 yields QueryEvent(Connection, "svc01", "", "svc01", "", "",
                    // "", "", "").
                    string userName = userGroup[GatewayDatabase.Query.Groups.EventUserGroupFactory.UserName] as string;
                    nextQuery = new QueryEvent(this.Connection, userName, "", userName, "", "", "", "", "");
                    break;
                case TypeOfGroupBy.Machine:
                    string machine = machineGroup[GatewayDatabase.Query.Groups.EventMachineGroupFactory.MachineName] as string;
                    nextQuery = new QueryEvent(this.Connection, machine, "", "", machine, "", "", "", "");
                    break;
                case TypeOfGroupBy.DzRole:
                    string role = roleGroup[GatewayDatabase.Query.Groups.EventDzRoleGroupFactory.DzRole] as string;
                    nextQuery = new QueryEvent(this.Connection, role, "", "", "", "", "", role, "");
                    // Only the role drill-down sets ExactSearch; the user and machine queries keep
                    // whatever QueryEvent sets by default.
                    nextQuery.ExactSearch = true;
                    break;
            }
            return nextQuery;
        }
    }       // Class GroupByEvent


    /// <summary>
    /// Class: LoginReportGroupByQuery
    /// </summary>
    public class LoginReportGroupByQuery : QueryBase
    {
        bool m_isPredefined = true;

        /// <summary>
        /// Constructor used internally by the DbConfiuration class when initializing queries.
        /// </summary>
        public LoginReportGroupByQuery(Connection connection, string name, string description, string user, string machine, string eventLevel, TypeOfGroupBy typeOfGroupBy)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);
            Name = name;
            Description = description;
            User = user;
            Machine = machine;
            EventLevel = eventLevel;
            GroupBy = typeOfGroupBy;
        }   

        /// <summary>
        /// User, Machine and EventLevel reach the stored procedure unchanged on each Run.
        /// GetNextLevelQuery carries them into drill-down queries, so a user grouping keeps the
        /// Machine value, and a machine grouping keeps the User value.
        /// </summary>
        public string User { get; set; }

        public string Machine { get; set; }

        /// <summary>
        /// Stored as text and passed through AuditEventMetaData.ConvertLevel each time Run is
        /// enumerated, not when it is set.
        /// </summary>
        public string EventLevel { get; set; }

        /// <summary>
        /// When null, Run sends an empty string in place of a where clause. When set, Run sends its
        /// GetWhereClause text, and GetNextLevelQuery assigns it to the detail query.
        /// </summary>
        public GatewayDatabase.Query.Filter TimeFilter { get; set; }

        public bool ExactSearch { get; set; }

        public override GatewayDatabase.Query.AqlCommand AqlCommand
        {
            get
            {
                return GatewayDatabase.Query.AqlCommand.Parse("1 type=wingui,shellui");
            }
        }

        /// <summary>
        /// Gets or sets query name
        /// </summary>
        /// <value>The query name</value>
        public override string Name { get; set; }

        /// <summary>
        /// Gets or sets query description
        /// </summary>
        /// <value>The query description</value>
        public override string Description { get; set; }

        /// <summary>
        /// Copied onto each drill-down LoginReportQuery by GetNextLevelQuery; nothing else in this
        /// class reads it.
        /// </summary>
        public override string Aql { get; set; }

        /// <summary>
        /// Indicates whether query can be modified. True for userdefined queries, otherwise false.
        /// </summary>
        public override bool AllowModify { get { return true; } }

        /// <summary>
        /// If query <see cref="AllowModify"/> is True, calling <see cref="Commit"/> saves all changes.
        /// </summary>
        public override void Commit() { }

        /// <summary>
        /// Indicates whether query is editable.
        /// </summary>
        public override bool IsEditable { get { return true; } }

        public override bool SupportVersion1Database { get { return false; } }

        public Enum GroupBy { get; set; }

        /// <summary>
        /// Unlike GroupByEvent, only Machine and User choose a factory here, matching the two
        /// branches of Run. A property the factory lists more than once appears once in
        /// commonProperties.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<GatewayDatabase.Query.Property> commonProperties, out ICollection<GatewayDatabase.Query.Property> uncommonProperties)
        {
            commonProperties = new List<GatewayDatabase.Query.Property>();
            uncommonProperties = new List<GatewayDatabase.Query.Property>();

            var commonPropertiesDict = new Dictionary<GatewayDatabase.Query.Property, int>();
            GatewayDatabase.Query.OutputFactory factory = null;

            if (GroupBy.Equals(TypeOfGroupBy.Machine))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsLoginReportMachineGroupFactory();
            }
            else if (GroupBy.Equals(TypeOfGroupBy.User))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsLoginReportUserGroupFactory();
            }

            foreach (GatewayDatabase.Query.Property property in factory.Properties)
            {
                int count;

                if (commonPropertiesDict.TryGetValue(property, out count) == true)
                {
                    commonPropertiesDict[property] = count + 1;
                }
                else
                {
                    commonPropertiesDict.Add(property, 1);
                }
            }

            foreach (KeyValuePair<GatewayDatabase.Query.Property, int> kvp in commonPropertiesDict)
            {
                commonProperties.Add(kvp.Key);
            }
        }

        /// <summary>
        /// Lazy like the other Run methods. The time clause is built and GroupByLoginReportQueryV2
        /// runs only when enumeration begins, so any change to User, Machine, EventLevel or
        /// TimeFilter made before then is used. Both groupings send the same filters and the
        /// LoginReportQuery.LOGIN_EVENT_TYPES list; they differ only in the grouping column name.
        /// </summary>
        public override IEnumerable<GatewayDatabase.Query.Output> Run(int auditDatabaseId, IList<GatewayDatabase.Query.Group> expandedGroups, bool isAuditRoleQuery)
        {
            GatewayDatabase.Query.OutputFactory factory = null;
            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output> outputs = null;

            // A missing TimeFilter becomes an empty clause rather than null, so the procedure
            // input always receives a string.
            string theTimeFilterClause = (TimeFilter != null ? TimeFilter.GetWhereClause() : string.Empty);

            if (GroupBy.Equals(TypeOfGroupBy.Machine))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsLoginReportMachineGroupFactory();
                outputs = GatewayDatabase.StoredProcedures.GroupByLoginReportQueryV2.Execute(this.Connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.GroupByLoginReportQueryV2.Input(this.User, this.Machine, LoginReportQuery.LOGIN_EVENT_TYPES, AuditEventMetaData.ConvertLevel(EventLevel),
                        theTimeFilterClause, GatewayDatabase.Tables.AuditTrailEvent.Machine.ToString(), auditDatabaseId));
            }
            else if (GroupBy.Equals(TypeOfGroupBy.User))
            {
                factory = new GatewayDatabase.Query.Groups.WindowsLoginReportUserGroupFactory();
                outputs = GatewayDatabase.StoredProcedures.GroupByLoginReportQueryV2.Execute(this.Connection.ConnectionString,
                    new GatewayDatabase.StoredProcedures.GroupByLoginReportQueryV2.Input(this.User, this.Machine, LoginReportQuery.LOGIN_EVENT_TYPES, AuditEventMetaData.ConvertLevel(EventLevel),
                        theTimeFilterClause, GatewayDatabase.Tables.AuditTrailEvent.User.ToString(), auditDatabaseId));
            }

            foreach (GatewayDatabase.StoredProcedures.QueryRun.Output spOutput in outputs)
            {
                GatewayDatabase.Query.Output output = factory.Parse(spOutput);

                yield return output;
            }
        }

        /// <summary>
        /// Tries the user cast and then the machine cast, and builds a LoginReportQuery that keeps
        /// this query's Aql, TimeFilter, EventLevel and whichever of User or Machine is not being
        /// grouped. For example, grouping by machine with User u1 and picking group HOST1 gives
        /// LoginReportQuery(Connection, "HOST1", "", "u1", "HOST1", EventLevel).
        /// </summary>
        public override QueryBase GetNextLevelQuery(GatewayDatabase.Query.Output groupOutput)
        {
            TypeOfGroupBy nextGroupBy = TypeOfGroupBy.User;

            GatewayDatabase.Query.Groups.LoginReportUserGroup userGroup = groupOutput as GatewayDatabase.Query.Groups.LoginReportUserGroup;
            GatewayDatabase.Query.Groups.LoginReportMachineGroup machineGroup = null;

            if (userGroup == null)
            {
                machineGroup = groupOutput as GatewayDatabase.Query.Groups.LoginReportMachineGroup;
                if (machineGroup != null)
                {
                    nextGroupBy = TypeOfGroupBy.Machine;
                }
            }

            LoginReportQuery nextQuery = null;

            switch (nextGroupBy)
            {
                case TypeOfGroupBy.User:
                    string userName = userGroup[GatewayDatabase.Query.Groups.LoginReportUserGroupFactory.UserName] as string;
                    // The group's user takes the place of this query's User, while this.Machine
                    // and this.EventLevel pass through unchanged.
                    nextQuery = new LoginReportQuery(this.Connection, userName, "", userName, this.Machine, this.EventLevel);
                    nextQuery.Aql = this.Aql;
                    // Aql and TimeFilter are assigned after construction, so the detail query gets
                    // this query's Aql text and time filter as well.
                    nextQuery.TimeFilter = this.TimeFilter;
                    break;
                case TypeOfGroupBy.Machine:
                    string machine = machineGroup[GatewayDatabase.Query.Groups.LoginReportMachineGroupFactory.MachineName] as string;
                    nextQuery = new LoginReportQuery(this.Connection, machine, "", this.User, machine, this.EventLevel);
                    nextQuery.Aql = this.Aql;
                    nextQuery.TimeFilter = this.TimeFilter;
                    break;
            }
            return nextQuery;
        }
    }       // Class LoginReportGroupByQuery


    /// <summary>
    /// Class: UserActivityReportGroupByQuery
    /// </summary>
    public class UserActivityReportGroupByQuery : QueryBase
    {
        bool m_isPredefined = true;

        /// <summary>
        /// Constructor used internally by the DbConfiuration class when initializing queries.
        /// </summary>
        public UserActivityReportGroupByQuery(Connection connection, string name, string description, string user, string machine, TypeOfGroupBy typeOfGroupBy)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);
            Name = name;
            Description = description;
            User = user;
            Machine = machine;
            GroupBy = typeOfGroupBy;
        }

        /// <summary>
        /// Sent as given to GroupByUserActivityReportQuery each time Run is enumerated.
        /// </summary>
        public string User { get; set; }

        public string Machine { get; set; }

        public GatewayDatabase.Query.Filter TimeFilter { get; set; }

        /// <summary>
        /// Needed whenever TimeFilter is set, because Run then calls GetWhereClauseBigInt on it to
        /// build the second time clause. When TimeFilter is null, it is never read.
        /// </summary>
        public GatewayDatabase.Query.Predicates.DateTimePredicate WashEventTimePredicate { get; set; }

        public bool ExactSearch { get; set; }

        public override GatewayDatabase.Query.AqlCommand AqlCommand
        {
            get
            {
                return GatewayDatabase.Query.AqlCommand.Parse("1 type=wingui,shellui");
            }
        }

        /// <summary>
        /// Gets or sets query name
        /// </summary>
        /// <value>The query name</value>
        public override string Name { get; set; }

        /// <summary>
        /// Gets or sets query description
        /// </summary>
        /// <value>The query description</value>
        public override string Description { get; set; }

        public override string Aql { get; set; }

        /// <summary>
        /// Indicates whether query can be modified. True for userdefined queries, otherwise false.
        /// </summary>
        public override bool AllowModify { get { return true; } }

        /// <summary>
        /// If query <see cref="AllowModify"/> is True, calling <see cref="Commit"/> saves all changes.
        /// </summary>
        public override void Commit() { }

        /// <summary>
        /// Indicates whether query is editable.
        /// </summary>
        public override bool IsEditable { get { return true; } }

        public override bool SupportVersion1Database { get { return false; } }

        public Enum GroupBy { get; set; }

        /// <summary>
        /// Always uses UserActivityReportUserGroupFactory, whatever GroupBy holds, which is the
        /// same factory Run parses with. A property the factory lists more than once appears once
        /// in commonProperties.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<GatewayDatabase.Query.Property> commonProperties, out ICollection<GatewayDatabase.Query.Property> uncommonProperties)
        {
            commonProperties = new List<GatewayDatabase.Query.Property>();
            uncommonProperties = new List<GatewayDatabase.Query.Property>();

            var commonPropertiesDict = new Dictionary<GatewayDatabase.Query.Property, int>();
            GatewayDatabase.Query.OutputFactory factory = new GatewayDatabase.Query.Groups.UserActivityReportUserGroupFactory();

            foreach (GatewayDatabase.Query.Property property in factory.Properties)
            {
                int count;

                if (commonPropertiesDict.TryGetValue(property, out count) == true)
                {
                    commonPropertiesDict[property] = count + 1;
                }
                else
                {
                    commonPropertiesDict.Add(property, 1);
                }
            }

            foreach (KeyValuePair<GatewayDatabase.Query.Property, int> kvp in commonPropertiesDict)
            {
                commonProperties.Add(kvp.Key);
            }
        }

        /// <summary>
        /// Builds two time clauses from separate objects: a where clause from TimeFilter and a
        /// big-integer clause from WashEventTimePredicate, both empty when TimeFilter is null. The
        /// grouping column is always the name of TypeOfGroupBy.User, so GroupBy is not consulted.
        /// The procedure runs once for each enumeration of this method.
        /// </summary>
        public override IEnumerable<GatewayDatabase.Query.Output> Run(int auditDatabaseId, IList<GatewayDatabase.Query.Group> expandedGroups, bool isAuditRoleQuery)
        {
            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output> outputs = null;

            string theTimeFilterClause = (TimeFilter != null ? TimeFilter.GetWhereClause() : string.Empty);
            string theTimeFilterClauseBigInt = string.Empty;
            // The guard tests TimeFilter, not WashEventTimePredicate, so the two must be set
            // together.
            if (TimeFilter != null)
            {
                theTimeFilterClauseBigInt = this.WashEventTimePredicate.GetWhereClauseBigInt();
            }

            // In the procedure input, the big-integer clause comes before the where clause built
            // from TimeFilter; keep that order if either clause changes.
            outputs = GatewayDatabase.StoredProcedures.GroupByUserActivityReportQuery.Execute(this.Connection.ConnectionString,
                new GatewayDatabase.StoredProcedures.GroupByUserActivityReportQuery.Input(
                    this.User, this.Machine,  theTimeFilterClauseBigInt, theTimeFilterClause, TypeOfGroupBy.User.ToString (), auditDatabaseId));

            {
                // A fresh factory parses each procedure row as the caller enumerates.
                GatewayDatabase.Query.OutputFactory factory = new GatewayDatabase.Query.Groups.UserActivityReportUserGroupFactory();

                foreach (GatewayDatabase.StoredProcedures.QueryRun.Output spOutput in outputs)
                {
                    GatewayDatabase.Query.Output output = factory.Parse(spOutput);

                    yield return output;
                }
            }
        }
    }       // Class UserActivityReportGroupByQuery


    /// <summary>
    /// Class: PrivilegedActivityReportGroupByQuery
    /// </summary>
    public class PrivilegedActivityReportGroupByQuery : QueryBase
    {
        /// <summary>
        /// Refilled by PrepareQueryData on every run with the audit store databases whose event
        /// groups decide which event types are sent.
        /// </summary>
        Database[] m_databases;
        bool m_isPredefined = true;
        /// <summary>
        /// Event types for the current run, kept in their order within PRIV_EVENT_TYPES and without
        /// repeats. The list is rebuilt by PrepareQueryData and joined with ';' for the procedure.
        /// </summary>
        private List<string> m_eventTypes = new List<string>();

        /// <summary>
        /// Constructor used internally by the DbConfiuration class when initializing queries.
        /// </summary>
        public PrivilegedActivityReportGroupByQuery(Connection connection, string name, string description, string user, string machine, TypeOfGroupBy typeOfGroupBy)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);
            Name = name;
            Description = description;
            User = user;
            Machine = machine;
            GroupBy = typeOfGroupBy;
        }

        public string User { get; set; }

        public string Machine { get; set; }

        public GatewayDatabase.Query.Filter TimeFilter { get; set; }

        /// <summary>
        /// Read by Run whenever TimeFilter is non-null, together with AuditEventTimeFilter below,
        /// so all three must be set together.
        /// </summary>
        public GatewayDatabase.Query.Predicates.DateTimePredicate WashEventTimePredicate { get; set; }

        /// <summary>
        /// Supplies a third where clause, sent after the two clauses built from TimeFilter and
        /// WashEventTimePredicate.
        /// </summary>
        public GatewayDatabase.Query.Filter AuditEventTimeFilter { get; set; }

        public bool ExactSearch { get; set; }

        public override GatewayDatabase.Query.AqlCommand AqlCommand
        {
            get
            {
                return GatewayDatabase.Query.AqlCommand.Parse("1 type=wingui,shellui");
            }
        }

        /// <summary>
        /// Gets or sets query name
        /// </summary>
        /// <value>The query name</value>
        public override string Name { get; set; }

        /// <summary>
        /// Gets or sets query description
        /// </summary>
        /// <value>The query description</value>
        public override string Description { get; set; }

        public override string Aql { get; set; }

        /// <summary>
        /// Indicates whether query can be modified. True for userdefined queries, otherwise false.
        /// </summary>
        public override bool AllowModify { get { return true; } }

        /// <summary>
        /// If query <see cref="AllowModify"/> is True, calling <see cref="Commit"/> saves all changes.
        /// </summary>
        public override void Commit() { }

        /// <summary>
        /// Indicates whether query is editable.
        /// </summary>
        public override bool IsEditable { get { return true; } }

        public override bool SupportVersion1Database { get { return false; } }

        public Enum GroupBy { get; set; }

        /// <summary>
        /// Fixed to PrivilegedActivityReportUserGroupFactory regardless of GroupBy, matching Run. A
        /// property the factory lists more than once appears once in commonProperties.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<GatewayDatabase.Query.Property> commonProperties, out ICollection<GatewayDatabase.Query.Property> uncommonProperties)
        {
            commonProperties = new List<GatewayDatabase.Query.Property>();
            uncommonProperties = new List<GatewayDatabase.Query.Property>();

            var commonPropertiesDict = new Dictionary<GatewayDatabase.Query.Property, int>();
            GatewayDatabase.Query.OutputFactory factory = new GatewayDatabase.Query.Groups.PrivilegedActivityReportUserGroupFactory();

            foreach (GatewayDatabase.Query.Property property in factory.Properties)
            {
                int count;

                if (commonPropertiesDict.TryGetValue(property, out count) == true)
                {
                    commonPropertiesDict[property] = count + 1;
                }
                else
                {
                    commonPropertiesDict.Add(property, 1);
                }
            }

            foreach (KeyValuePair<GatewayDatabase.Query.Property, int> kvp in commonPropertiesDict)
            {
                commonProperties.Add(kvp.Key);
            }
        }

        /// <summary>
        /// Rebuilds m_eventTypes from PRIV_EVENT_TYPES, keeping only the types found in the event
        /// groups returned for the audit store databases. Clearing first stops repeated runs from
        /// piling up entries. For example, if the constant listed A;B;A;C and the groups held A and
        /// C, m_eventTypes would become [A, C] and Run would send "A;C".
        /// </summary>
        private void PrepareQueryData()
        {
            {
                AuditStoreDatabasesHelper auditHelper = new AuditStoreDatabasesHelper(this.Connection);
                // Queried on every call, so the database list reflects the store as it is when
                // enumeration starts.
                m_databases = auditHelper.GetAuditStoreDatabases2(true);

                m_eventTypes.Clear();


                // List Contains compares strings with the default ordinal, case-sensitive
                // equality, so a type must match a group name exactly.
                List<string> eventGroupList = AuditEventMetaData.GetAllEventGroups(this.Connection, m_databases, true);
                foreach (string eventType in PrivilegedActivityReportQuery.PRIV_EVENT_TYPES.Split(new char[] { ';' }))
                {
                    if (eventGroupList.Contains(eventType) == true)
                    {
                        // Skips a type that is already present, so a type listed twice in the
                        // constant is sent only once.
                        if (m_eventTypes.Contains(eventType) == false)
                        {
                            m_eventTypes.Add(eventType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three time clauses are built before PrepareQueryData, and all are empty when
        /// TimeFilter is null. As an iterator, none of this runs until enumeration begins, and each
        /// new enumeration repeats the database and event group lookup.
        /// </summary>
        public override IEnumerable<GatewayDatabase.Query.Output> Run(int auditDatabaseId, IList<GatewayDatabase.Query.Group> expandedGroups, bool isAuditRoleQuery)
        {
            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output> outputs = null;

            string theTimeFilterClause = (TimeFilter != null ? TimeFilter.GetWhereClause() : string.Empty);
            string theTimeFilterClauseBigInt = string.Empty;
            string theAuditEventTimeFilterClause = string.Empty;
            if (TimeFilter != null)
            {
                theTimeFilterClauseBigInt = this.WashEventTimePredicate.GetWhereClauseBigInt();
                theAuditEventTimeFilterClause = this.AuditEventTimeFilter.GetWhereClause();
            }

            PrepareQueryData();

            // Joins the types with ';', the separator PrepareQueryData split on. If no type
            // matched, string.Join sends an empty string. The grouping column is always the name
            // of TypeOfGroupBy.User.
            outputs = GatewayDatabase.StoredProcedures.GroupByPrivilegedActivityReportQueryV2.Execute(this.Connection.ConnectionString,
                new GatewayDatabase.StoredProcedures.GroupByPrivilegedActivityReportQueryV2.Input(this.User, this.Machine, theTimeFilterClauseBigInt, theTimeFilterClause, theAuditEventTimeFilterClause, string.Join(";", m_eventTypes.ToArray()), TypeOfGroupBy.User.ToString(), auditDatabaseId));

            {
                GatewayDatabase.Query.OutputFactory factory = new GatewayDatabase.Query.Groups.PrivilegedActivityReportUserGroupFactory();

                foreach (GatewayDatabase.StoredProcedures.QueryRun.Output spOutput in outputs)
                {
                    GatewayDatabase.Query.Output output = factory.Parse(spOutput);

                    yield return output;
                }
            }
        }
    }   // Class PrivilegedActivityReportGroupByQuery


    /// <summary>
    /// Class: ZoneAdminReportGroupByQuery
    /// </summary>
    public class ZoneAdminReportGroupByQuery : QueryBase
    {
        /// <summary>
        /// Holds one event type with no ';', so the split in PrepareQueryData yields only this
        /// entry, and m_eventTypes ends with that type or with nothing.
        /// </summary>
        const string ZONE_ADMIN_EVENT_TYPES = "Zone Administration";
        Database[] m_databases;
        bool m_isPredefined = true;
        private List<string> m_eventTypes = new List<string>();

        /// <summary>
        /// Constructor used internally by the DbConfiuration class when initializing queries.
        /// </summary>
        public ZoneAdminReportGroupByQuery(Connection connection, string name, string description, string user, string machine, TypeOfGroupBy typeOfGroupBy)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);
            Name = name;
            Description = description;
            User = user;
            Machine = machine;
            GroupBy = typeOfGroupBy;
        }

        public string User { get; set; }

        public string Machine { get; set; }

        /// <summary>
        /// When null, Run sends an empty where clause. This is the only time clause this procedure
        /// receives.
        /// </summary>
        public GatewayDatabase.Query.Filter TimeFilter { get; set; }

        public bool ExactSearch { get; set; }

        public override GatewayDatabase.Query.AqlCommand AqlCommand
        {
            get
            {
                // Parses a fresh command on each get; unlike the other four classes, its AQL text
                // lists only the wingui type.
                return GatewayDatabase.Query.AqlCommand.Parse("1 type=wingui");
            }
        }

        /// <summary>
        /// Gets or sets query name
        /// </summary>
        /// <value>The query name</value>
        public override string Name { get; set; }

        /// <summary>
        /// Gets or sets query description
        /// </summary>
        /// <value>The query description</value>
        public override string Description { get; set; }

        public override string Aql { get; set; }

        /// <summary>
        /// Indicates whether query can be modified. True for userdefined queries, otherwise false.
        /// </summary>
        public override bool AllowModify { get { return true; } }

        /// <summary>
        /// If query <see cref="AllowModify"/> is True, calling <see cref="Commit"/> saves all changes.
        /// </summary>
        public override void Commit() { }

        /// <summary>
        /// Indicates whether query is editable.
        /// </summary>
        public override bool IsEditable { get { return true; } }

        public override bool SupportVersion1Database { get { return false; } }

        public Enum GroupBy { get; set; }

        /// <summary>
        /// Fixed to ZoneAdminReportUserGroupFactory, the factory Run parses with, so GroupBy has no
        /// effect on the reported properties. A property the factory lists more than once appears
        /// once in commonProperties.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<GatewayDatabase.Query.Property> commonProperties, out ICollection<GatewayDatabase.Query.Property> uncommonProperties)
        {
            commonProperties = new List<GatewayDatabase.Query.Property>();
            uncommonProperties = new List<GatewayDatabase.Query.Property>();

            var commonPropertiesDict = new Dictionary<GatewayDatabase.Query.Property, int>();
            GatewayDatabase.Query.OutputFactory factory = new GatewayDatabase.Query.Groups.ZoneAdminReportUserGroupFactory();
            
            foreach (GatewayDatabase.Query.Property property in factory.Properties)
            {
                int count;

                if (commonPropertiesDict.TryGetValue(property, out count) == true)
                {
                    commonPropertiesDict[property] = count + 1;
                }
                else
                {
                    commonPropertiesDict.Add(property, 1);
                }
            }

			foreach (KeyValuePair<GatewayDatabase.Query.Property, int> kvp in commonPropertiesDict)
			{
				commonProperties.Add(kvp.Key);
			}
		}

        /// <summary>
        /// Filters like the privileged report but against ZONE_ADMIN_EVENT_TYPES: the constant's
        /// type is kept only when it appears in the event groups returned for the audit store
        /// databases.
        /// </summary>
        private void PrepareQueryData()
        {
            {
                AuditStoreDatabasesHelper auditHelper = new AuditStoreDatabasesHelper(this.Connection);
                m_databases = auditHelper.GetAuditStoreDatabases2(true);

                m_eventTypes.Clear();


                List<string> eventGroupList = AuditEventMetaData.GetAllEventGroups(this.Connection, m_databases, true);
                foreach (string eventType in ZONE_ADMIN_EVENT_TYPES.Split(new char[] { ';' }))
                {
                    if (eventGroupList.Contains(eventType) == true)
                    {
                        if (m_eventTypes.Contains(eventType) == false)
                        {
                            m_eventTypes.Add(eventType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazy: the time clause, the event type refresh and GroupByZoneAdminReportQueryV2 all run
        /// only when enumeration starts. The grouping column is always the name of
        /// TypeOfGroupBy.User.
        /// </summary>
        public override IEnumerable<GatewayDatabase.Query.Output> Run(int auditDatabaseId, IList<GatewayDatabase.Query.Group> expandedGroups, bool isAuditRoleQuery)
        {
            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output> outputs = null;

            string theTimeFilterClause = (TimeFilter != null ? TimeFilter.GetWhereClause() : string.Empty);

            PrepareQueryData();

            // If the event groups lack the zone type, the joined list sent to the procedure is an
            // empty string.
            outputs = GatewayDatabase.StoredProcedures.GroupByZoneAdminReportQueryV2.Execute(this.Connection.ConnectionString,
                new GatewayDatabase.StoredProcedures.GroupByZoneAdminReportQueryV2.Input(this.User, this.Machine, theTimeFilterClause, string.Join(";", m_eventTypes.ToArray()), TypeOfGroupBy.User.ToString(), auditDatabaseId));
                    
            {
                // Rows are parsed into outputs one at a time as the caller enumerates.
                GatewayDatabase.Query.OutputFactory factory = new GatewayDatabase.Query.Groups.ZoneAdminReportUserGroupFactory ();

                foreach (GatewayDatabase.StoredProcedures.QueryRun.Output spOutput in outputs)
                {
                    GatewayDatabase.Query.Output output = factory.Parse(spOutput);

                    yield return output;
                }
            }
        }
    }       // Class ZoneAdminReportGroupByQuery
}
