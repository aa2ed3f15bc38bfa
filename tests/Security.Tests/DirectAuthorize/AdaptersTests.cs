using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Xunit;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// Network adapters (054): Adapters merges the WMI adapter list with the IP Helper interface
    /// type, the NetworkInformation addresses and the registry's configured settings. WMI and IP
    /// Helper are Windows-only, so their rows are given through the part's source interfaces.
    /// </summary>
    public class AdaptersTests
    {
        private static readonly Guid Wired = new Guid("11111111-1111-1111-1111-111111111111");
        private static readonly Guid Wireless = new Guid("22222222-2222-2222-2222-222222222222");
        private static readonly Guid Tunnel = new Guid("33333333-3333-3333-3333-333333333333");

        private class WmiRow : IWmiAdapter
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public Guid Id { get; set; }
            public uint InterfaceIndex { get; set; }
            public bool IsEnabled { get; set; }
            public bool IsDisconnected { get; set; }
        }

        private class Wmi : IEnumWmiAdapters
        {
            public IEnumerable<IWmiAdapter> GetAdapters()
            {
                yield return new WmiRow { Name = "Ethernet", Id = Wired, InterfaceIndex = 4, IsEnabled = true };
                yield return new WmiRow { Name = "Wi-Fi", Id = Wireless, InterfaceIndex = 7, IsEnabled = true, IsDisconnected = true };
                yield return new WmiRow { Name = "Tunnel", Id = Tunnel, InterfaceIndex = 9, IsEnabled = true };
            }
        }

        private class MibRow : IMibAdapter
        {
            public Guid Id { get; set; }
            public NetworkInterfaceType Type { get; set; }
            public PhysicalMediumType PhysicalMediumType { get; set; }
        }

        private class Mib : IEnumMibAdapters
        {
            public IMibAdapter GetAdapter(int ifIndex)
            {
                switch (ifIndex)
                {
                    case 4: return new MibRow { Id = Wired, Type = NetworkInterfaceType.Ethernet, PhysicalMediumType = PhysicalMediumType.IEEE802_3 };
                    case 7: return new MibRow { Id = Wireless, Type = NetworkInterfaceType.Ethernet, PhysicalMediumType = PhysicalMediumType.Native802_11 };
                    default: return new MibRow { Id = Tunnel, Type = NetworkInterfaceType.Tunnel };
                }
            }
        }

        private class InfoRow : INetInfoAdapter
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public Guid Id { get; set; }
            public bool SupportIpv4 { get; set; }
            public bool SupportIpv6 { get; set; }
            public int? InterfaceIndexV4 { get; set; }
            public bool? IsDhcpEnabledV4 { get; set; }
            public IPAddress[] AddressesV4 { get; set; }
            public IPAddress[] NetmasksV4 { get; set; }
            public IPAddress[] GatewaysV4 { get; set; }
            public int? InterfaceIndexV6 { get; set; }
            public bool? IsDhcpEnabledV6 { get; set; }
            public IPAddress[] AddressesV6 { get; set; }
            public int[] NetmasksV6 { get; set; }
            public IPAddress[] GatewaysV6 { get; set; }
        }

        private class Info : IEnumNetInfoAdapters
        {
            public IEnumerable<INetInfoAdapter> GetAdapters()
            {
                yield return new InfoRow
                {
                    Id = Wired, SupportIpv4 = true, InterfaceIndexV4 = 4, IsDhcpEnabledV4 = true,
                    AddressesV4 = new[] { IPAddress.Parse("192.168.1.20") }, NetmasksV4 = new[] { IPAddress.Parse("255.255.255.0") },
                    GatewaysV4 = new[] { IPAddress.Parse("192.168.1.1") }
                };
            }
        }

        private class RegRow : IRegistryAdapter
        {
            public Guid Id { get; set; }
            public IPAddress[] DnsServersV4 { get; set; }
            public IPAddress[] AddressesV4 { get; set; }
            public IPAddress[] NetmasksV4 { get; set; }
            public IPAddress[] GatewaysV4 { get; set; }
            public IPAddress[] DnsServersV6 { get; set; }
        }

        private class Reg : IEnumRegistryAdapters
        {
            public IPAddress[] Ipv6Gateways { get { return new IPAddress[0]; } }

            public IEnumerable<IRegistryAdapter> GetAdapters()
            {
                yield return new RegRow { Id = Wired, DnsServersV4 = new[] { IPAddress.Parse("192.168.1.53") }, GatewaysV4 = new[] { IPAddress.Parse("192.168.1.254") } };
            }
        }

        [Fact]
        public void ListsWiredAndWirelessAdaptersWithTheirSettings()
        {
            var adapters = new Adapters().GetAdapters(new Wmi(), new Mib(), new Info(), new Reg()).ToList();

            Assert.Equal(new[] { "Ethernet", "Wi-Fi" }, adapters.Select(a => a.Name));
            var wired = adapters[0];
            Assert.Equal(NetworkType.Ethernet, wired.NetworkType);
            Assert.True(wired.SupportIpv4);
            Assert.True(wired.Ipv4Settings.IsDhcpEnabled);
            Assert.Equal("192.168.1.20", wired.Ipv4Settings.Addresses.Single().ToString());
            Assert.Equal("192.168.1.53", wired.Ipv4Settings.DnsServers.Single().ToString());
            // With DHCP the configured gateway is the extra one kept beside the leased gateway
            Assert.Equal("192.168.1.1", wired.Ipv4Settings.Gateways.Single().ToString());
            Assert.Equal("192.168.1.254", wired.Ipv4Settings.AutoGateways.Single().ToString());
            Assert.Equal(NetworkType.Wifi, adapters[1].NetworkType);
            Assert.True(adapters[1].IsDisconnected);
        }

        [Theory]
        [InlineData(NetworkType.Wifi, "Wi-Fi")]
        [InlineData(NetworkType.Ethernet, "Ethernet")]
        public void FiltersByNetworkType(NetworkType type, string expected)
        {
            var adapters = new Adapters().GetAdapters(new Wmi(), new Mib(), new Info(), new Reg(), type).ToList();
            Assert.Equal(expected, adapters.Single().Name);
        }
    }
}
