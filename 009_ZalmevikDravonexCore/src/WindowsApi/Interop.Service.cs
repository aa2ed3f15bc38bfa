using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// Service control manager calls (advapi32) that read and change a service's configuration.
    /// </summary>
    public static partial class Interop
    {
        public static partial class SafeNativeMethods
        {
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct QUERY_SERVICE_CONFIG
            {
                public uint dwServiceType;
                public uint dwStartType;
                public uint dwErrorControl;
                public string lpBinaryPathName;
                public string lpLoadOrderGroup;
                public uint dwTagId;
                public string lpDependencies;
                public string lpServiceStartName;
                public string lpDisplayName;
            }

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool QueryServiceConfig(SafeHandle hService, IntPtr lpServiceConfig, uint cbBufSize, out uint pcbBytesNeeded);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool ChangeServiceConfig(SafeHandle hService, uint dwServiceType, uint dwStartType, uint dwErrorControl,
                string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies,
                string lpServiceStartName, string lpPassword, string lpDisplayName);
        }
    }
}
