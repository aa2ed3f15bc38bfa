using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    // X11MachineGroupFactory is a group by machine (X11_Text).

    // Norm of the GroupKeyword is targetType.name
    [GroupKeyword("machine", typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.X11Audit))]
    public class X11MachineGroupFactory : MachineGroupFactory
    {
        #region ICloneable Members

        /// <summary>
        /// Returns this subclass rather than a plain MachineGroupFactory, so the copy keeps the
        /// X11Audit "machine" keyword binding.
        /// </summary>
        public override object Clone()
        {
            X11MachineGroupFactory other = new X11MachineGroupFactory();
            CloneBaseMembersTo(other);
            return other;
        }
        #endregion
    }
}
