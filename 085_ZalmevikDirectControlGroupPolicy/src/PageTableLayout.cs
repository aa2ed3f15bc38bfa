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
    /// Table layout on a policy page: lays out its fields and labels and forwards load,
    /// validation, scripts and apply to the fields in document order, as DialogTableLayout does on
    /// a dialog page. Fields without a keyname take the table layout's.
    /// </summary>
    internal class PageTableLayout : TableLayout, IPageControl
    {
        private readonly TemplatePage m_parentPage;
        private readonly Condition m_enabledCondition;
        private readonly Condition m_visibleCondition;
        private bool m_visible;
        private readonly List<IPageControl> m_pageControls = new List<IPageControl>();
        private readonly Dictionary<string, List<string>> m_valueChangedProperties = new Dictionary<string, List<string>>();

        public PageTableLayout(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
            : base(node, nsmgr, commonScript)
        {
            m_visible = panel.Visible;
            m_parentPage = page;
            m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
            m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
            InitializeUIControls(standardWidth);
        }

        private void InitializeUIControls(int standardWidth)
        {
            SuspendLayout();
            int controlWidth = standardWidth - panel.Margin.Left - panel.Margin.Right - panel.Padding.Left - panel.Padding.Right - Padding.Left - Padding.Right;
            panel.MaximumSize = new Size(controlWidth, panel.MaximumSize.Height);

            string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            foreach (XmlNode node in m_node.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;

                switch (element.Name)
                {
                    case "checkbox":
                        SetKeyname(element, keyName);
                        AddPageControl(new PageCheckBox(m_parentPage, element, m_nsmgr));
                        break;
                    case "dropdownlist":
                        SetKeyname(element, keyName);
                        AddPageControl(new PageDropDownList(m_parentPage, element, m_nsmgr, m_commonScript, standardWidth));
                        break;
                    case "edittext":
                        SetKeyname(element, keyName);
                        AddPageControl(new PageEditText(m_parentPage, element, m_nsmgr, m_commonScript, standardWidth));
                        break;
                    case "numeric":
                        SetKeyname(element, keyName);
                        AddPageControl(new PageNumeric(m_parentPage, element, m_nsmgr, m_commonScript));
                        break;
                    case "text":
                        Label text = new Label();
                        text.AutoSize = true;
                        text.UseMnemonic = false;
                        text.Text = Loader.GetTextAttribute(element, m_nsmgr);
                        text.Margin = new Padding(0, 8, 3, 0); // align the text to base line of the editbox/combobox
                        AddControl(text);
                        break;
                    default:
                        break;
                }
            }
            ResumeLayout(false);
        }

        private void AddPageControl(IPageControl control)
        {
            m_pageControls.Add(control);
            AddControl(control as Control);
        }

        private void SetKeyname(XmlElement node, string keyName)
        {
            if (string.IsNullOrEmpty(Loader.GetKeyNameAttribute(node, m_nsmgr)) && !string.IsNullOrEmpty(keyName))
            {
                node.SetAttribute("keyname", keyName);
            }
        }

        public bool ControlEnabled
        {
            get
            {
                return panel.Enabled;
            }
            set
            {
                bool enabledChanged = panel.Enabled != value;
                panel.Enabled = value;
                foreach (var control in m_pageControls)
                {
                    control.ControlEnabled = value;
                }
                if (enabledChanged && value && m_valueChangedProperties.ContainsKey("enabled"))
                {
                    foreach (var item in m_parentPage.GetAllValuedControls(m_valueChangedProperties["enabled"]))
                    {
                        item.NotifyValueChanged();
                    }
                }
            }
        }

        public bool ControlVisible
        {
            get
            {
                return m_visible;
            }
            set
            {
                panel.Visible = m_visible = value;
                foreach (var control in m_pageControls)
                {
                    control.ControlVisible = value;
                }
                if (value && m_valueChangedProperties.ContainsKey("visible"))
                {
                    foreach (var item in m_parentPage.GetAllValuedControls(m_valueChangedProperties["visible"]))
                    {
                        item.NotifyValueChanged();
                    }
                }
            }
        }

        public void LoadData(RegistryKey regKey)
        {
            ControlEnabled = true;
            foreach (var control in m_pageControls)
            {
                control.LoadData(regKey);
            }
        }

        public bool ValidateData(Dictionary<string, string> data)
        {
            foreach (var control in m_pageControls)
            {
                if (!control.ValidateData(data))
                    return false;
            }
            return true;
        }

        public bool RunScript(RegistryKey regKey, Dictionary<string, string> data)
        {
            foreach (var control in m_pageControls)
            {
                if (!control.RunScript(regKey, data))
                    return false;
            }
            return true;
        }

        public void ApplyData(RegistryKey regKey, PolicyState state)
        {
            // Unavailable fields write first, so an available field sharing a value name wins.
            foreach (var control in m_pageControls.OrderBy(c => c.ControlEnabled && c.ControlVisible))
            {
                control.ApplyData(regKey, state);
            }
        }

        public Dictionary<string, List<string>> InitializeValueChangedListener()
        {
            var dependedProperties = new Dictionary<string, List<string>>();
            if (m_enabledCondition != null)
            {
                foreach (var item in m_parentPage.GetAllValuedControls(m_enabledCondition.RequiredValueNames))
                {
                    item.ValueChanged += new EventHandler(EnabledRequiredControlValueChanged);
                }
                dependedProperties["enabled"] = m_enabledCondition.RequiredValueNames.ToList();
            }
            if (m_visibleCondition != null)
            {
                foreach (var item in m_parentPage.GetAllValuedControls(m_visibleCondition.RequiredValueNames))
                {
                    item.ValueChanged += new EventHandler(VisibleRequiredControlValueChanged);
                }
                dependedProperties["visible"] = m_visibleCondition.RequiredValueNames.ToList();
            }
            foreach (var control in m_pageControls)
            {
                foreach (var childItem in control.InitializeValueChangedListener())
                {
                    if (!m_valueChangedProperties.ContainsKey(childItem.Key))
                    {
                        m_valueChangedProperties[childItem.Key] = new List<string>();
                    }
                    m_valueChangedProperties[childItem.Key].AddRange(childItem.Value);
                }
            }
            return dependedProperties;
        }

        private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
        {
            var values = m_parentPage.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);
            ControlEnabled = m_enabledCondition.Evaluate(values);
        }

        private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
        {
            var values = m_parentPage.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);
            ControlVisible = m_visibleCondition.Evaluate(values);
        }
    }
}
