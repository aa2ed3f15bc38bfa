/*
 * Groups privileged-activity report rows by user, keyed on the Session user-name column alone. The
 * factory maps the User property to that column and uses it as the ascending sort column. Parse
 * turns each QueryRun.Output row into a PrivilegedActivityReportUserGroup via the constructor of
 * the type named in the GroupOutput attribute. Each group's key is that user name, and no level
 * follows it.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    using System;
    using System.Reflection;

    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// PrivilegedActivityReport Report group factory
    /// </summary>
    [GroupOutput(typeof(PrivilegedActivityReportUserGroup))]
    public class PrivilegedActivityReportUserGroupFactory : GroupFactory
    {
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public PrivilegedActivityReportUserGroupFactory()
        {
            // Associates the User property with Session.UserName. DbColumns, SortColumn and
            // InternalKey use the same column, so keep them consistent when changing it.
            AddProperty(UserName, Session.UserName);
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
                return new Enum[] { Session.UserName };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return Session.UserName;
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
        /// Reflection path: the GroupOutput attribute of the runtime factory type names the group
        /// type, and its public or non-public instance constructor taking (factory type,
        /// QueryRun.Output) is invoked with this factory and the row. If the attribute or the
        /// constructor is missing, or the created object is not a
        /// PrivilegedActivityReportUserGroup, the method returns null.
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
                    group = output.Invoke(new Object[] { this, queryOutput }) as PrivilegedActivityReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            PrivilegedActivityReportUserGroupFactory factory = new PrivilegedActivityReportUserGroupFactory();
            // The new factory's constructor registers the User property again; this call copies
            // the base members to it.
            base.CloneBaseMembersTo(factory);
            return factory;
        }

    }
    
    /// <summary>
    /// PrivilegedActivityReport group summary class
    /// </summary>
    public class PrivilegedActivityReportUserGroup : Group
    {
        protected internal PrivilegedActivityReportUserGroup(PrivilegedActivityReportUserGroupFactory groupFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // For a row with user name "admin" the key is "admin". A DBNull value throws
                // ApplicationException rather than producing an unkeyed group.
                var key = this[Session.UserName];

                if (key is DBNull)
                {
                    throw new ApplicationException("Missing Session.UserName in QueryRun.Output");
                }

                return (string)key;
            }
        }

        /// <summary>
        /// Returning null leaves no grouping level under the user.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

}
