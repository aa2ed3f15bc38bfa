using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Whether a command-line option takes a value. The several spellings are the ones the
    /// command-line tools use.
    /// </summary>
    public enum Argument
    {
        None = 0,
        none = None,
        NONE = None,
        No = None,
        Optional = 1,
        optional = Optional,
        Required = 2,
        required = Required,
    }

    /// <summary>
    /// One option: its name, whether it takes a value, and the code GetOption returns for it.
    /// </summary>
    public class Option
    {
        public Option(string name, Argument argument, int code)
        {
            Name = name;
            Argument = argument;
            Code = code;
        }

        public string Name { get; private set; }
        public Argument Argument { get; private set; }
        public int Code { get; private set; }
    }

    /// <summary>
    /// getopt-style parsing of command-line options: "-x" (and "/x" when slashes are allowed),
    /// a value given as "-x:value", "-x=value", "-xvalue" or as the next argument.
    /// </summary>
    public class GetOptLib
    {
        /// <summary>Returned when every argument has been read.</summary>
        public const int DONE = -1;
        /// <summary>The value callers test for a missing option value (GetOption returns the option's code with a null optarg).</summary>
        public const int MISSING_OPTION_ARGUMENT = -2;
        /// <summary>Returned for an unknown option or a stray argument; optarg holds the text.</summary>
        public const int INVALID_OPTION = 0;

        private readonly IList<string> m_args;
        private readonly List<Option> m_options;
        private readonly bool m_allowSlash;
        private int m_index;

        public GetOptLib(IList<string> args, IEnumerable<Option> options, bool allowSlash)
        {
            m_args = args ?? new string[0];
            m_options = new List<Option>(options);
            m_allowSlash = allowSlash;
        }

        /// <summary>
        /// Index of the next argument to read.
        /// </summary>
        public int Optind
        {
            get { return m_index; }
        }

        private bool IsOption(string arg)
        {
            return arg.Length > 1 && (arg[0] == '-' || (m_allowSlash && arg[0] == '/'));
        }

        /// <summary>
        /// The code of the next option, with its value (or null) in optarg.
        /// </summary>
        public int GetOption(ref string optarg)
        {
            optarg = null;
            if (m_index >= m_args.Count)
            {
                return DONE;
            }
            string arg = m_args[m_index++];
            if (!IsOption(arg))
            {
                optarg = arg;
                return INVALID_OPTION;
            }
            string text = arg.TrimStart('-', '/');
            foreach (Option option in m_options)
            {
                if (!text.StartsWith(option.Name, StringComparison.Ordinal))
                {
                    continue;
                }
                string rest = text.Substring(option.Name.Length);
                if (option.Argument == Argument.None)
                {
                    if (rest.Length != 0)
                    {
                        continue;
                    }
                    return option.Code;
                }
                if (rest.Length > 0)
                {
                    optarg = (rest[0] == ':' || rest[0] == '=') ? rest.Substring(1) : rest;
                    return option.Code;
                }
                if (m_index < m_args.Count && !IsOption(m_args[m_index]))
                {
                    optarg = m_args[m_index++];
                    return option.Code;
                }
                // A required value that is missing comes back as the option's code with a null
                // optarg, which is how its caller (dzdump /w) tells it apart.
                return option.Code;
            }
            optarg = arg;
            return INVALID_OPTION;
        }
    }
}
