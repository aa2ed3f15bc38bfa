/*
 * Describes one column of a query result: its caption, value type, display width, visibility and
 * word breaking. Enumeration columns also carry a map from stored integer codes to labels. MapType
 * gives the CLR type that values of each PropertyType take. Clone rebuilds the label map key by
 * key. Equals compares the map pair by pair, but only for Enumeration properties.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Property description to be used in query result object in database
    /// </summary>
    public class Property : ICloneable, IEquatable<Property>
    {
        private string m_name;
        private PropertyType m_type;
        /// <summary>
        /// Label map; it is null unless the type is Enumeration and at least one key was given.
        /// </summary>
        private Dictionary<int, string> m_enums;
        /// <summary>
        /// Defaults kept by the constructors that take no width or visibility.
        /// </summary>
        private int m_columnWidth = 150;
        private bool m_visible = true;
        private bool m_breakWord = false;

        public Property(string name, PropertyType propertyType)
        {
            m_name = name;
            m_type = propertyType;
        }

        /// <summary>
        /// Builds the label map only for Enumeration with a non-empty key array. A missing or short
        /// values array falls back to the key's decimal text: keys {1, 2} with values {"On"} give
        /// 1→"On" and 2→"2". A repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public Property(string name, PropertyType propertyType, int[] keys, string[] values)
            : this(name, propertyType)
        {
            // Ambiguous value may be null
            if (propertyType == PropertyType.Enumeration && keys != null && keys.Length > 0)
            {
                int length = keys.Length;

                m_enums = new Dictionary<int, string>(length);

                for (int i = 0; i < length; i++)
                {
                    m_enums.Add(keys[i], values != null && values.Length > i ? values[i] : keys[i].ToString());
                }
            }
        }

        public Property(string name, PropertyType propertyType, int columnWidth, bool visible, bool breakWord = false)
            : this(name, propertyType)
        {
            m_columnWidth = columnWidth;
            m_visible = visible;
            m_breakWord = breakWord;
        }
        
        /// <summary>
        /// Chains through the label-map constructor and then sets width and visibility; word
        /// breaking stays false.
        /// </summary>
        public Property(string name, PropertyType propertyType, int columnWidth, bool visible, int[] keys, string[] values)
            : this(name, propertyType, keys, values)
        {
            m_columnWidth = columnWidth;
            m_visible = visible;
        }

        /// <summary>
        /// Get the CLR type for specified Property type
        /// </summary>
        /// <param name="type">Property Type</param>
        /// <returns>CLR type</returns>
        public static Type MapType(PropertyType type)
        {
            Type result;
            switch (type)
            {
                case PropertyType.String:
                    result = typeof(string);
                    break;
                case PropertyType.Integer:
                    result = typeof(int);
                    break;
                case PropertyType.Boolean:
                    result = typeof(bool);
                    break;
                case PropertyType.Float:
                    result = typeof(double);
                    break;
                case PropertyType.DateTime:
                    result = typeof(DateTime);
                    break;
                // Enumeration values are stored as their integer codes, so they map to int, the
                // same as Integer.
                case PropertyType.Enumeration:
                    result = typeof(int);
                    break;
                default:
                    throw new ArgumentException("Invalid property type", "type");
            }

            return result;
        }

        public string Name
        {
            get { return m_name; }
        }

        public PropertyType Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Returns the map object itself, not a copy, so changes made through it alter this
        /// Property. It is null when no map was built.
        /// </summary>
        public IDictionary<int, string> EnumMembers
        {
            get { return m_enums; }
        }

        public int ColumnWidth
        {
            get { return m_columnWidth; }
            set { m_columnWidth = value; }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        public bool BreakWord
        {
            get { return m_breakWord; }
        }

        /// <summary>
        /// Clone this property definition into a new object
        /// </summary>
        /// <returns>Cloned object.</returns>
        public object Clone()
        {
            Property result;

            if (m_enums == null)
            {
                result = new Property(m_name, m_type, m_columnWidth, m_visible);

            }
            else
            {
                // The map is rebuilt through the array constructor. A Dictionary enumerates Keys
                // and Values in matching order, so each key stays paired with its own label.
                int count = m_enums.Keys.Count;
                int[] keys = new int[count];
                string[] values = new string[count];
                m_enums.Keys.CopyTo(keys, 0);
                m_enums.Values.CopyTo(values, 0);

                result = new Property(m_name, m_type, m_columnWidth, m_visible, keys, values);
            }

            return result;
        }

        /// <summary>
        /// Equality covers name and type. For Enumeration properties the label maps must also hold
        /// the same keys with the same labels, in any order. Width, visibility and word breaking
        /// are ignored.
        /// </summary>
        public bool Equals(Property other)
        {
            bool result = false;

            if (object.ReferenceEquals(this, other))
            {
                result = true;
            }
            else if (m_name == other.m_name && m_type == other.m_type)
            {
                if (m_type == PropertyType.Enumeration)
                {
                    // An Enumeration property built with no keys has a null map, equal only to
                    // another null map.
                    if (m_enums == null || other.m_enums == null)
                    {
                        result = m_enums == other.m_enums;
                    }
                    else if (m_enums.Count == other.m_enums.Count)
                    {
                        // Stops at the first key that is missing from the other map or mapped to a
                        // different label.
                        bool equal = true;
                        foreach (KeyValuePair<int, string> kvp in m_enums)
                        {
                            string value;
                            if (!other.m_enums.TryGetValue(kvp.Key, out value))
                            {
                                equal = false;
                                break;
                            }
                            else if (kvp.Value != value)
                            {
                                equal = false;
                                break;
                            }
                        }
                        result = equal;
                    }
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Combines type and name, both of which Equals requires to match, so equal properties
        /// produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = m_type.GetHashCode();
            hash = hash ^ (m_name == null ? 0 : m_name.GetHashCode());
            hash = hash ^ (m_enums == null ? 0 : m_type.GetHashCode());

            return hash;
        }
    }
}
