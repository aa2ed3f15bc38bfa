using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Property storage class and definition.
    /// </summary>
    public class Property : ICloneable, IEquatable<Property>
    {
        /// <summary>
        /// Default column width when a constructor does not supply one.
        /// </summary>
        private int m_columnWidth = 150;
        private string m_name;
        private PropertyType m_type;
        private bool m_visible = true;
        private bool m_breakWord;

        private Dictionary<int, string> m_enums;

        /// <summary>
        /// Defines a new property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="propertyType">The type of the property.</param>
        public Property(string name, PropertyType propertyType)
        {
            this.m_name = name;
            this.m_type = propertyType;
        }

        /// <summary>
        /// Creates a new property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="propertyType">The type of the property.</param>
        /// <param name="keys">The keys of the enumeration.</param>
        /// <param name="values">The values of th enumration.</param>
        public Property(string name, PropertyType propertyType, int[] keys, string[] values)
            : this(name, propertyType)
        {
            // Enumeration members are built only for Enumeration types with a non-empty key array;
            // otherwise EnumMembers stays null.
            if (propertyType == PropertyType.Enumeration &&
                (keys != null && keys.Length > 0))
            {
                int size = keys.Length;
                m_enums = new Dictionary<int, string>(size);
                for (int i = 0; i < size; ++i)
                {
                    // A missing or short values array falls back to the key's text, e.g. key 4
                    // with no value becomes "4"; a duplicate key throws ArgumentException.
                    m_enums.Add(keys[i], (values != null && values.Length > i) ? values[i] : keys[i].ToString());
                }
            }
        }

        /// <summary>
        /// Creates a new property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="propertyType">The type of the property.</param>
        /// <param name="columnWidth">The column width for this property.</param>
        /// <param name="visible">True if this property is visible, false if not.</param>
        /// <param name="breakWord">True if break single words.</param>
        public Property(string name, PropertyType propertyType, int columnWidth, bool visible, bool breakWord = false)
            : this(name, propertyType)
        {
            this.m_columnWidth = columnWidth;
            this.m_visible = visible;

            this.m_breakWord = breakWord;
        }

        /// <summary>
        /// Creates a new property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="propertyType">The type of the property.</param>
        /// <param name="columnWidth">The column width for this property.</param>
        /// <param name="visible">True if this property is visible, false if not.</param>
        /// <param name="keys">The keys of the enumeration.</param>
        /// <param name="values">The values of th enumration.</param>
        public Property(string name, PropertyType propertyType, int columnWidth, bool visible, int[] keys, string[] values)
            : this(name, propertyType, keys, values)
        {
            this.m_columnWidth = columnWidth;
            this.m_visible = visible;
        }

        /// <summary>
        /// Returns properties system type.
        /// </summary>
        /// <param name="type">Property type</param>
        /// <returns>System type</returns>
        public static Type MapType(PropertyType type)
        {
            Type type_out;
            // Enumeration maps to Int32 because stored enumeration values are their integer keys.
            switch (type)
            {
                case PropertyType.String:
                    type_out = typeof(System.String);
                    break;
                case PropertyType.Integer:
                    type_out = typeof(System.Int32);
                    break;
                case PropertyType.Boolean:
                    type_out = typeof(System.Boolean);
                    break;
                case PropertyType.Float:
                    type_out = typeof(System.Double);
                    break;
                case PropertyType.DateTime:
                    type_out = typeof(System.DateTime);
                    break;
                case PropertyType.Enumeration:
                    type_out = typeof(System.Int32);
                    break;
                default:
                    // Any value outside the defined members throws ArgumentException.
                    throw new ArgumentException("Invalid property type", "type");
            }
            return type_out;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name
        {
            get { return this.m_name; }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public PropertyType Type
        {
            get { return this.m_type; }
        }

        /// <summary>
        /// Gets the possible values of an enumeration.
        /// </summary>
        public System.Collections.Generic.IDictionary<int, string> EnumMembers
        {
            get { return this.m_enums; }
        }

        /// <summary>
        /// Gets or set the column width.
        /// </summary>
        public int ColumnWidth
        {
            get { return this.m_columnWidth; }
            set { this.m_columnWidth = value; }
        }

        /// <summary>
        /// Gets or sets the visible flag.
        /// </summary>
        public bool Visible
        {
            get { return this.m_visible; }
            set { this.m_visible = value; }
        }

        /// <summary>
        /// Returns property's word break flag.
        /// </summary>
        public bool BreakWord
        {
            get
            {
                return this.m_breakWord;
            }
        }
        /// <summary>
        /// Provides a deep copy of the property.
        /// </summary>
        /// <returns>The copy.</returns>
        public object Clone()
        {
            Property copy;

            if (this.m_enums == null)
            {
                // BreakWord is not passed, so the copy always has it false.
                copy = new Property(this.m_name, this.m_type, this.m_columnWidth, this.m_visible);
            }
            else
            {
                int count = m_enums.Keys.Count;
                int[] keys = new int[count];
                string[] values = new string[count];
                // Keys and Values enumerate in the same order, so index i of both arrays describes
                // the same entry.
                this.m_enums.Keys.CopyTo(keys, 0);
                this.m_enums.Values.CopyTo(values, 0);
                copy = new Property(this.m_name, this.m_type, this.m_columnWidth, this.m_visible, keys, values);
            }
            return copy;
        }

        /// <summary>
        /// Returns true if name, type and if value type is enumerated the members are also equal. 
        /// </summary>
        /// <param name="other">Property to compare with.</param>
        /// <returns></returns>
        public bool Equals(Property other)
        {
            bool areEqual = false;
            // A null argument is not handled, so Equals(null) throws NullReferenceException.
            if (this == other)
            {
                areEqual = true;
            }
            else if (this.m_name == other.m_name && this.m_type == other.m_type)
            {
                if (this.m_type == PropertyType.Enumeration)
                {
                    // Compare the contents from every dictionary
                    // and return true only if found the same value 
                    // for each entry in each dictionary.
                    if (this.m_enums == null || other.m_enums == null)
                    {
                        areEqual = this.m_enums == other.m_enums;
                    }
                    else if (this.m_enums.Count == other.m_enums.Count)
                    {
                        bool dictionary_found_error = false;
                        foreach (KeyValuePair<int, string> value in this.m_enums)
                        {
                            string value_other;

                            if (false == other.m_enums.TryGetValue(value.Key, out value_other))
                            {
                                // Not found in the other dictionary so break
                                // out of this loop.
                                dictionary_found_error = true;
                                break;
                            }
                            else
                            {
                                if (value.Value != value_other)
                                {
                                    // Found in the other dictionary but the value was different.
                                    // so break out of this loop.
                                    dictionary_found_error = true;
                                    break;
                                }
                            }
                        }
                        areEqual = dictionary_found_error ? false : true;
                    }
                }
                else
                {
                    areEqual = true;
                }
            }
            return areEqual;
        }

        public override int GetHashCode()
        {
            int typeHash = this.m_type.GetHashCode();
            int nameHash = this.m_name == null ? 0 : this.m_name.GetHashCode();
            // Only whether members exist feeds the hash, not their content, which stays consistent
            // with Equals.
            int enumHash = this.m_enums == null ? 0 : this.m_type.GetHashCode();

            return typeHash ^ nameHash ^ enumHash;
        }

    }
}
