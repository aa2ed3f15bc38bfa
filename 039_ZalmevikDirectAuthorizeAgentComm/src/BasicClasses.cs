/*
 * Converts agent request and reply messages to bytes and back. Every message on the wire starts
 * with a 16-bit message ID. AgentMessage.Serialize writes that ID, and DeserializeMessage reads
 * it, builds the matching concrete class from a fixed switch, and falls back to registered
 * creators for IDs the switch does not handle. The chosen object then reads the rest of its fields
 * from the same reader. Subclasses set MessageType in their constructors, call the base Serialize
 * before writing their own fields, and read those fields back in the same order without reading
 * the ID again. GenericClassMessage carries one arbitrary Serializable by writing its runtime type
 * name ahead of its data and rebuilding it by reflection over the loaded assemblies.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalmevik.DirectAuthorize.Agent.Common {
    /// <summary>
    /// Base of the requests and replies exchanged with the agent. It owns the ID prefix of the wire
    /// format and the static registry of creators that extend DeserializeMessage beyond its
    /// built-in switch.
    /// </summary>
    public abstract class AgentMessage : Serializable {
        /// <summary>
        /// Registers a creator that DeserializeMessage asks, in registration order, about any ID
        /// its switch does not handle. The list is static, so a creator stays active for every
        /// later deserialization in the process until RemoveMessageCreator is called. Adding the
        /// same instance twice stores it twice.
        /// </summary>
        public static void AddMessageCreator(IAgentMessageCreator c) {
            m_AgentMessageCreators.Add(c);
        }
        /// <summary>
        /// List.Remove drops only the first matching entry, so an instance added twice needs two
        /// calls. Removing an instance that was never added changes nothing.
        /// </summary>
        public static void RemoveMessageCreator(IAgentMessageCreator c) {
            m_AgentMessageCreators.Remove(c);
        }
        /// <summary>
        /// Wire IDs, stored as the first ushort of every message. Most replies use their request's
        /// value with the 0x8000 bit of ReplyFlag set: IsLogonPermittedRequest 0x02 becomes
        /// IsLogonPermittedReply 0x8002. Some requests, such as SaveMfaPasscodeRequest 0x40F and
        /// SaveYubiKeyInfoRequest 0x410, have no reply value declared here.
        /// </summary>
        public enum MessageID : ushort {
            AgentErrorRequestNotUsed = 0x01,
            IsLogonPermittedRequest = 0x02,
            GetLogonInfoRequest = 0x03,
            GetRunAsAccessTokenRequest = 0x04,
            IsTargetDzEnabledRequest = 0x05,
            SetServerRequestedRolesRequest = 0x06,
            GetServerAccessTokenRequest = 0x07,
            SetLoopBackInfoRequest = 0x08,
            GetApplicationLogonAccessTokenRequest = 0x09,
            ClearLogonInfoRequest = 0x0a,
            GetNetworkSessionAccessTokenRequest = 0x0b,
            GetLoopBackClientLogonInfoRequest = 0x0c,
            SetExitWindowsRequest = 0x0d,
            AddLogonFailureAuditTrailRequest = 0x0e,
            IsElevatedLocalAdminProcessRequest = 0x0f,
            StartAuthenticationRequest = 0x11,
            AdvanceAuthenticationRequest = 0x12,
            MfaLoginRequest = 0x13,
            ClearMfaLoginSessionRequest = 0x14,
            SwitchDesktopSessionRequest = 0x17,
            GetMfaOfflineInfoRequest = 0x18,
            AccountOperationRequest = 0x19,
            IsPsRemotePermittedRequest = 0x1A,
            LogonAuditTrailRequest = 0x1B,
            PsRemoteSessionChangedRequest = 0x1C,
            GetDomainConnectedRequest = 0x1D,
            GetActiveDesktopRequest = 0x1E,
            PsRemoteCommandExecutionRequest = 0x1F,
            /// <summary>
            /// Values from 0x3e9 upward form a second numbering range, and the reply rule still
            /// holds there: FlushCacheRequest 0x3f5 pairs with FlushCacheReply 0x83f5.
            /// </summary>
            GetRolesRequest = 0x3e9,
            GetDiagnosticsRequest = 0x3ec,
            GetOfflineMfaDiagnosticsRequest = 0x3ed,
            ClearDesktopInfoRequest = 0x3ee,
            GetAllDesktopsRequest = 0x3ef,
            ValidateDzTrayRequest = 0x3f0,
            RunDzTrayRequest = 0x3f1,
            GetAuditStateRequest = 0x3f2,
            GetAuthorizationInfoRequest = 0x3f3,
            GetAuthorizationInfoExRequest = 0x3f4,
            FlushCacheRequest = 0x3f5,
            GetAgentStateRequest = 0x3f6,
            ResumeApplicationRequest = 0x3f7,
            EndRunApplicationRequest = 0x3f8,
            StartSwitchDesktopRequest = 0x3f9,
            RunAuthorizationCenterRequest = 0x3fa,
            GetRolesForApplicationExRequest = 0x3fb,
            DumpCacheRequest = 0x3fc,
            RefreshCacheRequest = 0x3fd,
            NotifyZoneChangeRequest = 0x3fe,
            SaveProxyCredentialsRequest = 0x3ff,
            LoadProxyCredentialsRequest = 0x400,
            ScreenSaverActivationRequest = 0x401,
            RunAsRoleGracePeriodStatusRequest = 0x402,
            RunAsRoleSuspendGracePeriodRequest = 0x403,
            RemoveProxyCredentialsRequest = 0x404,
            NotifyPersonalizeChangeRequest = 0x405,
            NotifyUnpersonalizeChangeRequest = 0x406,
            NotifyTenantChangeRequest = 0x407,
            /// <summary>
            /// Written in decimal. 1032 equals 0x408, which sits between 0x407 and 0x409 and pairs
            /// with NotifyUnpersonalizeDeviceReply 0x8408.
            /// </summary>
            NotifyUnpersonalizeDeviceRequest = 1032,
            GetEncryptPropertyRequest = 0x409,
            RemoveRunAsSessionRequest = 0x40A,
            StartPrivilegeElevationRequest = 0x40B,
            ElevatePrivilegeRequest = 0x40C,
            AuthenticatePrivilegeRequest = 0x40D,
            JustifyPrivilegeRequest = 0x40E,
            SaveMfaPasscodeRequest = 0x40F,
            SaveYubiKeyInfoRequest = 0x410,
            SaveMfaRequest = 0x411,
            SyncZoneManagedLocalAccountsRequest = 0x412,
            /// <summary>
            /// The IDs from StartAlternativeAuthRequest 0x44D to GetAuthentionSourcesRequest 0x450,
            /// and their replies 0x844D to 0x8450, have no case in DeserializeMessage. They can
            /// only be decoded through a registered IAgentMessageCreator.
            /// </summary>
            StartAlternativeAuthRequest = 0x44D,
            AdvanceAlternativeAuthRequest = 0x44E,
            CloseAlternativeAuthRequest = 0x44F,
            GetAuthentionSourcesRequest = 0x450,
            SaveRadiusSharedSecretRequest = 0x451,
            GetVaultedAccountsRequest = 0x452,
            RunWithVaultedAccountRequest = 0x453,
            AuthenticateRunWithVaultedAccountRequest = 0x454,
            RemoveRunWithVaultedAccountSessionRequest = 0x455,
            GetRunWithVaultedAccGracePeriodStatusRequest = 0x456,
            ClearRunWithVaultedAccGracePeriodCacheRequest = 0x457,
            /// <summary>
            /// ReplyFlag has no case of its own in DeserializeMessage. Reading 0x8000 as an ID
            /// therefore reaches the registered creators, and it throws if none of them handles it.
            /// </summary>
            ReplyFlag = 0x8000,
            AgentErrorReply = 0x8001,
            IsLogonPermittedReply = 0x8002,
            GetLogonInfoReply = 0x8003,
            GetRunAsAccessTokenReply = 0x8004,
            IsTargetDzEnabledReply = 0x8005,
            SetServerRequestedRolesReply = 0x8006,
            GetServerAccessTokenReply = 0x8007,
            SetLoopBackInfoReply = 0x8008,
            GetApplicationLogonAccessTokenReply = 0x8009,
            ClearLogonInfoReply = 0x800a,
            GetNetworkSessionAccessTokenReply = 0x800b,
            GetLoopBackClientLogonInfoReply = 0x800c,
            SetExitWindowsReply = 0x800d,
            AddLogonFailureAuditTrailReply = 0x800e,
            IsElevatedLocalAdminProcessReply = 0x800f,
            StartAuthenticationReply = 0x8011,
            AdvanceAuthenticationReply = 0x8012,
            MfaLoginReply = 0x8013,
            ClearMfaLoginSessionReply = 0x8014,
            PsRemoteSessionChangedReply = 0x801C,
            GetMfaOfflineInfoReply = 0x8018,
            AccountOperationReply = 0x8019,
            IsPsRemotePermittedReply = 0x801A,
            LogonAuditTrailReply = 0x801B,
            /// <summary>
            /// Listed out of numeric order. Each member's explicit number fixes its wire value, so
            /// the position in the list does not affect the format.
            /// </summary>
            SaveMfaReply = 0x8411,
            GetDomainConnectedReply = 0x801D,
            GetActiveDesktopReply = 0x801E,
            PsRemoteCommandExecutionReply = 0x801F,
            GetRolesReply = 0x83e9,
            GetDiagnosticsReply = 0x83ec,
            GetOfflineMfaDiagnosticsReply = 0x83ed,
            ClearDesktopInfoReply = 0x83ee,
            GetAllDesktopsReply = 0x83ef,
            ValidateDzTrayReply = 0x83f0,
            RunDzTrayReply = 0x83f1,
            GetAuditStateReply = 0x83f2,
            GetAuthorizationInfoReply = 0x83f3,
            GetAuthorizationInfoExReply = 0x83f4,
            FlushCacheReply = 0x83f5,
            GetAgentStateReply = 0x83f6,
            ResumeApplicationReply = 0x83f7,
            EndRunApplicationReply = 0x83f8,
            StartSwitchDesktopReply = 0x83f9,
            RunAuthorizationCenterReply = 0x83fa,
            GetRolesForApplicationExReply = 0x83fb,
            DumpCacheReply = 0x83fc,
            RefreshCacheReply = 0x83fd,
            NotifyZoneChangeReply = 0x83fe,
            SwitchDesktopSessionReply = 0x8017,
            SaveProxyCredentialsReply = 0x83ff,
            LoadProxyCredentialsReply = 0x8400,
            RemoveProxyCredentialsReply = 0x8404,
            ScreenSaverActivationReply = 0x8401,
            RunAsRoleGracePeriodStatusReply = 0x8402,
            RunAsRoleSuspendGracePeriodReply = 0x8403,
            NotifyPersonalizeChangeReply = 0x8405,
            NotifyUnpersonalizeChangeReply = 0x8406,
            NotifyTenantChangeReply = 0x8407,
            NotifyUnpersonalizeDeviceReply = 0x8408,
            GetEncryptPropertyReply = 0x8409,
            RemoveRunAsSessionReply = 0x840A,
            StartPrivilegeElevationReply = 0x840B,
            ElevatePrivilegeReply = 0x840C,
            AuthenticatePrivilegeReply = 0x840D,
            JustifyPrivilegeReply = 0x840E,
            StartAlternativeAuthReply = 0x844D,
            AdvanceAlternativeAuthReply = 0x844E,
            CloseAlternativeAuthReply = 0x844F,
            GetAuthentionSourcesReply = 0x8450,
            SaveRadiusSharedSecretReply = 0x8451,
            SyncZoneManagedLocalAccountsReply = 0x8412,
            GetVaultedAccountsReply = 0x8452,
            RunWithVaultedAccountReply = 0x8453,
            AuthenticateRunWithVaultedAccountReply = 0x8454,
            RemoveRunWithVaultedAccountSessionReply = 0x8455,
            GetRunWithVaultedAccGracePeriodStatusReply = 0x8456,
            ClearRunWithVaultedAccGracePeriodCacheReply = 0x8457
        }
        /// <summary>
        /// Set in the subclass constructor and written by Serialize as the message prefix. The
        /// Deserialize overrides shown leave it alone, because the constructor already assigned the
        /// same value that DeserializeMessage matched.
        /// </summary>
        protected MessageID MessageType;

        /// <summary>
        /// Reads one message from the stream: a ushort ID, then the fields of the matching class.
        /// An ID that neither the switch nor any registered creator recognizes throws before any
        /// payload byte is read. Otherwise the stream is left wherever the chosen class's
        /// Deserialize stops reading.
        /// </summary>
        public static AgentMessage DeserializeMessage(Stream stream) {
            // This one reader is used for the ID and is also passed to Deserialize below, so the
            // ID and payload are read as one continuous sequence.
            SimpleBinaryReader simpleBinaryReader = new SimpleBinaryReader(stream);
            AgentMessage agentMessage;
            // The cast accepts any 16-bit value, including values not declared in MessageID, and
            // such values fall to the default branch. For example, a value of 0x83e9 selects
            // GetRolesReply.
            MessageID type = (MessageID)simpleBinaryReader.ReadUInt16();
            // The switch only constructs an empty object, whose constructor has already set
            // MessageType. All field reading happens once, after the switch.
            switch (type) {
            case MessageID.AgentErrorReply:
                agentMessage = new AgentErrorReply();
                break;
            case MessageID.IsLogonPermittedRequest:
                agentMessage = new IsLogonPermittedRequest();
                break;
            case MessageID.IsLogonPermittedReply:
                agentMessage = new IsLogonPermittedReply();
                break;
            case MessageID.GetRolesRequest:
                agentMessage = new GetRolesRequest();
                break;
            case MessageID.GetRolesReply:
                agentMessage = new GetRolesReply();
                break;
            case MessageID.IsTargetDzEnabledRequest:
                agentMessage = new IsTargetDzEnabledRequest();
                break;
            case MessageID.IsTargetDzEnabledReply:
                agentMessage = new IsTargetDzEnabledReply();
                break;
            case MessageID.GetLogonInfoRequest:
                agentMessage = new GetLogonInfoRequest();
                break;
            case MessageID.GetLogonInfoReply:
                agentMessage = new GetLogonInfoReply();
                break;
            case MessageID.SetServerRequestedRolesRequest:
                agentMessage = new SetServerRequestedRolesRequest();
                break;
            case MessageID.SetServerRequestedRolesReply:
                agentMessage = new SetServerRequestedRolesReply();
                break;
            case MessageID.GetServerAccessTokenRequest:
                agentMessage = new GetServerAccessTokenRequest();
                break;
            case MessageID.GetServerAccessTokenReply:
                agentMessage = new GetServerAccessTokenReply();
                break;
            case MessageID.GetRunAsAccessTokenRequest:
                agentMessage = new GetRunAsAccessTokenRequest();
                break;
            case MessageID.GetRunAsAccessTokenReply:
                agentMessage = new GetRunAsAccessTokenReply();
                break;
            case MessageID.GetDiagnosticsRequest:
                agentMessage = new GetDiagnosticsRequest();
                break;
            case MessageID.GetDiagnosticsReply:
                agentMessage = new GetDiagnosticsReply();
                break;
            case MessageID.GetOfflineMfaDiagnosticsRequest:
                agentMessage = new GetOfflineMfaDiagnosticsRequest();
                break;
            case MessageID.GetOfflineMfaDiagnosticsReply:
                agentMessage = new GetOfflineMfaDiagnosticsReply();
                break;
            case MessageID.SaveProxyCredentialsRequest:
                agentMessage = new SaveProxyCredentialsRequest();
                break;
            case MessageID.LoadProxyCredentialsRequest:
                agentMessage = new LoadProxyCredentialsRequest();
                break;
            case MessageID.RemoveProxyCredentialsRequest:
                agentMessage = new RemoveProxyCredentialsRequest();
                break;
            case MessageID.SaveProxyCredentialsReply:
                agentMessage = new SaveProxyCredentialsReply();
                break;
            case MessageID.LoadProxyCredentialsReply:
                agentMessage = new LoadProxyCredentialsReply();
                break;
            case MessageID.RemoveProxyCredentialsReply:
                agentMessage = new RemoveProxyCredentialsReply();
                break;
            case MessageID.ClearDesktopInfoRequest:
                agentMessage = new ClearDesktopInfoRequest();
                break;
            case MessageID.GetAllDesktopsRequest:
                agentMessage = new GetAllDesktopsRequest();
                break;
            case MessageID.ClearDesktopInfoReply:
                agentMessage = new ClearDesktopInfoReply();
                break;
            case MessageID.GetAllDesktopsReply:
                agentMessage = new GetAllDesktopsReply();
                break;
            case MessageID.ValidateDzTrayRequest:
                agentMessage = new ValidateDzTrayRequest();
                break;
            case MessageID.ValidateDzTrayReply:
                agentMessage = new ValidateDzTrayReply();
                break;
            case MessageID.RunDzTrayRequest:
                agentMessage = new RunDzTrayRequest();
                break;
            case MessageID.RunDzTrayReply:
                agentMessage = new RunDzTrayReply();
                break;
            case MessageID.GetAuditStateRequest:
                agentMessage = new GetAuditStateRequest();
                break;
            case MessageID.GetAuditStateReply:
                agentMessage = new GetAuditStateReply();
                break;
            case MessageID.SetLoopBackInfoRequest:
                agentMessage = new SetLoopBackInfoRequest();
                break;
            case MessageID.SetLoopBackInfoReply:
                agentMessage = new SetLoopBackInfoReply();
                break;

            case MessageID.GetApplicationLogonAccessTokenRequest:
                agentMessage = new GetApplicationLogonAccessTokenRequest();
                break;

            case MessageID.GetApplicationLogonAccessTokenReply:
                agentMessage = new GetApplicationLogonAccessTokenReply();
                break;

            case MessageID.GetAuthorizationInfoRequest:
                agentMessage = new GetAuthorizationInfoRequest();
                break;
            case MessageID.GetAuthorizationInfoReply:
                agentMessage = new GetAuthorizationInfoReply();
                break;

            case MessageID.GetAuthorizationInfoExRequest:
                agentMessage = new GetAuthorizationInfoExRequest();
                break;
            case MessageID.GetAuthorizationInfoExReply:
                agentMessage = new GetAuthorizationInfoExReply();
                break;

            case MessageID.ClearLogonInfoRequest:
                agentMessage = new ClearLogonInfoRequest();
                break;
            case MessageID.ClearLogonInfoReply:
                agentMessage = new ClearLogonInfoReply();
                break;

            case MessageID.GetNetworkSessionAccessTokenRequest:
                agentMessage = new GetNetworkSessionAccessTokenRequest();
                break;
            case MessageID.GetNetworkSessionAccessTokenReply:
                agentMessage = new GetNetworkSessionAccessTokenReply();
                break;
            case MessageID.GetLoopBackClientLogonInfoRequest:
                agentMessage = new GetLoopBackClientLogonInfoRequest();
                break;
            case MessageID.GetLoopBackClientLogonInfoReply:
                agentMessage = new GetLoopBackClientLogonInfoReply();
                break;
            case MessageID.SetExitWindowsRequest:
                agentMessage = new SetExitWindowsRequest();
                break;
            case MessageID.SetExitWindowsReply:
                agentMessage = new SetExitWindowsReply();
                break;
            case MessageID.SwitchDesktopSessionRequest:
                agentMessage = new SwitchDesktopSessionRequest();
                break;
            case MessageID.SwitchDesktopSessionReply:
                agentMessage = new SwitchDesktopSessionReply();
                break;
            case MessageID.AddLogonFailureAuditTrailRequest:
                agentMessage = new AddLogonFailureAuditTrailRequest();
                break;
            case MessageID.AddLogonFailureAuditTrailReply:
                agentMessage = new AddLogonFailureAuditTrailReply();
                break;

            case MessageID.FlushCacheRequest:
                agentMessage = new FlushCacheRequest();
                break;
            case MessageID.FlushCacheReply:
                agentMessage = new FlushCacheReply();
                break;

            case MessageID.GetAgentStateRequest:
                agentMessage = new GetAgentStateRequest();
                break;
            case MessageID.GetAgentStateReply:
                agentMessage = new GetAgentStateReply();
                break;

            case MessageID.ResumeApplicationRequest:
                agentMessage = new ResumeApplicationRequest();
                break;
            case MessageID.ResumeApplicationReply:
                agentMessage = new ResumeApplicationReply();
                break;

            case MessageID.EndRunApplicationRequest:
                agentMessage = new EndRunApplicationRequest();
                break;
            case MessageID.EndRunApplicationReply:
                agentMessage = new EndRunApplicationReply();
                break;

            case MessageID.StartSwitchDesktopRequest:
                agentMessage = new StartSwitchDesktopRequest();
                break;
            case MessageID.StartSwitchDesktopReply:
                agentMessage = new StartSwitchDesktopReply();
                break;

            case MessageID.RunAuthorizationCenterRequest:
                agentMessage = new RunAuthorizationCenterRequest();
                break;
            case MessageID.RunAuthorizationCenterReply:
                agentMessage = new RunAuthorizationCenterReply();
                break;

            case MessageID.GetRolesForApplicationExRequest:
                agentMessage = new GetRolesForApplicationExRequest();
                break;
            case MessageID.GetRolesForApplicationExReply:
                agentMessage = new GetRolesForApplicationExReply();
                break;
            case MessageID.DumpCacheRequest:
                agentMessage = new DumpCacheRequest();
                break;
            case MessageID.DumpCacheReply:
                agentMessage = new DumpCacheReply();
                break;

            case MessageID.RefreshCacheRequest:
                agentMessage = new RefreshCacheRequest();
                break;
            case MessageID.RefreshCacheReply:
                agentMessage = new RefreshCacheReply();
                break;
            case MessageID.IsElevatedLocalAdminProcessRequest:
                agentMessage = new IsElevatedLocalAdminProcessRequest();
                break;
            case MessageID.IsElevatedLocalAdminProcessReply:
                agentMessage = new IsElevatedLocalAdminProcessReply();
                break;
            case MessageID.NotifyZoneChangeRequest:
                agentMessage = new NotifyZoneChangeRequest();
                break;
            case MessageID.NotifyZoneChangeReply:
                agentMessage = new NotifyZoneChangeReply();
                break;

            case MessageID.StartAuthenticationRequest:
                agentMessage = new StartAuthenticationRequest();
                break;
            case MessageID.StartAuthenticationReply:
                agentMessage = new StartAuthenticationReply();
                break;

            case MessageID.AdvanceAuthenticationRequest:
                agentMessage = new AdvanceAuthenticationRequest();
                break;

            case MessageID.AdvanceAuthenticationReply:
                agentMessage = new AdvanceAuthenticationReply();
                break;
            case MessageID.MfaLoginRequest:
                agentMessage = new MfaLoginRequest();
                break;
            case MessageID.MfaLoginReply:
                agentMessage = new MfaLoginReply();
                break;

            case MessageID.ClearMfaLoginSessionRequest:
                agentMessage = new ClearMfaLoginSessionRequest();
                break;
            case MessageID.ClearMfaLoginSessionReply:
                agentMessage = new ClearMfaLoginSessionReply();
                break;

            case MessageID.PsRemoteSessionChangedRequest:
                agentMessage = new PsRemoteSessionChangedRequest();
                break;
            case MessageID.PsRemoteSessionChangedReply:
                agentMessage = new PsRemoteSessionChangedReply();
                break;

            // SaveMfaPasscodeRequest and SaveYubiKeyInfoRequest are built here, but no reply with
            // their reply-flagged IDs is declared. The only SaveMfa reply the switch handles is
            // SaveMfaReply 0x8411.
            case MessageID.SaveMfaPasscodeRequest:
                agentMessage = new SaveMfaPasscodeRequest();
                break;
            case MessageID.SaveMfaReply:
                agentMessage = new SaveMfaReply();
                break;
            case MessageID.SaveMfaRequest:
                agentMessage = new SaveMfaRequest();
                break;
            case MessageID.SaveYubiKeyInfoRequest:
                agentMessage = new SaveYubiKeyInfoRequest();
                break;
            case MessageID.GetMfaOfflineInfoRequest:
                agentMessage = new GetMfaOfflineInfoRequest();
                break;
            case MessageID.GetMfaOfflineInfoReply:
                agentMessage = new GetMfaOfflineInfoReply();
                break;

            case MessageID.ScreenSaverActivationRequest:
                agentMessage = new ScreenSaverActivationRequest();
                break;
            case MessageID.ScreenSaverActivationReply:
                agentMessage = new ScreenSaverActivationReply();
                break;

            case MessageID.RunAsRoleGracePeriodStatusRequest:
                agentMessage = new RunAsRoleGracePeriodStatusRequest();
                break;
            case MessageID.RunAsRoleGracePeriodStatusReply:
                agentMessage = new RunAsRoleGracePeriodStatusReply();
                break;
            case MessageID.RunAsRoleSuspendGracePeriodRequest:
                agentMessage = new RunAsRoleSuspendGracePeriodRequest();
                break;
            case MessageID.RunAsRoleSuspendGracePeriodReply:
                agentMessage = new RunAsRoleSuspendGracePeriodReply();
                break;
            case MessageID.NotifyPersonalizeChangeRequest:
                agentMessage = new NotifyPersonalizeChangeRequest();
                break;
            case MessageID.NotifyPersonalizeChangeReply:
                agentMessage = new NotifyPersonalizeChangeReply();
                break;
            case MessageID.NotifyUnpersonalizeChangeRequest:
                agentMessage = new NotifyUnpersonalizeChangeRequest();
                break;
            case MessageID.NotifyUnpersonalizeChangeReply:
                agentMessage = new NotifyUnpersonalizeChangeReply();
                break;
            case MessageID.NotifyUnpersonalizeDeviceRequest:
                agentMessage = new NotifyUnpersonalizeDeviceRequest();
                break;
            case MessageID.NotifyUnpersonalizeDeviceReply:
                agentMessage = new NotifyUnpersonalizeDeviceReply();
                break;
            case MessageID.NotifyTenantChangeRequest:
                agentMessage = new NotifyTenantChangeRequest();
                break;
            case MessageID.NotifyTenantChangeReply:
                agentMessage = new NotifyTenantChangeReply();
                break;
            case MessageID.AccountOperationRequest:
                agentMessage = new AccountOperationRequest();
                break;
            case MessageID.AccountOperationReply:
                agentMessage = new AccountOperationReply();
                break;
            case MessageID.IsPsRemotePermittedRequest:
                agentMessage = new IsPsRemotePermittedRequest();
                break;
            case MessageID.IsPsRemotePermittedReply:
                agentMessage = new IsPsRemotePermittedReply();
                break;
            case MessageID.LogonAuditTrailRequest:
                agentMessage = new LogonAuditTrailRequest();
                break;
            case MessageID.LogonAuditTrailReply:
                agentMessage = new LogonAuditTrailReply();
                break;
            case MessageID.PsRemoteCommandExecutionRequest:
                agentMessage = new PsRemoteCommandExecutionRequest();
                break;
            case MessageID.PsRemoteCommandExecutionReply:
                agentMessage = new PsRemoteCommandExecutionReply();
                break;
            case MessageID.GetEncryptPropertyRequest:
                agentMessage = new GetEncryptPropertyRequest();
                break;
            case MessageID.GetEncryptPropertyReply:
                agentMessage = new GetEncryptPropertyReply();
                break;
            case MessageID.RemoveRunAsSessionRequest:
                agentMessage = new RemoveRunAsSessionRequest();
                break;
            case MessageID.RemoveRunAsSessionReply:
                agentMessage = new RemoveRunAsSessionReply();
                break;

            case MessageID.StartPrivilegeElevationRequest:
                agentMessage = new StartPrivilegeElevationRequest();
                break;
            case MessageID.StartPrivilegeElevationReply:
                agentMessage = new StartPrivilegeElevationReply();
                break;
            case MessageID.ElevatePrivilegeRequest:
                agentMessage = new ElevatePrivilegeRequest();
                break;
            case MessageID.ElevatePrivilegeReply:
                agentMessage = new ElevatePrivilegeReply();
                break;
            case MessageID.AuthenticatePrivilegeRequest:
                agentMessage = new AuthenticatePrivilegeRequest();
                break;
            case MessageID.AuthenticatePrivilegeReply:
                agentMessage = new AuthenticatePrivilegeReply();
                break;
            case MessageID.JustifyPrivilegeRequest:
                agentMessage = new JustifyPrivilegeRequest();
                break;
            case MessageID.JustifyPrivilegeReply:
                agentMessage = new JustifyPrivilegeReply();
                break;
            case MessageID.GetDomainConnectedRequest:
                agentMessage = new GetDomainConnectedRequest();
                break;
            case MessageID.GetDomainConnectedReply:
                agentMessage = new GetDomainConnectedReply();
                break;
            case MessageID.GetActiveDesktopRequest:
                agentMessage = new GetActiveDesktopRequest();
                break;
            case MessageID.GetActiveDesktopReply:
                agentMessage = new GetActiveDesktopReply();
                break;
            case MessageID.SaveRadiusSharedSecretRequest:
                agentMessage = new SaveRadiusSharedSecretRequest();
                break;
            case MessageID.SaveRadiusSharedSecretReply:
                agentMessage = new SaveRadiusSharedSecretReply();
                break;
            case MessageID.SyncZoneManagedLocalAccountsRequest:
                agentMessage = new SyncZoneManagedLocalAccountsRequest();
                break;
            case MessageID.SyncZoneManagedLocalAccountsReply:
                agentMessage = new SyncZoneManagedLocalAccountsReply();
                break;
            case MessageID.RunWithVaultedAccountRequest:
                agentMessage = new RunWithVaultedAccountRequest();
                break;
            case MessageID.RunWithVaultedAccountReply:
                agentMessage = new RunWithVaultedAccountReply();
                break;
            case MessageID.GetVaultedAccountsRequest:
                agentMessage = new GetVaultedAccountsRequest();
                break;
            case MessageID.GetVaultedAccountsReply:
                agentMessage = new GetVaultedAccountsReply();
                break;
            case MessageID.AuthenticateRunWithVaultedAccountRequest:
                agentMessage = new AuthenticateRunWithVaultedAccountRequest();
                break;
            case MessageID.AuthenticateRunWithVaultedAccountReply:
                agentMessage = new AuthenticateRunWithVaultedAccountReply();
                break;
            case MessageID.RemoveRunWithVaultedAccountSessionRequest:
                agentMessage = new RemoveRunWithVaultedAccountSessionRequest();
                break;
            case MessageID.RemoveRunWithVaultedAccountSessionReply:
                agentMessage = new RemoveRunWithVaultedAccountSessionReply();
                break;
            case MessageID.GetRunWithVaultedAccGracePeriodStatusRequest:
                agentMessage = new GetRunWithVaultedAccGracePeriodStatusRequest();
                break;
            case MessageID.GetRunWithVaultedAccGracePeriodStatusReply:
                agentMessage = new GetRunWithVaultedAccGracePeriodStatusReply();
                break;
            case MessageID.ClearRunWithVaultedAccGracePeriodCacheRequest:
                agentMessage = new ClearRunWithVaultedAccGracePeriodCacheRequest();
                break;
            case MessageID.ClearRunWithVaultedAccGracePeriodCacheReply:
                agentMessage = new ClearRunWithVaultedAccGracePeriodCacheReply();
                break;
            // IDs without a case go to the registered creators. The first creator, in registration
            // order, that returns a non-null message wins, and later creators are not asked.
            // Registration order therefore decides between creators that claim the same ID.
            default:
                agentMessage = null;
                foreach (IAgentMessageCreator c in m_AgentMessageCreators) {
                    AgentMessage m = c.CreateMessage(type);
                    if (m != null) {
                        agentMessage = m;
                        break;
                    }
                }
                // With no creators registered, or none returning a message, the read fails here
                // and nothing past the ID has been consumed.
                if (agentMessage == null)
                    throw new Exception(SafeFormat.Format("Unknown message type {0}", type));
                break;
            }
            // Runs the class-specific field reader on the same reader. Its field order must match
            // the order in which that class's Serialize wrote the fields after the ID.
            agentMessage.Deserialize(simpleBinaryReader);
            return agentMessage;
        }
        /// <summary>
        /// Shared by every caller in the process. Static field initializers run before any static
        /// member of the class is used, so the list exists even though it is declared after
        /// DeserializeMessage.
        /// </summary>
        private static List<IAgentMessageCreator> m_AgentMessageCreators = new List<IAgentMessageCreator>();
        /// <summary>
        /// Entry point for a complete message held in memory. The MemoryStream is created read-only
        /// over the given array, so the array must begin with the message ID.
        /// </summary>
        public static AgentMessage FromByteArray(byte[] serializedMessage) {
            return DeserializeMessage(new MemoryStream(serializedMessage, false));
        }
        /// <summary>
        /// Writes only the ID. Subclasses call this first and then append their fields, giving the
        /// ID-then-payload layout that DeserializeMessage expects.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter) {
            simpleBinaryWriter.Write((ushort)MessageType);
        }
    }

    /// <summary>
    /// Wraps a single Serializable of any type. The layout written is a presence flag, then the
    /// content's full type name, then the content itself. The reader rebuilds the object by looking
    /// up that type name in the assemblies loaded in the current application domain.
    /// </summary>
    public class GenericClassMessage : Serializable {
        /// <summary>
        /// Null means there is no content: Serialize then writes only a false flag, and ToString
        /// shows (null).
        /// </summary>
        public Serializable Content { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter) {
            // The flag lets a null Content travel as one bool, and the reader stops after reading
            // false.
            simpleBinaryWriter.Write(Content != null);
            if (Content != null) {
                // Type.ToString gives the namespace-qualified name without assembly information.
                // That is the form Assembly.GetType accepts when Deserialize looks the type up.
                simpleBinaryWriter.Write(Content.GetType().ToString());
                // Hands the content to the writer's overload for Serializable objects.
                simpleBinaryWriter.Write(Content);
            }
        }

        /// <summary>
        /// Reads the presence flag, the type name, and then one more bool that must be false for
        /// the content to be built. It then tries the loaded assemblies one by one and stops at the
        /// first one where the type exists, is concrete, derives from Serializable, and
        /// deserializes without throwing. If no assembly yields such a type, an error is logged and
        /// Content keeps its previous value.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader) {
            if (simpleBinaryReader.ReadBool()) {
                string s = simpleBinaryReader.ReadString();
                // The type name is logged before the lookup, so the log shows which type a failed
                // message tried to create.
                Log.Verbose(s);
                // Only assemblies already loaded into the current domain are searched. A type in
                // an assembly that is not yet loaded is not found here.
                System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

                // A true value here skips content creation entirely: Content stays unchanged and
                // nothing more is read.
                if (!simpleBinaryReader.ReadBool()) {
                    foreach (System.Reflection.Assembly ass in assemblies) {
                        try {
                            Type contentType = ass.GetType(s);
                            // Skips to the next assembly when the name is not found there, when
                            // the type is abstract and cannot be instantiated, or when it is
                            // outside the Serializable hierarchy.
                            if (contentType == null || contentType.IsAbstract || !typeof(Serializable).IsAssignableFrom(contentType))
                                continue;
                            // CreateInstance uses the type's public parameterless constructor, and
                            // the resulting object then reads its own fields from the same reader.
                            Content = ass.CreateInstance(s) as Serializable;
                            Content.Deserialize(simpleBinaryReader);
                        } catch { continue; }
                        // Reached only after a successful create and read, so the first assembly
                        // that works ends the search.
                        return;
                    }
                    // Logged after every loaded assembly has been tried without success. No
                    // exception reaches the caller.
                    Log.Error("Failed to create instance for {0}", s);
                }
            }
        }
        /// <summary>
        /// For example, content of type A.B whose ToString returns x is shown as (A.B:x), and no
        /// content is shown as (null).
        /// </summary>
        public override string ToString() {
            if (Content == null)
                return "(null)";
            return string.Format("({0}:{1})", Content.GetType().ToString(), Content.ToString());
        }
    }

    #region Request/reply message contents
    /// <summary>
    /// Request carrying a desktop name and a force flag. After the ushort ID 0x3ee, the wire layout
    /// is DesktopName then Force, and both Serialize and Deserialize keep that order.
    /// </summary>
    public class ClearDesktopInfoRequest : AgentMessage {
        public string DesktopName { get; set; }
        public bool Force { get; set; }
        /// <summary>
        /// Fixing MessageType in the constructor lets DeserializeMessage build the object with no
        /// arguments, while Serialize still writes the right ID.
        /// </summary>
        public ClearDesktopInfoRequest() {
            MessageType = MessageID.ClearDesktopInfoRequest;
        }
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter) {
            // The base writes the ID first. Without this call the bytes would start with
            // DesktopName, and DeserializeMessage could not dispatch them.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(Force);
        }

        /// <summary>
        /// Starts at DesktopName because DeserializeMessage has already consumed the ID before
        /// calling this.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader) {
            DesktopName = simpleBinaryReader.ReadString();
            Force = simpleBinaryReader.ReadBool();
        }

        /// <summary>
        /// Log form. The desktop name is passed through Utilities.NoneIfNullOrEmpty before
        /// formatting, and Force is formatted as it stands.
        /// </summary>
        public override string ToString() {
            return SafeFormat.Format("(DesktopName='{0}', Force='{1}')", Utilities.NoneIfNullOrEmpty(DesktopName), Force);
        }
    }
    /// <summary>
    /// Reply to ClearDesktopInfoRequest. Its only payload after the ID 0x83ee is the Succeeded
    /// flag.
    /// </summary>
    public class ClearDesktopInfoReply : AgentMessage {
        /// <summary>
        /// A public field rather than a property. It is the only value carried, so a
        /// default-constructed reply reports false.
        /// </summary>
        public bool Succeeded;
        public ClearDesktopInfoReply() {
            MessageType = MessageID.ClearDesktopInfoReply;
        }
        /// <summary>
        /// Writes the ID through the base and then the flag, so the message holds just these two
        /// values.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter) {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Succeeded);
        }

        /// <summary>
        /// Reads only Succeeded, matching Serialize, because DeserializeMessage has already
        /// consumed the ID.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader) {
            Succeeded = simpleBinaryReader.ReadBool();
        }

        public override string ToString() {
            return SafeFormat.Format("(Succeeded='{0}')", Succeeded);
        }
    }
    #endregion
}
