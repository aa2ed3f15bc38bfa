using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Entry that represents the entry of the changed object.
    /// </summary>
    internal class ChangedObjectEntry
    {
        /// <summary>
        /// Flag that indicates whether the object entry is deleted.
        /// </summary>
        public bool IsDeleted;

        /// <summary>
        /// Serialized object entry.
        /// </summary>
        public SerializedDirectoryEntry Sde;
    }
}
