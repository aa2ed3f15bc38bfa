using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;
using static Zalmevik.DirectAuthorize.Common.AuthenticationPackage;
using LocalGroupState = Zalmevik.DirectAuthorize.Agent.Common.LocalObjectState;
using LocalUserState = Zalmevik.DirectAuthorize.Agent.Common.LocalObjectState;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Reply with a success flag, error text, a SamName user, an AuthenticationType and an
    /// EncryptProperty; on the wire these five fields follow the base part in declaration order.
    /// </summary>
    public class RunWithVaultedAccountReply : AgentMessage
    {
        public bool Success {get; set;}
        public string ErrorMessage {get; set;}
        public SamName User {get; set;}
        public AuthenticationType AuthType {get; set;}
        public Zalmevik.DirectAuthorize.Common.AuthenticationPackage.EncryptProperty EncryptProperty {get; set;}

        /// <summary>
        /// Setting MessageType in the constructor means a freshly created instance already carries
        /// its message ID before any other field is filled.
        /// </summary>
        public RunWithVaultedAccountReply()
        {
            MessageType = MessageID.RunWithVaultedAccountReply;
        }

        /// <summary>
        /// The field order here is the wire contract: Deserialize must read the same types in the
        /// same sequence, or every later field is misread.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            
            simpleBinaryWriter.Write(Success);
            simpleBinaryWriter.Write(ErrorMessage);
            simpleBinaryWriter.Write(User);
            // The enum is narrowed to ushort and read back as UInt16, so AuthenticationType values
            // must fit in 16 bits to survive the round trip.
            simpleBinaryWriter.Write((ushort) AuthType);
            simpleBinaryWriter.Write(EncryptProperty);
        }
        
        /// <summary>
        /// Reading starts at Success without calling base.Deserialize, so the reader must already
        /// be positioned past whatever base.Serialize wrote.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Success = simpleBinaryReader.ReadBool();
            ErrorMessage = simpleBinaryReader.ReadString();
            User = simpleBinaryReader.Read<SamName>();
            // The cast back to AuthenticationType accepts any UInt16, including a number with no
            // named enum value.
            AuthType = (AuthenticationType)simpleBinaryReader.ReadUInt16();
            EncryptProperty = simpleBinaryReader.Read<EncryptProperty>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Success={0}, ErrorMessage={1}, User={2}, AuthType={3}, EncryptProperty={4})",
                Success, ErrorMessage, User, AuthType, EncryptProperty == null ? "<none>" : EncryptProperty.ToString());
        }
    }

    /// <summary>
    /// Request with no payload of its own: only the base part is written, and Deserialize reads
    /// nothing.
    /// </summary>
    public class GetRunWithVaultedAccGracePeriodStatusRequest : AgentMessage
    {
        public GetRunWithVaultedAccGracePeriodStatusRequest()
        {
            MessageType = MessageID.GetRunWithVaultedAccGracePeriodStatusRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    /// <summary>
    /// Reply giving a remaining grace period as a single TimeSpan written after the base part.
    /// </summary>
    public class GetRunWithVaultedAccGracePeriodStatusReply : AgentMessage
    {
        public TimeSpan WindowsAuthGracePeriodRemainingTime {get; set;}

        public GetRunWithVaultedAccGracePeriodStatusReply()
        {
            MessageType = MessageID.GetRunWithVaultedAccGracePeriodStatusReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);

            // Written with the writer's TimeSpan overload and read back with ReadTimeSpan; both
            // sides must keep that pairing.
            simpleBinaryWriter.Write(WindowsAuthGracePeriodRemainingTime);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            WindowsAuthGracePeriodRemainingTime = simpleBinaryReader.ReadTimeSpan();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', WindowsAuthGracePeriodRemainingTime={1})",
                MessageType.ToString(), WindowsAuthGracePeriodRemainingTime);
        }
    }

    /// <summary>
    /// Request with no fields of its own; as with the status request, only the base part goes on
    /// the wire.
    /// </summary>
    public class ClearRunWithVaultedAccGracePeriodCacheRequest : AgentMessage
    {
        public ClearRunWithVaultedAccGracePeriodCacheRequest()
        {
            MessageType = MessageID.ClearRunWithVaultedAccGracePeriodCacheRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    /// <summary>
    /// Acknowledgement with no fields; receiving it is the whole reply.
    /// </summary>
    public class ClearRunWithVaultedAccGracePeriodCacheReply : AgentMessage
    {
        public ClearRunWithVaultedAccGracePeriodCacheReply()
        {
            MessageType = MessageID.ClearRunWithVaultedAccGracePeriodCacheReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    /// <summary>
    /// Request with no fields; unlike its neighbours, its ToString returns fixed text instead of
    /// formatting MessageType.
    /// </summary>
    public class SyncZoneManagedLocalAccountsRequest : AgentMessage
    {
        public SyncZoneManagedLocalAccountsRequest()
        {
            MessageType = MessageID.SyncZoneManagedLocalAccountsRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return "(request to sync zone managed local accounts)";
        }
    }
    /// <summary>
    /// Reply carrying one free-text Message after the base part.
    /// </summary>
    public class SyncZoneManagedLocalAccountsReply : AgentMessage
    {
        public string Message { get; set; }

        public SyncZoneManagedLocalAccountsReply()
        {
            MessageType = MessageID.SyncZoneManagedLocalAccountsReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Message);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Message = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Message={1})",
                MessageType.ToString(), Message == null ? "<none>" : Message.ToString());
        }
    }

    /// <summary>
    /// Snapshot of one zone's local users and groups, with a separate nullable last-update time for
    /// each list. It derives from Serializable rather than AgentMessage, so it carries no
    /// MessageType and writes its own version number first.
    /// </summary>
    public class ZoneLocalAccounts : Serializable
    {
        /// <summary>
        /// Written as an Int16 and compared on read; raise it when the layout below changes so that
        /// readers holding a lower constant refuse the new data.
        /// </summary>
        const short Version = 1;

        public string ZoneHandle { get; set; }
        public DateTime? LocalUsersLastUpdateTime { get; set; }
        public DateTime? LocalGroupsLastUpdateTime { get; set; }
        public List<ZoneLocalUser> LocalUsers { get; set; }
        public List<ZoneLocalGroup> LocalGroups { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(ZoneHandle);
            // Both update times are nullable DateTime values; the writer overload and ReadDateTime
            // must agree on how a missing time is encoded.
            simpleBinaryWriter.Write(LocalUsersLastUpdateTime);
            simpleBinaryWriter.Write(LocalGroupsLastUpdateTime);
            // Users are written before groups, and Deserialize reads them back with ReadList in
            // the same order.
            simpleBinaryWriter.WriteList(LocalUsers);
            simpleBinaryWriter.WriteList(LocalGroups);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // The local Version shadows the constant, which is therefore reached as
            // ZoneLocalAccounts.Version. Only newer data is rejected: stored version 2 against
            // constant 1 throws IncompatibleVersionException, while stored 1 or 0 goes on to the
            // field reads.
            var Version = simpleBinaryReader.ReadInt16();
            if (Version > ZoneLocalAccounts.Version)
            {
                throw new IncompatibleVersionException(this, ZoneLocalAccounts.Version, Version);
            }

            ZoneHandle                 = simpleBinaryReader.ReadString();
            LocalUsersLastUpdateTime   = simpleBinaryReader.ReadDateTime();
            LocalGroupsLastUpdateTime  = simpleBinaryReader.ReadDateTime();
            LocalUsers                 = simpleBinaryReader.ReadList<ZoneLocalUser>();
            LocalGroups                = simpleBinaryReader.ReadList<ZoneLocalGroup>();
        }
    }

    /// <summary>
    /// One local group in a zone: name, description, member names and a state; LocalGroupState is
    /// an alias for LocalObjectState.
    /// </summary>
    public class ZoneLocalGroup : Serializable, ICloneable
    {
        const short Version = 1;

        public string Name { get; set; }
        public string Description { get; set; }
        public List<string> Members { get; set; }
        public LocalGroupState State { get; set; }

        /// <summary>
        /// True only with a non-empty Name and a State other than NotCompleted. For example, Name
        /// "Ops" with State NotCompleted gives false, and an empty Name gives false whatever the
        /// State.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return !string.IsNullOrEmpty(Name) &&
                    State != LocalGroupState.NotCompleted;
            }
        }

        /// <summary>
        /// Shallow copy: strings and the enum carry over by value, but Members is the same List
        /// instance, so adding a member through the clone also changes the original.
        /// </summary>
        public object Clone()
        {
            return new ZoneLocalGroup
            {
                Name = this.Name,
                Description = this.Description,
                Members = this.Members,
                State = this.State,
            };
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Name);
            simpleBinaryWriter.Write(Description);
            // Members goes through the string-list overload and State is widened to int;
            // Deserialize reads them back with ReadStringList and ReadInt32 in this order.
            simpleBinaryWriter.WriteStringList(Members);
            simpleBinaryWriter.Write((int)State);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Same version rule as ZoneLocalAccounts: only a stored version above
            // ZoneLocalGroup.Version throws.
            var Version = simpleBinaryReader.ReadInt16();
            if (Version > ZoneLocalGroup.Version)
            {
                throw new IncompatibleVersionException(this, ZoneLocalGroup.Version, Version);
            }

            Name = simpleBinaryReader.ReadString();
            Description = simpleBinaryReader.ReadString();
            Members = simpleBinaryReader.ReadStringList();
            // The cast from Int32 accepts any number, including one with no named LocalObjectState
            // value.
            State = (LocalGroupState)simpleBinaryReader.ReadInt32();
        }
    }

    /// <summary>
    /// One local user in a zone with optional password flags; State uses LocalObjectState through
    /// the LocalUserState alias, the same type groups use.
    /// </summary>
    public class ZoneLocalUser : Serializable, ICloneable
    {
        const short Version = 1;

        public string Name { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public LocalUserState State { get; set; }
        public PasswordOption? PasswordOptions { get; set; }

        // Getters combining @PasswordOptions flags
        public bool UserCannotChangePassword
        {
            // Each flag getter returns false when PasswordOptions is null, and otherwise tests its
            // one flag with HasFlag, so several of them can be true at once.
            get
            {
                return PasswordOptions.HasValue &&
                    PasswordOptions.Value.HasFlag(PasswordOption.UserCannotChangePassword);
            }
        }

        public bool PasswordNeverExpires
        {
            get
            {
                return PasswordOptions.HasValue &&
                    PasswordOptions.Value.HasFlag(PasswordOption.PasswordNeverExpires);
            }
        }

        public bool UserMustChangePasswordAtNextLogon
        {
            get
            {
                return PasswordOptions.HasValue &&
                    PasswordOptions.Value.HasFlag(PasswordOption.UserMustChangePasswordAtNextLogon);
            }
        }

        /// <summary>
        /// Same completeness rule as ZoneLocalGroup.IsCompleted; PasswordOptions plays no part in
        /// it.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return !string.IsNullOrEmpty(Name) &&
                    State != LocalUserState.NotCompleted;
            }
        }

        /// <summary>
        /// Every member copied here is a string or a nullable enum, so unlike the group clone this
        /// one shares no mutable state with the original.
        /// </summary>
        public object Clone()
        {
            return new ZoneLocalUser
            {
                Name = this.Name,
                FullName = this.FullName,
                Description = this.Description,
                State = this.State,
                PasswordOptions = this.PasswordOptions,
            };
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Name);
            simpleBinaryWriter.Write(FullName);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write((int)State);

            // The bool written is true when PasswordOptions is absent, not when present. With no
            // value, a single true is written and nothing more; with PasswordNeverExpires set,
            // false is written, followed by the flags as an Int32.
            var nullledPasswordOptions = !PasswordOptions.HasValue;
            simpleBinaryWriter.Write((nullledPasswordOptions));
            if (!nullledPasswordOptions)
            {
                simpleBinaryWriter.Write((int)PasswordOptions.Value);
            }
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            var Version = simpleBinaryReader.ReadInt16();
            if (Version > ZoneLocalUser.Version)
            {
                throw new IncompatibleVersionException(this, ZoneLocalUser.Version, Version);
            }

            Name = simpleBinaryReader.ReadString();
            FullName = simpleBinaryReader.ReadString();
            Description = simpleBinaryReader.ReadString();
            State = (LocalUserState)simpleBinaryReader.ReadInt32();
            // A true flag means no options were stored, matching the inverted flag in Serialize;
            // the Int32 is read only on false, so swapping the branches would misalign the stream.
            if (simpleBinaryReader.ReadBool())
            {
                PasswordOptions = null;
            }
            else
            {
                // Any Int32 passes the cast, so a combination of several flags round-trips as one
                // number.
                PasswordOptions = (PasswordOption)simpleBinaryReader.ReadInt32();
            }
        }
    }

    /// <summary>
    /// Request with a session ID, a mechanism name and a RestPost.AdvanceAuthentication object,
    /// written in that order after the base part.
    /// </summary>
    public class AdvanceAuthenticationRequest : AgentMessage
    {
        public string SessionId { get; set; }
        public string MechanismName { get; set; }
        public RestPost.AdvanceAuthentication AdvanceAuthentication { get; set; }

        public AdvanceAuthenticationRequest()
        {
            MessageType = MessageID.AdvanceAuthenticationRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(MechanismName);
            // The nested object is written whole and read back with
            // Read<RestPost.AdvanceAuthentication>, so that type's own serialization decides these
            // bytes.
            simpleBinaryWriter.Write(AdvanceAuthentication);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadString();
            MechanismName = simpleBinaryReader.ReadString();
            AdvanceAuthentication = simpleBinaryReader.Read<RestPost.AdvanceAuthentication>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SessionId = {0}, MechanismName = {1}, AdvanceAuthentication = {2})",
                SessionId, MechanismName, AdvanceAuthentication == null ? "<none>" : AdvanceAuthentication.ToString());
        }
    }

    public class AdvanceAuthenticationReply : AgentMessage
    {
        public RestResponses.CallResponse CallResponse { get; set; }
        public RestResponses.AuthenticationResponse AuthenticationResponse { get; set; }

        public AdvanceAuthenticationReply()
        {
            MessageType = MessageID.AdvanceAuthenticationReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(CallResponse);
            simpleBinaryWriter.Write(AuthenticationResponse);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            CallResponse = simpleBinaryReader.Read<RestResponses.CallResponse>();
            AuthenticationResponse = simpleBinaryReader.Read<RestResponses.AuthenticationResponse>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(CallResponse = {0}, AuthenticationResponse = {1})",
                CallResponse == null ? "<none>" : CallResponse.ToString(),
                AuthenticationResponse == null ? "<none>" : AuthenticationResponse.ToString());
        }
    }

    /// <summary>
    /// Request carrying an EncryptedContent blob and a session ID; the blob is written before the
    /// ID and read back in that order.
    /// </summary>
    public class AuthenticatePrivilegeRequest : AgentMessage
    {
        public EncryptedContent KerberosAuthentication { get; set; }
        public string SessionId { get; set; }
        
        public AuthenticatePrivilegeRequest()
        {
            MessageType = MessageID.AuthenticatePrivilegeRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(KerberosAuthentication);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            KerberosAuthentication = simpleBinaryReader.Read<EncryptedContent>();
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', KerberosAuthentication={1}, SessionId={2})",
                MessageType.ToString(), KerberosAuthentication == null ? "<none>" : KerberosAuthentication.ToString(), SessionId);
        }
    }

    /// <summary>
    /// Reply with process and thread IDs, a process handle, the authentication still required, an
    /// error code, encryption settings, the user, session data, and a result with short and
    /// detailed messages.
    /// </summary>
    public class AuthenticatePrivilegeReply : AgentMessage
    {
        public int ProcessId { get; set; }
        public int ThreadId { get; set; }
        public IntPtr ProcessHandle { get; set; }
        public AuthenticationType RequireAuth { get; set; }
        public int LastErrorCode { get; set; }
        public EncryptProperty EncryptProperty { get; set; }
        public SamName User { get; set; }
        public string SessionId { get; set; }
        public bool RequireJustify { get; set; }

        // AuthenticatePrivilege result
        public bool Result {get; set;}
        public string ShortMessage {get; set;}
        public string Detail {get; set;}

        public AuthenticatePrivilegeReply()
        {
            MessageType = MessageID.AuthenticatePrivilegeReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProcessId);
            simpleBinaryWriter.Write(ThreadId);
            // The handle is widened to Int64 so its bytes don't depend on pointer size; on read,
            // new IntPtr(long) in a 32-bit process throws OverflowException for a value beyond 32
            // bits.
            simpleBinaryWriter.Write(ProcessHandle.ToInt64());
            simpleBinaryWriter.Write((ushort) RequireAuth);
            simpleBinaryWriter.Write(LastErrorCode);
            simpleBinaryWriter.Write(EncryptProperty);
            simpleBinaryWriter.Write(User);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(RequireJustify);

            // The result trio is written after the privilege fields, and Deserialize reads it
            // last, in the same order.
            simpleBinaryWriter.Write(Result);
            simpleBinaryWriter.Write(ShortMessage);
            simpleBinaryWriter.Write(Detail);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProcessId = simpleBinaryReader.ReadInt32();
            ThreadId = simpleBinaryReader.ReadInt32();
            ProcessHandle = new IntPtr(simpleBinaryReader.ReadInt64());
            RequireAuth = (AuthenticationType)simpleBinaryReader.ReadUInt16();
            LastErrorCode = simpleBinaryReader.ReadInt32();
            EncryptProperty = simpleBinaryReader.Read<EncryptProperty>();
            User = simpleBinaryReader.Read<SamName>();
            SessionId = simpleBinaryReader.ReadString();
            RequireJustify = simpleBinaryReader.ReadBool();

            Result = simpleBinaryReader.ReadBool();
            ShortMessage = simpleBinaryReader.ReadString();
            Detail = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ProcessId={0}, ThreadId={1}, User={2}, RequireAuth={3}, LastErrorCode={4}, EncryptProperty={5}, SessionId={6}, RequireJustify={7}, Result={8}, ShortMessage={9}, Detail={10})",
                ProcessId, ThreadId, User, RequireAuth, LastErrorCode, EncryptProperty == null ? "<none>" : EncryptProperty.ToString(), SessionId, RequireJustify, Result, ShortMessage, Detail);
        }
    }
    
    /// <summary>
    /// Request naming one session by its SessionId, written as the only field after the base part.
    /// </summary>
    public class ClearMfaLoginSessionRequest : AgentMessage
    {
        public string SessionId { get; set; }

        public ClearMfaLoginSessionRequest()
        {
            MessageType = MessageID.ClearMfaLoginSessionRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SessionId='{0}')", Utilities.NoneIfNullOrEmpty(SessionId));
        }
    }

    /// <summary>
    /// Acknowledgement with no fields; ToString returns fixed text.
    /// </summary>
    public class ClearMfaLoginSessionReply : AgentMessage
    {
        public ClearMfaLoginSessionReply()
        {
            MessageType = MessageID.ClearMfaLoginSessionReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return "(clear ClearMfaLoginSession acknowledgment)";
        }
    }

    /// <summary>
    /// Request with application and arguments, a role reference and a list of network role
    /// references, desktop name, start directory, environment strings, a parent process ID, a wait
    /// flag, three pipe names, an EncryptedContent blob and two option flags.
    /// </summary>
    public class ElevatePrivilegeRequest : AgentMessage
    {
        public string Application {get; set;}
        public string Arguments {get; set;}
        public RoleReference RoleReference {get; set;}
        public List<RoleReference> NetworkRoleReferences {get; set;}
        public string DesktopName {get; set;}
        public string StartIn {get; set;}
        public List<string> EnvironmentVariables {get; set;}
        public int ParentProcessId {get; set;}
        public bool WaitForExit {get; set;}
        public string StdinPipeName {get; set;}
        public string StdoutPipeName {get; set;}
        public string StderrPipeName {get; set;}
        public EncryptedContent KerberosAuthentication { get; set; }
        public bool UseRestrictedToken { get; set; }
        public bool MapNetworkDrives { get; set; }
 
        public ElevatePrivilegeRequest()
        {
            MessageType = MessageID.ElevatePrivilegeRequest;
        }

        /// <summary>
        /// Fifteen fields follow the base part in declaration order, and Deserialize mirrors them
        /// one for one, so a new field must be added at the same position on both sides.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.Write(Arguments);
            simpleBinaryWriter.Write(RoleReference);
            // NetworkRoleReferences uses the object-list writer and EnvironmentVariables the
            // string-list writer; the reader pairs them with ReadList<RoleReference> and
            // ReadStringList.
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(StartIn);
            simpleBinaryWriter.WriteStringList(EnvironmentVariables);
            simpleBinaryWriter.Write(ParentProcessId);
            simpleBinaryWriter.Write(WaitForExit);
            simpleBinaryWriter.Write(StdinPipeName);
            simpleBinaryWriter.Write(StdoutPipeName);
            simpleBinaryWriter.Write(StderrPipeName);
            simpleBinaryWriter.Write(KerberosAuthentication);
            simpleBinaryWriter.Write(UseRestrictedToken);
            simpleBinaryWriter.Write(MapNetworkDrives);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Application = simpleBinaryReader.ReadString();
            Arguments = simpleBinaryReader.ReadString();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            DesktopName = simpleBinaryReader.ReadString();
            StartIn = simpleBinaryReader.ReadString();
            EnvironmentVariables = simpleBinaryReader.ReadStringList();
            ParentProcessId = simpleBinaryReader.ReadInt32();
            WaitForExit = simpleBinaryReader.ReadBool();
            StdinPipeName = simpleBinaryReader.ReadString();
            StdoutPipeName = simpleBinaryReader.ReadString();
            StderrPipeName = simpleBinaryReader.ReadString();
            KerberosAuthentication = simpleBinaryReader.Read<EncryptedContent>();
            UseRestrictedToken = simpleBinaryReader.ReadBool();
            MapNetworkDrives = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Application='{1}', Arguments='{2}',  RoleReference='{3}', NetworkRoleReferences={4}, DesktopName='{5}', StartIn='{6}', EnvironmentVariables='{7}', ParentProcessId='{8}', WaitForExit={9}, StdinPipeName='{10}', StdoutPipeName='{11}', StderrPipeName='{12}', KerberosAuthentication={13}, MapNetworkDrives={14})",
                                             MessageType.ToString(), Utilities.NoneIfNullOrEmpty(Application), Utilities.NoneIfNullOrEmpty(Arguments),
                                             RoleReference == null ? "<none>" : RoleReference.ToString(),
                                             NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.ListToString(),
                                             Utilities.NoneIfNullOrEmpty(DesktopName), Utilities.NoneIfNullOrEmpty(StartIn),
                                             EnvironmentVariables == null ? "<none>" : EnvironmentVariables.ListToString(),
                                             ParentProcessId, WaitForExit, StdinPipeName, StdoutPipeName, StderrPipeName,
                                             KerberosAuthentication == null ? "<none>" : KerberosAuthentication.ToString(), 
                                             MapNetworkDrives);
        }
    }

    /// <summary>
    /// Reply sharing most fields of AuthenticatePrivilegeReply, but without LastErrorCode and with
    /// a single Result plus ErrorMessage; on the wire, Result and ErrorMessage come right after
    /// RequireAuth.
    /// </summary>
    public class ElevatePrivilegeReply : AgentMessage
    {
        public int ProcessId {get; set;}
        public int ThreadId {get; set;}
        public IntPtr ProcessHandle {get; set;}
        public AuthenticationType RequireAuth {get; set;}
        public bool Result {get; set;}
        public string ErrorMessage {get; set;}
        public EncryptProperty EncryptProperty {get; set;}
        public SamName User {get; set;}
        public string SessionId {get; set;}
        public bool RequireJustify {get; set;}

        public ElevatePrivilegeReply()
        {
            MessageType = MessageID.ElevatePrivilegeReply;
        }
        
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ProcessId);
            simpleBinaryWriter.Write(ThreadId);
            // As in AuthenticatePrivilegeReply, the handle travels as Int64 and is rebuilt with
            // new IntPtr on read.
            simpleBinaryWriter.Write(ProcessHandle.ToInt64());
            simpleBinaryWriter.Write((ushort) RequireAuth);
            simpleBinaryWriter.Write(Result);
            simpleBinaryWriter.Write(ErrorMessage);
            simpleBinaryWriter.Write(EncryptProperty);
            simpleBinaryWriter.Write(User);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(RequireJustify);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProcessId = simpleBinaryReader.ReadInt32();
            ThreadId = simpleBinaryReader.ReadInt32();
            ProcessHandle = new IntPtr(simpleBinaryReader.ReadInt64());
            RequireAuth = (AuthenticationType)simpleBinaryReader.ReadUInt16();
            Result = simpleBinaryReader.ReadBool();
            ErrorMessage = simpleBinaryReader.ReadString();
            EncryptProperty = simpleBinaryReader.Read<EncryptProperty>();
            User = simpleBinaryReader.Read<SamName>();
            SessionId = simpleBinaryReader.ReadString();
            RequireJustify = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ProcessId={0}, ThreadId={1}, User={2}, RequireAuth={3}, Result={4}, EncryptProperty={5}, SessionId={6}, RequireJustify={7}, ErrorMessage={8})",
                ProcessId, ThreadId, User, RequireAuth, Result, EncryptProperty == null ? "<none>" : EncryptProperty.ToString(), SessionId, RequireJustify, ErrorMessage);
        }
    }

    /// <summary>
    /// Request with no payload of its own: only the base part is written, and Deserialize reads
    /// nothing.
    /// </summary>
    public class GetDomainConnectedRequest : AgentMessage
    {
       public GetDomainConnectedRequest()
        {
            MessageType = MessageID.GetDomainConnectedRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }

    }
}
