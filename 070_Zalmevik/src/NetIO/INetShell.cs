/*
 * Remote shell built on file transfer. It adds file progress and command events, command execution
 * that answers prompts matched by pattern (with optional passwords), and shell settings; each
 * execute method returns an ExecutionResult.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.NetIO
{
	/// <summary>
	/// Tells whether a shell command is still running or has completed.
	/// </summary>
	public enum ShellCommandState
	{
		Running,
		Completed
	}

	public interface INetShell : INetFileTransfer
	{
		event EventHandler<FileProgressEventArgs> FileProgressEvent;

		event EventHandler<ShellCommandEventArgs> ShellCommandEvent;

		ExecutionResult Execute(string command);

		ExecutionResult ExecutePrivilegeCommand(string command, string password, string promptPattern);

        ExecutionResult ExecuteCommandWithTwoQuery(string command, string firstPromptPattern, string firstInput,
        string secondPromptPattern, string secondInput);

        ExecutionResult ExecutePrivilegeCommandWithTwoQuery(string command, string privilegePromptPattern, string privilegePassword,
                                                            string firstPromptPattern, string firstInput,
                                                            string secondPromptPattern, string secondInput);

        /// <summary>
        /// Takes any number of prompt-pattern and reply pairs as key-value pairs, whereas the
        /// two-query methods take exactly two.
        /// </summary>
        ExecutionResult ExecuteCommandWithQuery(string command, IEnumerable<KeyValuePair<string, string>> patterns);

        ExecutionResult Initialize(IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt);
		bool IsSecure();

		int BufferLimit { get; set; }

		string ShellType { get; set; }

		bool IsPrintfExist { get; set; }
	}
}
