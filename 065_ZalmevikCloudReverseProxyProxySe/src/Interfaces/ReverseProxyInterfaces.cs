using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.ReverseProxy.Interfaces
{
    /// <summary>
    /// The cloud's application reverse proxy drives TCP (optionally TLS) tunnels to internal
    /// servers through the connector: create, write (optionally creating, flushing and reading
    /// in the same call), read, flush and close, each keyed by the tunnel's connection id.
    /// </summary>
    public interface IReverseProxyRpc
    {
        TunnelCreateResult Create(TunnelCreateOperation create);

        TunnelCloseResult Close(TunnelCloseOperation close);

        TunnelReadResult Read(TunnelReadOperation read);

        TunnelWriteResult Write(TunnelWriteOperation write);

        TunnelFlushResult Flush(TunnelFlushOperation flush);
    }

    /// <summary>
    /// How tunnel payloads travel between cloud and connector.
    /// </summary>
    [Flags]
    public enum DataCompression
    {
        None = 0,
        Gzip = 1
    }

    [Flags]
    public enum TunnelOptions
    {
        None = 0,
        SkipValidation = 1
    }

    /// <summary>
    /// The outcome of checking an internal server's TLS certificate.
    /// </summary>
    public enum ValidationResult
    {
        Unknown = 0,
        Validated,
        Invalid,
        NameMismatch,
        Success,
        Success_SkippedValidation,
        Success_TunnelCertException,
        Failed
    }

    [Flags]
    public enum SslMetaError
    {
        None = 0,
        Expired = 1,
        ThumbprintMismatch = 2,
        NameMismatch = 4
    }

    /// <summary>
    /// Names of the figures the connector reports with each tunnel operation (ProxyStats).
    /// </summary>
    public enum ProxyStatsFields
    {
        OperationType,
        Compression_None,
        Compression_Gzip,
        InPayloadSize,
        DecompressedPayloadSize,
        TunnelConnectionSsl,
        TunnelCreateException,
        TunnelCreateTime,
        TunnelCreateTimeSsl,
        TunnelCreateValidationFailure_Chain,
        TunnelCreateValidationFailure_Expired,
        TunnelCreateValidationFailure_ThumbprintMismatch,
        TunnelCreateValidationResult,
        TunnelCreateValidationResultChoice,
        TunnelCreateValidationSkipped,
        TunnelOnDemandCreate,
        TunnelCloseInternal,
        TunnelCloseTime,
        TunnelFlushTime,
        TunnelReadAfterWrite,
        TunnelReadException,
        TunnelReadStreamBytesRead,
        TunnelReadStreamReads,
        TunnelReadStreamTime,
        TunnelReadTime,
        TunnelWriteAttempts_Compression_None,
        TunnelWriteAttempts_Compression_Gzip,
        TunnelWriteCreationTime,
        TunnelWriteFlush,
        TunnelWriteRetries,
        TunnelWriteStreamTime,
        TunnelWriteTime
    }

    /// <summary>
    /// The cloud's exception for a server certificate: accepted when it has this thumbprint.
    /// </summary>
    public class SslValidationArgs
    {
        public bool TunnelCertSslException { get; set; }
        public string TunnelCertThumbprint { get; set; }
    }

    public class SslValidationResult
    {
        public ValidationResult ValidationResult { get; set; }
        public SslMetaError SslMetaErrors { get; set; }
        public byte[] SslCertificateInUse { get; set; }
    }

    /// <summary>
    /// An internal server's TLS endpoint as the connector saw it.
    /// </summary>
    public class SslEndpointInfo
    {
        public string HostUri { get; set; }
        public X509Certificate2 HostCertificate { get; set; }
        public X509Chain CertChain { get; set; }
        public SslPolicyErrors PolicyErrors { get; set; }
        public bool RemoteCertificateChainErrors { get; set; }
        public ValidationResult ValidationResult { get; set; }
    }

    /// <summary>
    /// A failure on the connector, carried back to the cloud.
    /// </summary>
    public class TunnelExceptionData
    {
        public TunnelExceptionData()
        {
        }

        public TunnelExceptionData(Exception ex)
        {
            ExceptionType = ex.GetType().FullName;
            Message = ex.Message;
        }

        public string ExceptionType { get; set; }
        public string Message { get; set; }
    }

    public class TunnelSocketExceptionData : TunnelExceptionData
    {
        public TunnelSocketExceptionData()
        {
        }

        public TunnelSocketExceptionData(SocketException ex) : base(ex)
        {
            SocketErrorCode = ex.SocketErrorCode;
        }

        public SocketError SocketErrorCode { get; set; }
    }

    public class TunnelCreateOperation
    {
        public string ConnectionId { get; set; }
        public string DestHost { get; set; }
        public int DestPort { get; set; }
        public bool SslStreamOnProxy { get; set; }
        public TunnelOptions TunnelOptions { get; set; }
        public SslValidationArgs SslValidationArgs { get; set; }
        public DataCompression Compression { get; set; }
    }

    public class TunnelCreateResult
    {
        public string ConnectionId { get; set; }
        public DataCompression Compression { get; set; }
        public SslValidationResult SslValidationResult { get; set; }
        public TunnelExceptionData Exception { get; set; }
        public DataEntity ProxyStats { get; set; }
    }

    public class TunnelReadOperation
    {
        public string ConnectionId { get; set; }
        public int Count { get; set; }
        public int MaxReads { get; set; }
        public int TimeoutMs { get; set; }
        public bool CloseAfterRead { get; set; }
        public DataCompression Compression { get; set; }
    }

    public class TunnelReadResult
    {
        public string ConnectionId { get; set; }
        public byte[] BytesRead { get; set; }
        public bool Closed { get; set; }
        public DataCompression Compression { get; set; }
        public TunnelExceptionData Exception { get; set; }
        public DataEntity ProxyStats { get; set; }
    }

    public class TunnelWriteOperation
    {
        public string ConnectionId { get; set; }
        public byte[] BytesToWrite { get; set; }
        public DataCompression Compression { get; set; }
        public bool Flush { get; set; }
        public TunnelCreateOperation Create { get; set; }
        public TunnelReadOperation Read { get; set; }
    }

    public class TunnelWriteResult
    {
        public string ConnectionId { get; set; }
        public bool Closed { get; set; }
        public TunnelCreateResult CreateResult { get; set; }
        public TunnelReadResult ReadResult { get; set; }
        public TunnelExceptionData Exception { get; set; }
        public DataEntity ProxyStats { get; set; }
    }

    public class TunnelFlushOperation
    {
        public string ConnectionId { get; set; }
    }

    public class TunnelFlushResult
    {
        public string ConnectionId { get; set; }
        public TunnelExceptionData Exception { get; set; }
        public DataEntity ProxyStats { get; set; }
    }

    public class TunnelCloseOperation
    {
        public string ConnectionId { get; set; }
    }

    public class TunnelCloseResult
    {
        public string ConnectionId { get; set; }
        public TunnelExceptionData Exception { get; set; }
        public DataEntity ProxyStats { get; set; }
    }
}

namespace Zalmevik.Cloud.ReverseProxy.Interfaces
{
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// GZip of tunnel payloads (DataCompression.Gzip), the same on both ends of the tunnel.
    /// </summary>
    public static class Gzip
    {
        public static byte[] Compress(byte[] data, int offset, int count, CompressionLevel level)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, level, true))
                {
                    gzip.Write(data, offset, count);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
