using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zalmevik.Server.Common
{
    public class CommonHelper
    {
        /// <summary>
        /// Only these five characters are escaped, each as a backslash followed by two hex digits.
        /// Every other character, including non-ASCII ones, passes through unchanged.
        /// </summary>
        private static readonly IReadOnlyDictionary<char, string> LdapFilterEscapeMap = new Dictionary<char, string>
        {
            { '*', @"\2A" },
            { '(', @"\28" },
            { ')', @"\29" },
            { '\\', @"\5C" },
            { '\0', @"\00" },
        };

        /// <summary>
        /// A null input returns null rather than an empty string, so callers must handle null
        /// themselves. For example, "a*(b)" becomes "a\2A\28b\29".
        /// </summary>
        public static string EscapeLdapFilterValue(string value)
        {
            return value == null
                ? null
                : string.Join(string.Empty,
                    value.Select(c => LdapFilterEscapeMap.TryGetValue(c, out string escaped) ? escaped : c.ToString()).ToArray());
        }

        /// <summary>
        /// Win32 errors are mapped into the low 16 Bits of the HResult and the high word is set to 0x8007.
        /// The function strips some low-level detail out of a System.Exception so that we can get a better error message.
        /// </summary>
        public static bool HResultToWin32(Exception e, out SafeNativeMethods.NtStatus status)
        {
            // Zero means no code has been found yet. A COMException's code takes precedence, and
            // the UnauthorizedAccessException HResult is consulted only if that is still zero.
            uint errorCode = 0;
            COMException comException = e as COMException;
            if (comException != null)
            {
                errorCode = (uint)comException.ErrorCode;
            }

            UnauthorizedAccessException authzException = e as UnauthorizedAccessException;
            if (errorCode == 0 && authzException != null)
            {
                errorCode = (uint)authzException.HResult;
            }

            // Remove the high word from the returned error code
            if (errorCode != 0 && ((errorCode & 0xffff0000) == 0x80070000))
            {
                // Subtracting equals masking to the low word here, since the high word was just
                // checked. For example, 0x80070005 gives 5.
                errorCode = errorCode - 0x80070000;
                status = (SafeNativeMethods.NtStatus)errorCode;
                return true;
            }

            // This sentinel is returned for anything that is not a Win32-facility HResult, and
            // callers should rely on the false return value rather than on the status.
            status = unchecked((SafeNativeMethods.NtStatus)0x8FFFFFFF);
            return false;
        }

        /// <summary>
        /// Convert string to TimeSpan, return default TimeSpan if failed
        /// </summary>
        /// <param name="timeString"></param>
        /// <param name="defaultTime"></param>
        public static TimeSpan ParseTime(string timeString, TimeSpan defaultTime)
        {
            TimeSpan retVal;

            // Blank input and unparseable input both fall back to the default. For example,
            // "01:30:00" parses to 90 minutes.
            if (string.IsNullOrWhiteSpace(timeString) || !TimeSpan.TryParse(timeString, out retVal))
            {
                return defaultTime;
            }
            else
            {
                return retVal;
            }
        }
    }
}
