using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using static Zalmevik.DirectAuthorize.Common.AuthenticationPackage;
using LogonType = Zalmevik.DirectAuthorize.Agent.Common.LogonType;

namespace Zalmevik.DirectAuthorize.Agent.Client
{
    /// <summary>
    /// An agent client connects to the agent service
    /// </summary>
    public class Client : IDisposable
    {
        #region Member Variables

        // DZ agent named pipe name
        private readonly string m_pipeName;
        
        // The DZ agent named pipe client
        private NamedPipeClientStream m_namedPipeClientStream;
        
        // Flag indicating if this object has been disposed
        private bool m_disposed;

        #endregion
        #region Public Methods

        /// <summary>
        /// Check if the DZ agent is running
        /// </summary>
        /// <returns>True if agent is running. False if an exception happened</returns>
        public static bool IsDzAgentRunning()
        {
            // Reports running only if the full connect and handshake succeed within
            // ConnectAgentTimeout. Any exception, including a timeout or a short handshake read,
            // gives false, and the client is disposed before returning.
            try
            {
                using (Client client = new Client("DirectAuthorizeUser"))
                {
                    client.Connect(AgentSettings.ConnectAgentTimeout);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates an agent client
        /// </summary>
        /// <param name="pipeName">The name of the pipe to connect to</param>
        public Client(string pipeName)
        {
            // Only stores the name; no pipe is opened until Connect. The static helpers use
            // DirectAuthorizeUser, DirectAuthorizeAdmin or DirectAuthorizeSystem, or take the name
            // from their caller.
            m_pipeName = pipeName;
        }

        /// <summary>
        /// Gets the process ID of the server that this client is connected to
        /// </summary>
        public int ServerProcessId { get; private set; }

        /// <summary>
        /// Connect the client to the agent service
        /// </summary>
        public void Connect()
        {
            // Connects with no timeout and waits until a server instance is free. Authenticate
            // must complete before ExchangeMessage can be used on this connection.
            ThrowIfDisposed();

            // Connect to the pipe
            CreateClient();
            // the timeout waiting for the server to connect, if 2 server instances are both running busy, clients
            //    trying to get connections can wait for up to 5 minutes to connect if there is no timeout on the
            //    clients side
            m_namedPipeClientStream.Connect();

            // Authenticate to the server
            Authenticate();

            Log.Verbose("Connected to agent service");
        }

        /// <summary>
        /// Connect the client to the agent service
        /// </summary>
        public void Connect(TimeSpan timeout)
        {
            ThrowIfDisposed();

            // Connect to the pipe
            CreateClient();
            // the timeout waiting for the server to connect, if 2 server instances are both running busy, clients
            //    trying to get connections can wait for up to 5 minutes to connect if there is no timeout on the
            //    clients side
            if (WindowsApi.NamedPipeDoesNotExist(m_pipeName, timeout))
            {
                throw new Exception("Unable to contact the Zalmevik agent for Windows.");
            }
            // Connect takes whole milliseconds as an int, so 5 seconds becomes 5000 and fractions
            // are cut off by the cast. The value must fit in Int32 range, and a connect that does
            // not finish in time throws TimeoutException.
            m_namedPipeClientStream.Connect((int) timeout.TotalMilliseconds);

            // Authenticate to the server
            Authenticate();

            Log.Verbose("Connected to agent service");
        }

        /// <summary>
        /// Exchange a message with the server
        /// </summary>
        /// <typeparam name="AgentMessageReplyType">The type of AgentMessage reply to expect</typeparam>
        /// <param name="request">The message to send to the agent</param>
        /// <returns>The message reply from the agent</returns>
        public AgentMessageReplyType ExchangeMessageAs<AgentMessageReplyType>(AgentMessage request)
            where AgentMessageReplyType : AgentMessage
        {
            AgentMessage reply = ExchangeMessage(request);
            var typedReply = reply as AgentMessageReplyType;
            if (typedReply != null)
            {
                return typedReply;
            }

            // Reached when the agent answers with some other non-error message type. The text
            // names the received type first and the expected type second.
            throw new DirectAuthorizeException(string.Format("Unknown reply type {0}: {1}", reply.GetType(),
                typeof (AgentMessageReplyType)));
        }

        /// <summary>
        /// Exchange a message with the server
        /// </summary>
        /// <param name="request">The message to send to the agent</param>
        /// <returns>The message reply from the agent</returns>
        public AgentMessage ExchangeMessage(AgentMessage request)
        {
            // Checked before serializing, so a disposed client fails without touching the stream.
            ThrowIfDisposed();

            // Serialize the request into a byte array
            byte[] serializedRequest = request.ToByteArray();

            // Write the request
            WriteData(serializedRequest);

            // Checked again before reading. WriteData can block in WaitForPipeDrain, and a Dispose
            // during that wait nulls the stream, so this case surfaces as ObjectDisposedException
            // rather than a null stream.
            ThrowIfDisposed();

            // Get the reply and deserialize it from the stream
            AgentMessage reply = AgentMessage.DeserializeMessage(m_namedPipeClientStream);

            // Check for an error reply
            var errorReply = reply as AgentErrorReply;
            // An AgentErrorReply never reaches callers as a reply. It becomes a
            // DirectAuthorizeException carrying only ShortMessage, and Detail goes to the log
            // alone.
            if (errorReply != null)
            {
                // Throw an exception with some details from the error reply
                Log.Error("Agent service returned error '{0}'.  Details: {1}", errorReply.ShortMessage, errorReply.Detail);
                throw new DirectAuthorizeException(errorReply.ShortMessage);
            }

            return reply;
        }

        /// <summary>
        /// Disconnect the client from the server
        /// </summary>
        public void Disconnect()
        {
            // Disconnect is final. The object is disposed, and any later Connect or
            // ExchangeMessage throws ObjectDisposedException.
            Dispose();
        }

        /// <summary>
        /// Check whether the client is connected to the server.
        /// </summary>
        public bool IsConnected()
        {
            // False before Connect, after Dispose or Disconnect, and once the server has closed
            // its end of the pipe.
            return !m_disposed && m_namedPipeClientStream != null && m_namedPipeClientStream.IsConnected;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Cleans up unmanaged resources owned by the
        /// NamedPipeClient and optionally closes it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released the stream, so the finalizer no longer needs to
            // run.
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Static Methods

        public static void UpdateScreensaverStatus(bool screenSaverActivated)
        {
            // Each static helper opens its own connection, sends exactly one request and disposes
            // the client when the using block ends, so no connection is shared between calls. Here
            // the reply is only checked for its type and for an error reply; its content is
            // discarded.
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                ScreenSaverActivationRequest request = new ScreenSaverActivationRequest();
                request.IsActivated = screenSaverActivated;

                client.ExchangeMessageAs<ScreenSaverActivationReply>(request);
            }
        }

        /// <summary>
        /// Get the current run-as role grace period status
        /// </summary>
        /// <param name="mfa">the current mfa grace period remaining time</param>
        /// <param name="windowsAuth">the current windows auth grace period remaining time</param>
        public static void GetCurrentRunAsRoleGracePeriodStatus(out TimeSpan mfa, out TimeSpan windowsAuth)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                // Both remaining times come from a single reply on one connection.
                var reply = client.ExchangeMessageAs<RunAsRoleGracePeriodStatusReply>(new RunAsRoleGracePeriodStatusRequest());
                mfa = reply.MFAGracePeriodRemainingTime;
                windowsAuth = reply.WindowsAuthGracePeriodRemainingTime;
            }
        }

        /// <summary>
        /// Clear the run-as role grace period cached temporal information for current agent session.
        /// </summary>
        /// <param name="mfa">true to clear all MFA grace period cache, false otherwise</param>
        /// <param name="windowsAuth">true to clear all Windows Auth grace period cache, false otherwise</param>
        /// <exception cref="DirectAuthorizeException">DirectAuthorizeException is thrown when failed.</exception>
        public static void ClearRunAsRoleGracePeriodCache(bool mfa, bool windowsAuth)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                client.ExchangeMessageAs<RunAsRoleSuspendGracePeriodReply>(new RunAsRoleSuspendGracePeriodRequest() { MFACategory = mfa, WindowsAuthCategory = windowsAuth});
            }
        }

        /// <summary>
        /// Clear the run with vaulted account grace period cached temporal information for current agent session.
        /// </summary>
        public static void ClearRunWithVaultedAccountGracePeriodCache()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                client.ExchangeMessageAs<ClearRunWithVaultedAccGracePeriodCacheReply>(new ClearRunWithVaultedAccGracePeriodCacheRequest());
            }
        }

        /// <summary>
        /// Get the current run with vaulted account grace period status
        /// </summary>
        /// <returns>the current windows auth grace period remaining time</returns>
        public static TimeSpan GetCurrentRunWithVaultedAccountGracePeriodStatus()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var reply = client.ExchangeMessageAs<GetRunWithVaultedAccGracePeriodStatusReply>(new GetRunWithVaultedAccGracePeriodStatusRequest());
                return reply.WindowsAuthGracePeriodRemainingTime;
            }
        }

        /// <summary>
        /// Returns the reply's property as is; only error replies and wrong reply types throw.
        /// </summary>
        public static EncryptProperty GetEncryptProperty()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var reply = client.ExchangeMessageAs<GetEncryptPropertyReply>(new GetEncryptPropertyRequest());
                return reply.Property;
            }
        }

        /// <summary>
        /// A false Success from the agent is returned, not thrown.
        /// </summary>
        public static bool RemoveRunAsSession()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                RemoveRunAsSessionReply reply = client.ExchangeMessageAs<RemoveRunAsSessionReply>(new RemoveRunAsSessionRequest());
                return reply.Success;
            }
        }

        /// <summary>
        /// Get the application roles for the current user.
        /// </summary>
        /// <param name="application">The application to check roles for</param>
        /// <param name="arguments">Arguments to the application</param>
        /// <param name="desktopName">The name of the desktop that the application will run on</param>
        /// <param name="alternateUser">alternate user that makes authentication</param>
        public static void GetRolesForApplication(string application, string arguments, string desktopName, 
            EncryptedContent alternateUser,
            out List<Role> applicationRoles, 
            out List<Role> networkRoles,
            out bool isLocalUser)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new StartPrivilegeElevationRequest
                {
                    Type = PrivilegeType.Application,
                    Application = application,
                    Arguments = arguments,
                    DesktopName = desktopName,
                    AlternateUser = alternateUser
                };

                var reply = client.ExchangeMessageAs<StartPrivilegeElevationReply>(request);
                // Case order does not matter in a C# switch. None assigns the outputs, the two
                // known failures map to their own exceptions, and every other ErrorType throws
                // DirectAuthorizeException with ErrorMessage. The out parameters are assigned only
                // under None, which the compiler accepts because every other case throws.
                switch (reply.ErrorType)
                {
                    case StartPrivilegeElevationReply.ErrorTypeEnum.RoleNotFound:
                        throw new RoleNotFoundException(reply.ErrorMessage);
                    case StartPrivilegeElevationReply.ErrorTypeEnum.AuthenticateFails:
                        // For AuthenticationFailure, ErrorMessage carries a numeric error code.
                        // Text that does not parse leaves lastError at 0: "5" gives 5, while
                        // "denied" gives 0.
                        Int32.TryParse(reply.ErrorMessage, out int lastError);
                        throw new AuthenticationFailureException(null, lastError, 0, null, null);
                    default:
                        throw new DirectAuthorizeException(reply.ErrorMessage);                                
                    case StartPrivilegeElevationReply.ErrorTypeEnum.None: // no Error
                        applicationRoles = reply.LocalRoles;
                        networkRoles = reply.NetworkRoles;
                        isLocalUser = reply.IsLocalUser;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Get the application roles for the current user.
        /// </summary>
        /// <param name="application">The application to check roles for</param>
        /// <param name="arguments">Arguments to the application</param>
        /// <param name="roleArgument">The command arguments to extract roles</param>
        /// <param name="localRoleArgument">The command arguments to extract local roles</param>
        /// <param name="networkRoleArguments">The command arguments to extract network roles</param>
        /// <param name="desktopName">The name of the desktop that the application will run on</param>
        public static void GetRolesForApplicationEx(string application, string arguments, string roleArgument, string localRoleArgument, List<string> networkRoleArguments,
            string desktopName,
            out List<RoleReference> roleReferences,
            out List<RoleReference> networkRoleReferences,
            out bool isLocalUser)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new GetRolesForApplicationExRequest
                {
                    Application = application,
                    Arguments = arguments,
                    RoleArgument = roleArgument,
                    LocalRoleArgument = localRoleArgument,
                    NetworkRoleArguments = networkRoleArguments,
                    DesktopName = desktopName
                };

                // This is a direct cast rather than ExchangeMessageAs, so a reply of another type
                // throws InvalidCastException instead of DirectAuthorizeException.
                var reply = (GetRolesForApplicationExReply)client.ExchangeMessage(request);
                // Only a non-empty RoleNotFoundMessage fails; null or empty means the role
                // references are valid.
                if (!string.IsNullOrEmpty(reply.RoleNotFoundMessage))
                {
                    throw new RoleNotFoundException(reply.RoleNotFoundMessage);
                }
                
                roleReferences = reply.RoleReferences;
                networkRoleReferences = reply.NetworkRoleReferences;
                isLocalUser = reply.IsLocalUser;
            }
        }

        /// <summary>
        /// Get the desktop roles for the current user.
        /// </summary>
        public static void GetDesktopRoles(out List<Role> desktopRoles, out List<Role> networkRoles, out bool isLocalUser)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new StartPrivilegeElevationRequest
                {
                    Type = PrivilegeType.Desktop,
                };

                var reply = client.ExchangeMessageAs<StartPrivilegeElevationReply>(request);
                // Any non-empty ErrorMessage is reported as RoleNotFoundException, whatever
                // ErrorType the reply carries.
                if (!string.IsNullOrEmpty(reply.ErrorMessage))
                {
                    throw new RoleNotFoundException(reply.ErrorMessage);
                }
                isLocalUser = reply.IsLocalUser;
                desktopRoles = reply.LocalRoles;
                networkRoles = reply.NetworkRoles;
            }
        }

        /// <summary>
        /// Launch a shell using an elevated role
        /// </summary>
        /// <param name="roleReference">Reference to role to use as elevated privilege</param>
        /// <param name="networkRoleReferences">Network roles to be put on the launch desktop</param>
        /// <param name="desktopName">Desktop name to use for privilege elevation, leave empty for new random desktop name</param>
        /// <param name="useRestrictedToken">Whether or not to use a restricted token for the role that is recorded in the elevation audit</param>
        /// <param name="mapNetworkDrives">Whether to remap network drives or not</param>
        /// <returns>whether the role is elevated</returns>
        public static ElevatePrivilegeReply ElevatePrivilege(RoleReference roleReference, IEnumerable<RoleReference> networkRoleReferences, string desktopName, bool useRestrictedToken, bool mapNetworkDrives)
        {
            // Shell launch: empty application, arguments and startIn; useCurrentEnvironment true;
            // no parent process; no wait; no redirected pipes. Because useCurrentEnvironment is
            // true, the empty startIn is replaced by this process's current directory.
            return ElevatePrivilege(string.Empty, string.Empty, string.Empty, roleReference, networkRoleReferences, true,
                desktopName, 0, false, string.Empty, string.Empty, string.Empty, useRestrictedToken, mapNetworkDrives);
        }

        /// <summary>
        /// Launch an application using an elevated role
        /// </summary>
        /// <param name="application">The application to run on the elevated role</param>
        /// <param name="startIn">The working directory of the application</param>
        /// <param name="arguments">Any arguments to pass to the application</param>
        /// <param name="roleReference">Reference to role to use as elevated privilege</param>
        /// <param name="networkRoleReferences">Network roles to be put on the launch desktop</param>
        /// <param name="useCurrentEnvironment">whether to use the current application environment as default environment of launch desktop</param>
        /// <param name="desktopName">Desktop name to use for privilege elevation, leave empty for new random desktop name</param>
        /// <param name="parentProcessId">Specify a parent process as the parent of created process</param>
        /// <param name="waitForExit">Whether or not to wait for application got closed</param>
        /// <param name="stdinPipe">the name of stdin pipe when we are debugging on incognito desktop</param>
        /// <param name="stdoutPipe">the name of stdout pipe when we are debugging on incognito desktop</param>
        /// <param name="stderrPipe">the name of stderr pipe when we are debugging on incognito desktop</param>
        /// <param name="useRestrictedToken">Whether or not to use a restricted token for the role that is recorded in the elevation audit</param>
        /// <param name="mapNetworkDrives">whether to remap all network drives</param>
        /// <returns>whether the role is elevated</returns>
        public static ElevatePrivilegeReply ElevatePrivilege(string application, string arguments, string startIn, RoleReference roleReference, IEnumerable<RoleReference> networkRoleReferences, bool useCurrentEnvironment, string desktopName, int parentProcessId, bool waitForExit, string stdinPipe, string stdoutPipe, string stderrPipe, bool useRestrictedToken, bool mapNetworkDrives)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                // Connect the client to the server
                client.Connect(AgentSettings.ConnectAgentTimeout);

                List<string> environmentVariables = null;

                // The request carries an environment only when asked to. Otherwise
                // EnvironmentVariables stays null and startIn is sent exactly as given.
                if (useCurrentEnvironment)
                {
                    environmentVariables = new List<string>();

                    // Build environment variables
                    IDictionary dict = System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);

                    foreach (DictionaryEntry de in dict)
                    {
                        // Each entry is "NAME=value"; for example, TEMP with C:\Temp becomes
                        // "TEMP=C:\Temp". The order follows the dictionary's enumeration and is
                        // not sorted.
                        environmentVariables.Add(SafeFormat.Format("{0}={1}", de.Key, de.Value));
                    }

                    // Overrides any startIn the caller passed.
                    startIn = Environment.CurrentDirectory;
                    Log.Verbose("Use current environment, use current directory as start in path: {0} ", startIn);
                }

                // NetworkRoleReferences is copied into a new list, and null becomes an empty list.
                // The request never carries null there, and later changes to the caller's sequence
                // are not seen.
                var request = new ElevatePrivilegeRequest
                {
                    Application = application,
                    Arguments = arguments,
                    RoleReference = roleReference,
                    NetworkRoleReferences = (networkRoleReferences == null) 
                        ? new List<RoleReference>() 
                        : new List<RoleReference>(networkRoleReferences),
                    DesktopName = desktopName,
                    StartIn = startIn,
                    EnvironmentVariables = environmentVariables,
                    ParentProcessId = parentProcessId,
                    WaitForExit = waitForExit,
                    StdinPipeName = stdinPipe,
                    StdoutPipeName = stdoutPipe,
                    StderrPipeName = stderrPipe,
                    UseRestrictedToken = useRestrictedToken,
                    MapNetworkDrives = mapNetworkDrives
                };

                ElevatePrivilegeReply reply = client.ExchangeMessageAs<ElevatePrivilegeReply>(request);
                // The checks run in a fixed order: re-authentication, then justification, then
                // Result. A reply that needs authentication therefore raises
                // AuthenticationFailureException even when Result is false. RequireAuth travels as
                // its numeric value through Convert.ToUInt16, and the error code is always 0 here.
                if (reply.RequireAuth != AuthenticationType.None) // need re-authenticate to elevate
                {
                    throw new AuthenticationFailureException(reply.User, 0, Convert.ToUInt16(reply.RequireAuth), reply.SessionId, reply.EncryptProperty);
                }

                if (reply.RequireJustify) // need to justify to elevate
                {
                    throw new JustificationException();
                }

                if (!reply.Result)
                {
                    throw new ZalmevikException(reply.ErrorMessage);
                }

                // Shell launches have an empty application and are not logged.
                if (!string.IsNullOrEmpty(application))
                {
                    Log.Verbose("Application '{0} {1}' started with process ID {2}", application, arguments, reply.ProcessId);
                }

                return reply;
            }
        }

        public static AuthenticatePrivilegeReply AuthenticatePrivilege(string sessionId, EncryptedContent kerberosAuthentication)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new AuthenticatePrivilegeRequest()
                {
                    SessionId = sessionId,
                    KerberosAuthentication = kerberosAuthentication
                };

                var reply = client.ExchangeMessageAs<AuthenticatePrivilegeReply>(request);
                // The checks run in a fixed order: authentication, justification, a non-zero
                // LastErrorCode as Win32Exception, then Result. Only a reply that passes all four
                // is returned. Unlike ElevatePrivilege, the agent's LastErrorCode is passed into
                // AuthenticationFailureException.
                if (reply.RequireAuth != AuthenticationType.None) // need re-authenticate to elevate
                {
                    throw new AuthenticationFailureException(reply.User, reply.LastErrorCode, Convert.ToUInt16(reply.RequireAuth), reply.SessionId, reply.EncryptProperty);
                }

                if (reply.RequireJustify) // need to justify to elevate
                {
                    throw new JustificationException();
                }

                if (reply.LastErrorCode != 0)
                {
                    throw new Win32Exception(reply.LastErrorCode);
                }

                if (!reply.Result)
                {
                    throw new ZalmevikException(reply.ShortMessage);
                }
                return reply;
            }
        }

        public static JustifyPrivilegeReply JustifyPrivilege(Justification justification)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new JustifyPrivilegeRequest()
                {
                    Justification = justification
                };
                var reply = client.ExchangeMessageAs<JustifyPrivilegeReply>(request);

                // A false Result throws with the agent's ErrorMessage, so callers only receive
                // successful replies.
                if (!reply.Result)
                {
                    throw new DirectAuthorizeException(reply.ErrorMessage);
                }
                return reply;
            }
        }

        public static bool ResumeApplication(int threadId)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                // Connect the client to the server
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new ResumeApplicationRequest
                {
                    ThreadId = threadId
                };

                // Direct cast; a Success of false is returned to the caller, not thrown.
                ResumeApplicationReply reply = (ResumeApplicationReply)client.ExchangeMessage(request);
                Log.Verbose("Application resumed with thread ID {0} : Success = {1}", threadId, reply.Success);
                return reply.Success;
            }
        }

        public static void EndRunApplication(int processId)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                // Connect the client to the server
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new EndRunApplicationRequest
                {
                    ProcessId = processId
                };

                // The cast only checks the reply type. The log line is written for any non-error
                // reply of this type.
                var reply = (EndRunApplicationReply)client.ExchangeMessage(request);
                Log.Verbose("Application ended with process ID {0}", processId);
            }
        }

        /// <summary>
        /// Clear the desktop information of the agent.
        /// </summary>
        /// <param name="desktopName">The clearing desktop name</param> 
        /// <param name="force">If the desktop with desktopName is in using, clear it.</param>
        /// <returns>Ture if success to clear, otherwise return faslse.</returns>
        public static bool ClearDesktopInfo(string desktopName, bool force)
        {
            // Exceptions propagate, so false is returned only when the agent reports Succeeded as
            // false.
            bool success = false;
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new ClearDesktopInfoRequest
                {
                    DesktopName = desktopName,
                    Force = force
                };
                var reply = (ClearDesktopInfoReply)client.ExchangeMessage(request);
                success = reply.Succeeded;
            }
            return success;
        }

        /// <summary>
        /// Switch to target desktop
        /// </summary>
        /// <param name="desktopName">The target desktop name</param>
        public static void StartSwitchDesktop(string desktopName)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new StartSwitchDesktopRequest
                {
                    DesktopName = desktopName
                };

                var reply = client.ExchangeMessageAs<StartSwitchDesktopReply>(request);
                // An ErrorMessage that is null, empty or whitespace-only counts as success.
                if (!string.IsNullOrWhiteSpace(reply.ErrorMessage))
                {
                    throw new ZalmevikException(reply.ErrorMessage);
                }
            }
        }
        
        /// <summary>
        /// Get all created desktops
        /// </summary>
        /// <param name="desktops">created desktops</param>
        public static void GetAllDesktops(out List<DesktopInfo> desktops)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                GetAllDesktopsRequest request = new GetAllDesktopsRequest();
                // Direct cast; the list is handed over as the reply carries it, null included.
                GetAllDesktopsReply reply = (GetAllDesktopsReply)client.ExchangeMessage(request);

                desktops = reply.Desktops;
            }
        }
        
        /// <summary>
        /// Validates that the desktop app is running and have the specific communication port
        /// </summary>
        /// <returns> if true then DZTray is running and have the specific communication port of this desktop. </returns>
        public static bool ValidateDzTray()
        {
            bool ret = false;

            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                ValidateDzTrayRequest request = new ValidateDzTrayRequest();
                // Direct cast; IsValid from the reply is the whole result.
                ValidateDzTrayReply reply = (ValidateDzTrayReply)client.ExchangeMessage(request);

                ret = reply.IsValid;
            }
            return ret;
        }
        
        /// <summary>
        /// Runs the desktop application
        /// </summary>
        public static void RunDzTray()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                RunDzTrayRequest request = new RunDzTrayRequest();
                // The reply is discarded; only its type is checked by the cast.
                RunDzTrayReply reply = (RunDzTrayReply)client.ExchangeMessage(request);
            }
        }

        /// <summary>
        /// Get agent audit state information
        /// </summary>
        /// <returns>The session auditing states of all sessions</returns>
        public static IEnumerable<SessionAuditInfo> GetAuditState(TimeSpan connectTimeout)
        {
            // Uses the DirectAuthorizeSystem pipe with a caller-supplied connect timeout instead
            // of ConnectAgentTimeout. The returned sequence is the reply's collection, handed back
            // after the connection is closed.
            using (Client client = new Client("DirectAuthorizeSystem"))
            {
                client.Connect(connectTimeout);

                var request = new GetAuditStateRequest();

                var reply = (GetAuditStateReply)client.ExchangeMessage(request);

                return reply.AuditState;
            }
        }
        #region Proxy Environment Support Methods
        /// <summary>
        /// Save proxy credentials from SaveProxyCredentialsForm
        /// </summary>
        /// <param name="proxyURL">The definite proxy url</param>
        /// <param name="username">The username or empty string for system account</param>
        /// <param name="encryptedPassword">The encrypted password from client</param>
        public static void SaveProxyCredentials(string proxyURL, string username, string encryptedPassword)
        {
            // Proxy credentials, caches, diagnostics and other administrative calls go to the
            // DirectAuthorizeAdmin pipe. The password is passed through as the caller encrypted
            // it; nothing is encrypted here.
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new SaveProxyCredentialsRequest
                {
                    ProxyUrl = proxyURL,
                    UserName = username,
                    EncryptedPassword = encryptedPassword
                };
                var reply = (SaveProxyCredentialsReply)client.ExchangeMessage(request);
            }
        }

        /// <summary>
        /// Loads saved credentials from trusted proxy credential store
        /// </summary>
        /// <param name="proxyURL">The proxy url</param>
        /// <param name="needPassword">Whether get password or email only information</param>
        /// <param name="username">The username of proxy credential stored in agent</param>
        /// <param name="encryptedPassword">The encrypted password of proxy credential stored in agent</param>
        public static void LoadProxyCredentials(string proxyURL, bool needPassword, out string username, out string encryptedPassword)
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new LoadProxyCredentialsRequest
                {
                    ProxyUrl = proxyURL,
                    WithPassword = needPassword
                };
                // Both outputs come straight from the reply, whatever needPassword was.
                var reply = (LoadProxyCredentialsReply)client.ExchangeMessage(request);

                username = reply.UserName;
                encryptedPassword = reply.EncryptedPassword;
            }
        }

        /// <summary>
        /// Remove proxy credential from trusted proxy credential store
        /// </summary>
        /// <param name="proxyURL">The proxy url</param>
        public static void RemoveProxyCredentials(string proxyURL)
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new RemoveProxyCredentialsRequest
                {
                    ProxyUrl = proxyURL
                };
                var reply = (RemoveProxyCredentialsReply)client.ExchangeMessage(request);
            }
        }
        #endregion
        /// <summary>
        /// Get diagnostics information from agent
        /// </summary>
        /// <param name="basicDiagnostics">basic diagnostics</param>
        /// <param name="logonInfoList">list of logon info</param>
        /// <param name="sessionList">list of error sessions</param>
        /// <param name="psSessionList">list of running powershell</param>
        /// <param name="bindingDiagnostics">certificate bindings diagnostics</param>
        /// <param name="mfaDiagnostics">mfa diagnostics</param>
        /// <param name="altMfaDiagnostics">mfa diagnostics of alternative logon failure</param>
        /// <param name="localAccountMgmtDiagnostics">Local Account Management diagnostics</param>
        public static void GetDiagnostics(out BasicDiagnostics basicDiagnostics, out List<LogonInfoDiagnostics> logonInfoList, out List<SessionDiagnostics> sessionList,
                                out List<PsSessionDiagnostics> psSessionList, out BindingDiagnostics bindingDiagnostics,
                                out MfaDiagnostics mfaDiagnostics, out string altMfaDiagnostics, out LocalAccountManagementDiagnostics localAccountMgmtDiagnostics)
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new GetDiagnosticsRequest();
                var reply = client.ExchangeMessageAs<GetDiagnosticsReply>(request);

                basicDiagnostics = reply.BasicDiagnostics;
                logonInfoList = reply.LogonInfoList;
                sessionList = reply.SessionList;
                psSessionList = reply.PsSessionList;
                bindingDiagnostics = reply.BindingDiagnostics;
                mfaDiagnostics = reply.MfaDiagnostics;
                altMfaDiagnostics = reply.AltMfaDiagnostics;
                localAccountMgmtDiagnostics = reply.LocalAccountManagementDiagnostics;
            }
        }
        
        /// <summary>
        /// Get offline MFA diagnostics information from agent
        /// </summary>
        /// <param name="sid">target SID</param>
        /// <param name="offlineData">result diagnostic data</param>
        /// <returns>success or not</returns>
        public static bool GetOfflineMfaDiagnostics(SerializableSid sid, out OfflineMfaDiagnostics offlineData)
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                // offlineData is set from the reply even when Result is false.
                var reply = client.ExchangeMessageAs<GetOfflineMfaDiagnosticsReply>(new GetOfflineMfaDiagnosticsRequest { User = sid });
                offlineData = reply.Data;
                return reply.Result;
            }
        }

        /// <summary>
        /// dump the content of agent caches
        /// </summary>
        /// <param name="sids">&lt;SAM Name, SID of the SAM Name&gt; map from the names in the Sid cache</param>
        /// <param name="names">&lt;SID, SAM Name of the SID&gt; map from the names in the Name cache</param>
        /// <param name="assignees">&lt;SID, Assignee&gt; map from the assignee cache</param>
        /// <param name="localRoleAssignmentsList">list of assignments of the role sets collected on agent for RightSync</param>
        /// <param name="roleAssignmentsList">list of collected sets of RoleAssignments</param>
        /// <param name="roleDefinitions">list of collected sets of RoleDefinitions</param>
        /// <param name="rights">List of collected Rights</param>
        /// <param name="accessTokenInfoList">List of collected AccessTokenInfo</param>
        /// <param name="zoneHierarchy">path of the cached hierarchy of root zone to target zone, no other cache of hierarchy in agent</param>
        public static void DumpCache(out List<CacheEntryInfo<SamName>> sids,
            out List<CacheEntryInfo<SerializableSid>> names,
            out List<CacheEntryInfo<Assignee>> assignees, 
            out List<RoleAssignmentList> localRoleAssignmentsList,
            out List<CacheEntryInfo<RoleAssignmentList>> roleAssignmentsList,
            out List<CacheEntryInfo<RoleDefinition>> roleDefinitions, 
            out List<CacheEntryInfo<Right>> rights,
            out List<CacheEntryInfo<AccessTokenInfo>> accessTokenInfoList,
            out List<Zone> zoneHierarchy,
            out List<RecentLogonInfo> recentLogonInfoList)
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new DumpCacheRequest();
                var reply = (DumpCacheReply)client.ExchangeMessage(request);

                sids = reply.Sids;
                names = reply.Names;
                assignees = reply.Assignees;
                localRoleAssignmentsList = reply.LocalRoleAssignmentsList;
                roleAssignmentsList = reply.RoleAssignmentsList;
                roleDefinitions = reply.RoleDefinitions;
                rights = reply.Rights;
                accessTokenInfoList = reply.AccessTokenInfoList;
                zoneHierarchy = reply.ZoneHierarchy;
                recentLogonInfoList = reply.RecentLogonInfoList;
            }
        }

        /// <summary>
        /// refresh all agent caches
        /// </summary>
        public static void RefreshCache()
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new RefreshCacheRequest();
                var reply = (RefreshCacheReply)client.ExchangeMessage(request);
            }
        }

        /// <summary>
        /// Delete the profile cache file of the agent.
        /// </summary>
        public static void FlushCache()
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new FlushCacheRequest();
                var reply = (FlushCacheReply)client.ExchangeMessage(request);
            }
        }

        /// <summary>
        /// Get authorization information from agent.
        /// </summary>
        /// <param name="replySamName">The re-formated input SAM name</param>
        /// <param name="roleInfo">The AuthorizationInfo</param>
        /// <param name="sessions">list of running session</param>
        /// <param name="version">The version of DZ agent</param>
        /// <param name="computer">The Computer name.</param>
        /// <param name="joinedDomain">The joined DZ domain.</param>
        /// <param name="zoneCanonicalName">Specifies the user belongs to this zone</param>
        /// <param name="agentState">agent license state</param>
        /// <param name="isAuditingAvailable">Specify whether the auditing is available</param>
        public static void GetAuthorizationInfo(out SamName replySamName,
                                                out AuthorizationRoleInfo roleInfo,
                                                out List<AuthorizationSession> sessions,
                                                out string version,
                                                out string computer,
                                                out string joinedDomain,
                                                out string zoneCanonicalName,
                                                out AgentState agentState,
                                                out bool isAuditingAvailable)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new GetAuthorizationInfoRequest();
                var reply = (GetAuthorizationInfoReply)client.ExchangeMessage(request);

                replySamName = reply.SamName;
                roleInfo = reply.RoleInfo;
                sessions = reply.Sessions;
                version = reply.Version;
                computer = reply.Computer;
                joinedDomain = reply.JoinedDomain;
                zoneCanonicalName = reply.ZoneCanonicalName;
                agentState = reply.AgentState;
                isAuditingAvailable = reply.IsAuditingAvailable;
            }
        }
        /// <summary>
        /// Get authorization information from agent.
        /// </summary>
        /// <param name="samName">The running session's painted SAM name.</param>
        /// <param name="replySamName">The re-formated input SAM name</param>
        /// <param name="roleInfo">The AuthorizationInfo</param>
        /// <param name="sessions">list of running session</param>
        /// <param name="version">The version of DZ agent</param>
        /// <param name="computer">The Computer name.</param>
        /// <param name="joinedDomain">The joined DZ domain.</param>
        /// <param name="zoneCanonicalName">Specifies the user belongs to this zone</param>
        /// <param name="agentState">agent license state</param>
        /// <param name="isAuditingAvailable">Specify whether the auditing is available</param>
        public static void GetAuthorizationInfoEx(SamName samName,
                                                out SamName replySamName,
                                                out AuthorizationRoleInfo roleInfo,
                                                out List<AuthorizationSession> sessions,
                                                out string version,
                                                out string computer,
                                                out string joinedDomain,
                                                out string zoneCanonicalName,
                                                out AgentState agentState,
                                                out bool isAuditingAvailable)
        {
            // Unlike GetAuthorizationInfo, this variant asks about a given SAM name and goes to
            // the DirectAuthorizeAdmin pipe.
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new GetAuthorizationInfoExRequest { SamName = samName };
                var reply = (GetAuthorizationInfoExReply)client.ExchangeMessage(request);

                replySamName = reply.SamName;
                roleInfo = reply.RoleInfo;
                sessions = reply.Sessions;
                version = reply.Version;
                computer = reply.Computer;
                joinedDomain = reply.JoinedDomain;
                zoneCanonicalName = reply.ZoneCanonicalName;
                agentState = reply.AgentState;
                isAuditingAvailable = reply.IsAuditingAvailable;
            }
        }

        /// <summary>
        /// Check if logon with the specified user is permitted.
        /// </summary>
        /// <param name="userName">user who logon</param>
        /// <param name="userSid">user sid</param>
        /// <param name="groupSids">groups which user belongs to</param>
        /// <param name="logonType">Logon Type by Winlogon</param>
        /// <returns>Specify whether logon is allowed</returns>
        public static bool IsLogonPermitted(string userName, SerializableSid userSid, List<SidAndAttributes> groupSids,
            LogonType logonType, TimeSpan connectTimeout)
        {
            // Uses the DirectAuthorizeSystem pipe and the caller's timeout, as GetAuditState does.
            using (Client client = new Client("DirectAuthorizeSystem"))
            {
                client.Connect(connectTimeout);
                var request = new IsLogonPermittedRequest
                {
                    UserName = userName,
                    UserSid = userSid,
                    GroupSids = groupSids,
                    LogonType = logonType
                };
                var reply = (IsLogonPermittedReply)client.ExchangeMessage(request);
                return reply.IsPermitted;
            }
        }

        /// <summary>
        /// Get if the agent state and license state
        /// </summary>
        /// <param name="isJoined">is computer joined zone</param>
        /// <param name="isReady">is agent license state ready</param>
        public static void GetAgentState(out bool isJoined, out bool isReady)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new GetAgentStateRequest();
                var reply = client.ExchangeMessageAs<GetAgentStateReply>(request);
                isJoined = reply.IsJoined;
                isReady = reply.IsReady;
            }
        }

        /// <summary>
        /// Run authorization center with the specified desktop name 
        /// </summary>
        /// <param name="desktopName">desktop to be used</param>
        public static void RunAuthorizationCenter(string desktopName)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new RunAuthorizationCenterRequest
                {
                    DesktopName = desktopName
                };
                var reply = (RunAuthorizationCenterReply)client.ExchangeMessage(request);
            }
        }

        /// <summary>
        /// Notify the agent that the zone has changed so that it can update related information.
        /// </summary>
        /// <param name="changeType">The type of zone change</param>
        /// <returns>Whether succeed or not; error message.</returns>
        public static string NotifyChangeZone(ZoneChangeType changeType)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                // Connect the client to the server
                client.Connect(AgentSettings.ConnectAgentTimeout);

                var request = new NotifyZoneChangeRequest { ChangeType = changeType };
                var reply = client.ExchangeMessageAs<NotifyZoneChangeReply>(request);
                // The reply's message is returned unchanged; a non-empty message does not throw
                // here.
                return reply.ErrorMessage;
            }
        }

        /// <summary>
        /// Notify the agent that does personalize change
        /// </summary>
        /// <param name="hostname">hostname of personalization</param>
        /// <param name="issuerCert">Cert of personalize issuer</param>
        /// <returns>whether the agent is notified successfully</returns>
        public static bool NotifyPersonalizeChange(string hostname, byte[] issuerCert)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new NotifyPersonalizeChangeRequest
                {
                    Hostname = hostname,
                    IssuerCert = issuerCert
                };
                var reply = client.ExchangeMessageAs<NotifyPersonalizeChangeReply>(request);
                return (reply.Result);
            }
        }

        /// <summary>
        /// Notify the agent that does un-personalize the device
        /// </summary>
        /// <returns>whether the agent is notified successfully</returns>
        public static bool NotifyUnpersonalizeDevice()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new NotifyUnpersonalizeDeviceRequest();
                var reply = client.ExchangeMessageAs<NotifyUnpersonalizeDeviceReply>(request);
                return (reply.Result);
            }
        }

        /// <summary>
        /// Notify the agent that the un-personalize tenant
        /// </summary>
        /// <param name="networkdisconnected">Whether the account will be logged off now.</param>
        /// <returns>whether the agent is notified successfully</returns>
        public static bool NotifyUnpersonalizeChange(bool networkdisconnected)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new NotifyUnpersonalizeChangeRequest
                {
                    Disconnected = networkdisconnected
                };
                var reply = client.ExchangeMessageAs<NotifyUnpersonalizeChangeReply>(request);
                return (reply.Result);
            }
        }

        /// <summary>
        /// Notify the agent that does tenant change
        /// </summary>
        /// <returns>whether the agent is notified successfully</returns>
        public static bool NotifyTenantChange()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new NotifyTenantChangeRequest();
                var reply = client.ExchangeMessageAs<NotifyTenantChangeReply>(request);
                return (reply.Result);
            }
        }

        /// <summary>
        /// Start BIO device authentication
        /// </summary>
        /// <param name="sessionId">sessionId of the authentication</param>
        /// <param name="pipeName">Name of connection pipe to communicate with agent</param>
        /// <returns>StartAuthentication response</returns>
        public static Zalmevik.DirectAuthorize.Agent.Common.RestResponses.Response StartAuthentication(string sessionId, string pipeName)
        {
            // The pipe name comes from the caller instead of being fixed.
            using (Client client = new Client(pipeName))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new StartAuthenticationRequest { SessionId = sessionId };
                var reply = (StartAuthenticationReply)client.ExchangeMessage(request);

                // A non-null CallResponse takes precedence over ChallengeResponse.
                if (reply.CallResponse != null)
                {
                    return reply.CallResponse;
                }

                return reply.ChallengeResponse;
            }
        }
        
        /// <summary>
        /// Advance BIO device authentication
        /// </summary>
        /// <param name="sessionId">sessionId of the authentication</param>
        /// <param name="mechanismName">mechanism name of the authentication</param>
        /// <param name="advanceAuthentication">Authentication result</param>
        /// <param name="pipeName">Name of connection pipe to communicate with agent</param>
        /// <returns>AdvanceAuthentication response</returns>
        public static Zalmevik.DirectAuthorize.Agent.Common.RestResponses.Response AdvanceAuthentication(string sessionId, string mechanismName,
            Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication advanceAuthentication, string pipeName)
        {
            using (Client client = new Client(pipeName))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new AdvanceAuthenticationRequest {
                    SessionId = sessionId, 
                    MechanismName = mechanismName, 
                    AdvanceAuthentication = advanceAuthentication
                };
                var reply = (AdvanceAuthenticationReply)client.ExchangeMessage(request);

                // A non-null CallResponse takes precedence over AuthenticationResponse.
                if (reply.CallResponse != null)
                {
                    return reply.CallResponse;
                }

                return reply.AuthenticationResponse;
            }
        }
        
        /// <summary>
        /// Save Info after successful authentication
        /// </summary>
        /// <param name="request">Info to be saved</param>
        public static void SaveMfaInfo(SaveMfaRequest request)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                // The caller builds the request. Authentication is checked first, then a non-zero
                // LastErrorCode is raised as Win32Exception.
                var reply = (SaveMfaReply)client.ExchangeMessage(request);

                if (reply.RequireAuth != AuthenticationType.None) // need re-authenticate to elevate
                {
                    throw new AuthenticationFailureException(reply.User, reply.LastErrorCode, Convert.ToUInt16(reply.RequireAuth), reply.SessionId, reply.EncryptProperty);
                }

                if (reply.LastErrorCode != 0)
                {
                    throw new Win32Exception(reply.LastErrorCode);
                }
            }
        }

        /// <summary>
        /// Get MFa offline mode and saved info from agent
        /// </summary>
        /// <param name="lastOnlineMfaSuccess">tell whether last mfa is online MFA success</param>
        /// <param name="offlineTokenExists">tell whether offline mode token is set</param>
        /// <param name="offlineTokenLastUpdate">last time offline mode token is updated</param>
        /// <param name="offlineMfaDisabled">true if it's not allowed to use offline token</param>
        /// <param name="yubiKeySecretExists">true if yubikey secret exists for current user</param>
        public static void GetMfaOfflineInfo(out bool lastOnlineMfaSuccess, out bool offlineTokenExists, 
            out DateTime? offlineTokenLastUpdate, out bool offlineMfaDisabled, out bool yubiKeySecretExists)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new GetMfaOfflineInfoRequest();
                var reply = (GetMfaOfflineInfoReply)client.ExchangeMessage(request);
                lastOnlineMfaSuccess = reply.LastOnlineMfaSuccess;
                offlineTokenExists = reply.OfflineTokenExists;
                offlineTokenLastUpdate = reply.OfflineTokenLastUpdate;
                // Only MfaNotAllowed counts as disabled; every other OfflineMfaState gives false.
                offlineMfaDisabled = (reply.OfflineMfaMode == OfflineMfaState.MfaNotAllowed);
                yubiKeySecretExists = reply.YubiKeySecretExists;
            }
        }

        /// <summary>
        /// Save RADIUS Pre-shared Key on agent
        /// </summary>
        /// <param name="encryptedSecret">RADIUS Pre-shared Key</param>
        public static void SaveRadiusPreSharedSecret(string encryptedSecret)
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new SaveRadiusSharedSecretRequest { EncryptedSecret = encryptedSecret };
                var reply = (SaveRadiusSharedSecretReply)client.ExchangeMessage(request);
            }
        }

        /// <summary>
        ///  Sync zone managed local accounts when local account management is enabled.
        /// </summary>
        public static void SyncZoneManagedLocalAccounts(out string message)
        {
            using (Client client = new Client("DirectAuthorizeAdmin"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new SyncZoneManagedLocalAccountsRequest();
                var reply = (SyncZoneManagedLocalAccountsReply)client.ExchangeMessage(request);
                message = reply.Message;
            }
        }
        
        /// <summary>
        /// This method is to get a list of vaulted accounts that are assigned to the current user
        /// </summary>
        /// <param name="application">Application to launch</param>
        /// <param name="arguments">Application arguments</param>
        public static List<VaultedAccount> GetVaultedAccounts(String application, String arguments)
        {
            List<VaultedAccount> ret = null;
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new GetVaultedAccountsRequest()
                {
                    Application = application,
                    Arguments = arguments
                };
                var reply = (GetVaultedAccountsReply)client.ExchangeMessage(request);
                // A failed lookup throws, so null is returned only if a successful reply has no
                // Accounts list.
                if (reply.Success)
                {
                    ret = reply.Accounts;
                }
                else
                {
                    throw new ZalmevikException(reply.ErrorMessage);
                }
            }
            return ret;
        }

        /// <summary>
        /// Launch an application using an elevated role
        /// </summary>
        /// <param name="application">Application to run</param>
        /// <param name="arguments">Application arguments</param>
        /// <param name="startIn">Where the app starts</param>
        /// <param name="desktop">Desktop name to use</param>
        /// <param name="account">Vaulted account to use</param>
        public static void RunWithVaultedAccount(String application, String arguments, String startIn, String desktop,
                                                 VaultedAccount account)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                var request = new RunWithVaultedAccountRequest
                {
                    Application = application,
                    Arguments = arguments,
                    StartIn = startIn,
                    DesktopName = desktop,
                    Account = account
                };
                var reply = (RunWithVaultedAccountReply)client.ExchangeMessage(request);
                // AuthType is checked before Success. The AuthenticationFailureException gets an
                // empty session id and error code 0.
                if (reply.AuthType != AuthenticationType.None)
                {
                    throw new AuthenticationFailureException(reply.User, 0, Convert.ToUInt16(reply.AuthType),
                        string.Empty, reply.EncryptProperty);
                }
                else if (!reply.Success)
                {
                    throw new ZalmevikException(reply.ErrorMessage);
                }
            }
        }

        public static void AuthenticateRunWithVaultedAccount(String sessionId, EncryptedContent kerberosAuthentication)
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                AuthenticateRunWithVaultedAccountRequest request = new AuthenticateRunWithVaultedAccountRequest()
                {
                    KerberosAuthentication = kerberosAuthentication
                };
                var reply = client.ExchangeMessageAs<AuthenticateRunWithVaultedAccountReply>(request);
                // Same order as AuthenticatePrivilege without the justification step:
                // authentication, then LastErrorCode, then Success.
                if (reply.AuthType != AuthenticationType.None)
                {
                    throw new AuthenticationFailureException(reply.User, reply.LastErrorCode, Convert.ToUInt16(reply.AuthType),
                        string.Empty, reply.EncryptProperty);
                }

                if (reply.LastErrorCode != 0)
                {
                    throw new Win32Exception(reply.LastErrorCode);
                }

                if (!reply.Success)
                {
                    throw new ZalmevikException(reply.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Remove run with vaulted account session
        /// </summary>
        /// <returns>whether the session removed</returns>
        public static bool RemoveRunWithVaultedAccountSession()
        {
            using (Client client = new Client("DirectAuthorizeUser"))
            {
                client.Connect(AgentSettings.ConnectAgentTimeout);
                RemoveRunWithVaultedAccountSessionReply reply = client.ExchangeMessageAs<RemoveRunWithVaultedAccountSessionReply>(new RemoveRunWithVaultedAccountSessionRequest());
                return reply.Success;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Destructor for the class
        /// </summary>
        ~Client()
        {
            // Finalizer path: it only marks the object disposed and leaves the pipe stream to its
            // own finalizer.
            Dispose(false);
        }

        /// <summary>
        /// Create a new client
        /// </summary>
        private void CreateClient()
        {
            // Create the client
            const string serverName = ".";
            // A new stream is created on every Connect. The server name "." limits the connection
            // to the local machine. The Impersonation level lets the server act under this
            // client's identity while serving it. PipeOptions.None makes every read and write
            // synchronous.
            m_namedPipeClientStream = new NamedPipeClientStream(serverName, m_pipeName, PipeDirection.InOut, PipeOptions.None,
                TokenImpersonationLevel.Impersonation);
        }

        /// <summary>
        /// Authenticate the connection to the server
        /// </summary>
        private void Authenticate()
        {
            // Send our process id to the server
            int processId = Process.GetCurrentProcess().Id;
            // The handshake writes the process id and then the thread id as the first bytes on the
            // pipe, before any request. ExchangeMessage uses the same byte stream, so reordering
            // or dropping either write would misalign every later message. GetCurrentThreadId
            // gives the OS thread id, not ManagedThreadId.
            int threadId = AppDomain.GetCurrentThreadId();

            // BitConverter emits exactly 4 bytes in the machine's byte order, which is
            // little-endian on Windows. For example, process id 4660 (0x1234) is sent as 34 12 00
            // 00.
            byte[] processBytes = BitConverter.GetBytes(processId);
            WriteData(processBytes);

            byte[] threadBytes = BitConverter.GetBytes(threadId);
            WriteData(threadBytes);

            // Receive the server's process id
            byte[] serverBytes = new byte[4];
            // A single Read must return all 4 bytes. A shorter read throws instead of retrying,
            // including 0 when the server has closed its end, and ServerProcessId is left
            // unchanged.
            int bytesRead = m_namedPipeClientStream.Read(serverBytes, 0, serverBytes.Length);
            if (bytesRead != serverBytes.Length)
            {
                throw new Exception(
                    SafeFormat.Format("Received {0} bytes for process id rather than the expected {1}",
                        bytesRead,
                        serverBytes.Length));
            }
            // ServerProcessId stays 0 until this point, so it only holds the server's id after
            // Connect has returned.
            ServerProcessId = BitConverter.ToInt32(serverBytes, 0);
        }

        /// <summary>
        /// Write data to the pipe
        /// </summary>
        /// <param name="data">the data as a byte array</param>
        private void WriteData(byte[] data)
        {
            // Flush followed by WaitForPipeDrain blocks until the server has read every byte
            // written. Each WriteData therefore returns only once the peer has consumed the data,
            // and no timeout applies to this wait.
            m_namedPipeClientStream.Write(data, 0, data.Length);
            m_namedPipeClientStream.Flush();
            m_namedPipeClientStream.WaitForPipeDrain();
        }

        /// <summary>
        /// Throw an ObjectDisposedException if the client was disposed
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("Client");
            }
        }

        /// <summary>
        /// Cleans up unmanaged resources owned by the
        /// NamedPipeClient and optionally closes it.
        /// </summary>
        /// <param name="disposing">True == dispose both unmanaged and managed resources. False == only dispose unmanaged</param>
        protected virtual void Dispose(bool disposing)
        {
            // Idempotent: a second Dispose, or the finalizer running after Dispose, does nothing.
            // The stream is released only when disposing is true, because from the finalizer it
            // may already have been finalized itself.
            if (!m_disposed)
            {
                // These should be disposed in any case
                if (disposing)
                {
                    if (m_namedPipeClientStream != null)
                    {
                        m_namedPipeClientStream.Dispose();
                        // Nulled so IsConnected reports false and no later call reaches the
                        // disposed stream.
                        m_namedPipeClientStream = null;
                    }
                }

                m_disposed = true;
            }
        }
        #endregion
    }
}
