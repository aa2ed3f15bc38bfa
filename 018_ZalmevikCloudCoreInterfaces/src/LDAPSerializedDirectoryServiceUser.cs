using AttributeEntity = Zalmevik.Dravonex.Data.AttributeEntity;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Serializes a directory server's generic LDAP user represenation
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LDAPSerializedDirectoryServiceUser:LDAPSerializedDirectoryServiceEntity, ILDAPSerializedDirectoryServiceUser
    {
        /// <summary>
        /// Serialization constructor for json.net
        /// </summary>
        /// <param name="Entity">Serialized Directory Service Entity</param>
        /// <param name="Groups">Serialized DS Groups containing this user</param>
        [JsonConstructor]
        public LDAPSerializedDirectoryServiceUser(AttributeEntity Entity, List<LDAPSerializedDirectoryServiceGroup> Groups) : base(Entity, Groups) { }
        /// <summary>
        /// Blank constructor
        /// </summary>
        /// <param name="masterServer">MasterServer for this DSUser</param>
        public LDAPSerializedDirectoryServiceUser(string masterServer): this(new AttributeEntity(), new List<LDAPSerializedDirectoryServiceGroup>())
        {
            // Set after the chained constructor has created the bag; without a server the Server
            // getter returns string.Empty.
            this.Server = masterServer;
        }
    }
}
