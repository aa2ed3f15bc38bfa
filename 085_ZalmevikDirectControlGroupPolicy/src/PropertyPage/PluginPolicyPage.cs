/*
 * Property page that sets one plugin policy to not configured, enabled or disabled, and hosts a
 * PluginEnablePanel for the enabled-state settings. LoadData, ValidateData and ApplyData each turn
 * the registry key into a PolicyContext through the supplied function. LoadData checks the
 * matching radio button and, when the policy is enabled, fills the panel from that context.
 * ApplyData writes the choice back, passing the enabled case to the panel. Radio changes switch
 * the panel on or off, and both radio and panel edits raise Changed.
 */
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.Util;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginPolicyPage : API.PropertyPage
    {
        /// <summary>
        /// Maps a registry key to the context that reads and writes the policy; it is set only by
        /// the second constructor.
        /// </summary>
        private readonly Func<API.RegistryKey, PolicyContext> m_getContextFunc;

        public PluginPolicyPage() : base()
        {
            InitializeComponent();
            // Points help at the default help file's home topic.
            m_helpProvider = new HelpProvider();
            m_helpProvider.HelpNamespace = HelpPage.DEFAULT_PATH;
            m_helpProvider.SetShowHelp(this, true);
            m_helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
            m_helpProvider.SetHelpKeyword(this, HelpPage.HOME_PAGE);
        }

        public PluginPolicyPage(string policyName, string icon, Func<API.RegistryKey, PolicyContext> getContextFunc, PluginEnablePanel enablePanel = null, API.IPolicy policy = null)
        {
            InitializeComponent();

            m_policyName.Text = policyName;
            m_getContextFunc = getContextFunc;

            // FindImage gives null for an empty name or an unfound icon, and the picture then
            // keeps its designer image.
            var policyIcon = FindImage(icon);
            if(policyIcon != null)
            {
                m_picture.Image=policyIcon.ToBitmap();
            }

            if (enablePanel == null)
            {
                enablePanel = new PluginEnablePanel();
            }
            // Forwards edits inside the panel as this page's Changed event.
            enablePanel.Changed += EnablePanel_Changed;
            enablePanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // ValidateData, ApplyData and UpdateEnablePanel find the panel by type among these
            // controls, so anything added here takes part in all three.
            m_enablePanel.Controls.Add(enablePanel, 0, 0);

            // Without a policy, the designer-created help provider is left without any help
            // settings.
            if (policy != null)
            {
                m_helpProvider = new HelpProvider();
                m_helpProvider.SetShowHelp(this, true);
                m_helpProvider.HelpNamespace = Zalmevik.DirectControl.Util.Help.GetHelpFullPath(policy.HelpPath);
                m_helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
                m_helpProvider.SetHelpKeyword(this, policy.HelpPage);
            }
        }

        public string LabelText
        {
            set
            {
                m_labelText.Text = value;
            }
        }

        /// <summary>
        /// Decides per registry key whether the label is shown in LoadData; when null, or when the
        /// key is null, the label is hidden.
        /// </summary>
        public Func<API.RegistryKey, bool> IsShowLabel { get; set; }
        
        /// <summary>
        /// Find resource from all running assemblies.
        /// </summary>
        private static System.Drawing.Icon FindImage(string name)
        {
            if (name != null && name.Length > 0)
            {
                try
                {
                    System.Drawing.Icon res = null;

                    // First, search executing assembly.
                    if ((res = LoadImage(Assembly.GetExecutingAssembly(), name)) != null)
                        return res;

                    // Next, search calling assembly.
                    if ((res = LoadImage(Assembly.GetCallingAssembly(), name)) != null)
                        return res;

                    // Last, search all assemblies associated with this application domain, 
                    // include plugins.
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // The first assembly whose resource loads wins; any exception during the
                        // search is logged and gives null.
                        if ((res = LoadImage(a, name)) != null)
                            return res;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("FindImage Exception - " + e.Message);
                }
            }
            return null;
        }

        private static System.Drawing.Icon LoadImage(Assembly a, string name)
        {
            System.IO.Stream s = null;
            try
            {
                // An assembly that cannot supply resources is treated as having none.
                s = a.GetManifestResourceStream(name);
            }
            catch (NotSupportedException)
            {
                // Do nothing
            }

            // Only names ending in .ico, in any case, become icons; "Policy.ICO" loads, while
            // "policy.png" gives null even when its stream exists.
            if (s != null && System.IO.Path.GetExtension(name).ToLower() == ".ico")
            {
                return new System.Drawing.Icon(s);
            }

            return null;
        }
        
        public override string Title
        {
            get { return Strings.Get("TitlePolicy"); }
        }

        public override void LoadData(API.RegistryKey regKey)
        {
            if (regKey == null || IsShowLabel == null)
            {
                m_labelText.Visible = false;
            }
            else
            {
                m_labelText.Visible = IsShowLabel(regKey);
            }

            var context = m_getContextFunc(regKey);

            var val = context.CheckPolicyEnabled();

            // A null result means not configured; the return skips loading the panel, which is
            // loaded only for an enabled policy.
            if (!val.HasValue)
            {
                m_notConfig.Checked = true;
                return;
            }
            else if (val.Value)
            {
                m_enabled.Checked = true;
                UpdateEnablePanel(p => p.LoadData(context));
            }
            else
            {
                m_disabled.Checked = true;
            }
        }

        public override bool ValidateData(API.RegistryKey regKey)
        {
            var context = m_getContextFunc(regKey);

            // Every panel must pass and the first failure stops the loop; panels are checked
            // whatever radio button is selected.
            var panels = m_enablePanel.Controls.OfType<PluginEnablePanel>();
            foreach (var p in panels)
            {
                if (!p.ValidateData(context))
                {
                    return false;
                }
            }
            
            return true;
        }

        public override void ApplyData(API.RegistryKey regKey)
        {
            var context = m_getContextFunc(regKey);

            // The enabled case writes nothing itself and leaves the writing to the panels.
            if (m_notConfig.Checked)
            {
                context.SetNotConfigured();
            }
            else if (m_enabled.Checked)
            {
                UpdateEnablePanel(p => p.ApplyData(context));
            }
            else if (m_disabled.Checked)
            {
                context.SetDisabled();
            }
        }

        private void UpdateEnablePanel(Action<PluginEnablePanel> func)
        {
            var panels = m_enablePanel.Controls.OfType<PluginEnablePanel>();
            foreach (var p in panels)
            {
                func(p);
            }
        }

        private void Option_CheckedChanged(object sender, EventArgs e)
        {
            // The panel is usable only while Enabled is checked; switching options fires this
            // handler for the unchecked and the checked button, so Changed is raised twice.
            UpdateEnablePanel(p=>p.Enabled=m_enabled.Checked);

            RaiseChanged();
        }

        private void EnablePanel_Changed(object sender, EventArgs e)
        {
            RaiseChanged();
        }
    }
}
