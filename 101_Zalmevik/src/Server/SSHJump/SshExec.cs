/*
 * Runs a shell command on a remote host over an SSH session opened with password logon, and
 * returns the exit code with the captured stdout and stderr. The constructor logs on at once. Each
 * Execute swaps in fresh buffers that the stdout and stderr event handlers append to while the
 * command runs. Once the call returns, it reads ExitStatus and both buffers into the result.
 */
using System;
using System.Text;

using nsoftware.IPWorksSSH;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.SSHJump
{
    class SshExec : IDisposable
    {
        private Sexec m_client;
        private StringBuilder m_stdout;
        private StringBuilder m_stderr;

        /// <summary>
        /// Uses the standard SSH port 22 and chains to the constructor that takes a port.
        /// </summary>
        public SshExec(string host, string user, string password)
            : this(host, 22, user, password)
        {
        }

        public SshExec(string host, int port, string user, string password)
        {
            m_client = new nsoftware.IPWorksSSH.Sexec();
            m_client.SSHHost = host;
            m_client.SSHUser = user;
            m_client.SSHPassword = password;
            m_client.OnSSHServerAuthentication += m_client_OnSSHServerAuthentication;
            m_client.SSHLogon(host, port);
            m_client.OnStdout += m_client_OnStdout;
            m_client.OnStderr += m_client_OnStderr;
        }

        public SshExecResult Execute(string command)
        {
            SshExecResult result = new SshExecResult();
            // New builders on every call keep output from an earlier command out of this result,
            // because the handlers append to whichever builders are current.
            m_stdout = new StringBuilder();
            m_stderr = new StringBuilder();
            m_client.Execute(command);
            result.ExitCode = m_client.ExitStatus;
            result.Stderr = m_stderr.ToString();
            result.Stdout = m_stdout.ToString();
            return result;
        }

        private void m_client_OnStderr(object sender, SexecStderrEventArgs e)
        {
            m_stderr.Append(e.Text);
        }

        private void m_client_OnStdout(object sender, SexecStdoutEventArgs e)
        {
            m_stdout.Append(e.Text);
        }

        private void m_client_OnSSHServerAuthentication(object sender, SexecSSHServerAuthenticationEventArgs e)
        {
            e.Accept = true;
        }

        public void Dispose()
        {
            // The null-conditional leaves a null client alone.
            m_client?.Dispose();
        }
    }
}
