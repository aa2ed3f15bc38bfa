/*
 * Groups user-activity report rows by user, keyed on the Session user-name column alone. The
 * factory attaches the User property to that column and sorts on it in ascending order. Parse uses
 * the GroupOutput attribute to find and call the UserActivityReportUserGroup constructor for each
 * QueryRun.Output row. The group keys itself on that user name and is the final grouping level.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
	using System;
    using System.Reflection;

    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
	
    /// <summary>
    /// UserActivity Report group factory
    /// </summary>
    [GroupOutput(typeof(UserActivityReportUserGroup))]
    public class UserActivityReportUserGroupFactory : GroupFactory
    {
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public UserActivityReportUserGroupFactory()
        {
            // Attaches the User property to Session.UserName, the same column listed in DbColumns,
            // used as SortColumn and read by InternalKey.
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
        /// Gets the GroupOutput attribute from the runtime factory type and searches the named type
        /// for an instance constructor, public or not, with parameters (factory type,
        /// QueryRun.Output). It then calls that constructor with this factory and the row. A
        /// missing attribute or constructor, or an object of another type, makes the result null.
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
                    group = output.Invoke(new Object[] { this, queryOutput }) as UserActivityReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            UserActivityReportUserGroupFactory factory = new UserActivityReportUserGroupFactory();
            // The constructor has already added the User property; the base members are copied
            // across here so the copy matches this factory.
            base.CloneBaseMembersTo(factory);
            return factory;
        }

    }
    
    /// <summary>
    /// Zalmevik session group summary class
    /// </summary>
    public class UserActivityReportUserGroup : Group
    {
        protected internal UserActivityReportUserGroup(UserActivityReportUserGroupFactory groupFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // Example: a row with user name "admin" produces the key "admin". A DBNull value
                // raises ApplicationException, so no group is keyed on a missing name.
                var key = this[Session.UserName];

                if (key is DBNull)
                {
                    throw new ApplicationException("Missing Session.UserName in QueryRun.Output");
                }

                return (string)key;
            }
        }

        /// <summary>
        /// Null marks the user group as the last level of grouping.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

}
