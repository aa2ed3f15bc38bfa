using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// Builds the alternative authentication source messages when the agent protocol reads one of
    /// their ids from the stream.
    /// </summary>
    public class MfaAuthenticationSourceMessageCreator : IAgentMessageCreator
    {
        private static readonly object g_lock = new object();
        private static MfaAuthenticationSourceMessageCreator g_creator;

        /// <summary>
        /// Registers the creator with the agent protocol, once per process.
        /// </summary>
        public static void AddMessageCreator()
        {
            lock (g_lock)
            {
                if (g_creator != null)
                    return;
                g_creator = new MfaAuthenticationSourceMessageCreator();
                AgentMessage.AddMessageCreator(g_creator);
            }
        }

        public AgentMessage CreateMessage(AgentMessage.MessageID type)
        {
            switch (type)
            {
                case AgentMessage.MessageID.StartAlternativeAuthRequest:
                    return new StartAuthenticationRequest();
                case AgentMessage.MessageID.StartAlternativeAuthReply:
                    return new StartAuthenticationReply();
                case AgentMessage.MessageID.AdvanceAlternativeAuthRequest:
                    return new AdvanceAuthenticationRequest();
                case AgentMessage.MessageID.AdvanceAlternativeAuthReply:
                    return new AdvanceAuthenticationReply();
                case AgentMessage.MessageID.CloseAlternativeAuthRequest:
                    return new CloseAuthenticationRequest();
                case AgentMessage.MessageID.CloseAlternativeAuthReply:
                    return new CloseAuthenticationReply();
                case AgentMessage.MessageID.GetAuthentionSourcesRequest:
                    return new GetAuthenticationSourceRequest();
                case AgentMessage.MessageID.GetAuthentionSourcesReply:
                    return new GetAuthenticationSourceReply();
                default:
                    return null;
            }
        }
    }
}
