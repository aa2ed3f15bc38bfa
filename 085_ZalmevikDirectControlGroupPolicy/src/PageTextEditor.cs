using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// Multi-line text editor on a policy page. Each line is one value in the control's key, named
    /// prefix1, prefix2, ... in line order (like a prefix list box); the policy's setting column
    /// counts them.
    /// </summary>
    internal class PageTextEditor : UserControl, IPageControl
    {
        private const string RESERVED_REG_VALUE_DELVALS = "**delvals.";

        private readonly TemplatePage m_parentPage;
        private readonly XmlElement m_node;
        private readonly XmlNamespaceManager m_nsmgr;
        private readonly Script m_commonScript;
        private readonly Condition m_enabledCondition;
        private readonly Condition m_visibleCondition;
        private bool m_visible;

        private FlowLayoutPanel panel;
        private Label labTop;
        private TextBox txtBox;

        public PageTextEditor(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript)
        {
            m_parentPage = page;
            m_node = node;
            m_nsmgr = nsmgr;
            m_commonScript = commonScript;
            InitializeComponent();
            m_visible = Visible;
            m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
            m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.FlowDirection = FlowDirection.TopDown;
            panel.WrapContents = false;
            panel.Margin = new Padding(0);

            labTop = new Label();
            labTop.AutoSize = true;
            labTop.UseMnemonic = false;
            labTop.Text = Loader.GetTextAttribute(m_node, m_nsmgr);

            txtBox = new TextBox();
            txtBox.Multiline = true;
            txtBox.AcceptsReturn = true;
            txtBox.ScrollBars = ScrollBars.Both;
            txtBox.WordWrap = false;
            txtBox.Size = new Size(350, 120);
            txtBox.TextChanged += new EventHandler(TextBoxTextChanged);

            panel.Controls.Add(labTop);
            panel.Controls.Add(txtBox);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(panel);
            ResumeLayout(false);
            PerformLayout();
        }

        private string Prefix
        {
            get { return m_node.GetAttribute("prefix"); }
        }

        /// <summary>
        /// Value names of the lines in line order: those with the prefix, by their number.
        /// </summary>
        private IEnumerable<string> GetLineValueNames(RegistryKey key)
        {
            string prefix = Prefix;
            return key.GetValueNames()
                .Where(n => string.Compare(n, RESERVED_REG_VALUE_DELVALS, true) != 0)
                .Where(n => n.StartsWith(prefix))
                .Select(n => new { Name = n, Index = ParseIndex(n.Substring(prefix.Length)) })
                .Where(n => n.Index > 0)
                .OrderBy(n => n.Index)
                .Select(n => n.Name);
        }

        private static int ParseIndex(string number)
        {
            int index;
            return int.TryParse(number, out index) ? index : 0;
        }

        public bool ControlEnabled
        {
            get { return txtBox.Enabled; }
            set { txtBox.Enabled = value; }
        }

        public bool ControlVisible
        {
            get
            {
                return m_visible;
            }
            set
            {
                Visible = m_visible = value;
            }
        }

        public void LoadData(RegistryKey regKey)
        {
            ControlEnabled = true;
            string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            RegistryKey key = regKey.OpenSubKey(keyPath);
            if (key == null)
            {
                txtBox.Text = string.Empty;
                return;
            }
            txtBox.Lines = GetLineValueNames(key).Select(n => Convert.ToString(key.GetValue(n))).ToArray();
        }

        public bool ValidateData(Dictionary<string, string> data)
        {
            return true;
        }

        public bool RunScript(RegistryKey regKey, Dictionary<string, string> data)
        {
            return true;
        }

        public void ApplyData(RegistryKey regKey, PolicyState state)
        {
            string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            RegistryKey key = regKey.OpenSubKey(keyPath, true);
            if (key != null)
            {
                foreach (string name in GetLineValueNames(key).ToList())
                    key.DeleteValue(name);
            }

            bool available = ControlEnabled && ControlVisible;
            if (state == PolicyState.Disabled || (state != PolicyState.NotConfigured && !available))
            {
                if (key == null)
                    key = regKey.CreateSubKey(keyPath);
                key.SetValue(RESERVED_REG_VALUE_DELVALS, " ");
            }
            else if (state == PolicyState.Enabled)
            {
                if (key == null)
                    key = regKey.CreateSubKey(keyPath);
                int index = 1;
                foreach (string line in txtBox.Lines.Where(l => l.Length > 0))
                {
                    TemplatePolicy.SaveValue(key, Prefix + index, line, RegistryValueType.String);
                    index++;
                }
            }
        }

        public Dictionary<string, List<string>> InitializeValueChangedListener()
        {
            var dependedProperties = new Dictionary<string, List<string>>();
            if (m_enabledCondition != null)
            {
                foreach (var item in m_parentPage.GetAllValuedControls(m_enabledCondition.RequiredValueNames))
                    item.ValueChanged += new EventHandler(EnabledRequiredControlValueChanged);
                dependedProperties["enabled"] = m_enabledCondition.RequiredValueNames.ToList();
            }
            if (m_visibleCondition != null)
            {
                foreach (var item in m_parentPage.GetAllValuedControls(m_visibleCondition.RequiredValueNames))
                    item.ValueChanged += new EventHandler(VisibleRequiredControlValueChanged);
                dependedProperties["visible"] = m_visibleCondition.RequiredValueNames.ToList();
            }
            return dependedProperties;
        }

        private void TextBoxTextChanged(object sender, EventArgs e)
        {
            m_parentPage.RaiseChanged();
        }

        private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
        {
            ControlEnabled = m_enabledCondition.Evaluate(m_parentPage.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames));
        }

        private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
        {
            ControlVisible = m_visibleCondition.Evaluate(m_parentPage.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames));
        }
    }
}
