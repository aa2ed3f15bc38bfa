/*
 * Holds string constants naming directory attributes. Each constant's value is the attribute name
 * itself, and its trailing comment records the value type stored under that attribute: string,
 * distinguished name, Uuid or 32-bit integer.
 */
using System;

namespace Zalmevik.Server.Common
{
    public class ADAttributeNames
    {
        public const string ATTR_description = "description";            // String
        public const string ATTR_distinguishedName = "distinguishedName"; // Dn
        public const string ATTR_dNSHostName = "dNSHostName";             // String
        public const string ATTR_userPrincipalName = "userPrincipalName";        // String
        public const string ATTR_name = "name";                         // String
        public const string ATTR_objectGuid = "objectGuid";             // Uuid
        public const string ATTR_operatingSystem = "operatingSystem";   // String
        public const string ATTR_primaryGroupToken = "primaryGroupToken";      // 32 bit integer
        public const string ATTR_sAMAccountName = "sAMAccountName";           // String
        public const string ATTR_userAccountControl = "userAccountControl";     // 32 bit integer
    }
}
