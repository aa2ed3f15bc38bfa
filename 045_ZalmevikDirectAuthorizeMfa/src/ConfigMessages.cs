using System;
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class UseConfigServiceRequest : ConfigMessage
    {
        public bool InUse { get; set; }

        public UseConfigServiceRequest()
        {
            MessageType = MessageID.UseConfigServiceRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(InUse);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            InUse = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', InUse='{1}')", MessageType.ToString(), InUse);
        }
    }

    public class UseConfigServiceReply : ConfigMessage
    {
        public int CurrentUser { get; set; }

        public UseConfigServiceReply()
        {
            MessageType = MessageID.UseConfigServiceReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(CurrentUser);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            CurrentUser = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', CurrentUser='{1}')", MessageType.ToString(), CurrentUser);
        }
    }

    public class AutoEnrollRequest : ConfigMessage
    {
        public string TenantUrl { get; set; }
        public bool IgnoreHttpsCertError { get; set; }

        public AutoEnrollRequest()
        {
            MessageType = MessageID.AutoEnrollRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(TenantUrl);
            simpleBinaryWriter.Write(IgnoreHttpsCertError);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            TenantUrl = simpleBinaryReader.ReadString();
            IgnoreHttpsCertError = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', TenantUrl='{1}', IgnoreHttpsCertError='{2}')", MessageType.ToString(), TenantUrl, IgnoreHttpsCertError);
        }
    }

    public class AutoEnrollReply : ConfigMessage
    {
        public bool Success { get; set; }

        public AutoEnrollReply()
        {
            MessageType = MessageID.AutoEnrollReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Success);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Success = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Success='{1}')", MessageType.ToString(), Success);
        }
    }

    public class UnenrollRequest : ConfigMessage
    {
        public string TenantUrl { get; set; }
        public bool IgnoreHttpsCertError { get; set; }

        public UnenrollRequest()
        {
            MessageType = MessageID.UnenrollRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(TenantUrl);
            simpleBinaryWriter.Write(IgnoreHttpsCertError);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            TenantUrl = simpleBinaryReader.ReadString();
            IgnoreHttpsCertError = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', TenantUrl='{1}', IgnoreHttpsCertError='{2}')", MessageType.ToString(), TenantUrl, IgnoreHttpsCertError);
        }
    }

    public class UnenrollReply : ConfigMessage
    {
        public CloudJoin.EnrollResult Result { get; set; }

        public UnenrollReply()
        {
            MessageType = MessageID.UnenrollReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write((int)Result);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Result = (CloudJoin.EnrollResult)simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Result='{1}')", MessageType.ToString(), Result);
        }
    }

    public class OfflineSaveProxyCredentialsRequest : ConfigMessage
    {
        public string ProxyUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public OfflineSaveProxyCredentialsRequest()
        {
            MessageType = MessageID.SaveProxyCredentialsRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProxyUrl);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(Password);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProxyUrl = simpleBinaryReader.ReadString();
            UserName = simpleBinaryReader.ReadString();
            Password = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', ProxyUrl='{1}', UserName='{2}', Password='{3}')", MessageType.ToString(), ProxyUrl, UserName, Password);
        }
    }

    public class OfflineSaveProxyCredentialsReply : ConfigMessage
    {
        public OfflineSaveProxyCredentialsReply()
        {
            MessageType = MessageID.SaveProxyCredentialsReply;
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    public class RemoveProxyCredentialsRequest : ConfigMessage
    {
        public string ProxyUrl { get; set; }

        public RemoveProxyCredentialsRequest()
        {
            MessageType = MessageID.RemoveProxyCredentialsRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProxyUrl);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProxyUrl = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', ProxyUrl='{1}')", MessageType.ToString(), ProxyUrl);
        }
    }

    public class RemoveProxyCredentialsReply : ConfigMessage
    {
        public RemoveProxyCredentialsReply()
        {
            MessageType = MessageID.RemoveProxyCredentialsReply;
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    public class GetConnectorNamesRequest : ConfigMessage
    {
        public string Tenant { get; set; }

        public GetConnectorNamesRequest()
        {
            MessageType = MessageID.GetConnectorNamesRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Tenant);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Tenant = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Tenant='{1}')", MessageType.ToString(), Tenant);
        }
    }

    public class GetConnectorNamesReply : ConfigMessage
    {
        public List<string> IwaHostNames { get; set; }

        public GetConnectorNamesReply()
        {
            MessageType = MessageID.GetConnectorNamesReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteStringList(IwaHostNames);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IwaHostNames = simpleBinaryReader.ReadStringList();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', IwaHostNames='{1}')", MessageType.ToString(), IwaHostNames == null ? "<none>" : IwaHostNames.Count.ToString());
        }
    }

    public class DiagnosticsIdentityCertRequest : ConfigMessage
    {
        public bool ForceCheckConnector { get; set; }
        public bool IgnoreIwaCertError { get; set; }
        public bool IgnoreCloudCertError { get; set; }
        public string Tenant { get; set; }
        public string UpnName { get; set; }
        public SecurityIdentifier UserSid { get; set; }
        public string ProxyUrl { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyEncryptedPassword { get; set; }

        public DiagnosticsIdentityCertRequest()
        {
            MessageType = MessageID.DiagnosticsIdentityCertRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ForceCheckConnector);
            simpleBinaryWriter.Write(IgnoreIwaCertError);
            simpleBinaryWriter.Write(IgnoreCloudCertError);
            simpleBinaryWriter.Write(Tenant);
            simpleBinaryWriter.Write(UpnName);
            simpleBinaryWriter.Write(UserSid == null ? null : UserSid.Value);
            simpleBinaryWriter.Write(ProxyUrl);
            simpleBinaryWriter.Write(ProxyUserName);
            simpleBinaryWriter.Write(ProxyEncryptedPassword);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ForceCheckConnector = simpleBinaryReader.ReadBool();
            IgnoreIwaCertError = simpleBinaryReader.ReadBool();
            IgnoreCloudCertError = simpleBinaryReader.ReadBool();
            Tenant = simpleBinaryReader.ReadString();
            UpnName = simpleBinaryReader.ReadString();
            string userSid = simpleBinaryReader.ReadString();
            UserSid = userSid == null ? null : new SecurityIdentifier(userSid);
            ProxyUrl = simpleBinaryReader.ReadString();
            ProxyUserName = simpleBinaryReader.ReadString();
            ProxyEncryptedPassword = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', ForceCheckConnector='{1}', IgnoreIwaCertError='{2}', IgnoreCloudCertError='{3}', Tenant='{4}', UpnName='{5}', UserSid='{6}', ProxyUrl='{7}', ProxyUserName='{8}', ProxyEncryptedPassword='{9}')", MessageType.ToString(), ForceCheckConnector, IgnoreIwaCertError, IgnoreCloudCertError, Tenant, UpnName, UserSid, ProxyUrl, ProxyUserName, ProxyEncryptedPassword);
        }
    }

    public class DiagnosticsIdentityCertReply : ConfigMessage
    {
        public DiagnosticsData.IdentityCertificate Data { get; set; }

        public DiagnosticsIdentityCertReply()
        {
            MessageType = MessageID.DiagnosticsIdentityCertReply;
            Data = new DiagnosticsData.IdentityCertificate();
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Data);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Data = simpleBinaryReader.Read<DiagnosticsData.IdentityCertificate>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Data='{1}')", MessageType.ToString(), Data);
        }
    }

    public class DiagnosticsIdentityConnRequest : ConfigMessage
    {
        public bool IgnoreIwaCertError { get; set; }
        public string Tenant { get; set; }
        public string UpnName { get; set; }
        public SecurityIdentifier UserSid { get; set; }

        public DiagnosticsIdentityConnRequest()
        {
            MessageType = MessageID.DiagnosticsIdentityConnRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IgnoreIwaCertError);
            simpleBinaryWriter.Write(Tenant);
            simpleBinaryWriter.Write(UpnName);
            simpleBinaryWriter.Write(UserSid == null ? null : UserSid.Value);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IgnoreIwaCertError = simpleBinaryReader.ReadBool();
            Tenant = simpleBinaryReader.ReadString();
            UpnName = simpleBinaryReader.ReadString();
            string userSid = simpleBinaryReader.ReadString();
            UserSid = userSid == null ? null : new SecurityIdentifier(userSid);
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', IgnoreIwaCertError='{1}', Tenant='{2}', UpnName='{3}', UserSid='{4}')", MessageType.ToString(), IgnoreIwaCertError, Tenant, UpnName, UserSid);
        }
    }

    public class DiagnosticsIdentityConnReply : ConfigMessage
    {
        public DiagnosticsData.IdentityConnection Data { get; set; }

        public DiagnosticsIdentityConnReply()
        {
            MessageType = MessageID.DiagnosticsIdentityConnReply;
            Data = new DiagnosticsData.IdentityConnection();
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Data);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Data = simpleBinaryReader.Read<DiagnosticsData.IdentityConnection>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Data='{1}')", MessageType.ToString(), Data);
        }
    }

    public class DiagnosticsRolePermRequest : ConfigMessage
    {
        public string Tenant { get; set; }
        public string UpnName { get; set; }
        public SecurityIdentifier UserSid { get; set; }

        public DiagnosticsRolePermRequest()
        {
            MessageType = MessageID.DiagnosticsRolePermRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Tenant);
            simpleBinaryWriter.Write(UpnName);
            simpleBinaryWriter.Write(UserSid == null ? null : UserSid.Value);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Tenant = simpleBinaryReader.ReadString();
            UpnName = simpleBinaryReader.ReadString();
            string userSid = simpleBinaryReader.ReadString();
            UserSid = userSid == null ? null : new SecurityIdentifier(userSid);
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Tenant='{1}', UpnName='{2}', UserSid='{3}')", MessageType.ToString(), Tenant, UpnName, UserSid);
        }
    }

    public class DiagnosticsRolePermReply : ConfigMessage
    {
        public DiagnosticsData.RolePermission Data { get; set; }

        public DiagnosticsRolePermReply()
        {
            MessageType = MessageID.DiagnosticsRolePermReply;
            Data = new DiagnosticsData.RolePermission();
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Data);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Data = simpleBinaryReader.Read<DiagnosticsData.RolePermission>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Data='{1}')", MessageType.ToString(), Data);
        }
    }

    public class DiagnosticsConnectorRequest : ConfigMessage
    {
        public string Tenant { get; set; }
        public string UpnName { get; set; }
        public SecurityIdentifier UserSid { get; set; }
        public string IwaHostName { get; set; }

        public DiagnosticsConnectorRequest()
        {
            MessageType = MessageID.DiagnosticsConnectorRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Tenant);
            simpleBinaryWriter.Write(UpnName);
            simpleBinaryWriter.Write(UserSid == null ? null : UserSid.Value);
            simpleBinaryWriter.Write(IwaHostName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Tenant = simpleBinaryReader.ReadString();
            UpnName = simpleBinaryReader.ReadString();
            string userSid = simpleBinaryReader.ReadString();
            UserSid = userSid == null ? null : new SecurityIdentifier(userSid);
            IwaHostName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Tenant='{1}', UpnName='{2}', UserSid='{3}', IwaHostName='{4}')", MessageType.ToString(), Tenant, UpnName, UserSid, IwaHostName);
        }
    }

    public class DiagnosticsConnectorReply : ConfigMessage
    {
        public DiagnosticsData.Connector Data { get; set; }

        public DiagnosticsConnectorReply()
        {
            MessageType = MessageID.DiagnosticsConnectorReply;
            Data = new DiagnosticsData.Connector();
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Data);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Data = simpleBinaryReader.Read<DiagnosticsData.Connector>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Data='{1}')", MessageType.ToString(), Data);
        }
    }

    public class GetHierarchicalZoneInfoRequest : ConfigMessage
    {
        public string DomainName { get; set; }
        public bool AnyTest { get; set; }

        public GetHierarchicalZoneInfoRequest()
        {
            MessageType = MessageID.GetHierarchicalZoneInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DomainName);
            simpleBinaryWriter.Write(AnyTest);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DomainName = simpleBinaryReader.ReadString();
            AnyTest = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', DomainName='{1}', AnyTest='{2}')", MessageType.ToString(), DomainName, AnyTest);
        }
    }

    public class GetHierarchicalZoneInfoReply : ConfigMessage
    {
        public List<ZoneInformation> Zones { get; set; }

        public GetHierarchicalZoneInfoReply()
        {
            MessageType = MessageID.GetHierarchicalZoneInfoReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(Zones);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Zones = simpleBinaryReader.ReadList<ZoneInformation>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Zones='{1}')", MessageType.ToString(), Zones == null ? "<none>" : Zones.Count.ToString());
        }
    }

    public class GetDAInstallationInfoRequest : ConfigMessage
    {
        public string DomainName { get; set; }
        public bool AnyTest { get; set; }

        public GetDAInstallationInfoRequest()
        {
            MessageType = MessageID.GetDAInstallationInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DomainName);
            simpleBinaryWriter.Write(AnyTest);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DomainName = simpleBinaryReader.ReadString();
            AnyTest = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', DomainName='{1}', AnyTest='{2}')", MessageType.ToString(), DomainName, AnyTest);
        }
    }

    public class GetDAInstallationInfoReply : ConfigMessage
    {
        public List<DAInstallationInformation> Installations { get; set; }

        public GetDAInstallationInfoReply()
        {
            MessageType = MessageID.GetDAInstallationInfoReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(Installations);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Installations = simpleBinaryReader.ReadList<DAInstallationInformation>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Installations='{1}')", MessageType.ToString(), Installations == null ? "<none>" : Installations.Count.ToString());
        }
    }

    public class GetAvailableConnectorRequest : ConfigMessage
    {
        public string DomainName { get; set; }
        public bool AnyTest { get; set; }
        public ConnectorType ConnectorType { get; set; }

        public GetAvailableConnectorRequest()
        {
            MessageType = MessageID.GetAvailableConnectorRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DomainName);
            simpleBinaryWriter.Write(AnyTest);
            simpleBinaryWriter.Write((int)ConnectorType);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DomainName = simpleBinaryReader.ReadString();
            AnyTest = simpleBinaryReader.ReadBool();
            ConnectorType = (ConnectorType)simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', DomainName='{1}', AnyTest='{2}', ConnectorType='{3}')", MessageType.ToString(), DomainName, AnyTest, ConnectorType);
        }
    }

    public class GetAvailableConnectorReply : ConfigMessage
    {
        public List<Agent.Common.Connector> Connectors { get; set; }

        public GetAvailableConnectorReply()
        {
            MessageType = MessageID.GetAvailableConnectorReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(Connectors);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Connectors = simpleBinaryReader.ReadList<Agent.Common.Connector>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Connectors='{1}')", MessageType.ToString(), Connectors == null ? "<none>" : Connectors.Count.ToString());
        }
    }

    /// <summary>
    /// A zone of the forest, as the zone lookup of the config service returns it
    /// </summary>
    public class ZoneInformation : Serializable
    {
        public string Name { get; set; }
        public string DistinguishedName { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Name);
            simpleBinaryWriter.Write(DistinguishedName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Name = simpleBinaryReader.ReadString();
            DistinguishedName = simpleBinaryReader.ReadString();
        }
    }

    /// <summary>
    /// A DirectAudit installation published in the forest
    /// </summary>
    public class DAInstallationInformation : Serializable
    {
        public string Name { get; set; }
        public string DistinguishedName { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Name);
            simpleBinaryWriter.Write(DistinguishedName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Name = simpleBinaryReader.ReadString();
            DistinguishedName = simpleBinaryReader.ReadString();
        }
    }
}
