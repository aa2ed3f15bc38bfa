/*
 * Maps Active Directory attribute sets to their display names, schema GUIDs and member attribute
 * types, and looks a set up by its enum value or by its GUID. Both lookup tables are static and
 * are built together, once, by Bind under a lock the first time either lookup property is read.
 * Only Bind creates instances, so every AttributeSet a caller receives is a shared table entry,
 * and both lookups reach the same object. Contains and Members read the member list that Bind
 * filled for that set.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Provides meta data about different sets of attributes.
    /// </summary>
    public class AttributeSet
    {
        /// <summary>
        /// Possible sets of attributes.
        /// </summary>
        public enum AttributeSetType
        {
            Unknwon, /// <summary>Unknown attribute set.</summary>
            GeneralInformation, /// <summary>General information fields of a user/group.</summary>
            UserAccountRestrcitions, /// <summary>Account restrictions tab of a user.</summary>
            UserLogon, /// <summary>Logon screen settings for a user.</summary>
            Membership, /// <summary>Groups a user belong to.</summary>
            PersonalInformation, /// <summary>Personal information fields of a user.</summary>
            EmailInformation, /// <summary>Email information fields of a user.</summary>
            WebInformation, /// <summary>Web publishing fields of a user.</summary>
            PublicInformation, /// <summary>Publicy readable attributes of an object.</summary>
            RasInformation /// <summary>RAS permission attribute of a user.</summary>
        }

        /// <summary>
        /// Guards Bind so that only one thread builds the tables; the lookup properties read the
        /// fields without taking it.
        /// </summary>
        private static object g_lock = new object();
        /// <summary>
        /// Every AttributeSet keyed by its enum value; null until Bind has run, and not replaced
        /// afterwards.
        /// </summary>
        private static volatile Dictionary<AttributeSetType, AttributeSet> m_attributeSetTable;
        /// <summary>
        /// The same AttributeSet objects keyed by schema GUID, published by Bind along with the
        /// enum table.
        /// </summary>
        private static volatile Dictionary<Guid, AttributeSet> m_objectTypeTable;

        /// <summary>
        /// Calls Bind on the first read; after that the field is returned without the lock, so a
        /// later read costs only a null check.
        /// </summary>
        private static Dictionary<AttributeSetType, AttributeSet> AttributeSetTable
        {
            get
            {
                if (m_attributeSetTable == null)
                {
                    Bind();
                }

                return m_attributeSetTable;
            }
        }

        /// <summary>
        /// Reads the GUID table in the same lazy way; whichever property is read first builds both
        /// tables.
        /// </summary>
        private static Dictionary<Guid, AttributeSet> ObjectTypeTable
        {
            get
            {
                if (m_objectTypeTable == null)
                {
                    Bind();
                }

                return m_objectTypeTable;
            }
        }

        /// <summary>
        /// Retrieves an attribute set by its name.
        /// </summary>
        /// <param name="attrSet">Attribute set type to retrieve.</param>
        /// <returns>AttributeSet object or <c>null</c> if no attribute set found.</returns>
        public static AttributeSet Get(AttributeSetType attrSet)
        {
            // Bind registers every enum value, so this returns null only for a value cast from an
            // integer outside the enum.
            if (!AttributeSetTable.ContainsKey(attrSet))
            {
                return null;
            }

            return AttributeSetTable[attrSet];
        }

        /// <summary>
        /// Retrieves an attribute set by its guid.
        /// </summary>
        /// <param name="objectType">Attribute guid to lookup.</param>
        /// <returns>AttributeSet object or <c>null</c> if no attribute set is found.</returns>
        public static AttributeSet Get(Guid objectType)
        {
            // A GUID that is not registered yields null; Guid.Empty is registered and returns the
            // Unknwon set.
            if (!ObjectTypeTable.ContainsKey(objectType))
            {
                return null;
            }

            return ObjectTypeTable[objectType];
        }

        // This function initialized a bunch of attribute sets.
        private static void Bind()
        {
            // Two threads that both saw a null field can reach this point; the second one waits
            // here and then finds the tables built.
            lock (g_lock)
            {
                // Checked again inside the lock so that a waiting thread returns instead of
                // building and publishing a second pair of tables.
                if (AttributeSet.m_attributeSetTable != null && AttributeSet.m_objectTypeTable != null)
                {
                    return;
                }

                // These locals share the field names but are separate dictionaries; filling them
                // privately keeps a half-filled table out of reach of readers of the static
                // fields.
                Dictionary<AttributeSetType, AttributeSet> m_attributeSetTable = new Dictionary<AttributeSetType, AttributeSet>();
                Dictionary<Guid, AttributeSet> m_objectTypeTable = new Dictionary<Guid, AttributeSet>();

                AttributeSet attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.Unknwon;
                attrSet.m_displayName = "--unknown--";
                // The unknown set is keyed by Guid.Empty and has no members, so Contains on it is
                // always false.
                attrSet.m_typeGuid = Guid.Empty;

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.GeneralInformation;
                attrSet.m_displayName = "General Information";
                attrSet.m_typeGuid = new Guid("59ba2f42-79a2-11d0-9020-00c04fc2d3cf");
                // Sets with no Add calls, such as UserLogon or PersonalInformation, keep an empty
                // member list and report false from Contains for every type.
                attrSet.m_members.Add(AttributeType.DisplayName);
                attrSet.m_members.Add(AttributeType.ObjectSid);
                attrSet.m_members.Add(AttributeType.SamAccountName);
                attrSet.m_members.Add(AttributeType.Uid);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.UserAccountRestrcitions;
                attrSet.m_displayName = "Account Restrictions";
                attrSet.m_typeGuid = new Guid("4c164200-20c0-11d0-a768-00aa006e0529");
                attrSet.m_members.Add(AttributeType.UserAccountControl);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.UserLogon;
                attrSet.m_displayName = "Logon Information";
                attrSet.m_typeGuid = new Guid("5f202010-79a5-11d0-9020-00c04fc2d4cf");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.Membership;
                attrSet.m_displayName = "GroupMembership";
                attrSet.m_typeGuid = new Guid("bc0ac240-79a9-11d0-9020-00c04fc2d4cf");
                attrSet.m_members.Add(AttributeType.Member);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.PersonalInformation;
                attrSet.m_displayName = "Personal Information";
                attrSet.m_typeGuid = new Guid("77b5b886-944a-11d1-aebd-0000f80367c1");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.EmailInformation;
                attrSet.m_displayName = "Phone and Mail Options";
                attrSet.m_typeGuid = new Guid("e45795b2-9455-11d1-aebd-0000f80367c1");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.WebInformation;
                attrSet.m_displayName = "Web Information";
                attrSet.m_typeGuid = new Guid("e45795b3-9455-11d1-aebd-0000f80367c1");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.PublicInformation;
                attrSet.m_displayName = "Public Information";
                attrSet.m_typeGuid = new Guid("e48d0154-bcf8-11d1-8702-00c04fb96050");
                attrSet.m_members.Add(AttributeType.AllowedAttributes);
                attrSet.m_members.Add(AttributeType.AllowedAttributesEffective);
                attrSet.m_members.Add(AttributeType.AllowedChildClasses);
                attrSet.m_members.Add(AttributeType.AllowedChildClassesEffective);
                attrSet.m_members.Add(AttributeType.AltSecurityIdentities);
                attrSet.m_members.Add(AttributeType.CommonName);
                attrSet.m_members.Add(AttributeType.Description);
                attrSet.m_members.Add(AttributeType.GivenName);
                attrSet.m_members.Add(AttributeType.ObjectCategory);
                attrSet.m_members.Add(AttributeType.ObjectClass);
                attrSet.m_members.Add(AttributeType.ObjectGuid);
                attrSet.m_members.Add(AttributeType.Rdn);
                attrSet.m_members.Add(AttributeType.SystemFlags);
                attrSet.m_members.Add(AttributeType.UserPrincipalName);
                attrSet.m_members.Add(AttributeType.Description);

                // Dictionary.Add throws on a repeated key, so each set needs its own enum value
                // and its own GUID, or the build fails inside Bind.
                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                attrSet = new AttributeSet();
                attrSet.m_type = AttributeSetType.RasInformation;
                attrSet.m_displayName = "Remote Access Information";
                attrSet.m_typeGuid = new Guid("037088f8-0ae1-11d2-b422-00a0c968f939");
                attrSet.m_members.Add(AttributeType.TokenGroups);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // The fields are assigned only here, after every set has been added, so each goes
                // from null straight to a complete table.
                AttributeSet.m_objectTypeTable = m_objectTypeTable;
                AttributeSet.m_attributeSetTable = m_attributeSetTable;
            }
        }

        /// <summary>
        /// Private so that only Bind creates sets; the member list starts empty and only Bind fills
        /// it.
        /// </summary>
        private AttributeSet()
        {
            m_members = new List<AttributeType>();
        }

        /// <summary>
        /// Attribute set type.
        /// </summary>
        public AttributeSetType SetType
        {
            get { return m_type; }
        }

        /// <summary>
        /// The guid corresponds to the schemaid of the property sets.
        /// </summary>
        public Guid SchemaIdGuid
        {
            get { return m_typeGuid; }
        }

        /// <summary>
        /// Collection of members of an attribute set.
        /// </summary>
        public AttributeType[] Members
        {
            // ToArray builds a new array on each read, so a caller who changes it leaves the set's
            // own list untouched.
            get { return m_members.ToArray(); }
        }

        /// <summary>
        /// Name to be displayed to users.
        /// </summary>
        public string DisplayName
        {
            get { return m_displayName; }
        }

        /// <summary>
        /// Tests if this set of attributes contains a specified type.
        /// </summary>
        /// <param name="attributeType">Attribute type to test.</param>
        /// <returns><c>true</c> if the attribute is part of the attribute set. <c>false</c>otherwise.</returns>
        public bool Contains(AttributeType attributeType)
        {
            // Scans the member list in order and stops at the first match; a set with no members
            // returns false.
            bool ret = false;

            foreach (AttributeType t in m_members)
            {
                if (t == attributeType)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// These fields are written only inside Bind, before the set is published, and are only
        /// read afterwards.
        /// </summary>
        private AttributeSetType m_type;
        private string m_displayName;
        private Guid m_typeGuid;
        private List<AttributeType> m_members;
    }
}
