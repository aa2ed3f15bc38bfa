using System;
using System.DirectoryServices;
using Zalmevik.DirectControl.Util.AD;
using Zalmevik.DirectControl.Util.Properties;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectControl.Util.DirectoryServices
{
    /// <summary>
    /// Represents the canonical name of a directory object.
    /// </summary>
    public class CanonicalName
    {
        /// <summary>
        /// Indicates the exception of name translation.
        /// </summary>
        [Serializable]
        public class TranslationException: Exception
        {
            public TranslationException()
            {
            }
            public TranslationException(string message) : base (message)
            {
            }
            public TranslationException(string message, Exception inner) : base (message, inner)
            {
            }
            protected TranslationException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        };

        /// <summary>
        /// Indicate status code of name translation.
        /// </summary>
        enum DS_NAME_ERROR : int
        {
            DS_NAME_NO_ERROR,
            DS_NAME_ERROR_RESOLVING,
            DS_NAME_ERROR_NOT_FOUND,
            DS_NAME_ERROR_NOT_UNIQUE,
            DS_NAME_ERROR_NO_MAPPING,
            DS_NAME_ERROR_DOMAIN_ONLY,
            DS_NAME_ERROR_NO_SYNTACTICAL_MAPPING,
            DS_NAME_ERROR_TRUST_REFERRAL
        };

        /// <summary>
        /// Indicate the flags of name translation.
        /// </summary>
        [Flags]
        enum DS_NAME_FLAGS : int
        {
            DS_NAME_NO_FLAGS = 0,
            DS_NAME_FLAG_SYNTACTICAL_ONLY = 1,
            DS_NAME_FLAG_EVAL_AT_DC = 2,
            DS_NAME_FLAG_GCVERIFY = 4,
            DS_NAME_FLAG_TRUST_REFERRAL = 8
        };

        /// <summary>
        /// Indicate the source and/or target format of name translation.
        /// </summary>
        enum DS_NAME_FORMAT : int
        {
            DS_UNKNOWN_NAME, 
            DS_FQDN_1779_NAME, 
            DS_NT4_ACCOUNT_NAME, 
            DS_DISPLAY_NAME, 
            DS_UNIQUE_ID_NAME = 6,
            DS_CANONICAL_NAME, 
            DS_USER_PRINCIPAL_NAME,
            DS_CANONICAL_NAME_EX, 
            DS_SERVICE_PRINCIPAL_NAME, 
            DS_SID_OR_SID_HISTORY_NAME,
            DS_DNS_DOMAIN_NAME
        };

        /// <summary>
        /// Indicate result of name translation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct DS_NAME_RESULT_ITEM
        {
            /// <summary>
            /// Field order and layout must match the native result item exactly: a status followed
            /// by two string pointers.
            /// </summary>
            public DS_NAME_ERROR status;
            public string pDomain;
            public string pName;
        };

        /// <summary>
        /// All four imports use CharSet.Auto. On Windows NT this binds to the W entry points, so
        /// strings are marshalled as UTF-16 to match the struct.
        /// </summary>
        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        private static extern uint DsBind(string DomainControllerName, string DnsDomainName, out IntPtr phDS);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        private static extern uint DsUnBind(ref IntPtr phDS);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        private static extern uint DsCrackNames(IntPtr hDS, DS_NAME_FLAGS flags, DS_NAME_FORMAT formatOffered, DS_NAME_FORMAT formatDesired, uint cNames, string[] rpNames, out IntPtr ppResult);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        private static extern void DsFreeNameResult(IntPtr  pResult);

        /// <summary>
        /// Throws exception based on HR value of name translation.
        /// </summary>
        /// <param name="hr"></param>
        /// <param name="source"></param>
        /// <param name="targetFormat"></param>
        private static void ThrowTranslationExceptionFromHR(uint hr, String source, DS_NAME_FORMAT targetFormat)
        {
            // Any non-zero return code is a failure. The code goes into the message, and no other
            // details are kept.
            if (hr != 0)
            {
                throw new TranslationException(
                    string.Format(Resources.ERROR_CANONICAL_NAME_TRANSLATION,
                                    source,
                                    targetFormat,
                                    hr));
            }
        }

        /// <summary>
        /// Throws exception basd on status of name translation item.
        /// </summary>
        /// <param name="err"></param>
        /// <param name="source"></param>
        /// <param name="targetFormat"></param>
        private static void ThrowTranslationExceptionFromStatus(DS_NAME_ERROR err, String source, DS_NAME_FORMAT targetFormat)
        {
            // Status 0 is DS_NAME_NO_ERROR, the first enum member. Any other status, including
            // DOMAIN_ONLY, is treated as a failure.
            if (err != 0)
            {
                throw new TranslationException(
                    string.Format(Resources.ERROR_CANONICAL_NAME_TRANSLATION,
                                    source,
                                    targetFormat,
                                    err));
            }
        }

        /// <summary>
        /// Name translation utility.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sourceFormat"></param>
        /// <param name="targetFormat"></param>
        /// <param name="flags"></param>
        /// <param name="ds"></param>
        /// <param name="name"></param>
        /// <param name="domain"></param>
        private static void CrackNames(String source, DS_NAME_FORMAT sourceFormat, DS_NAME_FORMAT targetFormat, DS_NAME_FLAGS flags, DirectoryService ds, out String name, out String domain)
        {
            uint hr;
            IntPtr hContext = IntPtr.Zero;
            IntPtr pResult = IntPtr.Zero;
            try
            {
                // -----------------------------------------------------------------
                // Some of the functions don't require binding, so don't do it if
                // we don't have to
                // -----------------------------------------------------------------
                if ((flags & DS_NAME_FLAGS.DS_NAME_FLAG_SYNTACTICAL_ONLY) == 0)
                {
                    // A null DNS domain name means the bind target comes only from
                    // ds.ServerHostName. This path requires ds to be non-null.
                    hr = DsBind(ds.ServerHostName, null, out hContext);
                    Trace.Information("DsBind '{0}': {1}", ds.ServerHostName, hr);
                    ThrowTranslationExceptionFromHR(hr, source, targetFormat);
                }
                // When the syntactical flag is set, hContext is still IntPtr.Zero. The call gets
                // no handle, so the translation is done locally.
                hr = DsCrackNames(hContext, flags, sourceFormat, targetFormat, 1, new string[] { source }, out pResult);
                Trace.Information("DsCrackNames '{0}': {1}", source, hr);
                ThrowTranslationExceptionFromHR(hr, source, targetFormat);

                // The result is read as a count followed by a pointer to the items. Offset
                // IntPtr.Size skips the count, whose field is padded to pointer width on 64-bit.
                // Only item 0 is read, because one name was passed.
                DS_NAME_RESULT_ITEM res = (DS_NAME_RESULT_ITEM)Marshal.PtrToStructure(Marshal.ReadIntPtr(pResult, IntPtr.Size), typeof(DS_NAME_RESULT_ITEM));
                ThrowTranslationExceptionFromStatus(res.status, source, targetFormat);

                // The strings are copied out before the finally block frees pResult, so they
                // remain valid after it is freed.
                name = res.pName;
                domain = res.pDomain;
            }
            finally
            {
                // Cleanup runs on both success and throw. Unbind failures are only logged, so they
                // do not hide an earlier translation exception.
                if (hContext != IntPtr.Zero)
                {
                    hr = DsUnBind(ref hContext);
                    if (hr != 0)
                    {
                        Trace.Warning("Failed to do DsUnBind: {0}", hr);
                    }
                }

                if (pResult != IntPtr.Zero)
                {
                    DsFreeNameResult(pResult);
                }
            }
        }

        #region Instance variable and method

        /// <summary>
        /// Do not allow create a CanonicalName explicitly, must use CreateInstance
        /// </summary>
        private CanonicalName()
        {
        }

        /// <summary>
        /// Attribute for canonicalName
        /// </summary>
        private const string ATTRIBUTE_CANONICALNAME = "canonicalName";

        /// <summary>
        /// The backend canonical name store
        /// </summary>
        private String m_canonicalName;

        /// <summary>
        /// The distinguished name
        /// </summary>
        private DistinguishedName m_dn = null;

        /// <summary>
        /// Creates the CanonicalName given a string-based name
        /// </summary>
        /// <param name="canonicalName"></param>
        /// <returns></returns>
        internal static CanonicalName CreateInstance(String canonicalName)
        {
            CanonicalName cf = new CanonicalName();
            cf.m_canonicalName = canonicalName;
            return cf;
        }

        /// <summary>
        /// Creates the CanonicalName given a directory entry
        /// </summary>
        internal static CanonicalName CreateInstance(DirectoryEntry de)
        {
            CanonicalName cf = new CanonicalName();
            // If the entry has no canonicalName value, this is null. Equals and GetHashCode on
            // such an instance then throw NullReferenceException.
            cf.m_canonicalName = (string)de.GetProperties(ATTRIBUTE_CANONICALNAME).Value;
            return cf;
        }

        /// <summary>
        /// Creates the CanonicalName given a string-based distinguished name
        /// </summary>
        /// <param name="dn">The string-based distinguished name</param>
        internal static CanonicalName CreateInstanceFromDN(String dn)
        {
            // -----------------------------------------------
            // Do a syntatical conversion to canonical format
            // -----------------------------------------------
            String n;
            String d;
            // The syntactical-only flag needs no server, which is why null is passed for ds. Both
            // the DN and the translated name are stored, so GetDistinguishedName needs no later
            // lookup.
            CrackNames(dn, DS_NAME_FORMAT.DS_FQDN_1779_NAME, DS_NAME_FORMAT.DS_CANONICAL_NAME, DS_NAME_FLAGS.DS_NAME_FLAG_SYNTACTICAL_ONLY, null, out n, out d);

            CanonicalName cf = new CanonicalName();
            cf.m_dn = DistinguishedName.CreateInstance(dn);
            cf.m_canonicalName = n;
            return cf;
        }

        /// <summary>
        /// Returns the distinguished name
        /// </summary>
        public DistinguishedName GetDistinguishedName(DirectoryService ds)
        {
            // The DN is resolved once, then cached. Later calls ignore the ds argument, even a
            // different one.
            if (m_dn == null)
            {
                String n;
                String d;
                // This path binds to ds, so ds must be non-null. The trust-referral flag lets the
                // service report a trusted domain rather than resolve it. That status is not zero,
                // so it throws a TranslationException.
                CrackNames(m_canonicalName, DS_NAME_FORMAT.DS_CANONICAL_NAME, DS_NAME_FORMAT.DS_FQDN_1779_NAME, DS_NAME_FLAGS.DS_NAME_FLAG_TRUST_REFERRAL, ds, out n, out d);

                m_dn = DistinguishedName.CreateInstance(n);
            }

            return m_dn;
        }

        /// <summary>
        /// Returns the string representation of the CanonicalName
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.m_canonicalName;
        }

        /// <summary>
        /// Compares the two canonical names
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            CanonicalName cf = obj as CanonicalName;
            if (cf != null)
            {
                // The comparison is ordinal and case-sensitive, so two names that differ only in
                // case are not equal.
                return this.m_canonicalName.Equals(cf.m_canonicalName);
            }

            return false;
        }

        /// <summary>
        /// Returns the hash code for the CanonicalName.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return this.m_canonicalName.GetHashCode();
        }

        #endregion
    }
}
