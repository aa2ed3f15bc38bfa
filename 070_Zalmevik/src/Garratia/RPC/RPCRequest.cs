using System;
using System.IO;
using System.Text;

namespace Zalmevik.Garratia.RPC
{
    /// <summary>
    /// A remote procedure call request.
    /// </summary>
    public class RPCRequest : RPCPacket
    {
        #region Constant

        /// <summary>
        /// Compatible RPC versions
        /// </summary>
        public const int RPC_VERSIONS = 2;

        #endregion /// Constant

        #region Fields

        /// <summary>
        /// program number
        /// </summary>
        protected int m_prog;

        /// <summary>
        /// version number
        /// </summary>
        protected int m_vers;

        /// <summary>
        /// procedure number
        /// </summary>
        protected int m_proc;

        /// <summary>
        /// Made only when the first argument is added, so a request with no arguments ends right
        /// after the verifier.
        /// </summary>
        private MemoryStream m_argsStream;

        #endregion

        #region AddArgument
        /// <summary>
        /// Add an argument of int value to this received
        /// </summary>
        /// <param name="val">int value passed to procedure</param>
        public void AddArgument(int val)
        {
            ValidateArgumentBuffer();
            // XDR integers take four bytes.
            byte[] bytes = XDRPacket.GetByteArrayFromInteger(val);
            m_argsStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Add a string as the argument to this received
        /// </summary>
        /// <param name="val">string passed to procedure</param>
        public void AddArgument(string val)
        {
            // A null string adds nothing, not even a length, which shifts the fields that follow.
            if (val != null)
            {
                ValidateArgumentBuffer();
                byte[] bytes = Encoding.ASCII.GetBytes(val);
                AddArgument(bytes);
            }
        }
        /// <summary>
        /// Add a byte array as the argument to this received
        /// </summary>
        /// <param name="bytes">byte array passed to procedure</param>
        public void AddArgument(byte[] bytes)
        {
            if (bytes != null)
            {
                ValidateArgumentBuffer();
                // Opaque data is written as length, bytes, then zero padding up to a multiple of
                // four bytes; e.g. 5 bytes take 4 + 5 + 3 = 12.
                AddArgument(bytes.Length);
                m_argsStream.Write(bytes, 0, bytes.Length);
                PadAlignment(bytes.Length, m_argsStream);
            }
        }

        /// <summary>
        /// Add other xdr data as the argument to this received
        /// </summary>
        /// <param name="data">xdr data passed to procedure</param>
        public void AddArgument(XDRPacket data)
        {
            if (data != null)
            {
                ValidateArgumentBuffer();
                // The packet's encoded bytes are copied in as they are, with no length prefix, so
                // the callee sees them as its own arguments.
                byte[] bytes = (byte[])data;
                m_argsStream.Write(bytes, 0, bytes.Length);
                PadAlignment(bytes.Length, m_argsStream);
            }
        }

        private void ValidateArgumentBuffer()
        {
            if (m_argsStream == null)
            {
                m_argsStream = new MemoryStream();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Create an instance of an rpc request.
        /// </summary>
        /// <param name="prog">program id</param>
        /// <param name="vers">program version</param>
        /// <param name="proc">procedure</param>
        public RPCRequest(int prog, int vers, int proc)
        {
            this.m_prog = prog;
            this.m_vers = vers;
            this.m_proc = proc;
        }

        #endregion

        /// <summary>
        /// Update Buffer
        /// </summary>
        protected override void UpdateBuffer()
        {
            // Requests always carry AUTH_NULL for both the credential and the verifier.
            RPCAuthType noauth = new RPCAuthType(RPCAuthType.AuthFlavor.AUTH_NULL);
            // Writes xid and the message type first, then the call body in the order set by the
            // RPC format.
            base.UpdateBuffer();
            Append(RPC_VERSIONS);
            Append(m_prog);
            Append(m_vers);
            Append(m_proc);
            Append(noauth);
            Append(noauth);
            if (m_argsStream != null)
            {
                Append(m_argsStream);
            }
        }
    }
}
