/*
 * Holds the string names of directory attributes, classes and extended rights used across the
 * library, and turns class and right names into schema GUIDs. ClassName.SchemaIdGuid and
 * ExtendedRight.RightGuid go through AdClassHelper and ExtRightHelper, each of which fills a
 * private dictionary once in a static constructor from these constants and fixed GUID literals.
 * PropertyName.SchemaIdGuid hands off to AdSchemaHelper instead. Both helpers share one contract:
 * a forward lookup returns Guid.Empty on a miss, a reverse lookup scans for the first matching
 * GUID and returns string.Empty on a miss, and a DEBUG-only check throws for unknown names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
	/// List of directory attribute names.
	/// This list is not intended to be all-inclusive. If a name is added here, it is because it is needed and used
	/// </summary>
	public static class PropertyName
	{
        // LDAP names
        public const string ADMIN_DESCRIPTION = "adminDescription";
        /// <summary>
        /// This constant and the next three are members of PropertySet's Public Information set,
        /// where Contains matches them case-insensitively.
        /// </summary>
        public const string ALLOWED_ATTRIBUTES = "allowedAttributes";
        public const string ALLOWED_ATTRIBUTES_EFFECTIVE = "allowedAttributesEffective";
        public const string ALLOWED_CHILD_CLASSES = "allowedChildClasses";
        public const string ALLOWED_CHILD_CLASSES_EFFECTIVE = "allowedChildClassesEffective";
        public const string ALT_SECURITY_IDENTITIES = "altSecurityIdentities";
        public const string AUXILIARY_CLASS = "auxiliaryClass";
        public const string CANONICAL_NAME = "canonicalName";
        public const string COMMON_NAME = "cn";
        public const string DESCRIPTION = "description";
        public const string CREATE_TIMESTAMP = "createTimeStamp";
        public const string DC = "dc";
        /// <summary>
        /// PropertySet keeps its own internal DISPLAY_NAME and OBJECT_SID strings for the General
        /// Information set, so editing this constant or OBJECT_SID below leaves that set's
        /// membership unchanged.
        /// </summary>
        public const string DISPLAY_NAME = "displayName";
        public const string DISTINGUISHED_NAME = "distinguishedName";
        public const string DNS_HOST_NAME = "dNSHostName";
        public const string DNS_ROOT = "dnsRoot";
        public const string GIVEN_NAME = "givenName";
        public const string IS_SINGLE_VALUED = "isSingleValued";
        public const string LDAP_DISPLAY_NAME = "ldapDisplayName";
        public const string LOGIN_SHELL = "loginShell";
        public const string GECOS = "gecos";
        public const string MAY_CONTAIN = "mayContain";
        public const string MEMBER = "member";
        public const string MS_DS_BEHAVIOR_VERSION = "msDS-Behavior-Version";
        public const string MUST_CONTAIN = "mustContain";
        public const string N_CN_NAME = "nCName";
        public const string NT_MIXED_DOMAIN = "nTMixedDomain";
        public const string OBJECT_CATEGORY = "objectCategory";
        public const string OBJECT_CLASS = "objectClass";
        public const string OBJECT_GUID = "objectGuid";
        public const string OBJECT_SID = "objectSid";
        public const string OPTIONS = "options";
        public const string ORGANIZATIONAL_UNIT = "ou";   // host and unix identities
        public const string RDN = "rdn";
        public const string RDN_ATT_ID = "rDNAttID";
        public const string SAM_ACCOUNT_NAME = "samAccountName";
        public const string SCHEMA_ID_GUID = "schemaIDGUID";
        public const string SN = "sn";
        public const string SUBCLASS_OF = "subClassOf";
        public const string SYSTEM_AUXILIARY_CLASS = "systemAuxiliaryClass";
        public const string SYSTEM_FLAGS = "systemFlags";
        public const string SYSTEM_MAY_CONTAIN = "systemMayContain";
        public const string SYSTEM_MUST_CONTAIN = "systemMustContain";
        public const string TOKEN_GROUPS = "tokenGroups";
        public const string TRUST_ATTRIBUTES = "trustAttributes";
        public const string TRUST_PARTNER = "trustPartner";
        public const string TRUST_DIRECTION = "trustDirection";
        public const string USER_ACCOUNT_CONTROL = "userAccountControl";
        public const string SERVICE_PRINCIPAL_NAME = "servicePrincipalName";
        /// <summary>
        /// PropertySet.Contains compares member names case-insensitively, so the casing here does
        /// not affect set checks there; the GUID tables in this file, by contrast, use the default
        /// case-sensitive dictionary comparer.
        /// </summary>
        public const string USER_PRINCIPAL_NAME = "userprincipalName";
        public const string UID = "uid"; // RFC 2307 attribute - not part of AD schema
        public const string UID_NUMBER = "uidNumber";
        public const string GID_NUMBER = "gidNumber";
        public const string UNIX_HOME_DIRECTORY = "unixHomeDirectory";
        public const string UNIX_USER_PASSWORD = "unixUserPassword";
        public const string MAIL = "mail";

        // UNIX identity attributes
        public const string MS_SFU30_UID_NUMBER = "msSFU30UidNumber";
        public const string MS_SFU30_NAME = "msSFU30Name";
        public const string MS_SFU30_LOGIN_SHELL = "msSFU30LoginShell";
        public const string MS_SFU30_HOME_DIRECTORY = "msSFU30HomeDirectory";
        public const string MS_SFU30_GID_NUMBER = "msSFU30GidNumber";
        public const string MS_SFU30_NIS_DOMAIN = "msSFU30NisDomain";
        public const string MS_SFU30_PASSWORD = "msSFU30Password";

        // Host atrributes
        public const string GROUP_TYPE = "groupType";
        public const string OPERATING_SYSTEM = "operatingSystem";
        public const string OPERATING_SYSTEM_HOTFIX = "operatingSystemHotfix";
        public const string OPERATING_SYSTEM_SERVICE_PACK = "operatingSystemServicePack";
        public const string OPERATING_SYSTEM_VERSION = "operatingSystemVersion";

        // Zone attributes
        public const string KEYWORDS = "keywords";
        public const string MANAGED_BY = "managedBy";
        public const string WWW_HOMEPAGE = "wWWHomePage";
        public const string MSDS_AZ_APPLICATION_DATA = "msDS-AzApplicationData";
        public const string MSDS_AZ_SCOPE_NAME = "msDS-AzScopeName";

        /// <summary>
        /// Get the attribute schema id guid based on the attribute name
        /// </summary>
        /// <param name="className">attribute name</param>
        /// <returns>The schema id guid of the attribute</returns>
        public static Guid SchemaIdGuid(string className)
        {
            // Passes the name straight to AdSchemaHelper.GetPropertyGuid; unlike
            // ClassName.SchemaIdGuid it uses no table in this file, so its result on an unknown
            // name is whatever that helper returns.
            return AdSchemaHelper.GetPropertyGuid(className);
        }
	}

    /// <summary>
    /// List of AD class names
    /// </summary>
    public static class ClassName
    {
        /// <summary>
        /// Class names
        /// </summary>
        public static readonly string UNKNOWN = string.Empty;
        /// <summary>
        /// Each constant below that also appears in AdClassHelper's static constructor resolves to
        /// a schema GUID through SchemaIdGuid; the empty UNKNOWN name above is registered there
        /// too.
        /// </summary>
        public const string TOP = "top";
        public const string SCHEMA_CLASS = "schemaClass";
        public const string CROSS_REF = "crossRef";
        public const string TRSUTED_DOMAIN = "trustedDomain";
        public const string NTDSDA = "ntdsdsa";
        public const string DOMAIN_DNS = "domainDNS";
        public const string CONTAINER = "container";
        public const string COMPUTER = "computer";
        public const string USER = "user";
        public const string GROUP = "group";
        public const string SERVICE_CONNECTION_POINT = "serviceConnectionPoint";
        public const string CLASS_STORE = "classStore";
        public const string ORGANIZATIONAL_UNIT = "organizationalUnit";
        public const string MS_SFU30_DOMAIN_INFO = "msSFU30DomainInfo";
        /// <summary>
        /// This constant and the three after it have no entry in AdClassHelper, so SchemaIdGuid
        /// returns Guid.Empty for them and ValidateClassName throws for them in DEBUG builds.
        /// </summary>
        public const string FOREIGN_SECURITY_PRINCIPAL = "foreignSecurityPrincipal";
        public const string SECURITY_PRINCIPAL = "securityPrincipal";
        public const string MSMSQ_MIGRATED_USER = "mSMQMigratedUser";
        public const string SAM_DOMAIN_BASE = "samDomainBase";
        public const string MSDS_AZ_TASK = "msDS-AzTask";
        public const string MSDS_AZ_ROLE = "msDS-AzRole";
        public const string MSDS_AZ_SCOPE = "msDS-AzScope";
        public const string MSDS_AZ_OPERATION = "msDS-AzOperation";
        /// <summary>
        /// Example: SchemaIdGuid("top") returns the GUID registered for TOP, while
        /// SchemaIdGuid("Top") returns Guid.Empty because the dictionary key match is
        /// case-sensitive.
        /// </summary>
        public static Guid SchemaIdGuid(string className)
        {
            return AdClassHelper.GetClassTypeGuid(className);
        }
    }

    /// <summary>
    /// Maps the four ExtendedRight names to fixed right GUIDs; ExtendedRight.RightGuid is the
    /// public entry point for the forward lookup, while ValidateRightName and GetRightName stay
    /// internal.
    /// </summary>
    internal static class ExtRightHelper
    {
        /// <summary>
        /// The runtime runs this once, thread-safely, before the first member of the class is used.
        /// Dictionary.Add throws on a repeated key, so adding a duplicate name here would fail type
        /// initialization and make every later call into the class throw
        /// TypeInitializationException.
        /// </summary>
        static ExtRightHelper()
        {
            g_nameGuid = new Dictionary<string, Guid>();

            // Scratch locals reused for every entry; their starting values are always overwritten
            // before any Add.
            string key = string.Empty;
            Guid value = Guid.Empty;

            // The four GUIDs are distinct, so GetRightName maps each one back to exactly one name.
            key = ExtendedRight.CHANGE_PASSWORD;
            value = new Guid("ab721a53-1e2f-11d0-9819-00aa0040529b");
            g_nameGuid.Add(key, value);

            key = ExtendedRight.RESET_PASSWORD;
            value = new Guid("00299570-246d-11d0-a768-00aa006e0529");
            g_nameGuid.Add(key, value);

            key = ExtendedRight.SEND_AS;
            value = new Guid("ab721a54-1e2f-11d0-9819-00aa0040529b");
            g_nameGuid.Add(key, value);

            key = ExtendedRight.RECEIVE_AS;
            value = new Guid("ab721a56-1e2f-11d0-9819-00aa0040529b");
            g_nameGuid.Add(key, value);
        }

        #region Internal/private methods
        /// <summary>
        /// Check for existence of the specified right.
        /// </summary>
        /// <param name="extendedRight">The right to check.</param>
        /// <returns></returns>
        [Conditional("DEBUG")]
        internal static void ValidateRightName(string extendedRight)
        {
            // Conditional("DEBUG") makes the compiler drop calls to this method when DEBUG is not
            // defined, so release builds skip the check and never throw here.
            if (!g_nameGuid.ContainsKey(extendedRight))
            {
                throw new ApplicationException(string.Format("AD schema: Unrecognized extended right '{0}'.", extendedRight));
            }
        }

        internal static Guid GetRightGuid(string extendedRight)
        {
            // A miss yields Guid.Empty instead of an exception, so callers must test for it; a
            // null name still throws ArgumentNullException from ContainsKey.
            if (!g_nameGuid.ContainsKey(extendedRight))
            {
                return Guid.Empty;
            }
            // A second lookup after ContainsKey; the entry cannot vanish in between because
            // nothing in the class modifies the table after the static constructor.
            return g_nameGuid[extendedRight];
        }

        /// <summary>
        /// Reverse lookup by a linear scan over the keys, cheap with four entries. Example:
        /// GetRightName(Guid.Empty) finds no match and returns string.Empty.
        /// </summary>
        internal static string GetRightName(Guid rightGuid)
        {
            string extendedRight = string.Empty;
            foreach (string key in g_nameGuid.Keys)
            {
                // Firsr match
                if (g_nameGuid[key] == rightGuid)
                {
                    extendedRight = key;
                    break;
                }
            }
            return extendedRight;
        }
        #endregion

        #region Private fields

        // Mapping
        private static readonly Dictionary<string, Guid> g_nameGuid;
        #endregion
    }

    /// <summary>
    /// Same structure as ExtRightHelper but for object classes: twenty name-to-GUID pairs, reached
    /// through ClassName.SchemaIdGuid and GetClassTypeGuid.
    /// </summary>
    internal static class AdClassHelper
    {
        /// <summary>
        /// Built once by the runtime before first use; every key must be unique because
        /// Dictionary.Add throws on a duplicate, which would break type initialization for all
        /// callers.
        /// </summary>
        static AdClassHelper()
        {
            g_nameGuid = new Dictionary<string, Guid>();

            string key = string.Empty;
            Guid value = Guid.Empty;

            // UNKNOWN maps to Guid.Empty, so GetClassTypeGuid returns the same Guid.Empty for it
            // as for a name not in the table, and GetClassName(Guid.Empty) returns string.Empty in
            // either case.
            key = ClassName.UNKNOWN;
            value = Guid.Empty;
            g_nameGuid.Add(key, value);
            key = ClassName.TOP;
            value = new Guid("bf967ab7-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.SCHEMA_CLASS;
            value = new Guid("bf967a83-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.CROSS_REF;
            value = new Guid("bf967a8d-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.TRSUTED_DOMAIN;
            value = new Guid("bf967ab8-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.NTDSDA;
            value = new Guid("f0f8ffab-1191-11d0-a060-00aa006c33ed");
            g_nameGuid.Add(key, value);

            key = ClassName.DOMAIN_DNS;
            value = new Guid("19195a5b-6da0-11d0-afd3-00c04fd930c9");
            g_nameGuid.Add(key, value);

            key = ClassName.CONTAINER;
            value = new Guid("bf967a8b-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.COMPUTER;
            value = new Guid("bf967a86-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.USER;
            value = new Guid("bf967aba-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.GROUP;
            value = new Guid("bf967a9c-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.SERVICE_CONNECTION_POINT;
            value = new Guid("28630ec1-41d5-11d1-a9c1-0000f80367c1");
            g_nameGuid.Add(key, value);

            key = ClassName.CLASS_STORE;
            value = new Guid("bf967a84-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.ORGANIZATIONAL_UNIT;
            value = new Guid("bf967aa5-0de6-11d0-a285-00aa003049e2");
            g_nameGuid.Add(key, value);

            key = ClassName.MS_SFU30_DOMAIN_INFO;
            value = new Guid("36297dce-656b-4423-ab65-dabb2770819e");
            g_nameGuid.Add(key, value);

            // This class has no ClassName constant, so callers reach its GUID only by passing this
            // exact literal; lookups are case-sensitive.
            key = "msDS-AzAdminManager";
            value = new Guid("cfee1051-5f28-4bae-a863-5d0cc18a8ed1");
            g_nameGuid.Add(key, value);

            key = ClassName.MSDS_AZ_OPERATION;
            value = new Guid("860abe37-9a9b-4fa4-b3d2-b8ace5df9ec5");
            g_nameGuid.Add(key, value);

            key = ClassName.MSDS_AZ_TASK;
            value = new Guid("1ed3a473-9b1b-418a-bfa0-3a37b95a5306");
            g_nameGuid.Add(key, value);

            key = ClassName.MSDS_AZ_ROLE;
            value = new Guid("8213eac9-9d55-44dc-925c-e9a52b927644");
            g_nameGuid.Add(key, value);

            key = ClassName.MSDS_AZ_SCOPE;
            value = new Guid("4feae054-ce55-47bb-860e-5b12063a51de");
            g_nameGuid.Add(key, value);
        }

        #region Internal/private methods
        /// <summary>
        /// Check for existence of the specified class.
        /// </summary>
        /// <param name="className">The class to check.</param>
        /// <returns></returns>
        [Conditional("DEBUG")]
        internal static void ValidateClassName(string className)
        {
            // Compiled out unless DEBUG is defined, like ValidateRightName; in debug builds it
            // throws for names such as ClassName.SAM_DOMAIN_BASE that have no entry in the table.
            if (!g_nameGuid.ContainsKey(className))
            {
                throw new ApplicationException(string.Format("AD schema: Unrecognized class '{0}'.", className));
            }
        }

        internal static Guid GetClassTypeGuid(string className)
        {
            // Returns Guid.Empty on a miss; a null class name throws ArgumentNullException from
            // ContainsKey before this check can return.
            if (!g_nameGuid.ContainsKey(className))
            {
                return Guid.Empty;
            }
            return g_nameGuid[className];
        }

        internal static string GetClassName(Guid schemaIdGuid)
        {
            string className = string.Empty;
            // A linear scan that stops at the first key whose GUID matches; the GUIDs registered
            // above are all distinct, so at most one key can match.
            foreach (string key in g_nameGuid.Keys)
            {
                // Firsr match
                if (g_nameGuid[key] == schemaIdGuid)
                {
                    className = key;
                    break;
                }
            }
            return className;
        }
        #endregion

        #region Private fields

        // Mapping
        private static readonly Dictionary<string, Guid> g_nameGuid;
        #endregion
    }
}
