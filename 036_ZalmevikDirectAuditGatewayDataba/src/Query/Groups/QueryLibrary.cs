/*
 * Turns QueryRun output rows into report groups keyed by user, date or machine. Each GroupFactory
 * subclass registers its Property objects in its constructor, each tied to a table column or a
 * GroupStatistic. It names the columns it needs in DbColumns, sorts ascending on one column, and
 * adjusts raw values in GetPropertyValue. The GroupOutput attribute names the Group type to build,
 * and the two report factories' Parse methods construct it by reflection from the factory and the
 * row. LimitFilterForGroup rewrites a base filter so it selects only one group's rows, and each
 * Group derives its InternalKey from its key column, throwing when that column is DBNull.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    /// <summary>
    /// Groups monitored-command report rows by SyscallCommand.UserName, with no level beneath:
    /// GetNextLevel returns null.
    /// </summary>
    public class MonitoredCommandReportUserGroup : Group
    {
        protected internal MonitoredCommandReportUserGroup(MonitoredCommandReportUserGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // A DBNull value stops key building with an ApplicationException; any other value
                // is cast to string, so a non-string value would throw InvalidCastException
                // instead.
                object val = this[Tables.SyscallCommand.UserName];

                if (val is DBNull)
                {
                    throw new System.ApplicationException("Missing SyscallCommand.UserName in QueryRun.Output");
                }

                return (string)val;
            }
        }

        /// <summary>
        /// Returns null instead of a child Output, so this group cannot be expanded further.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

    /// <summary>
    /// GroupOutput names FileMonitorReportUserGroup as the type that Parse builds for each row;
    /// this factory groups and sorts ascending by SyscallFilemon.UserName.
    /// </summary>
    [GroupOutput(typeof(FileMonitorReportUserGroup))]
    public class FileMonitorReportUserGroupFactory : GroupFactory
    {
        public FileMonitorReportUserGroupFactory()
            : base()
        {
            // Maps the shared UserName Property to the SyscallFilemon.UserName column, which the
            // base GetPropertyValue then resolves.
            AddProperty(FileMonitorReportUserGroupFactory.UserName, Tables.SyscallFilemon.UserName);
        }

        public override String Name
        {
            get { return "User"; }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                return new Enum[] { Tables.SyscallFilemon.UserName };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return Tables.SyscallFilemon.UserName;
            }
        }

        protected internal override Boolean IsAscending
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Static, so every instance of this factory and each of its clones share one Property
        /// object.
        /// </summary>
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, isShow: true, isBrowseable: false);

        public override object GetPropertyValue(Output output, Property property)
        {
            object retVal = base.GetPropertyValue(output, property);

            return retVal;
        }

        /// <summary>
        /// Builds the group by reflection from the GroupOutput attribute on the runtime factory
        /// type, then invokes the matching constructor with this factory and the row. Returns null
        /// when the attribute is missing, no matching constructor exists, or the built object is
        /// not a FileMonitorReportUserGroup.
        /// </summary>
        public override Output Parse(GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            Group group = null;

            Type type = this.GetType();

            GroupOutputAttribute attribute = Attribute.GetCustomAttribute(type, typeof(GroupOutputAttribute)) as GroupOutputAttribute;

            if (attribute != null)
            {
                // NonPublic is needed because the group constructor is protected internal; the
                // parameter list asks for this factory's runtime type followed by QueryRun.Output.
                System.Reflection.ConstructorInfo constructor = attribute.Type.GetConstructor(
                    System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public,
                    null,
                    new Type[] { type, typeof(GatewayDatabase.StoredProcedures.QueryRun.Output) },
                    null);

                if (constructor != null)
                {
                    group = constructor.Invoke(new Object[] { this, queryOutput }) as FileMonitorReportUserGroup;
                }
            }

            return group;
        }

        /// <summary>
        /// Creates a fresh factory of the same concrete type, then lets CloneBaseMembersTo copy the
        /// base state onto it, so Parse on the clone still finds the same GroupOutput attribute.
        /// </summary>
        public override object Clone()
        {
            FileMonitorReportUserGroupFactory clone = new FileMonitorReportUserGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    /// <summary>
    /// Keyed by SyscallFilemon.UserName exactly as stored, with no level beneath: GetNextLevel
    /// returns null.
    /// </summary>
    public class FileMonitorReportUserGroup : Group
    {
        protected internal FileMonitorReportUserGroup(FileMonitorReportUserGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                object val = this[Tables.SyscallFilemon.UserName];

                if (val is DBNull)
                {
                    throw new System.ApplicationException("Missing SyscallFilemon.UserName in QueryRun.Output");
                }

                return (string)val;
            }
        }

        public override Output GetNextLevel()
        {
            return null;
        }
    }


    /// <summary>
    /// Same shape as the file-monitor factory, but over SyscallCommand.UserName, and Parse builds
    /// CommandDetailReportUserGroup.
    /// </summary>
    [GroupOutput(typeof(CommandDetailReportUserGroup))]
    public class CommandDetailReportUserGroupFactory : GroupFactory
    {
        public CommandDetailReportUserGroupFactory()
            : base()
        {
            AddProperty(CommandDetailReportUserGroupFactory.UserName, Tables.SyscallCommand.UserName);
        }

        public override String Name
        {
            get { return "User"; }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                return new Enum[] { Tables.SyscallCommand.UserName };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return Tables.SyscallCommand.UserName;
            }
        }

        protected internal override Boolean IsAscending
        {
            get
            {
                return true;
            }
        }

        public static readonly Property UserName = new Property("User", PropertyType.String, 300, isShow: true, isBrowseable: false);

        public override object GetPropertyValue(Output output, Property property)
        {
            object retVal = base.GetPropertyValue(output, property);

            return retVal;
        }

        /// <summary>
        /// Mirrors the file-monitor Parse: null comes back when the attribute or a matching
        /// constructor is missing, or when the result is not a CommandDetailReportUserGroup.
        /// </summary>
        public override Output Parse(GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            Group group = null;

            Type type = this.GetType();

            GroupOutputAttribute attribute = Attribute.GetCustomAttribute(type, typeof(GroupOutputAttribute)) as GroupOutputAttribute;

            if (attribute != null)
            {
                System.Reflection.ConstructorInfo constructor = attribute.Type.GetConstructor(
                    System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public,
                    null,
                    new Type[] { type, typeof(GatewayDatabase.StoredProcedures.QueryRun.Output) },
                    null);

                if (constructor != null)
                {
                    group = constructor.Invoke(new Object[] { this, queryOutput }) as CommandDetailReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            CommandDetailReportUserGroupFactory clone = new CommandDetailReportUserGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    /// <summary>
    /// Keyed by SyscallCommand.UserName exactly as stored; GetNextLevel returns null, as in the
    /// other report user groups.
    /// </summary>
    public class CommandDetailReportUserGroup : Group
    {
        protected internal CommandDetailReportUserGroup(CommandDetailReportUserGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                object val = this[Tables.SyscallCommand.UserName];

                if (val is DBNull)
                {
                    throw new System.ApplicationException("Missing SyscallCommand.UserName in QueryRun.Output");
                }

                return (string)val;
            }
        }

        public override Output GetNextLevel()
        {
            return null;
        }
    }


    /// <summary>
    /// Abstract base for the per-target date factories; it buckets session rows by the local
    /// calendar day of Session.StartTime.
    /// </summary>
    [GroupOutput(typeof(DateGroup))]
    public abstract class DateGroupFactory : GroupFactory
    {
        public DateGroupFactory()
            : base()
        {
            // TotalAuditStores is registered although DbColumns does not request it, so
            // GetPropertyValue supplies 1 whenever it reads DBNull.
            AddProperty(DateGroupFactory.Date, Tables.Session.StartTime);
            AddProperty(DateGroupFactory.TotalSessions, GroupStatistic.TotalSessions);
            AddProperty(DateGroupFactory.TotalUsers, GroupStatistic.TotalUsers);
            AddProperty(DateGroupFactory.TotalMachines, GroupStatistic.TotalMachines);
            AddProperty(DateGroupFactory.TotalAuditStores, GroupStatistic.TotalAuditStores);
        }

        /// <summary>
        /// Narrows a base filter to one date group. Existing "time" predicates are folded into one
        /// DateTimeRange, bounded by the group's local day and turned back into predicates under
        /// the same key, while every other keyword list is kept as it is.
        /// </summary>
        protected internal override Filter LimitFilterForGroup(Plugins plugin, Filter baseFilter, Group group)
        {
            // Splits the filter into lists keyed by predicate keyword; as the loop below shows, a
            // list can hold NotFilter wrappers as well as bare predicates.
            Dictionary<string, List<Filter>> filters = Filter.GetNotFiltersAndPredicates(baseFilter);

            List<Filter> timeFilters;            
            // A missing list is stored under the same "time" key, so the predicates added later
            // reach the entry that GetFilter reads.
            if (!filters.TryGetValue("time", out timeFilters))
            {
                timeFilters = new List<Filter>();
                filters["time"] = timeFilters;
            }

            DateTimePredicate.DateTimeRange range;
            if (timeFilters.Count > 0)
            {
                // Starts from Empty, so the first Or contributes only that predicate's own range.
                range = DateTimePredicate.DateTimeRange.Empty;
                foreach (Filter filter in timeFilters)
                {
                    // Each entry must be a DateTimePredicate or a NotFilter around one; any other
                    // filter type under "time" makes this cast throw InvalidCastException.
                    DateTimePredicate predicate = filter is NotFilter ? (DateTimePredicate)((NotFilter)filter).Filter : (DateTimePredicate)filter;

                    // The flag tells FromPredicate whether the predicate was negated, so a NOT
                    // keeps its meaning after being unwrapped.
                    range = range.Or(DateTimePredicate.DateTimeRange.FromPredicate(predicate, filter is NotFilter));
                }

                // Clear the likely filter list since it is no longer need and we folded the date/time 
                // filter into the result date/time range fields.
                timeFilters.Clear();
            }
            else
            {
                // With no time filter, the range starts as All, so only the day bounds below
                // restrict it.
                range = DateTimePredicate.DateTimeRange.All;
            }

            // ToLocalTime treats a value of unspecified kind as UTC, which matches
            // DateGroup.InternalKey, where the value is marked UTC explicitly before conversion.
            DateTime startTime = ((DateTime)group[Tables.Session.StartTime]).ToLocalTime();
            DateTime equalOrMore = startTime.Date;
            // equalOrMore is local midnight of the group's day and lessThan is the next midnight,
            // so a start at 14:25 gives 00:00 that day and 00:00 the following day.
            DateTime lessThan = startTime.Date.AddDays(1);

            range = range.And(equalOrMore, lessThan);
            // The plugin supplies the "time" predicate factory for this factory's TargetKeyword;
            // the cast requires it to be a DateTimePredicateFactory.
            DateTimePredicateFactory timeFactory = (DateTimePredicateFactory)plugin.CreatePredicateFactory(this.TargetKeyword, "time");
            foreach (DateTimePredicate predicate in range.ToPredicate(timeFactory))
            {
                timeFilters.Add(predicate);
            }
            return Filter.GetFilter(filters);
        }

        public override String Name
        {
            get { return "Date"; }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                // Requests the start time, the audit store id and three counts; TotalAuditStores
                // is not among them.
                return new Enum[] { Tables.Session.StartTime, Tables.Session.AuditStoreId, GroupStatistic.TotalSessions, GroupStatistic.TotalMachines, GroupStatistic.TotalUsers};
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return Tables.Session.StartTime;
            }
        }

        protected internal override Boolean IsAscending
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// GetPropertyValue chooses its formatting by comparing the requested property with these
        /// shared static instances through Equals.
        /// </summary>
        public static readonly Property Date = new Property("Date", PropertyType.String, 300, isShow: true, isBrowseable: false);
        public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120);
        public static readonly Property TotalUsers = new Property("Number of Users", PropertyType.Integer, 120);
        public static readonly Property TotalMachines = new Property("Number of Machines", PropertyType.Integer, 120);
        public static readonly Property TotalAuditStores = new Property("Number of Audit Stores", PropertyType.Integer, 140, isShow: true, isBrowseable: false);

        public override object GetPropertyValue(Output output, Property property)
        {
            object retVal = base.GetPropertyValue(output, property);

            if (property.Equals(DateGroupFactory.Date))
            {
                // A DateTime is shown as a local short date in the current culture; any other
                // value, such as DBNull, passes through unchanged.
                retVal = retVal is System.DateTime ? ((System.DateTime)retVal).ToLocalTime().ToShortDateString() : retVal;
            }
            else if (property.Equals(DateGroupFactory.TotalAuditStores))
            {
                // A missing audit-store count is shown as 1.
                if (retVal == DBNull.Value)
                {
                    retVal = 1;
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Registers the date grouping under the keyword "date" for the WindowsAudit target; the Unix
    /// and X11 classes below do the same for their own targets and differ only in the type Clone
    /// creates.
    /// </summary>
    [GroupKeyword("date", typeof(TargetTypes.WindowsAudit))]
    public class WindowsDateGroupFactory : DateGroupFactory
    {
        /// <summary>
        /// Each leaf class defines Clone because the abstract base cannot be instantiated, and the
        /// copy must keep the leaf type.
        /// </summary>
        public override object Clone()
        {
            WindowsDateGroupFactory clone = new WindowsDateGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("date", typeof(TargetTypes.UnixAudit))]
    public class UnixDateGroupFactory : DateGroupFactory
    {
        public override object Clone()
        {
            UnixDateGroupFactory clone = new UnixDateGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("date", typeof(TargetTypes.X11Audit))]
    public class X11DateGroupFactory : DateGroupFactory
    {
        public override object Clone()
        {
            X11DateGroupFactory clone = new X11DateGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }
    public class DateGroup : Group
    {
        protected internal DateGroup(DateGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                object val = this[Tables.Session.StartTime];
                if (val is DBNull)
                {
                    throw new System.ApplicationException("Missing StartTime in QueryRun.Output");
                }

                // SpecifyKind marks the raw value as UTC without shifting it, so ToLocalTime
                // converts it; in a zone at UTC+2, a stored 23:30 becomes 01:30 and is keyed under
                // the next day.
                DateTime startTime = DateTime.SpecifyKind((DateTime)val, DateTimeKind.Utc);
                // The '/' in the custom pattern is replaced by the current culture's date
                // separator.
                return startTime.ToLocalTime().ToString("M/d/yyyy");
            }
        }
    }

    /// <summary>
    /// Buckets session rows by Session.MachineName and registers the name with session, user and
    /// audit-store counts.
    /// </summary>
    [GroupOutput(typeof(MachineGroup))]
    public abstract class MachineGroupFactory : GroupFactory
    {
        public MachineGroupFactory()
            : base()
        {
            AddProperty(MachineGroupFactory.MachineName, Tables.Session.MachineName);
            AddProperty(MachineGroupFactory.TotalSessions, GroupStatistic.TotalSessions);
            AddProperty(MachineGroupFactory.TotalUsers, GroupStatistic.TotalUsers);
            AddProperty(MachineGroupFactory.TotalAuditStores, GroupStatistic.TotalAuditStores);
        }


        /// <summary>
        /// Keeps every keyword list from the split filter except "machine", which is replaced by a
        /// single exact-match predicate on this group's machine name, so any machine predicates
        /// already in the filter are dropped.
        /// </summary>
        protected internal override Filter LimitFilterForGroup(Plugins plugin, Filter filter, Group group)
        {
            Dictionary<string, List<Filter>> filters = Filter.GetNotFiltersAndPredicates(filter);

            List<Filter> machineFilters = new List<Filter>();
            StringPredicateFactory factory = (StringPredicateFactory)plugin.CreatePredicateFactory(this.TargetKeyword, "machine");
            StringPredicate p = StringPredicate.Create(factory, StringPredicate.FilterType.ExactMatch, (string)group[Tables.Session.MachineName]);
            machineFilters.Add(p);
            filters["machine"] = machineFilters;

            return Filter.GetFilter(filters);
        }

        public override String Name
        {
            get { return "Machine"; }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                // Requests the machine name, the audit store id and two counts; TotalAuditStores
                // is again left out.
                return new Enum[] { Tables.Session.MachineName, Tables.Session.AuditStoreId, GroupStatistic.TotalSessions, GroupStatistic.TotalUsers};
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return Tables.Session.MachineName;
            }
        }

        protected internal override Boolean IsAscending
        {
            get
            {
                return true;
            }
        }

        public static readonly Property MachineName = new Property("Machine", PropertyType.String, 300, isShow: true, isBrowseable: false);
        public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120);
        public static readonly Property TotalUsers = new Property("Number of Users", PropertyType.Integer, 120);
        public static readonly Property TotalAuditStores = new Property("Number of Audit Stores", PropertyType.Integer, 140, isShow: true, isBrowseable: false);

        public override object GetPropertyValue(Output output, Property property)
        {
            object retVal = base.GetPropertyValue(output, property);

            // As in the date factory, a DBNull audit-store count is shown as 1.
            if (property.Equals(MachineGroupFactory.TotalAuditStores))
            {
                if (retVal == DBNull.Value)
                {
                    retVal = 1;
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Registers the machine grouping under the keyword "machine" for each of the three targets.
    /// </summary>
    [GroupKeyword("machine", typeof(TargetTypes.WindowsAudit))]
    public class WindowsMachineGroupFactory : MachineGroupFactory
    {
        public override object Clone()
        {
            WindowsMachineGroupFactory clone = new WindowsMachineGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("machine", typeof(TargetTypes.UnixAudit))]
    public class UnixMachineGroupFactory : MachineGroupFactory
    {
        public override object Clone()
        {
            UnixMachineGroupFactory clone = new UnixMachineGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("machine", typeof(TargetTypes.X11Audit))]
    public class X11MachineGroupFactory : MachineGroupFactory
    {
        public override object Clone()
        {
            X11MachineGroupFactory clone = new X11MachineGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    public class MachineGroup : Group
    {
        protected internal MachineGroup(MachineGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                object val = this[Tables.Session.MachineName];

                if (val is DBNull)
                {
                    throw new System.ApplicationException("Missing MachinePrincipal in QueryRun.Output");
                }

                // The key keeps the machine name's case as stored, unlike UserGroup, which
                // lowercases its key.
                return (string)val;
            }
        }
    }

    /// <summary>
    /// Buckets session rows by Session.UserName and registers the name with session, machine,
    /// logon-time and audit-store figures.
    /// </summary>
    [GroupOutput(typeof(UserGroup))]
    public abstract class UserGroupFactory : GroupFactory
    {
        public UserGroupFactory()
            : base()
        {
            AddProperty(UserGroupFactory.UserName, Tables.Session.UserName);
            AddProperty(UserGroupFactory.TotalSessions, GroupStatistic.TotalSessions);
            AddProperty(UserGroupFactory.TotalMachines, GroupStatistic.TotalMachines);
            AddProperty(UserGroupFactory.TotalLogonTime, GroupStatistic.TotalLogonTime);
            AddProperty(UserGroupFactory.TotalAuditStores, GroupStatistic.TotalAuditStores);
        }


        /// <summary>
        /// Replaces the "user" list with one exact-match predicate on this group's user name and
        /// keeps every other keyword list.
        /// </summary>
        protected internal override Filter LimitFilterForGroup(Plugins plugin, Filter filter, Group group)
        {
            Dictionary<string, List<Filter>> filters = Filter.GetNotFiltersAndPredicates(filter);

            List<Filter> userFilters = new List<Filter>();
            StringPredicateFactory factory = (StringPredicateFactory)plugin.CreatePredicateFactory(this.TargetKeyword, "user");
            StringPredicate p = StringPredicate.Create(factory, StringPredicate.FilterType.ExactMatch, (string)group[Tables.Session.UserName]);
            userFilters.Add(p);
            filters["user"] = userFilters;

            return Filter.GetFilter(filters);
        }

        public override String Name
        {
            get { return "User"; }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                // IsAdUser and AuditStoreId are requested, though no Property in this factory maps
                // to either of them.
                return new Enum[] { Tables.Session.UserName, Tables.Session.IsAdUser, Tables.Session.AuditStoreId, GroupStatistic.TotalSessions, GroupStatistic.TotalMachines, GroupStatistic.TotalLogonTime };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return Tables.Session.UserName;
            }
        }

        protected internal override Boolean IsAscending
        {
            get
            {
                return true;
            }
        }

        public static readonly Property UserName = new Property("User", PropertyType.String, 300, isShow: true, isBrowseable: false);
        public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120);
        public static readonly Property TotalMachines = new Property("Number of Machines", PropertyType.Integer, 120);
        public static readonly Property TotalAuditStores = new Property("Number of Audit Stores", PropertyType.Integer, 140, isShow: true, isBrowseable: false);
        /// <summary>
        /// Declared as String because GetPropertyValue replaces the numeric total with formatted
        /// text.
        /// </summary>
        public static readonly Property TotalLogonTime = new Property("Total Logon Time", PropertyType.String, 200, isShow: true, isBrowseable: false);

        public override object GetPropertyValue(Output output, Property property)
        {
            object retVal = base.GetPropertyValue(output, property);

            if (property.Equals(UserGroupFactory.TotalLogonTime))
            {
                // The unboxing cast needs a boxed long; a DBNull total would throw
                // InvalidCastException.
                long ms = (long)retVal;
                System.TimeSpan ts = new System.TimeSpan(ms);

                // A span of 1 day, 2 hours, 3 minutes and 4 seconds formats as "1 days 02:03:04";
                // d2 pads each time part to two digits, and parts below a second are dropped.
                retVal = string.Format("{0} days {1:d2}:{2:d2}:{3:d2}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            }
            else if (property.Equals(UserGroupFactory.TotalAuditStores))
            {
                if (retVal == DBNull.Value)
                {
                    retVal = 1;
                }
            }

            return retVal;
        }
    }


    /// <summary>
    /// Registers the user grouping under the keyword "user" for each of the three targets.
    /// </summary>
    [GroupKeyword("user", typeof(TargetTypes.WindowsAudit))]
    public class WindowsUserGroupFactory : UserGroupFactory
    {
        public override object Clone()
        {
            WindowsUserGroupFactory clone = new WindowsUserGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("user", typeof(TargetTypes.UnixAudit))]
    public class UnixUserGroupFactory : UserGroupFactory
    {
        public override object Clone()
        {
            UnixUserGroupFactory clone = new UnixUserGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("user", typeof(TargetTypes.X11Audit))]
    public class X11UserGroupFactory : UserGroupFactory
    {
        public override object Clone()
        {
            X11UserGroupFactory clone = new X11UserGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }
    public class UserGroup : Group
    {
        protected internal UserGroup(UserGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                object val = this[Tables.Session.UserName];

                if (val is DBNull)
                {
                    throw new System.ApplicationException("Missing AdUserSid in QueryRun.Output");
                }

                // Lowercases with the current culture, so names that differ only in case, such as
                // "Admin" and "admin", share the key "admin".
                return ((string)val).ToLower(CultureInfo.CurrentCulture);
            }
        }
    }
}
