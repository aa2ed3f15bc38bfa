/*
 * Defines an ApplicationException subtype for a database connection timeout, with the three usual
 * constructors passing their arguments straight to the base class.
 */
using System;

namespace Zalmevik.DirectAudit.Common.SqlClr {
    /// <summary>
    /// Represents exception if exceeded db connection timeout
    /// </summary>
    public class DbConnectionTimeoutException : ApplicationException {
        public DbConnectionTimeoutException()
            : base() {
        }
        public DbConnectionTimeoutException(string message)
            : base(message) {
        }
        /// <summary>
        /// Keeps the underlying failure as InnerException, so callers catching this type can still
        /// inspect the original cause.
        /// </summary>
        public DbConnectionTimeoutException(string message, Exception inner)
            : base(message, inner) {
        }
    }
}
