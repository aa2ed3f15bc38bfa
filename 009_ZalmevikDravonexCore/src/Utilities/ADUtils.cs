using System;
using Zalmevik.Dravonex.Core.Utilities;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public class ADUtils
    {
        /// <summary>
        /// Build domain name from dn
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        public static string DomainFromDN(string dn)
        {
            // Splitting on "DC=" leaves everything before the first DC component in bits[0], which
            // is skipped. For "CN=a,DC=Ex,DC=com" this gives "Ex," and "com", so the result is
            // "ex.com".
            string[] bits = Regex.Split(dn, "DC=", RegexOptions.IgnoreCase);
            string dnStr = "";
            for (int i = 1; i < bits.Length; i++)
            {
                // The comma that separates one DC component from the next becomes the dot between
                // domain labels.
                dnStr += bits[i].Replace(",", ".");
            }

            // The result is lower-cased, so the casing of the DN does not carry into the domain
            // name.
            return dnStr.ToLower();
        }

        /// <summary>
        /// Find the parent DN for a given DN
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        public static string GetParentDN(string dn)
        {
            // Stays null when the DN has no unescaped separator, so a single-RDN DN has no parent.
            string rval = null;
            var quoted = false;
            for (var i = 0; i < dn.Length; i++)
            {
                // Search for comma and return remainder of string unless comma is escaped
                if (!quoted &&
                    (dn[i] == ',' || dn[i] == ';'))
                {
                    // A separator at the very end yields an empty string rather than null.
                    rval = dn.Length > i + 1 ? dn.Substring(i + 1) : string.Empty;
                    break;
                }
                switch (dn[i])
                {
                    case '\\':
                        // Skips the character after a backslash, so an escaped comma or semicolon
                        // is not taken as a separator.
                        i++;
                        break;
                    case '"':
                        // Separators inside double quotes belong to the value and are ignored.
                        quoted = !quoted;
                        break;
                }
            }
            return rval;
        }

        public static string CategoryForFilter(string category)
        {
            if (category == "person")
            {
                // "person" maps to objectClass=user instead of objectCategory. The returned filter
                // is left open with no closing parenthesis, so the caller must append the rest and
                // close it.
                return "(&(objectClass=user)";
            }
            else
            {
                // The category is inserted without escaping.
                return string.Format("(&(objectCategory={0})", category);
            }
        }

        public static string EscapeValueForFilter(string attrName, object value)
        {
            // A null value produces an empty filter fragment, not "(null)".
            if (value == null)
                return string.Empty;

            var strValue = value.ToString();

            // Only objectGuid values that parse as a GUID are sent as escaped binary; any other
            // value is escaped as a plain literal.
            if (attrName != null && attrName.Equals("objectGuid", StringComparison.InvariantCultureIgnoreCase))
            {
                Guid guid;
                if (Guid.TryParse(strValue, out guid))
                {
                    return ConvertGuidToOctextString(guid);
                }

                return EscapeSearchFilterLiteral(value.ToString());
            }

            return EscapeSearchFilterLiteral(value.ToString());
        }

        /// <summary>
        /// Converts a guid string, e.g. "642fc612-cb4c-4335-92d2-a82ca6f4c8cd", into OCTEXT representation used by AD for DN
        /// </summary>
        /// <param name="guidString"></param>
        /// <returns></returns>
        public static string ConvertGuidToOctextString(string guidString)
        {
            return ConvertGuidToOctextString(new Guid(guidString));
        }

        /// <summary>
        /// Converts a Guid object into OCTEXT representation used by AD for DN
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static string ConvertGuidToOctextString(Guid guid)
        {
            // ToByteArray uses the GUID's mixed-endian byte layout, with the first three fields
            // little-endian, which is the layout of the stored binary attribute. The result is 16
            // "\xx" pairs, 48 characters in all.
            byte[] byteGuid = guid.ToByteArray();
            string queryGuid = "";
            foreach (byte b in byteGuid)
            {
                queryGuid = queryGuid + "\\" + b.ToString("x2");
            }
            return queryGuid;
        }

        /// <summary>
        /// Converts a SID string, e.g. "S-1-5-21-3305838211-3999806920-2115430074-26937", into OCTEXT representation used by AD for DN
        /// </summary>
        /// <param name="objectSid"></param>
        /// <returns></returns>
        public static string ConvertSidToOctextString(string objectSid)
        {
            // Throws if the string is not valid SID syntax.
            SecurityIdentifier sid = new SecurityIdentifier(objectSid);
            var byteSid = new byte[sid.BinaryLength];
            // Every byte of the binary SID is hex-escaped, so the result can be matched directly
            // in a search filter.
            sid.GetBinaryForm(byteSid, 0);
            string querySid = "";
            foreach (byte b in byteSid)
            {
                querySid = querySid + "\\" + b.ToString("x2");
            }
            return querySid;
        }

        // RFC 4515 escaping is done on a per-literal basis
        /// <summary>
        /// Escapes a string literal per RFC 4515
        /// </summary>
        /// <param name="literal"></param>
        /// <returns></returns>
        public static string EscapeSearchFilterLiteral(string literal)
        {
            StringBuilder escaped = new StringBuilder();
            string filter = literal;
            // The input is escaped per literal, so a whole filter must never be passed here or its
            // parentheses would be escaped too.
            for (int i = 0; i < filter.Length; i++)
            {
                char currentChar = filter[i];

                switch (currentChar)
                {
                    case '*'://WildcardChar, %2a
                        escaped.Append(@"\2a");
                        break;
                    case '('://OpenParenChar,%28
                        escaped.Append(@"\28");
                        break;
                    case ')'://CloseParenChar,%29
                        escaped.Append(@"\29");
                        break;
                    case '\\'://BackslashChar,%5c
                        escaped.Append(@"\5c");
                        break;
                    case '\0'://NullChar,%00
                        escaped.Append(@"\00");
                        break;
                    // Forward slash is escaped in addition to the RFC 4515 set.
                    case '/'://ForwardSlashChar,%2f
                        escaped.Append(@"\2f");
                        break;
                    default:
                        escaped.Append(currentChar);
                        break;
                }
            }

            return escaped.ToString();
        }
    }
}
