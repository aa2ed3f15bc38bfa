using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud configures the connector's LDAP directories (ProxyLDAPRpcService through the
    /// RPC registrar) and asks about a directory it has removed. A configured directory's operations
    /// open an LdapConnection in NonPooledDNContext, whose constructor Mono cannot compile ("Invalid
    /// IL code": its System.DirectoryServices.Protocols lacks the LdapSessionOptions.LocatorFlag
    /// setter), so they are not run here.
    /// </summary>
    public class LdapProxyTests
    {
        [Fact]
        public void ARemovedDirectoryIsNoLongerServed()
        {
            string iface = TypeSystem.GetTypeName(typeof(ILDAPDirectoryServiceRpc));
            var cloud = ConnectorRpcTests.FromCloud();
            var configs = new List<LDAPConfigV2>
            {
                new LDAPConfigV2 { DirectoryServiceUuid = "ds-a", ServiceInstanceName = "Corp", HostNameAsString = "127.0.0.1:389", BaseDN = "dc=example,dc=org" },
                new LDAPConfigV2 { DirectoryServiceUuid = "ds-b", ServiceInstanceName = "Lab", HostNameAsString = "127.0.0.1:389", BaseDN = "dc=lab,dc=org" }
            };

            var set = ConnectorRpcTests.Call(iface, "SetLDAPConfig", cloud, configs);
            Assert.True(set["Exception"].Type == JTokenType.Null, set.ToString());
            var removed = ConnectorRpcTests.Call(iface, "RemoveLDAPConfig", cloud, "ds-b");
            Assert.True(removed["Exception"].Type == JTokenType.Null, removed.ToString());

            var group = ConnectorRpcTests.Call(iface, "GetGroup", cloud, "ds-b", "admins");
            Assert.Contains("There is no configuration for Directory Service: ds-b", group["Exception"].ToString());
        }

        [Fact]
        public void ServerAttributesOfARecordWithoutServerTypeSerialize()
        {
            var attributes = new ServerAttributesV1(new DataEntity());

            var back = JsonConvert.DeserializeObject<ServerAttributesV1>(JsonConvert.SerializeObject(attributes));

            Assert.Equal(attributes, back);
        }
    }
}
