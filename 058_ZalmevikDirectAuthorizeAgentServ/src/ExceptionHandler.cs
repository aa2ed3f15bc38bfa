using System;
using System.Runtime.InteropServices;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Tells a lost connection to the domain from other failures.
    /// </summary>
    public static class ExceptionHandler
    {
        // LDAP_SERVER_DOWN, RPC_S_SERVER_UNAVAILABLE, ERROR_NO_LOGON_SERVERS, ERROR_DOMAIN_CONTROLLER_NOT_FOUND
        private const int HRESULT_LDAP_SERVER_DOWN = unchecked((int)0x8007203A);
        private const int HRESULT_RPC_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);
        private const int HRESULT_NO_LOGON_SERVERS = unchecked((int)0x8007051F);
        private const int HRESULT_DOMAIN_CONTROLLER_NOT_FOUND = unchecked((int)0x8007054B);

        /// <summary>
        /// True when the exception, or one it wraps, says the domain cannot be reached.
        /// </summary>
        public static bool IsDisconnectedException(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is DisconnectedException || e is ServerNotOperationalException)
                    return true;
                int hresult = Marshal.GetHRForException(e);
                if (hresult == HRESULT_LDAP_SERVER_DOWN || hresult == HRESULT_RPC_SERVER_UNAVAILABLE ||
                    hresult == HRESULT_NO_LOGON_SERVERS || hresult == HRESULT_DOMAIN_CONTROLLER_NOT_FOUND)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Throws a DisconnectedException for a lost connection; returns for any other failure.
        /// </summary>
        public static void ThrowIfDisconnectedException(Exception ex)
        {
            if (IsDisconnectedException(ex))
                throw new DisconnectedException(ex.Message, ex);
        }
    }
}
