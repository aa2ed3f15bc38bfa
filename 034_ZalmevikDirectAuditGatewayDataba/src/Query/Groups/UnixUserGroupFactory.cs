/*
 * Registers the user grouping for UnixAudit targets under the keyword "user". All grouping
 * behaviour is inherited from UserGroupFactory.
 */
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    [GroupKeyword("user", typeof(UnixAudit))]
    public class UnixUserGroupFactory : UserGroupFactory
    {
        #region ICloneable Members

        /// <summary>
        /// Creates a new instance and lets the base class copy its members into it through
        /// CloneBaseMembersTo.
        /// </summary>
        public override object Clone()
        {
            UnixUserGroupFactory clonedGroupFactory = new UnixUserGroupFactory();

            CloneBaseMembersTo(clonedGroupFactory);

            return clonedGroupFactory;
        }
        #endregion
    }
}
