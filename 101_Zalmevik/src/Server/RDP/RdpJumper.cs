/*
 * Runs one RDP listener that accepts incoming RDP connections and tracks each one until it reports
 * that it has disconnected. The static StartListener, StopListener and StopConnections methods
 * drive one shared RdpJumper instance. That instance writes a certificate file and a private key
 * file beside the executing assembly, then starts the RdpServer that is given those paths. The
 * certificate comes, in order of preference, from a machine store entry named by a configured
 * thumbprint, from a base64 PKCS#12 chain passed in, or from a self-signed certificate kept in
 * secure settings or generated on first use. Connections are held in a concurrent dictionary keyed
 * by a fresh GUID and are removed when a connection calls Disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Server.Common.RDP;
using FreeRDP;
using log4net;
using nsoftware.IPWorksSSH;

namespace Zalmevik.Server.RDP
{
    /// <summary>
    /// Serves three roles: it is notified of accepted connections, it is passed to the server as
    /// its listener, and each RdpJumperConnection reports its disconnection back to it.
    /// </summary>
    public class RdpJumper : IRdpServerListener, ILogger, IRdpJumperConnectionListener
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(RdpJumper).Name);
        /// <summary>
        /// Created on the first StartListener and reused after that, so its connection dictionary
        /// outlives listener restarts.
        /// </summary>
        private static RdpJumper s_rdpJumper;

        public static void StartListener(int port, string pkcs12CertChain)
        {
            // Stopping first means a repeated call restarts on the new port and certificate
            // instead of leaving the earlier server running.
            StopListener();

            if (s_rdpJumper == null) s_rdpJumper = new RdpJumper(new RdpJumpManager());

            s_logger.VerboseDebugFormat("Starting RDP listener");

            s_rdpJumper.Start(port, pkcs12CertChain);
        }

        public static void StopListener()
        {
            if (s_rdpJumper != null)
            {
                s_logger.DebugFormat("Stopping RDP listener");
                s_rdpJumper.Stop();
            }
        }

        public static void StopConnections()
        {
            if (s_rdpJumper != null)
            {
                s_logger.DebugFormat("Stopping RDP connections");
                s_rdpJumper.DisconnectSessions();
            }
        }

        /// <summary>
        /// Keyed by the GUID created in ConnectionAccepted; being concurrent lets adds, removals
        /// and the enumeration in DisconnectSessions overlap without extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, RdpJumperConnection> m_connections =
            new ConcurrentDictionary<Guid, RdpJumperConnection>();

        private readonly IRdpJumpManager m_rdpJumpManager;

        private RdpServer m_rdpServer;

        public RdpJumper(IRdpJumpManager rdpJumpManager)
        {
            m_rdpJumpManager = rdpJumpManager;
        }

        public void Start(int port, string pkcs12CertChain)
        {
            try
            {
                // Both files are overwritten on each start, and RdpServer receives only their
                // paths, so InitializeCert must finish writing them before the server is built.
                var executingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var certFile = Path.Combine(executingDirectory, "RdpServer.crt");
                var certKey = Path.Combine(executingDirectory, "RdpServer.key");

                InitializeCert(certFile, certKey, pkcs12CertChain);

                s_logger.DebugFormat("Starting RDP server on port {0}", port);
                m_rdpServer = new RdpServer(this, certFile, certKey) {ServerPort = port};
                m_rdpServer.Start();
            }
            catch (Exception e)
            {
                // Any failure, including a missing or ambiguous store certificate or a broken
                // chain, is logged as a warning and swallowed, so the caller sees no exception and
                // no new server is started.
                s_logger.WarnFormat("Unable to start RDP listener: {0}", e);
            }
        }

        public void Stop()
        {
            try
            {
                if (m_rdpServer != null)
                {
                    m_rdpServer.Stop();
                    // The reference is cleared only after Stop succeeds; if Stop throws, the
                    // reference is kept and the error is only logged.
                    m_rdpServer = null;
                }
            }
            catch (Exception e)
            {
                s_logger.DebugFormat("RdpJumper unable to stop listener: {0}", e);
            }
        }

        public void DisconnectSessions()
        {
            // Nothing is removed here; a connection leaves the dictionary only through
            // Disconnected. A failure on one connection is logged, and the loop carries on with
            // the rest.
            foreach (var connection in m_connections.Values)
                try
                {
                    connection.Disconnect();
                }
                catch (Exception e)
                {
                    s_logger.DebugFormat("RdpJumper unable to disconnect connection: {0}", e);
                }
        }

        public void ConnectionAccepted(RdpServerConnection rdpServerConnection)
        {
            s_logger.VerboseDebug("Got new connection");

            // If this is a re-connecting client, there may be a connection with
            // the same session GUID; but there may also be an unrelated prior connection
            // that hasn't been cleaned up yet
            var guid = Guid.NewGuid();
            // The new connection receives this object as its listener, which is how it later calls
            // Disconnected.
            m_connections.TryAdd(guid,
                new RdpJumperConnection(guid, m_rdpJumpManager, rdpServerConnection, this));
            s_logger.DebugFormat("Now have {0} connections", m_connections.Count);
        }

        public void Disconnected(RdpJumperConnection rdpJumperConnection)
        {
            RdpJumperConnection foundConnection;
            // Removal uses the connection's SessionGuid, so it finds the entry only when that
            // value matches the key chosen in ConnectionAccepted; a second call for the same
            // connection takes the already-removed branch.
            if (m_connections.TryRemove(rdpJumperConnection.SessionGuid, out foundConnection))
                s_logger.DebugFormat("Removed RDP jumper connection");
            else
                s_logger.DebugFormat("RDP jumper connection already removed");

            s_logger.DebugFormat("Now have {0} connections", m_connections.Count);
        }

        public void Log(LogLevel level, string format, params object[] args)
        {
            s_logger.Log(level, format, args);
        }

        private void InitializeCert(string certFile, string certKey, string pkcs12CertChain)
        {
            var thumbprint = Settings.GetString("CPS.RDPHostThumbprint");
            if (thumbprint != null)
            {
                // The store name defaults to "Remote Desktop" and is opened read-only under
                // LocalMachine.
                var store = Settings.GetString("Cps.RDPHostStore", "Remote Desktop");
                s_logger.DebugFormat("Setting up RDP using certificate from '{0}' with thumbprint {1}",
                    store, thumbprint);

                using (var x509Store = new X509Store(store, StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadOnly);
                    // Passing false for validOnly lets expired or untrusted certificates match as
                    // well; exactly one match is required, and any other count throws out of
                    // Start.
                    var foundCerts = x509Store.Certificates.Find(X509FindType.FindByThumbprint,
                        thumbprint, false);
                    if (foundCerts.Count == 0)
                        throw new Exception(
                            $"Unable to find server cert with thumbprint '{thumbprint}'");

                    if (foundCerts.Count > 1)
                        throw new Exception(
                            $"Found multiple server certs with thumbprint '{thumbprint}'");

                    var cert = foundCerts[0];
                    // ExportPrivateKey later calls ExportParameters(true), so this key must allow
                    // its private part to be exported.
                    var privateKey = (RSACryptoServiceProvider) cert.PrivateKey;
                    WriteCertificateFile(certFile, "CERTIFICATE", cert.Export(X509ContentType.Cert));
                    WriteCertificateFile(certKey, "RSA PRIVATE KEY", ExportPrivateKey(privateKey));
                }
            }
            else
            {
                // A non-empty cloud chain is used unless the always-self-signed setting is true.
                var useCloudCert = !string.IsNullOrEmpty(pkcs12CertChain)
                                   && !Settings.GetBool("CPS.RDPHostAlwaysUseSelfSignedCert");
                if (useCloudCert)
                {
                    // The intermediate cert has a private key, so use the Import method instead.
                    // This returns a collection though, so it's a bit more stuff to do.
                    var pkcs12Bytes = Convert.FromBase64String(pkcs12CertChain);
                    var fullChain = new X509Certificate2Collection();
                    // An empty string is the PKCS#12 password; the Exportable flag is what lets
                    // ExportParameters(true) read the private key later.
                    fullChain.Import(pkcs12Bytes, string.Empty,
                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                    s_logger.DebugFormat("Setting up RDP using certificate from cloud. Number of certificates received {0}",
                        fullChain.Count);
                    var certList = new List<X509Certificate2>();
                    X509Certificate2 cert;
                    // With a single certificate there is no chain to order, so that certificate is
                    // loaded straight from the same bytes and becomes the leaf.
                    if (fullChain.Count == 1)
                    {
                        var newCert = new X509Certificate2(pkcs12Bytes, string.Empty,
                            X509KeyStorageFlags.MachineKeySet |
                            X509KeyStorageFlags.Exportable |
                            X509KeyStorageFlags.PersistKeySet);
                        certList.Add(newCert);
                    }
                    else
                    {
                        // Build chain trust 
                        var x509Certificate2Collection = fullChain.Cast<X509Certificate2>().ToList();
                        // step 1 find the root CA to build the chain tree
                        X509Certificate2 rootCA = x509Certificate2Collection.FirstOrDefault(c => c.SubjectName.Name.Equals(c.Issuer, StringComparison.OrdinalIgnoreCase)) ??
                                          x509Certificate2Collection.FirstOrDefault(c => !x509Certificate2Collection.Any(ce => ce.SubjectName.Name.Equals(c.Issuer, StringComparison.OrdinalIgnoreCase)));

                        while (rootCA != null && certList.Count < fullChain.Count)
                        {
                            certList.Add(rootCA);
                            var lastSubjectName = rootCA.SubjectName.Name;
                            rootCA = x509Certificate2Collection.FirstOrDefault(c => c.Issuer.Equals(lastSubjectName, StringComparison.OrdinalIgnoreCase) && !c.Issuer.Equals(c.SubjectName.Name, StringComparison.OrdinalIgnoreCase));
                        }

                        if (fullChain.Count != certList.Count)
                        {
                            throw new InvalidOperationException("Building chain trust failed.");
                        }
                    }

                    // This is the end of the walked chain, or the single certificate.
                    cert = certList.Last(); // The private key is in the last one (Zalmevik issued certificate)
                    var csp = (RSACryptoServiceProvider)cert.PrivateKey;

                    WriteCertificateFile(certFile, "CERTIFICATE", cert.Export(X509ContentType.Cert));
                    WriteCertificateFile(certKey, "RSA PRIVATE KEY", ExportPrivateKey(csp));
                }
                else
                {
                    // No cert from the cloud, and no thumbprint; retrieve the value from the agent or generate a
                    // new cert if we don't have one
                    var selfSignedCert = Settings.GetSecureString("CPS.RDPHostCert");
                    var selfSignedCertKey = Settings.GetSecureString("CPS.RDPHostKey");
                    if (selfSignedCert == null || selfSignedCertKey == null)
                    {
                        s_logger.Debug("Setting up RDP with a new self-signed certificate");
                        var gen = new Certmgr() { RuntimeLicense = "<IPWORKS_SSH_RUNTIME_LICENSE>" };
                        // Certmgr generates the certificate, and its subject is the machine name
                        // as a common name.
                        var name = $"cn={Environment.MachineName}";

                        gen.CreateCertificate(name, 1);

                        selfSignedCert = gen.Cert.Encoded;
                        selfSignedCertKey = gen.Cert.PrivateKey;

                        // Saving both values makes later starts take the existing-certificate
                        // branch and reuse the same certificate.
                        Settings.SetSecureString("CPS.RDPHostCert", selfSignedCert);
                        Settings.SetSecureString("CPS.RDPHostKey", selfSignedCertKey);
                    }
                    else
                    {
                        s_logger.Debug("Setting up RDP with existing self-signed certificate");
                    }

                    // The stored values are written exactly as kept, whereas the other two
                    // branches wrap DER bytes through WriteCertificateFile.
                    File.WriteAllText(certFile, selfSignedCert, Encoding.ASCII);
                    File.WriteAllText(certKey, selfSignedCertKey, Encoding.ASCII);
                }
            }

            // Reached only when the chosen branch finishes without throwing.
            s_logger.DebugFormat("Wrote {0} and {1}", certFile, certKey);
        }

        /// <summary>
        /// Builds the DER RSAPrivateKey structure: an outer SEQUENCE holding version 0 followed by
        /// the eight key integers in the order that structure defines. The inner content is written
        /// to its own stream first, so its length is known before the outer header is written.
        /// </summary>
        private static byte[] ExportPrivateKey(RSACryptoServiceProvider csp)
        {
            var parameters = csp.ExportParameters(true);
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                writer.Write((byte) 0x30); // SEQUENCE
                using (var innerStream = new MemoryStream())
                {
                    var innerWriter = new BinaryWriter(innerStream);
                    EncodeIntegerBigEndian(innerWriter, new byte[] {0x00}); // Version
                    EncodeIntegerBigEndian(innerWriter, parameters.Modulus);
                    EncodeIntegerBigEndian(innerWriter, parameters.Exponent);
                    EncodeIntegerBigEndian(innerWriter, parameters.D);
                    EncodeIntegerBigEndian(innerWriter, parameters.P);
                    EncodeIntegerBigEndian(innerWriter, parameters.Q);
                    EncodeIntegerBigEndian(innerWriter, parameters.DP);
                    EncodeIntegerBigEndian(innerWriter, parameters.DQ);
                    EncodeIntegerBigEndian(innerWriter, parameters.InverseQ);
                    var length = (int) innerStream.Length;
                    writer.Write((byte) 0x84); // lengthType:int(4 bytes)
                    // The length is written as four big-endian bytes. On a little-endian host,
                    // reversing BitConverter's output gives that order; for example, 1190 becomes
                    // 00 00 04 A6.
                    writer.Write(Enumerable.Reverse(BitConverter.GetBytes(length)).ToArray()); // length
                    // GetBuffer returns the stream's internal array, which can be longer than the
                    // data written, so only length bytes are copied.
                    writer.Write(innerStream.GetBuffer(), 0, length);
                }

                // For inner content of L bytes, the result is 6 + L bytes: the tag, the length
                // marker, and four length bytes.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes PEM armor with 72 base64 characters per line. For example, 100 characters give
        /// lines of 72 and 28, and an empty byte array gives only the BEGIN and END lines.
        /// </summary>
        private static void WriteCertificateFile(string path, string name, byte[] bytes)
        {
            using (var f = new StreamWriter(path, false, Encoding.ASCII)) // use ASCII to fix 8->7 bit conversion
            {
                f.WriteLine($"-----BEGIN {name}-----");
                var base64 = Convert.ToBase64String(bytes);
                for (var i = 0; i < base64.Length; i += 72)
                {
                    var width = Math.Min(72, base64.Length - i);
                    var segment = base64.Substring(i, width);
                    f.WriteLine(segment);
                }

                f.WriteLine($"-----END {name}-----");
            }
        }

        /// <summary>
        /// Writes one DER INTEGER as a tag, a length, and big-endian two's-complement bytes. The
        /// RSA parameters arrive as unsigned big-endian arrays, so a sign byte is added or leading
        /// zeros are removed.
        /// </summary>
        private static void EncodeIntegerBigEndian(BinaryWriter stream, byte[] value)
        {
            stream.Write((byte) 0x02); // INTEGER

            // WINF-297: remove leading 0's from a positive number,
            // add a 0 if the number is negative    
            int pos = Array.FindIndex(value, (b) => b != 0);
            // An empty or all-zero array encodes zero as 02 01 00, which is also how the version
            // is written.
            if (pos < 0)
            {
                stream.Write((byte) 0x01);
                stream.Write((byte) 0x00);
            }
            else if (value[pos] > 127)
            {
                // WINF-297: add a 0 if the number is nagtive
                int length = value.Length - pos + 1;
                // A set high bit would read as negative, so 0x00 is put in front and counted in
                // the length. For example, {0x00,0x80,0x01} gives pos 1, length 3, and bytes 00 80
                // 01.
                stream.Write((byte) 0x84); // lengthType:int(4 bytes)
                stream.Write(Enumerable.Reverse(BitConverter.GetBytes(length)).ToArray()); // length
                stream.Write((byte) 0x00); // 0x00
                stream.Write(value.Skip(pos).ToArray()); // value
            }
            else
            {
                // WINF-297: remove leading 0's from a positive number,
                int length = value.Length - pos;
                // Leading zeros are dropped. For example, {0x00,0x00,0x01,0x00,0x01} gives pos 2,
                // length 3, and value 01 00 01.
                stream.Write((byte) 0x84); // lengthType:int(4 bytes)
                stream.Write(Enumerable.Reverse(BitConverter.GetBytes(length)).ToArray()); // length
                stream.Write(value.Skip(pos).ToArray()); // value
            }
        }
    }
}
