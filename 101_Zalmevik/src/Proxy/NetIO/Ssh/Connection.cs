using System;
using Granados.SSHC;

namespace Zalmevik.Proxy.NetIO.Ssh
{
	public partial class Connection
	{
		/// <summary>
		/// Connects (on the given socket, or a new one to the SSH port) and signs in with the
		/// authentication methods asked for; the session stays open when its last channel closes.
		/// </summary>
		private void Connect(string name, string user, string password, string identityFile, AuthenticationType authenticationType)
		{
			SSHConnectionParameter param = new SSHConnectionParameter();
			param.HostName = name;
			param.UserName = user;
			param.Password = password;
			param.Protocol = SSHProtocol.SSH2;
			if (!string.IsNullOrEmpty(identityFile))
			{
				param.IdentityFile = identityFile;
			}
			param.AuthenticationType = authenticationType;
			// A small window and a wide "dumb" terminal keep long lines from wrapping and keep
			// control codes out of what the expect patterns match.
			param.WindowSize = 4096;
			param.TerminalWidth = 2000;
			param.TerminalName = "dumb";

			if (m_socket == null)
			{
				m_socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
				m_socket.Connect(name, m_sshPort);
				m_log?.Invoke(string.Format("Connected to {0}, Port {1}", name, m_sshPort));
			}

			m_handler = new ConnectionHandler(m_socket);
			try
			{
				m_connection = SSHConnection.Connect(param, m_handler, m_socket) as Granados.SSHCV2.SSH2Connection;
				m_connection.AutoDisconnect = false;
			}
			catch (Exception)
			{
				m_socket.Close();
				m_log?.Invoke(string.Format("Failed to authenticate as {0}", user));
				throw;
			}
			m_log?.Invoke(string.Format("Authenticated as {0}", user));
		}
	}
}
