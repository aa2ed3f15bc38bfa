using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    /// <summary>
    /// One adapter, merged from the WMI, IP Helper, NetworkInformation, registry and shell sources.
    /// Changes go through WMI (Win32_NetworkAdapter / Win32_NetworkAdapterConfiguration) and, for
    /// IPv6, through netsh.
    /// </summary>
    public class Adapter : IAdapter
    {
        private readonly IEnumWmiAdapters m_wmiAdapters;
        private readonly IEnumMibAdapters m_mibAdapters;
        private readonly IEnumNetInfoAdapters m_netinfoAdapters;
        private readonly IEnumRegistryAdapters m_regAdapters;
        private IEnumShellAdapters m_shellAdapters;

        private Adapter(IEnumWmiAdapters wmiAdapters, IEnumMibAdapters mibAdapters, IEnumNetInfoAdapters netinfoAdapters, IEnumRegistryAdapters regAdapters)
        {
            m_wmiAdapters = wmiAdapters;
            m_mibAdapters = mibAdapters;
            m_netinfoAdapters = netinfoAdapters;
            m_regAdapters = regAdapters;
        }

        public Guid? Id { get; private set; }
        public uint Index { get; private set; }
        public string Name { get; private set; }
        public string Status { get; private set; }
        public string Description { get; private set; }
        public bool IsEnabled { get; private set; }
        public bool IsDisconnected { get; private set; }
        public NetworkType NetworkType { get; private set; }
        public bool SupportIpv4 { get; private set; }
        public bool SupportIpv6 { get; private set; }
        public IIpv4Settings Ipv4Settings { get; private set; }
        public IIpv6Settings Ipv6Settings { get; private set; }

        /// <summary>
        /// Adapters of the system, from the default sources
        /// </summary>
        public static IEnumerable<IAdapter> GetAdapters(params NetworkType[] nettypes)
        {
            return GetAdapters(new WmiAdapters(), new MibAdapters(), new NetInfoAdapters(), new RegistryAdapters(), new EnumShellAdapters(), nettypes);
        }

        /// <summary>
        /// Adapters from the given sources; an empty nettypes keeps every type but Unknown.
        /// </summary>
        public static IEnumerable<IAdapter> GetAdapters(IEnumWmiAdapters wmiAdapters, IEnumMibAdapters mibAdapters, IEnumNetInfoAdapters netinfoAdapters, IEnumRegistryAdapters regAdapters, params NetworkType[] nettypes)
        {
            return GetAdapters(wmiAdapters, mibAdapters, netinfoAdapters, regAdapters, null, nettypes);
        }

        /// <summary>
        /// With a shell source the status is the Network Connections folder's text; without one it
        /// is worked out from the WMI state.
        /// </summary>
        private static IEnumerable<IAdapter> GetAdapters(IEnumWmiAdapters wmiAdapters, IEnumMibAdapters mibAdapters, IEnumNetInfoAdapters netinfoAdapters, IEnumRegistryAdapters regAdapters, IEnumShellAdapters shellAdapters, NetworkType[] nettypes)
        {
            var result = new List<IAdapter>();
            var shells = shellAdapters == null ? new List<IShellAdapter>() : shellAdapters.GetAdapters().ToList();
            var netinfos = netinfoAdapters.GetAdapters().ToList();
            var regs = regAdapters.GetAdapters().ToList();
            foreach (var wmi in wmiAdapters.GetAdapters())
            {
                var adapter = new Adapter(wmiAdapters, mibAdapters, netinfoAdapters, regAdapters);
                adapter.m_shellAdapters = shellAdapters;
                adapter.Fill(wmi, mibAdapters.GetAdapter((int)wmi.InterfaceIndex), shells);
                if (nettypes != null && nettypes.Length > 0 ? !nettypes.Contains(adapter.NetworkType) : adapter.NetworkType == NetworkType.Unknown)
                {
                    Log.Verbose("Skip adapter {0} of type {1}", adapter.Name, adapter.NetworkType);
                    continue;
                }
                adapter.FillIpSettings(netinfos.FirstOrDefault(n => n.Id == wmi.Id), regs.FirstOrDefault(r => r.Id == wmi.Id), regAdapters.Ipv6Gateways);
                result.Add(adapter);
            }
            return result;
        }

        private void Fill(IWmiAdapter wmi, IMibAdapter mib, IEnumerable<IShellAdapter> shells)
        {
            Id = wmi.Id;
            Index = wmi.InterfaceIndex;
            Name = wmi.Name;
            Description = wmi.Description;
            IsEnabled = wmi.IsEnabled;
            IsDisconnected = wmi.IsDisconnected;
            NetworkType = GetNetworkType(mib);
            var shell = shells.FirstOrDefault(a => string.Equals(a.Name, Name, StringComparison.OrdinalIgnoreCase));
            Status = shell != null ? shell.Status : !IsEnabled ? "Disabled" : IsDisconnected ? "Network cable unplugged" : "Enabled";
        }

        private static NetworkType GetNetworkType(IMibAdapter mib)
        {
            if (mib == null)
                return NetworkType.Unknown;
            switch (mib.PhysicalMediumType)
            {
                case PhysicalMediumType.Bluetooth:
                    return NetworkType.Bluetooth;
                case PhysicalMediumType.Native802_11:
                case PhysicalMediumType.WirelessLan:
                    return NetworkType.Wifi;
            }
            switch (mib.Type)
            {
                case NetworkInterfaceType.Wireless80211:
                    return NetworkType.Wifi;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.GigabitEthernet:
                    return NetworkType.Ethernet;
            }
            return NetworkType.Unknown;
        }

        private void FillIpSettings(INetInfoAdapter info, IRegistryAdapter reg, IPAddress[] ipv6Gateways)
        {
            SupportIpv4 = info != null && info.SupportIpv4;
            SupportIpv6 = info != null && info.SupportIpv6;
            var v4 = new IpSettings<IPAddress>();
            var v6 = new IpSettings<int>();
            if (info != null)
            {
                v4.Index = info.InterfaceIndexV4 ?? -1;
                v4.IsDhcpEnabled = info.IsDhcpEnabledV4 ?? false;
                v4.Addresses = info.AddressesV4;
                v4.Netmasks = info.NetmasksV4;
                v4.Gateways = info.GatewaysV4;
                v6.Index = info.InterfaceIndexV6 ?? -1;
                v6.IsDhcpEnabled = info.IsDhcpEnabledV6 ?? false;
                v6.Addresses = info.AddressesV6;
                v6.Netmasks = info.NetmasksV6;
                v6.Gateways = info.GatewaysV6;
            }
            if (reg != null)
            {
                v4.DnsServers = reg.DnsServersV4;
                v6.DnsServers = reg.DnsServersV6;
                // Statically given addresses are what the registry holds; live ones come from NetInfo
                if (!v4.IsDhcpEnabled && reg.AddressesV4 != null && reg.AddressesV4.Length > 0)
                {
                    v4.Addresses = reg.AddressesV4;
                    v4.Netmasks = reg.NetmasksV4;
                }
                if (v4.IsDhcpEnabled)
                    v4.AutoGateways = reg.GatewaysV4;
                else if (reg.GatewaysV4 != null && reg.GatewaysV4.Length > 0)
                    v4.Gateways = reg.GatewaysV4;
            }
            if (v6.IsDhcpEnabled)
                v6.AutoGateways = ipv6Gateways;
            Ipv4Settings = v4;
            Ipv6Settings = v6;
        }

        public void Refresh()
        {
            var wmi = m_wmiAdapters.GetAdapters().FirstOrDefault(a => a.Id == Id);
            if (wmi == null)
                throw new InvalidOperationException(string.Format("Adapter '{0}' no longer exists", Name));
            Fill(wmi, m_mibAdapters.GetAdapter((int)wmi.InterfaceIndex),
                m_shellAdapters == null ? Enumerable.Empty<IShellAdapter>() : m_shellAdapters.GetAdapters());
        }

        public void RefreshIpSettings()
        {
            FillIpSettings(m_netinfoAdapters.GetAdapters().FirstOrDefault(n => n.Id == Id),
                m_regAdapters.GetAdapters().FirstOrDefault(r => r.Id == Id), m_regAdapters.Ipv6Gateways);
        }

        public void Enable()
        {
            InvokeAdapter("Enable");
        }

        public void Disable()
        {
            InvokeAdapter("Disable");
        }

        public void Rename(string newName)
        {
            using (var obj = GetAdapterObject())
            {
                obj["NetConnectionID"] = newName;
                obj.Put();
            }
            Name = newName;
        }

        public void AutoObtainIpv4Address(IPAddress[] gateways = null)
        {
            InvokeConfig("EnableDHCP", null);
            if (gateways != null && gateways.Length > 0)
                InvokeConfig("SetGateways", new object[] { ToStrings(gateways), gateways.Select(g => (ushort)1).ToArray() });
        }

        public void AutoObtainIpv6Address(IPAddress[] gateways = null)
        {
            RunNetsh(string.Format("interface ipv6 set interface {0} routerdiscovery=enabled managedaddress=enabled", Ipv6Settings.Index));
            if (Ipv6Settings.Addresses != null)
            {
                foreach (var address in Ipv6Settings.Addresses.Where(a => !a.IsIPv6LinkLocal))
                    RunNetsh(string.Format("interface ipv6 delete address {0} {1}", Ipv6Settings.Index, address));
            }
            SetIpv6Gateways(gateways);
        }

        public void SetIpv4Addresses(IPAddress[] addresses, IPAddress[] netmasks, IPAddress[] gateways)
        {
            InvokeConfig("EnableStatic", new object[] { ToStrings(addresses), ToStrings(netmasks) });
            InvokeConfig("SetGateways", new object[] { ToStrings(gateways), (gateways ?? new IPAddress[0]).Select(g => (ushort)1).ToArray() });
        }

        public void SetIpv6Addresses(IPAddress[] addresses, int[] netmasks, IPAddress[] gateways)
        {
            RunNetsh(string.Format("interface ipv6 set interface {0} routerdiscovery=disabled managedaddress=disabled", Ipv6Settings.Index));
            if (Ipv6Settings.Addresses != null)
            {
                foreach (var address in Ipv6Settings.Addresses.Where(a => !a.IsIPv6LinkLocal))
                    RunNetsh(string.Format("interface ipv6 delete address {0} {1}", Ipv6Settings.Index, address));
            }
            for (int i = 0; i < addresses.Length; i++)
                RunNetsh(string.Format("interface ipv6 add address {0} {1}/{2}", Ipv6Settings.Index, addresses[i], netmasks[i]));
            SetIpv6Gateways(gateways);
        }

        public void AutoObtainIpv4Dns()
        {
            InvokeConfig("SetDNSServerSearchOrder", new object[] { null });
        }

        public void AutoObtainIpv6Dns()
        {
            RunNetsh(string.Format("interface ipv6 set dnsservers {0} source=dhcp", Ipv6Settings.Index));
        }

        public void SetIpv4DnsServers(IPAddress[] dnsServers)
        {
            InvokeConfig("SetDNSServerSearchOrder", new object[] { ToStrings(dnsServers) });
        }

        public void SetIpv6DnsServers(IPAddress[] dnsServers)
        {
            RunNetsh(string.Format("interface ipv6 set dnsservers {0} source=static address=none", Ipv6Settings.Index));
            foreach (var dns in dnsServers ?? new IPAddress[0])
                RunNetsh(string.Format("interface ipv6 add dnsservers {0} address={1} validate=no", Ipv6Settings.Index, dns));
        }

        private void SetIpv6Gateways(IPAddress[] gateways)
        {
            if (Ipv6Settings.Gateways != null)
            {
                foreach (var gateway in Ipv6Settings.Gateways)
                    RunNetsh(string.Format("interface ipv6 delete route ::/0 {0} {1}", Ipv6Settings.Index, gateway));
            }
            foreach (var gateway in gateways ?? new IPAddress[0])
                RunNetsh(string.Format("interface ipv6 add route ::/0 {0} {1}", Ipv6Settings.Index, gateway));
        }

        private static string[] ToStrings(IPAddress[] addresses)
        {
            return (addresses ?? new IPAddress[0]).Select(a => a.ToString()).ToArray();
        }

        private ManagementObject GetAdapterObject()
        {
            using (var searcher = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_NetworkAdapter WHERE InterfaceIndex={0}", Index)))
            {
                foreach (ManagementObject obj in searcher.Get())
                    return obj;
            }
            throw new InvalidOperationException(string.Format("Adapter '{0}' not found in WMI", Name));
        }

        private void InvokeAdapter(string method)
        {
            Log.Verbose("Win32_NetworkAdapter.{0} for '{1}'", method, Name);
            using (var obj = GetAdapterObject())
            {
                CheckReturn(method, obj.InvokeMethod(method, null));
            }
        }

        private void InvokeConfig(string method, object[] args)
        {
            Log.Verbose("Win32_NetworkAdapterConfiguration.{0} for '{1}'", method, Name);
            using (var searcher = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE InterfaceIndex={0}", Index)))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    CheckReturn(method, obj.InvokeMethod(method, args));
                    return;
                }
            }
            throw new InvalidOperationException(string.Format("Adapter '{0}' has no IP configuration", Name));
        }

        private static void CheckReturn(string method, object ret)
        {
            uint code = ret == null ? 0 : Convert.ToUInt32(ret);
            // 0 = done, 1 = done, restart needed
            if (code > 1)
                throw new InvalidOperationException(string.Format("{0} failed with error {1}", method, code));
        }

        private static void RunNetsh(string arguments)
        {
            Log.Verbose("netsh {0}", arguments);
            var psi = new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
            using (var process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(string.Format("netsh {0} failed: {1}", arguments, output.Trim()));
            }
        }

        private class IpSettings<TMask> : IIpv4Settings, IIpv6Settings
        {
            public int Index { get; set; }
            public bool IsDhcpEnabled { get; set; }
            public IPAddress[] Addresses { get; set; }
            public TMask[] Netmasks { get; set; }
            public IPAddress[] Gateways { get; set; }
            public IPAddress[] DnsServers { get; set; }
            public IPAddress[] AutoGateways { get; set; }
            IPAddress[] IIpv4Settings.Netmasks { get { return Netmasks as IPAddress[]; } }
            int[] IIpv6Settings.Netmasks { get { return Netmasks as int[]; } }
        }
    }

    /// <summary>
    /// Name, status and device name from the shell's Network Connections folder
    /// </summary>
    internal class EnumShellAdapters : IEnumShellAdapters
    {
        const string NetworkConnectionsLocation = @"shell:::{7007ACC7-3202-11D1-AAD2-00805FC1270E}";

        public IEnumerable<IShellAdapter> GetAdapters()
        {
            var result = new List<IShellAdapter>();
            Type shellAppType = Type.GetTypeFromProgID("Shell.Application");
            if (shellAppType == null)
            {
                Log.Verbose("Shell.Application not available");
                return result;
            }
            object shell = Activator.CreateInstance(shellAppType);
            var folder = (Shell32.Folder)shellAppType.InvokeMember("NameSpace",
                System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { NetworkConnectionsLocation });
            if (folder == null)
                return result;
            int statusColumn = -1, descColumn = -1;
            for (int i = 0; i < Int16.MaxValue; i++)
            {
                var header = folder.GetDetailsOf(null, i);
                if (string.IsNullOrEmpty(header))
                    break;
                if (header == "Status")
                    statusColumn = i;
                else if (header == "Device Name")
                    descColumn = i;
            }
            foreach (Shell32.FolderItem item in folder.Items())
            {
                result.Add(new ShellAdapter
                {
                    Name = item.Name,
                    Status = statusColumn >= 0 ? folder.GetDetailsOf(item, statusColumn) : null,
                    Description = descColumn >= 0 ? folder.GetDetailsOf(item, descColumn) : null
                });
            }
            return result;
        }

        private class ShellAdapter : IShellAdapter
        {
            public string Name { get; set; }
            public string Status { get; set; }
            public string Description { get; set; }
        }
    }

    /// <summary>
    /// Interface type and physical medium from the IP Helper API (GetIfEntry2)
    /// </summary>
    internal class MibAdapters : IEnumMibAdapters
    {
        public IMibAdapter GetAdapter(int ifIndex)
        {
            var row = new MIB_IF_ROW2 { InterfaceIndex = (uint)ifIndex };
            int err = GetIfEntry2(ref row);
            if (err != 0)
            {
                Log.Warning("GetIfEntry2 failed for interface {0}: {1}", ifIndex, err);
                return null;
            }
            return new MibAdapter { Id = row.InterfaceGuid, Type = (NetworkInterfaceType)row.Type, PhysicalMediumType = (PhysicalMediumType)row.PhysicalMediumType };
        }

        private class MibAdapter : IMibAdapter
        {
            public Guid Id { get; set; }
            public NetworkInterfaceType Type { get; set; }
            public PhysicalMediumType PhysicalMediumType { get; set; }
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private struct MIB_IF_ROW2
        {
            public ulong InterfaceLuid;
            public uint InterfaceIndex;
            public Guid InterfaceGuid;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 257)]
            public string Alias;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 257)]
            public string Description;
            public uint PhysicalAddressLength;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] PhysicalAddress;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] PermanentPhysicalAddress;
            public uint Mtu;
            public uint Type;
            public uint TunnelType;
            public uint MediaType;
            public uint PhysicalMediumType;
            public uint AccessType;
            public uint DirectionType;
            public byte InterfaceAndOperStatusFlags;
            public uint OperStatus;
            public uint AdminStatus;
            public uint MediaConnectState;
            public Guid NetworkGuid;
            public uint ConnectionType;
            public ulong TransmitLinkSpeed;
            public ulong ReceiveLinkSpeed;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 12)]
            public ulong[] Counters;
        }

        [System.Runtime.InteropServices.DllImport("iphlpapi.dll")]
        private static extern int GetIfEntry2(ref MIB_IF_ROW2 row);
    }

    /// <summary>
    /// Addresses per adapter from System.Net.NetworkInformation
    /// </summary>
    internal class NetInfoAdapters : IEnumNetInfoAdapters
    {
        public IEnumerable<INetInfoAdapter> GetAdapters()
        {
            var result = new List<INetInfoAdapter>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                Guid id;
                if (!Guid.TryParse(nic.Id, out id))
                    continue;
                var props = nic.GetIPProperties();
                var adapter = new NetInfoAdapter
                {
                    Name = nic.Name,
                    Description = nic.Description,
                    Id = id,
                    SupportIpv4 = nic.Supports(NetworkInterfaceComponent.IPv4),
                    SupportIpv6 = nic.Supports(NetworkInterfaceComponent.IPv6)
                };
                var v4 = props.UnicastAddresses.Where(u => u.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToList();
                var v6 = props.UnicastAddresses.Where(u => u.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6).ToList();
                if (adapter.SupportIpv4)
                {
                    var p4 = props.GetIPv4Properties();
                    adapter.InterfaceIndexV4 = p4 != null ? p4.Index : null;
                    adapter.IsDhcpEnabledV4 = p4 != null ? p4.IsDhcpEnabled : null;
                    adapter.AddressesV4 = v4.Select(u => u.Address).ToArray();
                    adapter.NetmasksV4 = v4.Select(u => u.IPv4Mask).ToArray();
                    adapter.GatewaysV4 = props.GatewayAddresses.Select(g => g.Address).Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();
                }
                if (adapter.SupportIpv6)
                {
                    var p6 = props.GetIPv6Properties();
                    adapter.InterfaceIndexV6 = p6 != null ? p6.Index : null;
                    adapter.IsDhcpEnabledV6 = v6.Count == 0 || v6.Any(u => u.PrefixOrigin == PrefixOrigin.Dhcp || u.PrefixOrigin == PrefixOrigin.RouterAdvertisement);
                    adapter.AddressesV6 = v6.Select(u => u.Address).ToArray();
                    adapter.NetmasksV6 = v6.Select(u => u.PrefixLength).ToArray();
                    adapter.GatewaysV6 = props.GatewayAddresses.Select(g => g.Address).Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6).ToArray();
                }
                result.Add(adapter);
            }
            return result;
        }

        private class NetInfoAdapter : INetInfoAdapter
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
    }

    /// <summary>
    /// Configured settings from the Tcpip / Tcpip6 interface keys
    /// </summary>
    internal class RegistryAdapters : IEnumRegistryAdapters
    {
        private const string Ipv4InterfacesKey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces";
        private const string Ipv6InterfacesKey = @"SYSTEM\CurrentControlSet\Services\Tcpip6\Parameters\Interfaces";
        private const string Ipv6RoutesKey = @"SYSTEM\CurrentControlSet\Services\Tcpip6\Parameters\PersistentRoutes";

        public IPAddress[] Ipv6Gateways
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(Ipv6RoutesKey))
                {
                    if (key == null)
                        return new IPAddress[0];
                    // value names look like "::/0~<interface>~<gateway>~<metric>"
                    return key.GetValueNames().Where(n => n.StartsWith("::/0~")).Select(n => n.Split('~'))
                        .Where(p => p.Length > 2).Select(p => ParseAddress(p[2])).Where(a => a != null).ToArray();
                }
            }
        }

        public IEnumerable<IRegistryAdapter> GetAdapters()
        {
            var result = new List<IRegistryAdapter>();
            using (var v4 = Registry.LocalMachine.OpenSubKey(Ipv4InterfacesKey))
            {
                if (v4 == null)
                    return result;
                foreach (var name in v4.GetSubKeyNames())
                {
                    Guid id;
                    if (!Guid.TryParse(name, out id))
                        continue;
                    using (var key = v4.OpenSubKey(name))
                    using (var key6 = Registry.LocalMachine.OpenSubKey(Ipv6InterfacesKey + "\\" + name))
                    {
                        result.Add(new RegistryAdapter
                        {
                            Id = id,
                            DnsServersV4 = ReadAddresses(key, "NameServer"),
                            AddressesV4 = ReadAddresses(key, "IPAddress"),
                            NetmasksV4 = ReadAddresses(key, "SubnetMask"),
                            GatewaysV4 = ReadAddresses(key, "DefaultGateway"),
                            DnsServersV6 = ReadAddresses(key6, "NameServer")
                        });
                    }
                }
            }
            return result;
        }

        private static IPAddress[] ReadAddresses(RegistryKey key, string valueName)
        {
            object value = key != null ? key.GetValue(valueName) : null;
            IEnumerable<string> parts = value is string[] ? (string[])value
                : value is string ? ((string)value).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            return parts.Select(ParseAddress).Where(a => a != null && !a.Equals(IPAddress.Any)).ToArray();
        }

        private static IPAddress ParseAddress(string s)
        {
            IPAddress address;
            return IPAddress.TryParse(s, out address) ? address : null;
        }

        private class RegistryAdapter : IRegistryAdapter
        {
            public Guid Id { get; set; }
            public IPAddress[] DnsServersV4 { get; set; }
            public IPAddress[] AddressesV4 { get; set; }
            public IPAddress[] NetmasksV4 { get; set; }
            public IPAddress[] GatewaysV4 { get; set; }
            public IPAddress[] DnsServersV6 { get; set; }
        }
    }
}
