/*
 * Enumerates adapters with per-family IP configuration. Each adapter has a name, GUID and IPv4 and
 * IPv6 support flags, and each family has an index, DHCP flag, addresses, masks and gateways.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    public interface IEnumNetInfoAdapters
    {
        IEnumerable<INetInfoAdapter> GetAdapters();
    }

    public interface INetInfoAdapter
    {
        string Name { get; }
        string Description { get; }
        Guid Id { get; }
        bool SupportIpv4 { get; }
        bool SupportIpv6 { get; }
        /// <summary>
        /// The per-family index and DHCP flag are nullable, so a family can report neither.
        /// </summary>
        int? InterfaceIndexV4 { get; }
        bool? IsDhcpEnabledV4 { get; }
        IPAddress[] AddressesV4 { get; }
        IPAddress[] NetmasksV4 { get; }
        IPAddress[] GatewaysV4 { get; }
        int? InterfaceIndexV6 { get; }
        bool? IsDhcpEnabledV6 { get; }
        IPAddress[] AddressesV6 { get; }
        /// <summary>
        /// IPv6 masks are integers rather than addresses.
        /// </summary>
        int[] NetmasksV6 { get; }
        IPAddress[] GatewaysV6 { get; }
    }
}
