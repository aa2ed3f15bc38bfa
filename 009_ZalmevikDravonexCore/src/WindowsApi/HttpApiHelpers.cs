using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// Runs HTTP.sys configuration calls between HttpInitialize and HttpTerminate and reads
    /// query results.
    /// </summary>
    internal static class HttpApiHelpers
    {
        private static readonly SafeNativeMethods.HTTPAPI_VERSION s_version = new SafeNativeMethods.HTTPAPI_VERSION(1, 0);

        /// <summary>
        /// Query results point into their output buffers, so the buffers live until the call ends.
        /// </summary>
        [ThreadStatic]
        private static List<IntPtr> t_queryBuffers;

        internal static void CallHttpApi(Action action)
        {
            ThrowWin32ExceptionIfError(SafeNativeMethods.HttpInitialize(s_version, SafeNativeMethods.HTTP_INITIALIZE_CONFIG, IntPtr.Zero));
            var outerBuffers = t_queryBuffers;
            t_queryBuffers = new List<IntPtr>();
            try
            {
                action();
            }
            finally
            {
                foreach (IntPtr buffer in t_queryBuffers)
                    Marshal.FreeCoTaskMem(buffer);
                t_queryBuffers = outerBuffers;
                SafeNativeMethods.HttpTerminate(SafeNativeMethods.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            }
        }

        internal static void ThrowWin32ExceptionIfError(uint errorCode)
        {
            if (errorCode != ErrorCodes.ERROR_SUCCESS)
            {
                throw new Win32Exception((int)errorCode);
            }
        }

        /// <summary>
        /// The configuration record the query selects, or null when there is none (not found, or
        /// past the last one of an enumeration).
        /// </summary>
        internal static T? QueryHttpConfig<T>(SafeNativeMethods.HTTP_SERVICE_CONFIG_ID configId, IntPtr query, int querySize) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            while (true)
            {
                IntPtr output = Marshal.AllocCoTaskMem(size);
                int returned;
                uint result = SafeNativeMethods.HttpQueryServiceConfiguration(IntPtr.Zero, configId, query, querySize, output, size, out returned, IntPtr.Zero);
                if (result == ErrorCodes.ERROR_SUCCESS)
                {
                    t_queryBuffers.Add(output);
                    return (T)Marshal.PtrToStructure(output, typeof(T));
                }
                Marshal.FreeCoTaskMem(output);
                if (result == ErrorCodes.ERROR_INSUFFICIENT_BUFFER && returned > size)
                {
                    size = returned;
                    continue;
                }
                if (result == ErrorCodes.ERROR_FILE_NOT_FOUND || result == ErrorCodes.ERROR_NO_MORE_ITEMS)
                {
                    return null;
                }
                ThrowWin32ExceptionIfError(result);
            }
        }
    }
}
