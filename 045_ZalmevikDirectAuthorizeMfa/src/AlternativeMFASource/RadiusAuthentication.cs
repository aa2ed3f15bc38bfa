/*
 * Acts as an MFA source that checks a user against a RADIUS server, keeping two dictionaries keyed
 * by session ID: one holds the RadiusLoginSession, the other whether that session has passed.
 * CreateSession registers a session with a false result. StartAuthentication stores the user name
 * and asks for a password, or succeeds at once when RADIUS is disabled. AdvanceAuthentication
 * sends each answer to the server and hands the reply to ProcessRadiusPacket, which may mark the
 * session passed or issue a further challenge. IsAuthenticated reads the stored result, and
 * CloseSession or the invalid-session sweep drops both entries.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;
using Zalmevik.DirectAuthorize.Common;
using FP.Radius;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
	public class RadiusAuthentication : IMfaAuthenticationSource
	{
		public static readonly string TITLE = "RADIUS Authentication";

		/// <summary>
		/// Static, so every instance returns this same object from GetDiagnotiscsCliConfiguration.
		/// </summary>
		public static RadiusCliConfiguration m_radiusClientConfiguration = new RadiusCliConfiguration();

		/// <summary>
		/// This dictionary and m_authenticationResult always share keys, because every add and
		/// remove in this class touches both.
		/// </summary>
		private Dictionary<string, RadiusLoginSession> radiusSessions = new Dictionary<string, RadiusLoginSession>();

		/// <summary>
		/// Stays false until an Access-Accept with a matching authenticator is processed for the
		/// session.
		/// </summary>
		private Dictionary<string, bool> m_authenticationResult = new Dictionary<string, bool>();

		private RadiusSettingsUI m_settingsUI = new RadiusSettingsUI();

		public SettingUI SettingUI => m_settingsUI;

		public string Title => TITLE;

		public int SourceId => 1;

		public LoginSession CreateSession(LoginType loginType)
		{
			(m_settingsUI.Model as RadiusSettingsModel).Refresh();
			Log.Verbose("Creating session: {0}", loginType);
			// The session is built from the settings model refreshed just above.
			RadiusLoginSession radiusLoginSession = new RadiusLoginSession(loginType, m_settingsUI.Model as RadiusSettingsModel);
			// Dictionary.Add throws on a duplicate key, so each created session needs a distinct
			// SessionId.
			radiusSessions.Add(radiusLoginSession.SessionId, radiusLoginSession);
			m_authenticationResult.Add(radiusLoginSession.SessionId, value: false);
			Log.Verbose("session {0} created", radiusLoginSession.SessionId);
			return radiusLoginSession;
		}

		/// <summary>
		/// Drops every session whose SessionValid is false from both dictionaries.
		/// </summary>
		private void ClearTimeoutSessions()
		{
			// Keys are copied into a list first, because removing entries while enumerating the
			// dictionary would throw.
			List<string> list = (from x in radiusSessions.Where((KeyValuePair<string, RadiusLoginSession> x) => !x.Value.SessionValid)
				select x.Key).ToList();
			list.ForEach(delegate(string x)
			{
				m_authenticationResult.Remove(x);
				radiusSessions.Remove(x);
			});
		}

		public AuthenticationResult StartAuthentication(LoginSession session, string username)
		{
			Log.Verbose("StartAuthentication: {0}", session.SessionId);
			// Invalid sessions are swept first, so they fall into the not-found branch below.
			ClearTimeoutSessions();
			// When disabled, the result is Success with no challenge, but the stored result for
			// this session stays false.
			if ((bool)(m_settingsUI.Model as RadiusSettingsModel).Enabled)
			{
				if (!radiusSessions.ContainsKey(session.SessionId))
				{
					Log.Verbose("Session ID not found: {0}", session.SessionId);
					return new AuthenticationResult(ChallengeResult.Failure, "Session is timeout", null);
				}
				radiusSessions[session.SessionId].UserName = username;
				radiusSessions[session.SessionId].RestartIdleTimer();
				return new AuthenticationResult(ChallengeResult.ChallengeRequired, string.Empty, new List<Challenge>
				{
					new Challenge
					{
						// AdvanceAuthentication never checks the challenge ID, so this "UP" answer
						// and any RADIUS_CHALLENGE answer take the same path.
						ChallengeId = "UP",
						Message = "Please provide password for RADIUS Authentication.",
						Type = ChallengeType.Text
					}
				});
			}
			Log.Verbose("RADIUS authentication is disabled.");
			return new AuthenticationResult(ChallengeResult.Success, string.Empty, null);
		}

		/// <summary>
		/// Runs the synchronous overload on the thread pool and does not pass the token on.
		/// </summary>
		public async Task<AuthenticationResult> StartAuthentication(LoginSession session, string username, ICancellationToken token)
		{
			return await Task.Run(() => StartAuthentication(session, username));
		}

		/// <summary>
		/// authPacket is the request that was sent; the reply's authenticator is verified against
		/// it in each known reply type.
		/// </summary>
		private AuthenticationResult ProcessRadiusPacket(RadiusPacket authPacket, RadiusPacket recvPacket, RadiusLoginSession radiusSession)
		{
			AuthenticationResult authenticationResult;
			Log.Verbose("Received RADIUS packet: {0}, {1}", recvPacket.ToString(), recvPacket.Verbose());
			switch (recvPacket.PacketType)
			{
			case RadiusCode.ACCESS_ACCEPT:
				// A reply whose authenticator doesn't match the request fails even though the
				// server accepted.
				if (!radiusSession.Client.VerifyAuthenticator(authPacket, recvPacket))
				{
					authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Authentication failed due to invalid RADIUS authentication setting. Please contact your system administrator.", null);
					break;
				}
				// Only this branch sets the session's result to true.
				m_authenticationResult[radiusSession.SessionId] = true;
				authenticationResult = new AuthenticationResult(ChallengeResult.Success, string.Empty, null);
				break;
			case RadiusCode.ACCESS_REJECT:
			{
				string message = "Authentication Failure";
				if (!radiusSession.Client.VerifyAuthenticator(authPacket, recvPacket))
				{
					message = "Authentication failed due to invalid RADIUS authentication setting. Please contact your system administrator.";
				}
				else
				{
					// The first Reply-Message attribute, if any, replaces the default failure
					// text.
					IEnumerable<RadiusAttribute> source = recvPacket.Attributes.Where((RadiusAttribute x) => x.Type == RadiusAttributeType.REPLY_MESSAGE);
					if (source.Count() > 0)
					{
						message = source.First().Value;
					}
				}
				authenticationResult = new AuthenticationResult(ChallengeResult.Failure, message, null);
				break;
			}
			case RadiusCode.ACCESS_CHALLENGE:
			{
				if (!radiusSession.Client.VerifyAuthenticator(authPacket, recvPacket))
				{
					authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Authentication failed due to invalid RADIUS authentication setting. Please contact your system administrator.", null);
					break;
				}
				string text = string.Empty;
				// With several Reply-Message attributes the last one wins; a State attribute is
				// kept on the session so the next request can echo it.
				foreach (RadiusAttribute attribute in recvPacket.Attributes)
				{
					switch (attribute.Type)
					{
					case RadiusAttributeType.REPLY_MESSAGE:
						text = attribute.Value;
						break;
					case RadiusAttributeType.STATE:
						radiusSession.RadiusSessionId = attribute;
						break;
					}
				}
				authenticationResult = new AuthenticationResult(ChallengeResult.ChallengeRequired, string.Empty, new List<Challenge>
				{
					new Challenge
					{
						ChallengeId = "RADIUS_CHALLENGE",
						Message = text,
						Type = ChallengeType.Text
					}
				});
				break;
			}
			default:
			{
				Log.Error("Failed to authenticate with RADIUS Server, unknown msg type: {0}", recvPacket.PacketType);
				authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Failed to authenticate with RADIUS Server", null);
				break;
			}
			}
			return authenticationResult;
		}

		public AuthenticationResult AdvanceAuthentication(LoginSession session, Challenge challenge, SecureString secureString)
		{
			// Blocks on the async overload, passing a null token.
			return AdvanceAuthentication(session, challenge, secureString, null).GetAwaiter().GetResult();
		}

		public async Task<AuthenticationResult> AdvanceAuthentication(LoginSession session, Challenge challenge, SecureString secureString, ICancellationToken token)
		{
			AuthenticationResult authenticationResult;
			// Null checks run in the order challenge, session, answer, so the first missing one
			// sets the message.
			if (challenge == null)
			{
				authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Challenge is required.", null);
			}
			else if (session == null)
			{
				authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Session is required.", null);
			}
			else if (secureString == null)
			{
				authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Answer is empty", null);
			}
			else
			{
				Log.Verbose("AdvanceAuthentication: {0}", session.SessionId);
				ClearTimeoutSessions();
				if (!radiusSessions.ContainsKey(session.SessionId))
				{
					Log.Verbose("Session Timeout: {0}", session.SessionId);
					authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Session is timeout", null);
				}
				else
				{
					Log.Verbose("Creating Authentication Packet: {0}", session.SessionId);
					RadiusLoginSession radiusSession = radiusSessions[session.SessionId];
					// The answer is sent as the password, paired with the user name stored by
					// StartAuthentication.
					string password = secureString.ConvertToString();
					RadiusPacket packet = radiusSession.Client.Authenticate(radiusSession.UserName, password);
					// After an Access-Challenge the saved State attribute goes into this request,
					// tying the answer to that challenge.
					if (radiusSession.RadiusSessionId != null)
					{
						packet.SetAttribute(radiusSession.RadiusSessionId);
					}
					RadiusPacket recvPacket = await radiusSession.Client.SendAndReceivePacket(packet, 3);
					// The idle timer restarts after every round trip, whatever the reply.
					radiusSession.RestartIdleTimer();
					// A null reply is reported as a connection failure.
					if (recvPacket == null)
					{
						authenticationResult = new AuthenticationResult(ChallengeResult.Failure, "Failed to connect to the RADIUS server", null);
					}
					else
					{
						authenticationResult = ProcessRadiusPacket(packet, recvPacket, radiusSession);
					}
				}
			}
			return authenticationResult;
		}

		public bool IsAuthenticated(LoginSession session)
		{
			bool result;
			// Unknown or swept sessions report false.
			if (!m_authenticationResult.ContainsKey(session.SessionId))
			{
				Log.Verbose("Session ID not found: {0}", session.SessionId);
				result = false;
			}
			else
			{
				result = m_authenticationResult[session.SessionId];
			}
			return result;
		}

		public void CloseSession(LoginSession session)
		{
			// A null session is ignored.
			if (session != null)
			{
				ClearTimeoutSessions();
				if (!radiusSessions.ContainsKey(session.SessionId))
				{
					Log.Verbose("Session ID not found: {0}", session.SessionId);
				}
				else
				{
					radiusSessions.Remove(session.SessionId);
					m_authenticationResult.Remove(session.SessionId);
				}
			}
		}

		public List<IDiagnosticsDisplay> GetDiagnosticsDisplay()
		{
			return new List<IDiagnosticsDisplay>();
		}

		public IDiagnosticsCliConfiguration GetDiagnotiscsCliConfiguration()
		{
			return m_radiusClientConfiguration;
		}

		public RadiusConnection CheckConnection()
		{
			Log.Verbose("Refreshing settings...");
			(m_settingsUI.Model as RadiusSettingsModel).Refresh();
			Log.Verbose("Creating RADIUS session...");
			// This session is not added to the dictionaries.
			RadiusLoginSession radiusLoginSession = new RadiusLoginSession(LoginType.PrivilegeElevation, m_settingsUI.Model as RadiusSettingsModel);
			Log.Verbose("Start pinging RADIUS server...");
			Ping ping = null;
			bool result = false;
			try
			{
				ping = new Ping();
				// Only an ICMP ping to the configured address is tried; it does not reach the
				// RADIUS port or check the shared secret.
				PingReply pingReply = ping.Send((m_settingsUI.Model as RadiusSettingsModel).RadiusServerIP);
				result = (pingReply.Status == IPStatus.Success);
			}
			catch (Exception ex)
			{
				// Any exception from Ping is returned as a failed connection carrying its message.
				return new RadiusConnection
				{
					Message = ex.Message,
					Result = false
				};
			}
			finally
			{
				// Runs on every path, including the early return from the catch.
				ping?.Dispose();
			}
			return new RadiusConnection
			{
				Result = result
			};
		}

		public string GetDiagnoticsCli()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("RADIUS Authentication information:");
			// Details print when the enabled value exists with machineOwned true or false,
			// whatever the value itself is.
			if (RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RADIUS_CLIENT_ENABLED, machineOwned: true) || RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RADIUS_CLIENT_ENABLED, machineOwned: false))
			{
				stringBuilder.AppendLine($"   Enabled:                   {(AgentSettings.RadiusEnabled ? "Yes" : "No")}");
				stringBuilder.AppendLine("   RADIUS Server:             " + Utilities.NoneIfNullOrEmpty(AgentSettings.RadiusServerIP));
				stringBuilder.AppendLine($"   RADIUS Server Port:        {AgentSettings.RadiusServerPort}");
				// Only whether a shared secret is set is printed, never its value.
				stringBuilder.AppendLine("   Shared Secret:             " + ((!string.IsNullOrWhiteSpace(CloudConfig.ReadRadiusSharedSecret())) ? "<Configured>" : "<Not configured>"));
				stringBuilder.AppendLine($"   Receive Timeout (seconds): {AgentSettings.RadiusReceiveTimeout}");
			}
			else
			{
				stringBuilder.AppendLine("   None");
			}
			stringBuilder.AppendLine("");
			return stringBuilder.ToString();
		}
	}
}
