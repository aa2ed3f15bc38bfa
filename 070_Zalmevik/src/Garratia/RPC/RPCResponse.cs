/*
 * Parses an RPC reply: the RPCPacket base reads the xid and message type, RPCResponse reads the
 * reply state and hands the remaining bytes, as a separate packet, to RPCResponseAccepted or
 * RPCResponseRejected. Callers then use ValidateResult to turn every non-success state into an
 * ApplicationException, and read the procedure's payload through Results, which is available only
 * for an accepted, successful call.
 */
using System;
using System.IO;

namespace Zalmevik.Garratia.RPC
{
    internal class RPCResponseAccepted
    {
        #region Internal Properties

        internal RPCPacket.AcceptState State
        {
            get { return m_acceptState; }
        }

        internal RPCAuthType Verifier
        {
            get { return m_verifier; }
        }
        /// <summary>
        /// to call is version is mis-match - also unsigned per the spec
        /// </summary>
        internal int HighestSupportedVersion
        {
            // Outside a program-version mismatch the getter resets the stored value and returns 0,
            // so a nonzero value only ever comes from a mismatch reply.
            get 
            {
                if (m_acceptState != RPCPacket.AcceptState.PROG_MISMATCH)
                {
                    m_verSupportedHigh = 0;
                }
                return m_verSupportedHigh;
            }
        }

        /// <summary>
        /// to call when version is mis-match - unsigned per the spec
        /// </summary>
        internal int LowestSupportedVersion
        {
            get
            {
                if (m_acceptState != RPCPacket.AcceptState.PROG_MISMATCH)
                {
                    m_verSupportedLow = 0;
                }
                return m_verSupportedLow;
            }
        }

        internal XDRPacket Results
        {
            get
            {
                return m_results;
            }
        }

        #endregion

        #region Private fields

        protected RPCPacket.AcceptState m_acceptState = RPCPacket.AcceptState.UNKNOWN;
        protected RPCAuthType m_verifier;
        protected int m_verSupportedHigh;
        protected int m_verSupportedLow;
        protected XDRPacket m_results;

        #endregion /// Private fields

        /// <summary>
        /// The body is read in wire order: verifier, then accept state, then a payload that depends
        /// on the state.
        /// </summary>
        internal RPCResponseAccepted(XDRPacket data)
        {
            m_verifier = data.GetAuthType();
            m_acceptState = (RPCPacket.AcceptState)data.GetInteger();
            if (m_acceptState == RPCPacket.AcceptState.SUCCESS)
            {
                #region Get remain data.
                // Everything after the accept state is the procedure's own result; it is wrapped
                // in a new packet so its reading position starts at zero.
                int remainLength = (int)(data.Length - data.Position);
                byte[] remainData = data.GetOpaqueFixedLengthData(remainLength);
                MemoryStream remainStream = new MemoryStream(remainData, 0, remainData.Length);
                m_results = new XDRPacket(remainStream);
                #endregion
            }
            else if (m_acceptState == RPCPacket.AcceptState.PROG_MISMATCH)
            {
                // The low version comes before the high one on the wire, so the two reads must
                // stay in this order.
                m_verSupportedLow = data.GetInteger();
                m_verSupportedHigh = data.GetInteger();
            }
        }
    }

    /// <summary>
    /// A remote procedure call response
    /// </summary>
    public class RPCResponse : RPCPacket
    {
        #region //Protected Fields
        /// <summary>
        /// Current state for the reply
        /// </summary>
        protected ReplyState m_replyState;

        private RPCResponseAccepted m_acceptedResponse;
        private RPCResponseRejected m_rejectedResponse;

        #endregion

        #region Public Properteis

        /// <summary>
        /// Gets the reply state
        /// </summary>
        public ReplyState RepliedState
        {
            get { return m_replyState; }
        }

        /// <summary>
        /// Gets the accepted state
        /// </summary>
        public AcceptState AcceptedState
        {
            // A denied reply has no accepted part, so this reports UNKNOWN (-1) rather than any
            // real accept state.
            get
            {
                AcceptState result = AcceptState.UNKNOWN;
                if (m_acceptedResponse != null)
                {
                    result = m_acceptedResponse.State;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the reject state
        /// </summary>
        public RejectState RejectedState
        {
            get
            {
                RejectState result = RejectState.UNKNOWN;
                if (m_rejectedResponse != null)
                {
                    result = m_rejectedResponse.State;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the response data
        /// </summary>
        public XDRPacket Results
        {
            get
            {
                // Callers get null for a denied reply and for any accepted state other than
                // SUCCESS.
                XDRPacket result = null;
                if (m_acceptedResponse != null)
                {
                    if (AcceptedState == AcceptState.SUCCESS)
                    {
                        result = m_acceptedResponse.Results;
                        // Important: Must reset the postion to begin reading.
                        result.Position = 0;
                    }
                }
                return result;
            }
        }

        #endregion
        /// <summary>
        /// Initialize an instance of the RPCResponse class parsing from an existing
        /// byte data.
        /// </summary>
        /// <param name="stream">xdr data recevied from network</param>
        public RPCResponse(Stream stream) : base(stream) 
        {
            // After the xid and message type read by the base constructor, the next integer is the
            // reply state: 0 for accepted, 1 for denied.
            m_replyState = (ReplyState)GetInteger();


            // The remaining byte count is taken from the current position; for a 40-byte reply
            // with 12 bytes already read it is 28, and it must fit in an int for the fixed-length
            // read.
            long length = Length - Position;
            if (length > Int32.MaxValue)
            {
                throw new ApplicationException(string.Format("Packet size overflow.  The replied data contains {0} bytes.", length));
            }

            XDRPacket remain = new XDRPacket(new MemoryStream( GetOpaqueFixedLengthData((int)length)) );

            if (m_replyState == ReplyState.MSG_ACCEPTED)
            {
                m_acceptedResponse = new RPCResponseAccepted(remain);
            }
            else if (m_replyState == ReplyState.MSG_DENIED)
            {
                m_rejectedResponse = new RPCResponseRejected(remain);
            }
            else
            {
                // Any other state value ends parsing here, so a constructed response always holds
                // exactly one of the two sub-responses.
                throw new ApplicationException("Unknown Reply State: " + m_replyState);
            }

        }

        /// <summary>
        /// Validate the response result
        /// </summary>
        public void ValidateResult()
        {
            // The method returns normally only for an accepted reply whose state is SUCCESS; every
            // other combination throws.
            if (RepliedState == ReplyState.MSG_DENIED)
            {
                if (RejectedState == RejectState.AUTH_ERROR)
                {
                    // m_rejectedResponse is non-null here because the constructor builds it
                    // whenever the reply state is MSG_DENIED.
                    AuthenticationState authState = m_rejectedResponse.AuthState;
                    throw new ApplicationException(String.Format("Server refused to authenticate the caller: {0}", authState));
                }
                else if (RejectedState == RejectState.RPC_MISMATCH)
                {
                    int highVersion = m_rejectedResponse.HighestSupportedVersion;
                    int lowVersion = m_rejectedResponse.LowestSupportedVersion;
                    throw new ApplicationException(string.Format("Server is not running a compatible version of the RPC protocol.  The supported versions are {0} to {1}.", lowVersion, highVersion));
                }
                else
                {
                    throw new ApplicationException(String.Format("Request was rejected by the server: {0}", RejectedState));
                }
            }

            else if (RepliedState == ReplyState.MSG_ACCEPTED)
            {
                if (AcceptedState == AcceptState.PROG_MISMATCH)
                {
                    // These are the low and high versions read by the accepted-reply parser, so a
                    // server supporting versions 2 through 3 produces the text "2 to 3".
                    int highVersion = m_acceptedResponse.HighestSupportedVersion;
                    int lowVersion = m_acceptedResponse.LowestSupportedVersion;
                    throw new ApplicationException(string.Format("Remote server does support the provided version number.  The supported versions are {0} to {1}.", lowVersion, highVersion));
                }
                else if (AcceptedState == AcceptState.PROG_UNAVAIL)
                {
                    throw new ApplicationException(string.Format("Remote server hasn't exported the provided prgram: {0}", AcceptedState));
                }
                else if (AcceptedState == AcceptState.PROC_UNAVAIL)
                {
                    throw new ApplicationException(string.Format("Remote program can't support the provided procedure: {0}", AcceptedState));
                }
                else if (AcceptedState == AcceptState.GARBAGE_ARGS)
                {
                    throw new ApplicationException(string.Format("Remote procedure can't decode the provided params: {0}", AcceptedState));
                }
                else if (AcceptedState != AcceptState.SUCCESS)
                {
                    // This catches any remaining non-success value, such as UNKNOWN or an
                    // undefined code cast from the wire.
                    throw new ApplicationException(String.Format("Remote procedure call hasn't succeed: {0}", AcceptedState));
                }
            }
        }
    }
}
