/*
 * Groups report query rows by user, using the command user-name column as the only grouping
 * column. The factory ties the User property to that column and sorts on it in ascending order. It
 * builds each group from a QueryRun.Output row by reflection, using the group type named in its
 * GroupOutput attribute. Each group keys itself on the same column and is the last grouping level.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    using System;
    using System.Reflection;

    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    [GroupOutput(typeof(CommandDetailReportUserGroup))]
    public class CommandDetailReportUserGroupFactory : GroupFactory
    {
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public CommandDetailReportUserGroupFactory()
        {
            // Maps the User property to SyscallCommand.UserName. DbColumns, SortColumn and
            // InternalKey all use this same column, so change them together.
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
        /// Reads the GroupOutput attribute from the runtime factory type and finds that group
        /// type's instance constructor, public or not, that takes this factory type and a
        /// QueryRun.Output. It then invokes that constructor. Null comes back if the attribute or
        /// the constructor is missing, or if the result is not a CommandDetailReportUserGroup.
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
                    group = output.Invoke(new Object[] { this, queryOutput }) as CommandDetailReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            CommandDetailReportUserGroupFactory factory = new CommandDetailReportUserGroupFactory();
            // The constructor has already registered the User property; CloneBaseMembersTo then
            // carries the base members over to the copy.
            base.CloneBaseMembersTo(factory);
            return factory;
        }

    }
    public class CommandDetailReportUserGroup : Group
    {
        protected internal CommandDetailReportUserGroup(CommandDetailReportUserGroupFactory groupFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // A row whose user name is "admin" yields the key "admin". A DBNull value throws
                // instead of producing a group with no key.
                var key = this[SyscallCommand.UserName];

                if (key is DBNull)
                {
                    throw new ApplicationException("Missing SyscallCommand.UserName in QueryRun.Output");
                }

                return (string)key;
            }
        }

        /// <summary>
        /// Returning null ends the grouping here, so a user group has no level beneath it.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

}
