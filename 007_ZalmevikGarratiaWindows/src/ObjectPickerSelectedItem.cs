using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia.DirectoryServices;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Windows
{
    /// <summary>
    /// Represents a selected item by a user in the object picker.
    /// </summary>
    public class ObjectPickerSelectedItem
    {
        /// <summary>
        /// attrs must be the same list, in the same order, as the attributes requested for the
        /// dialog, because variant i is stored under attrs[i]. If two entries in attrs are equal,
        /// the later one overwrites the earlier.
        /// </summary>
        internal ObjectPickerSelectedItem(ObjectPicker.DS_SELECTION ds, IList<AttributeType> attrs)
        {
            m_ds = ds;

            // Check if we asked for additional attributes.
            m_additionalAttributes = new Dictionary<AttributeType, object>();
            // When no attributes were fetched, the pointer is zero and the dictionary stays empty.
            if (m_ds.pvarFetchedAttributes != IntPtr.Zero)
            {
                // m_ds.pvarFetchedAttributes is an array of VARIANTS where each VARIANT 
                // represents an additional attribute requested when calling ObjectPicker.InvokeDialog.
                object[] variants = Marshal.GetObjectsForNativeVariants(m_ds.pvarFetchedAttributes, attrs.Count);
                for (int i = 0; i < attrs.Count; i++)
                {
                    AttributeType attrType = attrs[i];
                    m_additionalAttributes[attrType] = variants[i];
                }
            }
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        public string Name
        {
            get { return m_ds.pwzName; }
        }

        /// <summary>
        /// Gets the class of the object(should be user or group or computer)
        /// </summary>
        public string Class
        {
            get { return m_ds.pwzClass; }
        }

        /// <summary>
        /// Returns the class type
        /// </summary>
        public ClassType ClassType
        {
            get
            {
                // The result is resolved once and cached. A null or empty Class leaves it null and
                // is checked again on each call. Any class other than user, group or computer
                // becomes Unknown.
                if (m_classType == null && !string.IsNullOrEmpty(Class))
                {
                    if (Class.Equals(ClassType.User.Name, StringComparison.InvariantCultureIgnoreCase))
                        m_classType = ClassType.User;
                    else if (Class.Equals(ClassType.Group.Name, StringComparison.InvariantCultureIgnoreCase))
                        m_classType = ClassType.Group;
                    else if (Class.Equals(ClassType.Computer.Name, StringComparison.InvariantCultureIgnoreCase))
                        m_classType = ClassType.Computer;
                    else
                        m_classType = ClassType.Unknown;
                }
                return m_classType;
            }
        }

        /// <summary>
        /// Gets the ADsPath.
        /// </summary>
        public string ADsPath
        {
            get { return m_ds.pwzADsPath; }
        }

        /// <summary>
        /// Gets the user principal name(UPN) if exists else null.
        /// </summary>
        public string Upn
        {
            get { return m_ds.pwzUPN; }
        }

        /// <summary>
        /// Indicates the source of this object.
        /// </summary>
        public ObjectPickerScopeType ScopeType
        {
            // The raw native value is cast, and bits not named in the enum pass through.
            get { return (ObjectPickerScopeType)m_ds.flScopeType; }
        }

        /// <summary>
        /// The additional attributes fetched when the object is selected
        /// </summary>
        public Dictionary<AttributeType, object> AdditionalAttributes
        {
            get { return m_additionalAttributes; }
        }

        #region Variables

        ObjectPicker.DS_SELECTION m_ds;
        Dictionary<AttributeType, object> m_additionalAttributes;
        ClassType m_classType = null;
        #endregion
    }
}
