/*
 * Connects to a remote PowerShell endpoint over WS-Management for one configured server and runs
 * queued commands there. The constructor turns the server's login, auth type and the global
 * web-proxy settings into a connection description. Callers queue commands with AddCommand, and
 * each Run sends all queued commands as one pipeline and then empties the queue. The runspace is
 * opened on the first Run and reused by later runs until Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;

namespace Zalmevik.Cloud.iOS.Proxy
{
    internal class ExchangeActiveSync : IDisposable
    {
        /// <summary>
        /// Passed to the connection as the shell URI, so it selects which remote session
        /// configuration the runspace attaches to.
        /// </summary>
        private const string URI_SHELL = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

        /// <summary>
        /// Built once in the constructor, then used both to open the runspace and to produce
        /// DisplayName.
        /// </summary>
        private readonly WSManConnectionInfo m_connectionInfo;
        /// <summary>
        /// Commands wait here until the next Run drains them, in the order they were added.
        /// </summary>
        private readonly List<Command> m_commands = new List<Command>();

        /// <summary>
        /// Null until the first successful Run opens it; after that, every Run shares it.
        /// </summary>
        private Runspace m_runspace;
        private bool m_disposed;

        public ExchangeActiveSync(ActiveSyncServer server)
        {
            // Aggregate seeds one SecureString and appends each character to it in turn; a null
            // password stays null rather than becoming an empty SecureString.
            var password = server.LoginPassword == null ?
                            null :
                            server.LoginPassword.Aggregate(new SecureString(), (ss, c) =>
                            {
                                ss.AppendChar(c);
                                return ss;
                            });
            var credential = string.IsNullOrEmpty(server.LoginName) ? null : new PSCredential(server.LoginName, password);

            m_connectionInfo = new WSManConnectionInfo(new Uri(server.Uri), URI_SHELL, credential);

            // With no login name the connection uses the process's own identity through Negotiate.
            // Otherwise Kerberos is used only when the server asks for it, and Default is used in
            // every other case.
            if (string.IsNullOrEmpty(server.LoginName))
            {
                m_connectionInfo.AuthenticationMechanism = AuthenticationMechanism.NegotiateWithImplicitCredential;
            }
            else if (server.AuthType == ActiveSyncServerAuthType.Kerberos)
            {
                m_connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
            }
            else
            {
                m_connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Default;
            }
            // int.MaxValue places no practical limit on how many redirects the connection follows.
            m_connectionInfo.MaximumConnectionRedirectionCount = int.MaxValue;

            if (Core.ProxyLib.Settings.UseManualWebProxy)
            {
                m_connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                // Basic proxy authentication is set only when a proxy user name is configured;
                // without one, the proxy is reached using only the IE settings.
                if (!string.IsNullOrEmpty(Core.ProxyLib.Settings.WebProxyUsername))
                {
                    m_connectionInfo.ProxyAuthentication = AuthenticationMechanism.Basic;
                    SecureString proxyPassword = new SecureString();
                    foreach (var c in Core.ProxyLib.Settings.WebProxyPassword)
                    {
                        proxyPassword.AppendChar(c);
                    }
                    m_connectionInfo.ProxyCredential = new PSCredential(Core.ProxyLib.Settings.WebProxyUsername, proxyPassword);
                }
            }
        }

        public void AddCommand(string command, string parameter, string value)
        {
            // Shorthand for a command with exactly one named parameter.
            AddCommand(command, p => p.Add(parameter, value));
        }

        /// <summary>
        /// paramFunc fills the new command's parameter collection before it is queued; when it is
        /// null, the command is queued with no parameters.
        /// </summary>
        public void AddCommand(string command, Action<CommandParameterCollection> paramFunc = null)
        {
            var c = new Command(command);
            if (paramFunc != null)
            {
                paramFunc.Invoke(c.Parameters);
            }
            m_commands.Add(c);
        }

        public ICollection<PSObject> Run()
        {
            if (m_runspace == null)
            {
                var runspace = RunspaceFactory.CreateRunspace(m_connectionInfo);
                try
                {
                    // The runspace is stored in the field only after Open succeeds. On failure it
                    // is disposed and the error rethrown, so the next Run tries a fresh
                    // connection.
                    runspace.Open();
                }
                catch
                {
                    runspace.Dispose();
                    throw;
                }
                m_runspace = runspace;
            }

            var pipeline = PowerShell.Create();
            pipeline.Runspace = m_runspace;
            foreach (var c in m_commands)
            {
                pipeline.Commands.AddCommand(c);
            }
            // The queue is emptied before Invoke, so commands are not resent on a later Run even
            // when this invocation throws.
            m_commands.Clear();

            return pipeline.Invoke();
        }

        public string DisplayName
        {
            get
            {
                return m_connectionInfo.ConnectionUri.ToString();
            }
        }

        /// <summary>
        /// Only the managed path releases the runspace; the finalizer path just marks the object
        /// disposed. The flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Dispose managed objects
                if (disposing)
                {
                    m_runspace?.Dispose();
                }

                m_disposed = true;
            }
        }

        ~ExchangeActiveSync()
        {
            try {
                // Only FileNotFoundException is swallowed here; any other exception thrown while
                // disposing still propagates.
                Dispose(false);
            } catch (System.IO.FileNotFoundException) { }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            try {
                Dispose(true);
            } catch (System.IO.FileNotFoundException) { }
        }
    }
}
