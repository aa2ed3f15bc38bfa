/*
 * Defines the message pair for starting an authentication. The request carries a session id and an
 * optional AdvanceAuthentication payload, and the reply carries call, challenge and authentication
 * responses. Constructors set the MessageID. Serialize writes the base AgentMessage fields and
 * then the members in declaration order, and Deserialize reads those members back in the same
 * order. Nested objects are written with Write and read back with Read<T> for their type.
 */
using Zalmevik.Garratia;
using static Zalmevik.DirectAuthorize.Agent.Common.RestPost;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Service Messages - Start authentication request
    /// </summary>
    public class StartAuthenticationRequest : AgentMessage
    {
        public string SessionId { get; set; }
        /// <summary>
        /// OptionalRequest may be left unset, and ToString passes it straight to the formatter.
        /// </summary>
        public AdvanceAuthentication OptionalRequest { get; set; }

        public StartAuthenticationRequest()
        {
            MessageType = MessageID.StartAuthenticationRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SessionId);
            // The nested request follows SessionId on the wire, matching the read order in
            // Deserialize.
            simpleBinaryWriter.Write(OptionalRequest);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadString();
            OptionalRequest = simpleBinaryReader.Read<AdvanceAuthentication>();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(SessionId = {0}, AdvancedAuthentication = {1})", SessionId, OptionalRequest);
        }
    }

    /*
    Start authentication reply
    */
    public class StartAuthenticationReply : AgentMessage
    {
        /// <summary>
        /// The three responses are written and read in this order. Changing the order in only one
        /// of the two methods would assign each decoded value to the wrong property.
        /// </summary>
        public CallResponse CallResponse { get; set; }
        public ChallengeResponse ChallengeResponse { get; set; }
        public AuthenticationResponse AuthenticationResponse { get; set; }

        public StartAuthenticationReply()
        {
            MessageType = MessageID.StartAuthenticationReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(CallResponse);
            simpleBinaryWriter.Write(ChallengeResponse);
            simpleBinaryWriter.Write(AuthenticationResponse);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            CallResponse = simpleBinaryReader.Read<CallResponse>();
            ChallengeResponse = simpleBinaryReader.Read<ChallengeResponse>();
            AuthenticationResponse = simpleBinaryReader.Read<AuthenticationResponse>();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(CallResponse = {0}, ChallengeResponse = {1})",
                (CallResponse == null) ? "<none>" : CallResponse.ToString(),
                (ChallengeResponse == null) ? "<none>" : ChallengeResponse.ToString());
        }
    }
}
