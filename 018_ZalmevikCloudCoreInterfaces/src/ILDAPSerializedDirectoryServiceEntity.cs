using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.Interfaces
{
    //Types serializable across WCF filter pipes. 

    /// <summary>
    /// Defines an object that is Individual LDAP entity
    /// </summary>
    public interface ILDAPSerializedDirectoryServiceEntity
    {
        /// <summary>
        /// The raw attributes off this entity, in case you need something beyond base
        /// entity attributes like UniqueIdentifier, Uuid, GetFirstEntryOrDefault, etc.
        /// </summary>
        AttributeEntity Entity
        {
            // This exposes the raw attributes of the entity.
            get;
        }

        /// <summary>
        /// UniqueIdentifier - e.g., DN for LDAP, DomainName\Sam for AD.
        /// </summary>
        string UniqueIdentifier
        {
            // This is read-only; its form depends on the kind of directory.
            get;
        }

        /// <summary>
        /// Uuid, calculated.
        /// </summary>
        string Uuid
        {
            // This is computed rather than read straight from an attribute.
            get;
        }

        /// <summary>
        /// Obtains the first attribute value from the specified attribute or null if
        /// there is no such attribute or an attribute with that name with a string value.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        string GetFirstEntryOrDefault(string propertyName);
        
        /// <summary>
        /// Groups this entity belongs to, as serialized group entities.
        /// </summary>
        IEnumerable<LDAPSerializedDirectoryServiceGroup> Groups
        {
            // These are group entities that have been serialized.
            get;
        }

        /// <summary>
        /// The server that this entity was created on, and should come from.
        /// </summary>
        string Server
        {
            // This is settable, so a caller can record the server where the entity came from.
            get;set;
        }

        /// <summary>
        /// This indexer reads or writes all values of an attribute by name.
        /// </summary>
        IEnumerable<string> this[string propertyName]
        {
            // This returns all values of the named attribute.
            get;
            // This replaces the values of the named attribute.
            set;
        }
    }
}
