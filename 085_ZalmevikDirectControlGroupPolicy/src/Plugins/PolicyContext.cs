/*
 * Wraps one registry key and a fixed list of value names. The constructor reads the data of each
 * value and of its matching delete marker once. CheckPolicyEnabled derives the configured state
 * from the first name alone, and the typed getters convert those cached reads. The Set methods
 * write to the key directly but never update the cached arrays, so a context keeps the state from
 * when it was built. Disabling is recorded by writing a marker value beside each name.
 */
using System;
using System.Linq;

using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    public abstract class PolicyContext
    {
        //---------------------------------------------------------------------
        //
        // Constant Fields
        //
        //---------------------------------------------------------------------
        #region Constant Fields

        protected const string DELETE_VALUE_NAME_FORMAT = "**Del.{0}";
        /// <summary>
        /// Marker names are "**Del." plus the value name, e.g. "Limit" becomes "**Del.Limit", and
        /// the marker's data is a single space.
        /// </summary>
        protected const string DELETE_VALUE_DATA = " ";
        // Support list policy. create another policy context Del value
        protected const string DELETE_ALL_VALUE_NAME = "**DelVals.";
        protected const string DELETE_ALL_VALUE_DATA = " ";

        #endregion

        //---------------------------------------------------------------------
        //
        // Fields
        //
        //---------------------------------------------------------------------

        private readonly RegistryKey m_regKey;
        /// <summary>
        /// Index 0 is the primary value. The arrays are parallel, so index i in each one refers to
        /// the same value name.
        /// </summary>
        private readonly string[] m_valueNames;
        private readonly string[] m_deleteValueNames;
        private readonly object[] m_values;
        private readonly object[] m_deleteValues;


        //---------------------------------------------------------------------
        //
        // Constructors
        //
        //---------------------------------------------------------------------
        #region Constructors
        protected PolicyContext(RegistryKey regKey, string valueName, params string[] additionalValueNames)
        {
            m_regKey = regKey;

            // A params array with no extras yields a one-element array holding only valueName.
            m_valueNames = new string[additionalValueNames.Length + 1];
            m_valueNames[0] = valueName;
            additionalValueNames.CopyTo(m_valueNames, 1);

            m_deleteValueNames = m_valueNames.Select(v => string.Format(DELETE_VALUE_NAME_FORMAT, v)).ToArray();

            // Read only here; CheckPolicyEnabled treats a null entry as absent.
            m_values = m_valueNames.Select(v => regKey.GetValue(v)).ToArray();
            m_deleteValues = m_deleteValueNames.Select(v => regKey.GetValue(v)).ToArray();
        }
        #endregion

        //---------------------------------------------------------------------
        //
        // Private/Protected Methods
        //
        //---------------------------------------------------------------------

        #region (Protected) Private/Protected Methods
        protected string GetValueName(int index)
        {
            // An out-of-range index gives null instead of throwing, unlike GetValue(int).
            if(index >= 0 && index < m_valueNames.Length)
            {
                return m_valueNames[index];
            }

            return null;
        }

        protected RegistryKey RegistryKey { get { return m_regKey; } }
        protected object ConvertValue(object value)
        {
            //BUG539071: Bool value should be converted to DWORD
            if (value is bool)
            {
                // Booleans are stored as integers, true as 1 and false as 0, which matches what
                // GetValueAsBoolean reads back.
                value = ((bool)value) ? 1 : 0;
            }
            return value;
        }
        #endregion


        //---------------------------------------------------------------------
        //
        // Virtual Methods
        //
        //---------------------------------------------------------------------

        #region (Public) Virtual Methods
        public virtual bool? CheckPolicyEnabled()
        {
            // A delete marker for the first name wins even when the value itself is also present.
            if(m_deleteValues[0] != null)
            {
                return false;
            }

            if(m_values[0] != null)
            {
                return true;
            }

            return null;
        }

        public virtual void SetNotConfigured()
        {
            // Union merges both name lists without duplicates, so markers and values are removed
            // alike.
            foreach (var value in m_deleteValueNames.Union(m_valueNames))
            {
                m_regKey.DeleteValue(value, false);
            }
        }

        public virtual void SetEnabled(params object[] values)
        {
            // Markers are cleared first so the policy no longer reads as disabled.
            foreach (var deleteValueName in m_deleteValueNames)
            {
                m_regKey.DeleteValue(deleteValueName, false);
            }

            if (values.Length == 0)
            {
                // With no arguments a single null slot is used, so every value name is deleted
                // below.
                values = new object[1];
            }
            for (var index = 0; index < m_valueNames.Length; index++)
            {
                // BUG 639961: Only create/set values that have been provided.
                if ((values.Length > index) && (values[index] != null))
                {
                    object value = ConvertValue(values[index]);
                    m_regKey.SetValue(m_valueNames[index], value);
                }
                else
                {
                    m_regKey.DeleteValue(m_valueNames[index], false);
                }
            }
        }

        public virtual void SetDisabled()
        {
            foreach (var deleteValueName in m_deleteValueNames)
            {
                // Every name gets a marker, not only the first, and each value's data is removed.
                m_regKey.SetValue(deleteValueName, DELETE_VALUE_DATA);
            }

            foreach (var valueName in m_valueNames)
            {
                m_regKey.DeleteValue(valueName, false);
            }
        }

        public virtual object GetValue(int index = 0)
        {
            // An out-of-range index throws, because this indexes the cached array directly.
            return m_values[index];
        }

        public virtual bool? GetValueAsBoolean(int index)
        {
            object value = m_values[index];
            // Only int data counts: 1 is true, any other int is false, and any other type, strings
            // included, gives null.
            if (value is int)
            {
                return ((int)value == 1);
            }

            return null;
        }

        public virtual int? GetValueAsInt32(int index)
        {
            object value = m_values[index];

            if (value is int)
            {
                return (int)value;
            }

            return null;
        }

        public virtual string GetValueAsString(int index)
        {
            return m_values[index] as string;
        }

        public virtual bool Validate()
        {
            return true;
        }

        #endregion
    }
}
