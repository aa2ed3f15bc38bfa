using AttributeEntity = Zalmevik.Dravonex.Data.AttributeEntity;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Serializes a directory server's generic LDAP group represenation
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LDAPSerializedDirectoryServiceGroup:LDAPSerializedDirectoryServiceEntity, ILDAPSerializedDirectoryServiceGroup
    {
        #region instance fields

        /// <summary>
        /// The group's members
        /// </summary>
        [JsonProperty]
        public IEnumerable<LDAPSerializedDirectoryServiceUser> Members
        {
            get
            {
                // Members live in the property bag under "members" and come back as a List.
                return Entity.Get<List<LDAPSerializedDirectoryServiceUser>>("members");
            }
            
            private set
            {
                Entity.Set("members", value);
            }
        }
        #endregion

        // Excplit constructor for serialization
        /// <summary>
        /// Serialization constructor for json.net
        /// </summary>
        /// <param name="Entity">Serialized Directory Service Entity</param>
        /// <param name="Members">Serialized DS Group Members</param>
        [JsonConstructor]
        public LDAPSerializedDirectoryServiceGroup(AttributeEntity Entity,IEnumerable<LDAPSerializedDirectoryServiceUser> Members): base(Entity)
        {
            // Runs after base(Entity) has assigned the bag, so the setter has somewhere to write.
            this.Members = Members;
        }
        /// <summary>
        /// Blank construtor
        /// </summary>
        /// <param name="masterServer">MasterServer for this DSGroup</param>
        public LDAPSerializedDirectoryServiceGroup(string masterServer)
            : this(new AttributeEntity(), new List<LDAPSerializedDirectoryServiceUser>())
        {
            // Set after the chained constructor so the server lands in the new empty bag.
            this.Server = masterServer;
        }
    }
}
