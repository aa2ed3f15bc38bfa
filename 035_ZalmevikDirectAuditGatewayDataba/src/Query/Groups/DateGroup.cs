namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    #region System Namespaces

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// A GroupFactory that returns a DateGroup instance.
    /// </summary>
    [GroupOutput(typeof(DateGroup))]
    public abstract class DateGroupFactory : GroupFactory
    {
        #region Constructor

        /// <summary>
        /// The default constructor.
        /// </summary>
        public DateGroupFactory()
        {
            // Most complex first
            this.AddProperty(DateGroupFactory.Date, Tables.Session.StartTime);

            // Normal properties
            this.AddProperty(DateGroupFactory.TotalSessions, GroupStatistic.TotalSessions);
            // The order of AddProperty calls sets the order of the properties.
            this.AddProperty(DateGroupFactory.TotalUsers, GroupStatistic.TotalUsers);
            this.AddProperty(DateGroupFactory.TotalMachines, GroupStatistic.TotalMachines);
            this.AddProperty(DateGroupFactory.TotalAuditStores, GroupStatistic.TotalAuditStores);
        }

        #endregion

        /// <summary>
        /// Gets a filter with all conditions plus an additional condition that is specific to
        /// this group. The additional condition should replace any existing ones on the same column.
        /// </summary>
        /// <param name="plugin">The plugin this factory belongs to.</param>
        /// <param name="baseFilter">The filter that will be cloned.</param>
        /// <param name="group">The value of the group, acting as additional condition.</param>
        /// <returns>A new filter with all conditions plus one specific for this group.</returns>
        protected internal override Filter LimitFilterForGroup(Plugins plugin, Filter baseFilter, Group group)
        {
            // Retrieve the filters that are rooted at our target type.
            Dictionary<string, List<Filter>> notFilters = Filter.GetNotFiltersAndPredicates(baseFilter);

            // Get the old predicates, and prime the new one with them first.
            List<Filter> newPredicates;
            // Looks up the "time" predicates but stores new ones under Keyword. If Keyword is not
            // "time", the day limit goes under a different key from the one that was read.
            if (!notFilters.TryGetValue("time", out newPredicates))
            {
                // There were no existing filters for this factory, so make a new one.
                newPredicates = new List<Filter>();
                notFilters[Keyword] = newPredicates;
            }

            // Combine the existing time predicates into a single range.
            Predicates.DateTimePredicate.DateTimeRange allRanges;
            if (newPredicates.Count > 0)
            {
                allRanges = Predicates.DateTimePredicate.DateTimeRange.Empty;
                foreach (Filter filter in newPredicates)
                {
                    // A negated predicate is unwrapped here, and the negation is passed on so the
                    // range is inverted.
                    Predicates.DateTimePredicate childPredicate = (Predicates.DateTimePredicate)(filter is NotFilter ? ((NotFilter)filter).Filter : filter);
                    allRanges = allRanges.Or(Predicates.DateTimePredicate.DateTimeRange.FromPredicate(childPredicate, filter is NotFilter));
                }
                // The old predicates are cleared after being merged, so the merged range replaces
                // them instead of being added to them.
                newPredicates.Clear();
            }
            else
            {
                // There are no filters, so mimic a range of (all).
                allRanges = Predicates.DateTimePredicate.DateTimeRange.All;
            }

            // Limit to this review group
            DateTime dayTime = ((DateTime)group[Tables.Session.StartTime]).ToLocalTime();
            // Intersects with the local day from midnight to the next midnight. For a start time
            // of 3:00 on Mar 5 local, the range is Mar 5 00:00 to Mar 6 00:00.
            Predicates.DateTimePredicate.DateTimeRange sessionRange = allRanges.And
            (
                dayTime.Date,
                dayTime.Date.AddDays(1)
            );

            // Get the datetime predicates from our sessions
            Predicates.DateTimePredicateFactory timeFactory = (Predicates.DateTimePredicateFactory)plugin.CreatePredicateFactory(this.TargetKeyword, "time");
            foreach (Predicates.DateTimePredicate range in sessionRange.ToPredicate(timeFactory))
            {
                newPredicates.Add(range);
            }

            // Rebuilds the filter from the changed map. The other keywords' predicates are kept as
            // they were.
            return Filter.GetFilter(notFilters);
        }

        #region Properties

        /// <summary>
        /// The name of this group factory. This is the default friendly/display name that will be
        /// presented to the user if there is no child group.
        /// </summary>
        public override string Name
        {
            get { return "Date"; }
        }

        /// <summary>The special property indicating the date.</summary>
        public static readonly Property Date = new Property("Date", PropertyType.String, 300, true, false);

        /// <summary> The number of sessions that contain this date</summary>
        public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120, false, false);

        /// <summary> The number of users in sessions that contain this date</summary>
        public static readonly Property TotalUsers = new Property("Number of Users", PropertyType.Integer, 120, false, false);

        /// <summary> The number of machines in sessions that contain this date</summary>
        public static readonly Property TotalMachines = new Property("Number of Machines", PropertyType.Integer, 120, false, false);

        ///<summary>The number of audit stores that contain session with this date.</summary>
        public static readonly Property TotalAuditStores = new Property("Number of Audit Stores", PropertyType.Integer, 140, true, false);

        /// <summary>
        /// Gets the database columns that this group pull's data from.
        /// </summary>
        protected internal override Enum[] DbColumns
        {
            get
            {
                // TotalAuditStores is not listed, so its value can come back as DBNull, which
                // GetPropertyValue handles.
                return new Enum[]
                { 
                    Tables.Session.StartTime,

                    Tables.Session.AuditStoreId,
                    GroupStatistic.TotalSessions,
                    GroupStatistic.TotalMachines,
                    GroupStatistic.TotalUsers
                };
            }
        }

        /// <summary>
        /// The database column to sort the result by in the stored procedure.
        /// </summary>
        protected internal override Enum SortColumn
        {
            get { return Tables.Session.StartTime; }
        }

        /// <summary>
        /// Whether <see cref="SortColumn"/> should be sorted ascending or descending.
        /// </summary>
        protected internal override bool IsAscending
        {
            get { return true; }
        }

        /// <summary>
        /// Gets value of one of the properties defined by the AddProperty. Registered properties will provide all property
        /// that can be retrieved for the DateGroup
        /// </summary>
        /// <param name="output">The output to retrieve value from.</param>
        /// <param name="property">The property to get that value for.</param>
        /// <returns>The property's value.</returns>
        public override object GetPropertyValue(Output output, Property property)
        {
            object value = base.GetPropertyValue(output, property);

            if (property.Equals(Date))
            {
                // The date is shown in the current culture's short date format, in local time.
                value = value is DateTime ? ((DateTime)value).ToLocalTime().ToShortDateString() : value;
            }
            // A missing audit store count is reported as 1.
            else if (property.Equals(TotalAuditStores) && value == DBNull.Value)
            {
                value = 1;
            }

            return value;
        }
        #endregion
    }

    /// <summary>
    /// A DateGroupFactory that returns DateGroup instances when making groups.
    /// This factory has the keyword "date" for Windows audit sessions.
    /// </summary>
    [GroupKeyword("date", typeof(TargetTypes.WindowsAudit))]
    public class WindowsDateGroupFactory : DateGroupFactory
    {
        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new instance that's the copy of this instance.
        /// </summary>
        /// <returns>A new instance that's the copy of this instance.</returns>
        public override object Clone()
        {
            WindowsDateGroupFactory clone = new WindowsDateGroupFactory();
            this.CloneBaseMembersTo(clone);
            return clone;
        }

        #endregion

    }

    /// <summary>
    /// A DateGroupFactory that returns DateGroup instances when making groups.
    /// This factory has the keyword "date" for Unix audit sessions.
    /// </summary>
    [GroupKeyword("date", typeof(TargetTypes.UnixAudit))]
    public class UnixDateGroupFactory : DateGroupFactory
    {
        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new instance that's the copy of this instance.
        /// </summary>
        /// <returns>A new instance that's the copy of this instance.</returns>
        public override object Clone()
        {
            UnixDateGroupFactory clone = new UnixDateGroupFactory();
            this.CloneBaseMembersTo(clone);
            return clone;
        }

        #endregion

    }

    /// <summary>
    /// A group that represents a date of audit session.
    /// </summary>
    public class DateGroup : Group
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of this class and loads it with information from a query output.
        /// </summary>
        /// <param name="groupFactory">The factory that created this group.</param>
        /// <param name="queryOutput">The StoredProcedure output to retrieve information from.</param>
        protected internal DateGroup(DateGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the element used to organize and filter categories.
        /// </summary>
        protected override string InternalKey
        {
            get
            {
                // A group without a start time cannot be keyed, so it throws.
                object value = this[Tables.Session.StartTime];

                if (value is DBNull)
                {
                    throw new ApplicationException("Missing StartTime in QueryRun.Output");
                }

                // The stored time is treated as UTC whatever its Kind says, then turned into local
                // time. The key's format does not depend on culture, so keys stay stable across
                // locales.
                DateTime result = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);

                return result.ToLocalTime().ToString("M/d/yyyy");
            }
        }

        #endregion
    }
}
