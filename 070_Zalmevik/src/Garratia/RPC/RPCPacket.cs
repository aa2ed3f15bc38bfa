using System.IO;

namespace Zalmevik.Garratia.RPC
{
    /// <summary>
    /// A remote procedure call Packet data.
    /// </summary>
    public abstract class RPCPacket : XDRPacket
    {
        #region Protected Enums
        /// <summary>
        /// Message type
        /// </summary>
        public enum MessageType : int
        {
            /// <summary>
            /// received to sned to server
            /// </summary>
            CALL = 0,

            /// <summary>
            /// received from server as reply
            /// </summary>
            REPLY = 1,
        }

        #endregion

        #region Public Enums

        /// <summary>
        /// Call Status
        /// </summary>
        public enum ReplyState : int
        {
            /// <summary>
            /// Accepted
            /// </summary>
            MSG_ACCEPTED = 0,

            /// <summary>
            /// Rejected
            /// </summary>
            MSG_DENIED = 1,
        }

        /// <summary>
        /// Reply Accepted State
        /// </summary>
        public enum AcceptState : int
        {
            /// <summary>
            /// accepted but not calculated yet - this is NOT part of the xdr spec - but implementation has a default of (-1)
            /// </summary>
            UNKNOWN = -1,

            /// <summary>
            /// RPC executed successfully
            /// </summary>
            SUCCESS = 0,

            /// <summary>
            /// remote hasn't exported program 
            /// </summary>
            PROG_UNAVAIL = 1,
            
            /// <summary>
            /// remote can't support version #
            /// </summary>
            PROG_MISMATCH = 2, 
            
            /// <summary>
            /// program can't support procedure
            /// </summary>
            PROC_UNAVAIL = 3, 
            
            /// <summary>
            /// procedure can't decode parameters
            /// </summary>
            GARBAGE_ARGS = 4
        }

        /// <summary>
        /// Reply Rejected State
        /// </summary>
        public enum RejectState : int
        {
            /// <summary>
            /// initial state indicating not calculated - this is NOT part of the xdr protocol
            /// </summary>
            UNKNOWN = -1,

            /// <summary>
            /// RPC version number != 2
            /// </summary>
            RPC_MISMATCH = 0,    

            /// <summary>
            /// Authentication Error
            /// </summary>
            AUTH_ERROR = 1       
        }

        /// <summary>
        /// Authentication State
        /// </summary>
        public enum AuthenticationState : int
        {
            /// <summary>
            /// initial state indicating not calculated - this is NOT part of the xdr protocol
            /// </summary>
            UNKNOWN = -1,

            /// <summary>
            /// Invalid credential
            /// </summary>
            AUTH_BADCRED = 1,

            /// <summary>
            /// server rejected the credential
            /// </summary>
            AUTH_REJECTEDCRED = 2, 
            
            /// <summary>
            /// Invalid verifier
            /// </summary>
            AUTH_BADVERF = 3,

            /// <summary>
            /// verfier expired or war replayed
            /// </summary>
            AUTH_REJECTEDVERF = 4, 
            
            /// <summary>
            /// rejected due to security reasons
            /// </summary>
            AUTH_TOOWEAK = 5
        }

        #endregion

        #region Protected Fields

        /// <summary>
        /// Xid
        /// </summary>
        protected int m_xid;

        /// <summary>
        /// Message type
        /// </summary>
        protected MessageType m_msgType;

        /// <summary>
        /// Shared by all packets; the increment is not atomic, so packets built on several threads
        /// at once can get the same xid.
        /// </summary>
        private static int m_gXid = 0;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets current xid (sequence)
        /// </summary>
        public int XID { get { return m_xid; } }

        /// <summary>
        /// Gets current message type
        /// </summary>
        public MessageType RPCMessageType{ get { return m_msgType; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of the RPCPacket class.
        /// </summary>
        public RPCPacket()
        {
            // Each new packet takes the next xid, so a reply can be matched to its call.
            this.m_xid = m_gXid++;
        }

        /// <summary>
        /// Initialize the object from its binary data representation.
        /// </summary>
        /// <param name="stream">The stream of data to parse.</param>
        public RPCPacket(Stream stream) : base(stream) 
        {
            // A parsed packet keeps the xid and type from the wire instead of taking a new xid.
            m_xid = GetInteger();
            m_msgType = (MessageType)GetInteger();
        }

        #endregion

        #region Protected Method

        /// <summary>
        /// Update the buffer
        /// </summary>
        protected override void UpdateBuffer()
        {
            ResetBuffer();
            // The header begins with xid and then the message type; this order is fixed by the RPC
            // format.
            Append(m_xid);
            Append((int)m_msgType);
        }
        #endregion

    }
}
