using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Turns account names from one format to another (secur32 TranslateName) and SIDs into
    /// account names.
    /// </summary>
    public static class NameFormats
    {
        /// <summary>
        /// The EXTENDED_NAME_FORMAT values, under the names the callers use.
        /// </summary>
        public enum ExtendedNameFormat
        {
            NameUnknown = 0,
            NameFullyQualifiedDN = 1,
            NameSamCompatible = 2,
            NameDisplay = 3,
            NameUniqueId = 6,
            NameCanonical = 7,
            NameUserPrincipal = 8,
            NameCanonicalEx = 9,
            NameServicePrincipal = 10,
            NameDnsDomain = 12,
            NameFQDN = NameFullyQualifiedDN,
            FullyQualifiedDN = NameFullyQualifiedDN,
            DistinguishedName = NameFullyQualifiedDN,
            Nt4AccountName = NameSamCompatible,
            NT4 = NameSamCompatible,
            NTAccount = NameSamCompatible,
            NameUserPrincipalName = NameUserPrincipal,
            UserPrincipalName = NameUserPrincipal,
            UserPrincipal = NameUserPrincipal,
        }

        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TranslateName(string accountName, ExtendedNameFormat accountNameFormat,
            ExtendedNameFormat desiredNameFormat, StringBuilder translatedName, ref uint size);

        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// The name in the desired format; Win32Exception when the name cannot be translated.
        /// </summary>
        public static string TranslateName(string name, ExtendedNameFormat from, ExtendedNameFormat to)
        {
            uint size = 256;
            StringBuilder result = new StringBuilder((int)size);
            if (!TranslateName(name, from, to, result, ref size))
            {
                int error = Marshal.GetLastWin32Error();
                if (error != ERROR_INSUFFICIENT_BUFFER)
                {
                    throw new Win32Exception(error);
                }
                result = new StringBuilder((int)size);
                if (!TranslateName(name, from, to, result, ref size))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// DOMAIN\name of the account; IdentityNotMappedException when no account has the SID.
        /// </summary>
        public static string GetAccountName(SecurityIdentifier sid)
        {
            return ((NTAccount)sid.Translate(typeof(NTAccount))).Value;
        }

        /// <summary>
        /// BUILTIN\name for a SID of the built-in domain (S-1-5-32-...), null for any other SID
        /// or when it cannot be translated.
        /// </summary>
        public static string TryGetBuiltinGroupAccountName(SecurityIdentifier sid)
        {
            if (sid == null || !sid.Value.StartsWith("S-1-5-32-", StringComparison.Ordinal))
            {
                return null;
            }
            try
            {
                return GetAccountName(sid);
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                return null;
            }
        }
    }

    /// <summary>
    /// Opens DirectoryEntry objects with or without explicit credentials.
    /// </summary>
    public static class DirectoryEntryHelper
    {
        /// <summary>
        /// A DirectoryEntry for the path; a null user name binds as the caller.
        /// </summary>
        public static System.DirectoryServices.DirectoryEntry GetDirectoryEntry(string path, string userName, string password, System.DirectoryServices.AuthenticationTypes authenticationType)
        {
            return string.IsNullOrEmpty(userName)
                ? new System.DirectoryServices.DirectoryEntry(path, null, null, authenticationType)
                : new System.DirectoryServices.DirectoryEntry(path, userName, password, authenticationType);
        }

        /// <summary>
        /// The attribute's first value as text, null when it has none.
        /// </summary>
        public static string GetStringProperty(System.DirectoryServices.DirectoryEntry entry, AttributeType attribute)
        {
            System.DirectoryServices.PropertyValueCollection values = entry.Properties[attribute.AttributeName];
            return values == null || values.Count == 0 || values[0] == null ? null : values[0].ToString();
        }
    }
}
