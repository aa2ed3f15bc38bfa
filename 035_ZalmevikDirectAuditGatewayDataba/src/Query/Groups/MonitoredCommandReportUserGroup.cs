/*
 * Groups monitored-command report rows by user, keyed on the SyscallCommand user-name column
 * alone. The factory registers the User property on that column and orders ascending by it. Each
 * QueryRun.Output row becomes a MonitoredCommandReportUserGroup, built by reflection through the
 * type in the GroupOutput attribute. That group reads its key from the same column and has no
 * deeper level.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    using System;
    using System.Reflection;

    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    [GroupOutput(typeof(MonitoredCommandReportUserGroup))]
    public class MonitoredCommandReportUserGroupFactory : GroupFactory
    {
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public MonitoredCommandReportUserGroupFactory()
        {
            // Links the User property to SyscallCommand.UserName. The column lists, the sort
            // column and the group key all depend on this same column.
            AddProperty(UserName, SyscallCommand.UserName);
        }

        public override string Name
        {
            get
            {
                return "User";
            }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                return new Enum[] { SyscallCommand.UserName };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return SyscallCommand.UserName;
            }
        }

        protected internal override bool IsAscending
        {
            get { return true; }
        }

        public override Object GetPropertyValue(Output output, Property property)
        {
            var value = base.GetPropertyValue(output, property);

            return value;
        }

        /// <summary>
        /// Finds the group type from the GroupOutput attribute on the runtime factory type and
        /// locates its instance constructor of any visibility that takes (factory type,
        /// QueryRun.Output). It invokes that constructor with this factory and the row. The result
        /// is null if the attribute or the constructor cannot be found, or if the object is not a
        /// MonitoredCommandReportUserGroup.
        /// </summary>
        public override Output Parse(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            Group group = null;

            Type groupFactoryType = this.GetType();
            var groupOutputAttribute = Attribute.GetCustomAttribute(groupFactoryType, typeof(GroupOutputAttribute)) as GroupOutputAttribute;
            if (groupOutputAttribute != null)
            {
                var output = groupOutputAttribute.Type.GetConstructor(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null,
                    new Type[] { groupFactoryType, typeof(Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output) },
                    null);

                if (output != null)
                {
                    group = output.Invoke(new Object[] { this, queryOutput }) as MonitoredCommandReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            MonitoredCommandReportUserGroupFactory factory = new MonitoredCommandReportUserGroupFactory();
            // The constructor re-adds the User property; CloneBaseMembersTo copies the base state
            // to the new factory.
            base.CloneBaseMembersTo(factory);
            return factory;
        }

    }
    public class MonitoredCommandReportUserGroup : Group
    {
        protected internal MonitoredCommandReportUserGroup(MonitoredCommandReportUserGroupFactory groupFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // A user name of "admin" in the row becomes the key "admin". DBNull stops with an
                // ApplicationException rather than yielding a group without a key.
                var key = this[SyscallCommand.UserName];

                if (key is DBNull)
                {
                    throw new ApplicationException("Missing SyscallCommand.UserName in QueryRun.Output");
                }

                return (string)key;
            }
        }

        /// <summary>
        /// Null ends the grouping at the user level.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

}
