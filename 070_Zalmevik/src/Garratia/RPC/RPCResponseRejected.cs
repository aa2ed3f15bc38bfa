namespace Zalmevik.Garratia.RPC
{
	/// <remarks>
	/// Message rejected
	/// </remarks>
	// This class defines a Response Reject Message as defined in RFC1057.
	// REMARKS: The members are protected to allow a child class to have access
	// to set these fields.
	internal class RPCResponseRejected : XDRPacket
	{
		/// <summary>
		/// Each field stays at its default unless the reject status read in the constructor selects
		/// it.
		/// </summary>
		protected RPCPacket.RejectState m_rejectState = RPCPacket.RejectState.UNKNOWN;
		protected RPCPacket.AuthenticationState m_authState = RPCPacket.AuthenticationState.UNKNOWN;
		protected int m_verSupportedHigh;
		protected int m_verSupportedLow;

		internal RPCPacket.RejectState State
		{
			get { return m_rejectState; }
		}

		internal RPCPacket.AuthenticationState AuthState
		{
			get
			{
				// The auth status only has meaning for AUTH_ERROR, so for any other status the
				// getter resets the field and reports UNKNOWN.
				if (m_rejectState != RPCPacket.RejectState.AUTH_ERROR)
				{
					m_authState = RPCPacket.AuthenticationState.UNKNOWN;
				}
				return m_authState;
			}
		}

		internal int HighestSupportedVersion
		{
			get
			{
				// The version range is only carried by RPC_MISMATCH; for other statuses this
				// reports 0 and overwrites the field.
				if (m_rejectState != RPCPacket.RejectState.RPC_MISMATCH)
				{
					m_verSupportedHigh = 0;
				}
				return m_verSupportedHigh;
			}
		}

		internal int LowestSupportedVersion
		{
			get
			{
				if (m_rejectState != RPCPacket.RejectState.RPC_MISMATCH)
				{
					m_verSupportedLow = 0;
				}
				return m_verSupportedLow;
			}
		}

		/// <summary>
		/// Reads from the current position of the given packet and advances it past the reject
		/// body, so it must be called right after the reply header has been consumed.
		/// </summary>
		internal RPCResponseRejected(XDRPacket data)
		{
			// RPCResponseRejected is defined as
			//      union switch (enum reject_stat) 
			//      {
			//      case RPC_MISMATCH:
			//          unsigned int low;
			//          unsigned int high;
			//      case AUTH_ERROR:
			//          enum auth_stat stat;
			//      default:
			//          void;
			//      }

			// Retrieve the first portion of the RPC reject message which is the
			// rejection status.
			m_rejectState = (RPCPacket.RejectState)(data.GetInteger());
			// Any other status has a void body, so nothing further is read and the packet position
			// stays just after the status word.
			if (m_rejectState == RPCPacket.RejectState.AUTH_ERROR)
			{
				// Retrieve the authentication status
				m_authState = (RPCPacket.AuthenticationState)(data.GetInteger());
			}
			else if (m_rejectState == RPCPacket.RejectState.RPC_MISMATCH)
			{
				// Retrieve the supported versions range
				m_verSupportedLow = data.GetInteger();
				// Low comes before high on the wire; swapping these reads would invert the
				// reported range.
				m_verSupportedHigh = data.GetInteger();
			}
		}
	}
}
