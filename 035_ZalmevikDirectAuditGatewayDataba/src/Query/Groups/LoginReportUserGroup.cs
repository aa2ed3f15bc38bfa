/*
 * Groups login report rows by user, keyed on the AuditTrailEvent user-name column alone. The
 * abstract factory holds the whole grouping setup, and the Windows subclass only adds Clone. Parse
 * looks up the GroupOutput attribute and the LoginReportUserGroup constructor from the runtime
 * type, so for a Windows instance both lookups use the subclass type. Each group keys on the user
 * name and ends the grouping.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    using System;
    using System.Reflection;

    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    [GroupOutput(typeof(LoginReportUserGroup))]
    public abstract class LoginReportUserGroupFactory : GroupFactory
    {
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public LoginReportUserGroupFactory()
        {
            // Ties the User property to AuditTrailEvent.Username. DbColumns, SortColumn and
            // InternalKey all use this column too.
            AddProperty(UserName, AuditTrailEvent.Username);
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
                return new Enum[] { AuditTrailEvent.Username };
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return AuditTrailEvent.Username;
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
        /// this.GetType() is the concrete subclass, such as WindowsLoginReportUserGroupFactory, not
        /// this abstract class. That type is used both for the attribute lookup and as the first
        /// parameter type in the constructor search. A missing attribute, a missing constructor, or
        /// an object that is not a LoginReportUserGroup each make the method return null.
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
                    group = output.Invoke(new Object[] { this, queryOutput }) as LoginReportUserGroup;
                }
            }

            return group;
        }
    }

    /// <summary>
    /// Windows LoginReport group factory
    /// </summary>
    public class WindowsLoginReportUserGroupFactory : LoginReportUserGroupFactory
    {
        /// <summary>
        /// Clone lives in the subclass because the abstract base cannot be instantiated. It builds
        /// a new Windows factory, which re-registers the User property in the inherited
        /// constructor, and then copies the base members onto it.
        /// </summary>
        public override object Clone()
        {
            WindowsLoginReportUserGroupFactory factory = new WindowsLoginReportUserGroupFactory();
            base.CloneBaseMembersTo(factory);
            return factory;
        }
    }

    /// <summary>
    /// Windows login report group summary class
    /// </summary>
    public class LoginReportUserGroup : Group
    {
        protected internal LoginReportUserGroup(LoginReportUserGroupFactory groupFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // A row whose user name is "admin" gives the key "admin". A DBNull value throws
                // ApplicationException.
                var key = this[AuditTrailEvent.Username];

                if (key is DBNull)
                {
                    throw new ApplicationException("Missing AdUserSid in QueryRun.Output");
                }

                return (string)key;
            }
        }

        /// <summary>
        /// Null makes the user group the last grouping level.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

}
