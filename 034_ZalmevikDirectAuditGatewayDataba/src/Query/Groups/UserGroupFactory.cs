/*
 * Groups query output by user. The constructor pairs each displayed Property with its source
 * column. DbColumns, SortColumn and IsAscending tell the base GroupFactory which session and
 * statistic columns to read and how to order the groups. GroupOutput ties the produced groups to
 * UserGroup. LimitFilterForGroup narrows an existing filter to one chosen group's user.
 * GetPropertyValue reshapes raw column values for display. The Windows and UNIX subclasses differ
 * only in the target type named by their GroupKeyword attribute.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    [GroupOutput(typeof(UserGroup))]
    public abstract class UserGroupFactory : GroupFactory
    {
        /// <summary>
        /// Registers each public Property with the column or statistic that supplies it. TotalUsers
        /// is not registered by this factory.
        /// </summary>
        public UserGroupFactory() : base()
        {
            AddProperty(UserName, Session.UserName);
            AddProperty(TotalSessions, GroupStatistic.TotalSessions);
            AddProperty(TotalMachines, GroupStatistic.TotalMachines);
            AddProperty(TotalLogonTime, GroupStatistic.TotalLogonTime);
            AddProperty(TotalAuditStores, GroupStatistic.TotalAuditStores);
        }

        /// <summary>
        /// Splits the filter into per-keyword lists and replaces whatever the user keyword held
        /// with one exact-match predicate on this group's Session.UserName value. It then rebuilds
        /// the filter, leaving every other keyword's list as GetNotFiltersAndPredicates returned
        /// it.
        /// </summary>
        protected internal override Filter LimitFilterForGroup(
            Plugins plugin, Filter filter, Group group)
        {
            Dictionary<String, List<Filter>> filtersByKeyword = Filter.GetNotFiltersAndPredicates(filter);

            // Limit UserName
            List<Filter> userNameFilters = new List<Filter>();

            // The plugin must return a StringPredicateFactory for the user keyword of this target
            // type, or the cast throws InvalidCastException.
            StringPredicateFactory userPredicateFactory = (StringPredicateFactory)plugin.
                CreatePredicateFactory(TargetKeyword, Predicates.Keywords.User);

            StringPredicate userNamePredicate = StringPredicate.Create(userPredicateFactory,
                StringPredicate.FilterType.ExactMatch, (String)group[Session.UserName]);
            userNameFilters.Add(userNamePredicate);

            filtersByKeyword[Predicates.Keywords.User] = userNameFilters;

            return Filter.GetFilter(filtersByKeyword);
        }

        public override String Name
        {
            get { return "User"; }
        }

        /// <summary>
        /// Columns the grouping reads. TotalAuditStores is a registered property but is not listed
        /// here. GetPropertyValue turns a DBNull value for it into 1.
        /// </summary>
        protected internal override Enum[] DbColumns
        {
            get
            {
                return new Enum[] {
                    Session.UserName,
                    Session.IsAdUser,
                    Session.AuditStoreId,
                    GroupStatistic.TotalSessions,
                    GroupStatistic.TotalMachines,
                    GroupStatistic.TotalLogonTime
                };
            }
        }

        /// <summary>
        /// Groups are ordered by user name, ascending per IsAscending below.
        /// </summary>
        protected internal override Enum SortColumn
        {
            get { return Session.UserName; }
        }

        protected internal override Boolean IsAscending
        {
            get { return true; }
        }

        /// <summary>
        /// TotalLogonTime arrives as an Int64 tick count and must be non-null for the cast. For
        /// example, 937,230,000,000 ticks is 1 day, 2 h, 2 min and 3 s, shown as "1 days 02:02:03".
        /// Milliseconds are dropped, and "days" stays plural. Other properties pass through
        /// unchanged, apart from the TotalAuditStores null case.
        /// </summary>
        public override Object GetPropertyValue(Output output, Property property)
        {
            Object obj = base.GetPropertyValue(output, property);
            if (property.Equals(TotalLogonTime))
            {
                Int64 ticks = (Int64)obj;
                TimeSpan logonTime = new TimeSpan(ticks);
                obj = string.Format("{0} days {1:d2}:{2:d2}:{3:d2}", logonTime.Days, logonTime.Hours, logonTime.Minutes, logonTime.Seconds);
            }
            else if (property.Equals(TotalAuditStores) && obj == DBNull.Value)
            {
                //before there is only one Audit Store per session, so number of Audit Stores = 1
                obj = 1;
            }
            return obj;
        }

        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true);
        public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120, false);
        public static readonly Property TotalMachines = new Property("Number of Machines", PropertyType.Integer, 120, false);
        public static readonly Property TotalAuditStores = new Property("Number of Audit Stores", PropertyType.Integer, 140, true);
        /// <summary>
        /// Declared as a String property because GetPropertyValue replaces the tick count with
        /// formatted text.
        /// </summary>
        public static readonly Property TotalLogonTime = new Property("Total Logon Time", PropertyType.String, 200, true);
    }
}
