/*
 * Registers the "user" grouping keyword for the X11Audit target type and otherwise inherits all
 * behaviour from UserGroupFactory.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    // X11UserGroupFactory is a group by user (X11_Text).

    // Norm of the GroupKeyword is targetType.name
    [GroupKeyword("user", typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.X11Audit))]
    public class X11UserGroupFactory : UserGroupFactory
    {
        #region ICloneable Members

        /// <summary>
        /// Creates a new X11UserGroupFactory, so the copy keeps this type and its keyword, then
        /// copies the base members into it.
        /// </summary>
        public override object Clone()
        {
            X11UserGroupFactory other = new X11UserGroupFactory();
            CloneBaseMembersTo(other);
            return other;
        }
        #endregion
    }
}
