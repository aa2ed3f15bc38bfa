// Stand-in for the Granados SSH library's Granados.SSHCV2 namespace (the SSH2 connection and
// its shell and exec channels). The SSH protocol work is handed on to SSH.NET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Granados.SSHC;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Granados.SSHCV2
{
    public class SSH2Connection : SSHConnection
    {
        private readonly SshClient m_client;

        internal SSH2Connection(SSHConnectionParameter param, ISSHConnectionEventReceiver receiver, string host, int port)
            : base(param, receiver)
        {
            List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
            AuthenticationType type = param.AuthenticationType;
            if ((type & (AuthenticationType.GSSAPI | AuthenticationType.GSSKEYEX)) != 0 && (type & ~(AuthenticationType.GSSAPI | AuthenticationType.GSSKEYEX)) == 0)
            {
                throw new SSHException("GSSAPI authentication is not available");
            }
            if ((type & (AuthenticationType.EXTERNALKEYS | AuthenticationType.PUBLICKEY)) != 0 && !string.IsNullOrEmpty(param.IdentityFile))
            {
                PrivateKeyFile key = string.IsNullOrEmpty(param.Password) ? new PrivateKeyFile(param.IdentityFile) : new PrivateKeyFile(param.IdentityFile, param.Password);
                methods.Add(new PrivateKeyAuthenticationMethod(param.UserName, key));
            }
            if ((type & AuthenticationType.PASSWORD) != 0)
            {
                methods.Add(new PasswordAuthenticationMethod(param.UserName, param.Password ?? string.Empty));
            }
            if ((type & AuthenticationType.KEYBOARD_INTERACTIVE) != 0)
            {
                KeyboardInteractiveAuthenticationMethod keyboard = new KeyboardInteractiveAuthenticationMethod(param.UserName);
                keyboard.AuthenticationPrompt += delegate(object sender, AuthenticationPromptEventArgs e)
                {
                    List<string> prompts = new List<string>();
                    foreach (AuthenticationPrompt prompt in e.Prompts)
                    {
                        prompts.Add(prompt.Request);
                        prompt.Response = param.Password;
                    }
                    receiver.OnAuthenticationPrompt(prompts.ToArray());
                };
                methods.Add(keyboard);
            }
            m_client = new SshClient(new ConnectionInfo(host, port, param.UserName, methods.ToArray()));
            m_client.ErrorOccurred += delegate(object sender, ExceptionEventArgs e) { receiver.OnError(e.Exception, e.Exception.Message); };
            try
            {
                m_client.Connect();
            }
            catch (Exception e)
            {
                m_client.Dispose();
                throw new SSHException(e.Message, e);
            }
        }

        /// <summary>
        /// Opens an interactive shell channel with the parameters' terminal.
        /// </summary>
        public SSHChannel OpenShell(ISSHChannelEventReceiver receiver)
        {
            ShellStream stream = m_client.CreateShellStream(m_param.TerminalName, (uint)m_param.TerminalWidth, (uint)m_param.TerminalHeight, 0, 0, m_param.WindowSize);
            ShellChannel channel = new ShellChannel(stream, receiver);
            Notify(receiver, channel);
            return channel;
        }

        /// <summary>
        /// Runs one command on an exec channel.
        /// </summary>
        public SSHChannel Exec(ISSHChannelEventReceiver receiver, string command)
        {
            ExecChannel channel = new ExecChannel(m_client.CreateCommand(command), receiver);
            Notify(receiver, channel);
            channel.Start();
            return channel;
        }

        private static void Notify(ISSHChannelEventReceiver receiver, SSHChannel channel)
        {
            receiver.OnChannelCreated(channel);
            receiver.OnChannelReady();
        }

        public override void Close()
        {
            if (m_client.IsConnected)
            {
                m_client.Disconnect();
            }
            m_client.Dispose();
            m_eventReceiver.OnConnectionClosed();
        }

        private sealed class ShellChannel : SSHChannel
        {
            private readonly ShellStream m_stream;
            private readonly ISSHChannelEventReceiver m_receiver;
            private int m_closed;

            internal ShellChannel(ShellStream stream, ISSHChannelEventReceiver receiver)
            {
                m_stream = stream;
                m_receiver = receiver;
                m_stream.DataReceived += delegate(object sender, ShellDataEventArgs e) { m_receiver.OnData(e.Data, 0, e.Data.Length); };
                m_stream.ErrorOccurred += delegate(object sender, ExceptionEventArgs e) { m_receiver.OnChannelError(e.Exception, e.Exception.Message); };
                m_stream.Closed += delegate(object sender, EventArgs e) { Closed(); };
            }

            public override void Transmit(byte[] data, int offset, int length)
            {
                m_stream.Write(data, offset, length);
                m_stream.Flush();
            }

            public override void Close()
            {
                m_stream.Dispose();
                Closed();
            }

            private void Closed()
            {
                if (Interlocked.Exchange(ref m_closed, 1) == 0)
                {
                    m_receiver.OnChannelEOF();
                    m_receiver.OnChannelClosed();
                }
            }
        }

        private sealed class ExecChannel : SSHChannel
        {
            private readonly SshCommand m_command;
            private readonly ISSHChannelEventReceiver m_receiver;
            private Stream m_input;
            private IAsyncResult m_result;

            internal ExecChannel(SshCommand command, ISSHChannelEventReceiver receiver)
            {
                m_command = command;
                m_receiver = receiver;
            }

            internal void Start()
            {
                m_result = m_command.BeginExecute();
                m_input = m_command.CreateInputStream();
                Thread reader = new Thread(Pump);
                reader.IsBackground = true;
                reader.Start();
            }

            private void Pump()
            {
                byte[] buffer = new byte[0x4000];
                try
                {
                    int count;
                    while ((count = m_command.OutputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        m_receiver.OnData(buffer, 0, count);
                    }
                    m_command.EndExecute(m_result);
                    byte[] error = new byte[m_command.ExtendedOutputStream.Length];
                    int read = m_command.ExtendedOutputStream.Read(error, 0, error.Length);
                    if (read > 0)
                    {
                        Array.Resize(ref error, read);
                        m_receiver.OnExtendedData(1, error);
                    }
                    if (m_command.ExitStatus.HasValue)
                    {
                        m_receiver.OnExitStatus(m_command.ExitStatus.Value);
                    }
                }
                catch (Exception e)
                {
                    m_receiver.OnChannelError(e, e.Message);
                }
                m_receiver.OnChannelEOF();
                m_receiver.OnChannelClosed();
            }

            public override void Transmit(byte[] data, int offset, int length)
            {
                m_input.Write(data, offset, length);
                m_input.Flush();
            }

            public override void Close()
            {
                try
                {
                    m_input.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
