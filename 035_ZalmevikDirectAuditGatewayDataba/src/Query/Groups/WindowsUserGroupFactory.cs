/*
 * Tied by its GroupKeyword attribute to the "user" keyword for WindowsAudit targets, it inherits
 * all behaviour from UserGroupFactory. Clone builds a fresh instance and copies the base members
 * into it.
 */
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
	[GroupKeyword("user", typeof(TargetTypes.WindowsAudit))]
    public class WindowsUserGroupFactory : UserGroupFactory
    {
		public override object Clone()
		{
			WindowsUserGroupFactory factory = new WindowsUserGroupFactory();
			CloneBaseMembersTo(factory);
			return factory;
		}
    }
}
