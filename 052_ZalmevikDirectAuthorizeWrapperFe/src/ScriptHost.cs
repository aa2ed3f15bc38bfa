using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Security;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    /// <summary>
    /// PowerShell host of the feature commits: non-interactive, it keeps every line the commands
    /// write to the host (the "What if" lines among them) in Messages.
    /// </summary>
    internal class ScriptHost : PSHost
    {
        private readonly Guid m_instanceId = Guid.NewGuid();
        private readonly ScriptHostUserInterface m_ui = new ScriptHostUserInterface();

        public IEnumerable<string> Messages { get { return m_ui.Messages; } }

        public override CultureInfo CurrentCulture { get { return CultureInfo.CurrentCulture; } }
        public override CultureInfo CurrentUICulture { get { return CultureInfo.CurrentUICulture; } }
        public override Guid InstanceId { get { return m_instanceId; } }
        public override string Name { get { return "ScriptHost"; } }
        public override PSHostUserInterface UI { get { return m_ui; } }
        public override Version Version { get { return new Version(1, 0); } }
        public override void EnterNestedPrompt() { throw new NotSupportedException(); }
        public override void ExitNestedPrompt() { throw new NotSupportedException(); }
        public override void NotifyBeginApplication() { }
        public override void NotifyEndApplication() { }
        public override void SetShouldExit(int exitCode) { }

        private class ScriptHostUserInterface : PSHostUserInterface
        {
            private readonly List<string> m_messages = new List<string>();
            private string m_line = string.Empty;

            public List<string> Messages
            {
                get
                {
                    lock (m_messages)
                    {
                        return new List<string>(m_messages);
                    }
                }
            }

            private void Add(string text)
            {
                lock (m_messages)
                {
                    m_messages.Add(m_line + text);
                    m_line = string.Empty;
                }
            }

            public override PSHostRawUserInterface RawUI { get { return null; } }
            public override Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions) { throw new NotSupportedException(); }
            public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice) { return defaultChoice; }
            public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName) { throw new NotSupportedException(); }
            public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options) { throw new NotSupportedException(); }
            public override string ReadLine() { throw new NotSupportedException(); }
            public override SecureString ReadLineAsSecureString() { throw new NotSupportedException(); }
            public override void Write(string value) { lock (m_messages) { m_line += value; } }
            public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value) { Write(value); }
            public override void WriteLine(string value) { Add(value); }
            public override void WriteDebugLine(string message) { Add(message); }
            public override void WriteErrorLine(string value) { Add(value); }
            public override void WriteProgress(long sourceId, ProgressRecord record) { }
            public override void WriteVerboseLine(string message) { Add(message); }
            public override void WriteWarningLine(string message) { Add(message); }
        }
    }
}
