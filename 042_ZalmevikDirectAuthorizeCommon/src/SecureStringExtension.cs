using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    public static class SecureStringExtension
    {
        /// <summary>
        /// SecureString to String
        /// </summary>
        /// <param name="secureString">your secure string</param>
        /// <returns></returns>
        public static string ConvertToString(this SecureString secureString)
        {
            IntPtr bstr = IntPtr.Zero;
            try
            {
                // BSTR is a length prefixed UNICODE string
                bstr = Marshal.SecureStringToBSTR(secureString);
                // The BSTR is zeroed before it is freed, so the plaintext copy does not stay in
                // unmanaged memory. The string that is returned is still a managed copy.
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                if (bstr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(bstr);
                }
            }
        }

        /// <summary>
        /// Put contents in SecureString
        /// </summary>
        /// <param name="secureString">your secure string</param>
        /// <param name="str">contents that you want to make secure</param>
        public static void ReadFrom(this SecureString secureString, string str)
        {
            // The SecureString is cleared first, so this replaces the contents instead of
            // appending to them. A null str throws after the clear has already happened.
            secureString.Clear();

            foreach (char ch in str)
            {
                secureString.AppendChar(ch);
            }
        }

        /// <summary>
        /// Convert SecureString to byte[] as byte per Unicode character, no null terminator
        /// </summary>
        /// <param name="secureString">your secure string</param>
        /// <returns>SecureString contents</returns>
        public static byte[] ConvertToByteUnicode(this SecureString secureString)
        {
            using (var marshalBuffer = new SecureStringMarshalBuffer(secureString, true))
            {
                // The buffer holds UTF-16, so each char is 2 bytes. Example: a length of 5 gives
                // 10 bytes.
                var array = new byte[secureString.Length * 2];
                Marshal.Copy(marshalBuffer.Address, array, 0, array.Length);
                return array;
            }
        }

        /// <summary>
        /// Convert SecureString to UTF-8 encoded byte[], no null terminator
        /// </summary>
        /// <param name="secureString">your secure string</param>
        /// <returns>SecureString contents</returns>
        public static byte[] ConvertToByteUtf8(this SecureString secureString)
        {
            byte[] unicodeByteArray = null;
            char[] unicodeCharArray = null;
            try
            {
                unicodeByteArray = secureString.ConvertToByteUnicode();
                unicodeCharArray = Encoding.Unicode.GetChars(unicodeByteArray);
                // just convert .NET string to utf8 encoded byte[], no null terminator
                return Encoding.UTF8.GetBytes(unicodeCharArray);
            }
            finally
            {
                if (unicodeByteArray != null)
                {
                    // Both intermediate buffers hold plaintext and are zeroed whatever happens.
                    // Only the UTF-8 array that is returned stays live.
                    Array.Clear(unicodeByteArray, 0, unicodeByteArray.Length);
                }

                if (unicodeCharArray != null)
                {
                    Array.Clear(unicodeCharArray, 0, unicodeCharArray.Length);
                }
            }
        }

        /// <summary>
        /// Create SecureString contents form a byte[] per encoded character, no null terminator
        /// {Win32 CreateProcessWithLogon}
        /// DWORD      cbPassword;        // Count, in bytes, of the password buffer
        /// LPCWSTR    lpPassword;        // The password
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms682434(v=vs.85).aspx
        /// </summary>
        /// <param name="secureString">your secure string</param>
        /// <param name="address">byte* (in C++)</param>
        /// <param name="addressSize">byte lengh of byte[] as the data container (lpPassword)</param>
        public static void ReadFromMarshalByteUnicode(this SecureString secureString, IntPtr address, int addressSize)
        {
            byte[] byteArray = null;
            try
            {
                // if cbPassword = 0
                if (addressSize != 0)
                {
                    // lpPassowrd cannot use lpPasswordLength/2 because the password contains double byte charactors
                    byteArray = new byte[addressSize];
                    Marshal.Copy(address, byteArray, 0, addressSize);
                    secureString.ReadFromUnicode(byteArray);
                }
                else
                {
                    // A zero byte count gives an empty string and address is never read.
                    secureString.Clear();
                }

            }
            finally
            {
                if (byteArray != null)
                {
                    Array.Clear(byteArray, 0, byteArray.Length);
                }
            }
        }

        /// <summary>
        /// Create SecureString contents form a Unicode encoded byte[], no null terminator
        /// </summary>
        /// <param name="secureString">your secure string</param>
        /// <param name="byteArray">byte[] as the data container</param>
        public static void ReadFromUnicode(this SecureString secureString, byte[] byteArray)
        {
            // The existing contents are cleared before decoding, so a failed decode leaves the
            // SecureString empty.
            secureString.Clear();
            char[] charArray = null;
            try
            {
                charArray = Encoding.Unicode.GetChars(byteArray);
                for (int i = 0; i < charArray.Length; ++i)
                {
                    secureString.AppendChar(charArray[i]);
                }
            }
            finally
            {
                if (charArray != null)
                {
                    Array.Clear(charArray, 0, charArray.Length);
                }
            }
        }

        /// <summary>
        /// Convert UTF-8 encoded byte[] to SecureString, no null terminator
        /// </summary>
        /// <param name="secureString">your secure string</param>
        /// <param name="byteArray">byte[] as the data container</param>
        public static void ReadFromUtf8(this SecureString secureString, byte[] byteArray)
        {
            secureString.Clear();
            char[] charArray = null;

            try
            {
                // just convert UTF-8 encoded buytes to .Net string, SecureString, no null terminator
                charArray = Encoding.UTF8.GetChars(byteArray);
                for (int i = 0; i < charArray.Length; ++i)
                {
                    secureString.AppendChar(charArray[i]);
                }
            }
            finally
            {
                if (charArray != null)
                {
                    Array.Clear(charArray, 0, charArray.Length);
                }
            }
        }

    }
}
