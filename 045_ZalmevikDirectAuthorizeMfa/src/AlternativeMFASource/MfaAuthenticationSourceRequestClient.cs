/*
 * Sends alternative-authentication requests to the agent and returns the typed replies. Each
 * public method builds one request message, hands it to ConnectAndExchangeMessage and unpacks the
 * reply. Each call opens, uses and disposes its own agent connection, so no state is kept between
 * calls. A session object returned by StartAuthentication is wrapped back into a
 * GenericClassMessage for AdvanceAuthentication and CloseAuthentictionSession.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public static class MfaAuthenticationSourceRequestClient
    {
        /// <summary>
        /// Registers the message creators, connects within AgentSettings.ConnectAgentTimeout, sends
        /// request U and reads the reply as T. The reply may be null; it is logged as
        /// "&lt;NULL&gt;" and returned as is.
        /// </summary>
        private static T ConnectAndExchangeMessage<U, T>(U request)
            where U : AgentMessage
            where T : AgentMessage
        {
            // Runs on every call, ahead of creating the client.
            MfaAuthenticationSourceMessageCreator.AddMessageCreator();
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                // The format puts the type at {1} before the value at {0}, so the log reads
                // "Type:Value".
                Log.Verbose("Connect agent and exchange message: {1}:{0}", new object[] {request.ToString(), request.GetType().ToString()});
                client.Connect(AgentSettings.ConnectAgentTimeout);
                T instance = client.ExchangeMessageAs<T>(request);
                if (instance == null)
                {
                    Log.Verbose("Return: <NULL>", new object[]{});

                }
                else
                {
                    Log.Verbose("Return: {1}:{0}", new object[] { instance.ToString(), instance.GetType().ToString() });
                }
                return instance;
            }
        }

        public static Tuple<LoginSession, AuthenticationResult> StartAuthentication(string sourceName, LoginType loginType, string sessionId)
        {
            Log.Verbose("Start authentication", new object[]{});

            var reply = ConnectAndExchangeMessage<StartAuthenticationRequest, StartAuthenticationReply>(
                new StartAuthenticationRequest { SourceName = sourceName, LoginType = loginType, SessionId = sessionId });
            // LoginSession is null when the reply carries no wrapper, and also when its Content is
            // not a LoginSession, because of the "as" cast. The AuthenticationResult is passed
            // through unchanged.
            return new Tuple<LoginSession, AuthenticationResult>(
                reply.LoginSession == null ? null : reply.LoginSession.Content as LoginSession, reply.AuthenticationResult);
        }

        public static AuthenticationResult AdvanceAuthentication(LoginSession session, Challenge selectedChallenge, System.Security.SecureString answer)
        {
            Log.Verbose("Advance authentication", new object[]{});
            var result = ConnectAndExchangeMessage<AdvanceAuthenticationRequest, AdvanceAuthenticationReply>(new AdvanceAuthenticationRequest
            {
                LoginSession = new GenericClassMessage { Content = session },
                SelectedChallenge = selectedChallenge,
                Answer = answer
            });
            return result.Result;
        }

        public static void CloseAuthentictionSession(LoginSession session)
        {
            Log.Verbose("Closing session", new object[] {});
            // The reply is discarded; the call only has to complete the exchange.
            ConnectAndExchangeMessage<CloseAuthenticationRequest, CloseAuthenticationReply>(
                new CloseAuthenticationRequest { LoginSession = new GenericClassMessage { Content = session } });
        }

        public static void GetAuthenticationSource(out string name, out string title)
        {
            name = title = string.Empty;
            Log.Verbose("Getting authentication sources", new object[] {});
            var result = ConnectAndExchangeMessage<GetAuthenticationSourceRequest, GetAuthenticationSourceReply>(new GetAuthenticationSourceRequest());
            name = result.AuthenticationSource;
            title = result.Title;
        }
    }
}
