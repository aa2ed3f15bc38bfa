/*
 * Runs commands and transfers files over an SSH session to a remote shell. Each constructor opens
 * a TCP socket and builds a Connection authenticated by password (optionally trying GSS first) or
 * by an identity file. It then opens the interactive Shell that every later call uses. Command
 * methods send a line, answer prompts matching the given patterns, and return output with exit
 * status, raising Running and Completed events. File transfers probe the remote side once for scp,
 * uuencode or Perl, cache the choice, and then use the Scp helper or the base-class encoders.
 * Uploads without scp take a temp-file route when uname reports AIX.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Zalmevik.Garratia;

namespace Zalmevik.NetIO.Ssh
{
    public class NetShell : NetShellBase, INetShell, INetFileTransfer, IDisposable
	{

		#region public interface
		
		#region constructors, destructor

		/// <summary>
		/// Create an ssh connection.
		/// </summary>
		/// <param name="host"></param>
		/// <param name="user"></param>
		/// <param name="password"></param>
        /// <param name="timeout">characters</param>
		/// <param name="log"></param>
		/// <param name="callback"></param>
		/// <param name="useGSS">Use GSS authentication before using password authentication</param>
        public NetShell(string host, string user, string password, int timeout, TextWriter log, TerminalCallback callback, bool useGSS)
            : this(host, user, password, timeout, log, callback, useGSS, null, null, null)
		{}

        public NetShell(string host, string user, string password, int timeout, TextWriter log, TerminalCallback callback, bool useGSS, IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
            : this(host, user, password, timeout, log, callback, useGSS, commands, expectPatterns, targetPrompt, 22)
        { }

        /// <summary>
        /// The shorter overloads default the port to 22. The socket is IPv4 only, so host must
        /// resolve to an IPv4 address, and a failed connect throws before any SSH work starts.
        /// </summary>
        public NetShell(string host, string user, string password, int timeout, TextWriter log, TerminalCallback callback, bool useGSS, IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt, int sshPort)
		{
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(host, sshPort);
            m_connection = new Connection(host, user, password, log, s, useGSS, sshPort);            
			m_shell = m_connection.OpenShell(timeout, callback, commands, expectPatterns, targetPrompt);
		}

		public NetShell(string host, string identityFile, string user, string pass, int timeout, TextWriter log, TerminalCallback callback)
            : this(host, identityFile, user, pass, timeout, log, callback, null, null, null)
		{}

        public NetShell(string host, string identityFile, string user, string pass, int timeout, TextWriter log, TerminalCallback callback, IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
            : this(host, identityFile, user, pass, timeout, log, callback, commands, expectPatterns, targetPrompt, 22)
        { }

        public NetShell(string host, string identityFile, string user, string pass, int timeout, TextWriter log, TerminalCallback callback, IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt, int sshPort)
        {           
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(host, sshPort);
			m_connection = new Connection(host, identityFile, user, pass, log, s, sshPort);          
            m_shell = m_connection.OpenShell(timeout, callback, commands, expectPatterns, targetPrompt);
		}

		#endregion

		/// <summary>
		/// Unknown means not yet probed; the first transfer replaces it, and the result is kept for
		/// the life of the object. None means every probe failed.
		/// </summary>
		private FileTransferMethod m_txMethod = FileTransferMethod.Unknown;

        /// <summary>
        /// Probes scp, then uuencode, then Perl, and keeps the first whose command exits with
        /// status 0. With None, binary transfers reach the base class and throw
        /// ApplicationException, while text transfers still go through cat.
        /// </summary>
        private void DiscoverTXMethod(FilterCommandDelegate filterCommandFunc, DefaultActionDelegate waitForPromptAfterCommandAction)
        {
            // Each probe passes through filterCommandFunc and the caller's wait action, so prompts
            // during probing are handled as in the transfer itself.
            m_shell.SendLineAndLog(filterCommandFunc("scp -t foo < /dev/null"));
            waitForPromptAfterCommandAction();
            if (m_shell.GetStatus() == 0)
            {
                m_txMethod = FileTransferMethod.SCP;
            }
            else
            {
                m_shell.SendLineAndLog(filterCommandFunc("echo foo | uuencode foo > /dev/null"));
                waitForPromptAfterCommandAction();
                if (m_shell.GetStatus() == 0)
                {
                    m_txMethod = FileTransferMethod.UUencode;
                }
                else
                {
                    m_shell.SendLineAndLog(filterCommandFunc("perl -e 'print 42;'"));
                    waitForPromptAfterCommandAction();
                    if (m_shell.GetStatus() == 0)
                    {
                        m_txMethod = FileTransferMethod.Perl;
                    }
                    else
                    {
                        m_txMethod = FileTransferMethod.None;
                    }
                }
            }
        }
        
        #region command execution . no shell events would be fired . just query output.
        public ExecutionResult Execute(string command)
        {
            var patterns = new List<KeyValuePair<string, string>>();
            return ExecuteCommandWithQuery(command, patterns);            
        }

		public ExecutionResult ExecutePrivilegeCommand(string command, string password, string promptPattern)
		{
			var patterns = new List<KeyValuePair<string, string>>();
			patterns.Add(new KeyValuePair<string, string>(promptPattern, password));
			return ExecuteCommandWithQuery(command, patterns);
		}

        public ExecutionResult ExecuteCommandWithTwoQuery(string command, string firstPromptPattern, string firstInput, string secondPromptPattern, string secondInput)
        {
            var patterns = new List<KeyValuePair<string, string>>();
            patterns.Add(new KeyValuePair<string, string>(firstPromptPattern, firstInput));
            patterns.Add(new KeyValuePair<string, string>(secondPromptPattern, secondInput));
            return ExecuteCommandWithQuery(command, patterns);
        }

        public ExecutionResult ExecutePrivilegeCommandWithTwoQuery(string command, string privilegePromptPattern, string privilegePassword, string firstPromptPattern, string firstInput, string secondPromptPattern, string secondInput)
        {
            var patterns = new List<KeyValuePair<string, string>>();
            patterns.Add(new KeyValuePair<string, string>(firstPromptPattern, firstInput));
            patterns.Add(new KeyValuePair<string, string>(secondPromptPattern, secondInput));
            patterns.Add(new KeyValuePair<string, string>(privilegePromptPattern, privilegePassword));
            return ExecuteCommandWithQuery(command, patterns);
        }

        /// <summary>
        /// Running is fired with a null result before the wait, and Completed with the filled
        /// result after it. Output is the text collected before the prompt, with leading newlines
        /// and carriage returns removed.
        /// </summary>
        public ExecutionResult ExecuteCommandWithQuery(string command, IEnumerable<KeyValuePair<string, string>> patterns)
        {
            m_shell.SendLineAndLog(command);            
            FireShellEvent(command, null, ShellCommandState.Running);            
            ExecutionResult er = new ExecutionResult();            
            m_shell.WaitForMultiQueryPrompt(patterns);

            er.Output = m_shell.Before.TrimStart('\n', '\r');
			er.Status = m_shell.GetStatus();
            FireShellEvent(command, er, ShellCommandState.Completed);
            return er;
        }

        #endregion

		#region Shell handling
		public ExecutionResult Initialize(IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns,
			string targetPrompt)
		{
            return m_shell.Initialize(commands, expectPatterns, targetPrompt);
		}
		
		#endregion

		#region file transfer
		/// <summary>
		/// The identity filter and a plain prompt wait drive probing. The three remaining lambdas
		/// are the SCP route, the AIX temp-file route and the direct stdin route, and only one of
		/// them runs.
		/// </summary>
		public void SendFile(string source, string dest, bool text)
		{
			SendFile(source,
				s => { return s; },
                () => { m_shell.WaitForPrompt(); }, //afterCommandAction
				() => { Scp.PutFile(source, dest, m_connection.SshConnection, text, FireFileProgress); },
                //scpAction
                () => { SendFile2(m_shell, m_txMethod, source, dest, text, s => { return s; }, () => {  }, () => { m_shell.WaitForPrompt(); }); },
                //aixAction
			    () => { SendFile(m_shell, m_txMethod, source, dest, text, s => { return s; }, () => {  });} // otherAction
                );
		}
        
        /// <summary>
        /// 'Stream' stands as the source label in logs and progress events.
        /// </summary>
        public void SendFile(Stream stream, string dest, bool text)
        {
            SendFile("Stream",
                s => { return s; }, () => { m_shell.WaitForPrompt(); },
                () => { Scp.PutFile(stream, "Stream", dest, m_connection.SshConnection, text, FireFileProgress); },
                () => { SendFile2(m_shell, m_txMethod, stream, "Stream", dest, text, s => { return s; }, () => {  }, () => { m_shell.WaitForPrompt(); }); },
                () => { SendFile(m_shell, m_txMethod, stream, "Stream", dest, text, s => { return s; }, () => { }); });
        }

		/// <summary>
		/// filterCommandFunc rewrites each remote command, and prompts matching promptPattern are
		/// answered with password. After each transfer command, the helper waits up to
		/// promptWaitTime for a password prompt or nothing.
		/// </summary>
		public void SendFile(Stream stream, string dest, bool text, FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptWaitTime)
		{
            SendFile("Stream", filterCommandFunc,
                () => { m_shell.WaitForPromptWithPassword(password, promptPattern); },
                () => { Scp.PutFile(stream, "Stream", dest, m_connection.SshConnection, text, FireFileProgress, filterCommandFunc, password, promptPattern, promptWaitTime); },
                () => { SendFile2(m_shell, m_txMethod, stream, "Stream", dest, text, filterCommandFunc, () => { m_shell.WaitForPasswordPromptOrNothing(password, promptPattern, promptWaitTime); }, () => { m_shell.WaitForPromptWithPassword(password, promptPattern); }); },
                () => { SendFile(m_shell, m_txMethod, stream, "Stream", dest, text, filterCommandFunc, () => { m_shell.WaitForPasswordPromptOrNothing(password, promptPattern, promptWaitTime); });});    
		}

        /// <summary>
        /// Discovery runs only while the method is Unknown, so the filter and wait delegates of the
        /// first call decide the method for all later transfers.
        /// </summary>
        private void SendFile(string source,
            FilterCommandDelegate filterCommandFunc, DefaultActionDelegate waitForPromptAfterCommandAction, DefaultActionDelegate scpAction,
            DefaultActionDelegate aixAction, DefaultActionDelegate nonAixAction)
		{
            if (m_txMethod == FileTransferMethod.Unknown)
            {
                DiscoverTXMethod(filterCommandFunc, waitForPromptAfterCommandAction);
            }

            Log.Information("Send file '{0}' by {1} through SSH", source, m_txMethod);
            if (m_txMethod == FileTransferMethod.SCP)
            {
		        scpAction();
                return;
			}

            // This check is not cached: each non-SCP upload runs uname -s, which also raises shell
            // command events. The comparison ignores case.
            var result = Execute("uname -s");
            if (0 != String.Compare("AIX", result.Output.Trim(), true))
            {
                nonAixAction();
                return;
            }

            aixAction();
		}
        #endregion

        #region interface INetShell
        public bool GetFile(string source, string dest, bool text)
        {
            return GetFile(source,
                s => { return s; }, () => { m_shell.WaitForPrompt(); }, //afterCommandAction
                () => { return Scp.GetFile(source, dest, m_connection.SshConnection, text, FireFileProgress); }, //scpAction
                () => { return GetFile(m_shell, m_txMethod, source, dest, text, s => { return s; }, () => { }); });   //otherAction
        }

		public bool GetFile(string source, Stream stream, bool text)
        {
            return GetFile("Stream",
                s => { return s; }, () => { m_shell.WaitForPrompt(); }, //afterCommandAction
                () => { return Scp.GetFile(source, stream, "Stream", m_connection.SshConnection, text, FireFileProgress); }, //scpAction
				() => { return GetFile(m_shell, m_txMethod, source, stream, text, s => { return s; }, () => { }); }); //otherAction
		}

		/// <summary>
		/// Handles passwords the same way as the matching SendFile overload.
		/// </summary>
		public bool GetFile(string source, Stream stream, bool text, FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptWaitTime)
		{
            return GetFile("Stream", filterCommandFunc,
                () => { m_shell.WaitForPromptWithPassword(password, promptPattern); },
                () => { return Scp.GetFile(source, stream, "Stream", m_connection.SshConnection, text, FireFileProgress, filterCommandFunc, password, promptPattern, promptWaitTime); },
                () => { return GetFile(m_shell, m_txMethod, source, stream, text, filterCommandFunc, () => { m_shell.WaitForPasswordPromptOrNothing(password, promptPattern, promptWaitTime); }); });
		}

		/// <summary>
		/// Downloads have no AIX split: anything other than SCP goes to otherAction, which uses the
		/// base-class Perl, uudecode or cat path.
		/// </summary>
		private bool GetFile(string dest,
            FilterCommandDelegate filterCommandFunc, DefaultActionDelegate waitForPromptAfterCommandAction, DefaultPredicateDelegate scpAction,
            DefaultPredicateDelegate otherAction)
		{
			if (m_txMethod == FileTransferMethod.Unknown)
			{
                DiscoverTXMethod(filterCommandFunc, waitForPromptAfterCommandAction);
			}

			if (m_txMethod == FileTransferMethod.SCP)
			{
			    return scpAction();	
            }

            return otherAction();
		}
		
		#endregion

		public bool IsSecure()
		{
            return true;
		}

		public bool IsRoot()
		{
			throw new Exception("The method or operation is not implemented.");
		}

        /// <summary>
        /// BufferLimit, IsPrintfExist and ShellType pass straight through to the shell.
        /// </summary>
        public int BufferLimit
        {
            get { return m_shell.BufferLimit; } 
            set { m_shell.BufferLimit = value; }
        }

        public bool IsPrintfExist
        {
            get { return m_shell.IsPrintfExist; }
            set { m_shell.IsPrintfExist = value; }
        }  

        public string ShellType
        { 
            get { return m_shell.ShellType; }
            set { m_shell.ShellType = value; }
        }

        #endregion

		#region private members and methods
    	private Connection m_connection;
        private Shell m_shell;
		
        private void FileProgressCallback(int percent)
        {		
            FireFileProgress("","", percent);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the SSH connection opened by the constructor.
        /// </summary>
        public void Dispose()
        {
            m_connection.Close();
        }

        #endregion
    }

}
