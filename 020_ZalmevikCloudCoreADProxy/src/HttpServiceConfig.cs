namespace Zalmevik.Cloud.Core.ADProxy
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// HTTP_SERVICE_CONFIG_ID: which HTTP.sys configuration a call sets, queries or deletes.
    /// </summary>
    public enum HttpServiceConfigId
    {
        IPListenList = 0,
        SslCertInfo = 1,
        UrlAclInfo = 2,
        Timeout = 3,
        Max = 4
    }

    /// <summary>
    /// HTTP_SERVICE_CONFIG_QUERY_TYPE.
    /// </summary>
    public enum HttpServiceConfigQueryType
    {
        Exact = 0,
        Next = 1,
        Max = 2
    }

    /// <summary>
    /// HTTP_SERVICE_CONFIG_SSL_KEY: a pointer to the SOCKADDR of the bound IP:port.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HttpServiceConfigSslKey
    {
        public IntPtr IPAddressPtr;
    }

    /// <summary>
    /// HTTP_SERVICE_CONFIG_SSL_PARAM: the certificate bound to the endpoint and its checks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HttpServiceConfigSslParam
    {
        public int SslHashLength;
        public IntPtr SslHashPtr;
        public Guid AppId;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string SslCertStoreName;
        public uint DefaultCertCheckMode;
        public int DefaultRevocationFreshnessTime;
        public int DefaultRevocationUrlRetrievalTimeout;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DefaultSslCtlIdentifier;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DefaultSslCtlStoreName;
        public uint DefaultFlags;
    }

    /// <summary>
    /// HTTP_SERVICE_CONFIG_SSL_SET.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HttpServiceConfigSslSet
    {
        public HttpServiceConfigSslKey KeyDesc;
        public HttpServiceConfigSslParam ParamDesc;
    }

    /// <summary>
    /// HTTP_SERVICE_CONFIG_SSL_QUERY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HttpServiceConfigSslQuery
    {
        public HttpServiceConfigQueryType QueryDesc;
        public HttpServiceConfigSslKey KeyDesc;
        public uint Token;
    }
}
