/*
 * Binds a group of radio buttons on a template page to one registry value. Each button's Tag holds
 * an XML element with a value attribute and an optional valueon element. LoadData checks the first
 * button that matches the stored value and marker, ValidateData backs up the checked button's
 * value, and ApplyData removes the value and every button's action values before writing the
 * checked button's value or the marker. Checking a button notifies dependent controls and the
 * page. The node's enabled and visible conditions are re-evaluated from the controls they name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    class PageRadioGroup : RadioGroup, IPageControl
    {
        private readonly TemplatePage m_parentPage;
        private readonly Condition m_enabledCondition;
        private readonly Condition m_visibleCondition;
        private bool m_visible;

        public PageRadioGroup(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr)
            : base(node, nsmgr)
        {
            m_visible = this.Visible;
            InitializeComponent();
            m_parentPage = page;
            m_parentPage.AddValuedControl(m_node, this);

            m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
            m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
        }

        /// <summary>
        /// Every button gets the handler, so switching the selection fires it for both the button
        /// that is unchecked and the one that is checked.
        /// </summary>
        private void InitializeComponent()
        {
            foreach (RadioButton button in m_buttons)
                button.CheckedChanged += new EventHandler(ButtonCheckedChanged);
        }

        public bool ControlVisible
        {
            get { return m_visible; }
            set
            {
                bool changed = (m_visible != value);
                Visible = m_visible = value;
                // When the group is shown again and has an enabled condition, ControlEnabled is
                // recomputed, because IsAvailable needs both flags.
                if (changed && value && m_enabledCondition != null)
                    EnabledRequiredControlValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Under the UI lock, reads the stored value and whether a deletion marker exists for it.
        /// SelectItem hands both to TemplatePolicy.IsMatchValue. A missing subkey leaves the value
        /// null with no marker.
        /// </summary>
        public void LoadData(API.RegistryKey regKey)
        {
            using (m_uiLock.Acquire())
            {
                ControlEnabled = true;

                string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                string valueName = m_node.GetAttribute("valuename");
                string type = m_node.GetAttribute("valuetype");

                object value = null;
                bool delvalExisting = false;
                regKey = regKey.OpenSubKey(keyPath);
                if (regKey != null)
                {
                    value = regKey.GetValue(valueName);
                    delvalExisting = TemplatePolicy.DelValExists(regKey, valueName);
                }
                SelectItem(value, delvalExisting, type);
            }
        }

        public bool ValidateData(Dictionary<string, string> data)
        {
            if (!IsAvailable)
                return true;

            // backup
            if (data != null)
            {
                string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                string valueName = m_node.GetAttribute("valuename");
                // Only the first checked button is collected, together with its valueon element.
                foreach (RadioButton button in m_buttons)
                {
                    if (button.Checked)
                    {
                        XmlElement buttonElem = button.Tag as XmlElement;
                        string value = buttonElem.GetAttribute("value");
                        XmlElement valueOn = buttonElem.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
                        TemplatePolicy.CollectValue(data, keyPath, valueName, value, valueOn, m_nsmgr);
                        break;
                    }
                }
            }
            return true;
        }

        public bool RunScript(API.RegistryKey regKey, Dictionary<string, string> data)
        {
            return true;
        }

        public void ApplyData(API.RegistryKey regKey, API.PolicyState state)
        {
            string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            string valueName = m_node.GetAttribute("valuename");
            TemplatePolicy.ClearDelVal(regKey, keyPath, valueName);

            TemplatePolicy.DeleteValue(regKey, keyPath, valueName);
            // The action values of every button are deleted, not just the checked one's, so
            // choosing another option leaves none of the earlier option's action values.
            foreach (RadioButton button in m_buttons)
            {
                XmlElement valueOn = (button.Tag as XmlElement).SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
                if (valueOn != null)
                    TemplatePolicy.DeleteActionValues(valueOn.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, keyPath);
            }

            if (state == API.PolicyState.Disabled || (state != API.PolicyState.NotConfigured && !IsAvailable))
                TemplatePolicy.SaveDelVal(regKey, keyPath, valueName);
            else if (state == API.PolicyState.Enabled)
            {
                string valueType = m_node.GetAttribute("valuetype");
                foreach (RadioButton button in m_buttons)
                {
                    if (button.Checked)
                    {
                        XmlElement buttonElem = button.Tag as XmlElement;
                        // The value attribute is passed as a string, along with the node's
                        // valuetype and the button's valueon element.
                        object value = buttonElem.GetAttribute("value");
                        XmlElement valueOn = buttonElem.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
                        TemplatePolicy.SaveValue(regKey, keyPath, valueName, value, valueType, valueOn, m_nsmgr);
                        break;
                    }
                }
            }
            return;
        }

        public Dictionary<string, List<string>> InitializeValueChangedListener()
        {
            Dictionary<string, List<string>> valuedControls = new Dictionary<string, List<string>>();
            if (m_enabledCondition != null)
            {
                List<IValuedControl> controls = m_parentPage.GetAllValuedControls(m_enabledCondition.RequiredValueNames);
                foreach (IValuedControl control in controls)
                    control.ValueChanged += new EventHandler(EnabledRequiredControlValueChanged);
                valuedControls["enabled"] = m_enabledCondition.RequiredValueNames.ToList<string>();
            }
            if (m_visibleCondition != null)
            {
                List<IValuedControl> controls = m_parentPage.GetAllValuedControls(m_visibleCondition.RequiredValueNames);
                foreach (IValuedControl control in controls)
                    control.ValueChanged += new EventHandler(VisibleRequiredControlValueChanged);
                valuedControls["visible"] = m_visibleCondition.RequiredValueNames.ToList<string>();
            }
            return valuedControls;
        }

        public override bool IsAvailable
        {
            get
            {
                return ControlEnabled && ControlVisible;
            }
        }

        /// <summary>
        /// Checks the first button whose value IsMatchValue accepts and stops there. When no button
        /// matches, the buttons keep their current state.
        /// </summary>
        private void SelectItem(object curValue, bool hasDelValue, string type)
        {
            foreach (RadioButton button in m_buttons)
            {
                XmlElement buttonElem = button.Tag as XmlElement;
                object itemValue = buttonElem.GetAttribute("value");
                XmlElement valueOn = buttonElem.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;

                if (TemplatePolicy.IsMatchValue(curValue, hasDelValue, itemValue, type, valueOn))
                {
                    button.Checked = true;
                    return;
                }
            }
            return;
        }

        private void ButtonCheckedChanged(object sender, EventArgs e)
        {
            NotifyValueChanged();
            m_parentPage.RaiseChanged();
        }

        /// <summary>
        /// Recomputes ControlEnabled from the controls that the enabled condition names.
        /// </summary>
        private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
        {
            Dictionary<string, IValuedControl> controls = m_parentPage.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);
            ControlEnabled = m_enabledCondition.Evaluate(controls);
        }

        private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
        {
            Dictionary<string, IValuedControl> controls = m_parentPage.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);
            // Going through the ControlVisible setter can, in turn, re-run the enabled evaluation.
            ControlVisible = m_visibleCondition.Evaluate(controls);
        }
    }
}
