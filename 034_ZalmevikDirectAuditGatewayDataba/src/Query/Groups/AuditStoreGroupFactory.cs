using System;
using System.Collections.Generic;

using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    /// <summary>
    /// Groups sessions by audit store (AuditStoreGroup); a group narrows the filter to its audit
    /// store.
    /// </summary>
    [GroupOutput(typeof(AuditStoreGroup))]
    public abstract class AuditStoreGroupFactory : GroupFactory
    {
        public AuditStoreGroupFactory()
            : base()
        {
            AddProperty(AuditStoreGroupFactory.AuditStoreName, Tables.Session.AuditStoreName);
            AddProperty(AuditStoreGroupFactory.TotalSessions, GroupStatistic.TotalSessions);
            AddProperty(AuditStoreGroupFactory.TotalUsers, GroupStatistic.TotalUsers);
            AddProperty(AuditStoreGroupFactory.TotalMachines, GroupStatistic.TotalMachines);
        }

        protected internal override Filter LimitFilterForGroup(Plugins plugin, Filter filter, Group group)
        {
            Dictionary<string, List<Filter>> filters = Filter.GetNotFiltersAndPredicates(filter);

            List<Filter> auditStoreFilters = new List<Filter>();
            StringPredicateFactory factory = (StringPredicateFactory)plugin.CreatePredicateFactory(this.TargetKeyword, "auditstore");
            StringPredicate p = StringPredicate.Create(factory, StringPredicate.FilterType.ExactMatch, (string)group[Tables.Session.AuditStoreName]);
            auditStoreFilters.Add(p);
            filters["auditstore"] = auditStoreFilters;

            return Filter.GetFilter(filters);
        }

        public override String Name
        {
            get { return "Audit Store"; }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                return new Enum[] { Tables.Session.AuditStoreName, Tables.Session.AuditStoreId, GroupStatistic.TotalSessions, GroupStatistic.TotalUsers, GroupStatistic.TotalMachines };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return Tables.Session.AuditStoreName;
            }
        }

        protected internal override Boolean IsAscending
        {
            get
            {
                return true;
            }
        }

        public static readonly Property AuditStoreName = new Property("Audit Store", PropertyType.String, 300, true);
        public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120, true);
        public static readonly Property TotalUsers = new Property("Number of Users", PropertyType.Integer, 120, true);
        public static readonly Property TotalMachines = new Property("Number of Machines", PropertyType.Integer, 120, true);
    }

    [GroupKeyword("auditstore", typeof(TargetTypes.WindowsAudit))]
    public class WindowsAuditStoreGroupFactory : AuditStoreGroupFactory
    {
        public override object Clone()
        {
            WindowsAuditStoreGroupFactory clone = new WindowsAuditStoreGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("auditstore", typeof(TargetTypes.UnixAudit))]
    public class UnixAuditStoreGroupFactory : AuditStoreGroupFactory
    {
        public override object Clone()
        {
            UnixAuditStoreGroupFactory clone = new UnixAuditStoreGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }

    [GroupKeyword("auditstore", typeof(TargetTypes.X11Audit))]
    public class X11AuditStoreGroupFactory : AuditStoreGroupFactory
    {
        public override object Clone()
        {
            X11AuditStoreGroupFactory clone = new X11AuditStoreGroupFactory();
            CloneBaseMembersTo(clone);
            return clone;
        }
    }
}
