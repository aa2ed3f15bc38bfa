using System.Net;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4
{
    /// <summary>
    /// Model of the IPv4 properties dialog over a copy of the adapter's IPv4 settings.
    /// </summary>
    public class IPv4PropertiesModel : IpPropertiesModel
    {
        public IPv4PropertiesModel(IIpv4Settings settings)
        {
            Settings = IPv4Settings.Clone(settings);
            Initialize(Settings.IsDhcpEnabled, Settings.Addresses, Settings.Netmasks.Length > 0 ? Settings.Netmasks[0].ToString() : null, Settings.Gateways, Settings.DnsServers);
        }

        public IPv4Settings Settings { get; private set; }

        protected override bool IsValidAddress(string ip) { return Helplers.IsValidV4IP(ip); }
        protected override bool IsValidMask(string mask) { return Helplers.IsValidV4Netmask(mask); }
        protected override bool IsValidDns(string ip) { return Helplers.IsValidV4IP(ip, false); }
        protected override string InvalidMaskMessage { get { return Resources.WarningInvalidMask; } }
        protected override IPAddress[] Addresses { get { return Settings.Addresses; } }
        protected override IPAddress[] Gateways { get { return Settings.Gateways; } }
        protected override IPAddress[] OtherAddresses(IAdapter adapter) { return adapter.SupportIpv4 ? adapter.Ipv4Settings.Addresses : new IPAddress[0]; }
        protected override IPAddress[] OtherGateways(IAdapter adapter) { return adapter.SupportIpv4 ? adapter.Ipv4Settings.Gateways : new IPAddress[0]; }

        /// <summary>
        /// Returns true when the address and the mask do not go together (all-zero or all-one
        /// host part, all-zero network part).
        /// </summary>
        public bool ValidateIpSubnetMask(out string message)
        {
            message = null;
            if (IpAddress.Length == 0 || SubnetMask.Length == 0)
                return false;
            return !Helplers.ValidateIpSubnetMask(Helplers.ConvertToIPAddress(IpAddress), Helplers.ConvertToIPAddress(SubnetMask), out message);
        }

        /// <summary>
        /// The gateway is in the address's subnet (true when either is not given).
        /// </summary>
        public bool IsSameNetworkSegment(out string message)
        {
            message = null;
            if (IpAddress.Length == 0 || SubnetMask.Length == 0 || Gateway.Length == 0)
                return true;
            if (Helplers.IsInSameSubnet(Helplers.ConvertToIPAddress(IpAddress), Helplers.ConvertToIPAddress(Gateway), Helplers.ConvertToIPAddress(SubnetMask)))
                return true;
            message = Resources.WarningNotInSameNetworkSegment;
            return false;
        }
    }
}
