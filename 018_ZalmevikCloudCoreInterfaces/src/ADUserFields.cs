using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [System.Serializable]
    public class ADErrorCode
    {
        /// <summary>
        /// Win32 error codes returned by account and logon checks; OK is zero and E_FAIL is a
        /// generic failure.
        /// </summary>
        public const uint ERROR_ACCOUNT_DISABLED = 0x533;
        public const uint ERROR_ACCOUNT_LOCKED_OUT = 0x775;
        public const uint ERROR_ACCOUNT_EXPIRED = 0x701;
        public const uint ERROR_PASSWORD_EXPIRED = 0x532;
        public const uint ERROR_PASSWORD_MUST_CHANGE = 0x773;
        public const uint ERROR_NO_SUCH_USER = 0x525;
        public const uint ERROR_INVALID_LOGON_HOURS = 0x530;
        /// <summary>
        /// Declared uint because this value does not fit in a signed int.
        /// </summary>
        public const uint E_FAIL = 0x80004005;
        public const uint OK = 0;
    }

    // Just a container
    // See notes in the AuthenticationResult class about why
    // not to use an enum to describe the result code
    [System.Serializable]
    public class ValidateResult
    {
        /// <summary>
        /// Holds one of the ADErrorCode values as a plain uint so that unknown codes still
        /// deserialize.
        /// </summary>
        public uint ErrorCode;
        public DateTime PasswordExpiryDate;
    }

    /// <summary>
    /// Fields available from Active Directory.
    /// </summary>
    public class ADUserFields
    {
        /// <summary>
        /// User attributes that can be modified.
        /// </summary>
        public enum ModifiableAttributes
        {
            /// <summary>
            /// Names are lower-case AD attribute names, so an entry's text has to match the
            /// directory attribute exactly.
            /// </summary>
            displayname,
            givenname,
            initials,
            sn,
            description,
            wwwhomepage,
            url,
            title,
            telephonenumber,
            mobile,
            homepostaladdress,
            homephone,
            pager,
            postaladdress,
            postalcode,
            street,
            streetaddress,
            postofficebox,
            l,
            st,
            c,
            thumbnailPhoto,
            preferredLanguage,
        };

        /// <summary>
        /// These ADUserFields are static, i.e., not modifiable 
        /// </summary>
        public enum NonModifiableAttributes
        {
            /// <summary>
            /// Read-only attributes.
            /// </summary>
            name,
            canonicalname,
            userprincipalname,
            mail,
            employeeid,
            manager,
            department,
            company,
            memberof,
            directreports,
            objectguid,
        }

        /// <summary>
        /// The manager attributes fields as defined on the user's manager
        /// attribute. The order here must be the same order as is expected
        /// by the cloud client.
        /// </summary>
        public enum ManagerAttributes
        {
            /// <summary>
            /// The member order is the order the cloud client expects, so do not reorder.
            /// </summary>
            displayname,
            title,
            mail,
            telephonenumber,
            mobile,
            objectGUID,
            samaccountname,
        }
        
        /// <summary>
        /// The direct report attributes fields as defined on the user's
        /// direct report attribute. The order here must be the same order
        /// as is expected by the cloud client.
        /// </summary>
        public enum DirectReportAttributes
        {
            /// <summary>
            /// The member order is the order the cloud client expects, so do not reorder.
            /// </summary>
            displayname,
            title,
            mail,
            telephonenumber,
            mobile
        }
        /// <summary>
        /// The group attributes fields as defined on AD group object attribute.
        /// </summary>
        public enum GroupAttributes
        {
            /// <summary>
            /// Lower-case names used to pick group attributes.
            /// </summary>
            name,
            displayname,
            description,
            objectguid,
            members,
            emailaddress,
            securityenabled
        }
    }

}
