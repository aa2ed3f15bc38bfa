/*
 * Defines the four request/reply message pairs the agent exchanges for alternative authentication:
 * start, advance, close and get source. Each type writes the base AgentMessage data and then its
 * own fields in a fixed order. Deserialize reads only its own fields, in that same order, so the
 * two methods must change together. ToString output is meant for logs: missing parts show as
 * markers, and the answer is masked.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// Carries the source name, login type, session id and user name for the first step of an
    /// authentication.
    /// </summary>
    public class StartAuthenticationRequest : AgentMessage
    {
        public string SourceName { get; set; }

        public LoginType LoginType { get; set; }

        public string SessionId { get; set; }

        public string Username { get; set; }

        public StartAuthenticationRequest()
        {
            // Each message sets its own MessageType in the constructor, so every request and reply
            // is tagged with its alternative-authentication ID.
            MessageType = MessageID.StartAlternativeAuthRequest;
        }

        /// <summary>
        /// The wire order is SourceName, SessionId, Username, then LoginType as an int, which
        /// differs from the declaration order; Deserialize must keep it.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SourceName);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(Username);
            simpleBinaryWriter.Write((int)LoginType);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SourceName = simpleBinaryReader.ReadString();
            SessionId = simpleBinaryReader.ReadString();
            Username = simpleBinaryReader.ReadString();
            // The enum is rebuilt from the raw int by a cast, so a number with no named member
            // still becomes a LoginType value.
            LoginType = (LoginType)simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SourceName={0}, LogonType={1}, SessionId={2}, Username={3})",
                SourceName.NoneIfNullOrEmpty(), LoginType.ToString(), SessionId.NoneIfNullOrEmpty(), Username.NoneIfNullOrEmpty());
        }
    }

    /// <summary>
    /// Returns the session wrapped in a GenericClassMessage together with the result of the first
    /// step; either may be null.
    /// </summary>
    public class StartAuthenticationReply : AgentMessage
    {
        public GenericClassMessage LoginSession { get; set; }

        public AuthenticationResult AuthenticationResult { get; set; }

        public StartAuthenticationReply()
        {
            MessageType = MessageID.StartAlternativeAuthReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The session is written before the result and read back in the same order.
            simpleBinaryWriter.Write(LoginSession);
            simpleBinaryWriter.Write(AuthenticationResult);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            LoginSession = simpleBinaryReader.Read<GenericClassMessage>();
            AuthenticationResult = simpleBinaryReader.Read<AuthenticationResult>();
        }

        public override string ToString()
        {
            // Null parts print as "<NONE>", so logging a partly filled reply does not throw.
            return SafeFormat.Format("(LoginSession={0}, AuthenticationResult={1})",
                (LoginSession == null) ? "<NONE>" : LoginSession.ToString(),
                (AuthenticationResult == null) ? "<NONE>" : AuthenticationResult.ToString());
        }
    }

    /// <summary>
    /// Sends the session, the challenge the user picked and the answer for the next step.
    /// </summary>
    public class AdvanceAuthenticationRequest : AgentMessage
    {
        public GenericClassMessage LoginSession { get; set; }

        public Challenge SelectedChallenge { get; set; }

        public System.Security.SecureString Answer { get; set; }

        public AdvanceAuthenticationRequest()
        {
            MessageType = MessageID.AdvanceAlternativeAuthRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(LoginSession);
            simpleBinaryWriter.Write(SelectedChallenge);
            // The SecureString is converted to EncryptData for writing and converted back in
            // Deserialize. ToString shows only "***" in its place.
            simpleBinaryWriter.Write((EncryptData)Answer);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            LoginSession = simpleBinaryReader.Read<GenericClassMessage>();
            SelectedChallenge = simpleBinaryReader.Read<Challenge>();
            Answer = (System.Security.SecureString)simpleBinaryReader.Read<EncryptData>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(LoginSession={0}, SelectedChallenge={1}, Answer=***)",
                (LoginSession == null) ? "<NONE>" : LoginSession.ToString(),
                (SelectedChallenge == null) ? "<NONE>" : SelectedChallenge.ToString());
        }
    }

    /// <summary>
    /// Carries only the AuthenticationResult of the advance step.
    /// </summary>
    public class AdvanceAuthenticationReply : AgentMessage
    {
        public AuthenticationResult Result { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Result);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Result = simpleBinaryReader.Read<AuthenticationResult>();
        }

        public AdvanceAuthenticationReply()
        {
            MessageType = MessageID.AdvanceAlternativeAuthReply;
        }

        public override string ToString()
        {
            return string.Format("(Result={0})", (Result == null) ? "<NONE>" : Result.ToString());
        }
    }

    /// <summary>
    /// Sends only the wrapped session; its reply carries no fields of its own.
    /// </summary>
    public class CloseAuthenticationRequest : AgentMessage
    {
        public GenericClassMessage LoginSession { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(LoginSession);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            LoginSession = simpleBinaryReader.Read<GenericClassMessage>();
        }

        public CloseAuthenticationRequest()
        {
            MessageType = MessageID.CloseAlternativeAuthRequest;
        }

        public override string ToString()
        {
            return string.Format("(LoginSession={0})", (LoginSession == null) ? "<NONE>" : LoginSession.ToString());
        }
    }

    /// <summary>
    /// Serialize writes only the base data and Deserialize reads nothing, so the message amounts to
    /// its type; ToString returns "()".
    /// </summary>
    public class CloseAuthenticationReply : AgentMessage
    {
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
        }

        public CloseAuthenticationReply()
        {
            MessageType = MessageID.CloseAlternativeAuthReply;
        }

        public override string ToString()
        {
            return "()";
        }
    }

    /// <summary>
    /// Has no fields of its own, like CloseAuthenticationReply.
    /// </summary>
    public class GetAuthenticationSourceRequest : AgentMessage
    {
        public GetAuthenticationSourceRequest()
        {
            MessageType = MessageID.GetAuthentionSourcesRequest;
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
            return "()";
        }
    }

    /// <summary>
    /// Returns one source name and its title, written and read in that order.
    /// </summary>
    public class GetAuthenticationSourceReply : AgentMessage
    {
        public GetAuthenticationSourceReply()
        {
            MessageType = MessageID.GetAuthentionSourcesReply;
        }

        public string AuthenticationSource { get; set; }

        public string Title { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(AuthenticationSource);
            simpleBinaryWriter.Write(Title);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            AuthenticationSource = simpleBinaryReader.ReadString();
            Title = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return string.Format("(AuthenticationSources={0}, Title={1})", AuthenticationSource, Title);
        }
    }
}
