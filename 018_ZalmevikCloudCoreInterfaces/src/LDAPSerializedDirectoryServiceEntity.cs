using AttributeEntity = Zalmevik.Dravonex.Data.AttributeEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Dravonex.Data;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Implements ILDAPSerializedDirectoryServiceItem in a serializable format
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class LDAPSerializedDirectoryServiceEntity:ILDAPSerializedDirectoryServiceEntity
    {
        #region instance fields

        /// <summary>
        /// This is a Property bag attached to this LDAPSerializedDirectoryServiceEntity instance
        /// </summary>
        [JsonProperty]
        public AttributeEntity Entity
        {
            get
            {
                return entity;
            }
            protected set
            {
                entity = value;
            }
        }
        /// <summary>
        /// This is a Property bag attached to this LDAPSerializedDirectoryServiceEntity instance
        /// </summary>
        private AttributeEntity entity;

        #endregion

        #region ILDAPSerializedDirectoryServicEntity

        /// <summary>
        /// The directory server's unique identifier for this user
        /// </summary>
        public string Uuid
        {
            get
            {
                // Reads the attribute named by UniqueIdentifier, so Uuid is empty whenever that
                // attribute is absent from Entity.
                return GetFirstEntryOrDefault(UniqueIdentifier);
            }
        }
        /// <summary>
        /// See ILDAPSerializedDirectoryServiceEntity
        /// </summary>
        public string UniqueIdentifier
        {
            get
            {
                // Defaults to the "entryUuid" attribute name; a "uniqueidentifier" entry overrides
                // it, and its first value is taken as the name of the attribute holding the id.
                string uniqueIdAttribute = "entryUuid";
                if (Entity.Has("uniqueidentifier"))                                // samba ds
                    uniqueIdAttribute = GetFirstEntryOrDefault("uniqueidentifier");
                return uniqueIdAttribute;
            }
        }
        /// <summary>
        /// Needed for Data Serialization
        /// </summary>
        [JsonConstructor]
        public LDAPSerializedDirectoryServiceEntity(AttributeEntity Entity, IEnumerable<LDAPSerializedDirectoryServiceGroup> Groups)
        {
            // Entity must be assigned before Groups, because the Groups setter writes into Entity
            // and would fail on a null bag.
            this.Entity = Entity;
            this.Groups = Groups;
        }
        ///<summary>
        ///Default Constructor
        ///</summary>
        public LDAPSerializedDirectoryServiceEntity(AttributeEntity Entity) : this(Entity, new List<LDAPSerializedDirectoryServiceGroup>()) {}
        /// <summary>
        /// Created a blank LDAPSerializedDirectoryEntry within the specified domain
        /// </summary>
        public LDAPSerializedDirectoryServiceEntity(string server): this(new AttributeEntity(), new List<LDAPSerializedDirectoryServiceGroup>()) 
        {
            // Repeats the assignment already made by the chained constructor; Server is set
            // afterwards so both values land in the fresh AttributeEntity.
            Groups = new List<LDAPSerializedDirectoryServiceGroup>();
            Server = server;
        }

        /// <summary>
        /// The groups the current user is a member of.
        /// </summary>
        [JsonProperty]
        public IEnumerable<LDAPSerializedDirectoryServiceGroup> Groups
        {
            get 
            {
                // Groups are stored inside the property bag under "groups" and read back as a
                // List, so a different stored collection type depends on how Entity.Get converts
                // it.
                return Entity.Get<List<LDAPSerializedDirectoryServiceGroup>>("groups");
            }
            
            private set
            {
                Entity.Set("groups", value);
            }
        }

        /// <summary>
        /// The master server that this object came from
        /// </summary>
        public string Server
        {
            get
            {
                // Returns string.Empty rather than null when no server was recorded.
                return Entity.Get<string>("server", string.Empty);
            }
            set
            {
                Entity.Set("server", value);
            }
        }
        /// <summary>
        /// Gets the distinquished name of this Directory object.
        /// </summary>
        public virtual string DistinguishedName
        {
            get
            {
                return Entity.Get<string>("distinguishedname", string.Empty);
            }
        }

        /// <summary>
        /// Gets or Sets the value of a Single or Multi-value property. Get operation ordering of values is not reliable.
        /// </summary>
        /// <param name="propertyName">The multi-value property to retrieve; ThrowOnMissing if it is not there</param>
        /// <result>The set of non-null values for the particular property</result>
        public IEnumerable<string> this[string propertyName]
        {
            set
            {
                // The current values are read first so that setting merges into them instead of
                // replacing them.
                IEnumerable<string> currentState = this[propertyName];
                // Union also drops duplicates inside the new values; the stored result is always a
                // List, even if the property held a single string before.
                Entity.Set(propertyName,
                    currentState.Union(value.SkipWhile(val => currentState.Contains(val))).ToList());
            }

            get
            {
                List<string> result = new List<string>();
                if (Entity.Has(propertyName))
                {
                    // A single-valued property is stored as a plain string and a multi-valued one
                    // as a string sequence; both come back as a sequence here.
                    if (Entity.Get<object>(propertyName) is IEnumerable<string>)
                    {
                        return Entity.Get<IEnumerable<string>>(propertyName);
                    }
                    else
                    {
                        result.Add(Entity.Get<string>(propertyName));
                    }
                }
                // An absent property yields an empty list, never null.
                return result;
            }
        }
        /// <summary>
        /// Gets the value of a single property or the first value in a multi-value property.
        /// </summary>
        /// <result>The first property's value or string.Empty if there is no value.</result>
        public string GetFirstEntryOrDefault(string propertyName)
        {
            if (Entity.Has(propertyName))
            {
                // The string check must come before the IEnumerable check, because a string is
                // itself enumerable and would otherwise return only its first character.
                if (Entity.Get<object>(propertyName, null) is string)
                {
                    return Entity.Get<string>(propertyName, string.Empty);
                }
                if (Entity.Get<object>(propertyName) is System.Collections.IEnumerable)
                {
                    foreach (var val in Entity.Get<System.Collections.IEnumerable>(propertyName))
                    {
                        // Returns the first element only; an empty collection falls through to
                        // ToString on the collection itself.
                        return val.ToString();
                    }
                }
                return Entity.Get<object>(propertyName).ToString();
            }
            // Missing properties yield string.Empty, never null.
            return string.Empty;
        }
        #endregion
    }
}
