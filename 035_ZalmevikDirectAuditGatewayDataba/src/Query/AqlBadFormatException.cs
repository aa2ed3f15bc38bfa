using System;
using System.Collections.Generic;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// The exception is thrown when AQL doesn't match use cases of client.
    /// </summary>
    public class AqlBadFormatException : Exception
    {
        /// <summary>
        /// Starts empty so Errors and Message work even when the constructor receives null.
        /// </summary>
        private List<AqlBadFormatError> m_errors = new List<AqlBadFormatError>();

        public AqlBadFormatException(AqlBadFormatError error)
            : this(new AqlBadFormatError[] { error })
        {
        }

        public AqlBadFormatException(IEnumerable<AqlBadFormatError> errors)
        {
            // A null error sequence yields an exception with no errors rather than failing during
            // construction.
            if (errors != null)
            {
                m_errors.AddRange(errors);
            }
        }

        /// <summary>
        /// Gets error collection.
        /// </summary>
        public ICollection<AqlBadFormatError> Errors
        {
            get
            {
                return m_errors;
            }
        }

        /// <summary>
        /// Provides a human-readable list of errors.
        /// </summary>
        public override string Message
        {
            get
            {
                StringBuilder text = new StringBuilder();
                text.AppendLine("Invalid AQL.");
                // One description per line follows the header, so an empty Errors collection gives
                // just the header line.
                foreach (AqlBadFormatError error in this.Errors)
                {
                    text.AppendLine(error.Description);
                }
                return text.ToString();
            }
        }
    }
}
