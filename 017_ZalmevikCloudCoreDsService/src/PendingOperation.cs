using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Pending operation.
    /// </summary>
    internal class PendingOperation
    {
        /// <summary>
        /// Type of pending operation.
        /// </summary>
        public PendingOperationType PendingOperationType;
        /// <summary>
        /// The object entry.
        /// </summary>
        public HashedDirectoryEntry Hde;
    }
}
