/*
 * Checks that a remote passcode is exactly six digits, either throwing on failure or returning a
 * bool.
 */
using System;
using System.Linq;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    public class InvalidOSXRemotePasscodeException : Exception
    {
        public InvalidOSXRemotePasscodeException(string msg)
            :base(msg)
        {
        }
    }

    public static class OSXRemotePasscodeVerifier
    {
        /// <summary>
        /// Returns false for any exception Verify throws, including the null-or-empty case.
        /// </summary>
        public static bool IsValid(string passcode)
        {
            try
            {
                Verify(passcode);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void Verify(string passcode)
        {
            if (string.IsNullOrEmpty(passcode))
            {
                throw new ArgumentNullException("Passcode cannot be null or empty");
            }

            // "123456" passes; "12345" and "12a456" fail. char.IsDigit accepts any Unicode decimal
            // digit, not only ASCII 0-9.
            if (passcode.Length != 6 || !passcode.All(c => char.IsDigit(c)))
            {
                throw new InvalidOSXRemotePasscodeException("Passcode must be six digits in length");
            }
        }
    }
}
