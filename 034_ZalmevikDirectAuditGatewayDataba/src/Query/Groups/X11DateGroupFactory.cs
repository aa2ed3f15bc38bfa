using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    // X11DateGroupFactory is a group by time (X11_Text).

    // Norm of the GroupKeyword is targetType.name
    [GroupKeyword("date", typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.X11Audit))]
    public class X11DateGroupFactory : DateGroupFactory
    {
        #region ICloneable Members

        /// <summary>
        /// Returns this subclass rather than a plain DateGroupFactory, so the copy keeps the
        /// X11Audit "date" keyword binding.
        /// </summary>
        public override object Clone()
        {
            X11DateGroupFactory other = new X11DateGroupFactory();
            CloneBaseMembersTo(other);
            return other;
        }
        #endregion
    }
}
