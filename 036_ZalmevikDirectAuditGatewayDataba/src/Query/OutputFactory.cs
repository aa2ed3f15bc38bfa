using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Provides an abstract representation of a query ouput.
    /// </summary>
    public abstract class OutputFactory : ICloneable
    {
        private Collection<Property> m_props;
        private Dictionary<Property, System.Enum> m_propertyToEnumMap;
        private Dictionary<System.Enum, Property> m_enumToProperyMap;

        /// <summary>
        /// Creates a query output factory without parent filter.
        /// </summary>
        protected OutputFactory()
        {
            // Properties are the visible ones in the collection; the maps also hold hidden,
            // column-bound ones.
            m_props = new Collection<Property>();
            m_propertyToEnumMap = new Dictionary<Property, Enum>();
            m_enumToProperyMap = new Dictionary<Enum, Property>();
        }

        /// <summary>
        /// The name of this output factory.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The database columns associated with this output factory.
        /// </summary>
        protected internal abstract System.Enum[] DbColumns { get; }

        /// <summary>
        /// The database sorted column.  For a group, the sort on a group
        /// is indicative to the supplied filter.
        /// </summary>
        protected internal abstract System.Enum SortColumn { get; }

        /// <summary>
        /// Is the sort ascending or descending.  Only valid when DbColumns and DbSortColumn are valid.
        /// </summary>
        protected internal abstract bool IsAscending { get; }

        /// <summary>
        /// Properties associated with this output factory.
        /// </summary>
        public ICollection<Property> Properties
        {
            get { return this.m_props; }
        }

        /// <summary>
        /// Parse the raw query output.
        /// </summary>
        /// <param name="queryOutput">Raw query output from stored procedure</param>
        /// <returns>Query output parsed into an appropriated query output.</returns>
        public abstract Output Parse(
           Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput);

        /// <summary>
        /// Retrives a property associated with a column.
        /// </summary>
        /// <param name="column">Column</param>
        /// <returns>Property if found, otherwise null</returns>
        public virtual Property GetProperty(Enum column)
        {
            Property retProperty = null;
            this.m_enumToProperyMap.TryGetValue(column, out retProperty);
            return retProperty;
        }

        /// <summary>
        /// Retrieves a value associated with a property from an Output.
        /// </summary>
        /// <param name="output">Output to obtain values,</param>
        /// <param name="property">Property to retrieve value for</param>
        /// <returns>Value if found, otherwise null</returns>
        public virtual object GetPropertyValue(Output output, Property property)
        {
            object retValue = null;
            Enum column;
            // Lookup uses Property.Equals, so an equal copy with the same name, type and members
            // finds the column.
            if (m_propertyToEnumMap.TryGetValue(property, out column))
            {
                retValue = output[column];
            }
            return retValue;
        }

        /// <summary>
        /// Add a property that is not associated with a column.
        /// </summary>
        /// <param name="prop">Property definition</param>
        protected void AddProperty(Property prop)
        {
            // Duplicate detection uses Property.Equals, so two properties with the same name and
            // type clash.
            if (this.m_props.Contains(prop))
            {
                throw new ArgumentException(
                    "A property with the same key already exists in the collection", "property");
            }
            else
            {
                this.m_props.Add(prop);
            }
        }

        /// <summary>
        /// Add a property associated with a column.
        /// </summary>
        /// <param name="property">Property definition.</param>
        /// <param name="column">Column that is associated with this property</param>
        protected void AddProperty(Property property, Enum column)
        {
            // Hidden properties are mapped to their column but not listed in Properties.
            if (property.Visible == true)
            {
                AddProperty(property);
            }

            // The checks come after the visible add, so a failing mapping check leaves the
            // property already in the collection.
            if (this.m_propertyToEnumMap.ContainsKey(property))
            {
                throw new ArgumentException(
                    "A property with the same key already exists in the mapping", "property");
            }
            if (this.m_enumToProperyMap.ContainsKey(column))
            {
                throw new ArgumentException(
                    "A column with the same key already exists in the mapping", "column");
            }

            // Both maps are written together so lookups in either direction stay in step.
            this.m_propertyToEnumMap.Add(property, column);
            this.m_enumToProperyMap.Add(column, property);
        }

        /// <summary>
        /// Clone this output factory.
        /// </summary>
        /// <returns>Clone of this output factory.</returns>
        public abstract object Clone();

        /// <summary>
        /// Checks if the parameter is equal to this object.
        /// Two objects are equal if they are the same derived type.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>True if supplied object is of the same type.</returns>
        public override bool Equals(object obj)
        {            
            // Factories compare by runtime type only, so any two instances of one factory type are
            // interchangeable as keys.
            return obj != null && this.GetType().Equals(obj.GetType());
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>The hash code for the object.</returns>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        /// <summary>
        /// Clone base member variables to new factory
        /// </summary>
        /// <param name="outputFactoryClone">clone factory to set base members to</param>
        protected virtual void CloneBaseMembersTo(OutputFactory outputFactoryClone)
        {
            // Only the property list is copied; the column maps are not, so a clone must register
            // its columns itself.
            outputFactoryClone.m_props.Clear();
            foreach (Property prop in m_props)
            {
                outputFactoryClone.m_props.Add((Property)prop.Clone());
            }
        }
    }
}
