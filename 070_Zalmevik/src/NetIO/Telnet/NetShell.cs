using System;
using System.IO;
using System.Collections.Generic;
namespace Zalmevik.NetIO.Telnet
{
    /// <summary>
    /// Shell and file transfer over telnet. The constructor connects immediately.
    /// </summary>
    public class NetShell : NetShellBase, INetShell, INetFileTransfer, IDisposable
    {
        private Telnet m_connection;
        public NetShell(string host, string user, string password, int timeout, TextWriter log, TerminalCallback callback)
            : this(host, user, password, timeout, log, callback, null, null, null)
        {
        }

        public NetShell(string host, string user, string password, int timeout, TextWriter log, TerminalCallback callback, IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
        {
            m_connection = new Telnet(host, user, password, timeout, log, callback, commands, expectPatterns, targetPrompt);
            m_connection.Connect();
        }

        /// <summary>
        /// Stays Unknown until the first transfer probes the host. The result is then reused for
        /// the life of this session.
        /// </summary>
        private FileTransferMethod m_txMethod = FileTransferMethod.Unknown;

        public ExecutionResult Execute(string command)
        {

            // With no patterns, this simply waits for the shell prompt.
            var promptPatterns = new List<KeyValuePair<string, string>>();
            return ExecuteCommandWithQuery(command, promptPatterns);
        }

        public ExecutionResult ExecutePrivilegeCommand(string command, string password, string promptPattern)
        {
            var promptPatterns = new List<KeyValuePair<string, string>>();
            promptPatterns.Add(new KeyValuePair<string, string>(promptPattern, password));

            return ExecuteCommandWithQuery(command, promptPatterns);
        }

        public ExecutionResult ExecuteCommandWithTwoQuery(string command, string firstPromptPattern, string firstInput, string secondPromptPattern, string secondInput)
        {
            var promptPatterns = new List<KeyValuePair<string, string>>();
            promptPatterns.Add(new KeyValuePair<string, string>(firstPromptPattern, firstInput));
            promptPatterns.Add(new KeyValuePair<string, string>(secondPromptPattern, secondInput));

            return ExecuteCommandWithQuery(command, promptPatterns);
        }

        public ExecutionResult ExecutePrivilegeCommandWithTwoQuery(string command, string privilegePromptPattern, string privilegePassword, string firstPromptPattern, string firstInput, string secondPromptPattern, string secondInput)
        {
            var promptPatterns = new List<KeyValuePair<string, string>>();
            promptPatterns.Add(new KeyValuePair<string, string>(firstPromptPattern, firstInput));
            promptPatterns.Add(new KeyValuePair<string, string>(secondPromptPattern, secondInput));
            promptPatterns.Add(new KeyValuePair<string, string>(privilegePromptPattern, privilegePassword));

            return ExecuteCommandWithQuery(command, promptPatterns);
        }

        /// <summary>
        /// Order matters: send the command, announce Running, then wait for the prompt while
        /// answering each pattern with its input. Output is the text before the prompt with leading
        /// line breaks removed, and status comes from the session after the prompt.
        /// </summary>
        public ExecutionResult ExecuteCommandWithQuery(string command, IEnumerable<KeyValuePair<string, string>> patterns)
        {
            m_connection.SendLineAndLog(command);
            FireShellEvent(command, null, ShellCommandState.Running);
            ExecutionResult result = new ExecutionResult();
            m_connection.WaitForMultiQueryPrompt(patterns);
            result.Output = m_connection.Before.TrimStart('\n', '\r');
            result.Status = m_connection.GetStatus();
            FireShellEvent(command, result, ShellCommandState.Completed);
            return result;
        }

        public ExecutionResult Initialize(IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
        {
            return m_connection.Initialize(commands, expectPatterns, targetPrompt);
        }

        /// <summary>
        /// Telnet carries everything unencrypted, so this is always false.
        /// </summary>
        public bool IsSecure()
        {
            return false;
        }

        public bool IsRoot()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int BufferLimit
        {
            get
            {
                return m_connection.BufferLimit;
            }
            set
            {
                m_connection.BufferLimit = value;
            }

        }

        public bool IsPrintfExist
        { 
            get
            {
                return m_connection.IsPrintfExist;
            }
            set
            {
                m_connection.IsPrintfExist = value;
            }
        }

        public string ShellType
        {
            get
            {
                return m_connection.ShellType;
            }
            set
            {
                m_connection.ShellType = value;
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            m_connection.Close();
        }

        #endregion

        /// <summary>
        /// Probes which transfer tool the host has, checking only exit status. It tries uuencode
        /// first, then perl, and sets None if neither returns 0. Each probe goes through
        /// filterCommandFunc and the given wait action, so a privileged or password-prompting
        /// session is handled the same way as real commands.
        /// </summary>
        private void DiscoverTXMethod(FilterCommandDelegate filterCommandFunc,
                                        DefaultActionDelegate waitForPromptAfterCommandAction)
        {
            m_connection.SendLineAndLog(filterCommandFunc("echo foo | uuencode foo > /dev/null"));
            waitForPromptAfterCommandAction();
            
            if (m_connection.GetStatus() == 0)
            {
                m_txMethod = FileTransferMethod.UUencode;
            }
            else
            {
                m_connection.SendLineAndLog(filterCommandFunc("perl -e 'print 42;'"));
                waitForPromptAfterCommandAction();
                if (m_connection.GetStatus() == 0)
                {
                    m_txMethod = FileTransferMethod.Perl;
                }
                else
                {
                    m_txMethod = FileTransferMethod.None;
                }
            }
        }

        #region INetFileTransfer Members

        public void SendFile(string source, string dest, bool text)
        {
            // The plain overloads pass an identity filter and a no-op wait, because no password
            // prompt is expected.
            SendFile(source,
                s => s, // filter one line
                () => m_connection.WaitForPrompt(),
                () => SendFile2(m_connection, m_txMethod, source, dest, text, s => s, () => { }, () => m_connection.WaitForPrompt()),
                () => SendFile(m_connection, m_txMethod, source, dest, text, s => s, () => { }));
        }

        public void SendFile(Stream stream, string dest, bool text)
        {
            SendFile("Stream",
                s => s, // filter one line
                () => m_connection.WaitForPrompt(),
                () => SendFile2(m_connection, m_txMethod, stream, "Stream", dest, text, s => s, () => { }, () => m_connection.WaitForPrompt()),
                () => SendFile(m_connection, m_txMethod, stream, "Stream", dest, text, s => s, () => { }));
        }

        /// <summary>
        /// Every command may raise a password prompt, so each wait answers promptPattern with
        /// password. promptWaitTime bounds the wait for a prompt that may not appear.
        /// </summary>
        public void SendFile(Stream stream, string dest, bool text, FilterCommandDelegate filterCommandFunc,
                                string password, string promptPattern, int promptWaitTime)
        {
            SendFile("Stream",
                        filterCommandFunc,
                        () => m_connection.WaitForPromptWithPassword(password, promptPattern),
                        () => SendFile2(m_connection, m_txMethod, stream, "Stream", dest, text, filterCommandFunc,
                                            () => m_connection.WaitForPasswordPromptOrNothing(password, promptPattern, promptWaitTime),
                                            () => m_connection.WaitForPromptWithPassword(password, promptPattern)),
                        () => SendFile(m_connection, m_txMethod, stream, "Stream", dest, text, filterCommandFunc,
                                            () => m_connection.WaitForPasswordPromptOrNothing(password, promptPattern, promptWaitTime)));
        }

        /// <summary>
        /// The probe runs once, before uname. Then "uname -s" runs on every transfer through
        /// Execute, so it also fires shell events. A case-insensitive match on AIX takes aixAction;
        /// any other output takes nonAixAction.
        /// </summary>
        private void SendFile(string source,
            FilterCommandDelegate filterCommandFunc,
            DefaultActionDelegate waitForPromptAfterCommandAction,
            DefaultActionDelegate aixAction,
            DefaultActionDelegate nonAixAction)
        {
            if (m_txMethod == FileTransferMethod.Unknown)
                DiscoverTXMethod(filterCommandFunc, waitForPromptAfterCommandAction);

            ExecutionResult operatingSystem = Execute("uname -s");
            if (String.Compare("AIX", operatingSystem.Output.Trim(), true) != 0)
            {
                nonAixAction();
            }
            else
            {
                aixAction();
            }
        }

        public bool GetFile(string source, string dest, bool text)
        {
            return GetFile(s => s, // filter one line
                    () => m_connection.WaitForPrompt(),
                    () => GetFile(m_connection, m_txMethod, source, dest, text, s => s, () => { }));
        }

        public bool GetFile(string source, Stream stream, bool text)
        {
            return GetFile(s => s, // filter one line
                    () => m_connection.WaitForPrompt(),
                    () => GetFile(m_connection, m_txMethod, source, stream, text, s => s, () => { }));
        }

        public bool GetFile(string source, Stream stream, bool text, FilterCommandDelegate filterCommandFunc, string password,
                            string promptPattern, int promptWaitTime)
        {
            return GetFile(filterCommandFunc,
                    () => m_connection.WaitForPromptWithPassword(password, promptPattern),
                    () => GetFile(m_connection, m_txMethod, source, stream, text, filterCommandFunc,
                        () => m_connection.WaitForPasswordPrompt(password, promptPattern, promptWaitTime)));
        }

        /// <summary>
        /// Unlike SendFile, there is no operating-system check; only the probe runs before
        /// getAction.
        /// </summary>
        private bool GetFile(FilterCommandDelegate filterCommandFunc,
                                DefaultActionDelegate waitForPromptAfterCommandAction,
                                DefaultPredicateDelegate getAction)
        {
            if (m_txMethod == FileTransferMethod.Unknown)
                DiscoverTXMethod(filterCommandFunc, waitForPromptAfterCommandAction);

            return getAction();
        }
        #endregion

        public static void SendFile2(string file, string dest, Telnet session)
        {
        }
    }
}
