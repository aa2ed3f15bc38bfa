/*
 * Groups file-monitor report rows by user, keyed on the SyscallFilemon user-name column alone. The
 * factory registers the User property on that column and sorts ascending by it. Parse creates a
 * FileMonitorReportUserGroup per QueryRun.Output row through the constructor named by the
 * factory's GroupOutput attribute. The group takes its key from the same column and has no
 * sub-level.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    using System;
    using System.Reflection;

    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    [GroupOutput(typeof(FileMonitorReportUserGroup))]
    public class FileMonitorReportUserGroupFactory : GroupFactory
    {
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public FileMonitorReportUserGroupFactory()
        {
            // Binds the User property to SyscallFilemon.UserName. DbColumns, SortColumn and
            // InternalKey read the same column and must stay in step with this line.
            AddProperty(UserName, SyscallFilemon.UserName);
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
                return new Enum[] { SyscallFilemon.UserName };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return SyscallFilemon.UserName;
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
        /// Uses reflection: it takes the GroupOutput attribute of the runtime factory type, then
        /// looks up a public or non-public instance constructor with the signature (factory type,
        /// QueryRun.Output). It returns null when the attribute or the constructor is absent, or
        /// when the created object is not a FileMonitorReportUserGroup.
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
                    group = output.Invoke(new Object[] { this, queryOutput }) as FileMonitorReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            FileMonitorReportUserGroupFactory factory = new FileMonitorReportUserGroupFactory();
            // The fresh factory gets its User property from the constructor; the shared base
            // members are copied onto it here.
            base.CloneBaseMembersTo(factory);
            return factory;
        }

    }
    public class FileMonitorReportUserGroup : Group
    {
        protected internal FileMonitorReportUserGroup(FileMonitorReportUserGroupFactory groupFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // For example, a row with user name "svc" gives the key "svc". A DBNull value
                // raises an ApplicationException rather than keying the group on nothing.
                var key = this[SyscallFilemon.UserName];

                if (key is DBNull)
                {
                    throw new ApplicationException("Missing SyscallFilemon.UserName in QueryRun.Output");
                }

                return (string)key;
            }
        }

        /// <summary>
        /// Null means there is no grouping level below the user.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

}
