using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// The exception is thrown when AQL used is not supported by current AQL version.
    /// </summary>
    public class AqlIncompatibleVersionException : Exception
    {
        /// <summary>
        /// Takes no arguments because Message is fixed and ignores any base message.
        /// </summary>
        public AqlIncompatibleVersionException()
        {
        }

        /// <summary>
        /// Provides a human-readable description of the error.
        /// </summary>
        public override string Message
        {
            get
            {
                // Overrides the base message, so every instance reports this same text.
                return "Incompatible AQL version.";
            }
        }
    }
}
