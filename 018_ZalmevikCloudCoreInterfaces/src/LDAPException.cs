/*
 * Carries LDAP failures as a localization resource key plus optional format arguments, not as
 * finished text. Each constructor picks the key from one of three static tables: the class's own
 * Reasons, the managed library's ResultCode, or native integer error codes carried by
 * LdapException. Inputs with no table entry fall back to the UnexpectedError key, except in the
 * Reasons overload, which looks up directly. GetObjectData writes the key and arguments, and the
 * protected constructor reads them back, so both survive serialization. The class itself never
 * turns the key into text.
 */
#region

using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Runtime.Serialization;

#endregion

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class LDAPException : System.Exception, ISerializable
    {
        /// <summary>
        /// Deserialization constructor. It reads the values back under exactly the names
        /// GetObjectData writes. If either side renames one, GetValue throws SerializationException
        /// when the exception is deserialized.
        /// </summary>
        protected LDAPException(SerializationInfo si, StreamingContext sc) : base(si, sc)
        {
            I18nReasonString = (string)si.GetValue("I18nReasonString", typeof(string));
            // This may be null, matching what GetObjectData stored when no arguments were kept.
            ReasonArgs = (string[])si.GetValue("ReasonArgs", typeof(string[]));
        }

        #region Private Constants

        // If additional errors are introduced, use the "anchor" strings in the corresponding
        // I18n.<locale>.resx file so as to not create duplicate strings
        private static readonly Dictionary<Reasons, string> s_I18N_ReasonStrings =
            new Dictionary<Reasons, string>
            {
                { Reasons.UnsupportedUniqueIdentifier,  "_I18N_LDAP_Exception_Unsupported_Unique_Identifier" },
                { Reasons.UnsupportedTransportSecurity, "_I18N_LDAP_Exception_Unsupported_Transport_Security" },
                { Reasons.UntrustedServerCertificate,   "_I18N_LDAP_Exception_Untrusted_Server_Certificate" },
                { Reasons.CannotConnectToServer,        "_I18N_LDAP_Exception_Cannot_Connect_To_Server" },
                { Reasons.UnexpectedError,              "_I18N_LDAP_Exception_Unexpected_LDAP_Error" },
                { Reasons.DNNotFound,                   "_I18N_LDAP_Exception_DN_Not_Found" },
                { Reasons.PassChangeTooEarly,           "_I18N_LDAP_Exception_Pass_Change_Too_Early" }
            };
        /// <summary>
        /// Maps the managed library's ResultCode, whether passed in directly or taken from a
        /// DirectoryOperationException response, to a resource key. ResultCode here is the
        /// System.DirectoryServices.Protocols enum from the using directive.
        /// AuthorizedActionResult.ResultCode is nested in its own class and so is not in scope.
        /// Success and CompareTrue are listed too, so even non-error codes get their own key
        /// instead of the fallback.
        /// </summary>
        private static readonly Dictionary<ResultCode, string> s_resultCodeToI18nString =
            new Dictionary<ResultCode, string>
            {
                {ResultCode.AdminLimitExceeded, "_I18N_LDAP_Exception_AdminLimitExceeded"},
                {ResultCode.AffectsMultipleDsas, "_I18N_LDAP_Exception_AffectsMultipleDsas"},
                {ResultCode.AliasDereferencingProblem, "_I18N_LDAP_Exception_AliasDereferencingProblem"},
                {ResultCode.AliasProblem, "_I18N_LDAP_Exception_AliasProblem"},
                {ResultCode.AttributeOrValueExists, "_I18N_LDAP_Exception_AttributeOrValueExists"},
                {ResultCode.AuthMethodNotSupported, "_I18N_LDAP_Exception_AuthMethodNotSupported"},
                {ResultCode.Busy, "_I18N_LDAP_Exception_Busy"},
                {ResultCode.CompareFalse, "_I18N_LDAP_Exception_CompareFalse"},
                {ResultCode.CompareTrue, "_I18N_LDAP_Exception_CompareTrue"},
                {ResultCode.ConfidentialityRequired, "_I18N_LDAP_Exception_ConfidentialityRequired"},
                {ResultCode.ConstraintViolation, "_I18N_LDAP_Exception_ConstraintViolation"},
                {ResultCode.EntryAlreadyExists, "_I18N_LDAP_Exception_EntryAlreadyExists"},
                {ResultCode.InappropriateAuthentication, "_I18N_LDAP_Exception_InappropriateAuthentication"},
                {ResultCode.InappropriateMatching, "_I18N_LDAP_Exception_InappropriateMatching"},
                {ResultCode.InsufficientAccessRights, "_I18N_LDAP_Exception_InsufficientAccessRights"},
                {ResultCode.InvalidAttributeSyntax, "_I18N_LDAP_Exception_InvalidAttributeSyntax"},
                {ResultCode.InvalidDNSyntax, "_I18N_LDAP_Exception_InvalidDNSyntax"},
                {ResultCode.LoopDetect, "_I18N_LDAP_Exception_LoopDetect"},
                {ResultCode.NamingViolation, "_I18N_LDAP_Exception_NamingViolation"},
                {ResultCode.NoSuchAttribute, "_I18N_LDAP_Exception_NoSuchAttribute"},
                {ResultCode.NoSuchObject, "_I18N_LDAP_Exception_NoSuchObject"},
                {ResultCode.NotAllowedOnNonLeaf, "_I18N_LDAP_Exception_NotAllowedOnNonLeaf"},
                {ResultCode.NotAllowedOnRdn, "_I18N_LDAP_Exception_NotAllowedOnRdn"},
                {ResultCode.ObjectClassModificationsProhibited, "_I18N_LDAP_Exception_ObjectClassModificationsProhibited"},
                {ResultCode.ObjectClassViolation, "_I18N_LDAP_Exception_ObjectClassViolation"},
                {ResultCode.OffsetRangeError, "_I18N_LDAP_Exception_OffsetRangeError"},
                {ResultCode.OperationsError, "_I18N_LDAP_Exception_OperationsError"},
                {ResultCode.Other, "_I18N_LDAP_Exception_Other"},
                {ResultCode.ProtocolError, "_I18N_LDAP_Exception_ProtocolError"},
                {ResultCode.Referral, "_I18N_LDAP_Exception_Referral"},
                {ResultCode.ReferralV2, "_I18N_LDAP_Exception_ReferralV2"},
                {ResultCode.ResultsTooLarge, "_I18N_LDAP_Exception_ResultsTooLarge"},
                {ResultCode.SaslBindInProgress, "_I18N_LDAP_Exception_SaslBindInProgress"},
                {ResultCode.SizeLimitExceeded, "_I18N_LDAP_Exception_SizeLimitExceeded"},
                {ResultCode.SortControlMissing, "_I18N_LDAP_Exception_SortControlMissing"},
                {ResultCode.StrongAuthRequired, "_I18N_LDAP_Exception_StrongAuthRequired"},
                {ResultCode.Success, "_I18N_LDAP_Exception_Success"},
                {ResultCode.TimeLimitExceeded, "_I18N_LDAP_Exception_TimeLimitExceeded"},
                {ResultCode.Unavailable, "_I18N_LDAP_Exception_Unavailable"},
                {ResultCode.UnavailableCriticalExtension, "_I18N_LDAP_Exception_UnavailableCriticalExtension"},
                {ResultCode.UndefinedAttributeType, "_I18N_LDAP_Exception_UndefinedAttributeType"},
                {ResultCode.UnwillingToPerform, "_I18N_LDAP_Exception_UnwillingToPerform"},
                {ResultCode.VirtualListViewError, "_I18N_LDAP_Exception_VirtualListViewError"},
            };

        /// <summary>
        /// Keyed by int so that LdapException.ErrorCode, an int, can be looked up without
        /// conversion; each enum member is cast when the table is built. As with the other two
        /// tables, a duplicate key in this initializer would throw during type initialization.
        /// Every later use of LDAPException would then fail with TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<int, string> s_msftLdapErrorCodeToI18nString =
                new Dictionary<int, string>
            {
                {(int)MSFTLdapErrorCodes.LDAP_OPERATIONS_ERROR,             "_I18N_LDAP_Exception_LDAP_OPERATIONS_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_PROTOCOL_ERROR,               "_I18N_LDAP_Exception_LDAP_PROTOCOL_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_TIMELIMIT_EXCEEDED,           "_I18N_LDAP_Exception_LDAP_TIMELIMIT_EXCEEDED"},
                {(int)MSFTLdapErrorCodes.LDAP_SIZELIMIT_EXCEEDED,           "_I18N_LDAP_Exception_LDAP_SIZELIMIT_EXCEEDED"},
                {(int)MSFTLdapErrorCodes.LDAP_COMPARE_FALSE,                "_I18N_LDAP_Exception_LDAP_COMPARE_FALSE"},
                {(int)MSFTLdapErrorCodes.LDAP_COMPARE_TRUE,                 "_I18N_LDAP_Exception_LDAP_COMPARE_TRUE"},
                {(int)MSFTLdapErrorCodes.LDAP_AUTH_METHOD_NOT_SUPPORTED,    "_I18N_LDAP_Exception_LDAP_AUTH_METHOD_NOT_SUPPORTED"},
                {(int)MSFTLdapErrorCodes.LDAP_STRONG_AUTH_REQUIRED,         "_I18N_LDAP_Exception_LDAP_STRONG_AUTH_REQUIRED"},
                {(int)MSFTLdapErrorCodes.LDAP_REFERRAL_V2,                  "_I18N_LDAP_Exception_LDAP_REFERRAL_V2"},
                {(int)MSFTLdapErrorCodes.LDAP_REFERRAL,                     "_I18N_LDAP_Exception_LDAP_REFERRAL"},
                {(int)MSFTLdapErrorCodes.LDAP_ADMIN_LIMIT_EXCEEDED,         "_I18N_LDAP_Exception_LDAP_ADMIN_LIMIT_EXCEEDED"},
                {(int)MSFTLdapErrorCodes.LDAP_UNAVAILABLE_CRIT_EXTENSION,   "_I18N_LDAP_Exception_LDAP_UNAVAILABLE_CRIT_EXTENSION"},
                {(int)MSFTLdapErrorCodes.LDAP_CONFIDENTIALITY_REQUIRED,     "_I18N_LDAP_Exception_LDAP_CONFIDENTIALITY_REQUIRED"},
                {(int)MSFTLdapErrorCodes.LDAP_NO_SUCH_ATTRIBUTE,            "_I18N_LDAP_Exception_LDAP_NO_SUCH_ATTRIBUTE"},
                {(int)MSFTLdapErrorCodes.LDAP_UNDEFINED_TYPE,               "_I18N_LDAP_Exception_LDAP_UNDEFINED_TYPE"},
                {(int)MSFTLdapErrorCodes.LDAP_INAPPROPRIATE_MATCHING,       "_I18N_LDAP_Exception_LDAP_INAPPROPRIATE_MATCHING"},
                {(int)MSFTLdapErrorCodes.LDAP_CONSTRAINT_VIOLATION,         "_I18N_LDAP_Exception_LDAP_CONSTRAINT_VIOLATION"},
                {(int)MSFTLdapErrorCodes.LDAP_ATTRIBUTE_OR_VALUE_EXISTS,    "_I18N_LDAP_Exception_LDAP_ATTRIBUTE_OR_VALUE_EXISTS"},
                {(int)MSFTLdapErrorCodes.LDAP_INVALID_SYNTAX,               "_I18N_LDAP_Exception_LDAP_INVALID_SYNTAX"},
                {(int)MSFTLdapErrorCodes.LDAP_NO_SUCH_OBJECT,               "_I18N_LDAP_Exception_LDAP_NO_SUCH_OBJECT"},
                {(int)MSFTLdapErrorCodes.LDAP_ALIAS_PROBLEM,                "_I18N_LDAP_Exception_LDAP_ALIAS_PROBLEM"},
                {(int)MSFTLdapErrorCodes.LDAP_INVALID_DN_SYNTAX,            "_I18N_LDAP_Exception_LDAP_INVALID_DN_SYNTAX"},
                {(int)MSFTLdapErrorCodes.LDAP_IS_LEAF,                      "_I18N_LDAP_Exception_LDAP_IS_LEAF"},
                {(int)MSFTLdapErrorCodes.LDAP_ALIAS_DEREF_PROBLEM,          "_I18N_LDAP_Exception_LDAP_ALIAS_DEREF_PROBLEM"},
                {(int)MSFTLdapErrorCodes.LDAP_INAPPROPRIATE_AUTH,           "_I18N_LDAP_Exception_LDAP_INAPPROPRIATE_AUTH"},
                {(int)MSFTLdapErrorCodes.LDAP_INVALID_CREDENTIALS,          "_I18N_LDAP_Exception_LDAP_INVALID_CREDENTIALS"},
                {(int)MSFTLdapErrorCodes.LDAP_INSUFFICIENT_RIGHTS,          "_I18N_LDAP_Exception_LDAP_INSUFFICIENT_RIGHTS"},
                {(int)MSFTLdapErrorCodes.LDAP_BUSY,                         "_I18N_LDAP_Exception_LDAP_BUSY"},
                {(int)MSFTLdapErrorCodes.LDAP_UNAVAILABLE,                  "_I18N_LDAP_Exception_LDAP_UNAVAILABLE"},
                {(int)MSFTLdapErrorCodes.LDAP_UNWILLING_TO_PERFORM,         "_I18N_LDAP_Exception_LDAP_UNWILLING_TO_PERFORM"},
                {(int)MSFTLdapErrorCodes.LDAP_LOOP_DETECT,                  "_I18N_LDAP_Exception_LDAP_LOOP_DETECT"},
                {(int)MSFTLdapErrorCodes.LDAP_NAMING_VIOLATION,             "_I18N_LDAP_Exception_LDAP_NAMING_VIOLATION"},
                {(int)MSFTLdapErrorCodes.LDAP_OBJECT_CLASS_VIOLATION,       "_I18N_LDAP_Exception_LDAP_OBJECT_CLASS_VIOLATION"},
                {(int)MSFTLdapErrorCodes.LDAP_NOT_ALLOWED_ON_NONLEAF,       "_I18N_LDAP_Exception_LDAP_NOT_ALLOWED_ON_NONLEAF"},
                {(int)MSFTLdapErrorCodes.LDAP_NOT_ALLOWED_ON_RDN,           "_I18N_LDAP_Exception_LDAP_NOT_ALLOWED_ON_RDN"},
                {(int)MSFTLdapErrorCodes.LDAP_ALREADY_EXISTS,               "_I18N_LDAP_Exception_LDAP_ALREADY_EXISTS"},
                {(int)MSFTLdapErrorCodes.LDAP_NO_OBJECT_CLASS_MODS,         "_I18N_LDAP_Exception_LDAP_NO_OBJECT_CLASS_MODS"},
                {(int)MSFTLdapErrorCodes.LDAP_RESULTS_TOO_LARGE,            "_I18N_LDAP_Exception_LDAP_RESULTS_TOO_LARGE"},
                {(int)MSFTLdapErrorCodes.LDAP_AFFECTS_MULTIPLE_DSAS,        "_I18N_LDAP_Exception_LDAP_AFFECTS_MULTIPLE_DSAS"},
                {(int)MSFTLdapErrorCodes.LDAP_OTHER,                        "_I18N_LDAP_Exception_LDAP_OTHER"},
                {(int)MSFTLdapErrorCodes.LDAP_SERVER_DOWN,                  "_I18N_LDAP_Exception_LDAP_SERVER_DOWN"},
                {(int)MSFTLdapErrorCodes.LDAP_LOCAL_ERROR,                  "_I18N_LDAP_Exception_LDAP_LOCAL_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_ENCODING_ERROR,               "_I18N_LDAP_Exception_LDAP_ENCODING_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_DECODING_ERROR,               "_I18N_LDAP_Exception_LDAP_DECODING_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_TIMEOUT,                      "_I18N_LDAP_Exception_LDAP_TIMEOUT"},
                {(int)MSFTLdapErrorCodes.LDAP_AUTH_UNKNOWN,                 "_I18N_LDAP_Exception_LDAP_AUTH_UNKNOWN"},
                {(int)MSFTLdapErrorCodes.LDAP_FILTER_ERROR,                 "_I18N_LDAP_Exception_LDAP_FILTER_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_USER_CANCELLED,               "_I18N_LDAP_Exception_LDAP_USER_CANCELLED"},
                {(int)MSFTLdapErrorCodes.LDAP_PARAM_ERROR,                  "_I18N_LDAP_Exception_LDAP_PARAM_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_NO_MEMORY,                    "_I18N_LDAP_Exception_LDAP_NO_MEMORY"},
                {(int)MSFTLdapErrorCodes.LDAP_CONNECT_ERROR,                "_I18N_LDAP_Exception_LDAP_CONNECT_ERROR"},
                {(int)MSFTLdapErrorCodes.LDAP_NOT_SUPPORTED,                "_I18N_LDAP_Exception_LDAP_NOT_SUPPORTED"},
                {(int)MSFTLdapErrorCodes.LDAP_CONTROL_NOT_FOUND,            "_I18N_LDAP_Exception_LDAP_CONTROL_NOT_FOUND"},
                {(int)MSFTLdapErrorCodes.LDAP_NO_RESULTS_RETURNED,          "_I18N_LDAP_Exception_LDAP_NO_RESULTS_RETURNED"},
                {(int)MSFTLdapErrorCodes.LDAP_MORE_RESULTS_TO_RETURN,       "_I18N_LDAP_Exception_LDAP_MORE_RESULTS_TO_RETURN"},
                {(int)MSFTLdapErrorCodes.LDAP_CLIENT_LOOP,                  "_I18N_LDAP_Exception_LDAP_CLIENT_LOOP"},
                {(int)MSFTLdapErrorCodes.LDAP_REFERRAL_LIMIT_EXCEEDED,      "_I18N_LDAP_Exception_LDAP_REFERRAL_LIMIT_EXCEEDED"},
                {(int)MSFTLdapErrorCodes.LDAP_SASL_BIND_IN_PROGRESS,        "_I18N_LDAP_Exception_LDAP_SASL_BIND_IN_PROGRESS"},
        };
        #endregion

        #region Private Members

        /// <summary>
        /// Backing store for I18nReasonString. It holds a resource key, not display text.
        /// </summary>
        private string m_i18nErrorString = "_I18N_LDAP_Exception_Unexpected_LDAP_Exception";

        /// <summary>
        /// Native LDAP client error numbers, used only as int keys for
        /// s_msftLdapErrorCodeToI18nString. Order does not matter because lookup is by value, so
        /// LDAP_SASL_BIND_IN_PROGRESS can sit last despite its smaller number. Codes in the gaps,
        /// such as those between LDAP_INVALID_SYNTAX and LDAP_NO_SUCH_OBJECT, have no entry and
        /// fall through to the next check.
        /// </summary>
        [Serializable]
        private enum MSFTLdapErrorCodes 
        {
            LDAP_OPERATIONS_ERROR = 0x01,
            LDAP_PROTOCOL_ERROR = 0x02,
            LDAP_TIMELIMIT_EXCEEDED = 0x03,
            LDAP_SIZELIMIT_EXCEEDED = 0x04,
            LDAP_COMPARE_FALSE = 0x05,
            LDAP_COMPARE_TRUE = 0x06,
            LDAP_AUTH_METHOD_NOT_SUPPORTED = 0x07,
            LDAP_STRONG_AUTH_REQUIRED = 0x08,
            LDAP_REFERRAL_V2 = 0x09,
            LDAP_REFERRAL = 0x0a,
            LDAP_ADMIN_LIMIT_EXCEEDED = 0x0b,
            LDAP_UNAVAILABLE_CRIT_EXTENSION = 0x0c,
            LDAP_CONFIDENTIALITY_REQUIRED = 0x0d,
            LDAP_NO_SUCH_ATTRIBUTE = 0x10,
            LDAP_UNDEFINED_TYPE = 0x11,
            LDAP_INAPPROPRIATE_MATCHING = 0x12,
            LDAP_CONSTRAINT_VIOLATION = 0x13,
            LDAP_ATTRIBUTE_OR_VALUE_EXISTS = 0x14,
            LDAP_INVALID_SYNTAX = 0x15,
            LDAP_NO_SUCH_OBJECT = 0x20,
            LDAP_ALIAS_PROBLEM = 0x21,
            LDAP_INVALID_DN_SYNTAX = 0x22,
            LDAP_IS_LEAF = 0x23,
            LDAP_ALIAS_DEREF_PROBLEM = 0x24,
            LDAP_INAPPROPRIATE_AUTH = 0x30,
            LDAP_INVALID_CREDENTIALS = 0x31,
            LDAP_INSUFFICIENT_RIGHTS = 0x32,
            LDAP_BUSY = 0x33,
            LDAP_UNAVAILABLE = 0x34,
            LDAP_UNWILLING_TO_PERFORM = 0x35,
            LDAP_LOOP_DETECT = 0x36,
            LDAP_NAMING_VIOLATION = 0x40,
            LDAP_OBJECT_CLASS_VIOLATION = 0x41,
            LDAP_NOT_ALLOWED_ON_NONLEAF = 0x42,
            LDAP_NOT_ALLOWED_ON_RDN = 0x43,
            LDAP_ALREADY_EXISTS = 0x44,
            LDAP_NO_OBJECT_CLASS_MODS = 0x45,
            LDAP_RESULTS_TOO_LARGE = 0x46,
            LDAP_AFFECTS_MULTIPLE_DSAS = 0x47,
            LDAP_OTHER = 0x50,
            LDAP_SERVER_DOWN = 0x51,
            LDAP_LOCAL_ERROR = 0x52,
            LDAP_ENCODING_ERROR = 0x53,
            LDAP_DECODING_ERROR = 0x54,
            LDAP_TIMEOUT = 0x55,
            LDAP_AUTH_UNKNOWN = 0x56,
            LDAP_FILTER_ERROR = 0x57,
            LDAP_USER_CANCELLED = 0x58,
            LDAP_PARAM_ERROR = 0x59,
            LDAP_NO_MEMORY = 0x5a,
            LDAP_CONNECT_ERROR = 0x5b,
            LDAP_NOT_SUPPORTED = 0x5c,
            LDAP_CONTROL_NOT_FOUND = 0x5d,
            LDAP_NO_RESULTS_RETURNED = 0x5e,
            LDAP_MORE_RESULTS_TO_RETURN = 0x5f,
            LDAP_CLIENT_LOOP = 0x60,
            LDAP_REFERRAL_LIMIT_EXCEEDED = 0x61,
            LDAP_SASL_BIND_IN_PROGRESS = 0x0e,
        }
        #endregion

        #region Public Constants

        // Cannot Extend or change values
        [Serializable]
        public enum Reasons
        {
            /// <summary>
            /// Each member has an entry in s_I18N_ReasonStrings. A new member without one would
            /// make the Reasons constructor throw KeyNotFoundException instead of creating the
            /// exception.
            /// </summary>
            UnsupportedUniqueIdentifier,
            UnsupportedTransportSecurity,
            UntrustedServerCertificate,
            CannotConnectToServer,
            UnexpectedError,
            DNNotFound,
            PassChangeTooEarly
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds a key such as "_I18N_LDAP_Exception_DN_Not_Found", never localized text. The
        /// public setter lets a caller replace the key a constructor chose.
        /// </summary>
        public string I18nReasonString
        {
            set { m_i18nErrorString = value; }
            get { return m_i18nErrorString; }
        }

        /// <summary> Storing the parameters of the error message; i.e., if the reason is
        /// DNNotFound then the value would be an array with each entry=the dn that wasn't found
        /// </summary>
        public string[] ReasonArgs { get; set; }

        #endregion

        /// <summary>
        /// Uses the indexer directly, so only defined Reasons values work. For example,
        /// Reasons.DNNotFound with one DN gives the DN_Not_Found key and a one-element ReasonArgs.
        /// The base Exception gets no message or inner exception, so Message is the runtime's
        /// default text.
        /// </summary>
        public LDAPException(Reasons reason, params string[] args)
        {
            I18nReasonString = s_I18N_ReasonStrings[reason];
            ReasonArgs = args;
        }

        /// <summary>
        /// Checks ContainsKey first, so a code missing from the table falls back to the
        /// UnexpectedError key rather than throwing. The arguments are stored either way.
        /// </summary>
        public LDAPException(System.DirectoryServices.Protocols.ResultCode reason, params string[] args)
        {
            ReasonArgs = args;
            I18nReasonString = s_resultCodeToI18nString.ContainsKey(reason)
                ? s_resultCodeToI18nString[reason]
                : s_I18N_ReasonStrings[Reasons.UnexpectedError];
        }

        /// <summary>
        /// Passes null arguments, so ReasonArgs is null on every path through the two-argument
        /// constructor.
        /// </summary>
        public LDAPException(System.Exception e) : this(e, null)
        {

        }

        /// <summary>
        /// e.Message is read while the base message is built, before the body runs, so a null e
        /// raises NullReferenceException. e becomes InnerException, and its message follows the
        /// fixed prefix.
        /// </summary>
        public LDAPException(System.Exception e, string[] args)
            : base("Exception performing LDAP operation: " + e.Message, e)
        {
            // Each as cast yields null for other exception types, so each branch below runs only
            // for its own exception type.
            var directoryOpExc = e as System.DirectoryServices.Protocols.DirectoryOperationException;
            var ldapExc = e as System.DirectoryServices.Protocols.LdapException;

            // Native error codes are tried first. For example, an LdapException whose ErrorCode is
            // 0x51 (LDAP_SERVER_DOWN) selects "_I18N_LDAP_Exception_LDAP_SERVER_DOWN". An
            // LdapException whose code is not in the table skips the next branch, because
            // directoryOpExc is null, and lands in the fallback.
            if (ldapExc != null
                && s_msftLdapErrorCodeToI18nString.ContainsKey(ldapExc.ErrorCode))
            {
                I18nReasonString = s_msftLdapErrorCodeToI18nString[ldapExc.ErrorCode];
            }
            else if (directoryOpExc != null && s_resultCodeToI18nString.ContainsKey(directoryOpExc.Response.ResultCode))
            {
                I18nReasonString = s_resultCodeToI18nString[directoryOpExc.Response.ResultCode];
            }
            else
            {
                I18nReasonString = s_I18N_ReasonStrings[Reasons.UnexpectedError];
                ReasonArgs = args;
            }
        }

        /// <summary>
        /// Adds the key and arguments after the base fields, under the names the protected
        /// constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("I18nReasonString", I18nReasonString, typeof(string));
            info.AddValue("ReasonArgs", ReasonArgs, typeof(string[]));
        }
    }
}
