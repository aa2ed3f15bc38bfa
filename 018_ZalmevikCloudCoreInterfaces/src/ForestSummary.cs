using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Model classes that are serialized out for sending information about a domain enumeration
    /// from a connector to the cloud ingestion point.  
    /// </summary>
    [Serializable]
    public class ControllerInfo
    {
        /// <summary>
        /// FQDN of the domain controller
        /// </summary>
        public string Name;

        /// <summary>
        /// Whether this the domain controller has been joined
        /// </summary>
        public bool WhiteListed;

        /// <summary>
        /// IPv4 or IPv6 address of the controller
        /// </summary>
        public string IPAddress;

        /// <summary>
        /// Name of the active directory site that includes this controller
        /// </summary>
        public string SiteName;

        /// <summary>
        /// name/value -> flags/flagvalues that describe the domain controller
        /// </summary>
        public string Roles;

        /// <summary>
        /// Operating system version reported for the controller.
        /// </summary>
        public string OSVersion;

        /// <summary>
        /// Indicates this controller had the GC flag set
        /// </summary>
        public bool GC;
        
        /// <summary>
        /// The current UTC time on this controller. GetRootDSE().currentTime is what is used.
        /// </summary>
        public DateTime CurrentTime;

        /// <summary>
        /// Capture whether the connector was unable to contact the controller
        /// </summary>
        public string ControllerException;

        /// <summary>
        /// Status of the domain controller's online status
        /// </summary>
        public bool? IsOnline;
    }

    /// <summary>
    /// Contains properties for a trust
    /// </summary>
    [Serializable]
    public class TrustInfo
    {
        /// <summary>
        /// Domain name of the domain containing the trust relationship
        /// </summary>
        public string SourceName;

        /// <summary>
        /// FQDN of the domain for the other side of the trust relationship
        /// </summary>
        public string TargetName;

        /// <summary>
        /// Direction of the trust.  1 -> Inbound, 2 -> Outbound, 3 -> Bidirectional as an enumeral
        /// </summary>
        public string TrustDirection;

        /// <summary>
        /// Short or long trust reationship as enumeration
        /// </summary>
        public string TrustType;
    }

    /// <summary>
    /// One domain of a forest; an error is recorded in DomainException instead of being thrown, so
    /// a partial result can still be sent.
    /// </summary>
    [Serializable]
    public class DomainInfo
    {
        /// <summary>
        /// Domain DNS name;
        /// </summary>
        public string Name;

        /// <summary>
        /// Determines whether connectors should hit this domain and gather information and proxy it or not.
        /// </summary>
        public bool WhiteListed;

        /// <summary>
        /// Minimum domain mode among controllers, Windows2000 -> ...
        /// </summary>
        public string DomainMode;

        /// <summary>
        /// If present,the parent of this domain
        /// </summary>
        public string Parent;

        /// <summary>
        /// All the domain controllers
        /// </summary>
        public List<ControllerInfo> Controllers;

        /// <summary>
        /// Record any exception that occurred while trying to process this domain
        /// </summary>
        public string DomainException;
    }

    /// <summary>
    /// One server within a site.
    /// </summary>
    [Serializable]
    public class ServerInfo
    {
        /// <summary>
        /// FQDN to reach the server via DNS
        /// </summary>
        public string Name;

        /// <summary>
        /// The IP Address ( IPv4 or IPv6 ) of the server
        /// </summary>
        public string IPAddress;

        /// <summary>
        /// Name of the active directory site that includes this server
        /// </summary>
        public string SiteName;
    }

    /// <summary>
    /// Site Link: always being bidirectional, no additional info
    /// </summary>
    [Serializable]
    public class LinkInfo
    {
        /// <summary>
        /// The RDN of the site link
        /// </summary>
        public string Name;

        /// <summary>
        /// Distance of the link when calculating how to replicate between sites
        /// </summary>
        public int Cost;

        /// <summary>
        /// Estimated time in minutes of the recurring polls this server will make looking for updates
        /// to the data in the specified naming contexts
        /// </summary>
        public string ReplicationInterval;

        /// <summary>
        /// Sites that this link connects
        /// </summary>
        public List<string> SiteNames;
    }

    /// <summary>
    /// Info about one subnetwork ranges
    /// </summary>
    [Serializable]
    public class SubnetInfo
    {
        /// <summary>
        /// A Subnetwork taken from the Name attribute
        /// </summary>
        public string Name;

        /// <summary>
        /// The location attribute
        /// </summary>
        public string Location;

        /// <summary>
        /// Associated Site Name
        /// </summary>
        public string SiteName;
    }

    /// <summary>
    /// Bridgeheads are list of permitted servers in the site that can send replication updates
    /// between the site and a connecting site/siteLink
    /// </summary>
    [Serializable]
    public class BridgeheadServerInfo
    {
        /// <summary>
        /// FQDN of the host name that takes up the bridgehead role
        /// </summary>
        public string Name;

        /// <summary>
        /// The IP Address (Ipv4 or Ipv6) of the bridgehead server
        /// </summary>
        public string IPAddress;
    }

    /// <summary>
    /// One site; an error is recorded in SiteException so the rest of the forest can still be
    /// reported.
    /// </summary>
    [Serializable]
    public class SiteInfo
    {
        /// <summary>
        /// The name of the site
        /// </summary>
        public string Name;

        /// <summary>
        /// options bit field that indicates behavioral changes to the KCC topology generator
        /// </summary>
        public string Options;

        /// <summary>
        /// How to reach members of this site
        /// </summary>
        public List<ServerInfo> Servers;

        /// <summary>
        /// RDN of site links included in this site
        /// </summary>
        public List<string> LinkNames;

        /// <summary>
        /// Subnet range that if an edge node included in can be connected via the site
        /// </summary>
        public List<SubnetInfo> Subnets;

        /// <summary>
        /// Servers enabled for relaying replication
        /// </summary>
        public List<BridgeheadServerInfo> BridgeheadServers;

        /// <summary>
        /// Record any excpeptions that happened while processing this site
        /// </summary>
        public string SiteException;
    }

    /// <summary>
    /// One forest; errors go to ForestException instead of aborting discovery.
    /// </summary>
    [Serializable]
    public class ForestInfo
    {
        /// <summary>
        /// FQDN of the forest root
        /// </summary>
        public string Name;

        /// <summary>
        /// Was this forest the current one 
        /// </summary>
        public bool IsCurrentForest;

        /// <summary>
        /// Minimum mode among trusts, Windows2000  -> ...
        /// </summary>
        public string ForestMode;

        /// <summary>
        /// The root domain of this forest
        /// </summary>
        public string RootDomainName;

        /// <summary>
        /// Trust relationship in this forest
        /// </summary>
        public List<TrustInfo> ForestTrusts;

        /// <summary>
        /// All domains in this forest
        /// </summary>
        public List<DomainInfo> Domains;

        /// <summary>
        /// All sites in this forest
        /// </summary>
        public List<SiteInfo> Sites;

        /// <summary>
        /// All site links in this forest
        /// </summary>
        public List<LinkInfo> Links;

        /// <summary>
        /// Record any excpetions that happens while processing this forest
        /// </summary>
        public string ForestException;
    }
}
