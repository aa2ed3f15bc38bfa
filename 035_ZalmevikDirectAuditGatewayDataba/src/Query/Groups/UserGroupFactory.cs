/*
 * Defines how audit sessions are grouped per user. It sets which database columns the grouped
 * query reads, the display properties built from them, the ascending user-name sort, and how a
 * chosen group narrows the active filter. The constructor binds each display Property to its
 * source column, and GetPropertyValue then turns raw column values into display values. Subclasses
 * add a target-specific keyword and Clone.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    [GroupOutput(typeof(UserGroup))]
    public abstract class UserGroupFactory : GroupFactory
    {
		#region Users
		/// <summary>
		/// Display definitions with caption, value type, column width and visibility; TotalSessions
		/// and TotalMachines are built with visible set to false.
		/// </summary>
		public static readonly Property UserName = new Property("User", PropertyType.String, 300, true);
		public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120, false);
		public static readonly Property TotalMachines = new Property("Number of Machines", PropertyType.Integer, 120, false);
		public static readonly Property TotalAuditStores = new Property("Number of Audit Stores", PropertyType.Integer, 140, true);
		public static readonly Property TotalLogonTime = new Property("Total Logon Time", PropertyType.String, 200, true);
		#endregion
		
		public UserGroupFactory()
		{
			AddProperty(UserName, Session.UserName);
			AddProperty(TotalSessions, GroupStatistic.TotalSessions);
			AddProperty(TotalMachines, GroupStatistic.TotalMachines);
			AddProperty(TotalLogonTime, GroupStatistic.TotalLogonTime);
			AddProperty(TotalAuditStores, GroupStatistic.TotalAuditStores);
		}

		/// <summary>
		/// Takes the keyword-to-filters map from Filter.GetNotFiltersAndPredicates and overwrites
		/// its "user" entry with one exact-match predicate on this group's user name. It then
		/// rebuilds a filter from that map, so any earlier "user" condition is replaced rather than
		/// combined.
		/// </summary>
		internal protected override Filter LimitFilterForGroup(Plugins plugin, Filter filter, Group group)
		{
			Dictionary<string, List<Filter>> map = Filter.GetNotFiltersAndPredicates(filter);

			List<Filter> groupFilter = new List<Filter>();
				StringPredicateFactory userFactory = (StringPredicateFactory)plugin.CreatePredicateFactory(TargetKeyword, "user");
                StringPredicate userPredicate = StringPredicate.Create(userFactory, StringPredicate.FilterType.ExactMatch, (string)group[Session.UserName]);
			groupFilter.Add(userPredicate);			
			map["user"] = groupFilter;
			
			return Filter.GetFilter(map);
		}

        public override string Name
        {
            get { return "User"; }
        }
		
		#region Group override methods
        internal protected override Enum[] DbColumns
        {
            get
            {
                return new Enum[]
				{
					Session.UserName, Session.IsAdUser, Session.AuditStoreId, GroupStatistic.TotalSessions, GroupStatistic.TotalMachines, GroupStatistic.TotalLogonTime,
				};
            }
        }

        internal protected override Enum SortColumn
        {
            get { return Session.UserName; }
        }

        internal protected override bool IsAscending
        {
            get { return true; }
        }
        
        /// <summary>
        /// TotalLogonTime arrives as a tick count and is rendered as text: 900000000000 ticks (25
        /// hours) gives "1 days 01:00:00". A DBNull audit-store count is shown as 1.
        /// </summary>
        public override object GetPropertyValue(Output output, Property property)
        {
        	object value = base.GetPropertyValue(output, property);
			if (property.Equals(TotalLogonTime))
			{
				long ticks = (long)value;
				TimeSpan ts = new TimeSpan(ticks);
				value = string.Format("{0} days {1:d2}:{2:d2}:{3:d2}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
			}
			else if (property.Equals(TotalAuditStores) && value == DBNull.Value)
			{
				// If not found the AuditStoreId is NULL and show "Number of Audit Stores" as 1
				value = 1;
			}
        	return value;
        }        
        #endregion		
    }
}
