/*
 * Declares the contracts for driving a remote shell: a file transfer interface that moves files
 * given as paths or streams, with overloads that also take a filter, password and prompt pattern,
 * and a shell interface built on it. The shell interface adds command execution with prompt-driven
 * answers, an initialization step, progress and command events, and buffer and shell settings.
 */
namespace Zalmevik.Proxy.NetIO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using Zalmevik.Server.SSH;

    using Zalmevik.Server.RoboTyper;

    public enum ShellCommandState
    {
        Running,
        Completed
    };

    public delegate void TerminalCallback(Object sender, string message);
    /// <summary>
    /// Takes a command string and returns a string; the longest SendFile and GetFile overloads
    /// accept one together with a password, prompt pattern and prompt timeout.
    /// </summary>
    public delegate string FilterCommandDelegate(string command);

    public interface INetFileTransfer : System.IDisposable
    {
        void SendFile(String source, String dest, Boolean text);
        Boolean GetFile(String source, String dest, Boolean text);

        void SendFile(Stream stream, String dest, Boolean text);
        Boolean GetFile(String source, Stream stream, Boolean text);

        void SendFile(Stream stream, String dest, Boolean text, FilterCommandDelegate filterCommandFunc, String password, String promptPattern, Int32 promptTimeout);
        Boolean GetFile(String source, Stream stream, Boolean text, FilterCommandDelegate filterCommandFunc, String password, String promptPattern, Int32 promptTimeout);
    }

    public interface INetShell : INetFileTransfer, IDisposable
    {
        ExecutionResult Execute(String command);
        ExecutionResult ExecutePrivilegeCommand(String command, String password, String promptPattern);
        ExecutionResult ExecuteCommandWithTwoQuery(String command, String firstPromptPattern, String firstInput, String secondPromptPattern, String secondInput);
        ExecutionResult ExecutePrivilegeCommandWithTwoQuery(String command, String privilegePromptPattern, String privilegePassword, String firstPromptPattern, String firstInput, String secondPromptPattern, String secondInput);
        /// <summary>
        /// Generalizes the one- and two-query forms to any number of pattern entries, passed as
        /// key-value pairs of strings.
        /// </summary>
        ExecutionResult ExecuteCommandWithQuery(String command, IEnumerable<KeyValuePair<String, String>> patterns);

        // INetShell event
        event EventHandler<FileProgressEventArgs> FileProgressEvent;
        event EventHandler<ShellCommandEventArgs> ShellCommandEvent;

        bool IsSecure();
        /// <summary>
        /// Takes a sequence of commands, expect patterns given as key-value pairs and a target
        /// prompt, and reports back through the same ExecutionResult type as the execute methods.
        /// </summary>
        ExecutionResult Initialize(IEnumerable<String> commands, IEnumerable<KeyValuePair<String, String>> expectPatterns, String targetPrompt);

        int BufferLimit { get; set; }
        String ShellType { get; set; }
        bool IsPrintfExist { get; set; }
    }
}
