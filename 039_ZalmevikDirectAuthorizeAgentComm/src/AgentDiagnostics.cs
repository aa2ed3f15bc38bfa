using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Audit settings for one desktop. The wire layout is name, guid, role reference, network role
    /// list, then the two audit flags.
    /// </summary>
    public class DesktopAuditInfo : Serializable
    {
        public string DesktopName { get; set; }
        public Guid DesktopGuid { get; set; }
        public RoleReference RoleReference { get; set; } // null if no authorization
        public List<RoleReference> NetworkRoleReferences { get; set; }
        public bool AlwaysAudit { get; set; }
        public bool AuditNow { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(DesktopGuid);
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            simpleBinaryWriter.Write(AlwaysAudit);
            simpleBinaryWriter.Write(AuditNow);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads must stay in step with Serialize. Swapping the two bool reads would not fail,
            // but it would silently exchange AlwaysAudit and AuditNow.
            DesktopName = simpleBinaryReader.ReadString();
            DesktopGuid = simpleBinaryReader.ReadGuid();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            AlwaysAudit = simpleBinaryReader.ReadBool();
            AuditNow = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format(
                "(DesktopName='{0}', DesktopGuid={1}, RoleReference={2}, NetworkRoles={3}, AlwaysAudit={4}, AuditNow={5})",
                Utilities.NoneIfNullOrEmpty(DesktopName),
                DesktopGuid,
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.ListToString(),
                AlwaysAudit, AuditNow);
        }
    }

    /// <summary>
    /// Extends the audit record with a logon id and two more flags. It shares its first four fields
    /// with DesktopAuditInfo but inserts DzLogonId before the audit flags, so the two byte streams
    /// are not interchangeable.
    /// </summary>
    public class DesktopDiagnostics : Serializable
    {
        public string DesktopName { get; set; }
        public Guid DesktopGuid { get; set; }
        public RoleReference RoleReference { get; set; } // null if no authorization
        public List<RoleReference> NetworkRoleReferences { get; set; }
        public Luid DzLogonId { get; set; }
        public bool AlwaysAudit { get; set; }
        public bool AuditNow { get; set; }
        public bool WithUAC { get; set; }
        public bool MapNetworkDrive { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(DesktopGuid);
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            // DzLogonId sits between the role list and the flags, and Deserialize reads it with
            // ReadLuid at the same point.
            simpleBinaryWriter.Write(DzLogonId);
            simpleBinaryWriter.Write(AlwaysAudit);
            simpleBinaryWriter.Write(AuditNow);
            simpleBinaryWriter.Write(WithUAC);
            simpleBinaryWriter.Write(MapNetworkDrive);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
            DesktopGuid = simpleBinaryReader.ReadGuid();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            DzLogonId = simpleBinaryReader.ReadLuid();
            AlwaysAudit = simpleBinaryReader.ReadBool();
            AuditNow = simpleBinaryReader.ReadBool();
            WithUAC = simpleBinaryReader.ReadBool();
            MapNetworkDrive = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            // The text labels WithUAC as RunUAC, so a log search for WithUAC will not find this
            // value.
            return SafeFormat.Format(
                "(DesktopName={0}, DesktopGuid={1}, RoleReference='{2}', NetworkRoleReferences={3}, DzLogonId={4}, AlwaysAudit={5}, AuditNow={6}, RunUAC={7}, MapNetworkDrive={8})",
                Utilities.NoneIfNullOrEmpty(DesktopName),
                DesktopGuid,
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.ListToString(),
                DzLogonId,
                AlwaysAudit, AuditNow,
                WithUAC,
                MapNetworkDrive);
        }
    }

    /// <summary>
    /// Desktop state with three audit flags. Unlike the other desktop records, the flags are
    /// written right after the name and before the role data.
    /// </summary>
    public class DesktopInfo : Serializable
    {
        public string DesktopName { get; set; }
        public bool AuditEnabled { get; set; }
        public bool AuditAvailable { get; set; }
        public bool Auditing { get; set; }
        public RoleReference RoleReference { get; set; } // null if no authorization
        public List<RoleReference> NetworkRoleReferences { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(AuditEnabled);
            simpleBinaryWriter.Write(AuditAvailable);
            simpleBinaryWriter.Write(Auditing);
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            return;
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
            AuditEnabled = simpleBinaryReader.ReadBool();
            AuditAvailable = simpleBinaryReader.ReadBool();
            Auditing = simpleBinaryReader.ReadBool();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            return;
        }

        public override string ToString()
        {
            // The three flags print in wire order, so a log line lines up field by field with the
            // serialized bytes.
            return SafeFormat.Format(
                "(DesktopName='{0}', AuditEnabled={1}, AuditAvailable={2}, Auditing={3}, RoleReference={4}, NetworkRoleReferences={5})",
                Utilities.NoneIfNullOrEmpty(DesktopName),
                AuditEnabled, AuditAvailable, Auditing,
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.ListToString());
        }
    }

    /// <summary>
    /// One domain's names and whether it is connected. ForestDiagnostics reads this type back as
    /// the element type of its domain list.
    /// </summary>
    public class DomainDiagnostics : Serializable
    {
        public string DomainName { get; set; }
        public string NetBiosName { get; set; }
        public bool IsConnected { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(DomainName);
            simpleBinaryWriter.Write(NetBiosName);
            simpleBinaryWriter.Write(IsConnected);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DomainName = simpleBinaryReader.ReadString();
            NetBiosName = simpleBinaryReader.ReadString();
            IsConnected = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(DomainName={0}, NetBiosName={1}, IsConnected={2})",
                Utilities.NoneIfNullOrEmpty(DomainName),
                Utilities.NoneIfNullOrEmpty(NetBiosName),
                IsConnected);
        }
    }
    /// <summary>
    /// A forest with its connection state and a nested list of DomainDiagnostics. The list is
    /// written with WriteList and read with ReadList&lt;DomainDiagnostics&gt;, so each domain goes
    /// through its own Serialize and Deserialize.
    /// </summary>
    public class ForestDiagnostics : Serializable
    {
        public string ForestName { get; set; }
        public bool IsConnected { get; set; }
        public bool CanAuthenticate { get; set; }
        public List<DomainDiagnostics> DomainDiagnostics { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(ForestName);
            simpleBinaryWriter.Write(IsConnected);
            simpleBinaryWriter.Write(CanAuthenticate);
            // The this. prefix makes it plain that the property named DomainDiagnostics is meant,
            // not the type of the same name.
            simpleBinaryWriter.WriteList(this.DomainDiagnostics);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ForestName = simpleBinaryReader.ReadString();
            IsConnected = simpleBinaryReader.ReadBool();
            CanAuthenticate = simpleBinaryReader.ReadBool();
            this.DomainDiagnostics = simpleBinaryReader.ReadList<DomainDiagnostics>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ForestName={0}, IsConnected={1}, CanAuthenticate={2} DomainDiagnostics={3})",
                Utilities.NoneIfNullOrEmpty(ForestName),
                IsConnected,
                CanAuthenticate,
                this.DomainDiagnostics == null ? "<none>" : this.DomainDiagnostics.ListToString());
        }
    }
}
