/*
 * Declares the contract for one network adapter. It exposes identity and state as read-only
 * properties, and the IPv4 and IPv6 settings as separate view objects. It also has operations to
 * refresh, enable, disable or rename the adapter, and to set addresses and DNS servers statically
 * or obtain them automatically.
 */
using System;
using System.Net;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    /// <summary>
    /// Coarse adapter category passed to IEnumAdapters.GetAdapters as a params list; Unknown is the
    /// zero default.
    /// </summary>
    public enum NetworkType
    {
        Unknown,
        Ethernet,
        Wifi,
        Bluetooth
    }

    /// <summary>
    /// Finer medium reported by IMibAdapter.PhysicalMediumType; Unspecified is the zero default.
    /// </summary>
    public enum PhysicalMediumType
    {
        Unspecified,
        WirelessLan,
        CableModem,
        PhoneLine,
        PowerLine,
        DSL,
        FibreChannel,
        IEEE1394,
        WirelessWan,
        Native802_11,
        Bluetooth,
        Infiniband,
        WiMax,
        UWB,
        IEEE802_3,
        IEEE802_5,
        Irda,
        WiredWAN,
        WiredCoWan,
        NdisPhysicalMediumOther
    }

    public interface IAdapter
    {
        /// <summary>
        /// Nullable, so an adapter can have no identifier.
        /// </summary>
        Guid? Id { get; }
        uint Index { get; }
        string Name { get; }
        string Status { get; }
        string Description { get; }
        bool IsEnabled { get; }
        bool IsDisconnected { get; }
        NetworkType NetworkType { get; }
        bool SupportIpv4 { get; }
        bool SupportIpv6 { get; }
        IIpv4Settings Ipv4Settings { get; }
        IIpv6Settings Ipv6Settings { get; }
        void Refresh();
        void RefreshIpSettings();
        void Enable();
        void Disable();
        void Rename(string newName);
        /// <summary>
        /// Gateways default to null when the caller omits them.
        /// </summary>
        void AutoObtainIpv4Address(IPAddress[] gateways = null);
        void AutoObtainIpv6Address(IPAddress[] gateways = null);
        void SetIpv4Addresses(IPAddress[] addresses, IPAddress[] netmasks, IPAddress[] gateways);
        /// <summary>
        /// IPv6 netmasks are integers, unlike the IPAddress masks of SetIpv4Addresses.
        /// </summary>
        void SetIpv6Addresses(IPAddress[] addresses, int[] netmasks, IPAddress[] gateways);
        void AutoObtainIpv4Dns();
        void AutoObtainIpv6Dns();
        void SetIpv4DnsServers(IPAddress[] dnsServers);
        void SetIpv6DnsServers(IPAddress[] dnsServers);
    }
}
