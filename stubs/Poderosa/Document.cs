// Stands in for the Poderosa terminal emulator's document model (Poderosa.Document): the screen's
// lines, each a run of characters split into words of one text decoration. Plain: it holds a
// screen and what callers read from it; it parses no terminal output.
using System.Drawing;

namespace Poderosa.Document
{
    /// <summary>
    /// Whether a decoration's colour is the terminal's default background, default text colour, or
    /// a colour of its own.
    /// </summary>
    public enum ColorType
    {
        Back,
        Text,
        Custom
    }

    /// <summary>
    /// The look of a run of characters; an empty colour is the terminal's default for its role.
    /// </summary>
    public class TextDecoration
    {
        public static readonly TextDecoration Default = new TextDecoration();

        public TextDecoration()
        {
            BackColor = Color.Empty;
            BackColorType = ColorType.Back;
            TextColor = Color.Empty;
            TextColorType = ColorType.Text;
        }

        public Color BackColor { get; set; }
        public ColorType BackColorType { get; set; }
        public Color TextColor { get; set; }
        public ColorType TextColorType { get; set; }
        public bool Underline { get; set; }
        public bool Bold { get; set; }
    }

    /// <summary>
    /// A run of a line's characters, from Offset to the next word's offset, in one decoration.
    /// </summary>
    public class GWord
    {
        public GWord(TextDecoration decoration, int offset, GWord next)
        {
            Decoration = decoration;
            Offset = offset;
            Next = next;
        }

        public TextDecoration Decoration { get; private set; }
        public int Offset { get; private set; }
        public GWord Next { get; set; }
    }

    /// <summary>
    /// One line of the screen: its characters ('\0' past the written text) and its words.
    /// </summary>
    public class GLine
    {
        public GLine(int width)
        {
            Text = new char[width];
            FirstWord = new GWord(TextDecoration.Default, 0, null);
        }

        public char[] Text { get; private set; }
        public GWord FirstWord { get; set; }
        public GLine NextLine { get; internal set; }
    }

    /// <summary>
    /// The terminal's screen: its size, the caret, the scrolling region and its lines, top first.
    /// </summary>
    public class TerminalDocument
    {
        public TerminalDocument(int width, int height)
        {
            TerminalWidth = width;
            TerminalHeight = height;
            ScrollingTop = -1;
            ScrollingBottom = -1;
            GLine last = null;
            for (int row = 0; row < height; row++)
            {
                var line = new GLine(width);
                if (last == null)
                {
                    FirstLine = line;
                }
                else
                {
                    last.NextLine = line;
                }

                last = line;
            }
        }

        public int TerminalWidth { get; private set; }
        public int TerminalHeight { get; private set; }
        public GLine FirstLine { get; private set; }
        public int TopLineNumber { get; set; }
        public int CurrentLineNumber { get; set; }
        public int CaretColumn { get; set; }
        public int ScrollingTop { get; set; }
        public int ScrollingBottom { get; set; }
    }
}
