using System;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// Maps extended-right names to their right GUIDs through ExtRightHelper.
    /// </summary>
    public static class ExtendedRight
    {
        /// <summary>
        /// Extended rights
        /// </summary>
        public const string RESET_PASSWORD = "User-Force-Change-Password";
        public const string CHANGE_PASSWORD = "User-Change-Password";
        public const string SEND_AS = "Send-As";
        public const string RECEIVE_AS = "Receive-As";

        /// <summary>
        /// Find right guid based on right name
        /// </summary>
        /// <param name="rightName">The right name, e.g. <see cref="RESET_PASSWORD"/></param>
        /// <returns>The guid if there is one associated with the right name, otherwise
        /// <see cref="System.Guid.Empty"/></returns>
        public static Guid RightGuid(string rightName)
        {
            // Matching is exact and case-sensitive, because the helper dictionary uses the default
            // string comparer.
            return ExtRightHelper.GetRightGuid(rightName);
        }
    }

    /// <summary>
    /// List of attribute set types
    /// </summary>
    public class PropertySet
    {
        /// <summary>
        /// List of property sets
        /// </summary>
        public enum PropertySetType { Unknwon = 0, GeneralInformation = 1, UserAccountRestrcitions, UserLogon, Membership,
            PersonalInformation, EmailInformation, WebInformation, PublicInformation, RasInformation }

        #region Public methods
        /// <summary>
        /// Get the set information based on the property set type
        /// </summary>
        /// <param name="attrSet"></param>
        /// <returns></returns>
        public static PropertySet Get(PropertySetType attrSet)
        {
            // Bind always adds every enum value, so this null return only covers values cast from
            // outside the enum.
            if (!AttributeSetTable.ContainsKey(attrSet))
            {
                return null;
            }
            return AttributeSetTable[attrSet];
        }

        /// <summary>
        /// Get the set information based on the object type guid
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public static PropertySet Get(Guid objectType)
        {
            // Guid.Empty maps to the Unknwon set, so an empty object type returns that set and not
            // null.
            if (!ObjectTypeTable.ContainsKey(objectType))
            {
                return null;
            }
            return ObjectTypeTable[objectType];
        }

        /// <summary>
        /// Check if the attribute belongs to this set (case insensitive)
        /// </summary>
        /// <param name="attributeType">attribute name</param>
        /// <returns>true if the attribute is a member of the set</returns>
        public bool Contains(string attributeType)
        {
            bool found = false;
            // Linear and case-insensitive; with a handful of members a scan costs less than
            // keeping a set.
            foreach (string member in m_members)
            {
                // The ignore-case comparison follows the current culture.
                if (string.Compare(member, attributeType, true) == 0)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Get attribute set type 
        /// </summary>
        public PropertySetType SetType
        {
            get { return m_type; }
        }
        /// <summary>
        /// Get the guid that identifies the set
        /// </summary>
        public Guid SchemaIdGuid
        {
            get { return m_typeGuid; }
        }
        /// <summary>
        /// Get the list of attributes that belongs to this set
        /// </summary>
        public string[] Members
        {
            // Returns a copy, so callers cannot change the cached member list.
            get { return m_members.ToArray(); }
        }

        /// <summary>
        /// Get the display name
        /// </summary>
        public String DisplayName
        {
            get { return m_displayName; }
        }
        #endregion

        #region Private properties
        // List of all attribute sets
        private static Dictionary<PropertySetType, PropertySet> AttributeSetTable
        {
            get
            {
                // Lazy first use; the null check runs under the same lock as Bind, so only one
                // thread builds the tables and readers wait until they are complete.
                lock (g_lock)
                {
                    if (m_attributeSetTable == null)
                    {
                        Bind();
                    }
                }
                return m_attributeSetTable;
            }
        }
        private static Dictionary<Guid, PropertySet> ObjectTypeTable
        {
            get
            {
                lock (g_lock)
                {
                    if (m_objectTypeTable == null)
                    {
                        Bind();
                    }
                }
                return m_objectTypeTable;
            }
        }
        #endregion Private properties

        #region Private methods
        /// <summary>
        /// Bind table entries to cache
        /// </summary>
        private static void Bind()
        {
            // The lock serialises table building and the null checks in the getters, so a
            // reader never sees a table before both are filled.
            lock (g_lock)
            {
                // Both tables are rebuilt from scratch, so a second Bind leaves no duplicates.
                m_attributeSetTable = new Dictionary<PropertySetType, PropertySet>();
                m_objectTypeTable = new Dictionary<Guid, PropertySet>();

                PropertySet attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.Unknwon;
                attrSet.m_displayName = "--unknown--";
                attrSet.m_typeGuid = Guid.Empty;
                // attrSet.m_members - empty

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                // Guid.Empty keys the unknown set, so an empty object type resolves to it.
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // General information
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.GeneralInformation;
                attrSet.m_displayName = "General Information";
                // Each set's GUID must be unique across sets, or Add throws on the object-type
                // table.
                attrSet.m_typeGuid = new Guid("59ba2f42-79a2-11d0-9020-00c04fc2d3cf");
                attrSet.m_members.Add(PropertySet.DISPLAY_NAME);
                attrSet.m_members.Add(PropertySet.OBJECT_SID);
                attrSet.m_members.Add(PropertyName.SAM_ACCOUNT_NAME);
                attrSet.m_members.Add(PropertyName.UID);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // User account restrictions
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.UserAccountRestrcitions;
                attrSet.m_displayName = "Account Restrictions";
                attrSet.m_typeGuid = new Guid("4c164200-20c0-11d0-a768-00aa006e0529");
                attrSet.m_members.Add(PropertyName.USER_ACCOUNT_CONTROL);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // Logon information
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.UserLogon;
                attrSet.m_displayName = "Logon Information";
                attrSet.m_typeGuid = new Guid("5f202010-79a5-11d0-9020-00c04fc2d4cf");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // Group membership information
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.Membership;
                attrSet.m_displayName = "GroupMembership";
                attrSet.m_typeGuid = new Guid("bc0ac240-79a9-11d0-9020-00c04fc2d4cf");
                attrSet.m_members.Add(PropertyName.MEMBER);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // Personal informtion
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.PersonalInformation;
                attrSet.m_displayName = "Personal Information";
                attrSet.m_typeGuid = new Guid("77b5b886-944a-11d1-aebd-0000f80367c1");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // Phone and mail
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.EmailInformation;
                attrSet.m_displayName = "Phone and Mail Options";
                attrSet.m_typeGuid = new Guid("e45795b2-9455-11d1-aebd-0000f80367c1");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // Website
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.WebInformation;
                attrSet.m_displayName = "Web Information";
                attrSet.m_typeGuid = new Guid("e45795b3-9455-11d1-aebd-0000f80367c1");

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // Public information
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.PublicInformation;
                attrSet.m_displayName = "Public Information";
                attrSet.m_typeGuid = new Guid("e48d0154-bcf8-11d1-8702-00c04fb96050");
                // members
                attrSet.m_members.Add(PropertyName.ALLOWED_ATTRIBUTES);
                attrSet.m_members.Add(PropertyName.ALLOWED_ATTRIBUTES_EFFECTIVE);
                attrSet.m_members.Add(PropertyName.ALLOWED_CHILD_CLASSES);
                attrSet.m_members.Add(PropertyName.ALLOWED_CHILD_CLASSES_EFFECTIVE);
                attrSet.m_members.Add(PropertyName.ALT_SECURITY_IDENTITIES);
                attrSet.m_members.Add(PropertyName.COMMON_NAME);
                attrSet.m_members.Add(PropertyName.DESCRIPTION);
                attrSet.m_members.Add(PropertyName.GIVEN_NAME);
                attrSet.m_members.Add(PropertyName.OBJECT_CATEGORY);
                attrSet.m_members.Add(PropertyName.OBJECT_CLASS);
                attrSet.m_members.Add(PropertyName.OBJECT_GUID);
                attrSet.m_members.Add(PropertyName.RDN);
                attrSet.m_members.Add(PropertyName.SYSTEM_FLAGS);
                attrSet.m_members.Add(PropertyName.USER_PRINCIPAL_NAME);
                // DESCRIPTION is added a second time; Members returns it twice, while Contains is
                // unaffected.
                attrSet.m_members.Add(PropertyName.DESCRIPTION);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);

                // RAS and IAS
                attrSet = new PropertySet();
                attrSet.m_type = PropertySetType.RasInformation;
                attrSet.m_displayName = "Remote Access Information";
                // members
                attrSet.m_typeGuid = new Guid("037088f8-0ae1-11d2-b422-00a0c968f939");
                attrSet.m_members.Add(PropertyName.TOKEN_GROUPS);

                m_attributeSetTable.Add(attrSet.m_type, attrSet);
                m_objectTypeTable.Add(attrSet.m_typeGuid, attrSet);
            }
        }
        #endregion Private methods

        #region Private constructors
        /// <summary>
        /// Private, so instances come only from Bind; each table holds the same instance under both
        /// keys.
        /// </summary>
        private PropertySet()
		{
			// This repeats the field initialiser, so the list is created twice and the first one
			// is discarded.
			m_members = new List<String>();
        }
        #endregion

        #region Private fields
        // Cached tables
        private static Dictionary<PropertySetType, PropertySet> m_attributeSetTable;
        private static Dictionary<Guid, PropertySet> m_objectTypeTable;

        /// <summary>
        /// These duplicate the PropertyName values and are the ones used by the General Information
        /// set.
        /// </summary>
        internal const string DISPLAY_NAME = "displayName";
        internal const string OBJECT_SID = "objectSid";

        // Type associated with the attribute set type
        private PropertySetType m_type;
        // Log friendly display name for the set
        private string m_displayName;
        // Guid that identifies the set
        private Guid m_typeGuid;
        // List of attributes in this set
        private List<string> m_members = new List<string>();


        /// <summary>
        /// Static, so one lock guards table building for every caller.
        /// </summary>
        private static Object g_lock = new Object();
        #endregion
    }
}
