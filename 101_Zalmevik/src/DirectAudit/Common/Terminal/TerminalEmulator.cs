using System;
using Poderosa.Document;
using Poderosa.Terminal;

namespace Zalmevik.DirectAudit.Common.Terminal
{
    /// <summary>
    /// A terminal (Poderosa's xterm and its document) that a recorded session's screen snapshot is
    /// restored into, so its screen and modes can be read.
    /// </summary>
    public class TerminalEmulator
    {
        private const int DefaultWidth = 80;
        private const int DefaultHeight = 24;

        public TerminalEmulator()
        {
            Document = new TerminalDocument(DefaultWidth, DefaultHeight);
            Terminal = new XTerm(Document);
        }

        public TerminalDocument Document { get; private set; }

        public XTerm Terminal { get; private set; }

        /// <summary>
        /// Restores the screen from a snapshot as the collector stored it. The snapshot's layout is
        /// the collector's, which is not in this tree, so no snapshot can be read here.
        /// </summary>
        public void RestoreSnapshot(byte[] snapshotData)
        {
            throw new NotSupportedException("The terminal snapshot layout is the collector's, which is not available here; the snapshot cannot be restored.");
        }
    }
}
