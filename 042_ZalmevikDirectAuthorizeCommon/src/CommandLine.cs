using System;
using System.IO;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The run-as tools' command line: the target application's arguments as the user typed them,
    /// and the application resolved to a full path the way the Windows shell finds it.
    /// </summary>
    public static class CommandLine
    {
        /// <summary>
        /// The raw process command line from its token at index on (token 0 is the program
        /// itself), with its quotes and spacing unchanged. Tokens split at white space outside
        /// double quotes, as Windows splits a command line.
        /// </summary>
        public static string ExtractRawArguments(int index)
        {
            return ExtractRawArguments(Environment.CommandLine, index);
        }

        internal static string ExtractRawArguments(string commandLine, int index)
        {
            int pos = 0;
            for (int token = 0; token < index; token++)
            {
                while (pos < commandLine.Length && char.IsWhiteSpace(commandLine[pos]))
                    pos++;
                bool quoted = false;
                while (pos < commandLine.Length && (quoted || !char.IsWhiteSpace(commandLine[pos])))
                {
                    if (commandLine[pos] == '\\' && pos + 1 < commandLine.Length && commandLine[pos + 1] == '"')
                        pos++;
                    else if (commandLine[pos] == '"')
                        quoted = !quoted;
                    pos++;
                }
            }
            // The separator after the previous token is dropped; spaces inside the arguments stay.
            if (pos < commandLine.Length && char.IsWhiteSpace(commandLine[pos]))
                pos++;
            return pos < commandLine.Length ? commandLine.Substring(pos) : string.Empty;
        }

        /// <summary>
        /// Resolves application to a full path: a path is taken relative to currentDirectory;
        /// a bare name is looked for in currentDirectory, then in the PATH folders, trying the
        /// PATHEXT extensions when it has none. Arguments and the directory are kept. Throws
        /// FileNotFoundException when nothing is found.
        /// </summary>
        public static void ExtractFullPathApplicationAndArguments(string application, out string fullPathApplication, ref string arguments, ref string currentDirectory)
        {
            if (string.IsNullOrWhiteSpace(application))
                throw new ArgumentException("The application may not be empty", "application");

            string name = application.Trim().Trim('"');
            string[] extensions = Path.HasExtension(name)
                ? new[] { string.Empty }
                : new[] { string.Empty }.Concat((Environment.GetEnvironmentVariable("PATHEXT") ?? ".COM;.EXE;.BAT;.CMD").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();

            string[] folders = (name.IndexOf(Path.DirectorySeparatorChar) >= 0 || name.IndexOf(Path.AltDirectorySeparatorChar) >= 0 || Path.IsPathRooted(name))
                ? new[] { currentDirectory }
                : new[] { currentDirectory }.Concat((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)).ToArray();

            foreach (string folder in folders)
            {
                foreach (string extension in extensions)
                {
                    string candidate = Path.GetFullPath(Path.Combine(folder ?? Environment.CurrentDirectory, name + extension));
                    if (File.Exists(candidate))
                    {
                        fullPathApplication = candidate;
                        return;
                    }
                }
            }
            throw new FileNotFoundException(string.Format("The application '{0}' cannot be found.", name), name);
        }
    }
}
