/*
 * Runs a multi-step login against a cloud REST service for an SSH session and turns each server
 * reply into a prompt or a final result. StartAuthentication or StartChallenge posts the opening
 * request, stores the session id and challenge list, and passes the reply to ProcessReply.
 * ProcessReply then does one of four things: finishes, asks the user to pick a mechanism, answers
 * a password step with the supplied password, or starts an out-of-band step and returns its
 * prompt. Advance posts the user's answer and updates the challenge index or list from the reply
 * summary, then calls ProcessReply again. Every step shares m_reply, m_challenges,
 * m_currentChallengeIndex and m_mechanism, so a start call must come before Advance.
 * RequestAccountAccess uses the same HTTP client and its cookies to start a job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using HttpContent = System.Net.Http.HttpContent;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;
using StringContent = System.Net.Http.StringContent;

using Newtonsoft.Json;

namespace Zalmevik.Server.SSH
{
    public class Authenticator : IDisposable
    {
        /// <summary>
        /// The constructor loads these tags for the user, and each later
        /// LocalizationCache.GetString call looks up one of them.
        /// </summary>
        private static readonly List<string> s_locTags = new List<string>
        {
            "_I18N_nativessh_invalid_choice",
            "_I18N_nativessh_start_oob",
            "_I18N_nativessh_start_text_oob",
            "_I18N_nativessh_available_mechanisms",
            "_I18N_nativessh_choose_mechanism",
            "_I18N_nativessh_fail_try_again"
        };

        /// <summary>
        /// Members are passed to DataEntity.Get to name the field read from a REST reply. Post
        /// reads `success` to decide whether to throw, and reads Message and Exception to report
        /// the error.
        /// </summary>
        public enum RestResultFields
        {
            success,
            Result,
            Message,
            MessageID,
            Exception,
            ErrorID,
            ErrorCode,
            InnerExceptions
        }

        /// <summary>
        /// ProcessReply handles LoginSuccess, Failure, StartNextChallenge and NewPackage, and
        /// throws on any other value. OobPending is only checked, as a string, after an out-of-band
        /// step is started.
        /// </summary>
        public enum Summary
        {
            LoginSuccess,
            OobPending,
            StartNextChallenge,
            NewPackage,
            Failure
        }

        public enum ChallengesFields
        {
            Mechanisms
        }

        public enum MechanismFields
        {
            MechanismId,
            Name,
            FullName,
            AnswerType,
            Question,
            PartialAddress,
            PartialDeviceAddress,
            PartialPhoneNumber,
            PromptSelectMech,
            PromptMechChosen,
        }

        /// <summary>
        /// Of these names, only UP is compared in this class. It marks a password mechanism, which
        /// can be answered with the supplied password.
        /// </summary>
        public enum MechanismName
        {
            UP,
            CODE,
            OTP,
            OATH,
            PF,
            SMS,
            EMAIL,
            OTHER,
            RESET,
            RADIUS,
            RADIUSCHALLENGE,
            SQ,
            MSQ,
        }

        /// <summary>
        /// Sets both the action Advance sends and the suffix ProcessReply appends to the
        /// mechanism's prompt.
        /// </summary>
        public enum AnswerType
        {
            StartOob,
            StartTextOob,
            Text,
        }
        public enum AuthenticationResultFields
        {
            PodFqdn,
            Challenges,
            ClientHints,
            SessionId,
            TenantId,
            Version,
            Auth,
            AuthLevel,
            CustomerID,
            DisplayName,
            EmailAddress,
            PoolFqdn,
            SourceDsType,
            Summary,
            SystemId,
            User,
            UserDirectory,
            UserId,
        }

        /// <summary>
        /// Sent to the server as text through ToString in the Action field of an
        /// AdvanceAuthentication post.
        /// </summary>
        public enum ActionType
        {
            StartOOB,
            Poll,
            Answer,
        }

        /// <summary>
        /// RequestAccountAccess posts this script name to jobflow/startjob with one of the two
        /// access types below. NativeSsh maps to Login and Sftp maps to FileTransfer.
        /// </summary>
        const string AccountAccessScript = "/lib/jobs/server_account_access.js";
        const string LoginAccountAccessType = "Login";
        const string FileTransferAccountAccessType = "FileTransfer";

        /// <summary>
        /// A per-session logger keyed by the Guid passed to the constructor, so log lines from one
        /// session can be grouped.
        /// </summary>
        readonly SessionLogger m_logger;

        /// <summary>
        /// Starts as Settings.CoreUrl and is replaced by https plus the pod host when the first
        /// StartAuthentication reply names a pod.
        /// </summary>
        string m_cloudUrl;
        HttpClient m_httpClient;
        /// <summary>
        /// Taken from the latest start reply and sent with every AdvanceAuthentication post.
        /// </summary>
        string m_sessionId;
        readonly string m_userName;
        /// <summary>
        /// Given up front. When it is non-empty, ProcessReply answers any UP mechanism with it
        /// instead of prompting the user.
        /// </summary>
        readonly string m_password;

        /// <summary>
        /// The last start or advance reply. ProcessReply reads its Result, so each step must assign
        /// it before calling ProcessReply.
        /// </summary>
        DataEntity m_reply;
        List<DataEntity> m_challenges;
        /// <summary>
        /// Index into m_challenges. A StartNextChallenge summary raises it by one, and a start call
        /// or a NewPackage summary resets it to 0.
        /// </summary>
        int m_currentChallengeIndex;

        //
        // If true, the user can type their password directly and we don't have to re-ask
        // that question, confusing the user
        //
        bool m_passwordOnly;

        //
        // Selecting an mechanism, either by direct assignment by the server, or when the user selects
        // an authentication method.
        //
        DataEntity m_mechanism;

        /// <summary>
        /// Set when the returned prompt lists mechanisms, so the next Advance treats the answer as
        /// a 1-based menu choice rather than an answer to send.
        /// </summary>
        bool m_waitingForMechanismChoice;

        bool m_disposed;

        /// <summary>
        /// Set to true only by ProcessReply on LoginSuccess and cleared by StartChallenge. Advance
        /// throws while it is true.
        /// </summary>
        public bool Authenticated { get; private set; }

        /// <summary>
        /// Loads the localized strings for this user and builds the first HTTP client against the
        /// core URL. The password is never written to the log.
        /// </summary>
        public Authenticator( Guid guid, string userName, string password )
        {
            m_userName = userName;
            m_password = password;
            m_logger = SessionLogger.GetSessionLogger( "Authenticator", guid.ToString() );
            m_logger.DebugFormat( "userName = '{0}', password = '{1}'", userName ?? "<none>", "<hidden>" );
            Authenticated = false;

            LocalizationCache.LoadStrings( "SshJump.Authenticator", m_userName, s_locTags );
            m_cloudUrl = Settings.CoreUrl;
            CreateCloudUserClient();
            m_logger.DebugFormat( "Created http client" );
        }

        /// <summary>
        /// Posts StartAuthentication to the core URL. If the reply names a pod, it rebuilds the
        /// client for that host and repeats the same request there, and the second reply is the one
        /// used. Then it records the session and challenges and lets ProcessReply build the first
        /// prompt.
        /// </summary>
        public AuthenticationInfo StartAuthentication()
        {
            m_logger.DebugFormat( "StartAuthentication()" );

            ThrowIfDisposed();

            var args = new { User = m_userName, ProxyId = Settings.ProxyId, Version = "1.0" };

            m_reply = Post( "Security/StartAuthentication", args );
            var challenge = m_reply.Get<DataEntity>( RestResultFields.Result );
            string podFqdn = challenge.Get( AuthenticationResultFields.PodFqdn );
            if( !string.IsNullOrEmpty( podFqdn ) )
            {
                m_cloudUrl = string.Format( "https://{0}", podFqdn );
                // The old client and its cookie container are disposed before a new one is built,
                // so cookies from the core host do not carry over to the pod host.
                m_httpClient.Dispose(); 
                CreateCloudUserClient();
                m_reply = Post( "Security/StartAuthentication", args );
                challenge = m_reply.Get<DataEntity>( RestResultFields.Result );
            }
            m_sessionId = challenge.Get( AuthenticationResultFields.SessionId );
            m_challenges = challenge.Get<List<DataEntity>>( AuthenticationResultFields.Challenges );
            m_currentChallengeIndex = 0;
            // Password-only means exactly one challenge with exactly one mechanism, named UP. Two
            // challenges, or one challenge offering UP and SMS, leave the flag unchanged.
            if( m_challenges.Count == 1 )
            {
                var mechs = m_challenges[ 0 ].Get<List<DataEntity>>( ChallengesFields.Mechanisms );
                if( mechs.Count == 1 )
                {
                    if( mechs[ 0 ].Get<MechanismName>( MechanismFields.Name ) == MechanismName.UP )
                    {
                        m_logger.DebugFormat( "Single password mech" );
                        m_passwordOnly = true;
                    }
                }
            }

            return ProcessReply();
        }

        /// <summary>
        /// Starts a separate challenge identified by challengeId. Unlike StartAuthentication, it
        /// clears Authenticated, the chosen mechanism and the password-only flag before reading the
        /// new challenge list, so state left from an earlier login does not leak in.
        /// </summary>
        public AuthenticationInfo StartChallenge( string challengeId )
        {
            m_logger.DebugFormat( "StartChallenge()" );

            ThrowIfDisposed();

            Authenticated = false;
            var args = new { ChallengeStateId = challengeId, ProxyId = Settings.ProxyId, Version = "1.0" };
            m_reply = Post( "Security/StartChallenge", args );
            var challenge = m_reply.Get<DataEntity>( RestResultFields.Result );

            m_sessionId = challenge.Get( AuthenticationResultFields.SessionId );
            m_challenges = challenge.Get<List<DataEntity>>( AuthenticationResultFields.Challenges );

            m_currentChallengeIndex = 0;

            m_mechanism = null;

            m_passwordOnly = false;
            // The null check lets a reply without a challenge list skip the password-only test.
            if( m_challenges != null && m_challenges.Count == 1 )
            {
                var mechs = m_challenges[ 0 ].Get<List<DataEntity>>( ChallengesFields.Mechanisms );
                if( mechs.Count == 1 )
                {
                    if( mechs[ 0 ].Get<MechanismName>( MechanismFields.Name ) == MechanismName.UP )
                    {
                        m_logger.DebugFormat( "Single password mech" );
                        m_passwordOnly = true;
                    }
                }
            }

            return ProcessReply();
        }

        /// <summary>
        /// Handles one user answer. While a mechanism menu is open, the answer only selects a
        /// mechanism locally. Otherwise the answer is posted to AdvanceAuthentication for the
        /// chosen mechanism, and the reply summary moves to the next challenge or replaces the
        /// challenge list before ProcessReply builds the next prompt.
        /// </summary>
        public AuthenticationInfo Advance( string answer )
        {
            ThrowIfDisposed();

            if( Authenticated )
            {
                throw new Exception( "Already authenticated" );
            }

            // Uses the stored index, so a start call must already have filled m_challenges.
            var currentChallenge = m_challenges[ m_currentChallengeIndex ];

            // Handle local answers to our questions
            if( m_waitingForMechanismChoice )
            {
                m_logger.DebugFormat( "Received choice of mech" );
                var mechs = currentChallenge.Get<List<DataEntity>>( ChallengesFields.Mechanisms );

                // With three mechanisms, "2" selects mechs[1]. Inputs "0", "4" or "abc" fail this
                // test and the menu is shown again.
                if( int.TryParse( answer, out int numericAnswer ) && numericAnswer > 0 && numericAnswer <= mechs.Count )
                {
                    m_mechanism = mechs.ElementAt( numericAnswer - 1 );
                    m_logger.DebugFormat( "User choice of mech: {0}", m_mechanism.Get( MechanismFields.Name ) );
                    m_waitingForMechanismChoice = false;
                    // ProcessReply reads the same stored reply again, but now m_mechanism is set,
                    // so it skips the menu and prompts for the chosen mechanism.
                    return ProcessReply();
                }
                else
                {
                    // Repeat the prompt
                    var retVal = new AuthenticationInfo
                    {
                        PasswordOnly = m_passwordOnly,
                        Prompt = string.Format( LocalizationCache.GetString( m_userName, "_I18N_nativessh_invalid_choice" ), answer ) + "\r\n" + GetMechanismsPrompt( currentChallenge ),
                        EchoAnswer = true,
                        Done = false
                    };
                    // Kept true so the following answer is again read as a menu choice.
                    m_waitingForMechanismChoice = true;
                    return retVal;
                }
            }

            // Answer this mech
            AnswerType answerType = m_mechanism.Get<AnswerType>( MechanismFields.AnswerType );
            m_logger.DebugFormat( "Mech answer type is {0}", answerType );
            // Text always sends Answer. StartOob always polls and ignores any typed text.
            // StartTextOob polls on empty input and sends Answer when text was typed, so the user
            // can either wait for the out-of-band result or type a code.
            ActionType action;
            switch( answerType )
            {
            case AnswerType.Text:
                action = ActionType.Answer;
                break;
            case AnswerType.StartOob:
                if ( !string.IsNullOrEmpty( answer ))
                {
                    m_logger.DebugFormat("Ignoring unexpected answer data");
                }
                action = ActionType.Poll;
                break;
            case AnswerType.StartTextOob:
                action = string.IsNullOrEmpty( answer ) ? ActionType.Poll : ActionType.Answer;
                break;
            default:
                throw new Exception( Zalmevik.Garratia.SafeFormat.Format( "Unhandled answer type {0}", answerType ) );
            }

            m_logger.DebugFormat( "Action is {0}", action );
            // The answer goes out as typed, together with the chosen mechanism's id and the
            // session id from the start reply.
            var args = new { Action = action.ToString(), Answer = answer, MechanismId = m_mechanism.Get( MechanismFields.MechanismId ), SessionId = m_sessionId, ProxyId = Settings.ProxyId };

            m_reply = Post( "Security/AdvanceAuthentication", args );
            var challenge = m_reply.Get<DataEntity>( RestResultFields.Result );

            // StartNextChallenge and NewPackage clear m_mechanism so ProcessReply picks or asks
            // again for the new challenge. Other summaries leave state untouched for ProcessReply,
            // which completes on LoginSuccess or throws on Failure.
            var summary = challenge.Get<Summary>( AuthenticationResultFields.Summary );
            switch( summary )
            {
            case Summary.StartNextChallenge:
                m_logger.DebugFormat( "Advancing to next challenge" );
                m_currentChallengeIndex++; 
                m_mechanism = null;
                break;
            case Summary.NewPackage:
                m_logger.DebugFormat( "Resetting authentication packages" );
                m_challenges = challenge.Get<List<DataEntity>>( AuthenticationResultFields.Challenges );
                m_currentChallengeIndex = 0; 
                m_mechanism = null;
                break;
            }

            return ProcessReply();
        }

        /// <summary>
        /// Starts the account-access job on the current client and returns nothing. It throws when
        /// jumpType is null or is neither NativeSsh nor Sftp.
        /// </summary>
        public void RequestAccountAccess( string accountId, string reason, JumpType? jumpType )
        {
            m_logger.DebugFormat( "Requesting account access, accountId='{0}', reason='{1}', jumpType={2}", accountId, reason, jumpType?.ToString() ?? "<unknown>" );

            ThrowIfDisposed();

            if( !jumpType.HasValue )
            {
                throw new Exception( "Jump type must be specified to request account access" );
            }

            string accessType;
            switch( jumpType.Value )
            {
            case JumpType.NativeSsh:
                accessType = LoginAccountAccessType;
                break;
            case JumpType.Sftp:
                accessType = FileTransferAccountAccessType;
                break;
            default:
                throw new Exception( string.Format( "Unsupported jump type: {0}", jumpType.Value ) );
            }

            object args;
            // Builds the object without a Reason property when reason is null or empty, so the
            // serialized JSON leaves that field out.
            if( string.IsNullOrEmpty( reason ) )
            {
                args = new { Name = AccountAccessScript, Args = new { AccountId = accountId, AccessType = accessType } };
            }
            else
            {
                args = new { Name = AccountAccessScript, Args = new { AccountId = accountId, AccessType = accessType, Reason = reason } };
            }

            Post( "jobflow/startjob", args );
        }

        /// <summary>
        /// Standard dispose pattern: frees the HTTP client and stops the finalizer from running
        /// later.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Reads the Result of m_reply and turns its summary into an AuthenticationInfo. It may
        /// also post a StartOOB request, or call Advance with the stored password, before
        /// returning.
        /// </summary>
        AuthenticationInfo ProcessReply()
        {
            var retVal = new AuthenticationInfo
            {
                PasswordOnly = m_passwordOnly
            };

            var challenge = m_reply.Get<DataEntity>( RestResultFields.Result );
            var summary = challenge.Get<Summary>( AuthenticationResultFields.Summary );
            m_logger.DebugFormat( "Reply summary = {0}", summary );
            switch( summary )
            {
            case Summary.LoginSuccess:
                m_logger.DebugFormat( "Authentication passed" );
                Authenticated = true;
                retVal.Done = true;
                return retVal;
            case Summary.Failure:
                // The failure text is taken from the top-level reply, not from Result, and may be
                // null. It is wrapped in an I18NException with the fail_try_again tag.
                string message = m_reply.Get( RestResultFields.Message );
                m_logger.DebugFormat( "Authentication failed: {0}", message ?? "<missing message>" );
                throw new I18NException( m_userName, message, "_I18N_nativessh_fail_try_again" );
            case Summary.StartNextChallenge:
            case Summary.NewPackage:
                {
                    var currentChallenge = m_challenges[ m_currentChallengeIndex ];
                    var mechs = currentChallenge.Get<List<DataEntity>>( ChallengesFields.Mechanisms );
                    // With several mechanisms and none chosen yet, it returns the menu. Once a
                    // choice is made through Advance, m_mechanism is set and execution falls
                    // through to prompting for it.
                    if( mechs.Count > 1 )
                    {
                        m_logger.DebugFormat( "Multiple mechs for this challenge" );
                        // Ask which one to use
                        if( m_mechanism == null )
                        {
                            retVal.Prompt = GetMechanismsPrompt( currentChallenge );
                            m_waitingForMechanismChoice = true;
                            retVal.EchoAnswer = true;
                            retVal.Done = false;

                            return retVal;
                        }
                    }
                    else
                    {
                        // A lone mechanism is selected without asking the user.
                        m_mechanism = mechs[ 0 ];
                        m_logger.DebugFormat("Only one mech for this challenge: {0}", m_mechanism.Get( MechanismFields.Name ));
                    }

                    // If we were promped for a password, and we have a password available, use it to advance the challenge
                    if( m_mechanism.Get( MechanismFields.Name ) == MechanismName.UP.ToString() && !string.IsNullOrEmpty( m_password ) )
                    {
                        // Advance posts the password and then calls ProcessReply, so a UP step
                        // supplied with a password never reaches the user and the result comes
                        // from the next step.
                        m_logger.DebugFormat( "Using supplied password to advance authentication" );
                        var advanceResult = Advance( m_password );
                        m_logger.DebugFormat("Recursive advance done");
                        return advanceResult;
                    }

                    AnswerType answerType = m_mechanism.Get<AnswerType>( MechanismFields.AnswerType );

                    m_logger.DebugFormat( "Mech answer type is {0}", answerType );
                    // For out-of-band mechanisms, the StartOOB post starts the step before the
                    // user is prompted. Its reply is only checked and is not stored in m_reply, so
                    // the next Advance still works from the earlier reply.
                    if( answerType == AnswerType.StartTextOob || answerType == AnswerType.StartOob )
                    {
                        m_logger.DebugFormat( "Initiating OOB" );
                        var args = new { Action = ActionType.StartOOB.ToString(), MechanismId = m_mechanism.Get( MechanismFields.MechanismId ), SessionId = m_sessionId, ProxyId = Settings.ProxyId };
                        var oobReply = Post( "Security/AdvanceAuthentication", args );
                        if( oobReply.Get<DataEntity>( RestResultFields.Result ).Get( AuthenticationResultFields.Summary ) != Summary.OobPending.ToString() )
                        { // This field is a string, not an enum.
                            // Uses the reply's Message when present, otherwise the given default
                            // text.
                            throw new Exception( oobReply.Get<string>( RestResultFields.Message, "Unable to initiate out of band authentication" ) );
                        }
                    }

                    // If we are starting an out of band challenge, we need to tell the user what we are doing.
                    retVal.Prompt = m_mechanism.Get( MechanismFields.PromptMechChosen );
                    // Text prompts always end in ": ", so "Password" becomes "Password: " and
                    // "Code:" becomes "Code: ". Out-of-band prompts get a line break and a
                    // localized instruction instead.
                    switch( answerType )
                    {
                    case AnswerType.Text:
                        if( !retVal.Prompt.EndsWith( ":" ) )
                        {
                            retVal.Prompt += ":";
                        }
                        retVal.Prompt += " ";
                        break;
                    case AnswerType.StartOob:
                        retVal.Prompt += "\r\n" + LocalizationCache.GetString( m_userName, "_I18N_nativessh_start_oob" );
                        break;
                    case AnswerType.StartTextOob:
                        retVal.Prompt += "\r\n" + LocalizationCache.GetString( m_userName, "_I18N_nativessh_start_text_oob" );
                        break;
                    }

                    m_logger.DebugFormat( "Returning prompt '{0}'", retVal.Prompt );

                    retVal.Done = false;
                    return retVal;
                }
            default:
                throw new Exception( string.Format( "Unhandled authentication reply summary: {0}", summary ) );
            }
        }

        /// <summary>
        /// Builds a numbered menu from the challenge's mechanisms, starting at 1 to match the
        /// parsing in Advance. For example, two mechanisms give the header, "1: &lt;first
        /// PromptSelectMech&gt;", "2: &lt;second&gt;", then the choose line, separated by CRLF.
        /// </summary>
        string GetMechanismsPrompt( DataEntity currentChallenge )
        {
            var refStringBuilder = new StringBuilder();
            refStringBuilder.Append( LocalizationCache.GetString( m_userName, "_I18N_nativessh_available_mechanisms" ) ).Append( "\r\n" );
            int count = 1;
            foreach( var mech in currentChallenge.Get<List<DataEntity>>( ChallengesFields.Mechanisms ) )
            {
                refStringBuilder.AppendFormat( "{0}: {1}\r\n", count++, mech.Get( MechanismFields.PromptSelectMech ) );
                m_logger.DebugFormat( "Adding mech {0} to choices", mech.Get( MechanismFields.Name ) );
            }
            refStringBuilder.Append( LocalizationCache.GetString( m_userName, "_I18N_nativessh_choose_mechanism" ) );
            return refStringBuilder.ToString();
        }

        void CreateCloudUserClient()
        {
            m_logger.DebugFormat( "Creating http client to {0}", m_cloudUrl );
            var builder = new UriBuilder( m_cloudUrl );
            builder.Path = string.Empty;
            var cookieContainer = new CookieContainer();
            // Each client gets its own cookie container, so cookies set by the server are sent
            // back on later posts through the same client.
            var httpHandler = new HttpClientHandler() { CookieContainer = cookieContainer };
            // Passing true makes the client own the handler, so disposing the client also disposes
            // the handler and its cookies.
            m_httpClient = new HttpClient( httpHandler, true );
            m_httpClient.BaseAddress = builder.Uri;
            m_httpClient.DefaultRequestHeaders.Add( "X-ZALMEVIK-NATIVE-CLIENT", "1" );
            m_httpClient.DefaultRequestHeaders.Add( "X-CFY-SRC", "Connector" );
        }

        /// <summary>
        /// Serializes args to JSON, waits for the response, and throws on any status other than
        /// 200. It also throws when the reply's success flag is false, using the reply's Message as
        /// the exception text. The Exception field is only logged.
        /// </summary>
        DataEntity Post( string method, object args )
        {
            var content = new StringContent( JsonConvert.SerializeObject( args ) );
            // Blocking on Result makes every authentication call synchronous for the caller.
            var response = m_httpClient.PostAsync( method, content ).Result;

            if( response.StatusCode != HttpStatusCode.OK )
            {
                throw new Exception( string.Format( "Post of {0} returned {1}", method, response.StatusCode ) );
            }

            var reply = JsonConvert.DeserializeObject<DataEntity>( response.Content.ReadAsStringAsync().Result );
            if( !reply.Get<bool>( RestResultFields.success ) )
            {
                string errorMessage = reply.Get( RestResultFields.Message );
                string exception = reply.Get( RestResultFields.Exception );
                if( string.IsNullOrEmpty( exception ) )
                {
                    m_logger.DebugFormat( "Post of {0} returned error message {1}", method, errorMessage );
                }
                else
                {
                    m_logger.DebugFormat( "Post of {0} returned exception {1}", method, exception );
                }
                throw new Exception( errorMessage );
            }
            return reply;
        }

        /// <summary>
        /// The finalizer passes false, so the HTTP client, a managed object, is left alone here.
        /// </summary>
        ~Authenticator()
        {
            Dispose( false );
        }

        /// <summary>
        /// Called at the start of each public operation, so a disposed instance fails before any
        /// request is sent.
        /// </summary>
        void ThrowIfDisposed()
        {
            if( m_disposed )
            {
                throw new ObjectDisposedException( "Authenticator" );
            }
        }

        /// <summary>
        /// Repeated calls do nothing after the first. The client is disposed and set to null only
        /// on the disposing path.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if( !m_disposed )
            {
                if( disposing )
                {
                    if( m_httpClient != null )
                    {
                        m_httpClient.Dispose();
                        m_httpClient = null;
                    }
                }

                m_disposed = true;
            }
        }
    }
}
