/*
 * Property page that shows a fixed text in a read-only box under a localized title. It reads,
 * checks and writes nothing, so ValidateData always passes and its methods leave the registry key
 * untouched.
 */
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginExplainPage : Zalmevik.DirectControl.GroupPolicy.API.PropertyPage
    {
        public PluginExplainPage(string text)
        {
            InitializeComponent();
            m_textBox.Text = text;
        }

        public override string Title
        {
            get
            {
                return Strings.Get("TitleExplain");
            }
        }

        public override void LoadData(RegistryKey regKey)
        {
        }

        public override bool ValidateData(RegistryKey regKey)
        {
            return true;
        }

        public override void ApplyData(RegistryKey regKey)
        {
        }
    }
}
