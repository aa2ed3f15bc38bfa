using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Lets another library add messages of its own to AgentMessage.DeserializeMessage
    /// </summary>
    public interface IAgentMessageCreator
    {
        AgentMessage CreateMessage(AgentMessage.MessageID type);
    }

    public class IsLogonPermittedRequest : AgentMessage
    {
        public string UserName { get; set; }
        public SerializableSid UserSid { get; set; }
        public List<SidAndAttributes> GroupSids { get; set; }
        public LogonType LogonType { get; set; }

        public IsLogonPermittedRequest()
        {
            MessageType = MessageID.IsLogonPermittedRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(UserSid);
            simpleBinaryWriter.WriteList(GroupSids);
            simpleBinaryWriter.Write((int)LogonType);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            UserName = simpleBinaryReader.ReadString();
            UserSid = simpleBinaryReader.Read<SerializableSid>();
            GroupSids = simpleBinaryReader.ReadList<SidAndAttributes>();
            LogonType = (LogonType)simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(UserName='{0}', UserSid={1}, GroupSids={2}, LogonType={3})",
                Utilities.NoneIfNullOrEmpty(UserName), UserSid, GroupSids == null ? "<none>" : GroupSids.Count.ToString(), LogonType);
        }
    }

    public class IsLogonPermittedReply : AgentMessage
    {
        public bool IsPermitted { get; set; }

        public IsLogonPermittedReply()
        {
            MessageType = MessageID.IsLogonPermittedReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsPermitted);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsPermitted = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsPermitted={0})",
                IsPermitted);
        }
    }

    public class GetLogonInfoRequest : AgentMessage
    {
        public Luid DzLogonId { get; set; }

        public GetLogonInfoRequest()
        {
            MessageType = MessageID.GetLogonInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DzLogonId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DzLogonId = simpleBinaryReader.ReadLuid();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(DzLogonId={0})",
                DzLogonId);
        }
    }

    public class GetLogonInfoReply : AgentMessage
    {
        public bool Found { get; set; }
        public Luid BaseLogonId { get; set; }
        public Guid LogonGuid { get; set; }
        public SerializableSid ElevatedAccount { get; set; }
        public string LocalRole { get; set; }
        public List<string> NetworkRoles { get; set; }
        public List<string> NetworkRolesV1 { get; set; }

        public GetLogonInfoReply()
        {
            MessageType = MessageID.GetLogonInfoReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Found);
            simpleBinaryWriter.Write(BaseLogonId);
            simpleBinaryWriter.Write(LogonGuid);
            simpleBinaryWriter.Write(ElevatedAccount);
            simpleBinaryWriter.Write(LocalRole);
            simpleBinaryWriter.WriteStringList(NetworkRoles);
            simpleBinaryWriter.WriteStringList(NetworkRolesV1);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Found = simpleBinaryReader.ReadBool();
            BaseLogonId = simpleBinaryReader.ReadLuid();
            LogonGuid = simpleBinaryReader.ReadGuid();
            ElevatedAccount = simpleBinaryReader.Read<SerializableSid>();
            LocalRole = simpleBinaryReader.ReadString();
            NetworkRoles = simpleBinaryReader.ReadStringList();
            NetworkRolesV1 = simpleBinaryReader.ReadStringList();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Found={0}, BaseLogonId={1}, LogonGuid={2}, ElevatedAccount={3}, LocalRole={4}, NetworkRoles={5}, NetworkRolesV1={6})",
                Found, BaseLogonId, LogonGuid, ElevatedAccount, LocalRole, NetworkRoles == null ? "<none>" : NetworkRoles.Count.ToString(), NetworkRolesV1 == null ? "<none>" : NetworkRolesV1.Count.ToString());
        }
    }

    public class GetRunAsAccessTokenRequest : AgentMessage
    {
        public int ThreadId { get; set; }

        public GetRunAsAccessTokenRequest()
        {
            MessageType = MessageID.GetRunAsAccessTokenRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ThreadId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ThreadId = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ThreadId={0})",
                ThreadId);
        }
    }

    public class GetRunAsAccessTokenReply : AgentMessage
    {
        public AccessTokenInfo AccessTokenInfo { get; set; }
        public Luid BaseLogonId { get; set; }
        public string MachineName { get; set; }
        public bool Reauthentication { get; set; }

        public GetRunAsAccessTokenReply()
        {
            MessageType = MessageID.GetRunAsAccessTokenReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(AccessTokenInfo);
            simpleBinaryWriter.Write(BaseLogonId);
            simpleBinaryWriter.Write(MachineName);
            simpleBinaryWriter.Write(Reauthentication);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            AccessTokenInfo = simpleBinaryReader.Read<AccessTokenInfo>();
            BaseLogonId = simpleBinaryReader.ReadLuid();
            MachineName = simpleBinaryReader.ReadString();
            Reauthentication = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(AccessTokenInfo={0}, BaseLogonId={1}, MachineName='{2}', Reauthentication={3})",
                AccessTokenInfo, BaseLogonId, Utilities.NoneIfNullOrEmpty(MachineName), Reauthentication);
        }
    }

    public class IsTargetDzEnabledRequest : AgentMessage
    {
        public Luid DzLogonId { get; set; }
        public string ServicePrincipalName { get; set; }

        public IsTargetDzEnabledRequest()
        {
            MessageType = MessageID.IsTargetDzEnabledRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DzLogonId);
            simpleBinaryWriter.Write(ServicePrincipalName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DzLogonId = simpleBinaryReader.ReadLuid();
            ServicePrincipalName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(DzLogonId={0}, ServicePrincipalName='{1}')",
                DzLogonId, Utilities.NoneIfNullOrEmpty(ServicePrincipalName));
        }
    }

    public class IsTargetDzEnabledReply : AgentMessage
    {
        public bool IsTargetDzEnabled { get; set; }
        public bool IsLoopBack { get; set; }
        public Guid NetworkSessionId { get; set; }

        public IsTargetDzEnabledReply()
        {
            MessageType = MessageID.IsTargetDzEnabledReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsTargetDzEnabled);
            simpleBinaryWriter.Write(IsLoopBack);
            simpleBinaryWriter.Write(NetworkSessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsTargetDzEnabled = simpleBinaryReader.ReadBool();
            IsLoopBack = simpleBinaryReader.ReadBool();
            NetworkSessionId = simpleBinaryReader.ReadGuid();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsTargetDzEnabled={0}, IsLoopBack={1}, NetworkSessionId={2})",
                IsTargetDzEnabled, IsLoopBack, NetworkSessionId);
        }
    }

    public class SetServerRequestedRolesRequest : AgentMessage
    {
        public SetServerRequestedRolesRequest()
        {
            MessageType = MessageID.SetServerRequestedRolesRequest;
        }
    }

    public class SetServerRequestedRolesReply : AgentMessage
    {
        public SetServerRequestedRolesReply()
        {
            MessageType = MessageID.SetServerRequestedRolesReply;
        }
    }

    public class GetServerAccessTokenRequest : AgentMessage
    {
        public int ThreadId { get; set; }
        public Luid BaseLogonId { get; set; }
        public SerializableSid ClientSid { get; set; }

        public GetServerAccessTokenRequest()
        {
            MessageType = MessageID.GetServerAccessTokenRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ThreadId);
            simpleBinaryWriter.Write(BaseLogonId);
            simpleBinaryWriter.Write(ClientSid);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ThreadId = simpleBinaryReader.ReadInt32();
            BaseLogonId = simpleBinaryReader.ReadLuid();
            ClientSid = simpleBinaryReader.Read<SerializableSid>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ThreadId={0}, BaseLogonId={1}, ClientSid={2})",
                ThreadId, BaseLogonId, ClientSid);
        }
    }

    public class GetServerAccessTokenReply : AgentMessage
    {
        public bool Found { get; set; }
        public AccessTokenInfo AccessTokenInfo { get; set; }
        public List<SidAndAttributes> AdditionalGroups { get; set; }

        public GetServerAccessTokenReply()
        {
            MessageType = MessageID.GetServerAccessTokenReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Found);
            simpleBinaryWriter.Write(AccessTokenInfo);
            simpleBinaryWriter.WriteList(AdditionalGroups);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Found = simpleBinaryReader.ReadBool();
            AccessTokenInfo = simpleBinaryReader.Read<AccessTokenInfo>();
            AdditionalGroups = simpleBinaryReader.ReadList<SidAndAttributes>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Found={0}, AccessTokenInfo={1}, AdditionalGroups={2})",
                Found, AccessTokenInfo, AdditionalGroups == null ? "<none>" : AdditionalGroups.Count.ToString());
        }
    }

    public class SetLoopBackInfoRequest : AgentMessage
    {
        public Luid DzLogonId { get; set; }
        public Guid NetworkSessionId { get; set; }
        public AccessTokenInfo AccessTokenInfo { get; set; }

        public SetLoopBackInfoRequest()
        {
            MessageType = MessageID.SetLoopBackInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DzLogonId);
            simpleBinaryWriter.Write(NetworkSessionId);
            simpleBinaryWriter.Write(AccessTokenInfo);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DzLogonId = simpleBinaryReader.ReadLuid();
            NetworkSessionId = simpleBinaryReader.ReadGuid();
            AccessTokenInfo = simpleBinaryReader.Read<AccessTokenInfo>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(DzLogonId={0}, NetworkSessionId={1}, AccessTokenInfo={2})",
                DzLogonId, NetworkSessionId, AccessTokenInfo);
        }
    }

    public class SetLoopBackInfoReply : AgentMessage
    {
        public SetLoopBackInfoReply()
        {
            MessageType = MessageID.SetLoopBackInfoReply;
        }
    }

    public class GetApplicationLogonAccessTokenRequest : AgentMessage
    {
        public int ThreadId { get; set; }
        public int ProcessId { get; set; }
        public SerializableSid UserSid { get; set; }
        public string RoleName { get; set; }
        public Luid BaseLogonId { get; set; }
        public Luid DzLogonId { get; set; }

        public GetApplicationLogonAccessTokenRequest()
        {
            MessageType = MessageID.GetApplicationLogonAccessTokenRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ThreadId);
            simpleBinaryWriter.Write(ProcessId);
            simpleBinaryWriter.Write(UserSid);
            simpleBinaryWriter.Write(RoleName);
            simpleBinaryWriter.Write(BaseLogonId);
            simpleBinaryWriter.Write(DzLogonId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ThreadId = simpleBinaryReader.ReadInt32();
            ProcessId = simpleBinaryReader.ReadInt32();
            UserSid = simpleBinaryReader.Read<SerializableSid>();
            RoleName = simpleBinaryReader.ReadString();
            BaseLogonId = simpleBinaryReader.ReadLuid();
            DzLogonId = simpleBinaryReader.ReadLuid();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ThreadId={0}, ProcessId={1}, UserSid={2}, RoleName='{3}')",
                ThreadId, ProcessId, UserSid, Utilities.NoneIfNullOrEmpty(RoleName));
        }
    }

    public class GetApplicationLogonAccessTokenReply : AgentMessage
    {
        public bool IsPermitted { get; set; }
        public AccessTokenInfo AccessTokenInfo { get; set; }
        public string MachineName { get; set; }

        public GetApplicationLogonAccessTokenReply()
        {
            MessageType = MessageID.GetApplicationLogonAccessTokenReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsPermitted);
            simpleBinaryWriter.Write(AccessTokenInfo);
            simpleBinaryWriter.Write(MachineName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsPermitted = simpleBinaryReader.ReadBool();
            AccessTokenInfo = simpleBinaryReader.Read<AccessTokenInfo>();
            MachineName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsPermitted={0}, AccessTokenInfo={1}, MachineName='{2}')",
                IsPermitted, AccessTokenInfo, Utilities.NoneIfNullOrEmpty(MachineName));
        }
    }

    public class ClearLogonInfoRequest : AgentMessage
    {
        public Luid DzLogonId { get; set; }

        public ClearLogonInfoRequest()
        {
            MessageType = MessageID.ClearLogonInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DzLogonId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DzLogonId = simpleBinaryReader.ReadLuid();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(DzLogonId={0})",
                DzLogonId);
        }
    }

    public class ClearLogonInfoReply : AgentMessage
    {
        public ClearLogonInfoReply()
        {
            MessageType = MessageID.ClearLogonInfoReply;
        }
    }

    public class GetNetworkSessionAccessTokenRequest : AgentMessage
    {
        public Guid NetworkSessionId { get; set; }

        public GetNetworkSessionAccessTokenRequest()
        {
            MessageType = MessageID.GetNetworkSessionAccessTokenRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(NetworkSessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            NetworkSessionId = simpleBinaryReader.ReadGuid();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(NetworkSessionId={0})",
                NetworkSessionId);
        }
    }

    public class GetNetworkSessionAccessTokenReply : AgentMessage
    {
        public AccessTokenInfo AccessTokenInfo { get; set; }

        public GetNetworkSessionAccessTokenReply()
        {
            MessageType = MessageID.GetNetworkSessionAccessTokenReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(AccessTokenInfo);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            AccessTokenInfo = simpleBinaryReader.Read<AccessTokenInfo>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(AccessTokenInfo={0})",
                AccessTokenInfo);
        }
    }

    public class GetLoopBackClientLogonInfoRequest : AgentMessage
    {
        public int ThreadId { get; set; }

        public GetLoopBackClientLogonInfoRequest()
        {
            MessageType = MessageID.GetLoopBackClientLogonInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ThreadId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ThreadId = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ThreadId={0})",
                ThreadId);
        }
    }

    public class GetLoopBackClientLogonInfoReply : AgentMessage
    {
        public bool Found { get; set; }
        public Luid DzLogonId { get; set; }
        public Luid BaseLogonId { get; set; }

        public GetLoopBackClientLogonInfoReply()
        {
            MessageType = MessageID.GetLoopBackClientLogonInfoReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Found);
            simpleBinaryWriter.Write(DzLogonId);
            simpleBinaryWriter.Write(BaseLogonId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Found = simpleBinaryReader.ReadBool();
            DzLogonId = simpleBinaryReader.ReadLuid();
            BaseLogonId = simpleBinaryReader.ReadLuid();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Found={0}, DzLogonId={1}, BaseLogonId={2})",
                Found, DzLogonId, BaseLogonId);
        }
    }

    public class SetExitWindowsRequest : AgentMessage
    {
        public SetExitWindowsRequest()
        {
            MessageType = MessageID.SetExitWindowsRequest;
        }
    }

    public class SetExitWindowsReply : AgentMessage
    {
        public SetExitWindowsReply()
        {
            MessageType = MessageID.SetExitWindowsReply;
        }
    }

    public class IsElevatedLocalAdminProcessRequest : AgentMessage
    {
        public IsElevatedLocalAdminProcessRequest()
        {
            MessageType = MessageID.IsElevatedLocalAdminProcessRequest;
        }
    }

    public class IsElevatedLocalAdminProcessReply : AgentMessage
    {
        public IsElevatedLocalAdminProcessReply()
        {
            MessageType = MessageID.IsElevatedLocalAdminProcessReply;
        }
    }

    public class GetMfaOfflineInfoRequest : AgentMessage
    {
        public GetMfaOfflineInfoRequest()
        {
            MessageType = MessageID.GetMfaOfflineInfoRequest;
        }
    }

    public class GetMfaOfflineInfoReply : AgentMessage
    {
        public bool LastOnlineMfaSuccess { get; set; }
        public bool OfflineTokenExists { get; set; }
        public DateTime? OfflineTokenLastUpdate { get; set; }
        public OfflineMfaState OfflineMfaMode { get; set; }
        public bool YubiKeySecretExists { get; set; }

        public GetMfaOfflineInfoReply()
        {
            MessageType = MessageID.GetMfaOfflineInfoReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(LastOnlineMfaSuccess);
            simpleBinaryWriter.Write(OfflineTokenExists);
            simpleBinaryWriter.Write(OfflineTokenLastUpdate);
            simpleBinaryWriter.Write((int)OfflineMfaMode);
            simpleBinaryWriter.Write(YubiKeySecretExists);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            LastOnlineMfaSuccess = simpleBinaryReader.ReadBool();
            OfflineTokenExists = simpleBinaryReader.ReadBool();
            OfflineTokenLastUpdate = simpleBinaryReader.ReadDateTime();
            OfflineMfaMode = (OfflineMfaState)simpleBinaryReader.ReadInt32();
            YubiKeySecretExists = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(LastOnlineMfaSuccess={0}, OfflineTokenExists={1}, OfflineTokenLastUpdate={2}, OfflineMfaMode={3}, YubiKeySecretExists={4})",
                LastOnlineMfaSuccess, OfflineTokenExists, OfflineTokenLastUpdate, OfflineMfaMode, YubiKeySecretExists);
        }
    }

    public class AccountOperationRequest : AgentMessage, IUserName
    {
        public enum OperationType { ForgotPassword, Unlock }

        public OperationType Operation { get; set; }
        public string UserName { get; set; }
        public string OriginalUserName { get; set; }
        public SerializableSid UserSid { get; set; }

        public AccountOperationRequest()
        {
            MessageType = MessageID.AccountOperationRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write((int)Operation);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(OriginalUserName);
            simpleBinaryWriter.Write(UserSid);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Operation = (OperationType)simpleBinaryReader.ReadInt32();
            UserName = simpleBinaryReader.ReadString();
            OriginalUserName = simpleBinaryReader.ReadString();
            UserSid = simpleBinaryReader.Read<SerializableSid>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Operation={0}, UserName='{1}', OriginalUserName='{2}', UserSid={3})",
                Operation, Utilities.NoneIfNullOrEmpty(UserName), Utilities.NoneIfNullOrEmpty(OriginalUserName), UserSid);
        }
    }

    public class AccountOperationReply : AgentMessage
    {
        public bool IsLocalAccount { get; set; }
        public string SessionId { get; set; }

        public AccountOperationReply()
        {
            MessageType = MessageID.AccountOperationReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsLocalAccount);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsLocalAccount = simpleBinaryReader.ReadBool();
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsLocalAccount={0}, SessionId='{1}')",
                IsLocalAccount, Utilities.NoneIfNullOrEmpty(SessionId));
        }
    }

    public class IsPsRemotePermittedRequest : AgentMessage
    {
        public string UserName { get; set; }
        public SerializableSid UserSid { get; set; }
        public List<SidAndAttributes> GroupSids { get; set; }

        public IsPsRemotePermittedRequest()
        {
            MessageType = MessageID.IsPsRemotePermittedRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(UserSid);
            simpleBinaryWriter.WriteList(GroupSids);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            UserName = simpleBinaryReader.ReadString();
            UserSid = simpleBinaryReader.Read<SerializableSid>();
            GroupSids = simpleBinaryReader.ReadList<SidAndAttributes>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(UserName='{0}', UserSid={1}, GroupSids={2})",
                Utilities.NoneIfNullOrEmpty(UserName), UserSid, GroupSids == null ? "<none>" : GroupSids.Count.ToString());
        }
    }

    public class IsPsRemotePermittedReply : AgentMessage
    {
        public bool IsPermitted { get; set; }
        public string Reason { get; set; }
        public string Role { get; set; }

        public IsPsRemotePermittedReply()
        {
            MessageType = MessageID.IsPsRemotePermittedReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsPermitted);
            simpleBinaryWriter.Write(Reason);
            simpleBinaryWriter.Write(Role);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsPermitted = simpleBinaryReader.ReadBool();
            Reason = simpleBinaryReader.ReadString();
            Role = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsPermitted={0}, Reason={1}, Role='{2}')",
                IsPermitted, Utilities.NoneIfNullOrEmpty(Reason), Utilities.NoneIfNullOrEmpty(Role));
        }
    }

    public class PsRemoteSessionChangedRequest : AgentMessage
    {
        public bool IsCreated { get; set; }
        public int Id { get; set; }
        public string UserName { get; set; }
        public string AuthType { get; set; }
        public string HttpUrl { get; set; }
        public Luid DzLogonId { get; set; }

        public PsRemoteSessionChangedRequest()
        {
            MessageType = MessageID.PsRemoteSessionChangedRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsCreated);
            simpleBinaryWriter.Write(Id);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(AuthType);
            simpleBinaryWriter.Write(HttpUrl);
            simpleBinaryWriter.Write(DzLogonId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsCreated = simpleBinaryReader.ReadBool();
            Id = simpleBinaryReader.ReadInt32();
            UserName = simpleBinaryReader.ReadString();
            AuthType = simpleBinaryReader.ReadString();
            HttpUrl = simpleBinaryReader.ReadString();
            DzLogonId = simpleBinaryReader.ReadLuid();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsCreated={0}, Id={1}, UserName='{2}', AuthType='{3}', HttpUrl='{4}', DzLogonId={5})",
                IsCreated, Id, Utilities.NoneIfNullOrEmpty(UserName), Utilities.NoneIfNullOrEmpty(AuthType), Utilities.NoneIfNullOrEmpty(HttpUrl), DzLogonId);
        }
    }

    public class PsRemoteSessionChangedReply : AgentMessage
    {
        public PsRemoteSessionChangedReply()
        {
            MessageType = MessageID.PsRemoteSessionChangedReply;
        }
    }

    public class GetDomainConnectedReply : AgentMessage
    {
        public bool DomainConnected { get; set; }

        public GetDomainConnectedReply()
        {
            MessageType = MessageID.GetDomainConnectedReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DomainConnected);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DomainConnected = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(DomainConnected={0})",
                DomainConnected);
        }
    }

    public class GetActiveDesktopRequest : AgentMessage
    {
        public int SessionID { get; set; }

        public GetActiveDesktopRequest()
        {
            MessageType = MessageID.GetActiveDesktopRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SessionID);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionID = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SessionID={0})",
                SessionID);
        }
    }

    public class GetActiveDesktopReply : AgentMessage
    {
        public string ActiveDesktop { get; set; }

        public GetActiveDesktopReply()
        {
            MessageType = MessageID.GetActiveDesktopReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ActiveDesktop);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ActiveDesktop = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ActiveDesktop='{0}')",
                Utilities.NoneIfNullOrEmpty(ActiveDesktop));
        }
    }

    public class GetRolesRequest : AgentMessage
    {
        public PrivilegeType Type { get; set; }
        public string Application { get; set; }
        public string Arguments { get; set; }

        public GetRolesRequest()
        {
            MessageType = MessageID.GetRolesRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write((int)Type);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.Write(Arguments);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Type = (PrivilegeType)simpleBinaryReader.ReadInt32();
            Application = simpleBinaryReader.ReadString();
            Arguments = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Type={0}, Application='{1}', Arguments='{2}')",
                Type, Utilities.NoneIfNullOrEmpty(Application), Utilities.NoneIfNullOrEmpty(Arguments));
        }
    }

    public class GetRolesReply : AgentMessage
    {
        public List<Role> LocalRoles { get; set; }
        public List<Role> NetworkRoles { get; set; }
        public bool IsLocalUser { get; set; }
        public string ErrorMessage { get; set; }

        public GetRolesReply()
        {
            MessageType = MessageID.GetRolesReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(LocalRoles);
            simpleBinaryWriter.WriteList(NetworkRoles);
            simpleBinaryWriter.Write(IsLocalUser);
            simpleBinaryWriter.Write(ErrorMessage);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            LocalRoles = simpleBinaryReader.ReadList<Role>();
            NetworkRoles = simpleBinaryReader.ReadList<Role>();
            IsLocalUser = simpleBinaryReader.ReadBool();
            ErrorMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(LocalRoles={0}, NetworkRoles={1}, IsLocalUser={2}, ErrorMessage='{3}')",
                LocalRoles == null ? "<none>" : LocalRoles.Count.ToString(), NetworkRoles == null ? "<none>" : NetworkRoles.Count.ToString(), IsLocalUser, Utilities.NoneIfNullOrEmpty(ErrorMessage));
        }
    }

    public class GetDiagnosticsRequest : AgentMessage
    {
        public GetDiagnosticsRequest()
        {
            MessageType = MessageID.GetDiagnosticsRequest;
        }
    }

    public class GetDiagnosticsReply : AgentMessage
    {
        public BasicDiagnostics BasicDiagnostics { get; set; }
        public List<LogonInfoDiagnostics> LogonInfoList { get; set; }
        public List<SessionDiagnostics> SessionList { get; set; }
        public List<PsSessionDiagnostics> PsSessionList { get; set; }
        public BindingDiagnostics BindingDiagnostics { get; set; }
        public MfaDiagnostics MfaDiagnostics { get; set; }
        public string AltMfaDiagnostics { get; set; }
        public LocalAccountManagementDiagnostics LocalAccountManagementDiagnostics { get; set; }

        public GetDiagnosticsReply()
        {
            MessageType = MessageID.GetDiagnosticsReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(BasicDiagnostics);
            simpleBinaryWriter.WriteList(LogonInfoList);
            simpleBinaryWriter.WriteList(SessionList);
            simpleBinaryWriter.WriteList(PsSessionList);
            simpleBinaryWriter.Write(BindingDiagnostics);
            simpleBinaryWriter.Write(MfaDiagnostics);
            simpleBinaryWriter.Write(AltMfaDiagnostics);
            simpleBinaryWriter.Write(LocalAccountManagementDiagnostics);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            BasicDiagnostics = simpleBinaryReader.Read<BasicDiagnostics>();
            LogonInfoList = simpleBinaryReader.ReadList<LogonInfoDiagnostics>();
            SessionList = simpleBinaryReader.ReadList<SessionDiagnostics>();
            PsSessionList = simpleBinaryReader.ReadList<PsSessionDiagnostics>();
            BindingDiagnostics = simpleBinaryReader.Read<BindingDiagnostics>();
            MfaDiagnostics = simpleBinaryReader.Read<MfaDiagnostics>();
            AltMfaDiagnostics = simpleBinaryReader.ReadString();
            LocalAccountManagementDiagnostics = simpleBinaryReader.Read<LocalAccountManagementDiagnostics>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(BasicDiagnostics={0}, LogonInfoList={1}, SessionList={2}, PsSessionList={3}, BindingDiagnostics={4}, MfaDiagnostics={5}, AltMfaDiagnostics='{6}', LocalAccountManagementDiagnostics={7})",
                BasicDiagnostics, LogonInfoList == null ? "<none>" : LogonInfoList.Count.ToString(), SessionList == null ? "<none>" : SessionList.Count.ToString(), PsSessionList == null ? "<none>" : PsSessionList.Count.ToString(), BindingDiagnostics, MfaDiagnostics, Utilities.NoneIfNullOrEmpty(AltMfaDiagnostics), LocalAccountManagementDiagnostics);
        }
    }

    public class GetOfflineMfaDiagnosticsRequest : AgentMessage
    {
        public SerializableSid User { get; set; }

        public GetOfflineMfaDiagnosticsRequest()
        {
            MessageType = MessageID.GetOfflineMfaDiagnosticsRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(User);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            User = simpleBinaryReader.Read<SerializableSid>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(User={0})",
                User);
        }
    }

    public class GetOfflineMfaDiagnosticsReply : AgentMessage
    {
        public bool Result { get; set; }
        public OfflineMfaDiagnostics Data { get; set; }

        public GetOfflineMfaDiagnosticsReply()
        {
            MessageType = MessageID.GetOfflineMfaDiagnosticsReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Result);
            simpleBinaryWriter.Write(Data);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Result = simpleBinaryReader.ReadBool();
            Data = simpleBinaryReader.Read<OfflineMfaDiagnostics>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Result={0}, Data={1})",
                Result, Data);
        }
    }

    public class GetAllDesktopsRequest : AgentMessage
    {
        public GetAllDesktopsRequest()
        {
            MessageType = MessageID.GetAllDesktopsRequest;
        }
    }

    public class GetAllDesktopsReply : AgentMessage
    {
        public List<DesktopInfo> Desktops { get; set; }

        public GetAllDesktopsReply()
        {
            MessageType = MessageID.GetAllDesktopsReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(Desktops);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Desktops = simpleBinaryReader.ReadList<DesktopInfo>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Desktops={0})",
                Desktops == null ? "<none>" : Desktops.Count.ToString());
        }
    }

    public class ValidateDzTrayRequest : AgentMessage
    {
        public ValidateDzTrayRequest()
        {
            MessageType = MessageID.ValidateDzTrayRequest;
        }
    }

    public class ValidateDzTrayReply : AgentMessage
    {
        public bool IsValid { get; set; }

        public ValidateDzTrayReply()
        {
            MessageType = MessageID.ValidateDzTrayReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsValid);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsValid = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsValid={0})",
                IsValid);
        }
    }

    public class RunDzTrayRequest : AgentMessage
    {
        public RunDzTrayRequest()
        {
            MessageType = MessageID.RunDzTrayRequest;
        }
    }

    public class RunDzTrayReply : AgentMessage
    {
        public RunDzTrayReply()
        {
            MessageType = MessageID.RunDzTrayReply;
        }
    }

    public class GetAuditStateRequest : AgentMessage
    {
        public GetAuditStateRequest()
        {
            MessageType = MessageID.GetAuditStateRequest;
        }
    }

    public class GetAuditStateReply : AgentMessage
    {
        public List<SessionAuditInfo> AuditState { get; set; }

        public GetAuditStateReply()
        {
            MessageType = MessageID.GetAuditStateReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(AuditState);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            AuditState = simpleBinaryReader.ReadList<SessionAuditInfo>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(AuditState={0})",
                AuditState == null ? "<none>" : AuditState.Count.ToString());
        }
    }

    public class GetAuthorizationInfoRequest : AgentMessage
    {
        public GetAuthorizationInfoRequest()
        {
            MessageType = MessageID.GetAuthorizationInfoRequest;
        }
    }

    public class GetAuthorizationInfoReply : AgentMessage
    {
        public SamName SamName { get; set; }
        public AuthorizationRoleInfo RoleInfo { get; set; }
        public List<AuthorizationSession> Sessions { get; set; }
        public string Version { get; set; }
        public string Computer { get; set; }
        public string JoinedDomain { get; set; }
        public string ZoneCanonicalName { get; set; }
        public AgentState AgentState { get; set; }
        public bool IsAuditingAvailable { get; set; }

        public GetAuthorizationInfoReply()
        {
            MessageType = MessageID.GetAuthorizationInfoReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SamName);
            simpleBinaryWriter.Write(RoleInfo);
            simpleBinaryWriter.WriteList(Sessions);
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Computer);
            simpleBinaryWriter.Write(JoinedDomain);
            simpleBinaryWriter.Write(ZoneCanonicalName);
            simpleBinaryWriter.Write((int)AgentState);
            simpleBinaryWriter.Write(IsAuditingAvailable);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SamName = simpleBinaryReader.Read<SamName>();
            RoleInfo = simpleBinaryReader.Read<AuthorizationRoleInfo>();
            Sessions = simpleBinaryReader.ReadList<AuthorizationSession>();
            Version = simpleBinaryReader.ReadString();
            Computer = simpleBinaryReader.ReadString();
            JoinedDomain = simpleBinaryReader.ReadString();
            ZoneCanonicalName = simpleBinaryReader.ReadString();
            AgentState = (AgentState)simpleBinaryReader.ReadInt32();
            IsAuditingAvailable = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SamName={0}, RoleInfo={1}, Sessions={2}, Version='{3}', Computer='{4}', JoinedDomain='{5}', ZoneCanonicalName='{6}', AgentState={7}, IsAuditingAvailable={8})",
                SamName, RoleInfo, Sessions == null ? "<none>" : Sessions.Count.ToString(), Utilities.NoneIfNullOrEmpty(Version), Utilities.NoneIfNullOrEmpty(Computer), Utilities.NoneIfNullOrEmpty(JoinedDomain), Utilities.NoneIfNullOrEmpty(ZoneCanonicalName), AgentState, IsAuditingAvailable);
        }
    }

    public class GetAuthorizationInfoExRequest : AgentMessage
    {
        public SamName SamName { get; set; }

        public GetAuthorizationInfoExRequest()
        {
            MessageType = MessageID.GetAuthorizationInfoExRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SamName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SamName = simpleBinaryReader.Read<SamName>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SamName={0})",
                SamName);
        }
    }

    public class GetAuthorizationInfoExReply : AgentMessage
    {
        public SamName SamName { get; set; }
        public AuthorizationRoleInfo RoleInfo { get; set; }
        public List<AuthorizationSession> Sessions { get; set; }
        public string Version { get; set; }
        public string Computer { get; set; }
        public string JoinedDomain { get; set; }
        public string ZoneCanonicalName { get; set; }
        public AgentState AgentState { get; set; }
        public bool IsAuditingAvailable { get; set; }

        public GetAuthorizationInfoExReply()
        {
            MessageType = MessageID.GetAuthorizationInfoExReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SamName);
            simpleBinaryWriter.Write(RoleInfo);
            simpleBinaryWriter.WriteList(Sessions);
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Computer);
            simpleBinaryWriter.Write(JoinedDomain);
            simpleBinaryWriter.Write(ZoneCanonicalName);
            simpleBinaryWriter.Write((int)AgentState);
            simpleBinaryWriter.Write(IsAuditingAvailable);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SamName = simpleBinaryReader.Read<SamName>();
            RoleInfo = simpleBinaryReader.Read<AuthorizationRoleInfo>();
            Sessions = simpleBinaryReader.ReadList<AuthorizationSession>();
            Version = simpleBinaryReader.ReadString();
            Computer = simpleBinaryReader.ReadString();
            JoinedDomain = simpleBinaryReader.ReadString();
            ZoneCanonicalName = simpleBinaryReader.ReadString();
            AgentState = (AgentState)simpleBinaryReader.ReadInt32();
            IsAuditingAvailable = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SamName={0}, RoleInfo={1}, Sessions={2}, Version='{3}', Computer='{4}', JoinedDomain='{5}', ZoneCanonicalName='{6}', AgentState={7}, IsAuditingAvailable={8})",
                SamName, RoleInfo, Sessions == null ? "<none>" : Sessions.Count.ToString(), Utilities.NoneIfNullOrEmpty(Version), Utilities.NoneIfNullOrEmpty(Computer), Utilities.NoneIfNullOrEmpty(JoinedDomain), Utilities.NoneIfNullOrEmpty(ZoneCanonicalName), AgentState, IsAuditingAvailable);
        }
    }

    public class FlushCacheRequest : AgentMessage
    {
        public FlushCacheRequest()
        {
            MessageType = MessageID.FlushCacheRequest;
        }
    }

    public class FlushCacheReply : AgentMessage
    {
        public FlushCacheReply()
        {
            MessageType = MessageID.FlushCacheReply;
        }
    }

    public class GetAgentStateRequest : AgentMessage
    {
        public GetAgentStateRequest()
        {
            MessageType = MessageID.GetAgentStateRequest;
        }
    }

    public class GetAgentStateReply : AgentMessage
    {
        public bool IsJoined { get; set; }
        public bool IsReady { get; set; }

        public GetAgentStateReply()
        {
            MessageType = MessageID.GetAgentStateReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(IsJoined);
            simpleBinaryWriter.Write(IsReady);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            IsJoined = simpleBinaryReader.ReadBool();
            IsReady = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(IsJoined={0}, IsReady={1})",
                IsJoined, IsReady);
        }
    }

    public class ResumeApplicationRequest : AgentMessage
    {
        public int ThreadId { get; set; }

        public ResumeApplicationRequest()
        {
            MessageType = MessageID.ResumeApplicationRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ThreadId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ThreadId = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ThreadId={0})",
                ThreadId);
        }
    }

    public class ResumeApplicationReply : AgentMessage
    {
        public bool Success { get; set; }

        public ResumeApplicationReply()
        {
            MessageType = MessageID.ResumeApplicationReply;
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
            return SafeFormat.Format("(Success={0})",
                Success);
        }
    }

    public class EndRunApplicationRequest : AgentMessage
    {
        public int ProcessId { get; set; }

        public EndRunApplicationRequest()
        {
            MessageType = MessageID.EndRunApplicationRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProcessId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProcessId = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ProcessId={0})",
                ProcessId);
        }
    }

    public class EndRunApplicationReply : AgentMessage
    {
        public EndRunApplicationReply()
        {
            MessageType = MessageID.EndRunApplicationReply;
        }
    }

    public class RunAuthorizationCenterRequest : AgentMessage
    {
        public string DesktopName { get; set; }

        public RunAuthorizationCenterRequest()
        {
            MessageType = MessageID.RunAuthorizationCenterRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            DesktopName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(DesktopName='{0}')",
                Utilities.NoneIfNullOrEmpty(DesktopName));
        }
    }

    public class RunAuthorizationCenterReply : AgentMessage
    {
        public RunAuthorizationCenterReply()
        {
            MessageType = MessageID.RunAuthorizationCenterReply;
        }
    }

    public class GetRolesForApplicationExRequest : AgentMessage
    {
        public string Application { get; set; }
        public string Arguments { get; set; }
        public string RoleArgument { get; set; }
        public string LocalRoleArgument { get; set; }
        public List<string> NetworkRoleArguments { get; set; }
        public string DesktopName { get; set; }

        public GetRolesForApplicationExRequest()
        {
            MessageType = MessageID.GetRolesForApplicationExRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.Write(Arguments);
            simpleBinaryWriter.Write(RoleArgument);
            simpleBinaryWriter.Write(LocalRoleArgument);
            simpleBinaryWriter.WriteStringList(NetworkRoleArguments);
            simpleBinaryWriter.Write(DesktopName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Application = simpleBinaryReader.ReadString();
            Arguments = simpleBinaryReader.ReadString();
            RoleArgument = simpleBinaryReader.ReadString();
            LocalRoleArgument = simpleBinaryReader.ReadString();
            NetworkRoleArguments = simpleBinaryReader.ReadStringList();
            DesktopName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Application='{0}', Arguments='{1}', RoleArgument='{2}', LocalRoleArgument='{3}', NetworkRoleArguments={4}, DesktopName='{5}')",
                Utilities.NoneIfNullOrEmpty(Application), Utilities.NoneIfNullOrEmpty(Arguments), Utilities.NoneIfNullOrEmpty(RoleArgument), Utilities.NoneIfNullOrEmpty(LocalRoleArgument), NetworkRoleArguments == null ? "<none>" : NetworkRoleArguments.Count.ToString(), Utilities.NoneIfNullOrEmpty(DesktopName));
        }
    }

    public class GetRolesForApplicationExReply : AgentMessage
    {
        public List<RoleReference> RoleReferences { get; set; }
        public List<RoleReference> NetworkRoleReferences { get; set; }
        public bool IsLocalUser { get; set; }
        public string RoleNotFoundMessage { get; set; }

        public GetRolesForApplicationExReply()
        {
            MessageType = MessageID.GetRolesForApplicationExReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(RoleReferences);
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            simpleBinaryWriter.Write(IsLocalUser);
            simpleBinaryWriter.Write(RoleNotFoundMessage);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            RoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            IsLocalUser = simpleBinaryReader.ReadBool();
            RoleNotFoundMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(RoleReferences={0}, NetworkRoleReferences={1}, IsLocalUser={2}, RoleNotFoundMessage='{3}')",
                RoleReferences == null ? "<none>" : RoleReferences.Count.ToString(), NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.Count.ToString(), IsLocalUser, Utilities.NoneIfNullOrEmpty(RoleNotFoundMessage));
        }
    }

    public class DumpCacheRequest : AgentMessage
    {
        public DumpCacheRequest()
        {
            MessageType = MessageID.DumpCacheRequest;
        }
    }

    public class DumpCacheReply : AgentMessage
    {
        public List<CacheEntryInfo<SamName>> Sids { get; set; }
        public List<CacheEntryInfo<SamName>> SidsNonExpiring { get; set; }
        public List<CacheEntryInfo<SerializableSid>> Names { get; set; }
        public List<CacheEntryInfo<SerializableSid>> NamesNonExpiring { get; set; }
        public List<CacheEntryInfo<Assignee>> Assignees { get; set; }
        public List<RoleAssignmentList> LocalRoleAssignmentsList { get; set; }
        public List<CacheEntryInfo<RoleAssignmentList>> RoleAssignmentsList { get; set; }
        public List<CacheEntryInfo<RoleDefinition>> RoleDefinitions { get; set; }
        public List<CacheEntryInfo<Right>> Rights { get; set; }
        public List<CacheEntryInfo<AccessTokenInfo>> AccessTokenInfoList { get; set; }
        public List<CacheEntryInfo<AccessTokenInfo>> AccessTokenInfoListNonExpiring { get; set; }
        public List<Zone> ZoneHierarchy { get; set; }
        public List<RecentLogonInfo> RecentLogonInfoList { get; set; }

        public DumpCacheReply()
        {
            MessageType = MessageID.DumpCacheReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(Sids);
            simpleBinaryWriter.WriteList(SidsNonExpiring);
            simpleBinaryWriter.WriteList(Names);
            simpleBinaryWriter.WriteList(NamesNonExpiring);
            simpleBinaryWriter.WriteList(Assignees);
            simpleBinaryWriter.WriteList(LocalRoleAssignmentsList);
            simpleBinaryWriter.WriteList(RoleAssignmentsList);
            simpleBinaryWriter.WriteList(RoleDefinitions);
            simpleBinaryWriter.WriteList(Rights);
            simpleBinaryWriter.WriteList(AccessTokenInfoList);
            simpleBinaryWriter.WriteList(AccessTokenInfoListNonExpiring);
            simpleBinaryWriter.WriteList(ZoneHierarchy);
            simpleBinaryWriter.WriteList(RecentLogonInfoList);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Sids = simpleBinaryReader.ReadList<CacheEntryInfo<SamName>>();
            SidsNonExpiring = simpleBinaryReader.ReadList<CacheEntryInfo<SamName>>();
            Names = simpleBinaryReader.ReadList<CacheEntryInfo<SerializableSid>>();
            NamesNonExpiring = simpleBinaryReader.ReadList<CacheEntryInfo<SerializableSid>>();
            Assignees = simpleBinaryReader.ReadList<CacheEntryInfo<Assignee>>();
            LocalRoleAssignmentsList = simpleBinaryReader.ReadList<RoleAssignmentList>();
            RoleAssignmentsList = simpleBinaryReader.ReadList<CacheEntryInfo<RoleAssignmentList>>();
            RoleDefinitions = simpleBinaryReader.ReadList<CacheEntryInfo<RoleDefinition>>();
            Rights = simpleBinaryReader.ReadList<CacheEntryInfo<Right>>();
            AccessTokenInfoList = simpleBinaryReader.ReadList<CacheEntryInfo<AccessTokenInfo>>();
            AccessTokenInfoListNonExpiring = simpleBinaryReader.ReadList<CacheEntryInfo<AccessTokenInfo>>();
            ZoneHierarchy = simpleBinaryReader.ReadList<Zone>();
            RecentLogonInfoList = simpleBinaryReader.ReadList<RecentLogonInfo>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Sids={0}, SidsNonExpiring={1}, Names={2}, NamesNonExpiring={3}, Assignees={4}, LocalRoleAssignmentsList={5}, RoleAssignmentsList={6}, RoleDefinitions={7}, Rights={8}, AccessTokenInfoList={9}, AccessTokenInfoListNonExpiring={10}, ZoneHierarchy={11}, RecentLogonInfoList={12})",
                Sids == null ? "<none>" : Sids.Count.ToString(), SidsNonExpiring == null ? "<none>" : SidsNonExpiring.Count.ToString(), Names == null ? "<none>" : Names.Count.ToString(), NamesNonExpiring == null ? "<none>" : NamesNonExpiring.Count.ToString(), Assignees == null ? "<none>" : Assignees.Count.ToString(), LocalRoleAssignmentsList == null ? "<none>" : LocalRoleAssignmentsList.Count.ToString(), RoleAssignmentsList == null ? "<none>" : RoleAssignmentsList.Count.ToString(), RoleDefinitions == null ? "<none>" : RoleDefinitions.Count.ToString(), Rights == null ? "<none>" : Rights.Count.ToString(), AccessTokenInfoList == null ? "<none>" : AccessTokenInfoList.Count.ToString(), AccessTokenInfoListNonExpiring == null ? "<none>" : AccessTokenInfoListNonExpiring.Count.ToString(), ZoneHierarchy == null ? "<none>" : ZoneHierarchy.Count.ToString(), RecentLogonInfoList == null ? "<none>" : RecentLogonInfoList.Count.ToString());
        }
    }

    public class RefreshCacheRequest : AgentMessage
    {
        public RefreshCacheRequest()
        {
            MessageType = MessageID.RefreshCacheRequest;
        }
    }

    public class RefreshCacheReply : AgentMessage
    {
        public RefreshCacheReply()
        {
            MessageType = MessageID.RefreshCacheReply;
        }
    }

    public class LoadProxyCredentialsRequest : AgentMessage
    {
        public string ProxyUrl { get; set; }
        public bool WithPassword { get; set; }

        public LoadProxyCredentialsRequest()
        {
            MessageType = MessageID.LoadProxyCredentialsRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProxyUrl);
            simpleBinaryWriter.Write(WithPassword);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProxyUrl = simpleBinaryReader.ReadString();
            WithPassword = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ProxyUrl='{0}', WithPassword={1})",
                Utilities.NoneIfNullOrEmpty(ProxyUrl), WithPassword);
        }
    }

    public class LoadProxyCredentialsReply : AgentMessage
    {
        public string UserName { get; set; }
        public string EncryptedPassword { get; set; }

        public LoadProxyCredentialsReply()
        {
            MessageType = MessageID.LoadProxyCredentialsReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(EncryptedPassword);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            UserName = simpleBinaryReader.ReadString();
            EncryptedPassword = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(UserName='{0}', EncryptedPassword='{1}')",
                Utilities.NoneIfNullOrEmpty(UserName), Utilities.NoneIfNullOrEmpty(EncryptedPassword));
        }
    }

    public class RunAsRoleGracePeriodStatusRequest : AgentMessage
    {
        public RunAsRoleGracePeriodStatusRequest()
        {
            MessageType = MessageID.RunAsRoleGracePeriodStatusRequest;
        }
    }

    public class RunAsRoleGracePeriodStatusReply : AgentMessage
    {
        public TimeSpan MFAGracePeriodRemainingTime { get; set; }
        public TimeSpan WindowsAuthGracePeriodRemainingTime { get; set; }

        public RunAsRoleGracePeriodStatusReply()
        {
            MessageType = MessageID.RunAsRoleGracePeriodStatusReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(MFAGracePeriodRemainingTime);
            simpleBinaryWriter.Write(WindowsAuthGracePeriodRemainingTime);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            MFAGracePeriodRemainingTime = simpleBinaryReader.ReadTimeSpan();
            WindowsAuthGracePeriodRemainingTime = simpleBinaryReader.ReadTimeSpan();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MFAGracePeriodRemainingTime={0}, WindowsAuthGracePeriodRemainingTime={1})",
                MFAGracePeriodRemainingTime, WindowsAuthGracePeriodRemainingTime);
        }
    }

    public class RunAsRoleSuspendGracePeriodRequest : AgentMessage
    {
        public bool MFACategory { get; set; }
        public bool WindowsAuthCategory { get; set; }

        public RunAsRoleSuspendGracePeriodRequest()
        {
            MessageType = MessageID.RunAsRoleSuspendGracePeriodRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(MFACategory);
            simpleBinaryWriter.Write(WindowsAuthCategory);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            MFACategory = simpleBinaryReader.ReadBool();
            WindowsAuthCategory = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MFACategory={0}, WindowsAuthCategory={1})",
                MFACategory, WindowsAuthCategory);
        }
    }

    public class GetEncryptPropertyRequest : AgentMessage
    {
        public GetEncryptPropertyRequest()
        {
            MessageType = MessageID.GetEncryptPropertyRequest;
        }
    }

    public class GetEncryptPropertyReply : AgentMessage
    {
        public AuthenticationPackage.EncryptProperty Property { get; set; }

        public GetEncryptPropertyReply()
        {
            MessageType = MessageID.GetEncryptPropertyReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Property);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Property = simpleBinaryReader.Read<AuthenticationPackage.EncryptProperty>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Property={0})",
                Property);
        }
    }

    public class JustifyPrivilegeRequest : AgentMessage
    {
        public Justification Justification { get; set; }

        public JustifyPrivilegeRequest()
        {
            MessageType = MessageID.JustifyPrivilegeRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Justification);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Justification = simpleBinaryReader.Read<Justification>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Justification={0})",
                Justification);
        }
    }

    public class JustifyPrivilegeReply : AgentMessage
    {
        public bool Result { get; set; }
        public string ErrorMessage { get; set; }
        public int ProcessId { get; set; }
        public int ThreadId { get; set; }
        public IntPtr ProcessHandle { get; set; }

        public JustifyPrivilegeReply()
        {
            MessageType = MessageID.JustifyPrivilegeReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Result);
            simpleBinaryWriter.Write(ErrorMessage);
            simpleBinaryWriter.Write(ProcessId);
            simpleBinaryWriter.Write(ThreadId);
            simpleBinaryWriter.Write(ProcessHandle.ToInt64());
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Result = simpleBinaryReader.ReadBool();
            ErrorMessage = simpleBinaryReader.ReadString();
            ProcessId = simpleBinaryReader.ReadInt32();
            ThreadId = simpleBinaryReader.ReadInt32();
            ProcessHandle = new IntPtr(simpleBinaryReader.ReadInt64());
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Result={0}, ErrorMessage='{1}', ProcessId={2}, ThreadId={3}, ProcessHandle={4})",
                Result, Utilities.NoneIfNullOrEmpty(ErrorMessage), ProcessId, ThreadId, ProcessHandle);
        }
    }

}
