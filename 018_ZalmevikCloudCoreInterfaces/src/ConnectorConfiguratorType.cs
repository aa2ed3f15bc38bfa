/*
 * String names of the connector configurator types. Each constant's value is the same text as its
 * own name.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public static class ConnectorConfiguratorType
    {
        public const string CoreProxy = "CoreProxy";

        public const string IwaSettings = "IwaSettings";

        public const string RadiusServer = "RadiusServer";

        public const string RadiusCloud = "RadiusCloud";

        public const string LdapSettings = "LdapSettings";
    }
}
