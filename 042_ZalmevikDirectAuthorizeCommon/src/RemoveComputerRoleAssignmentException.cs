/*
 * An exception type deriving from DirectAuthorizeException whose constructors only forward their
 * arguments to the matching base constructors, adding no state.
 */
using System;
using System.Runtime.Serialization;

namespace Zalmevik.DirectAuthorize.Common
{
    public class RemoveComputerRoleAssignmentException : DirectAuthorizeException
    {
        public RemoveComputerRoleAssignmentException()
        {
        }

        public RemoveComputerRoleAssignmentException(string message) : base(message)
        {
        }

        public RemoveComputerRoleAssignmentException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Restores the exception from serialized data; the base constructor handles everything,
        /// since this type holds no extra fields.
        /// </summary>
        protected RemoveComputerRoleAssignmentException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
