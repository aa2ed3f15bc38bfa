namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    #region System Namespaces

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// A GroupFactory that returns a MachineGroup instance.
    /// </summary>
    [GroupOutput(typeof(MachineGroup))]
    public abstract class MachineGroupFactory : GroupFactory
    {
        #region Constructor

        /// <summary>
        /// The default constructor.
        /// </summary>
        public MachineGroupFactory()
        {
            AddProperty(MachineName, Tables.Session.MachineName);
            AddProperty(MachineGroupFactory.TotalSessions, GroupStatistic.TotalSessions);
            AddProperty(MachineGroupFactory.TotalUsers, GroupStatistic.TotalUsers);
            AddProperty(MachineGroupFactory.TotalAuditStores, GroupStatistic.TotalAuditStores);
        }
        #endregion

        /// <summary>
        /// Gets a filter with all conditions plus an additional condition that is specific to
        /// this group. The additional condition should replace any existing ones on the same column.
        /// </summary>
        /// <param name="plugin">The plugin this factory belongs to.</param>
        /// <param name="filter">The filter that will be cloned.</param>
        /// <param name="group">The value of the group, acting as additional condition.</param>
        /// <returns>A new filter with all conditions plus one specific for this group.</returns>
        protected internal override Filter LimitFilterForGroup(Plugins plugin, Filter filter, Group group)
        {
            // Retrieve the filters that are rooted at our target type. By now, all existing group conditions
            // should be removed. At this point, we only want filter conditions.
            Dictionary<string, List<Filter>> notFilters = Filter.GetNotFiltersAndPredicates(filter);

            // Generate a new predicate limiting to this group.
            List<Filter> newPredicates = new List<Filter>();
            // Limits the group with an exact match, so a machine whose name has another machine's
            // name as a prefix is not pulled in.
            Predicates.StringPredicateFactory predicateFactory = (Predicates.StringPredicateFactory)plugin.CreatePredicateFactory(this.TargetKeyword, "machine");
            Predicates.StringPredicate predicate = Predicates.StringPredicate.Create(predicateFactory,
                Predicates.StringPredicate.FilterType.ExactMatch, (string)group[Tables.Session.MachineName]);
            newPredicates.Add(predicate);

            // Add our new predicate, which should overlap/clobber what's already there.
            notFilters["machine"] = newPredicates;

            return Filter.GetFilter(notFilters);
        }
        #region Properties

        /// <summary>
        /// The name of this group factory. This is the default friendly/display name that will be
        /// presented to the user if there is no child group.
        /// </summary>
        public override string Name
        {
            get { return "Machine"; }
        }

        /// <summary>The special property indicating the machine.</summary>
        public static readonly Property MachineName = new Property("Machine", PropertyType.String, 300, true, false);

        /// <summary>The number of sessions from this machine in this group</summary>
        public static readonly Property TotalSessions = new Property("Number of Sessions", PropertyType.Integer, 120, false, false);

        /// <summary>The number of user in audit session from this machine</summary>
        public static readonly Property TotalUsers = new Property("Number of Users", PropertyType.Integer, 120, false, false);

        ///<summary>The number of audit stores that contain session from this machine.</summary>
        public static readonly Property TotalAuditStores = new Property("Number of Audit Stores", PropertyType.Integer, 140, true, false);

        /// <summary>
        /// Gets the database columns that this group pull's data from.
        /// </summary>
        protected internal override Enum[] DbColumns
        {
            get
            {
                // Neither TotalMachines nor TotalAuditStores is requested. A missing store count
                // is defaulted in GetPropertyValue.
                return new Enum[]
                { 
                    Tables.Session.MachineName,
                    Tables.Session.AuditStoreId,
                    GroupStatistic.TotalSessions,
                    GroupStatistic.TotalUsers
                };
            }
        }

        /// <summary>
        /// The database column to sort the result by in the stored procedure.
        /// </summary>
        protected internal override Enum SortColumn
        {
            get { return Tables.Session.MachineName; }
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
        /// that can be retrieved for the MachineGroup
        /// </summary>
        /// <param name="output">The output to retrieve value from.</param>
        /// <param name="property">The property to get that value for.</param>
        /// <returns>The property's value.</returns>
        public override object GetPropertyValue(Output output, Property property)
        {
            object value = base.GetPropertyValue(output, property);
            // A missing audit store count is reported as 1.
            if (property.Equals(TotalAuditStores) && value == DBNull.Value)
            {
                value = 1;
            }

            return value;
        }
        #endregion
    }

    /// <summary>
    /// A MachineGroupFactory that returns MachineGroup instances when making groups.
    /// This factory has the keyword "machine" for Windows audit sessions.
    /// </summary>
    [GroupKeyword("machine", typeof(TargetTypes.WindowsAudit))]
    public class WindowsMachineGroupFactory : MachineGroupFactory
    {
        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new instance that's the copy of this instance.
        /// </summary>
        /// <returns>A new instance that's the copy of this instance.</returns>
        public override object Clone()
        {
            WindowsMachineGroupFactory clone = new WindowsMachineGroupFactory();
            this.CloneBaseMembersTo(clone);
            return clone;
        }

        #endregion
    }

    /// <summary>
    /// A MachineGroupFactory that returns MachineGroup instances when making groups.
    /// This factory has the keyword "machine" for Unix audit sessions.
    /// </summary>
    [GroupKeyword("machine", typeof(TargetTypes.UnixAudit))]
    public class UnixMachineGroupFactory : MachineGroupFactory
    {
        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new instance that's the copy of this instance.
        /// </summary>
        /// <returns>A new instance that's the copy of this instance.</returns>
        public override object Clone()
        {
            UnixMachineGroupFactory clone = new UnixMachineGroupFactory();
            this.CloneBaseMembersTo(clone);
            return clone;
        }

        #endregion
    }

    /// <summary>
    /// A group that relates to a machine.
    /// </summary>
    public class MachineGroup : Group
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of this class and loads it with information from a query output.
        /// </summary>
        /// <param name="groupFactory">The factory that created this group.</param>
        /// <param name="queryOutput">The StoredProcedure output to retrieve information from.</param>
        protected internal MachineGroup(MachineGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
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
                object value = this[Tables.Session.MachineName];

                // A group without a machine name cannot be keyed, so it throws.
                if (value is DBNull)
                {
                    throw new ApplicationException("Missing MachinePrincipal in QueryRun.Output");
                }

                // The key is the name exactly as stored, so case differences give separate groups.
                return (string)value;
            }
        }

        #endregion
    }
}
