namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// UDP port enum
    /// </summary>
    public enum UdpPort
    {
        /// <summary>
        /// port 7
        /// </summary>
        Echo = 7,
        /// <summary>
        /// port 20
        /// </summary>
        FtpData = 20,
        /// <summary>
        /// port 22
        /// </summary>
        Ssh = 22,
        /// <summary>
        /// port 23
        /// </summary>
        Telnet = 23,
        /// <summary>
        /// port 53        
        /// </summary>
        Dns = 53,
        /// <summary>
        /// port 69
        /// </summary>
        Tftp = 69,
        /// <summary>
        /// port 137
        /// </summary>
        NetBIOSNetBIOSNameService = 137,
        /// <summary>
        /// port 138
        /// </summary>
        NetBIOSNetBIOSDatagramService = 138,
        /// <summary>
        /// port 139
        /// </summary>
        NetBIOSNetBIOSSessionService = 139,
        /// <summary>
        /// port 161
        /// </summary>
        Snmp = 161,
        /// <summary>
        /// port 162
        /// </summary>
        SnmpTrap =162,
        /// <summary>
        /// port 530
        /// </summary>
        Rpc = 530,
        /// <summary>
        /// port 944
        /// </summary>
        Nfs = 944,
        // http://linux.die.net/man/8/rpc.nfsd
        // RFC 1833	Version	3 Protocol Specification
        // RFC 2054	WebNFS Server Spec.
        // RFC 2055	WebNFS Client Spec.
        // RFC 2224	NFS URL Scheme
        // RFC 2623	NFS Version 2 and Version 3 Security Issues and the NFS Protocol's Use of RPCSEC_GSS and Kerberos V5
        // RFC 2755	Security Negotiation for WebNFS
        // RFC 3010	NFS version 4 Protocol
        // RFC 3530	NFS version 4 Protocol (Obsoletes 3010)
        // RFC 5881	Proposal to express NFS err values in more detail
        // RFC 7530	NFS version 4 Protocol (Obsoletes 3530)
        /// <summary>
        /// port 973
        /// </summary>
        NfsOverIpV6 = 973,
        /// <summary>
        /// port 989       
        /// </summary>
        FtpsData = 989,
        /// <summary>
        /// port 990       
        /// </summary>
        FtpsControl = 990,
        /// <summary>
        /// port 3389
        /// </summary>
        Rdp = 3389,
    }
}
