using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;
using static Zalmevik.DirectAuthorize.Common.AuthenticationPackage;
using System.Collections.Generic;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Carries the Kerberos authentication data as EncryptedContent, which the matching reply
    /// answers.
    /// </summary>
    public class AuthenticateRunWithVaultedAccountRequest : AgentMessage
    {

        public AuthenticateRunWithVaultedAccountRequest()
        {
            MessageType = MessageID.AuthenticateRunWithVaultedAccountRequest;
        }

        public EncryptedContent KerberosAuthentication
        {
            get;
            set;
        }

        /// Encodes this instance to the specified stream
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            // The base AgentMessage fields are written first. Deserialize reads only this class's
            // own field.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(this.KerberosAuthentication);
        }

        /// Decodes a AuthenticateRunWithVaultedAccountRequest from the specified stream
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.KerberosAuthentication = simpleBinaryReader.Read<EncryptedContent>();
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            // The format string ends with "}})", so the text shows a stray brace after the
            // content.
            return Cfw.SafeFormat.Format("KerberosAuthentication={0}})",
                this.KerberosAuthentication == null ? "<none>" : this.KerberosAuthentication.ToString());
        }
    }

    /// <summary>
    /// Reply to AuthenticateRunWithVaultedAccountRequest, carrying the authenticated user and the
    /// encrypted run-as credentials.
    /// </summary>
    public class AuthenticateRunWithVaultedAccountReply : AgentMessage
    {
        public AuthenticateRunWithVaultedAccountReply()
        {
            MessageType = MessageID.AuthenticateRunWithVaultedAccountReply;
        }

        /// Flag if authentication of non-proxy user succeed.
        public bool Success
        {
            get;
            set;
        }

        /// Error message if authentication failed. Empty string if Success is true.
        public string ErrorMessage
        {
            get;
            set;
        }

        /// Returns user who was authenticated.
        public SamName User
        {
            get;
            set;
        }

        /// Show the AuthenticationType of this authentication. 
        /// one of UserPasswordAuthentication, ChallengeResponseAuthentication, SmsPasscodeAuthentication, OathOtpAuthentication, MobileAuthenticatorOobAuthentication, PhoneCallAuthentication, WebToken.
        public AuthenticationType AuthType
        {
            get;
            set;
        }

        /// Encrypt the runas user password with a random key and store the random key in encryptProperty.
        public EncryptProperty EncryptProperty
        {
            get;
            set;
        }

        /// The last error code from win32, 0 indicates the operation was successful.
        public int LastErrorCode
        {
            get;
            set;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(this.Success);
            simpleBinaryWriter.Write(this.ErrorMessage);
            simpleBinaryWriter.Write(this.User);
            // AuthType is written as 16 bits, so its enum values must fit in a ushort. Deserialize
            // reads it back with ReadUInt16.
            simpleBinaryWriter.Write((ushort)this.AuthType);
            simpleBinaryWriter.Write(this.EncryptProperty);
            simpleBinaryWriter.Write(this.LastErrorCode);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.Success = simpleBinaryReader.ReadBool();
            this.ErrorMessage = simpleBinaryReader.ReadString();
            this.User = simpleBinaryReader.Read<SamName>();
            this.AuthType = (AuthenticationType)simpleBinaryReader.ReadUInt16();
            this.EncryptProperty = simpleBinaryReader.Read<EncryptProperty>();
            this.LastErrorCode = simpleBinaryReader.ReadInt32();
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(Success={0}, ErrorMessage={1}, User={2}, AuthType={3}, EncryptProperty={4}, LastErrorCode={5})",
                this.Success, this.ErrorMessage, this.User, this.AuthType,
                this.EncryptProperty == null ? "<none>" : this.EncryptProperty.ToString(),
                this.LastErrorCode);
        }
    }

    /// <summary>
    /// Asks which vaulted accounts may run the given application with the given arguments.
    /// </summary>
    public class GetVaultedAccountsRequest : AgentMessage
    {
        public GetVaultedAccountsRequest()
        {
            MessageType = MessageID.GetVaultedAccountsRequest;
        }

        public string Application
        {
            get;
            set;
        }

        public string Arguments
        {
            get;
            set;
        }

        /// Encodes this instance to the specified stream
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(this.Application);
            simpleBinaryWriter.Write(this.Arguments);
        }

        /// Decodes a GetVaultedAccountsRequest from the specified stream
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.Application = simpleBinaryReader.ReadString();
            this.Arguments = simpleBinaryReader.ReadString();
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(Application='{0}', Arguments='{1}')", this.Application.NoneIfNullOrEmpty(), this.Arguments.NoneIfNullOrEmpty());
        }
    }

    /// <summary>
    /// Reply listing the vaulted accounts. Accounts is written as a nested Serializable list.
    /// </summary>
    public class GetVaultedAccountsReply : AgentMessage
    {
        public GetVaultedAccountsReply()
        {
            MessageType = MessageID.GetVaultedAccountsReply;
        }

        /// Flag if the operation succeed.
        public bool Success
        {
            get;
            set;
        }

        /// Error message if request failed. Empty string if Success is true.
        public string ErrorMessage
        {
            get;
            set;
        }

        /// Return a list of VaultedAccount.
        public List<VaultedAccount> Accounts
        {
            get;
            set;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(this.Success);
            simpleBinaryWriter.Write(this.ErrorMessage);
            simpleBinaryWriter.WriteList(this.Accounts);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.Success = simpleBinaryReader.ReadBool();
            this.ErrorMessage = simpleBinaryReader.ReadString();
            this.Accounts = simpleBinaryReader.ReadList<VaultedAccount>();
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(Success='{0}', ErrorMessage='{1}', Accounts='{2}'",
                this.Success, this.ErrorMessage, this.Accounts != null ? this.Accounts.ListToString() : "<none>");
        }
    }

    /// <summary>
    /// Asks to run a remote command under the given user and authentication mechanism.
    /// </summary>
    public class PsRemoteCommandExecutionRequest : AgentMessage
    {
        public PsRemoteCommandExecutionRequest()
        {
            MessageType = MessageID.PsRemoteCommandExecutionRequest;
        }

        /// Name of user to execute remote command
        public string UserName
        {
            get;
            set;
        }

        /// Authentication mechanism, expected to be "ntlm", "kerberos", "credssp", "basic", or "vaulted"
        public string AuthMech
        {
            get;
            set;
        }

        /// Set scheme to http or https for vaulted account(AuthMech = "vaulted")
        public string HttpUrl
        {
            get;
            set;
        }

        /// command to be executed
        public string Command
        {
            get;
            set;
        }

        /// indicate the sent command is script or normal command
        public bool IsScript
        {
            get;
            set;
        }

        /// Encodes this instance to the specified stream
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(this.UserName);
            simpleBinaryWriter.Write(this.AuthMech);
            simpleBinaryWriter.Write(this.HttpUrl);
            simpleBinaryWriter.Write(this.Command);
            simpleBinaryWriter.Write(this.IsScript);
        }

        /// Decodes a PsRemoteCommandExecutionRequest from the specified stream
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.UserName = simpleBinaryReader.ReadString();
            this.AuthMech = simpleBinaryReader.ReadString();
            this.HttpUrl = simpleBinaryReader.ReadString();
            this.Command = simpleBinaryReader.ReadString();
            this.IsScript = simpleBinaryReader.ReadBool();
        }

        /// Converts the attributes of this instance to a human-readable string
        /// IMPORTANT: Do not log the actual command since it may contain the password. 
        public override string ToString()
        {
            // Command is replaced with "<hidden>" whenever it is not empty, because it may contain
            // a password. Only whether a command is present is logged.
            return Cfw.SafeFormat.Format("(MessageType='{0}', UserName='{1}', AuthMech='{2}', HttpUrl='{3}', Command='{4}', IsScript='{5}')",
                this.MessageType.ToString(), this.UserName.NoneIfNullOrEmpty(), this.AuthMech.NoneIfNullOrEmpty(), this.HttpUrl.NoneIfNullOrEmpty(),
                string.IsNullOrEmpty(this.Command) ? "<none>" : "<hidden>", this.IsScript);
        }
    }

    /// <summary>
    /// Carries only the base message fields and has no payload of its own.
    /// </summary>
    public class PsRemoteCommandExecutionReply : AgentMessage
    {
        public PsRemoteCommandExecutionReply()
        {
            MessageType = MessageID.PsRemoteCommandExecutionReply;
        }

        /// Encodes this instance to the specified stream
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        /// Decodes a PsRemoteCommandExecutionReply from the specified stream
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}')", this.MessageType.ToString());
        }
    }

    /// <summary>
    /// Carries no payload; the message type alone asks for the vaulted session to be removed.
    /// </summary>
    public class RemoveRunWithVaultedAccountSessionRequest : AgentMessage
    {
        public RemoveRunWithVaultedAccountSessionRequest()
        {
            MessageType = MessageID.RemoveRunWithVaultedAccountSessionRequest;
        }

        /// Encodes this instance to the specified stream
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        /// Decodes a RemoveRunWithVaultedAccountSessionRequest from the specified stream
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}')", this.MessageType.ToString());
        }
    }

    /// <summary>
    /// Success reports whether the vaulted session was removed.
    /// </summary>
    public class RemoveRunWithVaultedAccountSessionReply : AgentMessage
    {
        public RemoveRunWithVaultedAccountSessionReply()
        {
            MessageType = MessageID.RemoveRunWithVaultedAccountSessionReply;
        }

        /// Return true if remove vaulted session is successful.
        public bool Success
        {
            get;
            set;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(this.Success);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.Success = simpleBinaryReader.ReadBool();
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}', Success={1})",
                this.MessageType.ToString(), this.Success);
        }
    }

    /// <summary>
    /// Asks to start Application with Arguments in StartIn, on DesktopName, under the given vaulted
    /// account.
    /// </summary>
    public class RunWithVaultedAccountRequest : AgentMessage
    {
        public RunWithVaultedAccountRequest()
        {
            MessageType = MessageID.RunWithVaultedAccountRequest;
        }

        /// the name of the application to run, it can be full path name or just the application name. (ex. notepad or c:\\windows\\notepad.exe)
        public string Application
        {
            get;
            set;
        }

        /// The arguements to run with application. If it is empty string, application will run without arguments.
        public string Arguments
        {
            get;
            set;
        }

        /// This is the working directory of the application
        public string StartIn
        {
            get;
            set;
        }

        /// this is the desktop name when agent run application
        public string DesktopName
        {
            get;
            set;
        }

        /// vaulted account to run application
        public VaultedAccount Account
        {
            get;
            set;
        }

        /// Encodes this instance to the specified stream
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(this.Application);
            simpleBinaryWriter.Write(this.Arguments);
            simpleBinaryWriter.Write(this.StartIn);
            simpleBinaryWriter.Write(this.DesktopName);
            // The vaulted account is written last as a nested Serializable, and Deserialize reads
            // it last.
            simpleBinaryWriter.Write(this.Account);
        }

        /// Decodes a RunWithVaultedAccountRequest from the specified stream
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.Application = simpleBinaryReader.ReadString();
            this.Arguments = simpleBinaryReader.ReadString();
            this.StartIn = simpleBinaryReader.ReadString();
            this.DesktopName = simpleBinaryReader.ReadString();
            this.Account = simpleBinaryReader.Read<VaultedAccount>();
        }

        /// Converts the attributes of this instance to a human-readable string
        public override string ToString()
        {
            // The StartIn and DesktopName parts have no comma between them in the output text.
            return Cfw.SafeFormat.Format("(Application='{0}', Arguments='{1}', StartIn='{2}' DesktopName='{3}', VaultedAccount='{4}')",
               this.Application.NoneIfNullOrEmpty(), this.Arguments.NoneIfNullOrEmpty(), this.StartIn.NoneIfNullOrEmpty(), this.DesktopName.NoneIfNullOrEmpty(),
               this.Account != null ? this.Account.ToString() : "<none>");
        }
    }
}
