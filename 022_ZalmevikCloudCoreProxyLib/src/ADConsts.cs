/*
 * Collects Active Directory constants in one static class: error codes, two well-known
 * identifiers, LDAP attribute names and object class names. Every member is a compile-time
 * constant, so its value is copied into each assembly that uses it, and changing one means
 * rebuilding those assemblies. The attribute names are LDAP display names that can go straight
 * into search filters or requested attribute lists.
 */
namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Active Directory error codes, attribute names and object classes.
    /// </summary>
    public static class ADConsts
    {
        /// <summary>
        /// Each error code is a 32-bit value with its high bit set, stored in a signed int, hence
        /// the negative numbers; keep them as int so comparisons with int error codes match.
        /// </summary>
        public const int LDAP_INVALID_CREDENTIALS = -2147023570;
        public const int LDAP_NO_SUCH_ATTRIBUTE = -2147016694;
        public const int LDAP_OBJECT_CLASS_VIOLATION = -2147016684;
        public const int LDAP_PROTOCOL_ERROR = -2147016671;
        public const int LDAP_AUTH_UNKNOWN = -2147016662;
        public const int LDAP_REFERRAL = -2147016661;
        public const int LDAP_CONSTRAINT_VIOLATION = -2147016657;
        public const int LDAP_NO_SUCH_OBJECT = -2147016656;
        public const int LDAP_INVALID_DN_SYNTAX = -2147016654;
        public const int LDAP_UNWILLING_TO_PERFORM = -2147016651;
        public const int LDAP_SERVER_DOWN = -2147016646;

        /// <summary>
        /// Holds 32 hex digits without braces or hyphens, so turning it into a Guid with
        /// Guid.ParseExact needs the "N" format.
        /// </summary>
        public const string GUID_FOREIGNSECURITYPRINCIPALS_CONTAINER_W = "22B70C67D56E4EFB91E9300FCA3DC1AA";
        /// <summary>
        /// This OID appears among the rootDSE supportedCapabilities values of a read-only domain
        /// controller.
        /// </summary>
        public const string LDAP_CAP_ACTIVE_DIRECTORY_PARTIAL_SECRETS_OID = "1.2.840.113556.1.4.1920";

        /// <summary>
        /// accountExpires, lockoutTime and pwdLastSet are 64-bit Windows FILETIME counts, while
        /// maxPwdAge and lockoutDuration are negative intervals in the same 100-nanosecond unit;
        /// accountExpires of 0 or the largest Int64 means the account never expires.
        /// </summary>
        public const string ATTR_accountExpires = "accountExpires";
        public const string ATTR_attributeSyntax = "attributeSyntax";
        /// <summary>
        /// configurationNamingContext, currentTime, defaultNamingContext, dnsHostName,
        /// domainControllerFunctionality, highestCommittedUSN, isGlobalCatalogReady,
        /// rootDomainNamingContext, schemaNamingContext, serverName, supportedCapabilities and
        /// supportedControl are read from a server's rootDSE, not from directory objects.
        /// </summary>
        public const string ATTR_configurationNamingContext = "configurationNamingContext";
        /// <summary>
        /// c, co and countryCode are three separate attributes for one country; setting one does
        /// not update the others.
        /// </summary>
        public const string ATTR_c = "c";
        public const string ATTR_co = "co";
        public const string ATTR_countryCode = "countryCode";
        public const string ATTR_cn = "cn";
        public const string ATTR_currentTime = "currentTime";
        public const string ATTR_defaultNamingContext = "defaultNamingContext";
        public const string ATTR_description = "description";
        public const string ATTR_directReports = "directReports";
        public const string ATTR_displayName = "displayName";
        public const string ATTR_distinguishedName = "distinguishedName";
        public const string ATTR_dnsHostName = "dnsHostName";
        /// <summary>
        /// Its integer value lines up with DomainControllerFunctionalLevel, for example 6 for
        /// DS_BEHAVIOR_WIN2012R2.
        /// </summary>
        public const string ATTR_domainControllerFunctionality = "domainControllerFunctionality";
        public const string ATTR_employeeID = "employeeID";
        public const string ATTR_givenName = "givenName";
        /// <summary>
        /// groupType is a signed 32-bit value built from ADS_GROUP_TYPE flags; a global security
        /// group is 0x80000002, which reads back as -2147483646.
        /// </summary>
        public const string ATTR_groupType = "groupType";
        /// <summary>
        /// highestCommittedUSN and uSNChanged are per-server counters, so values from different
        /// domain controllers cannot be compared.
        /// </summary>
        public const string ATTR_highestCommittedUSN = "highestCommittedUSN";
        public const string ATTR_middleName = "middleName";
        public const string ATTR_isGlobalCatalogReady = "isGlobalCatalogReady";
        public const string ATTR_lockoutDuration = "lockoutDuration";
        public const string ATTR_lockoutTime = "lockoutTime";
        /// <summary>
        /// logonHours is a 21-byte value, one bit for each of the 168 hours in a week.
        /// </summary>
        public const string ATTR_logonHours = "logonHours";
        public const string ATTR_manager = "manager";
        public const string ATTR_maxPwdAge = "maxPwdAge";
        /// <summary>
        /// memberOf and directReports are back-links the server computes from member and manager,
        /// so they change only through those forward links.
        /// </summary>
        public const string ATTR_memberOf = "memberOf";
        public const string ATTR_member = "member";
        /// <summary>
        /// Append a range such as 0-1499 to read a large member list in pages; the server names
        /// each returned attribute with its range and marks the last page with *, e.g.
        /// member;range=1500-*.
        /// </summary>
        public const string ATTR_memberRangePrefix = "member;range=";
        /// <summary>
        /// Both msDS attributes are constructed by the server and come back only when named
        /// explicitly in the requested attribute list.
        /// </summary>
        public const string ATTR_msDS_User_Account_Control_Computed = "msDS-User-Account-Control-Computed";
        public const string ATTR_msDS_UserPasswordExpiryTimeComputed = "msDS-UserPasswordExpiryTimeComputed";
        public const string ATTR_name = "name";
        public const string ATTR_nETBIOSName = "nETBIOSName";
        public const string ATTR_objectClass = "objectClass";
        public const string ATTR_objectCategory = "objectCategory";
        /// <summary>
        /// objectGuid and objectSid come back as byte arrays; LDAP attribute names are
        /// case-insensitive, so this spelling still matches objectGUID.
        /// </summary>
        public const string ATTR_objectGuid = "objectGuid";
        public const string ATTR_objectSid = "objectSid";
        /// <summary>
        /// The group named by primaryGroupID is not listed among the user's memberOf values.
        /// </summary>
        public const string ATTR_primaryGroupID = "primaryGroupID";
        public const string ATTR_pwdLastSet = "pwdLastSet";
        public const string ATTR_rootDomainNamingContext = "rootDomainNamingContext";
        public const string ATTR_sAMAccountName = "sAMAccountName";
        public const string ATTR_schemaNamingContext = "schemaNamingContext";
        public const string ATTR_serverName = "serverName";
        public const string ATTR_sn = "sn";
        public const string ATTR_supportedCapabilities = "supportedCapabilities";
        public const string ATTR_supportedControl = "supportedControl";
        public const string ATTR_userAccountControl = "userAccountControl";
        public const string ATTR_userPrincipalName = "userPrincipalName";
        public const string ATTR_uPNSuffixes = "uPNSuffixes";
        /// <summary>
        /// unicodePwd is write-only and takes the new password wrapped in double quotes, encoded as
        /// UTF-16LE, over an encrypted connection.
        /// </summary>
        public const string ATTR_unicodePwd = "unicodePwd";
        public const string ATTR_uSNChanged = "uSNChanged";
        public const string ATTR_mail = "mail";
        public const string ATTR_title = "title";
        public const string ATTR_employeeType = "employeeType";
        public const string ATTR_department = "department";
        public const string ATTR_st = "st";
        public const string ATTR_postalCode = "postalCode";
        public const string ATTR_l = "l";
        public const string ATTR_streetAddress = "streetAddress";
        public const string ATTR_physicalDeliveryOfficeName = "physicalDeliveryOfficeName";
        public const string ATTR_telephoneNumber = "telephoneNumber";
        public const string ATTR_mobile = "mobile";
        public const string ATTR_company = "company";
        public const string ATTR_carLicense = "carLicense";
        public const string ATTR_comment = "comment";
        public const string ATTR_departmentNumber = "departmentNumber";
        public const string ATTR_displayNamePrintable = "displayNamePrintable";
        public const string ATTR_division = "division";
        public const string ATTR_employeeNumber = "employeeNumber";
        public const string ATTR_facsimileTelephoneNumber = "facsimileTelephoneNumber";
        public const string ATTR_otherFacsimileTelephoneNumber = "otherFacsimileTelephoneNumber";
        public const string ATTR_generationQualifier = "generationQualifier";
        public const string ATTR_ipPhone = "ipPhone";
        public const string ATTR_homePhone = "homePhone";
        public const string ATTR_otherHomePhone = "otherHomePhone";
        public const string ATTR_otherIpPhone = "otherIpPhone";
        public const string ATTR_otherMobile = "otherMobile";
        public const string ATTR_otherPager = "otherPager";
        public const string ATTR_otherTelephone = "otherTelephone";
        public const string ATTR_homePostalAddress = "homePostalAddress";
        public const string ATTR_pager = "pager";
        public const string ATTR_personalTitle = "personalTitle";
        public const string ATTR_postOfficeBox = "postOfficeBox";
        public const string ATTR_postalAddress = "postalAddress";
        public const string ATTR_initials = "initials";

        /// <summary>
        /// objectClass is multi-valued and computer objects also carry user, so a filter on user
        /// alone matches computers too.
        /// </summary>
        public const string OBJECT_CLASS_USER = "user";
        public const string OBJECT_CLASS_GROUP = "group";
        public const string OBJECT_CLASS_OU = "organizationalUnit";
    }
}
