using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.SSPI
{
	/// <summary>
	/// Native SSPI handle (CredHandle / CtxtHandle).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct _SecHandle
	{
		public IntPtr dwLower;
		public IntPtr dwUpper;
	}

	/// <summary>
	/// An SSPI failure; ErrorCode keeps the SECURITY_STATUS.
	/// </summary>
	[Serializable]
	public class SSPIException : Exception
	{
		private int m_errorCode;

		public SSPIException(string message, int errorCode)
			: base(string.Format("{0} (0x{1:X8})", message, errorCode))
		{
			m_errorCode = errorCode;
		}

		public int ErrorCode
		{
			get { return m_errorCode; }
		}
	}

	/// <summary>
	/// Credentials handle acquired from one security package.
	/// </summary>
	public abstract class Credential : IDisposable
	{
		public enum Package
		{
			Negotiate,
			Kerberos,
			Ntlm,
		}

		internal const int SECPKG_CRED_INBOUND = 1;
		internal const int SECPKG_CRED_OUTBOUND = 2;

		internal _SecHandle m_handle;
		private Package m_package;
		private bool m_disposed;

		protected unsafe Credential(Package package, int usage, string domain, string user, string password)
		{
			m_package = package;
			UnsafeNativeMethods.SEC_WINNT_AUTH_IDENTITY identity = new UnsafeNativeMethods.SEC_WINNT_AUTH_IDENTITY();
			bool haveIdentity = user != null;
			if (haveIdentity)
			{
				identity.User = user;
				identity.UserLength = user.Length;
				identity.Domain = domain;
				identity.DomainLength = domain == null ? 0 : domain.Length;
				identity.Password = password;
				identity.PasswordLength = password == null ? 0 : password.Length;
				identity.Flags = UnsafeNativeMethods.SEC_WINNT_AUTH_IDENTITY_UNICODE;
			}
			long expiry;
			_SecHandle handle;
			int error = haveIdentity
				? UnsafeNativeMethods.AcquireCredentialsHandle(null, PackageName(package), usage, IntPtr.Zero, ref identity, IntPtr.Zero, IntPtr.Zero, &handle, out expiry)
				: UnsafeNativeMethods.AcquireCredentialsHandle(null, PackageName(package), usage, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, &handle, out expiry);
			if (error != 0)
			{
				throw new SSPIException("Credential: AcquireCredentialsHandle failed", error);
			}
			m_handle = handle;
		}

		internal static string PackageName(Package package)
		{
			switch (package)
			{
				case Package.Kerberos: return "Kerberos";
				case Package.Ntlm: return "NTLM";
				default: return "Negotiate";
			}
		}

		public Package SecurityPackage
		{
			get { return m_package; }
		}

		/// <summary>
		/// The principal name the credentials belong to (domain\user).
		/// </summary>
		public unsafe string Name
		{
			get
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException(GetType().Name);
				}
				UnsafeNativeMethods.SecPkgCredentials_Names names;
				_SecHandle handle = m_handle;
				int error = UnsafeNativeMethods.QueryCredentialsAttributes(&handle, UnsafeNativeMethods.SECPKG_CRED_ATTR_NAMES, out names);
				if (error != 0)
				{
					throw new SSPIException("Credential::Name: QueryCredentialsAttributes failed", error);
				}
				try
				{
					return Marshal.PtrToStringUni(names.sUserName);
				}
				finally
				{
					UnsafeNativeMethods.FreeContextBuffer(names.sUserName);
				}
			}
		}

		public override string ToString()
		{
			return PackageName(m_package);
		}

		/// <summary>
		/// Sets user and domain of the current logon, as the workstation service knows it. On
		/// failure, throws when throwOnError is set; otherwise leaves both as they were.
		/// </summary>
		public static void GetCurrentUserInfo(bool throwOnError, ref string user, ref string domain)
		{
			IntPtr buffer = IntPtr.Zero;
			try
			{
				int result = UnsafeNativeMethods.NetWkstaUserGetInfo(null, 1, out buffer);
				if (result != 0)
				{
					throw new System.ComponentModel.Win32Exception(result);
				}
				UnsafeNativeMethods.WKSTA_USER_INFO_1 info = (UnsafeNativeMethods.WKSTA_USER_INFO_1)Marshal.PtrToStructure(buffer, typeof(UnsafeNativeMethods.WKSTA_USER_INFO_1));
				user = info.wkui1_username;
				domain = info.wkui1_logon_domain;
			}
			catch (Exception)
			{
				if (throwOnError)
				{
					throw;
				}
			}
			finally
			{
				if (buffer != IntPtr.Zero)
				{
					UnsafeNativeMethods.NetApiBufferFree(buffer);
				}
			}
		}

		public unsafe void Dispose()
		{
			if (!m_disposed)
			{
				m_disposed = true;
				_SecHandle handle = m_handle;
				UnsafeNativeMethods.FreeCredentialsHandle(&handle);
			}
			GC.SuppressFinalize(this);
		}
	}

	public class ClientCredential : Credential
	{
		public ClientCredential(Package package)
			: base(package, SECPKG_CRED_OUTBOUND, null, null, null)
		{
		}

		public ClientCredential(Package package, string domain, string user, string password)
			: base(package, SECPKG_CRED_OUTBOUND, domain, user, password)
		{
		}
	}

	public class ServerCredential : Credential
	{
		public ServerCredential(Package package)
			: base(package, SECPKG_CRED_INBOUND, null, null, null)
		{
		}
	}

	public abstract partial class Context
	{
		private const int SECPKG_ATTR_SIZES = 0;
		private const int SECPKG_ATTR_NAMES = 1;
		private const int SECPKG_ATTR_PACKAGE_INFO = 10;
		private const uint KERB_WRAP_NO_ENCRYPT = 0x80000001;

		~Context()
		{
			Dispose(false);
		}

		protected unsafe void DeleteHandle()
		{
			if (m_contextHandle != null)
			{
				UnsafeNativeMethods.DeleteSecurityContext(m_contextHandle);
				Marshal.FreeHGlobal((IntPtr)m_contextHandle);
				m_contextHandle = null;
			}
		}

		protected unsafe _SecHandle* AllocateHandle()
		{
			_SecHandle* handle = (_SecHandle*)Marshal.AllocHGlobal(sizeof(_SecHandle));
			handle->dwLower = IntPtr.Zero;
			handle->dwUpper = IntPtr.Zero;
			return handle;
		}

		protected unsafe string GetName()
		{
			IntPtr name;
			int error = UnsafeNativeMethods.QueryContextAttributes(m_contextHandle, SECPKG_ATTR_NAMES, &name);
			if (error != 0)
			{
				throw new SSPIException("Context::Name: QueryContextAttributes failed", error);
			}
			try
			{
				return Marshal.PtrToStringUni(name);
			}
			finally
			{
				UnsafeNativeMethods.FreeContextBuffer(name);
			}
		}

		protected Credential.Package GetPackage()
		{
			return m_credential.SecurityPackage;
		}

		/// <summary>
		/// Runs one negotiation step and keeps the output token and the continue flag.
		/// </summary>
		protected unsafe void Step(byte[] input, bool server, string target, uint requested)
		{
			const int SEC_I_CONTINUE_NEEDED = 0x00090312;
			const uint ISC_REQ_ALLOCATE_MEMORY = 0x00000100;
			byte[] empty = new byte[0];
			fixed (byte* inBytes = input ?? empty)
			{
				UnsafeNativeMethods.SecBuffer inBuffer = new UnsafeNativeMethods.SecBuffer();
				inBuffer.cbBuffer = input == null ? 0 : input.Length;
				inBuffer.BufferType = UnsafeNativeMethods.SECBUFFER_TOKEN;
				inBuffer.pvBuffer = (IntPtr)inBytes;
				UnsafeNativeMethods.SecBufferDesc inDesc = new UnsafeNativeMethods.SecBufferDesc(1, &inBuffer);

				UnsafeNativeMethods.SecBuffer outBuffer = new UnsafeNativeMethods.SecBuffer();
				outBuffer.BufferType = UnsafeNativeMethods.SECBUFFER_TOKEN;
				UnsafeNativeMethods.SecBufferDesc outDesc = new UnsafeNativeMethods.SecBufferDesc(1, &outBuffer);

				bool first = m_contextHandle == null;
				if (first)
				{
					m_contextHandle = AllocateHandle();
				}
				_SecHandle credHandle = m_credential.m_handle;
				uint attributes;
				long expiry;
				int error = server
					? UnsafeNativeMethods.AcceptSecurityContext(&credHandle, first ? null : m_contextHandle, &inDesc,
						requested | ISC_REQ_ALLOCATE_MEMORY, 0, m_contextHandle, &outDesc, out attributes, out expiry)
					: UnsafeNativeMethods.InitializeSecurityContext(&credHandle, first ? null : m_contextHandle, target,
						requested | ISC_REQ_ALLOCATE_MEMORY, 0, 0, input == null ? null : &inDesc, 0, m_contextHandle, &outDesc, out attributes, out expiry);
				if (error != 0 && error != SEC_I_CONTINUE_NEEDED)
				{
					throw new SSPIException(server ? "ServerContext: AcceptSecurityContext failed" : "ClientContext: InitializeSecurityContext failed", error);
				}
				m_contextAttributes = attributes;
				m_continueProcessing = error == SEC_I_CONTINUE_NEEDED;
				m_token = null;
				if (outBuffer.cbBuffer > 0)
				{
					m_token = new byte[outBuffer.cbBuffer];
					Marshal.Copy(outBuffer.pvBuffer, m_token, 0, outBuffer.cbBuffer);
					UnsafeNativeMethods.FreeContextBuffer(outBuffer.pvBuffer);
				}
			}
		}

		/// <summary>
		/// Signs (signOnly) or seals a message. The result holds the trailer length, the trailer,
		/// then the message.
		/// </summary>
		public unsafe byte[] EncryptMessage(byte[] message, bool signOnly)
		{
			UnsafeNativeMethods.SecPkgContext_Sizes sizes;
			int error = UnsafeNativeMethods.QueryContextAttributes(m_contextHandle, SECPKG_ATTR_SIZES, &sizes);
			if (error != 0)
			{
				throw new SSPIException("Context::EncryptMessage: QueryContextAttributes failed", error);
			}
			int trailerSize = signOnly ? sizes.cbMaxSignature : sizes.cbSecurityTrailer;
			byte[] trailer = new byte[trailerSize];
			byte[] data = (byte[])message.Clone();
			fixed (byte* pTrailer = trailer, pData = data)
			{
				UnsafeNativeMethods.SecBuffer* buffers = stackalloc UnsafeNativeMethods.SecBuffer[2];
				buffers[0].cbBuffer = trailerSize;
				buffers[0].BufferType = UnsafeNativeMethods.SECBUFFER_TOKEN;
				buffers[0].pvBuffer = (IntPtr)pTrailer;
				buffers[1].cbBuffer = data.Length;
				buffers[1].BufferType = UnsafeNativeMethods.SECBUFFER_DATA;
				buffers[1].pvBuffer = (IntPtr)pData;
				UnsafeNativeMethods.SecBufferDesc desc = new UnsafeNativeMethods.SecBufferDesc(2, buffers);
				error = signOnly
					? UnsafeNativeMethods.MakeSignature(m_contextHandle, 0, &desc, 0)
					: UnsafeNativeMethods.EncryptMessage(m_contextHandle, 0, &desc, 0);
				if (error != 0)
				{
					throw new SSPIException("Context::EncryptMessage failed", error);
				}
				trailerSize = buffers[0].cbBuffer;
			}
			byte[] result = new byte[4 + trailerSize + data.Length];
			BitConverter.GetBytes(trailerSize).CopyTo(result, 0);
			Buffer.BlockCopy(trailer, 0, result, 4, trailerSize);
			Buffer.BlockCopy(data, 0, result, 4 + trailerSize, data.Length);
			return result;
		}

		/// <summary>
		/// Reverses EncryptMessage: checks the signature, or unseals when isSealed is set.
		/// </summary>
		public unsafe byte[] DecryptMessage(byte[] message, bool isSealed)
		{
			int trailerSize = BitConverter.ToInt32(message, 0);
			byte[] trailer = new byte[trailerSize];
			byte[] data = new byte[message.Length - 4 - trailerSize];
			Buffer.BlockCopy(message, 4, trailer, 0, trailerSize);
			Buffer.BlockCopy(message, 4 + trailerSize, data, 0, data.Length);
			fixed (byte* pTrailer = trailer, pData = data)
			{
				UnsafeNativeMethods.SecBuffer* buffers = stackalloc UnsafeNativeMethods.SecBuffer[2];
				buffers[0].cbBuffer = trailerSize;
				buffers[0].BufferType = UnsafeNativeMethods.SECBUFFER_TOKEN;
				buffers[0].pvBuffer = (IntPtr)pTrailer;
				buffers[1].cbBuffer = data.Length;
				buffers[1].BufferType = UnsafeNativeMethods.SECBUFFER_DATA;
				buffers[1].pvBuffer = (IntPtr)pData;
				UnsafeNativeMethods.SecBufferDesc desc = new UnsafeNativeMethods.SecBufferDesc(2, buffers);
				uint qop;
				int error = isSealed
					? UnsafeNativeMethods.DecryptMessage(m_contextHandle, &desc, 0, out qop)
					: UnsafeNativeMethods.VerifySignature(m_contextHandle, &desc, 0, out qop);
				if (error != 0)
				{
					throw new SSPIException("Context::DecryptMessage failed", error);
				}
			}
			return data;
		}
	}

	public partial class ClientContext
	{
		private const uint ISC_REQ_DELEGATE = 0x00000001;
		private const uint ISC_REQ_MUTUAL_AUTH = 0x00000002;
		private const uint ISC_REQ_REPLAY_DETECT = 0x00000004;
		private const uint ISC_REQ_SEQUENCE_DETECT = 0x00000008;
		private const uint ISC_REQ_CONFIDENTIALITY = 0x00000010;
		private const uint ISC_REQ_INTEGRITY = 0x00010000;
		private const uint ISC_REQ_IDENTIFY = 0x00020000;

		private uint m_requested;

		/// <summary>
		/// Starts the negotiation with the server principal; Token then holds the first token.
		/// </summary>
		public ClientContext(ClientCredential credential, string serverPrincipalName, ContextAttributeFlags flags)
		{
			m_credential = credential;
			m_serverPrincipalName = serverPrincipalName;
			m_requested = ISC_REQ_CONFIDENTIALITY | ISC_REQ_INTEGRITY | ISC_REQ_SEQUENCE_DETECT;
			if ((flags & ContextAttributeFlags.Delegate) != 0) m_requested |= ISC_REQ_DELEGATE;
			if ((flags & ContextAttributeFlags.Identify) != 0) m_requested |= ISC_REQ_IDENTIFY;
			if ((flags & ContextAttributeFlags.MutualAuth) != 0) m_requested |= ISC_REQ_MUTUAL_AUTH;
			if ((flags & ContextAttributeFlags.ReplayDetect) != 0) m_requested |= ISC_REQ_REPLAY_DETECT;
			Step(null, false, m_serverPrincipalName, m_requested);
		}

		/// <summary>
		/// Feeds the server's token into the negotiation.
		/// </summary>
		public void Initialize(byte[] token)
		{
			Step(token, false, m_serverPrincipalName, m_requested);
		}
	}

	public partial class ServerContext
	{
		private const uint ASC_REQ_MUTUAL_AUTH = 0x00000002;
		private const uint ASC_REQ_REPLAY_DETECT = 0x00000004;
		private const uint ASC_REQ_SEQUENCE_DETECT = 0x00000008;
		private const uint ASC_REQ_CONFIDENTIALITY = 0x00000010;
		private const uint ASC_REQ_INTEGRITY = 0x00020000;
		private const uint Requested = ASC_REQ_MUTUAL_AUTH | ASC_REQ_REPLAY_DETECT | ASC_REQ_SEQUENCE_DETECT | ASC_REQ_CONFIDENTIALITY | ASC_REQ_INTEGRITY;

		/// <summary>
		/// Accepts the client's first token; Token then holds the answer.
		/// </summary>
		public ServerContext(ServerCredential credential, byte[] token)
		{
			m_credential = credential;
			Step(token, true, null, Requested);
		}

		public void Accept(byte[] token)
		{
			Step(token, true, null, Requested);
		}

		protected unsafe void* GetClientToken()
		{
			IntPtr token;
			int error = UnsafeNativeMethods.QuerySecurityContextToken(m_contextHandle, out token);
			if (error != 0)
			{
				throw new SSPIException("ServerContext::ClientSecurityToken: QuerySecurityContextToken failed", error);
			}
			return token.ToPointer();
		}
	}
}
