using System;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Leaving a zone failed to remove the computer's overrides (ComputerOverride) and/or its role
    /// assignments (RoleAssignment). Handlers of RemoveComputerRoleAssignmentException catch it too.
    /// </summary>
    public class RemoveComputerOverrideAndRoleAssignmentException : RemoveComputerRoleAssignmentException
    {
        public RemoveComputerOverrideAndRoleAssignmentException(string message, Exception inner, bool computerOverride, bool roleAssignment) : base(message, inner)
        {
            ComputerOverride = computerOverride;
            RoleAssignment = roleAssignment;
        }

        public bool ComputerOverride { get; private set; }
        public bool RoleAssignment { get; private set; }
    }
}
