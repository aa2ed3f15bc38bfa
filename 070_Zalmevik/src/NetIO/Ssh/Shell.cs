using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Zalmevik.Garratia;

using Granados.SSHC;
using Granados.SSHCV2;

namespace Zalmevik.NetIO.Ssh
{
    /// <summary>
    /// Interactive shell on its own channel. Expect and response handling and startup commands are
    /// run by the base class through Initialize.
    /// </summary>
    public class Shell : NetIOBase
    {
        private ShellChannelHandler m_handler;
        private SSHChannel m_channel;

        internal Shell(SSH2Connection connection, TextWriter log, int timeout, TerminalCallback callback)
            : this(connection, log, timeout, callback, null, null, null)
        { }

        /**
         * The consructor accepts a series of commands passed as a list of string formates along with a series of patterns/responses.  When the
         * "interact" method is invoked, the framework will first examine the output stream for any expect pattern, and upon getting a hit will submit the associated response
         * to the shell.  Once none of the expect pattern listed are present, the framework will then issue the list of commands in the sequence that we have been passed
         */
        internal Shell(SSH2Connection connection, TextWriter log, int timeout, TerminalCallback callback, IEnumerable<String> commands, 
            IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt) : base (log, commands, expectPatterns, targetPrompt)
        {
            
            m_handler = new ShellChannelHandler(log, timeout, callback);
            m_channel = connection.OpenShell(m_handler);
            m_log.WriteLine(String.Format("Shell started", (object)null));
            // The expector reads only normal output; stderr on the extended stream is not matched.
            m_expect = new Expector(m_handler.Stream, m_log);
            // Wait for the shell output to settle so we don't time out on expects.
            Thread.Sleep(1000);
            try
            {
                Initialize();
            }
            catch (TimeoutException) // Most likely the prompt never got matched
            {
                // A timeout during startup is reported as a wrong prompt; other exceptions pass
                // through unchanged.
                throw new ShellInitializationException("Wrong system prompt.");
            }
        }

        internal override void DispatchMessage(String message)
        {
            DispatchMessage(message, true);
        }

        internal override void DispatchMessage(String message, bool showInLog)
        {
            if (showInLog)
            {
                Zalmevik.Garratia.Log.Trace("Sending data...\n" + message);
            }
            // ASCII encoding turns non-ASCII characters into '?'.
            byte[] ba = Encoding.ASCII.GetBytes(message);
            m_channel.Transmit(ba);
        }

        /**
         * Closes the management shell
         */
        public void Close()
        {
            m_log.WriteLine("Closing shell");
            m_channel.Close();
            // Waits at most 10 seconds for the close to be confirmed and then returns anyway.
            m_handler.WaitClosed(10000);
        }

    }
}
