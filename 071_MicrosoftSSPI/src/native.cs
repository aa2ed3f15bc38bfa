using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Microsoft.SSPI
{
	/// <summary>
	/// The secur32 entry points the SSPI wrapper calls.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe class UnsafeNativeMethods
	{
		internal const int SECBUFFER_DATA = 1;
		internal const int SECBUFFER_TOKEN = 2;
		internal const int SECPKG_CRED_ATTR_NAMES = 1;
		internal const int SEC_WINNT_AUTH_IDENTITY_UNICODE = 2;

		[StructLayout(LayoutKind.Sequential)]
		internal struct SecBuffer
		{
			public int cbBuffer;
			public int BufferType;
			public IntPtr pvBuffer;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct SecBufferDesc
		{
			public int ulVersion;
			public int cBuffers;
			public SecBuffer* pBuffers;

			public SecBufferDesc(int count, SecBuffer* buffers)
			{
				ulVersion = 0;
				cBuffers = count;
				pBuffers = buffers;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct SecPkgContext_Sizes
		{
			public int cbMaxToken;
			public int cbMaxSignature;
			public int cbBlockSize;
			public int cbSecurityTrailer;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct SecPkgCredentials_Names
		{
			public IntPtr sUserName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SEC_WINNT_AUTH_IDENTITY
		{
			public string User;
			public int UserLength;
			public string Domain;
			public int DomainLength;
			public string Password;
			public int PasswordLength;
			public int Flags;
		}

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		internal static extern int AcquireCredentialsHandle(string principal, string package, int usage, IntPtr logonId,
			ref SEC_WINNT_AUTH_IDENTITY authData, IntPtr getKeyFn, IntPtr getKeyArgument, _SecHandle* credential, out long expiry);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		internal static extern int AcquireCredentialsHandle(string principal, string package, int usage, IntPtr logonId,
			IntPtr authData, IntPtr getKeyFn, IntPtr getKeyArgument, _SecHandle* credential, out long expiry);

		[DllImport("secur32.dll")]
		internal static extern int FreeCredentialsHandle(_SecHandle* credential);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		internal static extern int QueryCredentialsAttributes(_SecHandle* credential, int attribute, out SecPkgCredentials_Names names);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		internal static extern int InitializeSecurityContext(_SecHandle* credential, _SecHandle* context, string targetName,
			uint contextReq, int reserved1, int targetDataRep, SecBufferDesc* input, int reserved2,
			_SecHandle* newContext, SecBufferDesc* output, out uint contextAttr, out long expiry);

		[DllImport("secur32.dll")]
		internal static extern int AcceptSecurityContext(_SecHandle* credential, _SecHandle* context, SecBufferDesc* input,
			uint contextReq, int targetDataRep, _SecHandle* newContext, SecBufferDesc* output, out uint contextAttr, out long expiry);

		[DllImport("secur32.dll")]
		internal static extern int DeleteSecurityContext(_SecHandle* context);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		internal static extern int QueryContextAttributes(_SecHandle* context, int attribute, void* buffer);

		[DllImport("secur32.dll")]
		internal static extern int FreeContextBuffer(IntPtr buffer);

		[DllImport("secur32.dll")]
		internal static extern int EncryptMessage(_SecHandle* context, uint qop, SecBufferDesc* message, uint sequence);

		[DllImport("secur32.dll")]
		internal static extern int DecryptMessage(_SecHandle* context, SecBufferDesc* message, uint sequence, out uint qop);

		[DllImport("secur32.dll")]
		internal static extern int MakeSignature(_SecHandle* context, uint qop, SecBufferDesc* message, uint sequence);

		[DllImport("secur32.dll")]
		internal static extern int VerifySignature(_SecHandle* context, SecBufferDesc* message, uint sequence, out uint qop);

		[DllImport("secur32.dll")]
		internal static extern int ImpersonateSecurityContext(_SecHandle* context);

		[DllImport("secur32.dll")]
		internal static extern int RevertSecurityContext(_SecHandle* context);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct WKSTA_USER_INFO_1
		{
			[MarshalAs(UnmanagedType.LPWStr)] public string wkui1_username;
			[MarshalAs(UnmanagedType.LPWStr)] public string wkui1_logon_domain;
			[MarshalAs(UnmanagedType.LPWStr)] public string wkui1_oth_domains;
			[MarshalAs(UnmanagedType.LPWStr)] public string wkui1_logon_server;
		}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		internal static extern int NetWkstaUserGetInfo(string reserved, int level, out IntPtr buffer);

		[DllImport("netapi32.dll")]
		internal static extern int NetApiBufferFree(IntPtr buffer);

		[DllImport("secur32.dll")]
		internal static extern int QuerySecurityContextToken(_SecHandle* context, out IntPtr token);
	}
}

namespace Zalmevik.Garratia
{
	/// <summary>
	/// The kernel32/wtsapi32 entry points TSSessionInfo calls.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal static class UnsafeNativeMethods
	{
		[DllImport("kernel32.dll")]
		internal static extern UInt32 WTSGetActiveConsoleSessionId();

		[DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern bool WTSQuerySessionInformation(IntPtr server, int sessionId, int infoClass, out IntPtr buffer, out int bytes);

		[DllImport("wtsapi32.dll")]
		internal static extern void WTSFreeMemory(IntPtr memory);
	}

	public partial class TSSessionInfo
	{
		private const int WTSConnectState = 8;
		private const int WTSClientName = 10;
		private const int WTSClientProductId = 12;
		private const int WTSClientAddress = 14;
		private const int WTSClientProtocolType = 16;
		private const int AF_INET = 2;
		private const int CitrixProductId = 1;

		private static byte[] Query(int sessionId, int infoClass)
		{
			IntPtr buffer;
			int bytes;
			if (!UnsafeNativeMethods.WTSQuerySessionInformation(IntPtr.Zero, sessionId, infoClass, out buffer, out bytes))
			{
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
			}
			try
			{
				byte[] data = new byte[bytes];
				Marshal.Copy(buffer, data, 0, bytes);
				return data;
			}
			finally
			{
				UnsafeNativeMethods.WTSFreeMemory(buffer);
			}
		}

		/// <summary>
		/// The session's WTS_CONNECTSTATE_CLASS value.
		/// </summary>
		public static int GetState(int sessionId)
		{
			return BitConverter.ToInt32(Query(sessionId, WTSConnectState), 0);
		}

		/// <summary>
		/// True when the session's client connects over RDP or ICA rather than the console.
		/// </summary>
		public static bool IsRemote(int sessionId)
		{
			return BitConverter.ToUInt16(Query(sessionId, WTSClientProtocolType), 0) != 0;
		}

		public static bool IsCitrixSession(int sessionId)
		{
			return BitConverter.ToUInt16(Query(sessionId, WTSClientProductId), 0) == CitrixProductId;
		}

		public static string GetClientName(int sessionId)
		{
			return System.Text.Encoding.Unicode.GetString(Query(sessionId, WTSClientName)).TrimEnd('\0');
		}

		/// <summary>
		/// The client's IPv4 address as text; null when the client gives no IPv4 address.
		/// </summary>
		public static string GetClientAddress(int sessionId)
		{
			byte[] data = Query(sessionId, WTSClientAddress);
			// WTS_CLIENT_ADDRESS: DWORD AddressFamily, BYTE Address[20]; IPv4 sits at offset 2.
			if (BitConverter.ToInt32(data, 0) != AF_INET)
			{
				return null;
			}
			return string.Format("{0}.{1}.{2}.{3}", data[6], data[7], data[8], data[9]);
		}
	}
}
