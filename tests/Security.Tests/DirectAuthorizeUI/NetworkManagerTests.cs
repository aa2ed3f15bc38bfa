using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;

namespace Security.Tests.DirectAuthorizeUI
{
    /// <summary>
    /// The network manager's (091) IP settings over an adapter (054 IAdapter). Reading and
    /// writing real adapters goes through WMI, so the adapters are given through 054's interface.
    /// </summary>
    public class NetworkManagerTests
    {
        private class Settings : IIpv4Settings, IIpv6Settings
        {
            public int Index { get; set; }
            public bool IsDhcpEnabled { get; set; }
            public IPAddress[] Addresses { get; set; } = new IPAddress[0];
            public IPAddress[] Netmasks { get; set; } = new IPAddress[0];
            int[] IIpv6Settings.Netmasks { get { return Prefixes; } }
            public int[] Prefixes { get; set; } = new int[0];
            public IPAddress[] Gateways { get; set; } = new IPAddress[0];
            public IPAddress[] DnsServers { get; set; } = new IPAddress[0];
            public IPAddress[] AutoGateways { get; set; } = new IPAddress[0];
        }

        private class Adapter : IAdapter
        {
            public Guid? Id { get; set; } = Guid.NewGuid();
            public uint Index { get { return 1; } }
            public string Name { get; set; }
            public string Status { get { return "Connected"; } }
            public string Description { get { return Name; } }
            public bool IsEnabled { get { return true; } }
            public bool IsDisconnected { get { return false; } }
            public NetworkType NetworkType { get { return NetworkType.Ethernet; } }
            public bool SupportIpv4 { get { return true; } }
            public bool SupportIpv6 { get { return true; } }
            public Settings Settings { get; set; } = new Settings();
            public IIpv4Settings Ipv4Settings { get { return Settings; } }
            public IIpv6Settings Ipv6Settings { get { return Settings; } }
            public void Refresh() { }
            public void RefreshIpSettings() { }
            public void Enable() { }
            public void Disable() { }
            public void Rename(string newName) { Name = newName; }
            public void AutoObtainIpv4Address(IPAddress[] gateways = null) { }
            public void AutoObtainIpv6Address(IPAddress[] gateways = null) { }
            public void SetIpv4Addresses(IPAddress[] addresses, IPAddress[] netmasks, IPAddress[] gateways) { }
            public void SetIpv6Addresses(IPAddress[] addresses, int[] netmasks, IPAddress[] gateways) { }
            public void AutoObtainIpv4Dns() { }
            public void AutoObtainIpv6Dns() { }
            public void SetIpv4DnsServers(IPAddress[] dnsServers) { }
            public void SetIpv6DnsServers(IPAddress[] dnsServers) { }
        }

        private static Settings Static(string ip, string mask, string gateway, params string[] dns)
        {
            return new Settings
            {
                Addresses = new[] { IPAddress.Parse(ip) },
                Netmasks = new[] { IPAddress.Parse(mask) },
                Gateways = gateway == null ? new IPAddress[0] : new[] { IPAddress.Parse(gateway) },
                DnsServers = dns.Select(IPAddress.Parse).ToArray()
            };
        }

        [Fact]
        public void TheAdapterAddressesFillThePropertiesAndTheAdvancedList()
        {
            var settings = Static("192.168.1.10", "255.255.255.0", "192.168.1.1", "10.0.0.53", "10.0.0.54");
            settings.Addresses = settings.Addresses.Concat(new[] { IPAddress.Parse("192.168.1.11") }).ToArray();
            settings.Netmasks = settings.Netmasks.Concat(new[] { IPAddress.Parse("255.255.255.0") }).ToArray();
            var model = new IPv4PropertiesModel(settings);

            Assert.False(model.IsIpAutomaticObtained);
            Assert.Equal("192.168.1.10", model.IpAddress);
            Assert.Equal("255.255.255.0", model.SubnetMask);
            Assert.Equal("192.168.1.1", model.Gateway);
            Assert.Equal("10.0.0.54", model.AlternateDns);

            using (var view = new ListView())
            {
                // The list is in the shown advanced settings dialog.
                view.CreateControl();
                var advanced = new Ipv4AdvancedSettingsIpModel(view, model);
                advanced.LoadData();
                Assert.Equal(new[] { "192.168.1.10 255.255.255.0", "192.168.1.11 255.255.255.0" },
                    view.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text));
                Assert.True(advanced.IpEnableButton);

                advanced.IpModels.PerformSelect(advanced.IpModels.SortableBindingList[0]);
                Assert.Same(advanced.IpModels.SortableBindingList[0], advanced.SelectedIpModel);
                advanced.RemoveItem();
                Assert.Equal(new[] { "192.168.1.11" }, view.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal("192.168.1.11", advanced.IpModel.IP);
            }
        }

        [Theory]
        [InlineData("192.168.1.300", "255.255.255.0", "", "", "", "Invalid IP address.")]
        [InlineData("192.168.1.10", "255.0.255.0", "", "", "", "Invalid subnet mask. Please make sure the subnet mask is valid.")]
        [InlineData("192.168.1.10", "255.255.255.0", "127.0.0.1", "", "", "Invalid gateway. Please enter a valid IP if the gateway's needed or leave it empty if the gateway's not needed.")]
        [InlineData("192.168.1.10", "255.255.255.0", "", "10.0.0.53", "10.0.0.53", "The alternate DNS server and the preferred DNS server are identical. Please set a different DNS server address.")]
        [InlineData("192.168.1.10", "255.255.255.0", "192.168.1.1", "10.0.0.53", "", null)]
        public void TypedAddressesAreChecked(string ip, string mask, string gateway, string preferred, string alternate, string message)
        {
            var model = new IPv4PropertiesModel(Static("192.168.1.10", "255.255.255.0", null))
            {
                IpAddress = ip, SubnetMask = mask, Gateway = gateway, PreferredDns = preferred, AlternateDns = alternate
            };
            string actual;
            Assert.Equal(message == null, model.Validate(out actual));
            if (message == null)
                Assert.Null(actual);
            else
                Assert.StartsWith(message, actual);
        }

        [Fact]
        public void AddressMaskAndGatewayMustFitTogether()
        {
            var model = new IPv4PropertiesModel(Static("192.168.1.10", "255.255.255.0", null));
            string message;

            model.IpAddress = "192.168.1.255";
            Assert.True(model.ValidateIpSubnetMask(out message));
            Assert.Equal("All the host address are 1's in binary. This may cause a network problem.", message);

            model.IpAddress = "192.168.1.10";
            Assert.False(model.ValidateIpSubnetMask(out message));
            model.Gateway = "192.168.2.1";
            Assert.False(model.IsSameNetworkSegment(out message));

            model.SubnetMask = string.Empty;
            Assert.True(model.IsIPOrNetMaskMissing(out message));
            Assert.Equal("Missing subnet mask. Please enter a valid subnet mask.", message);
        }

        [Fact]
        public void AnAddressOrGatewayOfAnotherAdapterIsReported()
        {
            var mine = new Adapter { Name = "eth0", Settings = Static("192.168.1.10", "255.255.255.0", "192.168.1.1") };
            var other = new Adapter { Name = "eth1", Settings = Static("192.168.1.10", "255.255.255.0", "192.168.1.254") };
            var model = new IPv4PropertiesModel(mine.Ipv4Settings);
            string message;

            Assert.False(model.IsSameIPInDifferentAdapter(mine.Id, new IAdapter[] { mine }, out message));
            Assert.True(model.IsSameIPInDifferentAdapter(mine.Id, new IAdapter[] { mine, other }, out message));
            Assert.Contains("192.168.1.10 (eth1)", message);
            Assert.True(model.IsMultiGatewaysInDifferentAdapter(mine.Id, new IAdapter[] { mine, other }, out message));
        }

        [Fact]
        public void AnIpv6AddressTakesAPrefixLength()
        {
            var settings = new Settings { Addresses = new[] { IPAddress.Parse("2001:db8::10") }, Prefixes = new[] { 64 } };
            var model = new IPv6PropertiesModel(settings);
            string message;
            Assert.Equal("64", model.SubnetMask);
            Assert.True(model.Validate(out message));
            model.SubnetMask = "129";
            Assert.False(model.Validate(out message));
            Assert.Equal("The provided subnet mask is invalid. It should be between 8 to 32.", message);
        }
    }
}
