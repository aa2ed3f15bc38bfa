extern alias gateway;
using Cfw = Zalmevik.Garratia;
using SDevPrincipal = System.Security.Principal;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Trustee
    /// </summary>
    public class Trustee
    {
        TrusteeType m_type;
        byte[] m_sidBytes;
        string m_name;
        SDevPrincipal.SecurityIdentifier m_sid;

        /// <summary>
        /// Parse the trustee type.
        /// </summary>
        /// <param name="type">String type from AD</param>
        /// <returns>The enumeration value</returns>
        public static TrusteeType ParseType(string type)
        {
            // An empty string is rejected with ArgumentNullException, just like null.
            if (string.IsNullOrEmpty(type))
                throw new System.ArgumentNullException("type");

            // Any class other than "user" or "group" falls back to User. Matching ignores case, so
            // "Group" becomes Role.
            TrusteeType result = TrusteeType.User; //By default User
            if (type.Equals("user", System.StringComparison.OrdinalIgnoreCase))
                result = TrusteeType.User;
            else if (type.Equals("group", System.StringComparison.OrdinalIgnoreCase))
                result = TrusteeType.Group;

            return result;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Trustee" /> class.
        /// </summary>
        /// <param name="sid">The sid bytes</param>
        /// <param name="classType">The classType string from AD</param>
        public Trustee(byte[] sid, string classType)
            : this(sid, ParseType(classType))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Trustee" /> class.
        /// </summary>
        /// <param name="sid">The sid</param>
        /// <param name="type">The type</param>
        public Trustee(byte[] sid, TrusteeType type)
        {
            // The caller's array is stored without copying, and SidBytes hands back this same
            // array. Changing it afterwards does not change the parsed Sid.
            m_sidBytes = sid;
            m_type = type;
            // Parsing happens once, here. Null or malformed bytes make the constructor throw, so
            // no Trustee exists without a valid Sid.
            m_sid = new SDevPrincipal.SecurityIdentifier(sid, 0);
        }

        /// <summary>
        /// Gets Name
        /// </summary>
        public string Name
        {
            get
            {
                // The name is resolved lazily. Once set, even to the fallback, it is never looked
                // up again.
                if (string.IsNullOrEmpty(m_name))
                {
                    try
                    {
                        // Translation may query the domain, so the first read of Name can be slow
                        // or fail when the domain is unreachable.
                        SDevPrincipal.NTAccount account = (SDevPrincipal.NTAccount)Sid.Translate(typeof(
                            SDevPrincipal.NTAccount));
                        m_name = account.Value;
                    }
                    catch (SDevPrincipal.IdentityNotMappedException e)
                    {
                        // For ADAM identities, currently NTAccount does not support account other than DOMAIN\name
                        m_name = Sid.Value;
                        // The fallback is the SID string form, such as "S-1-5-21-...", so Name
                        // never returns empty after a failed lookup.
                        Cfw.Log.Error("Failed to lookup account name from sid {0}. Reason: {1}", Sid.Value, e.Message);
                    }
                    catch (System.SystemException e)
                    {
                        // The account may be deleted from the domain. Or the account's owner domain may be not reachable.
                        m_name = Sid.Value;
                        Cfw.Log.Error("Failed to lookup account name from sid {0}. Reason: {1}", Sid.Value, e.Message);
                    }
                }

                return m_name;
            }
        }

        /// <summary>
        /// Gets SidBytes
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance",
            "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] SidBytes
        {
            get { return m_sidBytes; }
        }

        /// <summary>
        /// Gets Sid
        /// </summary>
        public SDevPrincipal.SecurityIdentifier Sid
        {
            get { return m_sid; }
        }

        /// <summary>
        /// Gets Type
        /// </summary>
        public TrusteeType Type
        {
            get { return m_type; }
        }
    }
}
