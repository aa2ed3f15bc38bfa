/*
 * Builds one shared catalogue of directory attribute descriptors and lets callers fetch them by
 * name or by schema GUID. The static constructor creates one instance per attribute and fills its
 * name, schema GUID, value type, native type and flags. It adds every instance to a
 * case-insensitive name dictionary, and most of them also to a dictionary keyed by schema GUID.
 * The static properties and the internal Get overloads then hand out those shared instances.
 * Instances compare and hash by name, so a deserialized copy equals the catalogue entry it came
 * from. Deserialization restores the native type and large-data flag from the catalogue entry with
 * the same name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Describes one attribute: its name, schema GUID, the type callers work with, the raw native
    /// type, and the computed and large-data flags. Both constructors are protected, so new
    /// instances come only from this class, subclasses or the serialization formatter. Because the
    /// class is [Serializable] and implements ISerializable, the formatter calls GetObjectData and
    /// the protected (SerializationInfo, StreamingContext) constructor rather than copying fields
    /// one by one.
    /// </summary>
    [Serializable()]
	public class AttributeType
        : ISerializable
	{
		/// <summary>
		/// Signature of the optional per-attribute value check that IsValid runs. The check
		/// receives the raw object, so it must handle null and values of any type. In the static
		/// constructor only the name entry assigns one.
		/// </summary>
		private delegate bool IsValidChecker(object value);

        /// <summary>
        /// Name of the placeholder entry that the Unknown property returns. It is the first entry
        /// registered, and its GUID key is taken in the schema dictionary, so later entries with
        /// that same GUID can go into the name dictionary only.
        /// </summary>
        private const string ATTR_UNKNOWN = "--unknown--";
        /// <summary>
        /// These constants hold the exact spelling stored as AttributeName and used as dictionary
        /// keys. Changing one changes what ToString, Equals, GetHashCode and the == operator see.
        /// Lookups through Get(string) and the static properties ignore letter case.
        /// </summary>
        private const string ATTR_DNS_HOSTNAME = "dNSHostName";
        private const string ATTR_DS_SERVICE_NAME = "dsServiceName";
        private const string ATTR_DEFAULT_NAMING_CONTEXT = "defaultNamingContext";
        private const string ATTR_ROOT_DOMAIN_NAMING_CONTEXT = "rootDomainNamingContext";
        private const string ATTR_CONFIG_NAMING_CONTEXT = "configurationNamingContext";
        private const string ATTR_SCHEMA_NAMING_CONTEXT = "schemaNamingContext";
        private const string ATTR_NAMING_CONTEXTS = "namingContexts";
        private const string ATTR_FOREST_FUNC = "forestFunctionality";
        private const string ATTR_IS_GC_READY = "isGlobalCatalogReady";
        private const string ATTR_CURRENT_TIME = "currentTime";
        private const string ATTR_HIGHEST_COMMITTED_USN = "highestCommittedUSN";
        private const string ATTR_NAME = "name";
        private const string ATTR_CANONICAL_NAME = "canonicalName";
        private const string ATTR_CN = "cn";
        private const string ATTR_OU = "ou";
        private const string ATTR_DN = "distinguishedName";
        private const string ATTR_DESCIPTION = "description";
        private const string ATTR_DISPLAY_NAME = "displayName";
        private const string ATTR_OBJ_CATEGORY = "objectCategory";
        private const string ATTR_OBJ_CLASS = "objectClass";
        private const string ATTR_OBJ_GUID = "objectGUID";
        private const string ATTR_OBJ_SID = "objectSid";
        private const string ATTR_SID_HISTORY = "sIDHistory";
        private const string ATTR_SYS_FLAGS = "systemFlags";
        private const string ATTR_ALLOWED_ATTR = "allowedAttributes";
        private const string ATTR_ALLOWED_ATTR_EFFECTIVE = "allowedAttributesEffective";
        private const string ATTR_ALLOWED_CLASS = "allowedChildClasses";
        private const string ATTR_ALLOWED_CLASS_EFFECTIVE = "allowedChildClassesEffective";
        private const string ATTR_CREATE_TIMESTAMP = "createTimeStamp";
        private const string ATTR_WHEN_CREATED = "whenCreated";
        private const string ATTR_MASTERED_BY = "masteredBy";
        private const string ATTR_ADMIN_DESCRIPTION = "adminDescription";
        private const string ATTR_WWW_HOME_PAGE = "wWWHomePage";
        private const string ATTR_USN_CHANGED = "uSNChanged";
        private const string ATTR_USN_CREATED = "uSNCreated";
        private const string ATTR_MANAGED_OBJECTS = "managedObjects";
        private const string ATTR_LDAP_DISPLAY_NAME = "lDAPDisplayName";
        private const string ATTR_RDN_ATT_ID = "rDNAttID";
        private const string ATTR_MAY_CONTAIN = "mayContain";
        private const string ATTR_SYS_MAY_CONTAIN = "systemMayContain";
        private const string ATTR_MUST_CONTAIN = "mustContain";
        private const string ATTR_SYS_MUST_CONTAIN = "systemMustContain";
        private const string ATTR_AUX_CLASS = "auxiliaryClass";
        private const string ATTR_SYS_AUX_CLASS = "systemAuxiliaryClass";
        private const string ATTR_SCHEMA_ID_GUID = "schemaIDGUID";
        private const string ATTR_IS_SINGLE_VALUE = "isSingleValued";
        private const string ATTR_SUBCLASS_OF = "subClassOf";
        private const string ATTR_DEFAULT_SD = "defaultSecurityDescriptor";
        private const string ATTR_DS_UI_ADMIN_NOTIFICATION = "dSUIAdminNotification";
        private const string ATTR_ADMIN_PROPERTY_PAGES = "adminPropertyPages";
        private const string ATTR_DNS_ROOT = "dnsRoot";
        private const string ATTR_NCNAME = "nCName";
        private const string ATTR_NETBIOS_NAME = "nETBIOSName";
        private const string ATTR_TRUST_PARENT = "trustParent";
        private const string ATTR_OPTIONS = "options";
        private const string ATTR_TRUST_ATTR = "trustAttributes";
        private const string ATTR_TRUST_TYPE = "trustType";
        private const string ATTR_TRUST_PARTNER = "trustPartner";
        private const string ATTR_TRUST_DIRECTION = "trustDirection";
        private const string ATTR_SECURITY_IDENTIFIER = "securityIdentifier";
        private const string ATTR_DC = "dc";
        private const string ATTR_MSDS_BEHAVIOR_VER = "msDS-Behavior-Version";
        private const string ATTR_NT_MIXED_DOMAIN = "nTMixedDomain";
        private const string ATTR_FSMO_ROLE_OWNER = "fSMORoleOwner";
        private const string ATTR_PWD_HISTORY_LENGTH = "pwdHistoryLength";
        private const string ATTR_MIN_PWD_LEGNTH = "minPwdLength";
        private const string ATTR_LOCKOUT_THRESHOLD = "lockoutThreshold";
        private const string ATTR_LOCKOUT_OBSERVATION_WINDOW = "lockOutObservationWindow";
        private const string ATTR_PWD_PROPERTIES = "pwdProperties";
        private const string ATTR_GIVEN_NAME = "givenName";
        private const string ATTR_HOME_PHONE = "homePhone";
        private const string ATTR_LOCATION = "location";
        private const string ATTR_EMPLOYEE_ID = "employeeId";
        private const string ATTR_DEPARTMENT = "department";
        private const string ATTR_INITIALS = "initials";
        private const string ATTR_SN = "sn";
        private const string ATTR_PRIMARY_GROUP_ID = "primaryGroupID";
        private const string ATTR_UID = "uid";
        private const string ATTR_UIDNUMBER = "uidNumber";
        private const string ATTR_GIDNUMBER = "gidNumber";
        private const string ATTR_LOGIN_SHELL = "loginShell";
        private const string ATTR_GECOS = "gecos";
        private const string ATTR_UNIX_HOME_DIR = "unixHomeDirectory";
        private const string ATTR_UNIX_USER_PW = "unixUserPassword";
        private const string ATTR_USER_ACC_CONTROL = "userAccountControl";
        private const string ATTR_USER_PRINCIPLE_NAME = "userPrincipalName";
        private const string ATTR_PWD_LAST_SET = "pwdLastSet";
        private const string ATTR_TOKEN_GROUP = "tokenGroups";
        private const string ATTR_TGGAU = "tokenGroupsGlobalAndUniversal";
        private const string ATTR_TGNoGCAcceptable = "tokenGroupsNoGCAcceptable";
        private const string ATTR_ALT_SECURITY_ID = "altSecurityIdentities";
        private const string ATTR_SAM_ACC_NAME = "sAMAccountName";
        private const string ATTR_MAIL = "mail";
        private const string ATTR_SFU30_UIDNUMBER = "msSFU30UidNumber";
        private const string ATTR_SFU30_NAME = "msSFU30Name";
        private const string ATTR_SFU30_LOGIN_SHELL = "msSFU30LoginShell";
        private const string ATTR_SFU30_HOME_DIR = "msSFU30HomeDirectory";
        private const string ATTR_SFU30_GIDNUMBER = "msSFU30GidNumber";
        private const string ATTR_SFU30_NIS_DOMAIN = "msSFU30NisDomain";
        private const string ATTR_SFU30_PW = "msSFU30Password";
        private const string ATTR_SFU30_GECOS = "msSFU30Gecos";
        private const string ATTR_SERVICE_PRINCIPAL_NAME = "servicePrincipalName";
        private const string ATTR_LAST_LOGON_TIMESTAMP = "lastLogonTimestamp";
        private const string ATTR_ACCOUNT_EXPIRES = "accountExpires";
        private const string ATTR_LOCKOUT_DURATION = "lockoutDuration";
        private const string ATTR_LOCKOUT_TIME = "lockoutTime";
        private const string ATTR_MIN_PWD_AGE = "minPwdAge";
        private const string ATTR_MAX_PWD_AGE = "maxPwdAge";
        private const string ATTR_PHYSICAL_DELIVERY_OFFICE_NAME = "physicalDeliveryOfficeName";
        /// <summary>
        /// This name is stored with a leading capital, as written. Get("telephoneNumber") still
        /// finds the entry because the name dictionary ignores case. Equals and == compare names
        /// with case, though, so an instance whose name is spelled "telephoneNumber" would not be
        /// equal to this entry.
        /// </summary>
        private const string ATTR_TELEPHONE_NUMBER = "TelephoneNumber";
        private const string ATTR_OTHER_TELEPHONE = "OtherTelephone";
        private const string ATTR_URL = "url";
        private const string ATTR_STREET_ADDRESS = "streetAddress";
        private const string ATTR_POST_OFFICE_BOX = "postOfficeBox";
        private const string ATTR_LOCALITY = "l";
        private const string ATTR_STATE = "st";
        private const string ATTR_POSTAL_CODE = "postalCode";
        private const string ATTR_COUNTRY = "co";
        private const string ATTR_OTHER_HOME_PHONE = "otherHomePhone";
        private const string ATTR_PAGER = "pager";
        private const string ATTR_OTHER_PAGER = "otherPager";
        private const string ATTR_MOBILE = "mobile";
        private const string ATTR_OTHER_MOBILE = "otherMobile";
        private const string ATTR_FACSIMILE_TELE_NO = "facsimileTelephoneNumber";
        private const string ATTR_OTHER_FACSIMILE_TELE_NO = "otherFacsimileTelephoneNumber";
        private const string ATTR_IP_PHONE = "ipPhone";
        private const string ATTR_OTHER_IP_PHONE = "otherIpPhone";
        private const string ATTR_TITLE = "title";
        private const string ATTR_COMPANY = "company";
        private const string ATTR_MANAGER = "manager";
        private const string ATTR_DIRECT_REPORTS = "directReports";
        private const string ATTR_PROFILE_PATH = "profilePath";
        private const string ATTR_SCRIPT_PATH = "scriptPath";
        private const string ATTR_HOME_DIR = "homeDirectory";
        private const string ATTR_HOME_DRIVE = "homeDrive";
        private const string ATTR_MSNP_ALLOW_DIALIN = "msNPAllowDialin";
        private const string ATTR_MSNP_CALLING_STATION_ID = "msNPCallingStationID";
        private const string ATTR_MS_RADIUS_SERVICE_TYPE = "msRADIUSServiceType";
        private const string ATTR_MS_RADIUS_CALLBACK_NUMBER = "msRadiusCallbackNumber";
        private const string ATTR_MS_RADIUS_FRAMED_IP_ADDRESS = "msRadiusFramedIPAddress";
        private const string ATTR_MS_RADIUS_FRAMED_ROUTE = "msRadiusFramedRoute";
        private const string ATTR_GROUP_TYPE = "groupType";
        private const string ATTR_MEMBER = "member";
        private const string ATTR_MEMBER_OF = "memberOf";
        private const string ATTR_PRIMARY_GROUP_TOKEN = "primaryGroupToken";
        private const string ATTR_OS = "operatingSystem";
        private const string ATTR_OS_VERSION = "operatingSystemVersion";
        private const string ATTR_OS_SERVICE_PACK = "operatingSystemServicePack";
        private const string ATTR_OS_HOTFIX = "operatingSystemHotfix";
        private const string ATTR_KEYWORDS = "keywords";
        private const string ATTR_POSTAL_ADDRESS = "postalAddress";
        private const string ATTR_MANAGED_BY = "managedBy";
        private const string ATTR_SERVICE_BINDING_INFORMATION = "serviceBindingInformation";
        private const string ATTR_MSDS_APPLICATION_NAME = "msDS-AzApplicationName";
        private const string ATTR_MSDS_APPLICATION_DATA = "msDS-AzApplicationData";
        private const string ATTR_MSDS_APPLICATION_VERSION = "msDS-AzApplicationVersion";
        private const string ATTR_MSDS_MEMBERS_FOR_AZ_ROLE = "msDS-MembersForAzRole";
        private const string ATTR_MSDS_MEMBERS_FOR_AZ_ROLE_BL = "msDS-MembersForAzRoleBL";
        private const string ATTR_MSDS_TASKS_FOR_AZ_ROLE = "msDS-TasksForAzRole";
        private const string ATTR_MSDS_AZ_OPERATION_ID = "msDS-AzOperationId";
        private const string ATTR_MSDS_AZ_SCOPE_NAME = "msDS-AzScopeName";
        private const string ATTR_MSDS_OPERATIONS_FOR_AZ_TASK = "msDS-OperationsForAzTask";
        private const string ATTR_MSDS_TASK_IS_ROLE_DEFINITION = "msDS-AzTaskIsRoleDefinition";
        private const string ATTR_WBEM_PATH = "wbemPath";

        /// <summary>
        /// Identity of the instance. Equals, GetHashCode, == and the name dictionary all use it, so
        /// it must be set before the instance is added or hashed and must not change afterwards. It
        /// is serialized as-is.
        /// </summary>
        private string m_name;
        /// <summary>
        /// Schema GUID, used as the key in g_attributesBySchemaId for the entries registered there.
        /// It is serialized as its string form and parsed back.
        /// </summary>
        private Guid m_guid;
        /// <summary>
        /// Raw form of the value as the catalogue declares it, for example string for
        /// distinguishedName or byte[] for objectGUID. The field is protected and NativeType has an
        /// unrestricted setter, so subclasses and code in this assembly can change it on a shared
        /// catalogue entry. Every holder of that entry then sees the change. It is not serialized.
        /// </summary>
        protected Type m_nativeType;
        /// <summary>
        /// Type callers work with, for example DistinguishedName[] for member or SecurityIdentifier
        /// for objectSid. Where it differs from m_nativeType, this class only records the pair; it
        /// performs no conversion between them.
        /// </summary>
        private Type m_type;
        /// <summary>
        /// Stored and exposed through IsComputedValue only. Nothing in this class branches on it.
        /// The static constructor sets it to true for entries such as canonicalName,
        /// allowedAttributes, tokenGroups, uSNChanged and primaryGroupToken.
        /// </summary>
        private bool m_isComputed;
        /// <summary>
        /// Defaults to false. Among the entries built here, only member sets it to true. It is not
        /// serialized; a deserialized copy takes it from the catalogue entry with the same name, or
        /// keeps false if there is none.
        /// </summary>
        private bool m_isLargeData;
        /// <summary>
        /// Null for every entry except name. IsValid treats a null checker as meaning that any
        /// value is valid.
        /// </summary>
        private IsValidChecker m_isValidChecker;

        /// <summary>
        /// Primary catalogue, keyed by AttributeName. The InvariantCultureIgnoreCase comparer makes
        /// "CN", "cn" and "Cn" reach the same entry. It holds every entry, including those missing
        /// from the GUID index. It is private and only the static constructor adds to it.
        /// </summary>
        private static Dictionary<string, AttributeType> g_attributesByName;
        /// <summary>
        /// Secondary index keyed by schema GUID, using the default Guid equality. It holds a subset
        /// of the name dictionary: entries added only with g_attributesByName.Add cannot be reached
        /// through Get(Guid).
        /// </summary>
        private static Dictionary<Guid, AttributeType> g_attributesBySchemaId;

		/// <summary>
		/// Runs once, before the first access to any static member or the first instance
		/// construction, as the runtime guarantees. The dictionaries must be created before any
		/// Add. An exception here, such as Dictionary.Add throwing ArgumentException for a
		/// duplicate name or GUID, surfaces as TypeInitializationException and leaves the whole
		/// type unusable for the rest of the application domain.
		/// </summary>
		static AttributeType()
		{
            // The comparer is what makes name lookups ignore case. With the default ordinal
            // comparer, Get("CN") would return null because the key is stored as "cn".
            g_attributesByName = new Dictionary<string, AttributeType>(StringComparer.InvariantCultureIgnoreCase);
            g_attributesBySchemaId = new Dictionary<Guid, AttributeType>();

            // A single variable is reused, but each entry gets a fresh instance through new before
            // its fields are set. The dictionaries hold references, so setting fields on an
            // instance that was already added would change that registered entry.
            AttributeType attr;

            // Unknown attribute
            attr = new AttributeType();
            // The placeholder gets a string value type but, unlike the other entries, no native
            // type, so NativeType is null for Unknown. Code reading NativeType from an arbitrary
            // entry must allow for that.
            attr.m_name = ATTR_UNKNOWN;
            attr.m_guid = Guid.Empty;
            attr.m_type = typeof(string);
            attr.m_isComputed = false;

            // Both indexes are filled right after the fields, so each entry is complete when it
            // becomes reachable. Add throws on a duplicate key, so a second entry with this name
            // in any letter case would stop the static constructor.
            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            // DC Attributes
            attr = new AttributeType();
            attr.m_name = ATTR_DNS_HOSTNAME;
            // GUID literals are parsed here, once, when the class initializes. A malformed literal
            // would throw FormatException and abort the whole catalogue. Entries that have their
            // own GUID are added to both dictionaries.
            attr.m_guid = new Guid("72e39547-7b18-11d1-adef-00c04fd8d5cd");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DS_SERVICE_NAME;
            attr.m_guid = Guid.Empty;
            // Inside typeof, DistinguishedName resolves to the type, not to the static property of
            // the same name declared further down, because typeof only considers types. The pair
            // records DistinguishedName as the value type and string as the native form.
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            // This entry and the root entries that follow it carry Guid.Empty, the key the Unknown
            // entry already holds. They are therefore added to the name dictionary alone; adding
            // them to the GUID index too would throw ArgumentException for a duplicate key.
            // Get("dsServiceName") finds this entry, but no GUID lookup returns it.
            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DEFAULT_NAMING_CONTEXT;
            attr.m_guid = Guid.Empty;
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ROOT_DOMAIN_NAMING_CONTEXT;
            attr.m_guid = Guid.Empty;
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_CONFIG_NAMING_CONTEXT;
            attr.m_guid = Guid.Empty;
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SCHEMA_NAMING_CONTEXT;
            attr.m_guid = Guid.Empty;
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_NAMING_CONTEXTS;
            attr.m_guid = Guid.Empty;
            // This is a multi-valued entry: both slots are arrays, DistinguishedName[] over
            // string[]. It is name-only like the other entries with Guid.Empty around it.
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_FOREST_FUNC;
            attr.m_guid = Guid.Empty;
            // Numeric flags and levels are catalogued as int in both slots, so ValueType and
            // NativeType agree and no mapping is implied.
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_IS_GC_READY;
            attr.m_guid = Guid.Empty;
            attr.m_type = typeof(bool);
            attr.m_nativeType = typeof(bool);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_CURRENT_TIME;
            attr.m_guid = Guid.Empty;
            // currentTime is catalogued as string in both slots, not as DateTime. Only
            // createTimeStamp and whenCreated use DateTime in this catalogue.
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_HIGHEST_COMMITTED_USN;
            attr.m_guid = Guid.Empty;
            // Update-sequence counters are long in both slots. uSNChanged and uSNCreated below use
            // long as well, but are marked computed.
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_NAME;
            attr.m_guid = new Guid("bf967a0e-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;
            // The check casts the value with as string, so a non-string gives null and fails just
            // like null or a string with no characters. For example, Rdn.IsValid("Sales") is true
            // and Rdn.IsValid(42) is false. This is the only checker the static constructor
            // assigns, so IsValid on any other entry returns true whatever the value.
            attr.m_isValidChecker = delegate ( object value )
            {
                return !String.IsNullOrEmpty(value as string);
            };

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_CANONICAL_NAME;
            attr.m_guid = new Guid("9a7ad945-ca53-11d1-bbd0-0080c76670c0");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            // First entry marked as computed. The flag only travels with the entry; see
            // IsComputedValue.
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_CN;
            attr.m_guid = new Guid("bf96793f-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OU;
            attr.m_guid = new Guid("bf9679f0-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DN;
            attr.m_guid = new Guid("bf9679e4-0de6-11d0-a285-00aa003049e2");
            // Same DistinguishedName-over-string pairing as the root naming-context entries, but
            // this entry has its own GUID and so is also reachable through Get(Guid).
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DESCIPTION;
            attr.m_guid = new Guid("bf967950-0de6-11d0-a285-00aa003049e2");
            // description is catalogued as multi-valued, string[] in both slots. A caller
            // expecting a single string gets an array type from ValueType here.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DISPLAY_NAME;
            attr.m_guid = new Guid("bf967953-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OBJ_CATEGORY;
            attr.m_guid = new Guid("26d97369-6070-11d1-a9c6-0000f80367c1");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OBJ_CLASS;
            attr.m_guid = new Guid("bf9679e5-0de6-11d0-a285-00aa003049e2");
            // objectClass pairs ClassType[] with string[], one string per class name in native
            // form. ClassType is used here only as a Type token.
            attr.m_type = typeof(ClassType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OBJ_GUID;
            attr.m_guid = new Guid("bf9679e7-0de6-11d0-a285-00aa003049e2");
            // Binary attributes pair a structured value type with byte[]. Here it is Guid over
            // byte[]; schemaIDGUID below uses the same pairing.
            attr.m_type = typeof(Guid);
            attr.m_nativeType = typeof(byte[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OBJ_SID;
            attr.m_guid = new Guid("bf9679e8-0de6-11d0-a285-00aa003049e2");
            // The typeof refers to the SecurityIdentifier type imported from
            // System.Security.Principal, not to the static SecurityIdentifier property declared
            // below. The native form is a single byte[].
            attr.m_type = typeof(SecurityIdentifier);
            attr.m_nativeType = typeof(byte[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SID_HISTORY;
            attr.m_guid = new Guid("17eb4278-d167-11d0-b002-0000f80367c1");
            // Multi-valued binary attribute: SecurityIdentifier[] over byte[][], so each value is
            // its own byte array.
            attr.m_type = typeof(SecurityIdentifier[]);
            attr.m_nativeType = typeof(byte[][]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SYS_FLAGS;
            attr.m_guid = new Guid("e0fa1e62-9b45-11d0-afdd-00c04fd930c9");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ALLOWED_ATTR;
            attr.m_guid = new Guid("9a7ad940-ca53-11d1-bbd0-0080c76670c0");
            // The value type is this class itself: the native values are attribute names in
            // string[], paired with AttributeType[]. The entry is also marked computed.
            attr.m_type = typeof(AttributeType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ALLOWED_ATTR_EFFECTIVE;
            attr.m_guid = new Guid("9a7ad941-ca53-11d1-bbd0-0080c76670c0");
            attr.m_type = typeof(AttributeType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ALLOWED_CLASS;
            attr.m_guid = new Guid("9a7ad942-ca53-11d1-bbd0-0080c76670c0");
            // Child-class lists use ClassType[] over string[]. This entry and the effective
            // variant below are marked computed.
            attr.m_type = typeof(ClassType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ALLOWED_CLASS_EFFECTIVE;
            attr.m_guid = new Guid("9a7ad943-ca53-11d1-bbd0-0080c76670c0");
            attr.m_type = typeof(ClassType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_CREATE_TIMESTAMP;
            attr.m_guid = new Guid("2df90d73-009f-11d2-aa4c-00c04fd7d83a");
            // createTimeStamp and whenCreated are the only entries with DateTime in both slots.
            // Both are computed.
            attr.m_type = typeof(DateTime);
            attr.m_nativeType = typeof(DateTime);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_WHEN_CREATED;
            attr.m_guid = new Guid("bf967a78-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(DateTime);
            attr.m_nativeType = typeof(DateTime);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MASTERED_BY;
            attr.m_guid = new Guid("e48e64e0-12c9-11d3-9102-00c04fd91ab1");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            // masteredBy is a computed, multi-valued distinguished-name entry, DistinguishedName[]
            // over string[].
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ADMIN_DESCRIPTION;
            attr.m_guid = new Guid("bf967919-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_WWW_HOME_PAGE;
            attr.m_guid = new Guid("bf967a7a-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_USN_CHANGED;
            attr.m_guid = new Guid("bf967a6f-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            // Computed counter: long in both slots, like highestCommittedUSN, but flagged as
            // computed.
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_USN_CREATED;
            attr.m_guid = new Guid("bf967a70-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MANAGED_OBJECTS;
            attr.m_guid = new Guid("0296c124-40da-11d1-a9c0-0000f80367c1");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            // managedObjects is computed and multi-valued; it pairs DistinguishedName[] with
            // string[]. Compare it with managedBy further down, which is single-valued and not
            // computed.
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LDAP_DISPLAY_NAME;
            attr.m_guid = new Guid("bf96799a-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_RDN_ATT_ID;
            attr.m_guid = new Guid("bf967a0f-0de6-11d0-a285-00aa003049e2");
            // Single-valued reference to another attribute: the native string is paired with
            // AttributeType as the value type.
            attr.m_type = typeof(AttributeType);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MAY_CONTAIN;
            attr.m_guid = new Guid("bf9679bf-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(AttributeType[]);
            attr.m_nativeType = typeof(string[]);
            // The four containment lists (mayContain, systemMayContain, mustContain,
            // systemMustContain) all pair AttributeType[] with string[]. None of them is marked
            // computed, unlike allowedAttributes.
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SYS_MAY_CONTAIN;
            attr.m_guid = new Guid("bf967a44-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(AttributeType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MUST_CONTAIN;
            attr.m_guid = new Guid("bf9679d3-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(AttributeType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SYS_MUST_CONTAIN;
            attr.m_guid = new Guid("bf967a45-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(AttributeType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_AUX_CLASS;
            attr.m_guid = new Guid("bf96792c-0de6-11d0-a285-00aa003049e2");
            // Auxiliary-class lists pair ClassType[] with string[]. The single-valued subClassOf
            // below pairs ClassType with string.
            attr.m_type = typeof(ClassType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SYS_AUX_CLASS;
            attr.m_guid = new Guid("bf967a43-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(ClassType[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SCHEMA_ID_GUID;
            attr.m_guid = new Guid("bf967923-0de6-11d0-a285-00aa003049e2");
            // Guid over byte[], the same pairing as objectGUID.
            attr.m_type = typeof(Guid);
            attr.m_nativeType = typeof(byte[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_IS_SINGLE_VALUE;
            attr.m_guid = new Guid("bf967992-0de6-11d0-a285-00aa003049e2");
            // Boolean attributes are bool in both slots.
            attr.m_type = typeof(bool);
            attr.m_nativeType = typeof(bool);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SUBCLASS_OF;
            attr.m_guid = new Guid("bf967a3b-0de6-11d0-a285-00aa003049e2");
            // Single-valued class reference, ClassType over string.
            attr.m_type = typeof(ClassType);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DEFAULT_SD;
            attr.m_guid = new Guid("807a6d30-1669-11d0-a064-00aa006c33ed");
            // Stored as string in both slots; no structured descriptor type is associated.
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DS_UI_ADMIN_NOTIFICATION;
            attr.m_guid = new Guid("f6ea0a94-6f91-11d2-9905-0000f87a57d4");
            // Multi-valued string lists use string[] in both slots, as does adminPropertyPages
            // below.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ADMIN_PROPERTY_PAGES;
            attr.m_guid = new Guid("52458038-ca6a-11d0-afff-0000f80367c1");
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DNS_ROOT;
            attr.m_guid = new Guid("bf967959-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_NCNAME;
            attr.m_guid = new Guid("bf9679d6-0de6-11d0-a285-00aa003049e2");
            // nCName uses DistinguishedName over string, like the root naming-context entries, but
            // with its own GUID, so a GUID lookup can reach it.
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_NETBIOS_NAME;
            attr.m_guid = new Guid("bf9679d8-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);
            
            attr = new AttributeType();
            attr.m_name = ATTR_TRUST_PARENT;
            attr.m_guid = new Guid("b000ea7a-a086-11d0-afdd-00c04fd930c9");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OPTIONS;
            attr.m_guid = new Guid("f0f8ffab-1191-11d0-a060-00aa006c33ed");
            // options and the trust attributes below are int in both slots. trustPartner is a
            // plain string.
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TRUST_ATTR;
            attr.m_guid = new Guid("80a67e5a-9f22-11d0-afdd-00c04fd930c9");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TRUST_TYPE;
            attr.m_guid = new Guid("bf967a60-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TRUST_PARTNER;
            attr.m_guid = new Guid("bf967a5d-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TRUST_DIRECTION;
            attr.m_guid = new Guid("bf967a5c-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SECURITY_IDENTIFIER;
            attr.m_guid = new Guid("bf967a2f-0de6-11d0-a285-00aa003049e2");
            // Same SecurityIdentifier-over-byte[] pairing as objectSid, under a different name and
            // GUID.
            attr.m_type = typeof(SecurityIdentifier);
            attr.m_nativeType = typeof(byte[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DC;
            attr.m_guid = new Guid("19195a55-6da0-11d0-afd3-00c04fd930c9");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_BEHAVIOR_VER;
            // The name contains hyphens; the name dictionary treats it as an ordinary string key,
            // so Get("msds-behavior-version") finds this entry.
            attr.m_guid = new Guid("d31a8757-2447-4545-8081-3bb610cacbf2");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_NT_MIXED_DOMAIN;
            attr.m_guid = new Guid("3e97891f-8c01-11d0-afda-00c04fd930c9");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_FSMO_ROLE_OWNER;
            attr.m_guid = new Guid("66171887-8f3c-11d0-afda-00c04fd930c9");
            // Single-valued distinguished name (DistinguishedName over string), registered in both
            // indexes.
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            // Domain
            attr = new AttributeType();
            attr.m_name = ATTR_PWD_HISTORY_LENGTH;
            attr.m_guid = new Guid("bf967a09-0de6-11d0-a285-00aa003049e2");
            // The password and lockout policy counts are int in both slots.
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MIN_PWD_LEGNTH;
            attr.m_guid = new Guid("bf9679c3-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LOCKOUT_THRESHOLD;
            attr.m_guid = new Guid("bf9679a6-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LOCKOUT_OBSERVATION_WINDOW;
            attr.m_guid = new Guid("bf9679a4-0de6-11d0-a285-00aa003049e2");
            // The observation window is long in both slots, like the other interval and time
            // entries here; none of them uses TimeSpan or DateTime.
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_PWD_PROPERTIES;
            attr.m_guid = new Guid("bf967a0b-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            // User
            attr = new AttributeType();
            attr.m_name = ATTR_GIVEN_NAME;
            attr.m_guid = new Guid("f0f8ff8e-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_HOME_PHONE;
            attr.m_guid = new Guid("f0f8ffa1-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LOCATION;
            attr.m_guid = new Guid("09dcb79f-165f-11d0-a064-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_EMPLOYEE_ID;
            attr.m_guid = new Guid("bf967962-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DEPARTMENT;
            attr.m_guid = new Guid("bf96794f-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_INITIALS;
            attr.m_guid = new Guid("f0f8ff90-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SN;
            attr.m_guid = new Guid("bf967a41-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_UID;
            attr.m_guid = new Guid("0bb0fca0-1e89-429f-901a-1413894d9f59");
            // uid is multi-valued here (string[]), while uidNumber and gidNumber below are single
            // ints.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_UIDNUMBER;
            attr.m_guid = new Guid("850fcc8f-9c6b-47e1-b671-7c654be4d5b3");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_GIDNUMBER;
            attr.m_guid = new Guid("c5b95f0c-ec9e-41c4-849c-b46597ed6696");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LOGIN_SHELL;
            attr.m_guid = new Guid("a553d12c-3231-4c5e-8adf-8d189697721e");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_GECOS;
            attr.m_guid = new Guid("a3e03f1f-1d55-4253-a0af-30c2a784e46e");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_UNIX_HOME_DIR;
            attr.m_guid = new Guid("bc2dba12-000f-464d-bf1d-0808465d8843");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_UNIX_USER_PW;
            attr.m_guid = new Guid("612cb747-c0e8-4f92-9221-fdd5f15b550d");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_USER_ACC_CONTROL;
            attr.m_guid = new Guid("bf967a68-0de6-11d0-a285-00aa003049e2");
            // In typeof, UserAccountControl resolves to a type, not to the static property of the
            // same name. The pair records an int native value with that type as ValueType.
            attr.m_type = typeof(UserAccountControl);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_PWD_LAST_SET;
            attr.m_guid = new Guid("bf967a0a-0de6-11d0-a285-00aa003049e2");
            // pwdLastSet is long in both slots, like lastLogonTimestamp, accountExpires,
            // lockoutTime, minPwdAge and maxPwdAge below.
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_USER_PRINCIPLE_NAME;
            attr.m_guid = new Guid("28630ebb-41d5-11d1-a9c1-0000f80367c1");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TOKEN_GROUP;
            attr.m_guid = new Guid("b7c69e6d-2cc7-11d2-854e-00a0c983f608");
            attr.m_type = typeof(SecurityIdentifier[]);
            attr.m_nativeType = typeof(byte[][]);
            // The three token-group entries are all computed and all pair SecurityIdentifier[]
            // with byte[][], one byte array per SID value.
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TGGAU;
            attr.m_guid = new Guid("46a9b11d-60ae-405a-b7e8-ff8a58d456d2");
            attr.m_type = typeof(SecurityIdentifier[]);
            attr.m_nativeType = typeof(byte[][]);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TGNoGCAcceptable;
            attr.m_guid = new Guid("040fc392-33df-11d2-98b2-0000f87a57d4");
            attr.m_type = typeof(SecurityIdentifier[]);
            attr.m_nativeType = typeof(byte[][]);
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_PRIMARY_GROUP_ID;
            attr.m_guid = new Guid("bf967a00-0de6-11d0-a285-00aa003049e2");
            // int in both slots. The PrimaryGroupId property exposes this entry.
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ALT_SECURITY_ID;
            attr.m_guid = new Guid("00fbf30c-91fe-11d1-aebc-0000f80367c1");
            // Multi-valued string entry; it is not converted to a structured type.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SAM_ACC_NAME;
            attr.m_guid = new Guid("3e0abfd0-126a-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MAIL;
            attr.m_guid = new Guid("bf967961-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_UIDNUMBER;
            attr.m_guid = new Guid("8e1431b1-f885-4f4b-ad17-fe93aaf18395");
            // The msSFU30 number entries are int in both slots; the other msSFU30 entries are
            // single strings.
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_NAME;
            attr.m_guid = new Guid("16c5d1d3-35c2-4061-a870-a5cefda804f0");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_LOGIN_SHELL;
            attr.m_guid = new Guid("60c76413-4c78-4ec1-a16b-0ce251f80d5e");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_HOME_DIR;
            attr.m_guid = new Guid("48b2e7f7-2364-4cc5-89bf-36f959fa8b6b");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_GIDNUMBER;
            attr.m_guid = new Guid("5e717e27-a9ea-4035-a848-f3c937e505f7");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_NIS_DOMAIN;
            attr.m_guid = new Guid("9ee3b2e3-c7f3-45f8-8c9f-1382be4984d2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_PW;
            attr.m_guid = new Guid("d44f88ae-42e3-4805-bc5b-bb3a98a712ae");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SFU30_GECOS;
            attr.m_guid = new Guid("39183512-e109-4e0e-b096-2a0507b77b7b");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SERVICE_PRINCIPAL_NAME;
            attr.m_guid = new Guid("f3a64788-5306-11d1-a9c5-0000f80367c1");
            // Multi-valued: string[] in both slots.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LAST_LOGON_TIMESTAMP;
            attr.m_guid = new Guid("c0e20a04-0e5a-4ff3-9482-5efeaecd7060");
            // Time-like value kept as long in both slots rather than DateTime.
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_ACCOUNT_EXPIRES;
            attr.m_guid = new Guid("bf967915-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LOCKOUT_DURATION;
            attr.m_guid = new Guid("bf9679a5-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LOCKOUT_TIME;
            attr.m_guid = new Guid("28630ebf-41d5-11d1-a9c1-0000f80367c1");
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MIN_PWD_AGE;
            attr.m_guid = new Guid("bf9679c2-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MAX_PWD_AGE;
            attr.m_guid = new Guid("bf9679bb-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(long);
            attr.m_nativeType = typeof(long);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_PHYSICAL_DELIVERY_OFFICE_NAME;
            attr.m_guid = new Guid("bf9679f7-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TELEPHONE_NUMBER;
            attr.m_guid = new Guid("bf967a49-0de6-11d0-a285-00aa003049e2");
            // This entry is a single string. Its multi-valued counterpart, OtherTelephone, is
            // next.
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OTHER_TELEPHONE;
            attr.m_guid = new Guid("f0f8ffa5-1191-11d0-a060-00aa006c33ed");
            // Each of the other* phone, pager, mobile and fax entries is string[], while its
            // primary counterpart is a single string.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_URL;
            attr.m_guid = new Guid("9a9a0221-4a5b-11d1-a9c3-0000f80367c1");
            // url is multi-valued, unlike wWWHomePage, which is a single string.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_STREET_ADDRESS;
            attr.m_guid = new Guid("f0f8ff84-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_POST_OFFICE_BOX;
            attr.m_guid = new Guid("bf9679fb-0de6-11d0-a285-00aa003049e2");
            // postOfficeBox is string[], while streetAddress and postalCode are single strings.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_LOCALITY;
            attr.m_guid = new Guid("bf9679a2-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_STATE;
            attr.m_guid = new Guid("bf967a39-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_POSTAL_CODE;
            attr.m_guid = new Guid("bf9679fd-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_COUNTRY;
            attr.m_guid = new Guid("f0f8ffa7-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OTHER_HOME_PHONE;
            attr.m_guid = new Guid("f0f8ffa2-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_PAGER;
            attr.m_guid = new Guid("f0f8ffa6-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OTHER_PAGER;
            attr.m_guid = new Guid("f0f8ffa4-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MOBILE;
            attr.m_guid = new Guid("f0f8ffa3-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OTHER_MOBILE;
            attr.m_guid = new Guid("0296c11e-40da-11d1-a9c0-0000f80367c1");
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_FACSIMILE_TELE_NO;
            attr.m_guid = new Guid("bf967974-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OTHER_FACSIMILE_TELE_NO;
            attr.m_guid = new Guid("0296c11d-40da-11d1-a9c0-0000f80367c1");
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_IP_PHONE;
            attr.m_guid = new Guid("4d146e4a-48d4-11d1-a9c3-0000f80367c1");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OTHER_IP_PHONE;
            attr.m_guid = new Guid("4d146e4b-48d4-11d1-a9c3-0000f80367c1");
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_TITLE;
            attr.m_guid = new Guid("bf967a55-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_COMPANY;
            attr.m_guid = new Guid("f0f8ff88-1191-11d0-a060-00aa006c33ed");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MANAGER;
            attr.m_guid = new Guid("bf9679b5-0de6-11d0-a285-00aa003049e2");
            // manager is a single DistinguishedName over string. directReports below is the
            // multi-valued DistinguishedName[] over string[].
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_DIRECT_REPORTS;
            attr.m_guid = new Guid("bf967a1c-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_PROFILE_PATH;
            attr.m_guid = new Guid("bf967a05-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SCRIPT_PATH;
            attr.m_guid = new Guid("bf9679a8-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_HOME_DIR;
            attr.m_guid = new Guid("bf967985-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_HOME_DRIVE;
            attr.m_guid = new Guid("bf967986-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSNP_ALLOW_DIALIN;
            attr.m_guid = new Guid("db0c9085-c1f2-11d1-bbc5-0080c76670c0");
            // bool in both slots.
            attr.m_type = typeof(bool);
            attr.m_nativeType = typeof(bool);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSNP_CALLING_STATION_ID;
            attr.m_guid = new Guid("db0c9089-c1f2-11d1-bbc5-0080c76670c0");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MS_RADIUS_SERVICE_TYPE;
            attr.m_guid = new Guid("db0c90b6-c1f2-11d1-bbc5-0080c76670c0");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MS_RADIUS_CALLBACK_NUMBER;
            attr.m_guid = new Guid("db0c909c-c1f2-11d1-bbc5-0080c76670c0");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MS_RADIUS_FRAMED_IP_ADDRESS;
            attr.m_guid = new Guid("db0c90a4-c1f2-11d1-bbc5-0080c76670c0");
            // The framed IP address is catalogued as int in both slots, not as a string or address
            // type.
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MS_RADIUS_FRAMED_ROUTE;
            attr.m_guid = new Guid("db0c90a9-c1f2-11d1-bbc5-0080c76670c0");
            // Multi-valued string entry, string[] in both slots.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            // Group
            attr = new AttributeType();
            attr.m_name = ATTR_GROUP_TYPE;
            attr.m_guid = new Guid("9a9a021e-4a5b-11d1-a9c3-0000f80367c1");
            // In typeof, GroupType resolves to a type, not to the static GroupType property. The
            // native value is an int.
            attr.m_type = typeof(GroupType);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MEMBER;
            attr.m_guid = new Guid("bf9679c0-0de6-11d0-a285-00aa003049e2");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;
            // This is the only entry flagged as large data. IsLargeData exposes the flag, and
            // deserialization restores it from this entry by name.
            attr.m_isLargeData = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MEMBER_OF;
            attr.m_guid = new Guid("bf967991-0de6-11d0-a285-00aa003049e2");
            // memberOf has the same DistinguishedName[] over string[] pairing as member, but it is
            // not flagged as large data.
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_PRIMARY_GROUP_TOKEN;
            attr.m_guid = new Guid("c0ed8738-7efd-4481-84d9-66d2db8be369");
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            // Computed int, in both slots.
            attr.m_isComputed = true;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            // Computer
            attr = new AttributeType();
            attr.m_name = ATTR_OS;
            // The operating-system entries are all single strings, in both slots.
            attr.m_guid = new Guid("3e978925-8c01-11d0-afda-00c04fd930c9");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OS_VERSION;
            attr.m_guid = new Guid("3e978926-8c01-11d0-afda-00c04fd930c9");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OS_SERVICE_PACK;
            attr.m_guid = new Guid("3e978927-8c01-11d0-afda-00c04fd930c9");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_OS_HOTFIX;
            attr.m_guid = new Guid("bd951b3c-9c96-11d0-afdd-00c04fd930c9");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            // Site
            attr = new AttributeType();
            attr.m_name = ATTR_KEYWORDS;
            attr.m_guid = new Guid("bf967993-0de6-11d0-a285-00aa003049e2");
            // Multi-valued: string[] in both slots.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            // Computer: multi-valued "key:value" data (join time, license type, ...); known
            // by name only
            attr = new AttributeType();
            attr.m_name = ATTR_POSTAL_ADDRESS;
            attr.m_guid = Guid.Empty;
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MANAGED_BY;
            attr.m_guid = new Guid("0296c120-40da-11d1-a9c0-0000f80367c1");
            // managedBy is a single DistinguishedName over string and is not computed, unlike
            // managedObjects.
            attr.m_type = typeof(DistinguishedName);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_SERVICE_BINDING_INFORMATION;
            attr.m_guid = new Guid("b7b1311c-b82e-11d0-afee-0000f80367c1");
            // Multi-valued: string[] in both slots.
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_APPLICATION_NAME;
            attr.m_guid = new Guid("db5b0728-6208-4876-83b7-95d3e5695275");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_APPLICATION_DATA;
            attr.m_guid = new Guid("503fc3e8-1cc6-461a-99a3-9eee04f402a7");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_APPLICATION_VERSION;
            attr.m_guid = new Guid("7184a120-3ac4-47ae-848f-fe0ab20784d4");
            attr.m_type = typeof(string);
            attr.m_nativeType = typeof(string);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_MEMBERS_FOR_AZ_ROLE;
            // These GUID literals are upper case. Guid parsing ignores hex letter case, so they
            // produce the same values as lower-case text would.
            attr.m_guid = new Guid("F231DDD7-5367-40F7-9596-3081D728DD8C");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_MEMBERS_FOR_AZ_ROLE_BL;
            attr.m_guid = new Guid("40FBB282-CD62-4E2C-93BA-E8B90E4D8984");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_TASKS_FOR_AZ_ROLE;
            attr.m_guid = new Guid("65ADA4E0-1591-406F-A69F-59FDE4B22A38");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_AZ_OPERATION_ID;
            attr.m_guid = new Guid("a5f3b553-5d76-4cbe-ba3f-4312152cab18");
            // int in both slots. The neighbouring msDS-Az entries are strings, DistinguishedName[]
            // lists or bool.
            attr.m_type = typeof(int);
            attr.m_nativeType = typeof(int);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_AZ_SCOPE_NAME;
            attr.m_guid = new Guid("2894E62B-E3FE-4E92-BF60-0779D2463278");
            // This name entry is catalogued as DistinguishedName[] over string[], like the role
            // and task lists around it.
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_MSDS_OPERATIONS_FOR_AZ_TASK;
            attr.m_guid = new Guid("DE7F5478-99B4-4695-9E43-9F0F6B7326AA");
            attr.m_type = typeof(DistinguishedName[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name =  ATTR_MSDS_TASK_IS_ROLE_DEFINITION;
            attr.m_guid = new Guid("7b078544-6c82-4fe9-872f-ff48ad2b2e26");
            attr.m_type = typeof(bool);
            attr.m_nativeType = typeof(bool);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);

            attr = new AttributeType();
            attr.m_name = ATTR_WBEM_PATH;
            attr.m_guid = new Guid("244b2970-5abd-11d0-afd2-00c04fd930c9");
            attr.m_type = typeof(string[]);
            attr.m_nativeType = typeof(string[]);
            attr.m_isComputed = false;

            g_attributesByName.Add(attr.AttributeName, attr);
            // Last registration. When adding an entry, set every field before the Add calls. Add
            // it to the GUID index only if its GUID is not already a key there, or the static
            // constructor throws.
            g_attributesBySchemaId.Add(attr.SchemaGuid, attr);
        }

        #region Predefined Attributes
        /// <summary>
        /// This and the following accessors index the name dictionary with the matching constant
        /// and return the shared instance. Repeated calls therefore give the same object, and
        /// DnsHostName == AttributeType.Get("dnshostname") holds. The indexer throws
        /// KeyNotFoundException for a key that was never added, so each constant used here must be
        /// registered in the static constructor.
        /// </summary>
        public static AttributeType Unknown
        {
            get { return g_attributesByName[ATTR_UNKNOWN]; }
        }

        public static AttributeType DnsHostName
        {
            // The catalogue entry here has a real GUID, so Get(Guid) with that GUID returns this
            // same instance.
            get { return g_attributesByName[ATTR_DNS_HOSTNAME]; }
        }

        public static AttributeType DSServiceName
        {
            // This entry is name-only, so it can be reached through this property or Get(string)
            // but not through Get(Guid).
            get { return g_attributesByName[ATTR_DS_SERVICE_NAME]; }
        }

        public static AttributeType DefaultNamingContext
        {
            get { return g_attributesByName[ATTR_DEFAULT_NAMING_CONTEXT]; }
        }

        public static AttributeType RootDomainNamingContext
        {
            get { return g_attributesByName[ATTR_ROOT_DOMAIN_NAMING_CONTEXT]; }
        }

        public static AttributeType ConfigurationNamingContext
        {
            get { return g_attributesByName[ATTR_CONFIG_NAMING_CONTEXT]; }
        }

        public static AttributeType SchemaNamingContext
        {
            get { return g_attributesByName[ATTR_SCHEMA_NAMING_CONTEXT]; }
        }

        public static AttributeType NamingContexts
        {
            // Returns the multi-valued naming-contexts entry, DistinguishedName[] over string[].
            get { return g_attributesByName[ATTR_NAMING_CONTEXTS]; }
        }

        public static AttributeType ForestFunctionality
        {
            get { return g_attributesByName[ATTR_FOREST_FUNC]; }
        }

        public static AttributeType IsGlobalCatalogReady
        {
            get { return g_attributesByName[ATTR_IS_GC_READY]; }
        }

        public static AttributeType CurrentTime
        {
            get { return g_attributesByName[ATTR_CURRENT_TIME]; }
        }

        public static AttributeType HighestCommittedUSN
        {
            get { return g_attributesByName[ATTR_HIGHEST_COMMITTED_USN]; }
        }

        public static AttributeType Rdn
        {
            // Returns the entry registered as "name", the one with the string check. It is not an
            // entry named after the property.
            get { return g_attributesByName[ATTR_NAME]; }
        }

        public static AttributeType CanonicalName
        {
            get { return g_attributesByName[ATTR_CANONICAL_NAME]; }
        }

        public static AttributeType CommonName
        {
            get { return g_attributesByName[ATTR_CN]; }
        }

        public static AttributeType OU
        {
            get { return g_attributesByName[ATTR_OU]; }
        }

        public static AttributeType DistinguishedName
        {
            // This property shares its name with the DistinguishedName type. In expression
            // position inside this class, DistinguishedName means this property; inside typeof it
            // means the type.
            get { return g_attributesByName[ATTR_DN]; }
        }

        public static AttributeType Description
        {
            get { return g_attributesByName[ATTR_DESCIPTION]; }
        }

        public static AttributeType DisplayName
        {
            get { return g_attributesByName[ATTR_DISPLAY_NAME]; }
        }

        public static AttributeType ObjectCategory
        {
            get { return g_attributesByName[ATTR_OBJ_CATEGORY]; }
        }

        public static AttributeType ObjectClass
        {
            get { return g_attributesByName[ATTR_OBJ_CLASS]; }
        }

        public static AttributeType ObjectGuid
        {
            // ValueType is Guid and NativeType is byte[] on the returned entry.
            get { return g_attributesByName[ATTR_OBJ_GUID]; }
        }

        public static AttributeType ObjectSid
        {
            // ValueType is SecurityIdentifier and NativeType is byte[] on the returned entry.
            get { return g_attributesByName[ATTR_OBJ_SID]; }
        }

        public static AttributeType SidHistory
        {
            get { return g_attributesByName[ATTR_SID_HISTORY]; }
        }

        public static AttributeType SystemFlags
        {
            get { return g_attributesByName[ATTR_SYS_FLAGS]; }
        }

        public static AttributeType AllowedAttributes
        {
            // The returned entry is computed, and its value type is AttributeType[].
            get { return g_attributesByName[ATTR_ALLOWED_ATTR]; }
        }

        public static AttributeType AllowedAttributesEffective
        {
            get { return g_attributesByName[ATTR_ALLOWED_ATTR_EFFECTIVE]; }
        }

        public static AttributeType AllowedChildClasses
        {
            get { return g_attributesByName[ATTR_ALLOWED_CLASS]; }
        }

        public static AttributeType AllowedChildClassesEffective
        {
            get { return g_attributesByName[ATTR_ALLOWED_CLASS_EFFECTIVE]; }
        }

        public static AttributeType CreateTimeStamp
        {
            get { return g_attributesByName[ATTR_CREATE_TIMESTAMP]; }
        }

        public static AttributeType WhenCreated
        {
            get { return g_attributesByName[ATTR_WHEN_CREATED]; }
        }

        public static AttributeType MasteredBy
        {
            get { return g_attributesByName[ATTR_MASTERED_BY]; }
        }

        public static AttributeType AdminDescription
        {
            get { return g_attributesByName[ATTR_ADMIN_DESCRIPTION]; }
        }

        public static AttributeType WWWHomePage
        {
            get { return g_attributesByName[ATTR_WWW_HOME_PAGE]; }
        }

        public static AttributeType USNChanged
        {
            get { return g_attributesByName[ATTR_USN_CHANGED]; }
        }

        public static AttributeType USNCreated
        {
            get { return g_attributesByName[ATTR_USN_CREATED]; }
        }

        public static AttributeType ManagedObjects
        {
            get { return g_attributesByName[ATTR_MANAGED_OBJECTS]; }
        }

        public static AttributeType LdapDisplayName
        {
            get { return g_attributesByName[ATTR_LDAP_DISPLAY_NAME]; }
        }

        public static AttributeType RdnAttId
        {
            // The value type is AttributeType, so a value of this attribute names another
            // attribute.
            get { return g_attributesByName[ATTR_RDN_ATT_ID]; }
        }

        public static AttributeType MayContain
        {
            get { return g_attributesByName[ATTR_MAY_CONTAIN]; }
        }

        public static AttributeType SystemMayContain
        {
            get { return g_attributesByName[ATTR_SYS_MAY_CONTAIN]; }
        }

        public static AttributeType MustContain
        {
            get { return g_attributesByName[ATTR_MUST_CONTAIN]; }
        }

        public static AttributeType SystemMustContain
        {
            get { return g_attributesByName[ATTR_SYS_MUST_CONTAIN]; }
        }

        public static AttributeType AuxiliaryClass
        {
            get { return g_attributesByName[ATTR_AUX_CLASS]; }
        }

        public static AttributeType SystemAuxiliaryClass
        {
            get { return g_attributesByName[ATTR_SYS_AUX_CLASS]; }
        }

        public static AttributeType SchemaIDGuid
        {
            get { return g_attributesByName[ATTR_SCHEMA_ID_GUID]; }
        }

        public static AttributeType IsSingleValued
        {
            get { return g_attributesByName[ATTR_IS_SINGLE_VALUE]; }
        }

        public static AttributeType SubClassOf
        {
            get { return g_attributesByName[ATTR_SUBCLASS_OF]; }
        }

        // since Windows 2000
        public static AttributeType DefaultSecurityDescriptor
        {
            get { return g_attributesByName[ATTR_DEFAULT_SD]; }
        }

        // since Windows 2000
        public static AttributeType DnsRoot
        {
            get { return g_attributesByName[ATTR_DNS_ROOT]; }
        }

        // since Windows 2000
        public static AttributeType NCName
        {
            get { return g_attributesByName[ATTR_NCNAME]; }
        }

        // since Windows 2000
        public static AttributeType NetBiosName
        {
            get { return g_attributesByName[ATTR_NETBIOS_NAME]; }
        }

        // since Windows 2000
        public static AttributeType TrustParent
        {
            get { return g_attributesByName[ATTR_TRUST_PARENT]; }
        }

        // since Windows 2000
        public static AttributeType Options
        {
            get { return g_attributesByName[ATTR_OPTIONS]; }
        }

        // since Windows 2000
        public static AttributeType TrustAttributes 
        {
            get { return g_attributesByName[ATTR_TRUST_ATTR]; }
        }

        // since Windows 2000
        public static AttributeType TrustType
        {
            get { return g_attributesByName[ATTR_TRUST_TYPE]; }
        }

        // since Windows 2000
        public static AttributeType TrustPartner
        {
            get { return g_attributesByName[ATTR_TRUST_PARTNER]; }
        }

        // since Windows 2000
        public static AttributeType TrustDirection
        {
            get { return g_attributesByName[ATTR_TRUST_DIRECTION]; }
        }

        // since Windows 2000
        public static AttributeType SecurityIdentifier
        {
            // Shares its name with the SecurityIdentifier type imported from
            // System.Security.Principal; only typeof and type positions refer to the type.
            get { return g_attributesByName[ATTR_SECURITY_IDENTIFIER]; }
        }

        // since Windows 2000
        public static AttributeType DsUiAdminNotification
        {
            get { return g_attributesByName[ATTR_DS_UI_ADMIN_NOTIFICATION]; }
        }

        // since Windows 2000
        public static AttributeType AdminPropertyPages
        {
            get { return g_attributesByName[ATTR_ADMIN_PROPERTY_PAGES]; }
        }

        // for Domain Controller
        public static AttributeType DC
        {
            get { return g_attributesByName[ATTR_DC]; }
        }

        // for Domain Controller
        public static AttributeType MSDSBehaviorVersion
        {
            get { return g_attributesByName[ATTR_MSDS_BEHAVIOR_VER]; }
        }

        // for Domain Controller
        public static AttributeType NTMixedDomain
        {
            get { return g_attributesByName[ATTR_NT_MIXED_DOMAIN]; }
        }

        // for Domain Controller
        public static AttributeType FsmoRoleOwner
        {
            get { return g_attributesByName[ATTR_FSMO_ROLE_OWNER]; }
        }

        // for Domain
        public static AttributeType PwdHistoryLength
        {
            get { return g_attributesByName[ATTR_PWD_HISTORY_LENGTH]; }
        }

        // for Domain
        public static AttributeType MinPwdLength
        {
            get { return g_attributesByName[ATTR_MIN_PWD_LEGNTH]; }
        }

        // for Domain
        public static AttributeType LockoutThreshold
        {
            get { return g_attributesByName[ATTR_LOCKOUT_THRESHOLD]; }
        }

        // for Domain
        public static AttributeType LockoutObservationWindow
        {
            get { return g_attributesByName[ATTR_LOCKOUT_OBSERVATION_WINDOW]; }
        }

        // for Domain
        public static AttributeType PwdProperties
        {
            get { return g_attributesByName[ATTR_PWD_PROPERTIES]; }
        }

        // for User
        public static AttributeType GivenName
        {
            get { return g_attributesByName[ATTR_GIVEN_NAME]; }
        }

        // for user
        public static AttributeType HomePhone
        {
            get { return g_attributesByName[ATTR_HOME_PHONE]; }
        }

        // for user
        public static AttributeType Location
        {
            get { return g_attributesByName[ATTR_LOCATION]; }
        }

        // for user
        public static AttributeType EmployeeID
        {
            get { return g_attributesByName[ATTR_EMPLOYEE_ID]; }
        }

        // for user
        public static AttributeType Department
        {
            get { return g_attributesByName[ATTR_DEPARTMENT]; }
        }

        // for user
        public static AttributeType Initials
        {
            get { return g_attributesByName[ATTR_INITIALS]; }
        }

        // for user
        public static AttributeType Surname
        {
            get { return g_attributesByName[ATTR_SN]; }
        }

        // for user
        public static AttributeType Uid
        {
            get { return g_attributesByName[ATTR_UID]; }
        }

        // for user
        public static AttributeType UidNumber
        {
            get { return g_attributesByName[ATTR_UIDNUMBER]; }
        }

        // for user
        public static AttributeType GidNumber
        {
            get { return g_attributesByName[ATTR_GIDNUMBER]; }
        }

        // for user
        public static AttributeType LoginShell
        {
            get { return g_attributesByName[ATTR_LOGIN_SHELL]; }
        }

        // for user
        public static AttributeType Gecos
        {
            get { return g_attributesByName[ATTR_GECOS]; }
        }

        // for user
        public static AttributeType UnixHomeDirectory
        {
            get { return g_attributesByName[ATTR_UNIX_HOME_DIR]; }
        }

        // for user
        public static AttributeType UnixUserPassword
        {
            get { return g_attributesByName[ATTR_UNIX_USER_PW]; }
        }

        // for user
        public static AttributeType UserAccountControl
        {
            // Shares its name with the UserAccountControl type used in typeof in the static
            // constructor.
            get { return g_attributesByName[ATTR_USER_ACC_CONTROL]; }
        }

        // for user
        public static AttributeType PwdLastSet
        {
            get { return g_attributesByName[ATTR_PWD_LAST_SET]; }
        }

        // for user
        public static AttributeType UserPrincipalName
        {
            get { return g_attributesByName[ATTR_USER_PRINCIPLE_NAME]; }
        }

        // for user
        public static AttributeType TokenGroups
        {
            // Returns a computed SecurityIdentifier[] entry whose native form is byte[][].
            get { return g_attributesByName[ATTR_TOKEN_GROUP]; }
        }

        // for user
        public static AttributeType TokenGroupsGlobalAndUniversal
        {
            get { return g_attributesByName[ATTR_TGGAU]; }
        }

        // for user
        public static AttributeType TokenGroupsNoGcAcceptable
        {
            get { return g_attributesByName[ATTR_TGNoGCAcceptable]; }
        }

        // for user
        public static AttributeType AltSecurityIdentities
        {
            get { return g_attributesByName[ATTR_ALT_SECURITY_ID]; }
        }

        // for user
        public static AttributeType SamAccountName
        {
            get { return g_attributesByName[ATTR_SAM_ACC_NAME]; }
        }

        // for user
        public static AttributeType Mail
        {
            get { return g_attributesByName[ATTR_MAIL]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30UidNumber
        {
            get { return g_attributesByName[ATTR_SFU30_UIDNUMBER]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30Name
        {
            get { return g_attributesByName[ATTR_SFU30_NAME]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30LoginShell
        {
            get { return g_attributesByName[ATTR_SFU30_LOGIN_SHELL]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30HomeDirectory
        {
            get { return g_attributesByName[ATTR_SFU30_HOME_DIR]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30GidNumber
        {
            get { return g_attributesByName[ATTR_SFU30_GIDNUMBER]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30NisDomain
        {
            get { return g_attributesByName[ATTR_SFU30_NIS_DOMAIN]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30Password
        {
            get { return g_attributesByName[ATTR_SFU30_PW]; }
        }

        // for user. since Windows Server 2003 SFU 3.0
        public static AttributeType MSSFU30Gecos
        {
            get { return g_attributesByName[ATTR_SFU30_GECOS]; }
        }

        // for user
        public static AttributeType ServicePrincipalName
        {
            get { return g_attributesByName[ATTR_SERVICE_PRINCIPAL_NAME]; }
        }

        // for user
        public static AttributeType LastLogonTimestamp
        {
            get { return g_attributesByName[ATTR_LAST_LOGON_TIMESTAMP]; }
        }

        // for user
        public static AttributeType AccountExpires
        {
            get { return g_attributesByName[ATTR_ACCOUNT_EXPIRES]; }
        }

        // for user
        public static AttributeType LockoutDuration
        {
            get { return g_attributesByName[ATTR_LOCKOUT_DURATION]; }
        }

        // for user
        public static AttributeType LockoutTime
        {
            get { return g_attributesByName[ATTR_LOCKOUT_TIME]; }
        }

        // for user
        public static AttributeType MinPwdAge
        {
            get { return g_attributesByName[ATTR_MIN_PWD_AGE]; }
        }

        // for user
        public static AttributeType MaxPwdAge
        {
            get { return g_attributesByName[ATTR_MAX_PWD_AGE]; }
        }

        // for user
        public static AttributeType PhyDeliveryOfficeName
        {
            get { return g_attributesByName[ATTR_PHYSICAL_DELIVERY_OFFICE_NAME]; }
        }

        // for user
        public static AttributeType TelephoneNumber
        {
            get { return g_attributesByName[ATTR_TELEPHONE_NUMBER]; }
        }

        // for user
        public static AttributeType OtherTelephone
        {
            get { return g_attributesByName[ATTR_OTHER_TELEPHONE]; }
        }

        // for user
        public static AttributeType Url
        {
            get { return g_attributesByName[ATTR_URL]; }
        }

        // for user
        public static AttributeType StreetAddress
        {
            get { return g_attributesByName[ATTR_STREET_ADDRESS]; }
        }

        // for user
        public static AttributeType PostOfficeBox
        {
            get { return g_attributesByName[ATTR_POST_OFFICE_BOX]; }
        }

        // for user
        public static AttributeType Locality
        {
            get { return g_attributesByName[ATTR_LOCALITY]; }
        }

        // for user
        public static AttributeType State
        {
            get { return g_attributesByName[ATTR_STATE]; }
        }

        // for user
        public static AttributeType PostalCode
        {
            get { return g_attributesByName[ATTR_POSTAL_CODE]; }
        }

        // for user
        public static AttributeType Country
        {
            get { return g_attributesByName[ATTR_COUNTRY]; }
        }

        // for user
        public static AttributeType OtherHomePhone
        {
            get { return g_attributesByName[ATTR_OTHER_HOME_PHONE]; }
        }

        // for user
        public static AttributeType Pager
        {
            get { return g_attributesByName[ATTR_PAGER]; }
        }

        // for user
        public static AttributeType OtherPager
        {
            get { return g_attributesByName[ATTR_OTHER_PAGER]; }
        }

        // for user
        public static AttributeType Mobile
        {
            get { return g_attributesByName[ATTR_MOBILE]; }
        }

        // for user
        public static AttributeType OtherMobile
        {
            get { return g_attributesByName[ATTR_OTHER_MOBILE]; }
        }

        // for user
        public static AttributeType FacsimileTelephoneNumber
        {
            get { return g_attributesByName[ATTR_FACSIMILE_TELE_NO]; }
        }

        // for user
        public static AttributeType OtherFacsimileTelephoneNumber
        {
            get { return g_attributesByName[ATTR_OTHER_FACSIMILE_TELE_NO]; }
        }

        // for user
        public static AttributeType IpPhone
        {
            get { return g_attributesByName[ATTR_IP_PHONE]; }
        }

        // for user
        public static AttributeType OtherIpPhone
        {
            get { return g_attributesByName[ATTR_OTHER_IP_PHONE]; }
        }

        // for user
        public static AttributeType Title
        {
            get { return g_attributesByName[ATTR_TITLE]; }
        }

        // for user
        public static AttributeType Company
        {
            get { return g_attributesByName[ATTR_COMPANY]; }
        }

        // for user
        public static AttributeType Manager
        {
            get { return g_attributesByName[ATTR_MANAGER]; }
        }

        // for user
        public static AttributeType DirectReports
        {
            get { return g_attributesByName[ATTR_DIRECT_REPORTS]; }
        }

        // for user
        public static AttributeType ProfilePath
        {
            get { return g_attributesByName[ATTR_PROFILE_PATH]; }
        }

        // for user
        public static AttributeType ScriptPath
        {
            get { return g_attributesByName[ATTR_SCRIPT_PATH]; }
        }

        // for user
        public static AttributeType HomeDirectory
        {
            get { return g_attributesByName[ATTR_HOME_DIR]; }
        }

        // for user
        public static AttributeType HomeDrive
        {
            get { return g_attributesByName[ATTR_HOME_DRIVE]; }
        }

        // for user
        public static AttributeType MsnpAllowDialin
        {
            get { return g_attributesByName[ATTR_MSNP_ALLOW_DIALIN]; }
        }

        // for user
        public static AttributeType MsnpCallingStationId
        {
            get { return g_attributesByName[ATTR_MSNP_CALLING_STATION_ID]; }
        }

        // for user
        public static AttributeType MsRadiusServiceType
        {
            get { return g_attributesByName[ATTR_MS_RADIUS_SERVICE_TYPE]; }
        }

        // for user
        public static AttributeType MsRadiusCallbackNumber
        {
            get { return g_attributesByName[ATTR_MS_RADIUS_CALLBACK_NUMBER]; }
        }

        // for user
        public static AttributeType MsRadiusFramedIpAddress
        {
            get { return g_attributesByName[ATTR_MS_RADIUS_FRAMED_IP_ADDRESS]; }
        }

        // for user
        public static AttributeType MsRadiusFramedRoute
        {
            get { return g_attributesByName[ATTR_MS_RADIUS_FRAMED_ROUTE]; }
        }

        // for user, computer, group
        public static AttributeType PrimaryGroupId
        {
            get { return g_attributesByName[ATTR_PRIMARY_GROUP_ID]; }
        }

        // for group
        public static AttributeType GroupType
        {
            // Shares its name with the GroupType type that the static constructor uses as this
            // entry's value type.
            get { return g_attributesByName[ATTR_GROUP_TYPE]; }
        }

        // for group
        public static AttributeType Member
        {
            // Returns the only entry whose IsLargeData is true.
            get { return g_attributesByName[ATTR_MEMBER]; }
        }

        // for group
        public static AttributeType MemberOf
        {
            get { return g_attributesByName[ATTR_MEMBER_OF]; }
        }

        // for group
        public static AttributeType PrimaryGroupToken
        {
            get { return g_attributesByName[ATTR_PRIMARY_GROUP_TOKEN]; }
        }

        // for computer
        public static AttributeType OperatingSystem
        {
            get { return g_attributesByName[ATTR_OS]; }
        }

        // for computer
        public static AttributeType OperatingSystemVersion
        {
            get { return g_attributesByName[ATTR_OS_VERSION]; }
        }

        // for computer
        public static AttributeType OperatingSystemHotFix
        {
            get { return g_attributesByName[ATTR_OS_HOTFIX]; }
        }

        // for computer
        public static AttributeType OperatingSystemServicePack
        {
            get { return g_attributesByName[ATTR_OS_SERVICE_PACK]; }
        }

        // for site
        // for computer
        public static AttributeType PostalAddress
        {
            // The returned entry is name-only and carries Guid.Empty, so Get(Guid) never yields
            // it.
            get { return g_attributesByName[ATTR_POSTAL_ADDRESS]; }
        }

        /// <summary>
        /// Registered with its own GUID, so Get(Guid) can also reach it.
        /// </summary>
        public static AttributeType Keywords
        {
            get { return g_attributesByName[ATTR_KEYWORDS]; }
        }

        // for site
        public static AttributeType ManagedBy
        {
            get { return g_attributesByName[ATTR_MANAGED_BY]; }
        }

        // for site
        public static AttributeType ServiceBindingInformation
        {
            get { return g_attributesByName[ATTR_SERVICE_BINDING_INFORMATION]; }
        }

        // for site
        public static AttributeType MSDSApplicationName
        {
            get { return g_attributesByName[ATTR_MSDS_APPLICATION_NAME]; }
        }

        // for site
        public static AttributeType MSDSApplicationData
        {
            get { return g_attributesByName[ATTR_MSDS_APPLICATION_DATA]; }
        }

        // for site
        public static AttributeType MSDSApplicationVersion
        {
            get { return g_attributesByName[ATTR_MSDS_APPLICATION_VERSION]; }
        }

        // for site
        public static AttributeType MSDSMembersForAzRole
        {
            get { return g_attributesByName[ATTR_MSDS_MEMBERS_FOR_AZ_ROLE]; }
        }

        // for site
        public static AttributeType MSDSMembersForAzRoleBL
        {
            get { return g_attributesByName[ATTR_MSDS_MEMBERS_FOR_AZ_ROLE_BL]; }
        }

        // for site
        public static AttributeType MSDSTasksForAzRole
        {
            get { return g_attributesByName[ATTR_MSDS_TASKS_FOR_AZ_ROLE]; }
        }

        // for site
        public static AttributeType MSDSAzOperationId
        {
            get { return g_attributesByName[ATTR_MSDS_AZ_OPERATION_ID]; }
        }

        // for site
        public static AttributeType MSDSAzScopeName
        {
            get { return g_attributesByName[ATTR_MSDS_AZ_SCOPE_NAME]; }
        }

        // for site
        public static AttributeType MSDSOperationsForAzTask
        {
            get { return g_attributesByName[ATTR_MSDS_OPERATIONS_FOR_AZ_TASK]; }
        }

        // for site
        public static AttributeType MSDSTaskIsRoleDefinition
        {
            get { return g_attributesByName[ATTR_MSDS_TASK_IS_ROLE_DEFINITION]; }
        }

        // for site
        public static AttributeType WbemPath
        {
            get { return g_attributesByName[ATTR_WBEM_PATH]; }
        }
        #endregion

        /// <summary>
        /// Leaves every field at its default: null name, Guid.Empty, null types, false flags and no
        /// checker. The static constructor sets fields directly afterwards. A subclass must set
        /// AttributeName before the instance is hashed or compared, because GetHashCode
        /// dereferences the name.
        /// </summary>
        protected AttributeType()
        {
        }

        /// <summary>
        /// The protected setter lets subclasses name an instance. Renaming an instance after it has
        /// been hashed or used as a key breaks those lookups, since identity is the name.
        /// </summary>
        public string AttributeName
        {
            get { return m_name; }
            protected set { m_name = value; }
        }

        /// <summary>
        /// Readable by subclasses and by code in this assembly; only subclasses can set it. It
        /// holds Guid.Empty for the placeholder and the name-only root entries.
        /// </summary>
        protected internal Guid SchemaGuid
        {
            get { return m_guid; }
            protected set { m_guid = value; }
        }

        /// <summary>
        /// The type callers work with, for example DistinguishedName[] for member. It can be null
        /// only on instances that never had it set.
        /// </summary>
        protected internal Type ValueType
        {
            get { return m_type; }
            protected set { m_type = value; }
        }

        /// <summary>
        /// The setter has no narrower modifier, so it is writable wherever the property is visible.
        /// Writing it on a shared catalogue entry changes that entry for every caller. It is null
        /// for Unknown.
        /// </summary>
        protected internal Type NativeType
        {
            get { return m_nativeType; }
            set { m_nativeType = value; }
        }

        /// <summary>
        /// Reports the flag the static constructor set, for example true for tokenGroups and false
        /// for cn.
        /// </summary>
        protected internal bool IsComputedValue
        {
            get { return m_isComputed; }
            protected set { m_isComputed = value; }
        }

        /// <summary>
        /// Reports the large-data flag; true only for member among the catalogue entries.
        /// </summary>
        protected internal bool IsLargeData
        {
            get { return m_isLargeData; }
            protected set { m_isLargeData = value; }
        }

        /// <summary>
        /// Starts from true and lets the checker override it only when one is present. For example,
        /// Rdn.IsValid(null) is false, while CommonName.IsValid(null) is true because cn has no
        /// checker.
        /// </summary>
        protected internal bool IsValid(object value)
        {
            bool valid = true;
            if (m_isValidChecker != null)
            {
                valid = m_isValidChecker(value);
            }
            return valid;
        }

        internal static ICollection<AttributeType> GetAttributes()
        {
            // Returns the dictionary's live Values collection, not a copy. It includes Unknown and
            // the name-only entries, and Dictionary defines no order for it. The collection is
            // read-only through ICollection<T>, so Add or Remove on it throws
            // NotSupportedException.
            return g_attributesByName.Values;
        }

        /// <summary>
        /// Case-insensitive lookup that returns null on a miss instead of throwing, unlike the
        /// static properties. For example, Get("SAMACCOUNTNAME") returns the sAMAccountName entry
        /// and Get("noSuchName") returns null. A null name throws ArgumentNullException from
        /// TryGetValue rather than counting as a miss.
        /// </summary>
        internal static AttributeType Get(string name)
        {
            AttributeType attr;
            g_attributesByName.TryGetValue(name, out attr);
            return attr;
        }

        /// <summary>
        /// Looks only in the GUID index, so an entry that was added by name alone cannot be
        /// returned from here. A GUID that is not a key in the index gives null.
        /// </summary>
        internal static AttributeType Get(Guid schemaId)
        {
            AttributeType attr;
            if (!g_attributesBySchemaId.TryGetValue(schemaId, out attr))
            {
                attr = null;
            }
            return attr;
        }

        /// <summary>
        /// Two nulls are equal and one null is unequal. Otherwise the names are compared with
        /// string ==, which is ordinal and case-sensitive, unlike the name dictionary. A
        /// deserialized copy named "cn" therefore equals CommonName even though it is a different
        /// object.
        /// </summary>
        public static bool operator ==(AttributeType attr1, AttributeType attr2)
        {
            bool isNull1 = ReferenceEquals(attr1, null);
            bool isNull2 = ReferenceEquals(attr2, null);
            if (isNull1 && isNull2)
            {
                return true;
            }
            if (isNull1 || isNull2)
            {
                return false;
            }
            return attr1.AttributeName == attr2.AttributeName;
        }

        /// <summary>
        /// Mirrors == case by case: both null gives false, exactly one null gives true, otherwise
        /// the names are compared with case. So a != b equals !(a == b) for every input.
        /// </summary>
        public static bool operator !=(AttributeType attr1, AttributeType attr2)
        {
            bool isNull1 = ReferenceEquals(attr1, null);
            bool isNull2 = ReferenceEquals(attr2, null);
            if (isNull1 && isNull2)
            {
                return false;
            }
            if (isNull1 || isNull2)
            {
                return true;
            }
            return attr1.AttributeName != attr2.AttributeName;
        }

        /// <summary>
        /// Any non-AttributeType argument, or null, gives false. Because of the as cast, a subclass
        /// instance with the same name is equal to a base instance. Like ==, the comparison is
        /// case-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            AttributeType other = obj as AttributeType;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return m_name == other.m_name;
        }

        /// <summary>
        /// Hashes the same field that Equals compares, with string's case-sensitive hash, so equal
        /// instances hash equally. A null m_name throws NullReferenceException here, so names must
        /// be set before instances go into hashed collections.
        /// </summary>
        public override int GetHashCode()
        {
            return m_name.GetHashCode();
        }

        /// <summary>
        /// Static access to the name for subclasses. attr must not be null, or this throws
        /// NullReferenceException.
        /// </summary>
        protected static string GetName(AttributeType attr)
        {
            return attr.AttributeName;
        }

        /// <summary>
        /// Returns the stored spelling. For example, CommonName.ToString() gives "cn" and
        /// TelephoneNumber.ToString() gives "TelephoneNumber".
        /// </summary>
        public override string ToString()
        {
            return AttributeName;
        }

        /// <summary>
        /// The formatter calls this constructor to rebuild an instance. The key strings must match
        /// those written in GetObjectData exactly; SerializationInfo throws SerializationException
        /// for a missing key. As with any instance constructor, the static constructor has already
        /// run, so the catalogue is available for the lookup below. The result is a new object,
        /// distinct from the catalogue instance, but == and Equals treat the two as equal by name.
        /// </summary>
        protected AttributeType(SerializationInfo info, StreamingContext context)
        {
            // A null info is rejected before any read, so the failure names the parameter instead
            // of appearing as a NullReferenceException.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            m_name = info.GetString("AttributeType::m_name");
            // The GUID is read back from its string form. new Guid(string) throws FormatException
            // if the stored text is not a GUID.
            m_guid = new Guid(info.GetString("AttributeType::m_guid"));
            // The Type object goes through the formatter's own Type handling and is cast back from
            // object.
            m_type = (Type)info.GetValue("AttributeType::m_type", typeof(Type));
            m_isComputed = info.GetBoolean("AttributeType::m_isComputed");
            // Restored exactly as written. For entries without a checker this is null, and IsValid
            // then accepts any value.
            m_isValidChecker = (IsValidChecker)info.GetValue("AttributeType::m_isValidChecker", typeof(IsValidChecker));
            // The native type and large-data flag are taken from the catalogue entry of the same name.
            AttributeType known;
            // If the name is null or not in the catalogue, m_nativeType stays null and
            // m_isLargeData stays false. The lookup ignores case, so a stored name that differs
            // only in letter case still picks up the catalogue values.
            if (m_name != null && g_attributesByName.TryGetValue(m_name, out known))
            {
                m_nativeType = known.m_nativeType;
                m_isLargeData = known.m_isLargeData;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so it can be called only through an ISerializable
        /// reference, as formatters do, and not on an AttributeType reference. It writes five
        /// values under the keys the deserialization constructor reads. The native type and
        /// large-data flag are left out because they are recovered by name. A new field must be
        /// written here and read in that constructor under the same key.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info is rejected before any write, so the caller sees ArgumentNullException
            // naming the parameter.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue("AttributeType::m_name", m_name);
            // ToString() uses the default "D" format of 32 hex digits in 8-4-4-4-12 groups, which
            // new Guid(string) accepts when reading back.
            info.AddValue("AttributeType::m_guid", m_guid.ToString());
            info.AddValue("AttributeType::m_type", m_type, typeof(Type));
            info.AddValue("AttributeType::m_isComputed", m_isComputed);
            // The delegate is written as an object of type IsValidChecker. For every entry except
            // name it is null.
            info.AddValue("AttributeType::m_isValidChecker", m_isValidChecker, typeof(IsValidChecker));
        }
    }
}
