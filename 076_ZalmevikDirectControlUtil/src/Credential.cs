/*
 * Reads the current workstation user's name and logon domain from the Windows network API.
 * NetWkstaUserGetInfo at level 1 allocates a native buffer, which is marshaled into
 * WKSTA_USER_INFO_1 and copied into the caller's ref strings. The buffer is then released with
 * NetApiBufferFree. The second overload wraps the first and can swallow its exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectControl.Util
{
    public class Credential
    {
        public Credential()
        {
        }

        #region get node default type /zone name

        // WKSTA_USER_INFO_1 structure.


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WKSTA_USER_INFO_1
        {
            /// <summary>
            /// Sequential layout reads these four pointers straight from the level-1 buffer, so
            /// their order must not change.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wkui1_username;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wkui1_logon_domain;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wkui1_oth_domains;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wkui1_logon_server;
        }

        /// <summary>
        /// NetWkstaUserGetInfo is part of NetApi32.dll.
        /// Pass in null and 1 to get a WKSTA_USER_INFO_1 struct that has the current values.
        /// </summary>
        [DllImport("netapi32.dll", SetLastError = true)]
        private static extern int NetWkstaUserGetInfo(
        string reserved, int level, out IntPtr lpBuffer);

        /// <summary>
        /// NetApiBufferFree is part of NetApi32.
        /// </summary>
        [DllImport("Netapi32.dll")]
        private static extern uint NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// GetCurrentUserInfo
        /// </summary>
        public static void GetCurrentUserInfo(ref string strUser, ref string strDomain)
        {
            WKSTA_USER_INFO_1 info = new WKSTA_USER_INFO_1();
            IntPtr pBuf = IntPtr.Zero;
            try
            {
                int nResult = Credential.NetWkstaUserGetInfo(null, 1, out pBuf);
                // Zero means success; a null buffer on success leaves both ref values untouched. A
                // positive Win32 code becomes an HRESULT by OR'ing its low 16 bits into
                // 0x80070000, so 5 gives 0x80070005; a negative code is passed through as is.
                if (nResult == 0)
                {
                    if (pBuf != IntPtr.Zero)
                    {
                        // The strings are copied into managed memory here, so they stay valid
                        // after the buffer is freed below.
                        info = (WKSTA_USER_INFO_1)Marshal.PtrToStructure(
                        pBuf, typeof(WKSTA_USER_INFO_1));
                        strUser = info.wkui1_username;
                        strDomain = info.wkui1_logon_domain;
                    }
                }
                else
                    Marshal.ThrowExceptionForHR(nResult > 0 ? unchecked((int)(0x80070000u | ((uint)nResult & 0xFFFFu))) : nResult);
            }
            finally
            {
                // Freeing in finally releases the buffer even when marshaling throws.
                if (pBuf != IntPtr.Zero)
                {
                    Credential.NetApiBufferFree(pBuf);
                    pBuf = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// GetCurrentUserInfo; with throwOnError false a failure leaves both values unchanged.
        /// </summary>
        public static void GetCurrentUserInfo(bool throwOnError, ref string strUser, ref string strDomain)
        {
            try
            {
                GetCurrentUserInfo(ref strUser, ref strDomain);
            }
            catch (Exception)
            {
                // Any exception type is caught here, not only the one raised for a failed API
                // call.
                if (throwOnError)
                {
                    throw;
                }
            }
        }

        #endregion
    }
}
