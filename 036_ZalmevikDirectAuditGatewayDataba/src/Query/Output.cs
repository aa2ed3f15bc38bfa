using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Abstract query output representation.
    /// </summary>
    public abstract class Output
    {
        private OutputFactory m_outputFactory;
        private Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output m_queryOutput;
        private string m_key;
        private Dictionary<Property, object> m_values = new Dictionary<Property, object>();

        /// <summary>
        /// Defines a base query output.
        /// </summary>
        /// <param name="outputFactory">The query output factory that created this output.</param>
        /// <param name="queryOutput">The raw query output from the stored procedure.</param>
        protected Output(OutputFactory outputFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            this.m_outputFactory = outputFactory;
            this.m_queryOutput = queryOutput;
        }

        /// <summary>
        /// Defines the parent query output factory that created this output.
        /// </summary>
        public OutputFactory OutputFactory
        {
            get { return this.m_outputFactory; }
        }

        /// <summary>
        /// Unique key representing this instance.
        /// </summary>
        public string Key
        {
            get
            {
                // The key is computed once and cached, so later changes to values do not change
                // it.
                if (m_key == null)
                {
                    m_key = InternalKey;
                }
                return m_key;
            }
        }

        /// <summary>
        /// Unique key representing this instance.
        /// </summary>
        protected abstract string InternalKey
        {
            get;
        }

        /// <summary>
        /// Gets the target key of this instance.
        /// </summary>
        public int TargetTypeKey
        {
            get
            {
                return m_queryOutput.TargetTypeKey;
            }
        }

        /// <summary>
        /// Retrieve individual values based on database column. This is a database
        /// column based accessor. Column is a enumeration type.  This
        /// method returns DBNull if column is not found.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]        
        public object this[Enum column]
        {
            get
            {
                object value;
                if (!this.m_queryOutput.TryGetValue(column, out value))
                {
                    // A missing column reads as DBNull, not null.
                    value = DBNull.Value;
                }
                return value;
            }
            set
            {
                // Writing a column drops the cached property value so the next property read
                // reflects the new column value.
                m_queryOutput.SetValue(column, value);

                Property prop = this.OutputFactory.GetProperty(column);
                if (prop != null)
                {
                    m_values.Remove(prop);
                }
            }
        }

        /// <summary>
        /// Retrieve individual values based on property on the database column.  This is
        /// a property accessor. This method returns the default value for that property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]        
        public object this[Property property]
        {
            get
            {
                object value;
                if (!this.m_values.TryGetValue(property, out value))
                {
                    // The first read caches the value, including null for an unmapped property.
                    value = this.m_outputFactory.GetPropertyValue(this, property);
                    this.m_values.Add(property, value);
                }
                return value;
            }
            set
            {
                if (m_values.ContainsKey(property))
                {
                    m_values[property] = value;
                }
                else
                {
                    m_values.Add(property, value);
                }
            }
        }

        /// <summary>
        /// Returns a display value for an output.
        /// </summary>
        /// <param name="property">The property in the user interface.</param>
        /// <returns>A string representation of the value.</returns>
        public virtual string GetDisplayValue(Property property)
        {
            string retString = string.Empty;
            object value = this[property];
            switch (property.Type)
            {
                case PropertyType.String:
                case PropertyType.Integer:
                case PropertyType.Float:
                    // Null and DBNull differ here: DBNull turns into its own empty ToString text,
                    // null into string.Empty.
                    retString = value == null ? string.Empty : value.ToString();
                    break;

                case PropertyType.DateTime:
                    // Stored times are converted to local time for display; an Unspecified kind is
                    // treated as UTC.
                    retString = (value is DateTime) ? ((DateTime)value).ToLocalTime().ToString() : string.Empty;
                    break;

                case PropertyType.Boolean:
                    if (value is bool)
                    {
                        retString = ((bool)value) ? bool.TrueString : bool.FalseString;
                    }
                    break;

                case PropertyType.Enumeration:
                    if (value is Int32)
                    {
                        int intValue = (Int32)value;
                        // Throws NullReferenceException if the property has no enumeration
                        // members; an unknown key shows empty.
                        if (property.EnumMembers.ContainsKey(intValue))
                        {
                            retString = property.EnumMembers[intValue];
                        }
                    }
                    break;
            }
            return retString;
        }

        /// <summary>
        /// Gets the next level output if there is one.
        /// </summary>
        /// <returns>The next level outputs.</returns>
        public virtual Output GetNextLevel()
        {
            // Flat outputs have no next level; subclasses override to expose nested results.
            return null;
        }
    }
}
