using System;
using System.IO;

namespace Zalmevik.Garratia.RPC
{
    /// <summary>
    /// Remote Procedure Call Authentication Type (flavor)
    /// </summary>
    public class RPCAuthType : XDRPacket
    {
        #region Private Fields

        private AuthFlavor m_flavor;
        private byte[] m_body;

        #endregion

        #region Public Enums

        /// <summary>
        /// Authentication Type
        /// </summary>
        public enum AuthFlavor : int
        {
            /// <summary>
            /// Null
            /// </summary>
            AUTH_NULL = 0,

            /// <summary>
            /// Unix
            /// </summary>
            AUTH_UNIX = 1,

            /// <summary>
            /// Short (may not be supported)
            /// </summary>
            AUTH_SHORT = 2,
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Initialize an instance of the RPCAuthType class parsing from an existing
        /// byte array.
        /// </summary>
        /// <param name="stream">byte array from read from existing xdr packet</param>
        public RPCAuthType(Stream stream) : base(stream, stream.Position)
        {
            // The wire form is a flavor integer followed by a length-prefixed opaque body.
            m_flavor = (AuthFlavor)GetInteger();
            m_body = GetOpaqueData();
        }

        /// <summary>
        /// Create a new RPC Authentication Type
        /// </summary>
        public RPCAuthType(AuthFlavor flavor)
        {
            m_flavor = flavor;
        }

        /// <summary>
        /// Create a new RPC Authentication Type specifing the body and flavor
        /// </summary>
        public RPCAuthType(AuthFlavor flavor, byte[] body)
        {
            m_flavor = flavor;
            m_body = body;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Update the buffer
        /// </summary>
        protected override void UpdateBuffer()
        {
            ResetBuffer();
            Append((int)m_flavor);
            if (m_body == null)
            {
                // A null body is written as a length of 0, giving the empty body AUTH_NULL needs.
                Append(0);
            }
            else
            {
                Append(m_body);
            }
        }
        #endregion
    }
}
