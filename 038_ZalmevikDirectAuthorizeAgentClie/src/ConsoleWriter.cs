using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAuthorize.Agent.Client
{
    /// <summary>
    /// This class is used to format text and write it to the console.
    /// </summary>
    public class ConsoleWriter
    {
        // Constants
        public const string None = "None";
        public const string NotAvailableText = "Not available";
        public const string StandardPathText = "Standard System Path";
        public const string AnyArgumentsText = "<any>";
        public const string NoArgumentsText = "<not permitted>";
        public const int DefaultDesiredWidth = 80;
        public const int DefaultIndent = 3;

        // Properties

        /// <summary>
        /// Where the lines are written to.
        /// </summary>
        private readonly TextWriter m_output;

        /// <summary>
        /// The desired width (in characters) of the each written line (including the indent).
        /// The text will attempt to be split at or before this width.
        /// </summary>
        private readonly int m_desiredWidth;

        /// <summary>
        /// How many spaces each indent level is.
        /// </summary>
        private readonly int m_indent;

        // Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConsoleWriter(TextWriter output, int desiredWidth = DefaultDesiredWidth, int indent = DefaultIndent)
        {
            // Only output is checked. desiredWidth and indent are stored as given, and they decide
            // the widths WordWrap receives.
            if (output == null) { throw new ArgumentNullException("output"); }
            m_output = output;
            m_desiredWidth = desiredWidth;
            m_indent = indent;
        }

        /// <summary>
        /// Write an empty line to the console.
        /// </summary>
        public void WriteLine()
        {
            m_output.WriteLine();
        }

        /// <summary>
        /// Write a line to the console.
        /// </summary>
        public void WriteLine(string format, params object[] args)
        {
            m_output.WriteLine(format, args);
        }

        /// <summary>
        /// Write an indented line to the console.
        /// </summary>
        public void WriteLine(int indentLevel, string format, params object[] args)
        {
            // The indent is put in front of the format string itself. It is only spaces, so it
            // adds no format items.
            m_output.WriteLine(Indent(indentLevel) + format, args);
        }

        /// <summary>
        /// Write a split string to the console. The line will be split at
        /// each break character before the desired width. 
        /// </summary>
        public void WriteLine(string breakCharacters, int indentLevel, string format, params object[] args)
        {
            // The text is formatted before wrapping, and each piece is then written through "{0}",
            // so braces inside the wrapped text are never read as format items again. The wrap
            // width is what is left of the desired width after the indent: 80 - 3 * 2 = 74 at
            // level 2.
            foreach (string line in WordWrap(SafeFormat.Format(format, args), breakCharacters, m_desiredWidth - m_indent * indentLevel))
            {
                WriteLine(indentLevel, "{0}", line);
            }
        }

        ///
        /// Methods for writing paired values - like label/value pairs
        /// 

        /// <summary>
        /// Write a paired value to the console. The padLength parameter is used so that a list of paired
        /// values can have aligned values if they all have the same padLength parameter.
        /// </summary>
        public void WriteValue(int indentLevel, int padLength, object header, object val)
        {
            // The header is padded to a fixed width, so values line up in a column when every call
            // in a list uses the same padLength.
            m_output.WriteLine(Indent(indentLevel) + "{0}{1}", Pad(header.ToString(), padLength), val);
        }

        /// <summary>
        /// Write a paired value with the value split at each character in breakCharacters. The padLength parameter
        /// is used so that the value will be indented by the same amount in each line, and so that a list of paired
        /// values can have aligned values if they all have the same padLength parameter.
        /// </summary>
        public void WriteValue(int indentLevel, int padLength, object header, object val, string breakCharacters)
        {
            // The width left for the value is the desired width less the indent and padLength, so
            // continuation lines stay under the header's value column.
            IEnumerable<string> lines = WordWrap(val.ToString(), breakCharacters, m_desiredWidth - m_indent * indentLevel - padLength);
            bool first = true;
            foreach (string line in lines)
            {
                // Only the first line carries the header. Pad turns the empty header into blanks,
                // so the later lines start in the same column as the first.
                WriteValue(indentLevel, padLength, (first ? header : string.Empty), line);
                first = false;
            }
        }

        /// <summary>
        /// Write a paired value where the pair is the name of the value and its available hours represented
        /// as a calendar-like grid.
        /// </summary>
        public void WriteAvailableHours(int indentLevel, int padLength, object header, TimeMap availableHours)
        {
            // If TimeMap is null, or everything is enabled, write out "All" and return.
            if (availableHours == null || availableHours.AreAllEnabled())
            {
                // A null map is shown the same way as a map with every hour enabled.
                WriteValue(indentLevel, padLength, header, "All");
                return;
            }

            // If all are disabled, write out "None" and return.
            if (availableHours.AreAllDisabled())
            {
                WriteValue(indentLevel, padLength, header, None);
                return;
            }

            // Write the days and hours headers
            WriteValue(indentLevel, 0, header, string.Empty);
            // "{0,10}" with an empty argument gives ten spaces, the same width as the "{0,-10}"
            // day-name column below. Each hour takes two characters, so a label every two hours
            // falls every four characters, over the first of the two hours it names.
            WriteLine(indentLevel + 1, "{0,10}12  2   4   6   8   10  12  2   4   6   8   10", "");
            // The cast maps 0 to Sunday through 6 to Saturday, which is also the row order of the
            // grid.
            for (int day = 0; day < 7; ++day)
            {
                StringBuilder hourStr = new StringBuilder();
                // The indent is added into the built string here, and the row is written with the
                // plain overload below, so it is not indented twice.
                hourStr.AppendFormat(Indent(indentLevel + 1) + "{0,-10}", (DayOfWeek)day);
                for (int hour = 0; hour < 24; ++hour)
                {
                    // Two characters per hour keep each mark under its column of the header row.
                    hourStr.Append(availableHours.IsEnabled((DayOfWeek)day, hour) ? "X " : "  ");
                }
                WriteLine("{0}", hourStr.ToString());
            }
        }

        /// <summary>
        /// Write a paired value to the console where the pair is header and paths where multiple paths are possible.
        /// The padLength parameter is used so that a list of paired values can have aligned values if they all have the
        /// same padLength parameter.
        /// </summary>
        public void WritePath(int indent, int padLength, object header, IEnumerable<string> paths)
        {
            // Null means no explicit paths were given. An empty collection writes nothing at all,
            // not even the header.
            if (paths == null)
            {
                WriteValue(indent, padLength, header, StandardPathText);
                return;
            }
            bool first = true;
            foreach (string path in paths)
            {
                WriteValue(indent, padLength, (first ? header : string.Empty), path);
                first = false;
            }
        }

        /// <summary>
        /// Write a paired value to the console where the pair is header and arguments. A null value means any
        /// arguments, an empty value means no arguments are permitted.
        /// </summary>
        public void WriteArguments(int indent, int padLength, object header, string arguments)
        {
            string arguments2;
            // Null and empty mean different things here: null allows any arguments, and "" allows
            // none.
            if (arguments == null)
            {
                arguments2 = AnyArgumentsText;
            }
            else if (arguments == "")
            {
                arguments2 = NoArgumentsText;
            }
            else
            {
                arguments2 = arguments;
            }
            // Text that is neither null nor empty is shown as it is.
            WriteValue(indent, padLength, header, arguments2);
        }

        ///
        /// Formatting methods, they format values or return empty lines for use in WriteLine or WriteValue.
        /// 

        /// <summary>
        /// Format the value of a bool as Yes/No.
        /// </summary>
        public static string GetYesNo(bool b)
        {
            return GetBooleanText(b, "Yes", "No");
        }

        /// <summary>
        /// Formats the text of a bool as the supplied values.
        /// </summary>
        public static string GetBooleanText(bool b, string trueText, string falseText)
        {
            return (b ? trueText : falseText);
        }

        /// <summary>
        /// Formats the text of a bool from an array of bool text.
        /// </summary>
        public static string GetBooleanText(bool b, string[] trueFalseText)
        {
            // Fewer than two entries falls back to Yes/No. Entries past the second are ignored.
            if (trueFalseText != null && trueFalseText.Length >= 2)
            {
                return GetBooleanText(b, trueFalseText[0], trueFalseText[1]);
            }
            return GetYesNo(b);
        }

        /// <summary>
        /// Return None if the given string is null or empty, otherwise return the given string.
        /// </summary>
        public static string NoneIfNullOrEmpty(string s)
        {
            // Both null and "" give "None".
            return (string.IsNullOrEmpty(s) ? None : s);
        }

        /// <summary>
        /// Return NotAvailableText if the given string is null or empty, otherwise return the given string.
        /// </summary>
        public static string IfAvailable(string text)
        {
            // Both null and "" give "Not available".
            return (string.IsNullOrEmpty(text) ? NotAvailableText : text);
        }

        /// <summary>
        /// Converts an AuthenticationType enum into a string.
        /// </summary>
        public static string GetAuthType(AuthenticationType authType)
        {
            // This presumes a maximum of 2 auth types, with the values 1 (current user credentials)
            // and 2 (multi-factor authentication).
            if (((int)authType & 1) == 1 && ((int)authType & 2) == 2)
            {
                return "Current user credentials" + Environment.NewLine + "Require multi-factor authentication";
            }
            else if (((int)authType & 1) == 1)
            {
                return "Current user credentials";
            }
            else if (((int)authType & 2) == 2)
            {
                return "Require multi-factor authentication";
            }
            return "No";
        }

        /// <summary>
        /// Converts a LogonType enum into a string.
        /// </summary>
        public static string GetLogonType(LogonType logonType)
        {
            var names = new List<string>();
            // Each flag is tested separately, so combinations are listed. Console | Remote gives
            // "Console & Remote", and no flags gives "No".
            if ((logonType & LogonType.Console) != 0) { names.Add("Console"); }
            if ((logonType & LogonType.Remote) != 0) { names.Add("Remote"); }
            if ((logonType & LogonType.PowerShellRemote) != 0) { names.Add("PowerShell Remote"); }
            switch (names.Count)
            {
                case 0:
                    return "No";

                case 1:
                    return names[0];

                default:
                    return string.Join(" & ", names);
            }
        }

        /// <summary>
        /// Creates an indent for a given indent level.
        /// </summary>
        public string Indent(int level)
        {
            StringBuilder result = new StringBuilder();
            // Gives m_indent * level spaces, so level 0 is an empty string. With the default of 3,
            // level 2 gives six spaces.
            result.Append(' ', m_indent * level);
            return result.ToString();
        }

        /// <summary>
        /// Returns the maximum length of the given headings.
        /// </summary>
        public static int GetMaxLength(params string[] headings)
        {
            // Returns 0 when no headings are given. Every heading must be non-null, because Length
            // is read directly.
            int max = 0;
            foreach (var heading in headings)
            {
                max = Math.Max(max, heading.Length);
            }
            return max;
        }

        /// <summary>
        /// Pad the given heading so that it is a fixed length so that subsequent values align if the
        /// same padding is used.
        /// </summary>
        public static string Pad(string heading, int padLength)
        {
            StringBuilder result = new StringBuilder(heading);
            // The result is padLength + 2 characters when the heading fits. For "Name" with
            // padLength 6 it is "Name:" plus 8 - 5 = 3 spaces, for 8 characters. An empty heading
            // gives padLength + 2 spaces, so continuation lines line up. A heading longer than
            // padLength + 1 gets no spaces, and the value then follows the colon directly.
            int toPad = padLength + 2; // This method accounts for one space after the heading, and one space before the value.
            if (!string.IsNullOrEmpty(heading))
            {
                result.Append(':');
                toPad -= heading.Length + 1;
            }
            if (toPad > 0)
            {
                result.Append(' ', toPad);
            }
            return result.ToString();
        }

        /// <summary>
        /// Split the given string at each character in the given string of possible "break" characters.
        /// </summary>
        public static IEnumerable<string> WordWrap(string val, string breakCharacters, int width)
        {
            // With no break characters the value is returned whole, however long it is.
            if (string.IsNullOrEmpty(breakCharacters))
            {
                return new string[] { val };
            }
            char[] chars = breakCharacters.ToCharArray();
            List<string> result = new List<string>();
            string remaining = val;

            do
            {
                // val must not be null. When val is longer than width, width must be at least 1
                // for the backward search below.
                if (remaining.Length <= width)
                {
                    result.Add(remaining);
                    break;
                }

                // Find the last instance of any character in breakCharacters before the desired width.
                int intervalEnd = remaining.LastIndexOfAny(chars, width - 1);
                if (intervalEnd == -1)
                {
                    // Relax the restriction and take the next value after the desired width.
                    intervalEnd = remaining.IndexOfAny(chars);
                    if (intervalEnd == -1)
                    {
                        // No other break character, so just use the remainder.
                        result.Add(remaining);
                        break;
                    }
                }

                result.Add(remaining.Substring(0, intervalEnd + 1));
                // The text after the break becomes the next input. The loop ends once nothing is
                // left, so a value that ends in a break character does not add an empty last line.
                remaining = remaining.Substring(intervalEnd + 1, remaining.Length - intervalEnd - 1);

            } while (!string.IsNullOrEmpty(remaining));

            return result;
        }
    }
}
