using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The DirectAuthorize help file and its topics (the agent's dialogs, the Authorization
    /// Center, the run-as tools).
    /// </summary>
    public class HelpUtils
    {
        /// <summary>
        /// Help file name, installed beside the DirectAuthorize assemblies
        /// </summary>
        private const String HELP_FILE = "zalmevikdz.chm";

        private static string m_HelpPath;

        private HelpUtils()
        {
        }

        /// <summary>
        /// Full path of the help file beside this assembly; empty when it is not installed.
        /// </summary>
        public static string HelpPath
        {
            get
            {
                if (m_HelpPath == null)
                {
                    string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), HELP_FILE);
                    Log.Verbose("Help file path : {0}", path);
                    if (File.Exists(path))
                    {
                        m_HelpPath = path;
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
                return m_HelpPath;
            }
        }

        /// <summary>
        /// Handle F1 help button pressed: opens the help file at the topic. Does nothing when the
        /// help file is not installed.
        /// </summary>
        /// <param name="parent">Parent control, e.g. dialog form.</param>
        /// <param name="keyword">Topic page name</param>
        public static void ShowHelp(Control parent, String keyword)
        {
            string helpPath = HelpPath;
            if (String.IsNullOrEmpty(helpPath))
            {
                return;
            }
            Help.ShowHelp(parent, helpPath, keyword);
        }
    }
}
