/*
 * Tied by its GroupKeyword attribute to the "user" keyword for UnixAudit targets, it inherits all
 * behaviour from UserGroupFactory. Clone builds a fresh instance and copies the base members into
 * it.
 */
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
	[GroupKeyword("user", typeof(TargetTypes.UnixAudit))]
    public class UnixUserGroupFactory : UserGroupFactory
    {
		public override object Clone()
		{
			UnixUserGroupFactory factory = new UnixUserGroupFactory();
			CloneBaseMembersTo(factory);
			return factory;
		}
    }
}
