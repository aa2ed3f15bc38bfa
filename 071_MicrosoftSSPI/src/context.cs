/*
 * Wraps a native security-context handle obtained through the Windows Security Support Provider
 * Interface and exposes its state to managed callers. Context holds the pieces that every context
 * shares: the credential, a pointer to the native handle, the latest output token, whether the
 * handshake needs another round, and the raw attribute bit mask. ClientContext and ServerContext
 * each turn that bit mask into readable labels using their own flag layout, and ServerContext adds
 * thread impersonation of the authenticated client. Disposing a context releases the native handle
 * through DeleteHandle. A separate helper reports the Terminal Services session currently attached
 * to the physical console.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Collections.Specialized;

namespace Microsoft.SSPI
{

	public abstract partial class Context : IDisposable
	{
		/// <summary>
		/// Credential the context was built from; returned as-is by Credentials.
		/// </summary>
		protected Credential m_credential;
		/// <summary>
		/// Pointer to the native context handle; it is passed straight to the native impersonation
		/// calls and released by DeleteHandle.
		/// </summary>
		protected unsafe _SecHandle * m_contextHandle;
		/// <summary>
		/// Latest output token from the handshake, which the caller must send to the peer; returned
		/// by reference, not copied.
		/// </summary>
		protected byte[] m_token;
		/// <summary>
		/// True while the handshake needs another exchange of tokens with the peer.
		/// </summary>
		protected bool   m_continueProcessing;
		/// <summary>
		/// Raw attribute bits reported by the native call; their meaning depends on the subclass,
		/// since ISC_RET and ASC_RET place several flags at different bits.
		/// </summary>
		protected uint m_contextAttributes;

		/// <summary>
		/// Read by every guard in this class; it is private, so subclasses cannot set it and keep
		/// their own flag instead.
		/// </summary>
		private bool m_disposed;

		public Credential Credentials
		{
			get
			{
				if(m_disposed)
				{
					throw new System.ObjectDisposedException(GetType().Name);
				}
				return m_credential;
			}
		}

		/// <summary>
		/// Builds a new collection on every read, so changes made to the returned collection do not
		/// affect the context.
		/// </summary>
		public System.Collections.Specialized.StringCollection ContextAttributes
		{
			get
			{
				if(m_disposed)
				{
					throw new System.ObjectDisposedException(GetType().Name);
				}
				return GetAttributes();
			}
		}

		/// <summary>
		/// Subclasses decode m_contextAttributes using their own flag layout.
		/// </summary>
		protected abstract System.Collections.Specialized.StringCollection GetAttributes();

		private void Release()
		{
			DeleteHandle();
		}

		public string Name
		{
			get
			{
				if(m_disposed)
				{
					throw new System.ObjectDisposedException(GetType().Name);
				}
				return GetName();
			}

		}

		public Credential.Package SecurityPackage
		{
			get
			{
				if(m_disposed)
				{
					throw new System.ObjectDisposedException(GetType().Name);
				}
				return GetPackage();
			}

		}

		public byte[] Token
		{
			get
			{
				if(m_disposed)
				{
					throw new System.ObjectDisposedException(GetType().Name);
				}
				return m_token;
			}
		}

		public bool ContinueProcessing
		{
			// Marshals the bool as a single byte when the getter is reached through interop.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				if(m_disposed)
				{
					throw new System.ObjectDisposedException(GetType().Name);
				}
				return m_continueProcessing;
			}
		}

		/// <summary>
		/// Both branches end in DeleteHandle, because Release only forwards to it, so the native
		/// handle is freed the same way from Dispose() and from a finalizer path.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				Release();
			}
			else
			{
				DeleteHandle();
			}


		}

		/// <summary>
		/// Standard dispose pattern: free the handle now, then tell the runtime not to finalize
		/// this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


	}

	public partial class ClientContext : Context
	{
		/// <summary>
		/// Bit values of the native InitializeSecurityContext return flags, used only to decode
		/// m_contextAttributes on the client side.
		/// </summary>
		private enum ISC_RET : uint
		{
			Delegate                = 0x00000001,
			MutualAuth              = 0x00000002,
			ReplayDetect            = 0x00000004,
			SequenceDetect          = 0x00000008,
			Confidentiality         = 0x00000010,
			UseSessionKey           = 0x00000020,
			UsedCollectedCreds      = 0x00000040,
			UsedSuppliedCreds       = 0x00000080,
			AllocatedMemory         = 0x00000100,
			UsedDCEStyle            = 0x00000200,
			Datagram                = 0x00000400,
			Connection              = 0x00000800,
			IntermediateReturn      = 0x00001000,
			CallLevel               = 0x00002000,
			ExtendedError           = 0x00004000,
			Stream                  = 0x00008000,
			Integrity               = 0x00010000,
			Identify                = 0x00020000,
			NullSession             = 0x00040000,
			ManualCredValidation    = 0x00080000,
			Reserved1               = 0x00100000,
			FragmentOnly            = 0x00200000,
		}

		/// <summary>
		/// Public request flags whose bits differ from ISC_RET (MutualAuth is 0x4 here but 0x2
		/// there), so values of one type must not be tested against the other.
		/// </summary>
		[Flags]public enum ContextAttributeFlags
		{
			None,
			Delegate                = 0x00000001,
			Identify                = 0x00000002,
			MutualAuth              = 0x00000004,
			ReplayDetect            = 0x00000008,
		}

		private string m_serverPrincipalName;
		/// <summary>
		/// Separate from Context's private m_disposed; the guard in GetAttributes reads only this
		/// field.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// Tests each ISC_RET bit in ascending order and adds one label per set bit, so labels come
		/// out in bit order. For example, 0x00010012 gives "Mutual Authentication" (0x2),
		/// "Confidentiality" (0x10) and "Integrity" (0x10000). A mask of zero gives an empty
		/// collection, and bits with no ISC_RET member are skipped.
		/// </summary>
		protected override System.Collections.Specialized.StringCollection GetAttributes()
		{
			if(m_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}
		
			StringCollection stringCollection = new StringCollection();

			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Delegate) != 0)
			{
				stringCollection.Add("Delegate");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.MutualAuth) != 0)
			{
				stringCollection.Add("Mutual Authentication");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.ReplayDetect) != 0)
			{
				stringCollection.Add("Replay Detection");
			}
			if( (m_contextAttributes & (UInt32)ClientContext.ISC_RET.SequenceDetect) != 0)
			{
				stringCollection.Add("Sequence Detection");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Confidentiality) != 0)
			{
				stringCollection.Add("Confidentiality");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.UseSessionKey) != 0)
			{
				stringCollection.Add("Use Session Key");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.UsedCollectedCreds) != 0)
			{
				stringCollection.Add("Used collected credentials");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.UsedSuppliedCreds) != 0)
			{
				stringCollection.Add("Used Supplied Credentials");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.AllocatedMemory) != 0)
			{
				stringCollection.Add("Allocated Memory");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.UsedDCEStyle) != 0)
			{
				stringCollection.Add("Used DCE Style");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Datagram) != 0)
			{
				stringCollection.Add("Datagram");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Connection) != 0)
			{
				stringCollection.Add("Connection");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.IntermediateReturn) != 0)
			{
				stringCollection.Add("Intermediate Return");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.CallLevel) != 0)
			{
				stringCollection.Add("Call Level");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.ExtendedError) != 0)
			{
				stringCollection.Add("Extended Error");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Stream) != 0)
			{
				stringCollection.Add("Stream");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Integrity) != 0)
			{
				stringCollection.Add("Integrity");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Identify) != 0)
			{
				stringCollection.Add("Identify");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.NullSession) != 0)
			{
				stringCollection.Add("NULL Session");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.ManualCredValidation) != 0)
			{
				stringCollection.Add("Manual Cred Validation");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.Reserved1) != 0)
			{
				stringCollection.Add("Reserved1");
			}
			if((m_contextAttributes & (UInt32)ClientContext.ISC_RET.FragmentOnly) != 0)
			{
				stringCollection.Add("Fragment Only");
			}
			return stringCollection;
		}
	}

	public partial class ServerContext : Context
	{

		/// <summary>
		/// Bit values of the native AcceptSecurityContext return flags; from 0x4000 upward they
		/// differ from ISC_RET, for example Integrity is 0x20000 here and 0x10000 on the client.
		/// </summary>
		private enum ASC_RET : uint
		{
			Delegate                = 0x00000001,
			MutualAuth              = 0x00000002,
			ReplayDetect            = 0x00000004,
			SequenceDetect          = 0x00000008,
			Confidentiality         = 0x00000010,
			UseSessionKey           = 0x00000020,
			AllocatedMemory         = 0x00000100,
			UsedDCEStyle            = 0x00000200,
			Datagram                = 0x00000400,
			Connection              = 0x00000800,
			CallLevel               = 0x00002000,
			ThirdLegFailed          = 0x00004000,
			ExtendedError           = 0x00008000,
			Stream                  = 0x00010000,
			Integrity               = 0x00020000,
			Licensing               = 0x00040000,
			Identify                = 0x00080000,
			NullSession             = 0x00100000,
			AllowNonUserLogons      = 0x00200000,
			AllowContextReplay      = 0x00400000,
			FragmentOnly            = 0x00800000,
		}

		/// <summary>
		/// Separate from Context's private m_disposed; the guards in this class read only this
		/// field.
		/// </summary>
		private bool m_disposed;


		/// <summary>
		/// Makes the calling thread act as the authenticated client until RevertImpersonation is
		/// called on that thread; a nonzero native status is raised as SSPIException carrying the
		/// code.
		/// </summary>
		public unsafe void ImpersonateClient()
		{
			if(m_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}
			int error = UnsafeNativeMethods.ImpersonateSecurityContext(m_contextHandle);
			if(error != 0)
			{
				throw new SSPIException("ServerContext::ImpersonateClient: ImpersonateSecurityContext failed", error);
			}
		}

		/// <summary>
		/// Ends the impersonation started by ImpersonateClient and returns the thread to its own
		/// identity; a nonzero status is raised with its code.
		/// </summary>
		public unsafe void RevertImpersonation()
		{
			if(m_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}
			int error = UnsafeNativeMethods.RevertSecurityContext(m_contextHandle);
			if(error != 0)
			{
				throw new SSPIException("ServerContext::RevertImpersonation: RevertSecurityContext failed", error);
			}
		}

		/// <summary>
		/// Wraps the raw pointer from GetClientToken in an IntPtr without copying or taking
		/// ownership of what it points to.
		/// </summary>
		public unsafe IntPtr ClientSecurityToken
		{
			get
			{
				if(m_disposed)
				{
					throw new System.ObjectDisposedException(GetType().Name);
				}
				return new IntPtr(GetClientToken());
			}
		}

		/// <summary>
		/// Uses the same scheme as the client version but with ASC_RET bits, so the same mask can
		/// read differently. For example, 0x00010012 gives "Mutual Authentication",
		/// "Confidentiality" and "Stream", because 0x10000 is Stream on the server side. Bits with
		/// no ASC_RET member are skipped.
		/// </summary>
		protected override System.Collections.Specialized.StringCollection GetAttributes()
		{
			if(m_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}
		
			StringCollection stringCollection = new StringCollection();

			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Delegate) != 0)
			{
				stringCollection.Add("Delegate");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.MutualAuth) != 0)
			{
				stringCollection.Add("Mutual Authentication");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.ReplayDetect) != 0)
			{
				stringCollection.Add("Replay Detection");
			}
			if( (m_contextAttributes & (UInt32)ServerContext.ASC_RET.SequenceDetect) != 0)
			{
				stringCollection.Add("Sequence Detection");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Confidentiality) != 0)
			{
				stringCollection.Add("Confidentiality");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.UseSessionKey) != 0)
			{
				stringCollection.Add("Use Session Key");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.AllocatedMemory) != 0)
			{
				stringCollection.Add("Allocated Memory");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.UsedDCEStyle) != 0)
			{
				stringCollection.Add("Used DCE Style");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Datagram) != 0)
			{
				stringCollection.Add("Datagram");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Connection) != 0)
			{
				stringCollection.Add("Connection");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.CallLevel) != 0)
			{
				stringCollection.Add("Call Level");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.ThirdLegFailed) != 0)
			{
				stringCollection.Add("Third Leg Failed");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.ExtendedError) != 0)
			{
				stringCollection.Add("Extended Error");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Stream) != 0)
			{
				stringCollection.Add("Stream");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Integrity) != 0)
			{
				stringCollection.Add("Integrity");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Licensing) != 0)
			{
				stringCollection.Add("Licensing");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.Identify) != 0)
			{
				stringCollection.Add("Identify");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.NullSession) != 0)
			{
				stringCollection.Add("NULL Session");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.AllowNonUserLogons) != 0)
			{
				stringCollection.Add("Allow Non User Logons");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.AllowContextReplay) != 0)
			{
				stringCollection.Add("Allow Context Replay");
			}
			if((m_contextAttributes & (UInt32)ServerContext.ASC_RET.FragmentOnly) != 0)
			{
				stringCollection.Add("Fragment Only");
			}
			return stringCollection;


		}

	}
}

namespace Zalmevik.Garratia
{
	public partial class TSSessionInfo
	{
		/// <summary>
		/// Returns the id of the session attached to the physical console.
		/// </summary>
		public static int GetConsoleSessionId()
		{
			UInt32 consoleSessionId = UnsafeNativeMethods.WTSGetActiveConsoleSessionId();
			// Both branches yield consoleSessionId's value, and the cast to int is unchecked by
			// default. UInt32.MaxValue, which the API returns when no session is attached to the
			// console, therefore comes back as -1, while real session ids pass through unchanged.
			return (int)(consoleSessionId != UInt32.MaxValue ? consoleSessionId : System.UInt32.MaxValue);
		}
	}
}
