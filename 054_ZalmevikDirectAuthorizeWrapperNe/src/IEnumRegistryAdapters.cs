/*
 * Declares registry-backed adapter data and the per-family settings views that IAdapter returns.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    public interface IEnumRegistryAdapters
    {
        /// <summary>
        /// IPv6 gateways are held once on the enumerator rather than per adapter, and
        /// IRegistryAdapter has no IPv6 address, mask or gateway fields.
        /// </summary>
        IPAddress[] Ipv6Gateways { get; }
        IEnumerable<IRegistryAdapter> GetAdapters();
    }

    public interface IRegistryAdapter
    {
        Guid Id { get; }
        IPAddress[] DnsServersV4 { get; }
        IPAddress[] AddressesV4 { get; }
        IPAddress[] NetmasksV4 { get; }
        IPAddress[] GatewaysV4 { get; }
        IPAddress[] DnsServersV6 { get; }
    }

    /// <summary>
    /// The view behind IAdapter.Ipv4Settings; AutoGateways is kept separately from the Gateways
    /// list.
    /// </summary>
    public interface IIpv4Settings
    {
        int Index { get; }
        bool IsDhcpEnabled { get; }
        IPAddress[] Addresses { get; }
        IPAddress[] Netmasks { get; }
        IPAddress[] Gateways { get; }
        IPAddress[] DnsServers { get; }
        IPAddress[] AutoGateways { get; }
    }

    /// <summary>
    /// Same shape as the IPv4 view, except that Netmasks is int[].
    /// </summary>
    public interface IIpv6Settings
    {
        int Index { get; }
        bool IsDhcpEnabled { get; }
        IPAddress[] Addresses { get; }
        int[] Netmasks { get; }
        IPAddress[] Gateways { get; }
        IPAddress[] DnsServers { get; }
        IPAddress[] AutoGateways { get; }
    }
}
