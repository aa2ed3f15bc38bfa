/*
 * Describes an agent's multifactor setup for troubleshooting: the tenant it points at and last
 * reached, proxy and certificate flags, configured overrides, zoneless tenant settings, and a list
 * of per-connector entries. MfaDiagnostics writes its scalar fields and then hands Connectors to
 * WriteList, so each ConnectorDiagnostics element is written by its own Serialize inside the
 * parent's stream. Both classes decode by reading fields back in exactly the order they were
 * written. Adding or moving a property therefore means changing Serialize and Deserialize
 * together, along with any peer that reads the same stream.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Cfw = Zalmevik.Garratia;

/**
 * Diagnostics - Agent mfa diagnostics data
 */
namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /*
    Service Messages - Troubleshooting (Agent)
    */
    public class MfaDiagnostics : Serializable
    {
        public Uri Tenant { get; set; }
        public Uri LastAccessTenant { get; set; }
        public bool ZonelessMfaEnabled { get; set; }
        public bool DisableProxy { get; set; }
        public bool CertExists { get; set; }
        public string Site { get; set; }
        public string TenantOverride { get; set; }
        public string ProxyOverride { get; set; }
        public string ConnectorOverride { get; set; }
        public string ZonelessTenant { get; set; }
        public string ZonelessTenantId { get; set; }
        public string ZonelessProxy { get; set; }
        /// <summary>
        /// Connectors may be null. ToString checks for that case, and Deserialize assigns whatever
        /// ReadList returns.
        /// </summary>
        public List<ConnectorDiagnostics> Connectors { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Uri values use the writer's Uri overload and come back through ReadUri. Swapping one
            // for a string write would shift every later field on decode.
            simpleBinaryWriter.Write(Tenant);
            simpleBinaryWriter.Write(LastAccessTenant);
            simpleBinaryWriter.Write(ZonelessMfaEnabled);
            simpleBinaryWriter.Write(DisableProxy);
            simpleBinaryWriter.Write(CertExists);
            simpleBinaryWriter.Write(Site);
            simpleBinaryWriter.Write(TenantOverride);
            simpleBinaryWriter.Write(ProxyOverride);
            simpleBinaryWriter.Write(ConnectorOverride);
            simpleBinaryWriter.Write(ZonelessTenant);
            simpleBinaryWriter.Write(ZonelessTenantId);
            simpleBinaryWriter.Write(ZonelessProxy);
            // The list goes last, so its elements follow all the scalar fields in the stream.
            simpleBinaryWriter.WriteList(Connectors);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Tenant = simpleBinaryReader.ReadUri();
            LastAccessTenant = simpleBinaryReader.ReadUri();
            ZonelessMfaEnabled = simpleBinaryReader.ReadBool();
            DisableProxy = simpleBinaryReader.ReadBool();
            CertExists = simpleBinaryReader.ReadBool();
            Site = simpleBinaryReader.ReadString();
            TenantOverride = simpleBinaryReader.ReadString();
            ProxyOverride = simpleBinaryReader.ReadString();
            ConnectorOverride = simpleBinaryReader.ReadString();
            ZonelessTenant = simpleBinaryReader.ReadString();
            ZonelessTenantId = simpleBinaryReader.ReadString();
            ZonelessProxy = simpleBinaryReader.ReadString();
            Connectors = simpleBinaryReader.ReadList<ConnectorDiagnostics>();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format(
                "(Tenant={0}, LastAccessTenant={1}, ZonelessMfaEnabled={2}, DisableProxy={3}, CertExists={4}, Site={5}, " +
                "TenantOverride={6}, ProxyOverride={7}, ConnectorOverride={8}, ZonelessTenant={9}, ZonelessProxy={10}, Connectors={11})",
                Tenant == null ? "<none>" : Tenant.ToString(), LastAccessTenant == null ? "<none>" : LastAccessTenant.ToString(),
                ZonelessMfaEnabled, DisableProxy, CertExists, Site, TenantOverride, ProxyOverride, ConnectorOverride,
                ZonelessTenant, ZonelessProxy,
                Connectors == null ? "<none>" : Cfw.Extensions.ListToString(Connectors));
        }
    }

    /*
     Cloud Connector Diagnostics 
    */
    public class ConnectorDiagnostics : Serializable
    {
        public bool Available { get; set; }
        public DateTime? LastUpdate { get; set; }
        public Uri Tenant { get; set; }
        public bool IsIwaEnabled { get; set; }
        public string IwaHostName { get; set; }
        /// <summary>
        /// Port and SecurePort are unsigned and are read back with ReadUInt32, so changing their
        /// type here means changing the matching read as well.
        /// </summary>
        public uint Port { get; set; }
        public uint SecurePort { get; set; }
        public bool IsHttpsEnabled { get; set; }
        public string WebProxy { get; set; }
        public bool IsProxyEnable { get; set; }
        public string Site { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Available);
            // LastUpdate is the second value on the wire even though ToString prints it last.
            // Deserialize must follow this wire order, not the display order.
            simpleBinaryWriter.Write(LastUpdate);
            simpleBinaryWriter.Write(Tenant);
            simpleBinaryWriter.Write(IsIwaEnabled);
            simpleBinaryWriter.Write(IwaHostName);
            simpleBinaryWriter.Write(Port);
            simpleBinaryWriter.Write(SecurePort);
            simpleBinaryWriter.Write(IsHttpsEnabled);
            simpleBinaryWriter.Write(WebProxy);
            simpleBinaryWriter.Write(IsProxyEnable);
            simpleBinaryWriter.Write(Site);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Available = simpleBinaryReader.ReadBool();
            LastUpdate = simpleBinaryReader.ReadDateTime();
            Tenant = simpleBinaryReader.ReadUri();
            IsIwaEnabled = simpleBinaryReader.ReadBool();
            IwaHostName = simpleBinaryReader.ReadString();
            Port = simpleBinaryReader.ReadUInt32();
            SecurePort = simpleBinaryReader.ReadUInt32();
            IsHttpsEnabled = simpleBinaryReader.ReadBool();
            WebProxy = simpleBinaryReader.ReadString();
            IsProxyEnable = simpleBinaryReader.ReadBool();
            Site = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // LastUpdate is converted to local time and formatted with the "G" general pattern, so
            // the same instant prints differently on machines set to different time zones.
            return Cfw.SafeFormat.Format(
                "Uri='{0}', IsIwaEnabled='{1}', IwaHostName={2}, Port={3}, SecurePort={4}, IsHttpsEnabled={5}, WebProxy={6}, IsProxyEnable={7}, Site={8}, " +
                "Available={9}, LastUpdate={10}",
                Tenant == null ? "<none>" : Tenant.ToString(), IsIwaEnabled, IwaHostName, Port, SecurePort,
                IsHttpsEnabled, WebProxy, IsProxyEnable, Site, Available, LastUpdate == null ? "<none>" : LastUpdate.Value.ToLocalTime().ToString("G"));
        }
    }
}
