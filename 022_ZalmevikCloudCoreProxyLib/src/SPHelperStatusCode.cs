/*
 * Defines shared value types for directory work: status codes for helper operations, selectors for
 * parts of an LDAP path, a search protocol choice, site link field names, two LDAP result codes,
 * and two result structs. None of these types carry logic; UserAuthenticationResult pairs a
 * directory entry and its group names with an integer code whose known values its nested enum
 * lists.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.Protocols;
using System.Security.Principal;
using Zalmevik.Garratia.Core;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Core;
using System.DirectoryServices.ActiveDirectory;
using System.Security.AccessControl;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public enum SPHelperStatusCode
    {
        /// <summary>
        /// Zero is the default value, so an unset status reads as Undefined.
        /// </summary>
        Undefined = 0,
        AlreadyExists,
        InvalidPropertySyntax,
        UnableToSetPassword,
        InvalidCredential,
        InsufficientAccessRights,
        NoSuchObject,
        InvalidName,
        CannotBindInvalidID,
        CannotBind,
        CannotRetrieveObjectLegacyID,
    }

    public enum LdapPathPart : int
    {
        All = 0,
        Protocol,
        Server,
        ObjectName,
        Fqdn,
    }

    public enum SearchProtocol { Ldap, GC, Auto };

    public enum SiteLinkFields
    {
        Name,
        Cost,
        Sites,
    }

    public static class LdapResultCode
    {
        public const int LDAP_INVALID_CREDENTIALS = 49;
        public const int LDAP_SERVER_DOWN = 81;
    }

    public struct UserValidationResult
    {
        public DateTime PasswordExpiryDate;
        public uint ErrorCode;
    };

    public struct UserAuthenticationResult
    {
        public DirectoryEntry UserObject;
        public List<string> GroupList;
        /// <summary>
        /// Compare this with UserAuthErrorCode by casting, since the field is an int rather than
        /// that enum.
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// The Win32 logon errors ErrorCode carries.
        /// </summary>
        public enum UserAuthErrorCode
        {
            NotFound = 1317,            // ERROR_NO_SUCH_USER
            InvalidCredentials = 1326,  // ERROR_LOGON_FAILURE
            PasswordExpired = 1330,     // ERROR_PASSWORD_EXPIRED
            PasswordMustChange = 1907   // ERROR_PASSWORD_MUST_CHANGE
        }
    }
}
