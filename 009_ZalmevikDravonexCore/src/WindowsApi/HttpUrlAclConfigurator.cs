/*
 * Reads, adds and removes HTTP Server API URL reservations, each pairing a URL prefix with an SDDL
 * security descriptor, and returns them as HttpUrlAcl objects. Every native call runs inside
 * HttpApiHelpers.CallHttpApi. The queries go through QueryUrlAclPrivate, which marshals a query
 * struct into a CoTaskMem buffer. It either matches one prefix exactly or walks the entries by an
 * increasing token. Store and delete both marshal a set of prefix and descriptor through
 * GetUrlAclSet, and free that buffer in a finally block after the native call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalmevik.Dravonex.Core.Extensions;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using System.Runtime.InteropServices;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// Class representing the url ACL that might be bound to a port addess
    /// </summary>
    public class HttpUrlAcl
    {
        public string ReservedUrl { get; set; }
        /// <summary>
        /// Holds the SDDL text for the prefix; store and delete both reject a null or whitespace
        /// value.
        /// </summary>
        public string SddlSecurityDescriptor { get; set; }

        public override string ToString()
        {
            // The builder starts with a newline, so the text begins on its own line, followed by
            // one labelled, tab-separated line per property.
            var res = new StringBuilder(Environment.NewLine);
            res.AppendLine("ReservedUrl: \t {0}", this.ReservedUrl);
            res.AppendLine("SddlSecurityDescriptor: \t {0}", this.SddlSecurityDescriptor);
            return res.ToString();
        }
    }

    /// <summary>
    /// Helper class which wraps the calls into HttpApi for url acl configuration
    /// </summary>
    public static class HttpUrlAclConfigurator
    {
        private static readonly ILogger s_logger = CoreLogger.GetLogger("HttpUrlAclConfigurator");

        /// <summary>
        /// Retrieves all configured url acls
        /// </summary>
        /// <returns></returns>
        public static IList<HttpUrlAcl> QueryUrlAcls()
        {
            // Filled from inside the lambda, because the lambda passed to CallHttpApi returns
            // nothing.
            var resurlAcls = new List<HttpUrlAcl>();
            s_logger.DebugFormat("Querying Url Acls");
            HttpApiHelpers.CallHttpApi(() =>
            {
                // Entries are read by index: token 0 gives the first entry, 1 the second, and so
                // on. With three entries, tokens 0 to 2 fill the list and token 3 yields null,
                // which ends the loop with a count of 3.
                uint token = 0;
                // A null prefix leaves the key URL empty, since enumeration selects the entry by
                // token rather than by URL.
                HttpUrlAcl currentAcl = QueryUrlAclPrivate(null, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext, token);
                while (currentAcl != null)
                {
                    resurlAcls.Add(currentAcl);
                    token++;
                    currentAcl = QueryUrlAclPrivate(null, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext, token);
                }
            });
            return resurlAcls;
        }

        /// <summary>
        /// Retrieves the url acl for a given url
        /// </summary>
        /// <param name="reservedUrl">The url to be queried</param>
        /// <returns>The Http Url Acl for the given url</returns>
        public static HttpUrlAcl QueryUrlAcl(string reservedUrl)
        {
            // Declared outside the lambda so that the value set inside CallHttpApi can be returned
            // afterwards.
            HttpUrlAcl urlAcl = null;
            Contract.IsNotNullOrWhitespace(reservedUrl, "reservedUrl");
            s_logger.DebugFormat("Querying Acl for Url {0}", reservedUrl);
            HttpApiHelpers.CallHttpApi(() =>
            {
                // An exact match selects by prefix; the token only matters for enumeration, so 0
                // is passed.
                urlAcl = QueryUrlAclPrivate(reservedUrl, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryExact, 0);
                if (urlAcl == null)
                {
                    s_logger.WarnFormat("Unable to find Acl for Url {0}", reservedUrl);
                    // Instead of returning null, a missing prefix is handed to
                    // ThrowWin32ExceptionIfError with the nonzero code 2.
                    HttpApiHelpers.ThrowWin32ExceptionIfError(2);
                }
            });

            return urlAcl;
        }

        /// <summary>
        /// Runs one native URL-ACL query and converts the returned set into an HttpUrlAcl. It
        /// returns null when QueryHttpConfig yields no value. The caller picks an exact lookup by
        /// prefix or enumeration by token, and reservedUrl may be null for enumeration.
        /// </summary>
        private static HttpUrlAcl QueryUrlAclPrivate(string reservedUrl, SafeNativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE queryType, uint dwToken)
        {
            var configKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_KEY() { UrlPrefix = reservedUrl };
            var queryValue = new SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_QUERY()
            {
                QueryDesc = queryType,
                KeyDesc = configKey,
                dwToken = dwToken
            };
            // The length given to the native query equals the size allocated below; both come from
            // the layout of the query struct.
            int bufferSize = Marshal.SizeOf(typeof(SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_QUERY));
            IntPtr buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_QUERY)));
            try
            {
                // fDeleteOld is false because the buffer was just allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(queryValue, buffer, false);
                SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_SET? queryResult = HttpApiHelpers.QueryHttpConfig<SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_SET>(SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, buffer, bufferSize);
                if (queryResult.HasValue)
                {
                    return new HttpUrlAcl()
                    {
                        ReservedUrl = queryResult.Value.KeyDesc.UrlPrefix,
                        SddlSecurityDescriptor = queryResult.Value.ParamDesc.StringSecurityDescriptor
                    };
                }
            }
            finally
            {
                // Runs on every path, including the early return above and any exception from
                // QueryHttpConfig.
                Marshal.FreeCoTaskMem(buffer);
            }

            return null;
        }

        /// <summary>
        /// Stores a url acl
        /// </summary>
        /// <param name="urlAcl">The url acl to be stored</param>
        public static void StoreUrlAcl(HttpUrlAcl urlAcl)
        {
            Contract.IsNotNull(urlAcl, "urlAcl");
            StoreUrlAcl(urlAcl.ReservedUrl, urlAcl.SddlSecurityDescriptor);
        }

        /// <summary>
        /// Stores a url acl
        /// </summary>
        /// <param name="reservedUrl">The url prefix to which the security descriptor will be assbciated</param>
        /// <param name="sddlSecurityDesc">The security descriptor string</param>
        public static void StoreUrlAcl(string reservedUrl, string sddlSecurityDesc)
        {
            // Both values must be non-blank before any native call is made.
            Contract.IsNotNullOrWhitespace(reservedUrl, "reservedUrl");
            Contract.IsNotNullOrWhitespace(sddlSecurityDesc, "sddlSecurityDesc");
            s_logger.DebugFormat("Storing Acl {0} for Url {1}", sddlSecurityDesc, reservedUrl);
            HttpApiHelpers.CallHttpApi(() =>
            {
                // The set buffer is allocated here, and this lambda owns it and frees it in the
                // finally block.
                Tuple<IntPtr, int> parms = GetUrlAclSet(reservedUrl, sddlSecurityDesc);
                try
                {
                    uint sr = SafeNativeMethods.HttpSetServiceConfiguration(IntPtr.Zero, SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                     parms.Item1, parms.Item2, IntPtr.Zero);
                    // Zero means the reservation was added on the first attempt.
                    if (sr == 0)
                    {
                        return;
                    }
                    else if (sr == ErrorCodes.ERROR_ALREADY_EXISTS)
                    {
                        s_logger.DebugFormat("Url acl already exists, will delete and recreate");
                        sr = SafeNativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                         parms.Item1, parms.Item2, IntPtr.Zero);
                        HttpApiHelpers.ThrowWin32ExceptionIfError(sr);
                        sr = SafeNativeMethods.HttpSetServiceConfiguration(IntPtr.Zero, SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                          parms.Item1, parms.Item2, IntPtr.Zero);
                    }
                    // Checks either a first-attempt error other than already-exists or the result
                    // of the retry.
                    HttpApiHelpers.ThrowWin32ExceptionIfError(sr);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(parms.Item1);
                }
            });
        }

        /// <summary>
        /// Deletes a url acl
        /// </summary>
        /// <param name="urlAcl">The url acl to be deleted</param>
        public static void DeleteUrlAcl(HttpUrlAcl urlAcl)
        {
            Contract.IsNotNull(urlAcl, "urlAcl");
            DeleteUrlAcl(urlAcl.ReservedUrl, urlAcl.SddlSecurityDescriptor);
        }

        /// <summary>
        /// Deletes an url acl
        /// </summary>
        /// <param name="reservedUrl">The url prefix to be deleted</param>
        /// <param name="sddlSecurityDesc">The security descriptor associated with the url</param>
        public static void DeleteUrlAcl(string reservedUrl, string sddlSecurityDesc)
        {
            Contract.IsNotNullOrWhitespace(reservedUrl, "reservedUrl");
            Contract.IsNotNullOrWhitespace(sddlSecurityDesc, "sddlSecurityDesc");
            s_logger.DebugFormat("Deleting Acl {0} for Url {1}", sddlSecurityDesc, reservedUrl);
            HttpApiHelpers.CallHttpApi(() =>
            {
                Tuple<IntPtr, int> parms = GetUrlAclSet(reservedUrl, sddlSecurityDesc);
                try
                {
                    uint r = SafeNativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, SafeNativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                   parms.Item1, parms.Item2, IntPtr.Zero);
                // Deletion is idempotent here. Success, a missing entry and no-more-items are all
                // accepted, so removing an absent reservation does not raise. Any other code goes
                // to ThrowWin32ExceptionIfError.
                if (r != ErrorCodes.ERROR_SUCCESS && //Successfully deleted
                    r != ErrorCodes.ERROR_FILE_NOT_FOUND && //The binding was not present
                    r != 259) //ERROR_NO_MORE_ITEMS
                    {
                        HttpApiHelpers.ThrowWin32ExceptionIfError(r);
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(parms.Item1);
                }
            });
        }

        /// <summary>
        /// Builds the native URL-ACL set, a prefix key plus an SDDL param, in newly allocated
        /// CoTaskMem and returns the pointer and its size. The caller owns the buffer and must
        /// release it with Marshal.FreeCoTaskMem, as StoreUrlAcl and DeleteUrlAcl do in their
        /// finally blocks.
        /// </summary>
        private static Tuple<IntPtr, int> GetUrlAclSet(string reservedUrl, string sddlSecurityDesc)
        {
            var configKey = new SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_KEY() { UrlPrefix = reservedUrl };
            var configData = new SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_PARAM() { StringSecurityDescriptor = sddlSecurityDesc };
            var queryValue = new SafeNativeMethods.HTTP_SERVICE_CONFIG_URLACL_SET()
            {
                KeyDesc = configKey,
                ParamDesc = configData
            };

            // The size comes from the marshalled layout of the set, and the same value is passed
            // to the native call as the length.
            int bufferSize = Marshal.SizeOf(queryValue);
            IntPtr buffer = Marshal.AllocCoTaskMem(bufferSize);
            Marshal.StructureToPtr(queryValue, buffer, false);
            return Tuple.Create(buffer, bufferSize);
        }
    }
}
