using System.Drawing;
using System.Resources;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui.Properties
{
    /// <summary>
    /// The program's strings and icon, read from Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceManager == null)
                {
                    s_resourceManager = new ResourceManager("Zalmevik.Cloud.Tools.ConnectionTest.Gui.Properties.Resources", typeof(Resources).Assembly);
                }
                return s_resourceManager;
            }
        }

        internal static Icon Logo
        {
            get { return (Icon)ResourceManager.GetObject("Logo"); }
        }

        internal static string PROMPT_TERMINATE_TEXT
        {
            get { return ResourceManager.GetString("PROMPT_TERMINATE_TEXT"); }
        }

        internal static string PROMPT_TERMINATE_TITLE
        {
            get { return ResourceManager.GetString("PROMPT_TERMINATE_TITLE"); }
        }
    }
}
