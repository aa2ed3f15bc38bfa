using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    public static partial class Interop
    {
        /// <summary>
        /// httpapi.dll (HTTP.sys) service configuration: SSL/SNI certificate bindings and URL ACLs.
        /// </summary>
        public static partial class SafeNativeMethods
        {
            public const uint HTTP_INITIALIZE_CONFIG = 0x00000002;

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTPAPI_VERSION
            {
                public ushort HttpApiMajorVersion;
                public ushort HttpApiMinorVersion;

                public HTTPAPI_VERSION(ushort major, ushort minor)
                {
                    HttpApiMajorVersion = major;
                    HttpApiMinorVersion = minor;
                }
            }

            public enum HTTP_SERVICE_CONFIG_ID
            {
                HttpServiceConfigIPListenList = 0,
                HttpServiceConfigSslCertInfo = 1,
                HttpServiceConfigUrlAclInfo = 2,
                HttpServiceConfigTimeout = 3,
                HttpServiceConfigCache = 4,
                HttpServiceConfigSslSniCertInfo = 5
            }

            public enum HTTP_SERVICE_CONFIG_QUERY_TYPE
            {
                HttpServiceConfigQueryExact = 0,
                HttpServiceConfigQueryNext = 1
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTP_SERVICE_CONFIG_SSL_KEY
            {
                public IntPtr pIpPort;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct HTTP_SERVICE_CONFIG_SSL_PARAM
            {
                public int SslHashLength;
                public IntPtr pSslHash;
                public Guid AppId;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string pSslCertStoreName;
                public ClientCertCheckMode DefaultCertCheckMode;
                public uint DefaultRevocationFreshnessTime;
                public uint DefaultRevocationUrlRetrievalTimeout;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string pDefaultSslCtlIdentifier;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string pDefaultSslCtlStoreName;
                public DefaultFlags DefaultFlags;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTP_SERVICE_CONFIG_SSL_SET
            {
                public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
                public HTTP_SERVICE_CONFIG_SSL_PARAM ParamDesc;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTP_SERVICE_CONFIG_SSL_QUERY
            {
                public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
                public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
                public uint dwToken;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct HTTP_SERVICE_CONFIG_SSL_SNI_KEY
            {
                public SOCKADDR_STORAGE IpPort;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string Host;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTP_SERVICE_CONFIG_SSL_SNI_SET
            {
                public HTTP_SERVICE_CONFIG_SSL_SNI_KEY KeyDesc;
                public HTTP_SERVICE_CONFIG_SSL_PARAM ParamDesc;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTP_SERVICE_CONFIG_SSL_SNI_QUERY
            {
                public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
                public HTTP_SERVICE_CONFIG_SSL_SNI_KEY KeyDesc;
                public uint dwToken;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct HTTP_SERVICE_CONFIG_URLACL_KEY
            {
                [MarshalAs(UnmanagedType.LPWStr)]
                public string UrlPrefix;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct HTTP_SERVICE_CONFIG_URLACL_PARAM
            {
                [MarshalAs(UnmanagedType.LPWStr)]
                public string StringSecurityDescriptor;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTP_SERVICE_CONFIG_URLACL_SET
            {
                public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
                public HTTP_SERVICE_CONFIG_URLACL_PARAM ParamDesc;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct HTTP_SERVICE_CONFIG_URLACL_QUERY
            {
                public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
                public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
                public uint dwToken;
            }

            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpInitialize(HTTPAPI_VERSION version, uint flags, IntPtr pReserved);

            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpTerminate(uint flags, IntPtr pReserved);

            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpSetServiceConfiguration(IntPtr serviceIntPtr, HTTP_SERVICE_CONFIG_ID configId, IntPtr pConfigInformation, int configInformationLength, IntPtr pOverlapped);

            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpDeleteServiceConfiguration(IntPtr serviceIntPtr, HTTP_SERVICE_CONFIG_ID configId, IntPtr pConfigInformation, int configInformationLength, IntPtr pOverlapped);

            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpQueryServiceConfiguration(IntPtr serviceIntPtr, HTTP_SERVICE_CONFIG_ID configId, IntPtr pInputConfigInfo, int inputConfigInfoLength, IntPtr pOutputConfigInfo, int outputConfigInfoLength, out int pReturnLength, IntPtr pOverlapped);
        }
    }
}
