using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    public class IPv6Settings : IIpv6Settings, IComparable
    {
        public int Index{get; internal set;}
        public bool IsDhcpEnabled{get; internal set;}
        public IPAddress[] Addresses{get; internal set;}
        public int[] Netmasks{get; internal set;}
        public IPAddress[] Gateways {get; internal set;}
        public IPAddress[] DnsServers{get; internal set;}
        public IPAddress[] AutoGateways{get; internal set;}
        public void AddressesClear()
        {
            Addresses = new IPAddress[0];
            Netmasks = new int[0];
            Gateways = new IPAddress[0];
        }
        public void DnsServersClear()
        {
            DnsServers = new IPAddress[0];
        }
        /// <summary>
        /// Order-sensitive: {a,b} and {b,a} differ. Both arrays must be non-null, and so must each
        /// element of a.
        /// </summary>
        private bool IsSame(IPAddress[] a, IPAddress[] b)
        {
            int cnt = a.Count();
            if (cnt != b.Count())
            {
                return false;
            }
            for (int i = 0; i < cnt; i ++)
            {
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reports equality only: 0 when the same, 1 otherwise, never negative, so it gives no sort
        /// order. Index and AutoGateways are not compared.
        /// </summary>
        public int CompareTo(object other)
        {
            IIpv6Settings o = other as IIpv6Settings;
            if (o == null)
            {
                // Non-settings and null arguments are rejected rather than treated as unequal.
                throw new ArgumentException("other");
            }
            if(this.IsDhcpEnabled == o.IsDhcpEnabled &&
                IsSame(this.Addresses, o.Addresses) &&
                this.Netmasks.SequenceEqual(o.Netmasks) &&
                IsSame(this.Gateways, o.Gateways) &&
                IsSame(this.DnsServers, o.DnsServers))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Copies into new arrays so later reassignments on either side stay independent; the
        /// IPAddress objects themselves are shared. Every src array must be non-null.
        /// </summary>
        public static IPv6Settings Clone(IIpv6Settings src)
        {
            IPv6Settings c = new IPv6Settings();
            c.Index = src.Index;
            c.IsDhcpEnabled = src.IsDhcpEnabled;
            c.Addresses = new IPAddress[src.Addresses.Count()];
            c.Netmasks = new int[src.Netmasks.Count()];
            c.Gateways = new IPAddress[src.Gateways.Count()];
            c.DnsServers = new IPAddress[src.DnsServers.Count()];
            c.AutoGateways = new IPAddress[src.AutoGateways.Count()];
            src.Addresses.CopyTo(c.Addresses, 0);
            src.Netmasks.CopyTo(c.Netmasks, 0);
            src.Gateways.CopyTo(c.Gateways, 0);
            src.DnsServers.CopyTo(c.DnsServers, 0);
            src.AutoGateways.CopyTo(c.AutoGateways, 0);
            return c;
        }
    }
}
