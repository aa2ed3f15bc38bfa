/*
 * Builds INetShell sessions for a host. The password-based overloads try the Ssh shell first and
 * fall back to the Telnet shell only when the Ssh constructor throws a SocketException. The
 * shorter overloads forward to the fuller ones with a null callback, and the command variant adds
 * port 22. The Windows-credential and public-key paths have no Telnet fallback: they log the
 * socket error and rethrow it. Any other exception passes straight to the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Sockets;

using Zalmevik.Garratia;

namespace Zalmevik.NetIO
{
	/// <summary>
	/// Topmost class that creates shells depending on whether either SSH or TELNET is being used.
	/// </summary>
	public class NetShellFactory
    {
        public static INetShell MakeNetShell(string host, string user, string password, int timeout, TextWriter log)
        {
            // Forwards with no terminal callback, so the SSH-then-Telnet fallback below applies
            // here as well.
            return MakeNetShell(host, user, password, timeout, log, null);
        }

        public static INetShell MakeNetShellByWinCred(string host, int timeout, TextWriter log)
        {
            return MakeNetShellByWinCred(host, timeout, log, null);
        }

        public static INetShell MakeNetShellByPublicKey(string host, string identityFile, string user,
            string passphrase, int timeout, TextWriter log)
        {
            return MakeNetShellByPublicKey(host, identityFile, user, passphrase, timeout, log, null);
        }
        
        public static INetShell MakeNetShell(string host, string user, string password, int timeout, TextWriter log,
            TerminalCallback callback)
        {
            try
            {
                // Only a SocketException from this constructor leads to the Telnet attempt; it is
                // logged and swallowed, not rethrown.
                return new NetIO.Ssh.NetShell(host, user, password, timeout, log, callback, false);
            }
            catch (SocketException e)
            {
                // Unable to connect with SSH, try to connect with Telnet
                // Other exceptions are thrown to the top.
                Log.Error("Failed to connect to SSH server: {0}", e.Message);
            }
            // Reached only after the SSH attempt failed on a socket error; an exception from the
            // Telnet constructor goes straight to the caller.
            return new NetIO.Telnet.NetShell(host, user, password, timeout, log, callback);
        }

        public static INetShell MakeNetShell(string host, string user, string password, int timeout, TextWriter log,
            TerminalCallback callback, IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
        {
            // Uses 22, the standard SSH port, when the caller gives none.
            return MakeNetShell(host, user, password, timeout, log, callback, commands, expectPatterns, targetPrompt, 22);
        }

        public static INetShell MakeNetShell(string host, string user, string password, int timeout, TextWriter log,
            TerminalCallback callback, IEnumerable<string> commands, IEnumerable<KeyValuePair<string,string>> expectPatterns, string targetPrompt, int sshPort)
        {
            try
            {
                return new NetIO.Ssh.NetShell(host, user, password, timeout, log, callback, false, commands, expectPatterns, targetPrompt, sshPort);
            }
            catch (SocketException e)
            {
                // Unable to connect with SSH, try to connect with Telnet
                // Other exceptions are thrown to the top.
                Log.Error("Failed to connect to SSH server: {0}", e.Message);
            }
            // The Telnet fallback gets the same commands, expect patterns and target prompt, but
            // no port, since sshPort is passed only to the SSH attempt.
            return new NetIO.Telnet.NetShell(host, user, password, timeout, log, callback, commands, expectPatterns, targetPrompt);
        }

        public static INetShell MakeNetShellByWinCred(string host, int timeout, TextWriter log,
            TerminalCallback callback)
        {
            try
            {
                // The user name comes from the Name of a Kerberos client credential, and an empty
                // password is passed on.
                Microsoft.SSPI.ClientCredential clientCred = new Microsoft.SSPI.ClientCredential(Microsoft.SSPI.Credential.Package.Kerberos);
                String u = clientCred.Name;

                return new NetIO.Ssh.NetShell(host, u, "", timeout, log, callback, true);
            }
            catch (SocketException e)
            {
                // Catch but not a handle, rethrow to the upper layer.
                Log.Error("Failed to connect to SSH server: {0}", e.Message);
                // No Telnet fallback on this path: the error is logged and rethrown with its
                // original stack trace.
                throw;
            }
        }

        public static INetShell MakeNetShellByPublicKey(string host, string identityFile, string user,
            string passphrase, int timeout, TextWriter log, TerminalCallback callback)
        {
            try
            {
                return new Zalmevik.NetIO.Ssh.NetShell(host, identityFile, user, passphrase, timeout, log, callback);
            }
            catch (SocketException e)
            {
                // Catch but not a handle, rethrow to the upper layer.
                Log.Error("Failed to connect to SSH server: {0}", e.Message);
                // As with the credential path, a socket failure is logged and rethrown rather than
                // retried over Telnet.
                throw;
            }
        }  
    }
}
