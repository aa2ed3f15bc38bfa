/*
 * Plain data carriers for shell work: a command's exit status and output, file-copy progress, and
 * read-only event arguments tying a command to its result and state.
 */
using System;

namespace Zalmevik.NetIO
{
	public class ExecutionResult
	{
		/// <summary>
		/// Zero means success; NetIOBase sets 1 when a login-failure text matches, and GetStatus
		/// gives -1 when the echoed status can't be parsed.
		/// </summary>
		public int Status;
		public String Output;

        public ExecutionResult() { }
	}

	public class FileProgressEventArgs : EventArgs
	{
		public String SourceFile;
		public String DestFile;
		public int Percent;

        public FileProgressEventArgs() { }
	}

    public class ShellCommandEventArgs : EventArgs
    {
        private String m_command;
        private ExecutionResult m_result;
        private ShellCommandState m_state;

        public String Command { get { return m_command; } }
        public ExecutionResult Result { get { return m_result; } }
        public ShellCommandState State { get { return m_state; } }

        public ShellCommandEventArgs(String command, ExecutionResult res, ShellCommandState state)
        {
            m_command = command;
            m_result = res;
            m_state = state;
        }
    }
}
