/*
 * Converts an exception into an IISHelper.COMError value, and succeeds only for a COMException
 * whose ErrorCode has 0x8004 in its upper 16 bits.
 */
namespace Zalmevik.Server.ManagedClients
{
    #region ---------- Using ----------
    using System;
    using System.Runtime.InteropServices;
    #endregion
    public class IISHelper 
    {
        #region ---------- Public Types ----------
        public enum COMError : uint
        {
            ClassNotRegistered = 0x0154  // REGDB_E_CLASSNOTREG
            , UnknownError  = 0x8FFFFFFF
        }

        #endregion
        public static bool GetComErrorCode(Exception e, out COMError status)
        {
            uint comErrorCode = 0;
            COMException comEx = e as COMException;
            if (comEx != null)
            {
                comErrorCode = (uint)comEx.ErrorCode;
            }

            // Example: ErrorCode 0x80040154 masks to 0x80040000, so code is 0x0154, which is
            // ClassNotRegistered. Any other 0x8004xxxx code also returns true, possibly as an enum
            // value that has no name.
            if (comErrorCode != 0
                && (comErrorCode & 0xFFFF0000) == 0x80040000)
            {
                uint code = comErrorCode - 0x80040000;
                status = (COMError)code;
                return true;
            }
            else
            {
                status = COMError.UnknownError;
            }
            return false;
        }
    }
}
