using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    /// <summary>
    /// Command line switches. A switch starts with '/', '-' or '--'; a following word that is no
    /// switch is its value. Names compare without case.
    /// </summary>
    public static class Options
    {
        private static readonly Dictionary<string, string> s_arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void ParseArguments(string[] args)
        {
            s_arguments.Clear();
            string name = null;
            foreach (var arg in args)
            {
                if (IsSwitch(arg))
                {
                    name = arg.TrimStart('/', '-');
                    s_arguments[name] = null;
                }
                else if (name != null)
                {
                    s_arguments[name] = arg;
                    name = null;
                }
            }
        }

        public static bool HasArgument(IEnumerable<string> names)
        {
            return names.Any(n => s_arguments.ContainsKey(n));
        }

        /// <summary>
        /// The value of the first of the names given, or null.
        /// </summary>
        public static string GetArgument(IEnumerable<string> names)
        {
            foreach (var n in names)
            {
                string value;
                if (s_arguments.TryGetValue(n, out value) && value != null)
                {
                    return value;
                }
            }
            return null;
        }

        private static bool IsSwitch(string arg)
        {
            return arg.Length > 1 && (arg[0] == '/' || arg[0] == '-');
        }
    }
}
