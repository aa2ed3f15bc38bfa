using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    /// <summary>
    /// What the IPv4 and IPv6 properties dialogs share: the first address, mask (or prefix),
    /// gateway and two DNS servers as typed, and whether the addresses and the DNS servers are
    /// obtained automatically. The DNS servers can be obtained automatically only while the
    /// address is.
    /// </summary>
    public abstract class IpPropertiesModel : BaseModel
    {
        private string m_ipAddress = string.Empty;
        private string m_subnetMask = string.Empty;
        private string m_gateway = string.Empty;
        private string m_preferredDns = string.Empty;
        private string m_alternateDns = string.Empty;
        private bool m_isIpAutomaticObtained;
        private bool m_isDnsAutomaticObtained;

        /// <summary>
        /// Fills the fields from the adapter's first address, gateway and DNS servers unless they
        /// are obtained automatically.
        /// </summary>
        protected void Initialize(bool isDhcpEnabled, IPAddress[] addresses, string firstMask, IPAddress[] gateways, IPAddress[] dnsServers)
        {
            m_isIpAutomaticObtained = isDhcpEnabled;
            m_isDnsAutomaticObtained = isDhcpEnabled && dnsServers.Length == 0;
            if (!isDhcpEnabled && addresses.Length > 0)
            {
                m_ipAddress = addresses[0].ToString();
                m_subnetMask = firstMask ?? string.Empty;
            }
            if (!isDhcpEnabled && gateways.Length > 0)
                m_gateway = gateways[0].ToString();
            if (!m_isDnsAutomaticObtained)
            {
                m_preferredDns = dnsServers.Length > 0 ? dnsServers[0].ToString() : string.Empty;
                m_alternateDns = dnsServers.Length > 1 ? dnsServers[1].ToString() : string.Empty;
            }
        }

        public string IpAddress { get { return m_ipAddress; } set { ChangeProperty(ref m_ipAddress, value ?? string.Empty, nameof(IpAddress)); } }
        public string SubnetMask { get { return m_subnetMask; } set { ChangeProperty(ref m_subnetMask, value ?? string.Empty, nameof(SubnetMask)); } }
        public string Gateway { get { return m_gateway; } set { ChangeProperty(ref m_gateway, value ?? string.Empty, nameof(Gateway)); } }
        public string PreferredDns { get { return m_preferredDns; } set { ChangeProperty(ref m_preferredDns, value ?? string.Empty, nameof(PreferredDns)); } }
        public string AlternateDns { get { return m_alternateDns; } set { ChangeProperty(ref m_alternateDns, value ?? string.Empty, nameof(AlternateDns)); } }

        public bool IsIpAutomaticObtained
        {
            get { return m_isIpAutomaticObtained; }
            set
            {
                if (m_isIpAutomaticObtained == value)
                    return;
                m_isIpAutomaticObtained = value;
                // A fixed address needs fixed DNS servers.
                if (!value)
                    IsDnsAutomaticObtained = false;
                OnPropertyChanged(nameof(IsIpAutomaticObtained));
                OnPropertyChanged(nameof(IsIpSpecified));
                OnPropertyChanged(nameof(IsEnableDnsAutomatic));
            }
        }

        public bool IsIpSpecified
        {
            get { return !IsIpAutomaticObtained; }
            set { IsIpAutomaticObtained = !value; }
        }

        public bool IsDnsAutomaticObtained
        {
            get { return m_isDnsAutomaticObtained; }
            set
            {
                if (m_isDnsAutomaticObtained == value)
                    return;
                m_isDnsAutomaticObtained = value;
                OnPropertyChanged(nameof(IsDnsAutomaticObtained));
                OnPropertyChanged(nameof(IsDnsSpecified));
            }
        }

        public bool IsDnsSpecified
        {
            get { return !IsDnsAutomaticObtained; }
            set { IsDnsAutomaticObtained = !value; }
        }

        public bool IsEnableDnsAutomatic
        {
            get { return IsIpAutomaticObtained; }
        }

        protected abstract bool IsValidAddress(string ip);
        protected abstract bool IsValidMask(string mask);
        protected abstract bool IsValidDns(string ip);
        protected abstract string InvalidMaskMessage { get; }
        protected abstract IPAddress[] Addresses { get; }
        protected abstract IPAddress[] Gateways { get; }
        protected abstract IPAddress[] OtherAddresses(IAdapter adapter);
        protected abstract IPAddress[] OtherGateways(IAdapter adapter);

        /// <summary>
        /// Every field filled in must be a valid address (or mask), and the two DNS servers must
        /// differ.
        /// </summary>
        public bool Validate(out string message)
        {
            message = null;
            if (IpAddress.Length > 0 && !IsValidAddress(IpAddress))
                message = Resources.WarningInvalidIPAddress;
            else if (SubnetMask.Length > 0 && !IsValidMask(SubnetMask))
                message = InvalidMaskMessage;
            else if (Gateway.Length > 0 && !IsValidAddress(Gateway))
                message = Resources.WarningInvalidGateway;
            else if (PreferredDns.Length > 0 && !IsValidDns(PreferredDns))
                message = Resources.WarningInvalidPreferredDns;
            else if (AlternateDns.Length > 0 && !IsValidDns(AlternateDns))
                message = Resources.WarningInvalidAlternateDns;
            else if (PreferredDns.Length > 0 && AlternateDns.Length > 0 && IPAddress.Parse(PreferredDns).Equals(IPAddress.Parse(AlternateDns)))
                message = Resources.WarningSameDnsServers;
            return message == null;
        }

        /// <summary>
        /// A fixed address needs both the address and its mask.
        /// </summary>
        public bool IsIPOrNetMaskMissing(out string message)
        {
            message = null;
            if (IsIpSpecified && IpAddress.Length == 0 && (SubnetMask.Length > 0 || Addresses.Length == 0))
                message = Resources.WarningMissingIPAddress;
            else if (IsIpSpecified && SubnetMask.Length == 0 && IpAddress.Length > 0)
                message = Resources.WarningMissingSubnetMask;
            return message != null;
        }

        /// <summary>
        /// An address that is also a gateway
        /// </summary>
        public bool IsSameIPAndGatewayExisted(out string message)
        {
            message = null;
            var same = Helpers.Helplers.GetSameIPAndGateway(Addresses, Gateways);
            if (same != null)
                message = Resources.WarningSameIPAndGateway;
            return message != null;
        }

        /// <summary>
        /// Another adapter already has one of the addresses.
        /// </summary>
        public bool IsSameIPInDifferentAdapter(Guid? adapterId, IEnumerable<IAdapter> adapters, out string message)
        {
            message = null;
            foreach (var adapter in adapters.Where(a => a.Id != adapterId))
            {
                var same = OtherAddresses(adapter).Intersect(Addresses).FirstOrDefault();
                if (same != null)
                {
                    message = string.Format(Resources.InfoSameIPInDifferentAdapter, string.Format("{0} ({1})", same, adapter.Name));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Another adapter also has a default gateway: the user is asked before both keep one.
        /// </summary>
        public bool IsMultiGatewaysInDifferentAdapter(Guid? adapterId, IEnumerable<IAdapter> adapters, out string message)
        {
            message = null;
            if (Gateways.Length > 0 && adapters.Any(a => a.Id != adapterId && OtherGateways(a).Length > 0))
                message = Resources.WarningMultipleGateways;
            return message != null;
        }
    }
}
