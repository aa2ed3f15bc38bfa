/*
 * Groups zone-admin report rows by user, keyed on the AuditTrailEvent user-name column alone. The
 * factory registers the User property for that column and sorts ascending on it. Parse builds a
 * ZoneAdminReportUserGroup from each QueryRun.Output row by invoking, via reflection, the
 * constructor of the type given in the GroupOutput attribute. The group reads its key from the
 * same column and has nothing below it.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    using System;
    using System.Reflection;

    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
	
    [GroupOutput(typeof(ZoneAdminReportUserGroup))]
    public class ZoneAdminReportUserGroupFactory : GroupFactory
    {
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public ZoneAdminReportUserGroupFactory()
        {
            // Maps the User property onto AuditTrailEvent.Username. DbColumns, SortColumn and
            // InternalKey reference the same column and should change together.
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
                return new Enum[] { AuditTrailEvent.Username};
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
        /// Looks up the GroupOutput attribute on the runtime factory type and then the named type's
        /// instance constructor, of any visibility, that takes (factory type, QueryRun.Output). It
        /// invokes that constructor with this factory and the row. It yields null when the
        /// attribute or the constructor is absent, or when the object is not a
        /// ZoneAdminReportUserGroup.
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
                    group = output.Invoke(new Object[] { this, queryOutput }) as ZoneAdminReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            ZoneAdminReportUserGroupFactory factory = new ZoneAdminReportUserGroupFactory();
            // The constructor registers the User property anew; this call copies the base members
            // onto the clone.
            base.CloneBaseMembersTo(factory);
            return factory;
        }

    }
    
    public class ZoneAdminReportUserGroup : Group
    {
        protected internal ZoneAdminReportUserGroup(ZoneAdminReportUserGroupFactory groupFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        protected override string InternalKey
        {
            get
            {
                // A row whose user name is "admin" gives the key "admin". DBNull throws
                // ApplicationException rather than producing a keyless group.
                var key = this[AuditTrailEvent.Username];
                
                if (key is DBNull)
                {
                    throw new ApplicationException("Missing AuditTrailEvent.Username in QueryRun.Output");
                }

                return (string)key;
            }
        }

        /// <summary>
        /// Null means no grouping level exists under the user.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }

}
