/*
 * Reads, stores and deletes HTTP Server API certificate bindings and converts the native records
 * to HttpsBinding objects. SSL bindings are keyed by address and port, SNI bindings by host name
 * and port. The queries go through a private helper per kind, which marshals a query into
 * CoTaskMem and enumerates by advancing a token until no entry returns. Store and delete build an
 * SSL param around the pinned certificate hash. They pick the SNI or SSL set builder from
 * IsSniBinding and call the native API with its id, buffer and length. Memory and pins are
 * released in finally blocks.
 */
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// Helper class which wraps the calls into HttpApi httpsconfiguration
    /// </summary>
    public static class HttpsConfigurator
    {
        private static readonly ILogger s_logger = CoreLogger.GetLogger("HttpsConfigurator");

        /// <summary>
        /// Queries all SSL and SNI bindings
        /// </summary>
        /// <returns></returns>
        public static IList<HttpsBinding> QuerySslAndSniBindings()
        {
            // SSL entries come first, then SNI entries. The two enumerations run as separate
            // CallHttpApi calls, and the list is empty when neither kind exists.
            List<HttpsBinding> sslAndSniBindings = QuerySslBindings().ToList();
            IList<HttpsBinding> sniBindings = QuerySniBindings();
            sslAndSniBindings.AddRange(sniBindings);
            return sslAndSniBindings;
        }

        /// <summary>
        /// Queries a SSL binding using the specified end point
        /// </summary>
        /// <param name="ipEndpoint">The ip and port at which the SSL binding will be listening</param>
        /// <returns></returns>
        public static HttpsBinding QuerySslBinding(IPEndPoint ipEndpoint)
        {
            if (ipEndpoint == null)
            {
                throw new ArgumentNullException("ipEndpoint");
            }
            HttpsBinding binding = null;
            HttpApiHelpers.CallHttpApi(() =>
            {
                // This is an exact lookup by endpoint. With no matching binding, code 2 is handed
                // to ThrowWin32ExceptionIfError rather than returning null.
                binding = QuerySslBindingPrivate(ipEndpoint, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryExact, 0);
                if (binding == null)
                {
                    HttpApiHelpers.ThrowWin32ExceptionIfError(2);
                }
            });
            return binding;
        }

        /// <summary>
        /// Enumerates SSL bindings by token, starting at 0, until the private query returns null.
        /// </summary>
        public static IList<HttpsBinding> QuerySslBindings()
        {
            var result = new List<HttpsBinding>();
            s_logger.DebugFormat("Querying SSL bindings");
            HttpApiHelpers.CallHttpApi(() =>
            {
                uint token = 0;
                while (true)
                {
                    try
                    {
                        HttpsBinding currentBinding = QuerySslBindingPrivate(null, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext, token);
                        if (currentBinding == null)
                        {
                            break;
                        }
                        result.Add(currentBinding);
                    }
                    catch (NotSupportedException ex)
                    {
                        // A NotSupportedException while reading one entry is logged and that entry
                        // is skipped. The token still advances below, so the loop moves on to the
                        // next index.
                        s_logger.WarnFormat("Encountered not supported exception. Ex is {0}", ex);
                    }
                    token++;
                }
            });
            return result;
        }

        /// <summary>
        /// Runs one SSL query. With ipPort set it is an exact lookup; with ipPort null the key
        /// stays default and dwToken selects the entry. It returns null when QueryHttpConfig yields
        /// no value.
        /// </summary>
        private static HttpsBinding QuerySslBindingPrivate(IPEndPoint ipPort, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE queryType, uint dwToken)
        {
            HttpsBinding binding = null;
            SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_KEY configKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_KEY();
            // Stays unallocated unless an endpoint is given. The finally block frees it only in
            // that case, because freeing an unallocated GCHandle throws InvalidOperationException.
            GCHandle ipPortHandle = new GCHandle();
            if (ipPort != null)
            {
                s_logger.DebugFormat("Querying ssl binding for ip: {0} and port: {1}", ipPort.Address.ToString(), ipPort.Port);
                // The SSL key holds a pointer to the sockaddr rather than the address itself. The
                // managed sockaddr is therefore pinned and stays pinned until the finally block,
                // after the native query.
                ipPortHandle = SockAddrInteropHelpers.GetHandle(ipPort);
                configKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_KEY() { pIpPort = ipPortHandle.AddrOfPinnedObject() };
            }

            var queryValue = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_QUERY()
            {
                KeyDesc = configKey,
                QueryDesc = queryType,
                dwToken = dwToken
            };
            IntPtr buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_QUERY)));
            try
            {
                Marshal.StructureToPtr(queryValue, buffer, false);
                // The length passed to the query equals the allocated size, since both come from
                // the layout of the query struct.
                int bufferSize = Marshal.SizeOf(queryValue);
                SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SET? queryResult = HttpApiHelpers.QueryHttpConfig<SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SET>(SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSslCertInfo, buffer, bufferSize);
                if (queryResult.HasValue)
                {
                    // The native result carries a sockaddr pointer, which is converted back to an
                    // IPEndPoint. SSL bindings have no host name, so null is passed.
                    IPEndPoint entryPoint = SockAddrInteropHelpers.ToManaged(queryResult.Value.KeyDesc.pIpPort);
                    binding = HttpsBinding.ToManaged(queryResult.Value.ParamDesc, entryPoint, null);
                }
                return binding;
            }
            finally
            {
                if (ipPort != null)
                {
                    ipPortHandle.Free();
                }
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        public static HttpsBinding QuerySniBinding(string hostName, int port)
        {
            HttpsBinding binding = null;
            Contract.IsNotNullOrWhitespace(hostName, "hostName");
            s_logger.DebugFormat("Query sni binding for host {0} and port {1}", hostName, port);
            HttpApiHelpers.CallHttpApi(() =>
            {
                var dummyEndpoint = new IPEndPoint(0, port);
                binding = QuerySniBindingPrivate(hostName, dummyEndpoint, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryExact, 0);
                if (binding == null)
                {
                    s_logger.WarnFormat("Unable to sni binding for host {0} and port {1}", hostName, port);
                    HttpApiHelpers.ThrowWin32ExceptionIfError(2);
                }
            });

            return binding;
        }

        /// <summary>
        /// Uses the same token loop as the SSL enumeration, starting at 0 and stopping at the first
        /// null result. Unlike that loop it catches nothing, so an exception from any entry
        /// propagates.
        /// </summary>
        public static IList<HttpsBinding> QuerySniBindings()
        {
            var result = new List<HttpsBinding>();
            s_logger.DebugFormat("Querying SSL bindings");
            HttpApiHelpers.CallHttpApi(() =>
            {
                uint token = 0;
                // Host and endpoint are both null, which leaves the SNI key at its default so that
                // the token alone picks the entry.
                HttpsBinding currentBinding = QuerySniBindingPrivate(null, null, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext, token);
                while (currentBinding != null)
                {
                    result.Add(currentBinding);
                    token++;
                    currentBinding = QuerySniBindingPrivate(null, null, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext, token);
                }
            });

            return result;
        }

        /// <summary>
        /// Runs one SNI query and converts any result to an HttpsBinding that carries the host
        /// name; it returns null when QueryHttpConfig yields no value. The host and address go into
        /// the key only when sniIpPort is given, so a host name passed without an endpoint is
        /// ignored.
        /// </summary>
        private static HttpsBinding QuerySniBindingPrivate(string hostName, IPEndPoint sniIpPort, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE queryType, uint dwToken)
        {
            HttpsBinding binding = null;
            var configKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_KEY();
            if (sniIpPort != null)
            {
                s_logger.DebugFormat("Querying sni binding for host: {0} and port: {1}", hostName, sniIpPort.Port);
                // Unlike the SSL key, the SNI key embeds the sockaddr by value, so no handle has
                // to be pinned or freed here.
                SafeNativeMethods.SOCKADDR_STORAGE unmanagedIpPort = SockAddrInteropHelpers.ToUnmanaged(sniIpPort);
                configKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_KEY { IpPort = unmanagedIpPort, Host = hostName };
            }
            var queryValue = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_QUERY()
            {
                KeyDesc = configKey,
                QueryDesc = queryType,
                dwToken = dwToken
            };
            IntPtr buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_QUERY)));
            try
            {
                Marshal.StructureToPtr(queryValue, buffer, false);
                int bufferSize = Marshal.SizeOf(queryValue);
                SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_SET? queryResult = HttpApiHelpers.QueryHttpConfig<SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_SET>(SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSslSniCertInfo, buffer, bufferSize);
                if (queryResult.HasValue)
                {
                    IPEndPoint boundIpPort = SockAddrInteropHelpers.ToManaged(queryResult.Value.KeyDesc.IpPort);
                    // The host name is read back from the native key, not from the hostName
                    // argument.
                    binding = HttpsBinding.ToManaged(queryResult.Value.ParamDesc, boundIpPort, queryResult.Value.KeyDesc.Host);
                }

                return binding;
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        /// <summary>
        /// Stores the https binding
        /// </summary>
        /// <param name="binding">The https binding to store</param>
        public static void StoreHttpsBinding(HttpsBinding binding)
        {
            HttpApiHelpers.CallHttpApi(() =>
            {
                // Starts as null so the finally block can tell whether a set buffer was allocated
                // before any exception.
                Tuple<SafeNativeMethods.HTTP_SERVICE_CONFIG_ID, IntPtr, int> setDetails = null;
                s_logger.DebugFormat("Storing https binding using Win32. App id: {0}, Ctl store: {1}, Cert store: {2}, Cert th: {3}, Is sni: {4}", binding.AppId, binding.TrustedIssuersStoreName, binding.ServerCertStoreName, binding.ServerCertThumbprint, binding.IsSniBinding);
                // The thumbprint becomes raw hash bytes, which are pinned because the param struct
                // stores only their address and length. The pin is released in the finally block.
                byte[] hash = Utilities.CertHashUtils.GetHashFromThumbprint(binding.ServerCertThumbprint);
                GCHandle hashHandle = GCHandle.Alloc(hash, GCHandleType.Pinned);
                try
                {
                    // The revocation times are converted with a truncating cast. A freshness time
                    // of 90.7 seconds becomes 90, and a retrieval timeout of 1.5 seconds becomes
                    // 1500 milliseconds.
                    SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM param = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM
                    {
                        AppId = binding.AppId,
                        pDefaultSslCtlStoreName = binding.TrustedIssuersStoreName,
                        pSslCertStoreName = binding.ServerCertStoreName,
                        pSslHash = hashHandle.AddrOfPinnedObject(),
                        SslHashLength = hash.Length,
                        DefaultCertCheckMode = binding.ClientCertCheckMode,
                        DefaultRevocationFreshnessTime = (uint)binding.RevocationFreshnessTime.TotalSeconds,
                        DefaultRevocationUrlRetrievalTimeout = (uint)binding.RevocationUrlRetrievalTimeout.TotalMilliseconds,
                        DefaultFlags = binding.DefaultFlags
                    };

                    // IsSniBinding decides both the key layout and the config id. SNI uses the
                    // host name plus the endpoint; SSL uses the endpoint alone.
                    if (binding.IsSniBinding)
                    {
                        // param is passed by ref but only copied into the set struct; neither
                        // builder changes it.
                        setDetails = GetSniSetData(binding.HostName, binding.EndPoint, ref param);
                    }
                    else
                    {
                        setDetails = GetSslSetData(binding.EndPoint, ref param);
                    }

                    uint r = SafeNativeMethods.HttpSetServiceConfiguration(IntPtr.Zero, setDetails.Item1, setDetails.Item2, setDetails.Item3, IntPtr.Zero);
                    // Zero means the binding was written on the first attempt.
                    if (r == 0)
                    {
                        return;
                    }
                    else if (r == 183) //ERROR_ALREADY_EXISTS, try to recreate it
                    {
                        // An existing binding with the same key is deleted using the same buffer.
                        // A failed delete is checked before the set is retried once.
                        r = SafeNativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, setDetails.Item1, setDetails.Item2, setDetails.Item3, IntPtr.Zero);
                        HttpApiHelpers.ThrowWin32ExceptionIfError(r);
                        r = SafeNativeMethods.HttpSetServiceConfiguration(IntPtr.Zero, setDetails.Item1, setDetails.Item2, setDetails.Item3, IntPtr.Zero);
                    }
                    // Checks either a first-attempt error other than 183 or the result of the
                    // retry.
                    HttpApiHelpers.ThrowWin32ExceptionIfError(r);
                }
                finally
                {
                    if (setDetails != null)
                    {
                        // Frees the set buffer returned by GetSniSetData or GetSslSetData, which
                        // the caller owns.
                        Marshal.FreeCoTaskMem(setDetails.Item2);
                    }
                    hashHandle.Free();
                }
            });
        }

        /// <summary>
        /// Marshals an SNI set into new CoTaskMem: a key of host name and by-value sockaddr, plus
        /// the SSL param. It returns the SNI config id, the pointer and its size for the native set
        /// or delete call.
        /// </summary>
        private static Tuple<SafeNativeMethods.HTTP_SERVICE_CONFIG_ID, IntPtr, int> GetSniSetData(string hostName, IPEndPoint ipEndPoint, ref SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM sslParams)
        {
            SafeNativeMethods.SOCKADDR_STORAGE sockAddr = SockAddrInteropHelpers.ToUnmanaged(ipEndPoint);
            var sniKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_KEY { Host = hostName, IpPort = sockAddr };
            var sniSet = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SNI_SET { KeyDesc = sniKey, ParamDesc = sslParams };
            int setLength = Marshal.SizeOf(sniSet);
            IntPtr paramPtr = Marshal.AllocCoTaskMem(setLength);
            Marshal.StructureToPtr(sniSet, paramPtr, false);
            return new Tuple<SafeNativeMethods.HTTP_SERVICE_CONFIG_ID, IntPtr, int>(SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSslSniCertInfo, paramPtr, setLength);
        }

        /// <summary>
        /// Marshals an SSL set keyed by endpoint into new CoTaskMem and returns the SSL config id,
        /// the pointer and its size. The caller frees the pointer.
        /// </summary>
        private static Tuple<SafeNativeMethods.HTTP_SERVICE_CONFIG_ID, IntPtr, int> GetSslSetData(IPEndPoint ipEndPoint, ref SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM sslParams)
        {
            // The SSL key takes the address of a pinned sockaddr obtained from
            // SockAddrInteropHelpers.GetHandle.
            GCHandle ipSockAddrHandle = SockAddrInteropHelpers.GetHandle(ipEndPoint);
            var sniKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_KEY { pIpPort = ipSockAddrHandle.AddrOfPinnedObject() };
            var sniSet = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_SET { KeyDesc = sniKey, ParamDesc = sslParams };
            int setLength = Marshal.SizeOf(sniSet);
            IntPtr paramPtr = Marshal.AllocCoTaskMem(setLength);
            Marshal.StructureToPtr(sniSet, paramPtr, false);
            return new Tuple<SafeNativeMethods.HTTP_SERVICE_CONFIG_ID, IntPtr, int>(SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSslCertInfo, paramPtr, setLength);
        }

        /// <summary>
        /// Deletes an https binding
        /// </summary>
        /// <param name="binding">The https binding to be deleted</param>
        public static void DeleteHttpsBinding(HttpsBinding binding)
        {
            // Rebuilds the full set struct the way StoreHttpsBinding does, since the native delete
            // is given the same id, buffer and length.
            HttpApiHelpers.CallHttpApi(() =>
            {
                Tuple<SafeNativeMethods.HTTP_SERVICE_CONFIG_ID, IntPtr, int> setDetails = null;
                byte[] hash = Utilities.CertHashUtils.GetHashFromThumbprint(binding.ServerCertThumbprint);
                GCHandle hashHandle = GCHandle.Alloc(hash, GCHandleType.Pinned);
                try
                {
                    SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM param = new SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM
                    {
                        AppId = binding.AppId,
                        pDefaultSslCtlStoreName = binding.TrustedIssuersStoreName,
                        pSslCertStoreName = binding.ServerCertStoreName,
                        pSslHash = hashHandle.AddrOfPinnedObject(),
                        SslHashLength = hash.Length,
                        DefaultCertCheckMode = binding.ClientCertCheckMode,
                        DefaultRevocationFreshnessTime = (uint)binding.RevocationFreshnessTime.TotalSeconds,
                        DefaultRevocationUrlRetrievalTimeout = (uint)binding.RevocationUrlRetrievalTimeout.TotalMilliseconds,
                        DefaultFlags = binding.DefaultFlags
                    };

                    if (binding.IsSniBinding)
                    {
                        setDetails = GetSniSetData(binding.HostName, binding.EndPoint, ref param);
                    }
                    else
                    {
                        setDetails = GetSslSetData(binding.EndPoint, ref param);
                    }

                    s_logger.DebugFormat("Deleting binding {0}", binding);
                    uint r = SafeNativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, setDetails.Item1, setDetails.Item2, setDetails.Item3, IntPtr.Zero);
                    // Deletion is idempotent. Success, a missing entry and no-more-items are all
                    // accepted, and any other code goes to ThrowWin32ExceptionIfError.
                    if (r != ErrorCodes.ERROR_SUCCESS && //Successfully deleted
                        r != ErrorCodes.ERROR_FILE_NOT_FOUND && //The binding was not present
                        r != 259) //ERROR_NO_MORE_ITEMS
                    {
                        HttpApiHelpers.ThrowWin32ExceptionIfError(r);
                    }
                }
                finally
                {
                    // setDetails stays null if building the param or key failed, so only an
                    // allocated buffer is freed. The hash pin is always released.
                    if (setDetails != null)
                    {
                        Marshal.FreeCoTaskMem(setDetails.Item2);
                    }
                    hashHandle.Free();
                }
            });
        }
    }
}
