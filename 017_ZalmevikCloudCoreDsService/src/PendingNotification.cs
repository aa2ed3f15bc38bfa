using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Pending notification.
    /// </summary>
    internal class PendingNotification
    {
        /// <summary>
        /// AD Object change type.
        /// </summary>
        public ADObjectChangeType ADObjectChangeType { get; set; }
        /// <summary>
        /// Old serialized object entry.
        /// </summary>
        public SerializedDirectoryEntry EntryOld { get; set; }
        /// <summary>
        /// New serialized object entry.
        /// </summary>
        public SerializedDirectoryEntry EntryNew { get; set; }
    }
}
