/*
 * Event data that carries a shell command, its ExecutionResult and a ShellCommandState, each set
 * once in the constructor and exposed only through read-only properties.
 */
using System;

namespace Zalmevik.Proxy.NetIO
{
	public class ShellCommandEventArgs : EventArgs
	{
		private readonly string m_command;
		private readonly ExecutionResult m_result;
		private readonly ShellCommandState m_state;

		public string Command
		{
			get { return m_command; }
		}

		public ExecutionResult Result
		{
			get { return m_result; }
		}

		public ShellCommandState State
		{
			get { return m_state; }
		}

		/// <summary>
		/// Stores all three arguments as given, without null checks.
		/// </summary>
		public ShellCommandEventArgs(string command, ExecutionResult res, ShellCommandState state)
		{
			m_command = command;
			m_result = res;
			m_state = state;
		}
	}
}
