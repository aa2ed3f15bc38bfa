using System.Net;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    /// <summary>
    /// Model of the IPv6 properties dialog over a copy of the adapter's IPv6 settings. The mask
    /// field holds the subnet prefix length.
    /// </summary>
    public class IPv6PropertiesModel : IpPropertiesModel
    {
        public IPv6PropertiesModel(IIpv6Settings settings)
        {
            Settings = IPv6Settings.Clone(settings);
            Initialize(Settings.IsDhcpEnabled, Settings.Addresses, Settings.Netmasks.Length > 0 ? Settings.Netmasks[0].ToString() : null, Settings.Gateways, Settings.DnsServers);
        }

        public IPv6Settings Settings { get; private set; }

        protected override bool IsValidAddress(string ip) { return Helplers.IsValidV6IP(ip); }
        protected override bool IsValidMask(string mask) { return Helplers.IsValidV6PrefixLength(mask); }
        protected override bool IsValidDns(string ip) { return Helplers.IsValidV6DnsServer(ip); }
        protected override string InvalidMaskMessage { get { return Resources.WarningInvalidSubnetPrefixLength; } }
        protected override IPAddress[] Addresses { get { return Settings.Addresses; } }
        protected override IPAddress[] Gateways { get { return Settings.Gateways; } }
        protected override IPAddress[] OtherAddresses(IAdapter adapter) { return adapter.SupportIpv6 ? adapter.Ipv6Settings.Addresses : new IPAddress[0]; }
        protected override IPAddress[] OtherGateways(IAdapter adapter) { return adapter.SupportIpv6 ? adapter.Ipv6Settings.Gateways : new IPAddress[0]; }
    }
}
