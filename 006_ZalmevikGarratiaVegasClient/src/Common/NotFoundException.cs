using System;

namespace Zalmevik.Garratia.Vegas.Common {
    /// <summary>
    /// NotFound exception
    ///   when could not find install id in SCP object
    /// </summary>
    public class NotFoundException : Exception {
        /// <summary>
        /// Thrown by the installation lookups when nothing matches.
        /// </summary>
        public NotFoundException(String message) : base(message) {}
    }
}
