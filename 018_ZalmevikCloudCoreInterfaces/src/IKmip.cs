using Zalmevik.Dravonex.Core.KMIP;
using Zalmevik.Kmip;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// IKmip interface to wrap Enterprise SafeNet KMS operation remotely.
    /// The interface should be hosted on the proxy end
    /// </summary>
    public interface IKmip
    {

        /// <summary>
        /// Start KMIP client
        /// </summary>
        /// <param name="config">The SafeNetClient configuration</param>
        void Start(SafeNetConfig config);

        /// <summary>
        /// This returns a string that identifies the stored object.
        /// </summary>
        string StoreManagedObject(ManagedObject mo);

        /// <summary>
        /// Objects can be looked up by name or by id, using separate methods for each.
        /// </summary>
        ManagedObject GetManagedObjectByName(string name);

        /// <summary>
        /// This looks up an object by the id that StoreManagedObject returns.
        /// </summary>
        ManagedObject GetManagedObjectById(string id);

        /// <summary>
        /// This deletes an object by its name.
        /// </summary>
        void DeleteManagedObjectByName(string name);

        /// <summary>
        /// This deletes an object by its id.
        /// </summary>
        void DeleteManagedObjectById(string id);
    }
}
