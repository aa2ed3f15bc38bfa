/*
 * Creates and deletes named certificate stores for the current user or the local machine. Stores
 * are created through X509Store and deleted through the native CertUnregisterSystemStore call in
 * crypt32.dll.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class WindowsCertStoreHelper
    {
        const int CertSystemStoreLocationShift = 16;
        const uint CertSystemStoreCurrentUserId = 1;
        const uint CertSystemStoreLocalMachineId = 2;
        const uint CertStoreDeleteFlag = 0x10;
        /// <summary>
        /// Location ids go in the bits starting at 16, so CurrentUser is 1 &lt;&lt; 16 = 0x10000
        /// and LocalMachine is 2 &lt;&lt; 16 = 0x20000.
        /// </summary>
        const uint CertSystemStoreCurrentUser = CertSystemStoreCurrentUserId << CertSystemStoreLocationShift;
        const uint CertSystemStoreLocalMachine = CertSystemStoreLocalMachineId << CertSystemStoreLocationShift;

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode)]
        static extern bool CertUnregisterSystemStore(string systemStore, uint flags);

        /// <summary>
        /// Creates a certificate store, opens it and closes it.
        /// </summary>
        /// <param name="storeName"></param>
        /// <param name="storeLocation"></param>
        public static void CreateStore(string storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            // Opening with ReadWrite creates the store when it does not exist yet, and it is
            // closed right away.
            store.Open(OpenFlags.ReadWrite);
            store.Close();

        }

        /// <summary>
        /// Completely deletes the certificate trust store for a particular store location
        /// </summary>
        public static void DeleteStore(string storeName, StoreLocation storeLocation)
        {
            // Any location other than CurrentUser maps to the local machine. The delete flag 0x10
            // is OR-ed with it, giving 0x20010 for the local machine.
            uint location = (storeLocation == StoreLocation.CurrentUser) ? CertSystemStoreCurrentUser : CertSystemStoreLocalMachine;
            CertUnregisterSystemStore(storeName, CertStoreDeleteFlag | location);
        }

    }
}
