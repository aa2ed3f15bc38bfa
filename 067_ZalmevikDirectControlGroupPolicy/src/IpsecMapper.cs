/*
 * Copies the IPSEC policy objects that the directory holds for a domain into a registry subtree,
 * with one key per object. The public Migrate opens the CN=IPSEC container below the given path
 * and reads the DN in its ipsecOwnersReference attribute. It records that object's ipsecID, then
 * hands the DN to the recursive Migrate as an IpsecPolicy. The recursive Migrate loads an object
 * with the attributes listed for its class in m_ipsecProperties and writes each one through the
 * per-property Migrate. It then follows every attribute that names a target class. Each object
 * ends up at IPSEC\<objectClass>\<ipsecID> beside the others, and references between objects are
 * stored as the target's ipsecID rather than as a DN.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.Util.AD;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Mapper for IPSEC
    /// </summary>
    class IpsecMapper : Mapper
    {
        /// <summary>
        /// Subkey under the Zalmevik policy key that holds all migrated IPSEC data; each run
        /// deletes it, and it is recreated only when a root policy is found.
        /// </summary>
        private const string IPSEC_NAME = "IPSEC";
        /// <summary>
        /// Value on the IPSEC key holding the root policy's ipsecID, which is also the name of that
        /// policy's own key under its objectClass subkey.
        /// </summary>
        private const string POLICY_GUID_VALUE_NAME = "policyGUID";

        // Attribute name of LDAP object
        private const string OBJECT_CLASS_ATTR_NAME = "objectClass";
        /// <summary>
        /// The DN is stored as plain text, whereas the DNs held in the reference attributes below
        /// are turned into ipsecIDs before they are stored.
        /// </summary>
        private const string DISTINGUISHED_NAME_ATTR_NAME = "distinguishedName";
        private const string DESCRIPTION_ATTR_NAME = "description";
        private const string WHEN_CHANGED_ATTR_NAME = "whenChanged";
        private const string IPSEC_ID_ATTR_NAME = "ipsecID";
        private const string IPSEC_NAME_ATTR_NAME = "ipsecName";
        private const string IPSEC_DATA_TYPE_ATTR_NAME = "ipsecDataType";
        private const string IPSEC_DATA_ATTR_NAME = "ipsecData";
        /// <summary>
        /// No table entry gives this attribute a target class, so its DNs are stored as ipsecIDs
        /// but never followed; only the public Migrate reads it directly, on the CN=IPSEC
        /// container, to find the root.
        /// </summary>
        private const string IPSEC_OWNERS_REF_ATTR_NAME = "ipsecOwnersReference";
        /// <summary>
        /// With the NFA reference, these are the only attributes followed from a policy: the ISAKMP
        /// reference as a single DN, the NFA reference as several.
        /// </summary>
        private const string IPSEC_ISAKM_REF_ATTR_NAME = "ipsecISAKMPReference";
        private const string IPSEC_NFA_REF_ATTR_NAME = "ipsecNFAReference";
        /// <summary>
        /// The filter and negotiation policy references are followed from each NFA as single DNs;
        /// the filter and negotiation policy classes follow nothing further, so the walk ends at
        /// them.
        /// </summary>
        private const string IPSEC_FILTER_REF_ATTR_NAME = "ipsecFilterReference";
        private const string IPSEC_NEGOTIATION_POLICY_REF_ATTR_NAME = "ipsecNegotiationPolicyReference";
        private const string IPSEC_NEGOTIATION_POLICY_ACTION_ATTR_NAME = "ipsecNegotiationPolicyAction";
        private const string IPSEC_NEGOTIATION_POLICY_TYPE_ATTR_NAME = "ipsecNegotiationPolicyType";

        // LDAP objectClass
        private enum ClassType
        {
            /// <summary>
            /// Marks a property that is not followed to another object, even when its value is a DN
            /// that gets converted to an ipsecID.
            /// </summary>
            None,
            /// <summary>
            /// Class of the root object; the public Migrate always starts the walk with it.
            /// </summary>
            IpsecPolicy,
            IpsecIsakmpPolicy,
            IpsecNfa,
            IpsecFilter,
            IpsecNegotiationPolicy
        }

        // Attribute value type
        private enum PropertyConversionType
        {
            /// <summary>
            /// Multi-valued in the directory; only the last value is kept, as done by
            /// GetObjectClassValue.
            /// </summary>
            ObjectClass,
            String,
            DateTime,
            Integer,
            Binary,
            /// <summary>
            /// One DN, replaced by the referenced object's ipsecID through an extra directory read.
            /// </summary>
            ReferenceGuid,
            /// <summary>
            /// Several DNs, each resolved the same way and stored together as a multi-string of the
            /// ids that were found.
            /// </summary>
            MultiReferenceGuid
        }

        /// <summary>
        /// Describes one attribute to read: how to convert it for the registry and, for a reference
        /// that is followed, which class the referenced object is migrated as.
        /// </summary>
        private class Property
        {
            /// <summary>
            /// This overload passes ClassType.None, so the property is written but its reference is
            /// not followed.
            /// </summary>
            public Property(string propertyName, PropertyConversionType conversionType)
                : this(propertyName, conversionType, ClassType.None)
            {
            }

            public Property(string propertyName, PropertyConversionType conversionType, ClassType referenceClassType) 
            {
                PropertyName = propertyName;
                ConversionType = conversionType;
                ReferenceClassType = referenceClassType;
                // ValueName is always set equal to PropertyName, so each registry value has the
                // same name as its LDAP attribute.
                ValueName = propertyName;
            }

            public string PropertyName { get; private set; }
            public PropertyConversionType ConversionType { get; private set; }
            public ClassType ReferenceClassType { get; private set; }
            public string ValueName { get; private set; }
        }

        /// <summary>
        /// Attribute table per class. The recursive Migrate uses each list twice: as the set of
        /// attributes to load, and as the order in which it writes a property and then follows it.
        /// </summary>
        private readonly Dictionary<ClassType, List<Property>> m_ipsecProperties = new Dictionary<ClassType, List<Property>>
        {
            {
                ClassType.IpsecPolicy,
                new List<Property>
                {
                    new Property(OBJECT_CLASS_ATTR_NAME, PropertyConversionType.ObjectClass),
                    new Property(DISTINGUISHED_NAME_ATTR_NAME, PropertyConversionType.String), 
                    new Property(DESCRIPTION_ATTR_NAME, PropertyConversionType.String),
                    new Property(WHEN_CHANGED_ATTR_NAME, PropertyConversionType.DateTime),
                    new Property(IPSEC_ID_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_NAME_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_DATA_TYPE_ATTR_NAME, PropertyConversionType.Integer),
                    new Property(IPSEC_DATA_ATTR_NAME, PropertyConversionType.Binary),
                    new Property(IPSEC_ISAKM_REF_ATTR_NAME, PropertyConversionType.ReferenceGuid, ClassType.IpsecIsakmpPolicy),
                    new Property(IPSEC_NFA_REF_ATTR_NAME, PropertyConversionType.MultiReferenceGuid, ClassType.IpsecNfa)                        
                }
            },
            {
                ClassType.IpsecIsakmpPolicy,
                new List<Property>
                {
                    new Property(OBJECT_CLASS_ATTR_NAME, PropertyConversionType.ObjectClass),
                    new Property(DISTINGUISHED_NAME_ATTR_NAME, PropertyConversionType.String), 
                    new Property(DESCRIPTION_ATTR_NAME, PropertyConversionType.String),
                    new Property(WHEN_CHANGED_ATTR_NAME, PropertyConversionType.DateTime),
                    new Property(IPSEC_ID_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_NAME_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_DATA_TYPE_ATTR_NAME, PropertyConversionType.Integer),
                    new Property(IPSEC_DATA_ATTR_NAME, PropertyConversionType.Binary),
                    new Property(IPSEC_OWNERS_REF_ATTR_NAME, PropertyConversionType.ReferenceGuid)
                }
            },                       
            {
                ClassType.IpsecNfa,
                new List<Property>
                {
                    new Property(OBJECT_CLASS_ATTR_NAME, PropertyConversionType.ObjectClass),
                    new Property(DISTINGUISHED_NAME_ATTR_NAME, PropertyConversionType.String), 
                    new Property(DESCRIPTION_ATTR_NAME, PropertyConversionType.String),
                    new Property(WHEN_CHANGED_ATTR_NAME, PropertyConversionType.DateTime),
                    new Property(IPSEC_ID_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_NAME_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_DATA_TYPE_ATTR_NAME, PropertyConversionType.Integer),
                    new Property(IPSEC_DATA_ATTR_NAME, PropertyConversionType.Binary),
                    new Property(IPSEC_OWNERS_REF_ATTR_NAME, PropertyConversionType.ReferenceGuid),
                    new Property(IPSEC_FILTER_REF_ATTR_NAME, PropertyConversionType.ReferenceGuid, ClassType.IpsecFilter),
                    new Property(IPSEC_NEGOTIATION_POLICY_REF_ATTR_NAME, PropertyConversionType.ReferenceGuid, ClassType.IpsecNegotiationPolicy)
                }
            },
            {
                ClassType.IpsecFilter,
                new List<Property>
                {
                    new Property(OBJECT_CLASS_ATTR_NAME, PropertyConversionType.ObjectClass),
                    new Property(DISTINGUISHED_NAME_ATTR_NAME, PropertyConversionType.String), 
                    new Property(DESCRIPTION_ATTR_NAME, PropertyConversionType.String),
                    new Property(WHEN_CHANGED_ATTR_NAME, PropertyConversionType.DateTime),
                    new Property(IPSEC_ID_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_NAME_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_DATA_TYPE_ATTR_NAME, PropertyConversionType.Integer),
                    new Property(IPSEC_DATA_ATTR_NAME, PropertyConversionType.Binary),
                    new Property(IPSEC_OWNERS_REF_ATTR_NAME, PropertyConversionType.MultiReferenceGuid)
                }
            },            
            {
                ClassType.IpsecNegotiationPolicy,
                new List<Property>
                {
                    new Property(OBJECT_CLASS_ATTR_NAME, PropertyConversionType.ObjectClass),
                    new Property(DISTINGUISHED_NAME_ATTR_NAME, PropertyConversionType.String), 
                    new Property(DESCRIPTION_ATTR_NAME, PropertyConversionType.String),
                    new Property(WHEN_CHANGED_ATTR_NAME, PropertyConversionType.DateTime),
                    new Property(IPSEC_ID_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_NAME_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_DATA_TYPE_ATTR_NAME, PropertyConversionType.Integer),
                    new Property(IPSEC_DATA_ATTR_NAME, PropertyConversionType.Binary),
                    new Property(IPSEC_OWNERS_REF_ATTR_NAME, PropertyConversionType.MultiReferenceGuid),
                    new Property(IPSEC_NEGOTIATION_POLICY_ACTION_ATTR_NAME, PropertyConversionType.String),
                    new Property(IPSEC_NEGOTIATION_POLICY_TYPE_ATTR_NAME, PropertyConversionType.String)
                }
            }
        };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="categoryType">Category type</param>
        public IpsecMapper(CategoryType categoryType)
            : base(categoryType)
        {
        }

        /// <summary>
        /// Migrate ipsec related polices
        /// </summary>
        /// <param name="adsPath">Path (LDAP path) to the container object that was linked to the group policy object, e.g. LDAP://CN=Computers,DC=root,DC=domain,DC=local</param>
        /// <param name="registryKey">Registry key object as Zalmevik setting registry</param>
        public void Migrate(string adsPath, ref ZalmevikRegistryKey registryKey)
        {
            // A null or empty path leaves the registry untouched, including any existing IPSEC
            // subtree.
            if (!string.IsNullOrEmpty(adsPath))
            {
                // Keep the windows group policy, so delete the existing ipsec settings first.
                RegistryKey zalmevikPolicyRegistryKey = registryKey.CreateSubKey(Mappers.ZALMEVIK_POLICY_KEY_NAME);
                // Clearing first means a run that finds no container, no root DN or no root
                // ipsecID ends with no IPSEC key rather than with keys left from an earlier run.
                zalmevikPolicyRegistryKey.DeleteSubKeyTree(IPSEC_NAME);

                // The server taken from the path is reused for every later lookup, so every
                // referenced DN is resolved against this one server.
                string server = DirectoryServices.GetServer(adsPath);

                // Get ipsec root policy and save its unique guid value
                using (DirectoryEntry ipsecDirectoryEntry = GetIpsecDirectoryEntry(adsPath))
                {
                    // A missing CN=Microsoft, CN=Windows or CN=IPSEC container gives null here,
                    // and nothing more is written.
                    if (ipsecDirectoryEntry != null)
                    {
                        // GetStringValue takes the first value when the attribute is multi-valued;
                        // the resulting DN is later migrated as the root IpsecPolicy.
                        string dn = GetStringValue(DirectoryEntryEx.GetProperties(ipsecDirectoryEntry, IPSEC_OWNERS_REF_ATTR_NAME).Value);
                        // A separate read fetches that object's ipsecID; without it the IPSEC key
                        // is not recreated and the walk does not start.
                        string guid = GetReferenceGuid(server, dn);
                        if (!string.IsNullOrEmpty(guid))
                        {
                            // This key becomes the parent of every migrated object, including all
                            // objects reached through references.
                            ZalmevikRegistryKey ipsecRegistryKey = (ZalmevikRegistryKey)zalmevikPolicyRegistryKey.CreateSubKey(IPSEC_NAME);
                            // The root id is written before the walk, so it is present even if no
                            // object below can be loaded.
                            ipsecRegistryKey.SetValue(POLICY_GUID_VALUE_NAME, guid, RegistryValueKind.String);

                            // Migrate the ipsec policies recursively starting from the ipsec root policy 
                            Migrate(server, dn, ClassType.IpsecPolicy, ref ipsecRegistryKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Migrate ipsec policy object specfied by distinguished name recursively
        /// This method is not designed to common as windows group policy does not follow recursive policy mechanism, except ipsec policy
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="dn">Distinguished name</param>
        /// <param name="classType">Class type, IpsecNfa, IpsecFilter, IpsecPolicy, IpsecIsakmpPolicy, IpsecNegotiationPolicy</param>
        /// <param name="registryKey">Registry key object to save settings</param>
        private void Migrate(string server, string dn, ClassType classType, ref ZalmevikRegistryKey registryKey)
        {
            // The indexer throws KeyNotFoundException for a class missing from the table; the
            // callers pass only IpsecPolicy or a ReferenceClassType taken from the table, and all
            // of these are keys.
            List<Property> ipsecProperties = m_ipsecProperties[classType];
            List<string> propertiesToLoad = new List<string>();
            // One name per Property, in table order, so only attributes in this class's table are
            // fetched for the entry.
            foreach (Property property in ipsecProperties)
            {
                propertiesToLoad.Add(property.PropertyName);
            }

            using (DirectoryEntry directoryEntry = GetDirectoryEntry(server, dn, propertiesToLoad.ToArray()))
            {
                // A DN that does not resolve is skipped without error, and the referencing object
                // keeps whatever value the per-property Migrate already wrote for it.
                if (directoryEntry != null)
                {
                    // For ipsec, intermediate policy object like NFA, Filter, NegotiationPolicy does not support linked gp object.
                    // However, to share the instance of mappers from GPO with local group policy in future, we try to save the settings in addition to policy root object.
                    // For example, A = [B, e] if B and e are GPOs, then B = [c] and e = [f] if c, d, e and f are IPSEC policy objects. In this case, the result will be [c, e].
                     
                    string objectClass = GetObjectClassValue(directoryEntry);
                    // objectClass names the category key and ipsecID the key below it, so an
                    // object of class X with id Y is written to IPSEC\X\Y.
                    string id = DirectoryEntryEx.GetProperties(directoryEntry, IPSEC_ID_ATTR_NAME).Value as string;

                    // Both keys hang off the registryKey passed in, which is the IPSEC key for the
                    // whole walk, so the layout stays two levels deep however long the reference
                    // chain is.
                    ZalmevikRegistryKey categoryRegistryKey = (ZalmevikRegistryKey)registryKey.CreateSubKey(objectClass);
                    ZalmevikRegistryKey guidRegistryKey = (ZalmevikRegistryKey)categoryRegistryKey.CreateSubKey(id);
                    foreach (Property ipsecProperty in ipsecProperties)
                    {
                        // Each property is written before it is followed, so this object's values
                        // are complete before any referenced object is visited.
                        Migrate(server, directoryEntry, ipsecProperty, ref guidRegistryKey);

                        // Only entries with a target class recurse; owner references are converted
                        // but never followed, which keeps the walk moving from the policy toward
                        // its parts.
                        if (ipsecProperty.ReferenceClassType != ClassType.None)
                        {
                            if (ipsecProperty.ConversionType == PropertyConversionType.ReferenceGuid)
                            {
                                string referenceDn = GetStringValue(DirectoryEntryEx.GetProperties(directoryEntry, ipsecProperty.PropertyName).Value);
                                if (!string.IsNullOrEmpty(referenceDn))
                                {
                                    // The recursion passes the IPSEC-level key, not
                                    // guidRegistryKey, so the referenced object becomes a sibling.
                                    // An object reached from several referrers is written again to
                                    // the same key.
                                    Migrate(server, referenceDn, ipsecProperty.ReferenceClassType, ref registryKey);
                                }
                            }
                            else if (ipsecProperty.ConversionType == PropertyConversionType.MultiReferenceGuid)
                            {
                                // An absent attribute gives an empty array and so no recursion;
                                // otherwise each DN is migrated in turn.
                                string[] referenceDns = GetMultiStringValue(DirectoryEntryEx.GetProperties(directoryEntry, ipsecProperty.PropertyName).Value);
                                foreach (string referenceDn in referenceDns)
                                {
                                    Migrate(server, referenceDn, ipsecProperty.ReferenceClassType, ref registryKey);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Migrate specified property of directory entry object 
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="directoryEntry">Directory entry object from which to read property</param>
        /// <param name="property">Property object with property related information</param>
        /// <param name="registryKey">Registry key object to save propery value</param>
        private static void Migrate(string server, DirectoryEntry directoryEntry, Property property, ref ZalmevikRegistryKey registryKey)
        {
            // An attribute absent from the entry gives null, and then no registry value is written
            // at all, not even an empty one.
            object propertyValue = DirectoryEntryEx.GetProperties(directoryEntry, property.PropertyName).Value;
            if (propertyValue != null)
            {
                // Each case sets the kind and the value together; a case that leaves registryValue
                // null causes no write.
                RegistryValueKind registryValueKind = RegistryValueKind.Unknown;
                object registryValue = null;

                switch (property.ConversionType)
                {
                    case PropertyConversionType.String:
                        {
                            // A value that is not a string becomes null and is skipped.
                            registryValue = propertyValue as string;
                            registryValueKind = RegistryValueKind.String;
                        }
                        break;
                    case PropertyConversionType.Integer:
                        {
                            // Integers are stored as decimal strings in the invariant culture
                            // rather than as DWORDs; for example, 256 becomes "256".
                            int number = (int)propertyValue;
                            registryValue = number.ToString(CultureInfo.InvariantCulture);
                            registryValueKind = RegistryValueKind.String;
                        }
                        break;
                    case PropertyConversionType.DateTime:
                        {
                            DateTime dateTime = (DateTime)propertyValue;
                            // Converted to UTC and formatted as year, month, day, hour, minute and
                            // second, then one tenth-of-second digit and a literal Z; a time of
                            // 14:05:09.3 UTC ends in "140509.3Z".
                            registryValue = dateTime.ToUniversalTime().ToString("yyyyMMddHHmmss.f'Z'", CultureInfo.InvariantCulture);
                            registryValueKind = RegistryValueKind.String;
                        }
                        break;
                    case PropertyConversionType.Binary:
                        {
                            // Bytes are stored as Base64 text; for example, {1, 2, 3} becomes
                            // "AQID".
                            registryValue = Convert.ToBase64String((byte[])propertyValue);
                            registryValueKind = RegistryValueKind.String;
                        }
                        break;
                    case PropertyConversionType.ObjectClass:
                        {
                            // Only the last objectClass value is stored, the same value that names
                            // the category key.
                            registryValue = GetObjectClassValue(propertyValue);
                            registryValueKind = RegistryValueKind.String;
                        }
                        break;
                    case PropertyConversionType.ReferenceGuid:
                        {
                            // The DN itself is not stored: a second directory read swaps it for
                            // the referenced object's ipsecID, and a value is written only when
                            // that id is found.
                            string referenceDn = GetStringValue(propertyValue);
                            if (!string.IsNullOrEmpty(referenceDn))
                            {
                                string referenceGuid = GetReferenceGuid(server, referenceDn);
                                if (!string.IsNullOrEmpty(referenceGuid))
                                {
                                    registryValue = referenceGuid;
                                    registryValueKind = RegistryValueKind.String;
                                }
                            }
                        }
                        break;
                    case PropertyConversionType.MultiReferenceGuid:
                        {
                            // DNs that do not resolve are dropped, so the list can be shorter than
                            // the attribute. For example, three DNs of which one has no ipsecID
                            // give a two-entry multi-string, and no value is written when none of
                            // them resolve.
                            List<string> referenceGuids = new List<string>();
                            string[] referenceDns = GetMultiStringValue(propertyValue);
                            foreach (string referenceDn in referenceDns)
                            {
                                string referenceGuid = GetReferenceGuid(server, referenceDn);
                                if (!string.IsNullOrEmpty(referenceGuid))
                                {
                                    referenceGuids.Add(referenceGuid);
                                }
                            }
                            if (referenceGuids.Count > 0)
                            {
                                registryValue = referenceGuids.ToArray();
                                registryValueKind = RegistryValueKind.MultiString;
                            }
                        }
                        break;
                    default:
                        // Reached only for a value outside the seven named members; registryValue
                        // stays null, so nothing is written.
                        Trace.Error("Unsupported property conversion type");
                        break;
                }

                if (registryValue != null)
                {
                    registryKey.SetValue(property.ValueName, registryValue, registryValueKind);
                }
            }
        }

        /// <summary>
        /// Get directory entry object specified by distinguished name
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="dn">Distinguished name</param>
        /// <param name="propertiesToLoad">Properties to be cached</param>
        /// <returns>Directory entry object if exists, null otherwise</returns>
        private static DirectoryEntry GetDirectoryEntry(string server, string dn, string[] propertiesToLoad)
        {
            // The DN is combined with the server into an LDAP path, and only the names in
            // propertiesToLoad are requested for the entry.
            string ldapPath = DirectoryServices.GetLdapPathFromDN(server, dn);
            return DirectoryServices.GetDirectoryEntry(ldapPath, null, null, propertiesToLoad);
        }

        /// <summary>
        /// Query the reference guid from object value 
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="dn">Distinguished name</param>
        /// <returns>Guid value, null if not exists</returns>
        private static string GetReferenceGuid(string server, string dn)
        {
            // Loads only ipsecID and returns null when the entry cannot be opened, the attribute
            // is absent, or its value is not a string.
            string guid = null;
            using (DirectoryEntry ipsecDirectoryEntry = GetDirectoryEntry(server, dn, new[] { IPSEC_ID_ATTR_NAME }))
            {
                if (ipsecDirectoryEntry != null)
                {
                    object idValue = DirectoryEntryEx.GetProperties(ipsecDirectoryEntry, IPSEC_ID_ATTR_NAME).Value;
                    if (idValue != null)
                    {
                        guid = idValue as string;
                    }
                }
            }
            return guid;
        }

        /// <summary>
        /// Get IPSEC directory entry object,  CN=IPSEC,CN=Windows,CN=Microsoft,{DOMAIN}
        /// </summary>
        /// <param name="adsPath">Full LDAP path</param>
        /// <returns>Directory entry object</returns>
        private static DirectoryEntry GetIpsecDirectoryEntry(string adsPath)
        {
            // Walks down one container at a time and returns null as soon as a level is missing.
            // The intermediate entries are disposed when their using blocks end, but the returned
            // CN=IPSEC entry stays open for the caller to dispose.
            DirectoryEntry directoryEntry = null;
            using (DirectoryEntry domainDirectoryEntry = DirectoryServices.GetDirectoryEntry(adsPath, null, null))
            {
                if (domainDirectoryEntry != null)
                {
                    using (DirectoryEntry microsoftDirectoryEntry = DirectoryServices.GetDirectoryEntry(domainDirectoryEntry, "CN=Microsoft"))
                    {
                        if (microsoftDirectoryEntry != null)
                        {
                            using (DirectoryEntry windowsDirectoryEntry = DirectoryServices.GetDirectoryEntry(microsoftDirectoryEntry, "CN=Windows"))
                            {
                                if (windowsDirectoryEntry != null)
                                {
                                    directoryEntry = DirectoryServices.GetDirectoryEntry(windowsDirectoryEntry, "CN=IPSEC");
                                }
                            }
                        }
                    }
                }
            }
            return directoryEntry;
        }

        /// <summary>
        /// Get object class that directory entry belongs to
        /// </summary>
        /// <param name="directoryEntry">Directory entry object</param>
        /// <returns>Object class name</returns>
        private static string GetObjectClassValue(DirectoryEntry directoryEntry)
        {
            return GetObjectClassValue(DirectoryEntryEx.GetProperties(directoryEntry, OBJECT_CLASS_ATTR_NAME).Value);
        }

        /// <summary>
        /// Get object class value from object
        /// </summary>
        /// <param name="value">Object class value</param>
        /// <returns>Object class name if exists, null otherwise</returns>
        private static string GetObjectClassValue(object value)
        {
            string objectClass = null;

            // A missing objectClass, or one that does not arrive as object[], gives null.
            object[] objectClasses = value as object[];
            if (objectClasses != null)
            {
                // Takes the last value; for example, {"top", "X"} gives "X".
                objectClass = objectClasses[objectClasses.Length - 1] as string;
            }

            return objectClass;
        }

        /// <summary>
        /// Get string value from object value
        /// </summary>
        /// <param name="value">Object value</param>
        /// <returns>String value if success, null otherwise</returns>
        private static string GetStringValue(object value)
        {
            string stringValue = null;
            
            if (value != null)
            {
                // A multi-valued attribute arrives as object[], and only its first element is
                // used; a single value is used directly when it is a string.
                object[] values = value as object[];
                if (values != null)
                {
                    stringValue = values[0] as string;
                }
                else
                {
                    stringValue = value as string;
                }
            }

            return stringValue;
        }

        /// <summary>
        /// Get string array from object value
        /// </summary>
        /// <param name="value">Object value</param>
        /// <returns>String array if success, null otherwise</returns>
        private static string[] GetMultiStringValue(object value)
        {
            // Always returns an array, empty for null input; elements that are not strings are
            // dropped, and a single string becomes a one-element array.
            List<string> stringValues = new List<string>();
            if (value != null)
            {
                object[] values = value as object[];
                if (values != null)
                {
                    foreach (object val in values)
                    {
                        string stringValue = val as string;
                        if (stringValue != null)
                        {
                            stringValues.Add(stringValue);
                        }
                    }
                }
                else
                {
                    string stringValue = value as string;
                    if (stringValue != null)
                    {
                        stringValues.Add(stringValue);
                    }
                }
            }
            return stringValues.ToArray();
        }
    }
}
