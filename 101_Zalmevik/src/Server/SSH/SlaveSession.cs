using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using log4net;
using Renci.SshNet;
using Renci.SshNet.Common;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// The connector's own SSH session to the target system of a jump: it signs in as the account
    /// the description names, then runs a terminal shell or a command (exec) whose output goes to
    /// the remote client (and, for a terminal, to the audit session) while the client's input comes
    /// in through Send.
    /// In manual mode the target's keyboard-interactive prompts (MFA) are handed to the caller one at
    /// a time: Start and Continue return the next prompt, or null once signed in.
    /// </summary>
    public class SlaveSession
    {
        private static readonly ILog s_logger = LogManager.GetLogger("Zalmevik.Server.SSH.SlaveSession");

        private readonly IRemoteClient m_client;
        private readonly ISshAuditSession m_audit;
        private readonly string m_id;
        private readonly JumpSessionDescription m_desc;
        private readonly bool m_manual;
        private readonly int m_outgoingBufferSize;
        private readonly TimeSpan m_authTimeout;
        private readonly bool m_startAudit;

        private readonly Dictionary<string, string> m_environment = new Dictionary<string, string>();
        private SshClient m_sshClient;
        private ShellStream m_shell;
        private SshCommand m_command;
        private int m_closed;

        // manual sign-in: the prompt the connect thread waits on, and the answer it waits for
        private Thread m_connectThread;
        private readonly AutoResetEvent m_promptReady = new AutoResetEvent(false);
        private readonly AutoResetEvent m_answerReady = new AutoResetEvent(false);
        private ContinuationRequest m_pendingPrompt;
        private string m_answer;
        private Exception m_connectError;
        private bool m_connected;

        public SlaveSession(IRemoteClient client, ISshAuditSession auditSession, string id, JumpSessionDescription desc, bool manual,
            int outgoingBufferSize, TimeSpan authTimeout, bool startAudit = true)
        {
            m_client = client;
            m_audit = auditSession;
            m_id = id;
            m_desc = desc;
            m_manual = manual;
            m_outgoingBufferSize = outgoingBufferSize;
            m_authTimeout = authTimeout;
            m_startAudit = startAudit;
        }

        /// <summary>
        /// The target's pre-login banner, once signed in.
        /// </summary>
        public string Banner { get; private set; }

        /// <summary>
        /// The local TCP port of the connection to the target (0 before Start).
        /// </summary>
        public int LocalPort { get; private set; }

        /// <summary>
        /// Connects and signs in; returns the first prompt the caller must answer (manual mode), or
        /// null once signed in. A refused sign-in throws AuthenticationException.
        /// </summary>
        public ContinuationRequest Start()
        {
            s_logger.DebugFormat("{0}: connecting to {1}:{2} as {3}", m_id, m_desc.Host, Port, m_desc.UserName);
            m_connectThread = new Thread(Connect) { IsBackground = true, Name = "SlaveSession " + m_id };
            m_connectThread.Start();
            return NextPrompt();
        }

        /// <summary>
        /// Answers the prompt Start or the last Continue returned; returns the next one, or null once
        /// signed in.
        /// </summary>
        public ContinuationRequest Continue(string response)
        {
            if (m_pendingPrompt == null)
                throw new InvalidOperationException("No sign-in prompt is waiting for an answer");
            m_pendingPrompt = null;
            m_answer = response;
            m_answerReady.Set();
            return NextPrompt();
        }

        private int Port => m_desc.Port == 0 ? 22 : m_desc.Port;

        private ContinuationRequest NextPrompt()
        {
            int done = WaitHandle.WaitAny(new WaitHandle[] { m_promptReady, new ThreadWaitHandle(m_connectThread) }, m_authTimeout);
            if (done == WaitHandle.WaitTimeout)
                throw new AuthenticationException("Timed out signing in to " + m_desc.Host);
            if (done == 0)
                return m_pendingPrompt;
            if (m_connectError != null)
                throw m_connectError is AuthenticationException ? m_connectError : new AuthenticationException(m_connectError.Message, m_connectError);
            return null;
        }

        private void Connect()
        {
            try
            {
                var methods = new List<AuthenticationMethod>();
                if (!m_manual)
                    methods.Add(new PasswordAuthenticationMethod(m_desc.UserName, m_desc.Password ?? string.Empty));
                var keyboard = new KeyboardInteractiveAuthenticationMethod(m_desc.UserName);
                keyboard.AuthenticationPrompt += OnAuthenticationPrompt;
                methods.Add(keyboard);

                var info = new ConnectionInfo(m_desc.Host, Port, m_desc.UserName, methods.ToArray()) { Timeout = m_authTimeout };
                var client = new SshClient(info);
                info.AuthenticationBanner += (s, e) => Banner = e.BannerMessage;
                try
                {
                    client.Connect();
                }
                catch (SshAuthenticationException e)
                {
                    client.Dispose();
                    throw new AuthenticationException(e.Message, e);
                }
                m_sshClient = client;
                LocalPort = GetLocalPort(client);
                m_connected = true;
                s_logger.DebugFormat("{0}: signed in to {1} from local port {2}", m_id, m_desc.Host, LocalPort);
            }
            catch (Exception e)
            {
                s_logger.DebugFormat("{0}: sign-in to {1} failed: {2}", m_id, m_desc.Host, e.Message);
                m_connectError = e;
            }
        }

        /// <summary>
        /// Without manual mode each prompt is answered with the account's password; in manual mode
        /// each is handed to the caller, and the connect thread waits for its answer.
        /// </summary>
        private void OnAuthenticationPrompt(object sender, AuthenticationPromptEventArgs e)
        {
            foreach (AuthenticationPrompt prompt in e.Prompts)
            {
                if (!m_manual)
                {
                    prompt.Response = m_desc.Password ?? string.Empty;
                    continue;
                }
                m_pendingPrompt = new ContinuationRequest { Prompt = prompt.Request, EchoResponse = prompt.IsEchoed };
                m_promptReady.Set();
                if (!m_answerReady.WaitOne(m_authTimeout))
                    throw new AuthenticationException("No answer to the sign-in prompt");
                prompt.Response = m_answer;
            }
        }

        /// <summary>
        /// SSH.NET keeps its socket to itself: the local port is read from its session's socket.
        /// </summary>
        private static int GetLocalPort(SshClient client)
        {
            try
            {
                object session = typeof(BaseClient).GetProperty("Session", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(client);
                var socket = session?.GetType().GetField("_socket", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(session) as Socket;
                return (socket?.LocalEndPoint as IPEndPoint)?.Port ?? 0;
            }
            catch (Exception e)
            {
                s_logger.DebugFormat("Local port of the SSH session not found: {0}", e.Message);
                return 0;
            }
        }

        private SshClient Client
        {
            get
            {
                if (!m_connected)
                    throw new InvalidOperationException("The session to the target is not signed in");
                return m_sshClient;
            }
        }

        public void SendEnvironmentVariable(string name, string value, bool wantReply)
        {
            m_environment[name] = value;
        }

        public void SendEnvironmentVariables(Dictionary<string, string> variables)
        {
            if (variables == null)
                return;
            foreach (var pair in variables)
                m_environment[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Opens the terminal shell with the description's terminal type and size and the given
        /// environment variables.
        /// </summary>
        public void StartTermShell(Dictionary<string, string> environment)
        {
            SendEnvironmentVariables(environment);
            StartTerminal();
        }

        /// <summary>
        /// Opens the terminal shell; its output goes to the client and to the audit session.
        /// </summary>
        public void StartTerminal()
        {
            string term = m_desc.ProtocolOptions?.Get("TermType") ?? "xterm";
            var modes = new Dictionary<TerminalModes, uint>();
            m_shell = Client.CreateShellStream(term, (uint)m_desc.Width, (uint)m_desc.Height, 0, 0, m_outgoingBufferSize, modes);
            if (m_startAudit && m_audit != null)
                m_audit.Start(Banner);
            m_shell.DataReceived += (s, e) =>
            {
                m_audit?.RecordOutput(Encoding.UTF8.GetString(e.Data));
                m_client.SendDataToClient(e.Data);
            };
            m_shell.Closed += (s, e) => Ended(0);
            foreach (var pair in m_environment)
                s_logger.DebugFormat("{0}: environment {1} for the shell", m_id, pair.Key);
        }

        /// <summary>
        /// Runs a service of the target: "exec" runs the parameter as a command; its output and exit
        /// status go to the client.
        /// </summary>
        public void StartService(string service, string parameter)
        {
            if (!string.Equals(service, "exec", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The SSH service '" + service + "' is not available on the target session");
            m_command = Client.CreateCommand(parameter);
            var async = m_command.BeginExecute(ar =>
            {
                try
                {
                    string output = m_command.EndExecute(ar);
                    if (!string.IsNullOrEmpty(output))
                        m_client.SendDataToClient(Encoding.UTF8.GetBytes(output));
                    if (!string.IsNullOrEmpty(m_command.Error))
                        m_client.SendDataToClient(Encoding.UTF8.GetBytes(m_command.Error));
                    Ended(m_command.ExitStatus ?? 0);
                }
                catch (Exception e)
                {
                    s_logger.DebugFormat("{0}: command ended with {1}", m_id, e.Message);
                    Ended(-1);
                }
            });
        }

        private void Ended(int exitStatus)
        {
            if (Interlocked.Exchange(ref m_closed, 1) != 0)
                return;
            m_client.SendExitStatusToClient(exitStatus);
            m_client.SendEofToClient();
            m_client.SendChannelCloseToClient();
            m_audit?.CloseSession();
        }

        /// <summary>
        /// The client's input, written to the target's shell (and recorded as input).
        /// </summary>
        public void Send(byte[] data)
        {
            if (m_shell == null)
                throw new InvalidOperationException("No shell is open on the target session");
            m_audit?.RecordInput(Encoding.UTF8.GetString(data));
            m_shell.Write(data, 0, data.Length);
            m_shell.Flush();
        }

        public void Resize(int height, int width)
        {
            m_desc.Height = height;
            m_desc.Width = width;
            m_shell?.ChangeWindowSize((uint)width, (uint)height, 0, 0);
            m_audit?.Resize(width, height);
        }

        /// <summary>
        /// The client ended its input: the shell gets end-of-file (an exit).
        /// </summary>
        public void SendChannelEof()
        {
            m_shell?.Close();
        }

        public void Close()
        {
            m_shell?.Dispose();
            m_command?.CancelAsync();
            if (m_sshClient != null)
            {
                if (m_sshClient.IsConnected)
                    m_sshClient.Disconnect();
                m_sshClient.Dispose();
            }
            Ended(0);
        }

        /// <summary>
        /// Signals when the connect thread has ended.
        /// </summary>
        private sealed class ThreadWaitHandle : WaitHandle
        {
            public ThreadWaitHandle(Thread thread)
            {
                var done = new ManualResetEvent(false);
                new Thread(() => { thread.Join(); done.Set(); }) { IsBackground = true }.Start();
                SafeWaitHandle = done.SafeWaitHandle;
            }
        }
    }
}
