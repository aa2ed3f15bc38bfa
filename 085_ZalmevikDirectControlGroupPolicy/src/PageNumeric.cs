/*
 * Binds a numeric up-down on a template page to one registry value, named by the node's key and
 * valuename attributes. LoadData shows the stored number or an empty box, ValidateData enforces
 * CheckRequired and backs up the raw text, RunScript runs an optional validation script against
 * that text, and ApplyData removes the old value before writing the number or a deletion marker
 * according to the policy state. Edits to both the value and the text notify dependent controls
 * and the page. The node's enabled and visible conditions are re-evaluated when the controls they
 * name change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    class PageNumeric : Numeric, IPageControl
    {
        private readonly TemplatePage m_parentPage;
        private readonly Condition m_enabledCondition;
        private readonly Condition m_visibleCondition;
        private bool m_visible;

        public PageNumeric(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript)
            : base(node, nsmgr, commonScript)
        {
            m_visible = this.Visible;
            InitializeComponent();
            m_parentPage = page;
            m_parentPage.AddValuedControl(m_node, this);

            m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
            m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
        }

        /// <summary>
        /// Both events report a change, so typed text that has not yet become Value still notifies.
        /// </summary>
        private void InitializeComponent()
        {
            numericUpDown.ValueChanged += new EventHandler(NumericUpDownValueChanged);
            numericUpDown.TextChanged += new EventHandler(NumericUpDownTextChanged);
        }

        public bool ControlVisible
        {
            get { return m_visible; }
            set
            {
                bool changed = (m_visible != value);
                Visible = m_visible = value;
                // When the control is shown again and has an enabled condition, ControlEnabled is
                // recomputed, because IsAvailable needs both flags.
                if (changed && value && m_enabledCondition != null)
                    EnabledRequiredControlValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true unchecked when unavailable. Otherwise it stores the text as typed, not a
        /// parsed number, under the combined key path and value name.
        /// </summary>
        public bool ValidateData(Dictionary<string, string> data)
        {
            if (!IsAvailable)
                return true;

            if (!CheckRequired())
                return false;

            // backup
            if (data != null)
            {
                string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                string valueName = m_node.GetAttribute("valuename");
                string finalKeyPath = TemplatePolicy.CombineValues(keyPath, valueName);

                data[finalKeyPath] = numericUpDown.Text;
            }
            return true;
        }

        /// <summary>
        /// A node without a validation element always passes. The script engine is created from
        /// that element on first use and reused on later calls. A failing script shows its error,
        /// focuses the box and returns false. An exception also focuses the box and is then
        /// rethrown.
        /// </summary>
        public bool RunScript(API.RegistryKey regKey, Dictionary<string, string> data)
        {
            if (!IsAvailable)
                return true;

            try
            {
                XmlElement validation = m_node.SelectSingleNode(Loader.AddPrefix("validation"), m_nsmgr) as XmlElement;
                if (validation != null)
                {
                    XmlElement methodElem = validation.SelectSingleNode(Loader.AddPrefix("method"), m_nsmgr) as XmlElement;
                    if (m_engine == null)
                        m_engine = TemplatePolicy.CreateScriptEngine(validation, m_nsmgr, m_commonScript);

                    string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                    string errorString = string.Empty;
                    if (!TemplatePolicy.RunPageValidationScript(m_engine, methodElem, m_nsmgr, numericUpDown.Text, regKey, data, keyPath, ref errorString))
                    {
                        Util.MessageBox.ShowWarning(errorString);
                        numericUpDown.Focus();
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                numericUpDown.Focus();
                throw;
            }
            return true;
        }

        public void LoadData(API.RegistryKey regKey)
        {
            // All loading happens while the base class's UI lock is held.
            using (m_uiLock.Acquire())
            {
                ControlEnabled = true;

                string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                string valueName = m_node.GetAttribute("valuename");

                object value = null;
                regKey = regKey.OpenSubKey(keyPath);
                if (regKey != null)
                {
                    object regValue = regKey.GetValue(valueName);
                    if (regValue != null)
                        value = ConvertToDecimal(regValue);
                }
                // ConvertToDecimal yields a decimal or null, and a missing subkey or value leaves
                // the box empty. Assigning Value throws ArgumentOutOfRangeException outside the
                // up-down's Minimum and Maximum. Text is then set from Value, so it shows the
                // assigned number.
                if (value != null)
                {
                    numericUpDown.Value = (decimal)value;
                    numericUpDown.Text = numericUpDown.Value.ToString();
                }
                else
                    numericUpDown.Text = string.Empty;
            }
        }

        /// <summary>
        /// Removes the old value first. Disabled, or any state other than NotConfigured while
        /// unavailable, writes the marker. Enabled writes the number with the node's valuetype.
        /// </summary>
        public void ApplyData(API.RegistryKey regKey, API.PolicyState state)
        {
            string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            string valueName = m_node.GetAttribute("valuename");
            TemplatePolicy.ClearDelVal(regKey, keyPath, valueName);

            TemplatePolicy.DeleteValue(regKey, keyPath, valueName);
            if (state == API.PolicyState.Disabled || (state != API.PolicyState.NotConfigured && !IsAvailable))
                TemplatePolicy.SaveDelVal(regKey, keyPath, valueName);
            else if (state == API.PolicyState.Enabled)
            {
                string valueType = m_node.GetAttribute("valuetype");
                object value = null;
                // An empty box, or text that does not convert, writes the marker instead of a
                // value even in the Enabled state.
                if (numericUpDown.Text.Length > 0)
                    value = ConvertToDecimal(numericUpDown.Text);
                if (value != null)
                    TemplatePolicy.SaveValue(regKey, keyPath, valueName, value, valueType);
                else
                    TemplatePolicy.SaveDelVal(regKey, keyPath, valueName);
            }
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

        private void NumericUpDownValueChanged(object sender, EventArgs e)
        {
            NotifyValueChanged();
            m_parentPage.RaiseChanged();
        }

        private void NumericUpDownTextChanged(object sender, EventArgs e)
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
            ControlVisible = m_visibleCondition.Evaluate(controls);
        }
    }
}
