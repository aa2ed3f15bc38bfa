using Zalmevik.Cloud.Core.Interfaces.DirectoryServices;

namespace Zalmevik.Saas.Common
{
    /// <summary>
    /// Contract for syncing directory entities to apps.
    /// </summary>
    public interface IDirSyncEngine
    {        
        /// <summary>
        /// initialize the dir sync engine
        /// </summary>
        void Initialize(bool forceSync, bool previewMode, string appRowKey);

        /// <summary>
        /// call this method to get a specific entity synced for one app
        /// </summary>
        void SyncOneAppForOneEntity(string uuid);

        /// <summary>
        /// call this method to get a specific entity synced for one app
        /// </summary>
        void SyncOneAppForOneEntity(IDirectoryServiceEntity dsEntity);
    }
}
