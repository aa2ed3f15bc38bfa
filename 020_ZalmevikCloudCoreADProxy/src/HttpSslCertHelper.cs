/*
 * Reads, adds or deletes the SSL certificate binding that HTTP.SYS keeps for one IP endpoint,
 * through the httpapi.dll configuration functions. Each public method follows the same sequence:
 * InitHttp, serialize the endpoint into a pinned byte array, and point the key struct at that
 * array. It then copies the request struct into CoTaskMem, because the native call takes a raw
 * pointer, and makes the call. Afterwards it frees the unmanaged memory, calls HttpTerminate with
 * the same InitializeConfig flag, and unpins the arrays. Native return codes are compared against
 * ErrorCodes and turned into return values or a Win32Exception carrying the code.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Cloud.Core.ADProxy
{
    /// <summary>
    /// Helper class to query/add/remove SSL certificate bind to Http.sys URL Prefix.
    /// </summary>
    static class HttpSslCertHelper
    {
        /// <summary>
        /// Version 1.0 is passed to HttpInitialize by InitHttp before every query, set or delete
        /// call.
        /// </summary>
        static readonly HttpApiVersion s_httpVersion = new HttpApiVersion(1, 0);

        /// <summary>
        /// Initializes HTTP.SYS driver HttpApi version 1.0.
        /// </summary>
        [DllImport(@"httpapi.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern uint HttpInitialize(
            HttpApiVersion version,
            uint flags,
            IntPtr reservedPtr);

        /// <summary>
        /// Set/Query/Delete SSL Cert binding configuration for a given endpoint.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpQueryServiceConfiguration", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern uint HttpQueryServiceConfiguration(
            IntPtr serviceIntPtr,
            HttpServiceConfigId configId,
            IntPtr inputConfigInfoPtr,
            int inputConfigInfoLength,
            IntPtr outputConfigInfoPtr,
            int outputConfigInfoLength,
            out int returnLength,
            IntPtr overlappedPtr);

        /// <summary>
        /// AddSslCertToEndpoint treats an AlreadyExists result from this call as the signal to
        /// delete the old binding and set again.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpSetServiceConfiguration", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern uint HttpSetServiceConfiguration(
            IntPtr serviceIntPtr,
            HttpServiceConfigId configId,
            IntPtr configInfoPtr,
            int configInfoLength,
            IntPtr overlappedPtr);

        /// <summary>
        /// Used both to clear an existing binding before re-adding it and by
        /// RemoveSslCertForEndpoint, where FileNotFound is mapped to false.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpDeleteServiceConfiguration", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern uint HttpDeleteServiceConfiguration(
            IntPtr serviceIntPtr,
            HttpServiceConfigId configId,
            IntPtr configInfoPtr,
            int configInfoLength,
            IntPtr overlappedPtr);

        /// <summary>
        /// Terminates use of HTTP.SYS.
        /// </summary>
        [DllImport(@"httpapi.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern uint HttpTerminate(
            uint flags,
            IntPtr reservedPtr);

        /// <summary>
        /// Return cert hash (in string) and appID (in GUID) from the endpoint's SSL cert binding configuration.
        /// The caller is responsible to encode/decode string to/from byte[] if needed.
        /// </summary>
        /// <param name="ipEndPoint">endpoint to be configured</param>
        /// <returns>
        /// Tuple's Item1 is string represents cert hash for the endpoint. 
        /// Tuple's Item2 is GUID which identifies the application that owns the listener.
        /// </returns>
        public static Tuple<string, Guid> QuerySslEndpoint(IPEndPoint ipEndPoint)
        {
            // Called before the try, so a failed initialization throws without a matching
            // HttpTerminate; every later exit runs the finally block.
            InitHttp();
            // The serialized socket address holds the family, port and IP bytes, for example 16
            // bytes for IPv4 and 28 for IPv6; the native key takes a pointer to these bytes.
            SocketAddress addr = ipEndPoint.Serialize();
            byte[] byteAddr = new byte[addr.Size];
            // Pinned so the GC cannot move the array while its address sits in the marshalled
            // query; it is unpinned in the finally block.
            GCHandle gcharAddr = GCHandle.Alloc(byteAddr, GCHandleType.Pinned);

            // SocketAddress only exposes its bytes through the indexer, so they are copied one at
            // a time.
            for (int i = 0; i < addr.Size; i++)
            {
                byteAddr[i] = addr[i];
            }

            HttpServiceConfigSslKey sslKey = new HttpServiceConfigSslKey() { IPAddressPtr = gcharAddr.AddrOfPinnedObject() };
            // Exact asks for the binding of this endpoint only, not an enumeration of all
            // bindings.
            HttpServiceConfigSslQuery sslQuery = new HttpServiceConfigSslQuery() { KeyDesc = sslKey, QueryDesc = HttpServiceConfigQueryType.Exact };
            // The query struct is copied into unmanaged memory because the API takes a pointer;
            // false is passed since the block is fresh and has nothing to release.
            IntPtr pSslQuery = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HttpServiceConfigSslQuery)));
            Marshal.StructureToPtr(sslQuery, pSslQuery, false);

            IntPtr pSslConfig = IntPtr.Zero;

            try
            {
                int pReturnLength = 0;
                // First call is a size probe with no output buffer. A missing binding yields
                // FileNotFound, and an existing one yields InsufficientBuffer with the needed size
                // in pReturnLength.
                uint retVal = HttpQueryServiceConfiguration(
                    IntPtr.Zero,
                    HttpServiceConfigId.SslCertInfo,
                    pSslQuery,
                    Marshal.SizeOf(sslQuery),
                    IntPtr.Zero,
                    0,
                    out pReturnLength,
                    IntPtr.Zero);

                if (retVal == ErrorCodes.FileNotFound)
                {
                    // A missing binding is reported as an empty hash and Guid.Empty instead of an
                    // exception.
                    return new Tuple<string, Guid>(string.Empty, Guid.Empty);
                }
                else if (retVal == ErrorCodes.InsufficientBuffer)
                {
                    int returnLength = pReturnLength;
                    // The buffer is exactly the size the probe reported, and the second call fills
                    // it.
                    pSslConfig = Marshal.AllocCoTaskMem(returnLength);

                    retVal = HttpQueryServiceConfiguration(
                        IntPtr.Zero,
                        HttpServiceConfigId.SslCertInfo,
                        pSslQuery,
                        Marshal.SizeOf(sslQuery),
                        pSslConfig,
                        returnLength,
                        out pReturnLength,
                        IntPtr.Zero);
                    if (retVal != ErrorCodes.Success)
                    {
                        throw new Win32Exception(Convert.ToInt32(retVal), "Call to HttpQueryServiceConfiguration failed");
                    }

                    // The output buffer starts with the set struct, and its hash pointer refers to
                    // memory the API returned in that buffer. The hash is therefore copied out
                    // before the finally block frees pSslConfig.
                    HttpServiceConfigSslSet sslSet = (HttpServiceConfigSslSet)Marshal.PtrToStructure(pSslConfig, typeof(HttpServiceConfigSslSet));
                    byte[] hash = new byte[sslSet.ParamDesc.SslHashLength];
                    Marshal.Copy(sslSet.ParamDesc.SslHashPtr, hash, 0, hash.Length);

                    // BitConverter gives dash-separated uppercase hex, so bytes {0xAB, 0x01}
                    // become "AB-01" and then "AB01".
                    return new Tuple<string, Guid>(BitConverter.ToString(hash).Replace("-", ""), sslSet.ParamDesc.AppId);
                }
                else
                {
                    throw new Win32Exception(Convert.ToInt32(retVal), "HttpQueryServiceConfiguration failed");
                }
            }
            finally
            {
                // Runs on every path after the try begins, including both returns and all throws,
                // and balances InitHttp with the same flag.
                HttpTerminate(HttpConstants.InitializeConfig, IntPtr.Zero);

                if (pSslQuery != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pSslQuery);
                }

                // pSslConfig stays IntPtr.Zero unless the probe returned InsufficientBuffer, so it
                // is freed only when it was allocated.
                if (pSslConfig != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pSslConfig);
                }

                gcharAddr.Free();
            }
        }

        /// <summary>
        /// Add or Replace SSL Cert bind to endpoint. This will overwrite existing SSL Cert bind to this endpoint.
        /// </summary>
        /// <param name="ipEndPoint">endpoint to be configured</param>
        /// <param name="hash">Hash/thumbprint of SSL certificate</param>
        public static void AddSslCertToEndpoint(IPEndPoint ipEndPoint, byte[] hash)
        {
            InitHttp();
            // The structs start as default, so every field not assigned below is zero or null when
            // marshalled.
            HttpServiceConfigSslSet sslSet = default(HttpServiceConfigSslSet);
            HttpServiceConfigSslKey sslKey = default(HttpServiceConfigSslKey);
            HttpServiceConfigSslParam sslParam = default(HttpServiceConfigSslParam);

            SocketAddress addr = ipEndPoint.Serialize();
            byte[] byteAddr = new byte[addr.Size];
            GCHandle gcharAddr = GCHandle.Alloc(byteAddr, GCHandleType.Pinned);
            GCHandle gcharHash;

            for (int i = 0; i < addr.Size; i++)
            {
                byteAddr[i] = addr[i];
            }

            sslKey.IPAddressPtr = gcharAddr.AddrOfPinnedObject();
            // The caller's hash array is pinned because SslHashPtr points straight at it, and it
            // must stay fixed until the last native call below.
            gcharHash = GCHandle.Alloc(hash, GCHandleType.Pinned);

            // A new AppId is generated on each call, so replacing a binding changes the AppId
            // later returned by QuerySslEndpoint.
            sslParam.AppId = Guid.NewGuid();
            sslParam.DefaultCertCheckMode = 0x00000001; 
            sslParam.DefaultRevocationFreshnessTime = 0;
            sslParam.DefaultRevocationUrlRetrievalTimeout = 0;
            // Enum.GetName yields "My", so HTTP.SYS looks the certificate up by hash in the store
            // with that name.
            sslParam.SslCertStoreName = Enum.GetName(typeof(StoreName), StoreName.My);
            sslParam.SslHashPtr = gcharHash.AddrOfPinnedObject();
            sslParam.SslHashLength = hash.Length;

            sslSet.ParamDesc = sslParam;
            sslSet.KeyDesc = sslKey;

            IntPtr pInputConfigInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HttpServiceConfigSslSet)));
            Marshal.StructureToPtr(sslSet, pInputConfigInfo, false);

            uint retVal = HttpSetServiceConfiguration(
                IntPtr.Zero,
                HttpServiceConfigId.SslCertInfo,
                pInputConfigInfo,
                Marshal.SizeOf(sslSet),
                IntPtr.Zero);

            //If the cert binding already exists, delete the binding and create a new one
            if (ErrorCodes.AlreadyExists == retVal)
            {
                // The delete call reuses the same marshalled set struct; its key identifies the
                // endpoint whose binding is removed.
                retVal = HttpDeleteServiceConfiguration(
                    IntPtr.Zero,
                    HttpServiceConfigId.SslCertInfo,
                    pInputConfigInfo,
                    Marshal.SizeOf(sslSet),
                    IntPtr.Zero);

                // Set is retried only after a successful delete; if the delete fails, its code is
                // the one checked below.
                if (retVal == ErrorCodes.Success)
                {
                    retVal = HttpSetServiceConfiguration(
                        IntPtr.Zero,
                        HttpServiceConfigId.SslCertInfo,
                        pInputConfigInfo,
                        Marshal.SizeOf(sslSet),
                        IntPtr.Zero);
                }
            }

            // Cleanup runs before the result check, so the unmanaged block, the HTTP.SYS session
            // and both pins are released before any exception is thrown.
            Marshal.FreeCoTaskMem(pInputConfigInfo);
            HttpTerminate(HttpConstants.InitializeConfig, IntPtr.Zero);
            gcharHash.Free();
            gcharAddr.Free();

            // Any final nonzero code, whether from set, delete or the retried set, becomes a
            // Win32Exception carrying that code.
            if (retVal != ErrorCodes.Success)
            {
                throw new Win32Exception(Convert.ToInt32(retVal), "Call to HttpInitialize failed");
            }
        }

        /// <summary>
        /// Remove SSL certificate binding specific to Endpoint.
        /// </summary>
        /// <param name="ipEndPoint">endpoint to be removed</param>
        /// <returns>True if the call was successful, False if the EndPoint was not found</returns>
        public static bool RemoveSslCertForEndpoint(IPEndPoint ipEndPoint)
        {
            InitHttp();

            SocketAddress addr = ipEndPoint.Serialize();
            byte[] byteAddr = new byte[addr.Size];
            GCHandle gcharAddr = GCHandle.Alloc(byteAddr, GCHandleType.Pinned);

            for (int i = 0; i < addr.Size; i++)
            {
                byteAddr[i] = addr[i];
            }

            HttpServiceConfigSslKey sslKey = new HttpServiceConfigSslKey() { IPAddressPtr = gcharAddr.AddrOfPinnedObject() };
            // Only the key is filled; the parameter part stays zeroed, since the delete call below
            // takes the marshalled set struct only to name the endpoint.
            HttpServiceConfigSslSet sslSet = new HttpServiceConfigSslSet() { KeyDesc = sslKey };
            IntPtr pInputConfigInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HttpServiceConfigSslSet)));
            Marshal.StructureToPtr(sslSet, pInputConfigInfo, false);

            uint retVal = HttpDeleteServiceConfiguration(
                IntPtr.Zero,
                HttpServiceConfigId.SslCertInfo,
                pInputConfigInfo,
                Marshal.SizeOf(sslSet),
                IntPtr.Zero);

            Marshal.FreeCoTaskMem(pInputConfigInfo);
            HttpTerminate(HttpConstants.InitializeConfig, IntPtr.Zero);
            gcharAddr.Free();

            // Success maps to true and FileNotFound, meaning no binding for the endpoint, to
            // false; any other code throws.
            if (retVal == ErrorCodes.Success)
            {
                return true;
            }
            else if (retVal == ErrorCodes.FileNotFound)
            {
                return false;
            }
            else
            {
                throw new Win32Exception(Convert.ToInt32(retVal), "Call to RemoveSslCertForEndpoint failed");
            }
        }

        private static void InitHttp()
        {
            // The InitializeConfig flag passed here is the same flag every method later passes to
            // HttpTerminate.
            uint retVal = HttpInitialize(s_httpVersion, HttpConstants.InitializeConfig, IntPtr.Zero);
            if (retVal != ErrorCodes.Success)
            {
                throw new Win32Exception(Convert.ToInt32(retVal), "Call to HttpInitialize failed");
            }
        }

        /// <summary>
        /// These int constants are compared with the uint results of the native calls; the
        /// comparisons compile because each constant is non-negative.
        /// </summary>
        static class ErrorCodes
        {
            internal const int Success = 0;
            internal const int FileNotFound = 2;
            internal const int AccessDenied = 5;
            internal const int InsufficientBuffer = 122;
            internal const int AlreadyExists = 183;
        }

        static class HttpConstants
        {
            internal const uint InitializeConfig = 2;
            internal const uint SslFlagUseDsMapper = 1;
            internal const uint SslFlagNegotiateClientCert = 2;
            internal const uint SslFlagNoRawFilter = 4;
        }
    }
}
