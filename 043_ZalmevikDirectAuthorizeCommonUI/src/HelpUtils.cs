using System;
using System.IO;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Common.UI
{
    /// <summary>
    /// F1 help of the DirectAuthorize dialogs: the agent's compiled help file, installed beside the
    /// programs.
    /// </summary>
    public static class HelpUtils
    {
        private const string HELP_FILE = "zalmevikdz.chm";

        /// <summary>
        /// The help file's full path, or null when it is not installed
        /// </summary>
        public static string HelpPath
        {
            get
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HELP_FILE);
                return File.Exists(path) ? path : null;
            }
        }

        /// <summary>
        /// Opens the help file at the page; nothing when no help file is installed.
        /// </summary>
        public static void ShowHelp(Control parent, string page)
        {
            string path = HelpPath;
            if (path != null)
                Help.ShowHelp(parent, path, HelpNavigator.Topic, page);
        }
    }
}
