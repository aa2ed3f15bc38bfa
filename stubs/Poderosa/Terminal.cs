// Stands in for the Poderosa terminal emulator's terminal (Poderosa.Terminal): the xterm state kept
// beside the document (modes, saved cursor, tab stops, the saved screen). Plain: it holds the state
// and interprets no escape sequences.
using System.Collections;
using Poderosa.Document;

namespace Poderosa.Terminal
{
    public enum TerminalMode
    {
        Normal,
        Application
    }

    public class XTerm
    {
        public XTerm(TerminalDocument document)
        {
            CurrentTextAttributes = TextDecoration.Default;
            WrapAroundMode = true;
            TerminalMode = TerminalMode.Normal;
            CursorKeyMode = TerminalMode.Normal;
            EscapeSequence = string.Empty;
            // a tab stop every eight columns, as a terminal starts
            TabStops = new bool[document.TerminalWidth];
            for (int column = 8; column < TabStops.Length; column += 8)
            {
                TabStops[column] = true;
            }
        }

        public TextDecoration CurrentTextAttributes { get; set; }
        public bool WrapAroundMode { get; set; }
        public bool ReverseVideoMode { get; set; }
        public int SavedRow { get; set; }
        public int SavedColumn { get; set; }
        public bool InsertMode { get; set; }
        public bool ScrollRegionRelative { get; set; }
        public TerminalMode TerminalMode { get; set; }
        public TerminalMode CursorKeyMode { get; set; }
        public string EscapeSequence { get; set; }
        public bool[] TabStops { get; set; }

        /// <summary>
        /// The lines of the screen saved while the alternate screen is shown (GLine items); null
        /// when none is saved.
        /// </summary>
        public ArrayList SavedLines { get; set; }
    }
}
