using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Linq.Expressions;
using System.Globalization;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// The common validate class for validating if an object is valid.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Check if the input string is composed by only digits.
        /// </summary>
        /// <param name="input">input string.</param>
        /// <returns>If the input is composed by only digits return true, 
        /// otherwise return false, and returns false if input is empty or null.</returns>
        public static bool IsDigitalInput(string input)
        {
            bool isValid = false;
            if (!String.IsNullOrEmpty(input))
            {
                isValid = true;
                foreach (char c in input)
                {
                    // char.IsDigit accepts any Unicode decimal digit, not only 0-9.
                    if (!char.IsDigit(c))
                    {
                        isValid = false;
                        break;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Check if the input string is an valid IP address.
        /// </summary>
        /// <param name="ip">input string.</param>
        /// <returns>Returns true if the input string is an valid IP address, otherwise return false.</returns>
        public static bool IsValidIpAddress(String ip)
        {
            var regEx = @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
            return System.Text.RegularExpressions.Regex.IsMatch(ip, regEx);
        }

        /// <summary>
        /// Check if the input string is an valid IP subnet in CIDR format.
        /// </summary>
        /// <param name="value">input string.</param>
        /// <returns>Returns true if the input string is an valid IP subnet in CIDR format, otherwise return false.</returns>
        public static bool IsValidIpSubnet(string value)
        {
            var result = false;
            // A null value throws, and exactly one '/' is required.
            string[] addressParts = value.Split('/');

            if (addressParts.Length == 2)
            {
                var ip = addressParts[0];
                if (IsValidIpAddress(ip))
                {
                    int prefixLength;
                    if (Int32.TryParse(addressParts[1], out prefixLength))
                    {
                        if (prefixLength >= 0 && prefixLength <= 32)
                        {
                            string[] ipBits = Array.ConvertAll(ip.Split('.'), x => Convert.ToString(Int32.Parse(x), 2).PadLeft(8, '0') );
                            if (String.Join("", ipBits).EndsWith("".PadLeft(32 - prefixLength, '0')))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Check if the input string is a valid MAC address.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <returns>Returns true if the input string is a valid MAC address, otherwise return false.</returns>
        public static bool IsValidMacAddress(string value)
        {
            bool result = false;
            if (!String.IsNullOrWhiteSpace(value))
            {
                // Each form takes 6 or 8 bytes, for example 00:1A:2B:3C:4D:5E, 00-1A-2B-3C-4D-5E,
                // 001A2B3C4D5E or 001A.2B3C.4D5E. Separators cannot be mixed.
                string byteSepratedWithColon = "^(([0-9a-fA-F]{2}:){5}|([0-9a-fA-F]{2}:){7})[0-9a-fA-F]{2}$";
                string byteSepratedWithDash = "^(([0-9a-fA-F]{2}-){5}|([0-9a-fA-F]{2}-){7})[0-9a-fA-F]{2}$";
                string byteSepratedWithNothing = "^([0-9a-fA-F]{12}|[0-9a-fA-F]{16})$";
                string twoByteSepratedWithDot = @"^(([0-9a-fA-F]{4}\.){2}|([0-9a-fA-F]{4}\.){3})[0-9a-fA-F]{4}$";

                result = System.Text.RegularExpressions.Regex.IsMatch(value, byteSepratedWithColon) ||
                         System.Text.RegularExpressions.Regex.IsMatch(value, byteSepratedWithDash) ||
                         System.Text.RegularExpressions.Regex.IsMatch(value, byteSepratedWithNothing) ||
                         System.Text.RegularExpressions.Regex.IsMatch(value, twoByteSepratedWithDot);
            }
            return result;
        }

        /// <summary>
        /// Check if the input string is a valid MAC address, if not show a message box.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <param name="errorMsg">The error message to be shown if the input string is not valid, 
        /// if leave this parameter as empty or null the method won't show message box.</param>
        /// <returns>Returns true if the input string is a valid MAC address, otherwise return false.</returns>
        public static bool IsValidMacAddress(string value, string errorMsg)
        {
            bool result = IsValidMacAddress(value);
            if (!result && !String.IsNullOrEmpty(errorMsg))
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(errorMsg);
            }
            return result;
        }

        /// <summary>
        /// Check if the input string is a valid MAC address or if is a wild card character, if not show a message box.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <param name="errorMsg">The error message to be shown if the input string is not valid.</param>
        /// <returns>Returns true if the input string is a valid MAC address or is a wild card character, otherwise return false.</returns>
        public static bool IsValidMacAddressOrWildCard(string value, string errorMsg)
        {
            // Only a lone "*" counts as the wildcard. A null value throws.
            bool result = value.Equals("*") || IsValidMacAddress(value);
            if (!result)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(errorMsg);
            }
            return result;
        }

        /// <summary>
        /// Check if the input string is a valid email address, reference for detail email address convirsion rule: 
        /// http://en.wikipedia.org/wiki/Email_address
        /// </summary>
        /// <param name="strIn">The input string.</param>
        /// <returns>Return true if the input string is a valid email address otherwise return false.</returns>
        public static bool IsValidEmailAddress(string strIn)
        {
            if (string.IsNullOrEmpty(strIn))
                return false;

            // Sometimes there are more than 1 '@' in the string.
            // So the index of '@' is NOT usable here.
            string[] strArray = strIn.Trim().Split(new char[] { '@' });
            // Exactly one '@' is required, so a quoted local part that holds '@' is rejected.
            if (strArray.Length != 2)
                return false;

            string localPart = strArray[0];
            IdnMapping idn = new IdnMapping();
            string domain = strArray[1];
            // IdnMapping converts an internationalized domain to its ASCII form. A domain it
            // cannot map throws ArgumentException, and the check fails.
            try
            {
                // Domains are not case sensitive.
                domain = idn.GetAscii(domain);
            }
            catch (ArgumentException)
            {
                return false;
            }

            // A quoted local part is anything between double quotes whose closing quote is not
            // escaped.
            string domainOfString = @"^"".+?(?<!\\)""$";
            // An unquoted local part must start and end with a letter or digit and never hold two
            // dots in a row, so ".john" and "john..doe" fail.
            string localPartOfString = @"^[0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*(?<=[0-9a-z])$";
            string ip4String = @"^\[(\d{1,3}\.){3}\d{1,3}\]$";
            // At least one dot is required, and the last label is 2 to 24 characters long, so
            // user@localhost fails.
            string domainString = @"^([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]$";

            if (System.Text.RegularExpressions.Regex.IsMatch(localPart, domainOfString, System.Text.RegularExpressions.RegexOptions.IgnoreCase) ||
            System.Text.RegularExpressions.Regex.IsMatch(localPart, localPartOfString, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                if ((System.Text.RegularExpressions.Regex.IsMatch(domain, ip4String, System.Text.RegularExpressions.RegexOptions.IgnoreCase)) ||
                                (System.Text.RegularExpressions.Regex.IsMatch(domain, domainString, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check whether the name is a valid Dns host name or Ip v4/v6 address.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsValidDnsHostOrIP(string name)
        {
            // CheckHostName returns Unknown for null or empty input, so those return false.
            switch (Uri.CheckHostName(name))
            {
                case UriHostNameType.IPv4:
                case UriHostNameType.IPv6:
                    return true;

                case UriHostNameType.Unknown:
                    return false;

                // The host is a valid Dns host name per rfc2396 however we perform
                // a more rigorous test below.
                case UriHostNameType.Basic:
                case UriHostNameType.Dns:
                default:
                    return IsValidDnsHost(name);
            }
        }


        /// <summary>
        /// Check whether the host is a valid Dns host name per rfc2396 (Section 3).
        /// </summary>
        /// <param name="host">host name to be checked.</param>
        /// <returns></returns>
        public static bool IsValidDnsHost(string host)
        {
            // Each label is 1 to 63 letters, digits or inner hyphens, and the whole name is at
            // most 255 characters. A trailing dot fails.
            string domainString = @"^(([a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?)\.)*([A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9])?)$";
            return System.Text.RegularExpressions.Regex.IsMatch(host, domainString) && (host.Length <= 255);
        }


        /// <summary>
        /// Check whether the input value is a valid VPN host per some additional path rules.
        /// </summary>
        public static bool IsValidVpnHost(string input)
        {
            // Everything from the first '/' on is treated as a path and ignored. A leading '/'
            // leaves the whole input to be checked, and it fails.
            int index = input.IndexOf('/');
            return Validator.IsValidDnsHostOrIP(index > 0 ? input.Substring(0, index) : input);
        }

    }
}
