/*
 * Managed wrapper around CPSNative.dll for checking credentials and changing passwords over RPC.
 * Delegates are turned into native function pointers through FunctionPtr, which keeps the delegate
 * referenced next to its pointer. A static logging callback is registered with the native side
 * whenever an instance is built, so native messages land in this class's log4net logger through
 * Log. The two public RPC methods pass their strings as UTF-16 and log the server, users and raw
 * result but not the password arguments. They then map the raw code, which is either a Win32 error
 * or an NTSTATUS value, onto SafeNativeMethods.NtStatus.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using log4net;
using Zalmevik.Dravonex.Core.WindowsApi;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;


namespace Zalmevik.Server
{
    public class CPSNativeCode
    {
        public CPSNativeCode()
        {
            SetupLogger();
        }
        private static ILog m_logger = LogManager.GetLogger("CPSNativeCode");

        /// <summary>
        /// Holds both small Win32 error numbers and 0xC... NTSTATUS values, because the native
        /// calls can return either kind in the same uint.
        /// </summary>
        private enum RPCErrorCode : uint
        {
            Success = 0,
            RPCServerUnavailable = 1722, // 0x000006BA
            AccessDenied = 5,
            InvalidPassword = 0x00000056,
            AccountDisabled = 1331,
            SecurityPackageError = 1825,

            // pre-defined errors
            WrongCredential = 0xC000006A,
            PolicyViolation = 0xC000006C,   // STATUS_PASSWORD_RESTRICTION
            UserCannotChangePassword = 0xC0000022
        }

        /// <summary>
        /// Numeric levels the native logger passes as the int argument of the LogMessage callback.
        /// </summary>
        private enum LogLevel
        {
            Debug = 0,
            Info = 1,
            Warn = 2,
            Error = 3
        }

        /// <summary>
        /// Delegate types meet the class, ICloneable and ISerializable constraint, and the cast
        /// through object lets a generic T reach GetFunctionPointerForDelegate.
        /// </summary>
        class FunctionPtr<T> : IDisposable where T : class, ICloneable, ISerializable
        {
            public IntPtr Handle;
            /// <summary>
            /// Keeps the delegate referenced for as long as the wrapper holds it, because the
            /// native side only gets Handle.
            /// </summary>
            T m_delegate;
            public FunctionPtr(T data)
            {
                this.m_delegate = data;
                this.Handle = Marshal.GetFunctionPointerForDelegate((Delegate)(object)data);
            }

            /// <summary>
            /// Drops both references; after this the delegate is no longer held by the wrapper, so
            /// native code must not call the pointer any more.
            /// </summary>
            void IDisposable.Dispose()
            {
                this.m_delegate = null;
                this.Handle = IntPtr.Zero;
            }
        }

        class NativeCode
		{
			/// <summary>
			/// Matches the native callback signatures; the message arrives as a wide string pointer
			/// and is marshalled into a managed string.
			/// </summary>
			public delegate void LogMessage(int level, [MarshalAs(UnmanagedType.LPWStr), In] string message);
			public delegate bool StartPasswordChange();

            [DllImport("CPSNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern uint RPCValidateCredentialTCP(string server, string user, string password);

            [DllImport("CPSNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern uint RPCUserChangePasswordTCP(
                IntPtr startPasswordChangeCallBack, string server, string runAsUser, string runAsPassword, string user, string oldPassword, string newPassword);

            [DllImport("CPSNative.dll", SetLastError = false, CharSet = CharSet.Unicode)]
            public static extern uint SetupLoggerCallBack(IntPtr loggerCallBack);
		}

        /// <summary>
        /// Static, so this delegate stays referenced for the life of the process while native code
        /// keeps its pointer.
        /// </summary>
        private static FunctionPtr<NativeCode.LogMessage> LogMessagePtr = new FunctionPtr<NativeCode.LogMessage>(new NativeCode.LogMessage(CPSNativeCode.Log));
		/// <summary>
		/// Casts the native level directly; for example 2 becomes Warn, while 7 goes to the default
		/// branch and logs only the message, at debug.
		/// </summary>
		public static void Log(int level, string message)
        {
            switch ((LogLevel)level)
            {
                case LogLevel.Debug:
                    m_logger.Debug(message);
                    break;
                case LogLevel.Info:
                    m_logger.Info(message);
                    break;
                case LogLevel.Warn:
                    m_logger.Warn(message);
                    break;
                case LogLevel.Error:
                    m_logger.Error(message);
                    break;
                default:
                    m_logger.DebugFormat("Unknown log level: {0}", message);
                    break;
            }
        }

        /// <summary>
        /// Runs from every constructor, so each new instance registers the same static pointer
        /// again.
        /// </summary>
        private static void SetupLogger()
        {
            NativeCode.SetupLoggerCallBack(LogMessagePtr.Handle);
        }

        public SafeNativeMethods.NtStatus RPCUserChangePasswordTCP(Func<bool> startPasswordChange, string server, string runAsUser, string runAsPassword,
                    string user, string oldPassword, string newPassword)
        {
            // The callback pointer is valid only while this using block runs; it is disposed once
            // the native call returns.
            using (FunctionPtr<NativeCode.StartPasswordChange> startPasswordChangePtr = new FunctionPtr<NativeCode.StartPasswordChange>(new NativeCode.StartPasswordChange(startPasswordChange)))
            {
                // user change password
                uint result = NativeCode.RPCUserChangePasswordTCP(
                    startPasswordChangePtr.Handle, server, runAsUser, runAsPassword, user, oldPassword, newPassword);
                m_logger.DebugFormat("server: {0}, runAsUser: {1}, user: {2}, RPCUserChangePasswordTCP = {3}", server, runAsUser, user, result);
                // For example 0xC000006C maps to PasswordRestriction, 1825 and 0x56 map to
                // WrongPassword, and any unlisted code maps to Unsuccessful.
                RPCErrorCode cpsResult = (RPCErrorCode)result;
                switch (cpsResult)
                {
                    case RPCErrorCode.Success:
                        return SafeNativeMethods.NtStatus.OK;
                    case RPCErrorCode.AccountDisabled:
                        return SafeNativeMethods.NtStatus.AccountDisabled;
                    case RPCErrorCode.InvalidPassword:
                    case RPCErrorCode.SecurityPackageError:
                    case RPCErrorCode.WrongCredential:
                        return SafeNativeMethods.NtStatus.WrongPassword;
                    case RPCErrorCode.AccessDenied:
                        return SafeNativeMethods.NtStatus.AccessDenied;
                    case RPCErrorCode.RPCServerUnavailable:
                        return SafeNativeMethods.NtStatus.RpcServerUnavailable;
                    case RPCErrorCode.PolicyViolation:
                        return SafeNativeMethods.NtStatus.PasswordRestriction;
                    case RPCErrorCode.UserCannotChangePassword:
                        return SafeNativeMethods.NtStatus.AccountRestriction;
                    default:
                        return SafeNativeMethods.NtStatus.Unsuccessful;
                }
            }
        }

        /// <summary>
        /// Maps fewer codes than the password change does: WrongCredential, AccessDenied,
        /// PolicyViolation and UserCannotChangePassword all end up as Unsuccessful here.
        /// </summary>
        public SafeNativeMethods.NtStatus RPCValidateCredentialTCP(string server, string user, string password)
        {
            uint result = NativeCode.RPCValidateCredentialTCP(server, user, password);
            m_logger.DebugFormat("server: {0}, user: {1}, RPCValidateCredentialTCP = {2}", server, user, result);
            RPCErrorCode cpsResult = (RPCErrorCode)result;
            switch (cpsResult)
            {
                case RPCErrorCode.Success:
                    return SafeNativeMethods.NtStatus.OK;
                case RPCErrorCode.AccountDisabled:
                    return SafeNativeMethods.NtStatus.AccountDisabled;
                case RPCErrorCode.InvalidPassword:
                case RPCErrorCode.SecurityPackageError:
                    return SafeNativeMethods.NtStatus.WrongPassword;
                case RPCErrorCode.RPCServerUnavailable:
                    return SafeNativeMethods.NtStatus.RpcServerUnavailable;
                default:
                    return SafeNativeMethods.NtStatus.Unsuccessful;
            }
        }
    }
}
