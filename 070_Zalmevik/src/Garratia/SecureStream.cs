using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.SSPI;

namespace Zalmevik.Garratia
{
    /// <summary>Provices a stream wrapper for other tcp streams that
    /// transparently authenticates both ends and encrypts the
    /// contents of the stream</summary>
    public class SecureStream : IBlockStream, IDisposable
    {
        /// <summary>
        /// Progresses from Start to Opened when authentication begins, then to Securing after the
        /// first token, then to Secured. Data reads and writes require Secured.
        /// </summary>
        private enum State
        {
            Start,
            Opened,
            Securing,
            Secured
        }
        /// <summary>
        /// These are the flags used by the AuthenticateAsClient overloads that take no flags:
        /// mutual authentication and replay detection.
        /// </summary>
        private const ClientContext.ContextAttributeFlags DefaultFlags = ClientContext.ContextAttributeFlags.MutualAuth | ClientContext.ContextAttributeFlags.ReplayDetect;

        /// <summary>
        /// This is the SSPI error code compared against SSPIException.ErrorCode. The unchecked cast
        /// is needed because the value does not fit in a positive int.
        /// </summary>
        private const int SEC_E_WRONG_PRINCIPAL = unchecked((int)0x80090322);

        /// <summary>
        /// Specifies options for SecureStream
        /// </summary>
        [Flags]
        public enum Options : byte
        {
            /// <summary>Default options</summary>
            None = 0x00,
            /// <summary>Encrypt after signing</summary>
            Sealed = 0x01,
            /// <summary>No encryption. Just sign all transactions for anti-tampering. </summary>
            Signed = 0x02,
            /// <summary>Use symmetric encryption rather than per packet sealing</summary>
            Symmetric = 0x04,
            /// <summary>Sealed with the stream's symmetric algorithm (asked for as RC4)</summary>
            AnyRC4 = Sealed | Symmetric,
            /// <summary>Sealed with the stream's symmetric algorithm (asked for as AES)</summary>
            AnyAES = Sealed | Symmetric,
            /// <summary>Encrypt after signing (the DirectAudit name of Sealed)</summary>
            Encrypted = Sealed,
            /// <summary>Asks the server for the second version of the protocol</summary>
            EnableProtocolV2 = 0x08,
            /// <summary>Asks the server to encrypt the TCP stream itself</summary>
            TcpEncryption = 0x10
        }

        /// <summary>
        /// Specifies the negotiation package which should be used by SSPI
        /// </summary>
        /// <remarks>
        /// Currently, must be same on both client and server.
        /// The system will default to Negotiation if the wrong package is set on either one.
        /// </remarks>
        public enum NegotiatePackage
        {
            /// <summary>Use whichever security package is available</summary>
            Negotiate = Credential.Package.Negotiate,

            /// <summary>Use kerberos</summary>
            Kerberos = Credential.Package.Kerberos,

            /// <summary>Use NTLM</summary>
            NTLM = Credential.Package.Ntlm,
        }

        /// <summary>
        /// These byte values go on the wire as the first byte of every block, and both ends must
        /// agree on them.
        /// </summary>
        private enum Command : byte
        {
            Ignore = 0x01,
            NegotiateInit = 0x02,
            NegotiateAccept = 0x03,
            Data = 0x04,
            SetOptions = 0x05,
            SessionKey = 0x06,
        }

        /// <summary>
        /// Choose which negotiation package to use
        /// </summary>
        /// <remarks>
        /// This method must be called before AuthenticateAsClient or
        /// AuthenticateAsServer
        /// </remarks>
        public NegotiatePackage CredentialPackage
        {
            // The two enums share values because NegotiatePackage is defined from
            // Credential.Package, so the casts in both directions preserve the package.
            get{return (NegotiatePackage)m_credPackage;}
            set{m_credPackage = (Credential.Package)value;}
        }

        /// <summary>Called by servers after accepting a connection in order to
        /// authenticate a client.  Returns when the client has
        /// successfully authenticated successfully and negotiated an
        /// encrypteion method and settings with the client. </summary>
        public void AuthenticateAsServer()
        {
            // The credential is created with the package chosen through CredentialPackage, so that
            // property has to be set before this call.
            ThrowIfDisposed();
            m_serverCredential = new ServerCredential(m_credPackage);

            m_state = State.Opened;
            Command cmd;
            byte[] buff;

            while(m_state != State.Secured)
            {
                cmd = GetCommand();

                switch(cmd)
                {
                    case Command.Ignore:
                        Log.Trace("Received Command.Ignore");
                        ReadBlock();
                        break;

                    // Both negotiate commands are accepted from the client. The first token
                    // creates the server context and later tokens continue it.
                    case Command.NegotiateInit:
                    case Command.NegotiateAccept:
                        byte[] token = ReadBlock();

                        if (m_context == null) {
                            Log.Trace("Received first token");
                            m_state = State.Securing;
                            m_context = new ServerContext(m_serverCredential, token);
                        } else {
                            Log.Trace("Received follow on token");
                            ((ServerContext)m_context).Accept(token);
                        }

                        // The name may not be available before negotiation completes, so failure
                        // here is only traced and does not abort the handshake.
                        try{Log.Trace("Client is '{0}'", m_context.Name);} catch(Exception) { Log.Trace("Unable to identify client");}

                        // A reply token is sent only when SSPI produced one, because the client
                        // may need no further round trip.
                        if (m_context.Token != null) {
                            SendBlock(Command.NegotiateAccept, m_context.Token);
                        }
                        if (! m_context.ContinueProcessing)
                        {
                            Log.Trace("Connection is secured");
                            m_state = State.Secured;
                        } else {
                            Log.Trace("Additional negotiation required");
                        }
                        break;

                    default:
                        throw new Exception(string.Format("Unexpected packet type: {0}", cmd));
                }
            }
            // The client must send SetOptions immediately after the handshake. Anything else
            // aborts authentication.
            cmd = GetCommand();
            if (cmd != Command.SetOptions) {
                throw new System.IO.InvalidDataException(string.Format("Expected command {0} but received {1}", Command.SetOptions, cmd));
            }

            buff = ReadBlock();
            Log.Trace("Options block is {0} bytes", buff.Length);

            // Only the Sealed, Signed and Symmetric bits of the first options byte are used here.
            // Other bits the client sets are ignored.
            m_sealed = (buff[0] & (byte)Options.Sealed) != 0;
            m_signed = (buff[0] & (byte)Options.Signed) != 0;
            m_symmetric = (buff[0] & (byte)Options.Symmetric) != 0;

            if (m_sealed && !m_signed) {
                throw new InvalidDataException("Received invalid options: sealed but not signed.  Sealing implies signing");
            }

            if (m_symmetric)
            {
                MemoryWriter mWriter = new MemoryWriter(true);
                // The key and IV have to be generated before CreateDecryptor and CreateEncryptor,
                // because those parameterless overloads use the algorithm's current Key and IV.
                m_symmetricAlgorithm.GenerateIV();
                m_symmetricAlgorithm.GenerateKey();

                // Key is written before IV, and the client reads them back in that order.
                mWriter.Put(m_symmetricAlgorithm.Key);
                mWriter.Put(m_symmetricAlgorithm.IV);

                m_inputTransform = m_symmetricAlgorithm.CreateDecryptor();
                m_outputTransform = m_symmetricAlgorithm.CreateEncryptor();

                // The session key is sent protected by the SSPI context. The second argument asks
                // for sign-only protection when the client chose signing without sealing.
                byte[] msg = m_context.EncryptMessage(mWriter.ToArray(), m_signed && ! m_sealed);
                SendBlock(Command.SessionKey, msg);

                // For sign-only symmetric streams, the transforms are replaced with NullTransform
                // and m_sealed is set, so data blocks take the transform path in ReadDataBlock and
                // WriteDataBlock instead of the sign-only copy path.
                if (! m_sealed)
                {
                    m_inputTransform = new NullTransform();
                    m_outputTransform = new NullTransform();
                    m_sealed = true;
                }
            }
            Log.Trace("Finished negotiate");
        }

        /// <summary>Authenticate the current user identity to a server on the
        /// other side of the stream and encrypt the contents of the
        /// stream using per packet sealing to prevent eavesdroppers
        ///
        /// </summary>
        /// <param name="target">Target service for authentication (like Alice@ZALMEVIK.DC01)</param>
        /// <param name="options">Security options</param>
        /// <param name="domain">Current user's domain</param>
        /// <param name="user">Username to authenticate as </param>
        /// <param name="password">Password for user</param>
        /// <param name="flags">Context flags</param>
        ///
        public void AuthenticateAsClient(string target, Options options, string domain, string user, string password, ClientContext.ContextAttributeFlags flags)
        {
            ThrowIfDisposed();
            m_clientCredential = new ClientCredential(m_credPackage, domain, user, password);
            Negotiate(target, options, flags);
        }

        /// <summary>Authenticate the current user identity to a server on the
        /// other side of the stream and encrypt the contents of the
        /// stream using per packet sealing to prevent eavesdroppers
        ///
        /// </summary>
        /// <param name="target">Target service for authentication (like Alice@ZALMEVIK.DC01)</param>
        /// <param name="options">Security options</param>
        /// <param name="domain">Current user's domain</param>
        /// <param name="user">Username to authenticate as </param>
        /// <param name="password">Password for user</param>
        ///
        public void AuthenticateAsClient(string target, Options options, string domain, string user, string password)
        {
            AuthenticateAsClient(target, options, domain, user, password, DefaultFlags);
        }

        /// <summary>Authenticate the current user identity to a server on the
        /// other side of the stream and encrypt the contents of the
        /// stream using per packet sealing to prevent eavesdroppers
        /// </summary>
        /// <param name="target">Target service for authentication (like Alice@ZALMEVIK.DC01)</param>
        /// <param name="options">Security options</param>
        /// <param name="flags">Context flags</param>
        ///
        public void AuthenticateAsClient(string target, Options options, ClientContext.ContextAttributeFlags flags)
        {
            ThrowIfDisposed();
            m_clientCredential = new ClientCredential(m_credPackage);
            Negotiate(target, options, flags);
        }

        /// <summary>Authenticate the current user identity to a server on the
        /// other side of the stream and encrypt the contents of the
        /// stream using per packet sealing to prevent eavesdroppers
        /// </summary>
        /// <param name="target">Target service for authentication (like Alice@ZALMEVIK.DC01)</param>
        /// <param name="options">Security options</param>
        ///
        public void AuthenticateAsClient(string target, Options options)
        {
            AuthenticateAsClient(target, options, DefaultFlags);
        }

        void Negotiate(string target, Options options, ClientContext.ContextAttributeFlags flags)
        {
            // The same rule as on the server applies: sealing without signing is rejected before
            // anything is sent.
            m_signed = (options & Options.Signed) != 0;
            m_sealed = (options & Options.Sealed) != 0;
            m_symmetric = (options & Options.Symmetric) != 0;
            if (m_sealed && !m_signed) {
                throw new ArgumentException("Received invalid options: sealed but not signed.  Sealing implies signing", "options");
            }

            m_context = new ClientContext(m_clientCredential, target, flags);
            // The client always sends its first token, even if SSPI needs no reply, and the server
            // always processes at least that one token.
            m_state = State.Opened;

            // Send client token to server. Note that server may not reply with a message (aka only expecting one roundtrip)
            SendBlock(Command.NegotiateAccept, m_context.Token);

            while (m_context.ContinueProcessing)
            {
                Log.Verbose("Additional negotiation required");
                Command cmd = GetCommand();
                byte[] message = ReadBlock();
                // Ignore blocks still carry a length and payload, which ReadBlock has already
                // consumed, so the stream stays aligned.
                if (cmd == Command.Ignore) {
                    //nop command
                } else if (cmd == Command.NegotiateAccept) {
                    m_state = State.Securing;
                    try {
                        ((ClientContext)m_context).Initialize(message);
                    } catch (SSPIException e) {
                        // A wrong-principal error gets an extra log naming the requested target
                        // before being rethrown unchanged.
                        if (e.ErrorCode == SEC_E_WRONG_PRINCIPAL)
                        {
                            Log.Error("Server did not have the expected principal name of '{0}'", target);
                        }
                        throw;
                    }

                    // Send reply token to server
                    byte[] token = m_context.Token;
                    if (token != null) {
                        SendBlock(Command.NegotiateAccept, token);
                    }
                } else {
                    throw new Exception(string.Format("Unexpected packet type: {0}", cmd));
                }
            }
            Log.Verbose("Connection is secured");
            m_state = State.Secured;

            // The whole options byte is sent, including bits the server does not interpret. This
            // must be the first block after the handshake.
            SendBlock(Command.SetOptions, new byte[] { (byte)options });

            if (m_symmetric)
            {
                Command cmd = GetCommand();
                if (cmd != Command.SessionKey) {
                    throw new System.IO.InvalidDataException(string.Format("Expected {0} command, but received {1}", Command.SessionKey, cmd));
                }
                // The server answers Symmetric with a SessionKey block holding the key and then
                // the IV, in the order the server wrote them.
                byte[] response = m_context.DecryptMessage(ReadBlock(), m_sealed);
                MemoryReader mReader = new MemoryReader(response, 0, response.Length, true);
                byte[] key = mReader.GetBytes();
                byte[] iv = mReader.GetBytes();

                // Both transforms use the server's key and IV, so each side decrypts what the
                // other encrypts.
                m_outputTransform = m_symmetricAlgorithm.CreateEncryptor(key, iv);
                m_inputTransform = m_symmetricAlgorithm.CreateDecryptor(key, iv);
            }
            Log.Trace("Finished negotiate");
        }

        /// <summary>True if a client has been successfully authenticated</summary>
        public bool IsAuthenticated
        {
            get
            {
                ThrowIfDisposed();
                return m_state == State.Secured;
            }
        }

        /// <summary>
        /// True if underlying stream has reached EOF
        /// </summary>
        public bool Eof
        {
            get
            {
                ThrowIfDisposed();
                return m_eof;
            }
        }

        /// <summary>Returns true if encryption is configured for this stream.
        /// This does not imply that a client has been successfully
        /// authenticated</summary>
        public bool IsEncrypted
        {
            get
            {
                ThrowIfDisposed();
                return m_sealed;
            }
        }

        /// <summary>Returns the identity of the remote client. If this is a
        /// client stream, it will return "" until the server has
        /// authenticated successfully.
        /// </summary>
        public string RemotePrincipal
        {
            get
            {
                ThrowIfDisposed();
                return m_context.Name;
            }
        }

        /// <summary>Return IP address of the remote client.
        /// </summary>
        public string RemoteAddress
        {
            get
            {
                ThrowIfDisposed();
                return m_remoteAddress;
            }
        }

        /// <summary>Changes the current process thread context to the identity
        /// of the remote part.  This method is only valid on servers
        /// after a client has authenticated successfully.  The caller
        /// is responsible for calling Revert() when it is done
        /// impersonating.</summary>
        public void ImpersonateCaller()
        {
            ThrowIfDisposed();
            if (m_context is ServerContext) {
                ((ServerContext)m_context).ImpersonateClient();
            } else {
                throw new InvalidOperationException("Can only be called by server");
            }
        }


        /// <summary>Reverts the current process thread context to the
        /// default account.  This is the right way to end
        /// impersonation.</summary>
        public void Revert()
        {
            ThrowIfDisposed();
            if (m_context is ServerContext) {
                ((ServerContext)m_context).RevertImpersonation();
            } else {
                throw new InvalidOperationException("Can only be called by server");
            }
        }



        /// <summary>True if this stream has mutually authenticated it's other
        /// end</summary>
        public bool IsMutuallyAuthenticated
        {
            get
            {
                ThrowIfDisposed();
                return m_mutual;
            }
        }

        /// <summary>Is this the server side of the connection</summary>
        public bool IsServer
        {
            get
            {
                ThrowIfDisposed();
                return m_context is ServerContext;
            }
        }

        /// <summary>Is the data in this stream signed</summary>
        public bool IsSigned
        {
            get
            {
                ThrowIfDisposed();
                return m_signed;
            }

        }
        /// <summary>Does this stream use symmetric encryption</summary>
        public bool IsSymmetric
        {
            get
            {
                ThrowIfDisposed();
                return m_symmetric;
            }

        }

        /// <summary>True if this stream is readable</summary>
        public bool CanRead
        {
            get
            {
                ThrowIfDisposed();
                return m_stream.CanRead;
            }
        }

        /// <summary>False</summary>
        public bool CanSeek
        {
            get
            {
                ThrowIfDisposed();
                return false;
            }
        }

        /// <summary>Returns true if stream is writable</summary>
        public bool CanWrite
        {
            get
            {
                ThrowIfDisposed();
                return m_outputBufferedStream.CanWrite;
            }
        }

        /// <summary>Construct a SecureStream using the AES algorithm as the
        /// session encryption algorithm.  Symmetric implies Signed.
        /// </summary>
        /// <param name="inner">Stream to wrap</param>
        /// <param name="remoteAddress">Ip address of the remote client for logging purposes.</param>
        /// <param name="symmetricAlgorithm">Algorithm to use (should be AES)</param>
        public SecureStream(Stream inner, string remoteAddress, SymmetricAlgorithm symmetricAlgorithm)
        {
            // The caller owns symmetricAlgorithm. It is cleared on Dispose only when this class
            // created it.
            m_stream = inner;
            m_remoteAddress = remoteAddress;
            m_symmetricAlgorithm = symmetricAlgorithm;
            m_symmetricAlgorithm.Padding = PaddingMode.None; // need none to support signing only (aka NullTransform)
            // Output goes through a BufferedStream so that each block's header and body are
            // written together on Flush. Input uses m_inputBuffer instead.
            m_outputBufferedStream = new BufferedStream(inner);
        }

        /// <summary>Construct a SecureStream using the TripleDES algorithm
        /// as the session algorithm</summary>
        /// <param name="inner">Stream to wrap</param>
        /// <param name="remoteAddress">Ip address of the remote client for logging purposes.</param>
        public SecureStream(Stream inner, string remoteAddress) : this(inner, remoteAddress, new TripleDESCryptoServiceProvider())
        {
            // This algorithm was created here, so Dispose clears it.
            m_disposeAlgorithm = true;
        }

        /// <summary>Construct a SecureStream using the TripleDES algorithm
        /// as the session algorithm</summary>
        /// <param name="inner">Stream to wrap</param>
        public SecureStream(Stream inner) : this(inner, null)
        {
        }
        /// <summary>Construct a SecureStream using the TripleDES algorithm
        /// as the session algorithm</summary>
        /// <param name="inner">Stream to wrap</param>
        /// <param name="close">close has no effect. It exists to satisfy the compiler to disambiguate this constructor</param>
        public SecureStream(Stream inner, bool close) : this(inner, null)
        {
        }

        /// <summary>Destructor</summary>
        ~SecureStream()
        {
            Dispose(false);
        }

        /// <summary>Close stream.  Calls Dispose.</summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>Read a packet</summary>
        public byte[] ReadDataBlock()
        {
            ThrowIfDisposed();
            // Data blocks are only valid after the handshake. Before that, the stream carries
            // negotiate and option commands.
            if (m_state != State.Secured) {
                throw new System.InvalidOperationException("Stream not open yet");
            }


            Command cmd = GetCommand();
            if (cmd != Command.Data) {
                throw new System.IO.InvalidDataException(string.Format("Expected command {0} but received {1}", Command.Data, cmd));
            }
            byte[] message;

            // Without Symmetric, each data block is one SSPI message. It is passed through
            // DecryptMessage only when signing or sealing was negotiated, and is plain otherwise.
            if (! m_symmetric) {
                message = ReadBlock();
                if (m_sealed || m_signed) {
                    message = m_context.DecryptMessage(message, m_sealed);
                }
            } else {
                // Symmetric data blocks have their own framing after the command byte: a 4-byte
                // big-endian length equal to count*blockSize+1, one padding byte, then count whole
                // cipher blocks. The length counts the padding byte but not itself.
                ByteBuffer header = GetByteBuffer(4);
                int length = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(header.Buffer, header.Offset));
                header = GetByteBuffer(1);
                int padding = header.Buffer[header.Offset];

                // This inverts the writer's arithmetic. For example, with blockSize 8 a 13-byte
                // message arrives as length 17 and padding 3, so messageLength is 17-3-1 = 13,
                // which is one full block plus a final block of 5 bytes.
                int messageLength = length - padding - 1;
                if (length < 0 || messageLength < 0) {
                    throw new System.IO.InvalidDataException(string.Format("Invalid data block length {0} with padding {1}", length, padding));
                }

                // Both ends must use the same block size, so both ends must use the same symmetric
                // algorithm. Otherwise the block count and the padding arithmetic disagree.
                int blockSize = m_inputTransform.InputBlockSize;
                int count = messageLength / blockSize;
                int finalBlockSize = messageLength % blockSize;
                if (finalBlockSize > 0) {count++;}

                message = new byte[messageLength];

                int targetOffset = 0;
                for (; count > 0; count--) {
                    // A whole block is always consumed from the wire, even for the final partial
                    // block, because the writer always emits whole blocks.
                    ByteBuffer inputBuffer = GetByteBuffer(blockSize);
                    int length2 = blockSize;
                    if (count == 1 && finalBlockSize > 0) {
                        length2 = finalBlockSize;
                    }
                    if (m_sealed) {
                        if (length2 == blockSize) {

                            // This is the normal case.  Use the transform on the current block
                            // and write it directly into the message.
                            m_inputTransform.TransformBlock(inputBuffer.Buffer, inputBuffer.Offset, blockSize, message, targetOffset);

                        } else {
                            // decrypt and eliminate the padding
                            byte[] buff = new byte[blockSize];
                            // TransformBlock will fail if we give it
                            // fewer characters than the block size,
                            // so use a temp block instead of the
                            // message block

                            m_inputTransform.TransformBlock(inputBuffer.Buffer, inputBuffer.Offset, blockSize, buff,  0);
                            Buffer.BlockCopy(buff, 0, message, targetOffset, length2);
                        }
                    } else { // sign-only
                        // For sign-only, the plaintext blocks are copied directly, and only
                        // length2 bytes of the last block are kept so that the padding is dropped.
                        Buffer.BlockCopy(inputBuffer.Buffer, inputBuffer.Offset, message, targetOffset, length2);
                    }
                    targetOffset += blockSize;
                }
            }
            return message;
        }

        /// <summary>Send a packet</summary>
        public void WriteDataBlock(byte[] message)
        {
            ThrowIfDisposed();
            if (m_state != State.Secured) {
                throw new System.InvalidOperationException("Stream not open yet");
            }

            if (!m_symmetric)
            {
                // Sign or encrypt if necessary
                if (m_sealed || m_signed) {
                    // EncryptMessage is asked for signing only when Signed is set without Sealed.
                    bool signOnly = m_signed && ! m_sealed;
                    message = m_context.EncryptMessage(message, signOnly);
                }
                SendBlock(Command.Data, message);
            }
            else // m_symmetric = true
            {
                // The message is cut into blockSize chunks and the last chunk is zero-filled up to
                // a full block. With blockSize 8 and 13 bytes, count is 2, the length field is 17
                // and the padding byte is 3. An empty message sends length 1, padding 0 and no
                // blocks.
                int blockSize = m_outputTransform.InputBlockSize;

                int messageLength = message.Length;
                int count = messageLength / blockSize;

                int finalBlockSize = messageLength % blockSize;

                if (finalBlockSize > 0) {count++;}

                // The command byte, the length, the padding and the blocks all go into the
                // buffered stream and leave in the single Flush at the end, so a peer never sees a
                // header without its body from this writer.
                m_outputBufferedStream.WriteByte((byte)Command.Data);
                int transformedMessageLength = (count * blockSize) + 1;

                byte[] blockBuff = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(transformedMessageLength));
                m_outputBufferedStream.Write(blockBuff, 0, blockBuff.Length);

                // Padding equals count*blockSize minus the message length, so it lies between 0
                // and blockSize-1 and fits in one byte for the block sizes of the usual
                // algorithms.
                byte padding = (byte)(transformedMessageLength - message.Length - 1);
                m_outputBufferedStream.WriteByte(padding);

                byte[] writeBuffer = new byte[blockSize];

                // count is current block;
                int target = 0;
                for (; count > 0; count--) {
                    if (count == 1 && finalBlockSize > 0) {
                        // This is a fresh zeroed array, so the bytes after the real message tail
                        // are zeros rather than left over from a previous block.
                        byte[] lastBytes = new byte[blockSize];
                        Buffer.BlockCopy(message, target, lastBytes, 0, message.Length - target);

                        if (m_sealed) {
                            if (m_outputTransform.TransformBlock(lastBytes, 0, blockSize, writeBuffer, 0) == 0) {
                                m_outputTransform.TransformBlock(lastBytes, 0, blockSize, writeBuffer, 0);
                            }
                        } else {
                            Buffer.BlockCopy(lastBytes,0, writeBuffer, 0, blockSize);
                        }
                    } else {
                        if (m_sealed) {
                            if (m_outputTransform.TransformBlock(message, target, blockSize, writeBuffer, 0)
                                == 0)
                            {
                                m_outputTransform.TransformBlock(message, target, blockSize, writeBuffer, 0);
                            }
                        } else {
                            Buffer.BlockCopy(message, target, writeBuffer, 0, blockSize);
                        }
                    }
                    m_outputBufferedStream.Write(writeBuffer, 0, writeBuffer.Length);
                    target += blockSize;
                }
                m_outputBufferedStream.Flush();
            }
        }

        /// ////////////////////////////////////////////////////////////////////////
        ///
        /// The following handle reading from and writing to streams.

        private byte GetByte()
        {
            LoadBuffer();
            return m_inputBuffer[m_inputBufferOffset++];
        }

        /// <summary>
        /// When the requested bytes are already buffered, the result is a view into the shared
        /// m_inputBuffer and is valid only until the next LoadBuffer refills it. Callers must copy
        /// or use it before reading again. Otherwise a new array is assembled across several
        /// refills.
        /// </summary>
        private ByteBuffer GetByteBuffer(int length)
        {
            LoadBuffer();
            if (m_inputBufferOffset+ length <= m_inputBufferLength) {
                ByteBuffer b = new ByteBuffer(m_inputBuffer, m_inputBufferOffset, length);
                m_inputBufferOffset += length;
                return b;
            }

            byte[] buff = new byte[length];

            int targetOffset = 0;
            while(targetOffset < length) {
                LoadBuffer();
                int size = Math.Min(length - targetOffset, m_inputBufferLength - m_inputBufferOffset);
                Buffer.BlockCopy(m_inputBuffer, m_inputBufferOffset, buff, targetOffset, size);

                targetOffset += size;
                m_inputBufferOffset += size;
            }
            return new ByteBuffer(buff, 0, length);
        }

        /// <summary>
        /// The buffer is refilled only when it is fully consumed, so unread bytes are never
        /// overwritten. A zero-byte read means the peer closed the connection; it marks Eof and
        /// throws. A ConnectionAborted socket error is also reported as EndOfStreamException, but
        /// without setting Eof.
        /// </summary>
        private void LoadBuffer()
        {
            if (m_inputBufferOffset == m_inputBufferLength) {
                try {
                    m_inputBufferLength = m_stream.Read(m_inputBuffer, 0, m_inputBuffer.Length);
                } catch (System.IO.IOException e) {
                    if (e.InnerException != null && e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.ConnectionAborted) {
                        throw new EndOfStreamException("End of stream");
                    } else {
                        throw;
                    }
                }
                m_inputBufferOffset = 0;
                if (m_inputBufferLength == 0) {
                    m_eof = true;
                    throw new EndOfStreamException("End of stream");
                }
            }
        }

        private class ByteBuffer
        {
            private byte[] m_buffer;
            private int m_offset;
            private int m_length;

            public ByteBuffer(byte[] buffer, int offset, int length)
            {
                m_buffer = buffer;
                m_offset = offset;
                m_length = length;
            }

            public byte[] Buffer
            {
                get{ return m_buffer;}
            }

            public int Offset
            {
                get{ return m_offset;}
            }

            public int Length
            {
                get{ return m_length;}
            }
        }

        /// <summary>
        /// A plain block on the wire is a command byte (already read by GetCommand), a 4-byte
        /// big-endian length and that many bytes. HostToNetworkOrder is a byte swap on
        /// little-endian hosts, so it also converts network order back to host order.
        /// </summary>
        private byte[] ReadBlock()
        {
            ByteBuffer block = GetByteBuffer(4);

            int length = BitConverter.ToInt32(block.Buffer, block.Offset);
            length = IPAddress.HostToNetworkOrder(length);
            // A negative length, which can come from a corrupt or hostile header, is rejected
            // before any allocation.
            if (length < 0) {
                throw new System.IO.InvalidDataException(string.Format("Invalid block length: {0}", length));
            }

            try {
                LoadBuffer();
                // The fast path copies the block out of the shared buffer because the view
                // returned by GetByteBuffer is overwritten by the next refill.
                if (length <= m_inputBufferLength - m_inputBufferOffset) {
                    ByteBuffer buff = GetByteBuffer(length);

                    byte[] message = new byte[length];
                    Buffer.BlockCopy(buff.Buffer, buff.Offset, message, 0, length);
                    return message;
                }

                // Grow the block as data arrives rather than allocating the announced size up front
                using (MemoryStream received = new MemoryStream()) {
                    while (received.Length < length) {
                        LoadBuffer();
                        int size = (int)Math.Min(length - received.Length, m_inputBufferLength - m_inputBufferOffset);
                        received.Write(m_inputBuffer, m_inputBufferOffset, size);
                        m_inputBufferOffset += size;
                    }
                    return received.ToArray();
                }
            } catch (OutOfMemoryException e) {
                // The failure is logged with the requested size and the current heap usage, then
                // rethrown unchanged.
                long allocated = GC.GetTotalMemory(false);
                Log.Error("Unable to allocate memory for a block of size {0} from the network, GC indicates {1} in use: {2}", length, allocated, e);
                throw;
            }
        }

        /// <summary>
        /// Every control and data block goes out as command byte, big-endian 4-byte length and
        /// payload, followed by one Flush, which ReadBlock on the other side expects.
        /// </summary>
        private void SendBlock(Command command, byte[] buff)
        {
            Log.Trace("Sending command {0} with {1} byte data block", command, buff.Length);
            m_outputBufferedStream.WriteByte((byte)command);
            byte[] outBuffer = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(buff.Length));
            m_outputBufferedStream.Write(outBuffer, 0, outBuffer.Length);
            m_outputBufferedStream.Write(buff, 0, buff.Length);
            m_outputBufferedStream.Flush();
        }

        private Command GetCommand()
        {
            // Any byte is cast, including values not defined in Command. Callers reject unexpected
            // values in their default or else branches.
            Command cmd = (Command)GetByte();
            Log.Verbose("Got command {0}", cmd);
            return cmd;
        }

        internal class AsyncReply : IAsyncResult
        {
            internal AsyncReply(AsyncCallback cb, object state)
            {
                m_state = state;
                m_cb=cb;
            }

            public AsyncCallback Callback
            {
                get { return m_cb;}
            }

            public object AsyncState
            {
                get {return m_state;}
            }

            private object m_state;
            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { throw new Exception("The method or operation is not implemented.");}
            }

            private bool m_completedSync;
            private System.AsyncCallback m_cb;
            public bool CompletedSynchronously
            {
                get { return m_completedSync;}
                internal set { m_completedSync = value;}
            }

            public bool IsCompleted
            {
                get { throw new Exception("The method or operation is not implemented.");}
            }
        }


        /// <summary>Non blocking read.  Call BeginReadBlock to start the call
        /// and EndReadBlock to finish it.</summary>
        public IAsyncResult BeginReadBlock(AsyncCallback callback, object state)
        {
            ThrowIfDisposed();

            // Only one asynchronous read may be outstanding. The flag is set under m_mutex and
            // cleared in EndReadBlock.
            lock (m_mutex) {
                if (m_readPending) {
                    throw new InvalidOperationException("Already one pending IO");
                } else {
                    m_readPending = true;
                }
            }

            AsyncReply reply = new AsyncReply(callback, state);

            //check if could read from buffer immediately
            if( m_inputBufferOffset < m_inputBufferLength ) {
                reply.CompletedSynchronously = true;
                callback(reply);
            } else {
                try {
                    // The read fills m_inputBuffer from offset 0, which is only correct because
                    // the buffer is fully consumed at this point.
                    m_stream.BeginRead(m_inputBuffer, 0, m_inputBuffer.Length, new AsyncCallback(ReadCompleted), reply);
                } catch (System.IO.IOException e) {
                    if (e.InnerException != null && e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.ConnectionAborted) {
                        throw new EndOfStreamException("Connection aborted");
                    } else {
                        throw;
                    }
                }
            }

            return reply;
        }

        private void ReadCompleted(IAsyncResult asyncResult)
        {
            AsyncReply reply = (AsyncReply) asyncResult.AsyncState;
            // After Dispose the stream is not touched. The callback still runs so the caller can
            // finish with EndReadBlock, which then throws ObjectDisposedException.
            if (! m_hasDisposed) {
                // if disposed, a exception will be thrown when call EndRead(), need to catch them.
                try{
                    m_inputBufferLength = m_stream.EndRead(asyncResult);
                    m_inputBufferOffset = 0;
                } catch (System.IO.IOException e) {
                    if (e.InnerException != null && e.InnerException is ObjectDisposedException) {
                        Log.Verbose("Underlying stream has been disposed");
                    }
                    else {
                        Log.Verbose("Unable to read from stream: {0}", e);
                    }
                    // Any read failure is turned into a zero length, which EndReadBlock reports as
                    // end of stream.
                    m_inputBufferLength = 0;
                } catch (System.ObjectDisposedException) {
                    Log.Verbose("Underlying stream has been disposed");
                    m_inputBufferLength = 0;
                } catch (System.Exception e){
                    Log.Verbose("Failed to read data from stream: {0}",e);
                    m_inputBufferLength = 0;
                }
            }

            // Exceptions from the user callback are logged and swallowed because they would
            // otherwise surface on an I/O completion thread.
            try{
                reply.Callback(reply);
            } catch (Exception e) {
                Log.Verbose("Read callback threw an exception: {0}", e);
            }
        }

        /// <summary>Finish the reading started with BeginReadBlock</summary>
        public byte[] EndReadBlock(IAsyncResult asyncResult)
        {
            ThrowIfDisposed();
            lock (m_mutex) {
                if (! m_readPending) {
                    throw new InvalidOperationException("No read pending");
                } else {
                    // The pending flag is cleared before the end-of-stream check, so a failed
                    // EndReadBlock still allows a new BeginReadBlock.
                    m_readPending = false;
                    if (m_eof) {
                        throw new System.IO.EndOfStreamException("End of stream");
                    }
                }
            }

            AsyncReply state = (AsyncReply) asyncResult;

            if(m_inputBufferLength == 0 )
            {
                m_eof = true;
                throw new System.IO.EndOfStreamException("End of stream");
            }
            // Only the first buffer was filled asynchronously. If the block extends beyond it, the
            // remainder is read synchronously here.
            return ReadDataBlock();
        }

        #region IDisposable Members

        /// <summary>Method used to implement the IDisposable pattern.  If
        /// isDisposing is true then this was called by Dispose.
        /// Otherwise it was called by the destructor.</summary>
        protected virtual void Dispose(bool isDisposing)
        {
            // Managed members are released only on the Dispose path. The finalizer path just marks
            // the object as disposed.
            if(! m_hasDisposed)
            {
                if (isDisposing)
                {
                    if (m_symmetricAlgorithm != null && m_disposeAlgorithm) {
                        m_symmetricAlgorithm.Clear();
                    }
                    if (m_serverCredential != null){ m_serverCredential.Dispose();}
                    if (m_clientCredential != null){ m_clientCredential.Dispose();}
                    if (m_context          != null){ m_context.Dispose();}
                    if (m_inputTransform   != null){ m_inputTransform.Dispose();}
                    if (m_outputTransform  != null){ m_outputTransform.Dispose();}
                    if (m_stream           != null){ m_stream.Dispose();        Log.Verbose("m_stream.Dispose called");}

                    m_serverCredential = null;
                    m_clientCredential = null;
                    m_context          = null;
                    m_inputTransform   = null;
                    m_outputTransform  = null;
                    m_stream           = null;
                }
            }
            // This is set on both paths, so every public member afterwards throws
            // ObjectDisposedException.
            m_hasDisposed = true;
        }

        /// <summary>Close the stream</summary>
        public void Dispose()
        {
            Log.Verbose("Disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private void ThrowIfDisposed()
        {
            if (m_hasDisposed) {
                throw new ObjectDisposedException("SecureStream");
            }
        }
        private bool m_signed = false;
        private bool m_sealed = false;
        private bool m_symmetric = false;
        private SymmetricAlgorithm m_symmetricAlgorithm;
        private bool m_disposeAlgorithm = false;


        private bool m_eof = false;
        private bool m_mutual = true;
        private State m_state = State.Start;

        /// <summary>
        /// This is the single receive buffer shared by all reads. When m_inputBufferOffset equals
        /// m_inputBufferLength, it is empty and the next read refills it.
        /// </summary>
        private byte[] m_inputBuffer = new byte[4096];

        //package used by negotiate
        private Credential.Package m_credPackage = Credential.Package.Kerberos;

        private ServerCredential m_serverCredential;
        private ClientCredential m_clientCredential;
        private Context m_context;

        private Stream m_stream;
        private string m_remoteAddress;
        private System.IO.BufferedStream m_outputBufferedStream;

        private int m_inputBufferOffset;
        private int m_inputBufferLength;


        private bool m_hasDisposed = false;
        private ICryptoTransform m_inputTransform;
        private ICryptoTransform m_outputTransform;



        // support for asynchronous IO
        private bool m_readPending = false;
        
        private object m_mutex = new object() ;
    }
}
