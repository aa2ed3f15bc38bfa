/*
 * Routes agent messages about MFA to registered IMfaAuthenticationSource handlers and keeps the
 * bookkeeping between them. AddHandler registers sources by type name. A start request creates a
 * login session on the configured source. Later advance and close requests find that source by the
 * login session's id through m_sessions. Each started login session is also filed under the
 * caller's session id in m_sessionIdToLoginSession, so ConsolidateAuthenticationResult can combine
 * every outcome for that caller and close the sessions.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class MfaAuthentcationSourceDispatcher
    {
        /// <summary>
        /// Keyed by the runtime type name of each source given to AddHandler.
        /// </summary>
        private Dictionary<string, IMfaAuthenticationSource> m_authenticationSources = new Dictionary<string, IMfaAuthenticationSource>();
        /// <summary>
        /// Maps a caller session id to every (source, login session) pair started for it; read by
        /// ConsolidateAuthenticationResult.
        /// </summary>
        private Dictionary<string, List<Tuple<IMfaAuthenticationSource, LoginSession>>> m_sessionIdToLoginSession = new Dictionary<string, List<Tuple<IMfaAuthenticationSource, LoginSession>>>();
        /// <summary>
        /// Maps a login session id to the source that created it, used to route advance and close
        /// requests.
        /// </summary>
        private Dictionary<string, IMfaAuthenticationSource> m_sessions = new Dictionary<string, IMfaAuthenticationSource>();

        public MfaAuthentcationSourceDispatcher()
        {
            MfaAuthenticationSourceMessageCreator.AddMessageCreator();
        }

        /// <summary>
        /// Replies with a Failure result, not an exception, when the login session is missing or
        /// unknown. Otherwise it forwards the answer and raises a success or failure audit event
        /// with the source title and challenge id.
        /// </summary>
        private AdvanceAuthenticationReply HandleAdvanceAuthentication(AccessToken token, AdvanceAuthenticationRequest request, Action<AuditEventId, object[]> auditEvent)
        {
            LoginSession session = request.LoginSession.Content as LoginSession;

            if (session == null)
            {
                return new AdvanceAuthenticationReply()
                {
                    Result = new AuthenticationResult(ChallengeResult.Failure, "Login session is invalid", null)
                };
            }

            if (m_sessions.ContainsKey(session.SessionId) == false)
            {
                return new AdvanceAuthenticationReply()
                {
                    Result = new AuthenticationResult(ChallengeResult.Failure, "Session is not found", null)
                };
            }

            var source = m_sessions[session.SessionId];

            var result = source.AdvanceAuthentication(session, request.SelectedChallenge, request.Answer);

            if (result.Result == ChallengeResult.Success)
            {
                auditEvent(AuditEventId.MFA_SUCCESS_EVENT, new object[] { "dzagent", source.Title, request.SelectedChallenge.ChallengeId });
            }   
            else
            {
                auditEvent(AuditEventId.MFA_FAILURE_EVENT, new object[] { "dzagent", source.Title, request.SelectedChallenge.ChallengeId, result.ErrorMessage });
            }

            return new AdvanceAuthenticationReply()
            {
                Result = result
            };
        }

        /// <summary>
        /// Closes and forgets the login session if it is known; an unknown or null session is only
        /// logged. An empty reply is returned in every case.
        /// </summary>
        private CloseAuthenticationReply HandleCloseAuthentication(AccessToken token, CloseAuthenticationRequest request)
        {
            LoginSession session = request.LoginSession.Content as LoginSession;

            if (session != null && m_sessions.ContainsKey(session.SessionId))
            {
                m_sessions[session.SessionId].CloseSession(session);
                m_sessions.Remove(session.SessionId);
            }
            else
            {
                Log.Verbose("LoginSession {0} not found", session == null ? "<NULL>" : session.SessionId);
            }            

            return new CloseAuthenticationReply();
        }

        private GetAuthenticationSourceReply HandleGetAuthenticationSources(GetAuthenticationSourceRequest request)
        {
            string authenticationSourceId = string.Empty;
            string authenticationSourceTitle = string.Empty;

            // SingleOrDefault throws if more than one registered source has the configured
            // SourceId. With no match it yields the default pair, so both reply fields stay empty.
            var selectedSource = m_authenticationSources.SingleOrDefault(s => s.Value.SourceId == AgentSettings.MfaSource);

            if (selectedSource.Equals(default(KeyValuePair<string, IMfaAuthenticationSource>)) == false)
            {
                authenticationSourceId = selectedSource.Key;
                authenticationSourceTitle = selectedSource.Value.Title;                
            }

            return new GetAuthenticationSourceReply()
            {
                AuthenticationSource = authenticationSourceId,
                Title = authenticationSourceTitle
            };
        }

        /// <summary>
        /// Starts authentication only on the source named by the request, which is looked up by
        /// type name as registered in AddHandler.
        /// </summary>
        private StartAuthenticationReply HandleStartAuthenticationRequest(AccessToken token, StartAuthenticationRequest request)
        {
            string source = request.SourceName;

            if (m_authenticationSources.ContainsKey(source))
            {
                IMfaAuthenticationSource mfaSource = m_authenticationSources[source];

                // A known source that is not the configured MFA source answers Success at once,
                // and no login session is created.
                if (mfaSource.SourceId != AgentSettings.MfaSource)
                {
                    return new StartAuthenticationReply()
                    {
                        AuthenticationResult = new AuthenticationResult(ChallengeResult.Success, "", null)
                    };
                }


                // The new session is registered in m_sessions here, ahead of the username check
                // below.
                LoginSession session = mfaSource.CreateSession(request.LoginType);

                m_sessions[session.SessionId] = mfaSource;

                var username = request.Username;

                // An empty username falls back to a UPN built from the access token's SAM name and
                // SID.
                if (string.IsNullOrEmpty(username))
                {
                    username = token.SamName.ToUpn(token.PrimarySid);
                }

                if (string.IsNullOrEmpty(username))
                {
                    return new StartAuthenticationReply()
                    {
                        LoginSession = null,
                        AuthenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Cannot resolve UPN", null)
                    };
                }

                AuthenticationResult result = mfaSource.StartAuthentication(session, username);

                // Creates the list on first use for this caller; the next check also replaces a
                // stored null list.
                if (m_sessionIdToLoginSession.ContainsKey(request.SessionId) == false)
                {
                    m_sessionIdToLoginSession[request.SessionId] = new List<Tuple<IMfaAuthenticationSource, LoginSession>>();
                }

                if (m_sessionIdToLoginSession[request.SessionId] == null)
                {
                    m_sessionIdToLoginSession[request.SessionId] = new List<Tuple<IMfaAuthenticationSource, LoginSession>>();
                }

                m_sessionIdToLoginSession[request.SessionId].Add(new Tuple<IMfaAuthenticationSource, LoginSession>(mfaSource, session));

                // The session goes back wrapped in GenericClassMessage, and later advance and
                // close requests carry it back in their LoginSession.Content.
                return new StartAuthenticationReply()
                {
                    LoginSession = new GenericClassMessage()
                    {
                        Content = session
                    },
                    AuthenticationResult = result
                };
            }
            else
            {
                return new StartAuthenticationReply()
                {
                    LoginSession = null,
                    AuthenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Authentication is not supported", null)
                };
            }
        }

        private Agent.Common.SaveRadiusSharedSecretReply SaveRadiusSharedSecret(Agent.Common.SaveRadiusSharedSecretRequest request)
        {
            if (string.IsNullOrEmpty(request.EncryptedSecret) == false)
            {
                CloudConfig.WriteRadiusSharedSecret(request.EncryptedSecret);
            }
            else
            {
                CloudConfig.RemoveRadiusSharedSecret();
            }

            return new Agent.Common.SaveRadiusSharedSecretReply();
        }

        /// <summary>
        /// Dispatches on the concrete message type; a message of any other type gets a null reply.
        /// </summary>
        public AgentMessage HandleMessage(AccessToken token, AgentMessage message, Action<AuditEventId, object[]> auditEvent)
        {
            if (message is StartAuthenticationRequest)
            {
                var request = message as StartAuthenticationRequest;
                return HandleStartAuthenticationRequest(token, request);
            }
            else if (message is AdvanceAuthenticationRequest)
            {
                return HandleAdvanceAuthentication(token, message as AdvanceAuthenticationRequest, auditEvent);
            }
            else if (message is CloseAuthenticationRequest)
            {
                return HandleCloseAuthentication(token, message as CloseAuthenticationRequest);
            }
            else if (message is GetAuthenticationSourceRequest)
            {
                return HandleGetAuthenticationSources(message as GetAuthenticationSourceRequest);
            }
            else if (message is Agent.Common.SaveRadiusSharedSecretRequest)
            {
                return SaveRadiusSharedSecret(message as Agent.Common.SaveRadiusSharedSecretRequest);
            }
            return null;
        }

        /// <summary>
        /// A second source of the same type replaces the first.
        /// </summary>
        public void AddHandler(IMfaAuthenticationSource source)
        {
            Type t = source.GetType();
            m_authenticationSources[t.ToString()] = source;
        }

        //
        // Consolidate all authentication results on one session of authentication sources
        //
        public bool ConsolidateAuthenticationResult(string sessionId)
        {
            // No recorded entry, or an empty list, counts as not authenticated. A second call for
            // the same id also ends here, because the entry is removed below.
            if (m_sessionIdToLoginSession.ContainsKey(sessionId) == false
                || m_sessionIdToLoginSession[sessionId].FirstOrDefault() == null)
            {
                Log.Verbose("Session is not found");
                return false;
            }

            bool result = true;

            m_sessionIdToLoginSession[sessionId].ForEach(x =>
            {
                // && short-circuits, so after one pair fails the later pairs are not asked but are
                // still closed. For pairs reporting false then true, the second IsAuthenticated
                // call is skipped, both sessions are closed and the result is false.
                result = result && x.Item1.IsAuthenticated(x.Item2);
                x.Item1.CloseSession(x.Item2);
            });

            m_sessionIdToLoginSession.Remove(sessionId);
            m_sessions.Remove(sessionId);
            return result;
        }
    }
}
