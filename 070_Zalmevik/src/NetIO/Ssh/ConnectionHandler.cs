/*
 * Receives the connection-level events the SSH library raises for a Connection, which hands a new
 * instance and its socket to SSHConnection.Connect. Debug, ignore, error, close and
 * authentication-prompt events are only written to the shared Log. Unknown messages are dropped,
 * and both port forwarding callbacks throw.
 */
using System;
using System.Net.Sockets;
using Zalmevik.Garratia;

using Granados.SSHC;

namespace Zalmevik.NetIO.Ssh
{
    class ConnectionHandler : ISSHConnectionEventReceiver
    {
        private Socket m_socket;
        internal ConnectionHandler(Socket s)
        {
            m_socket = s;
        }

        /// <summary>
        /// The always_display flag is ignored, and every debug payload is decoded as ASCII and
        /// logged at trace level.
        /// </summary>
        public void OnDebugMessage(bool always_display, byte[] msg)
        {
            Log.Trace("DEBUG: " + System.Text.Encoding.ASCII.GetString(msg));
        }

        public void OnIgnoreMessage(byte[] msg)
        {
            Log.Information("Ignore: " + System.Text.Encoding.ASCII.GetString(msg));
        }
        
        public void OnUnknownMessage(byte type, byte[] data)
        {
        }

        public void OnError(Exception error, string msg)
        {
            Log.Error("ERROR: " + msg);
        }

        public void OnConnectionClosed()
        {
            Log.Information("Connection closed");
        }

        public void OnAuthenticationPrompt(string[] prompts)
        {
            // Only the first prompt is logged, and an empty array logs the literal NULL.
            Log.Information("Auth Prompt " + (prompts.Length > 0 ? prompts[0] : "NULL"));
        }

        public Granados.SSHC.PortForwardingCheckResult CheckPortForwardingRequest(string remote_host, int remote_port, string originator_ip, int originator_port)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void EstablishPortforwarding(Granados.SSHC.ISSHChannelEventReceiver receiver, Granados.SSHC.SSHChannel channel)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
