/*
 * Attaches the base check box to a TemplatePage as a valued control, loading its state from a
 * registry value matched against "valueon" and "valueoff" definitions and writing it back on
 * apply. Optional "enabled" and "visible" page conditions are loaded at construction.
 * InitializeValueChangedListener subscribes to ValueChanged on the controls those conditions name
 * and returns their names per condition. Those handlers then recompute ControlEnabled or
 * ControlVisible. Toggling the box notifies dependent controls and the page, and IsAvailable
 * requires the control to be both enabled and visible.
 */
#pragma warning disable 1591 // tolerate missing xml comments to public members

using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI {
    
    //
    // UI for CheckBox element.
    //

    class PageCheckBox : CheckBox, IPageControl {

        readonly TemplatePage m_parentPage;
        readonly Condition m_enabledCondition;
        readonly Condition m_visibleCondition;

        bool m_visible;

        public PageCheckBox(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr)
            : base(node, nsmgr)
        {
            // Captured before InitializeComponent and registration, so m_visible starts from the
            // base control's Visible value.
            m_visible = this.Visible;

            InitializeComponent();
            m_parentPage = page;
            // Registers under its own element so conditions on other controls can find this one by
            // value name.
            m_parentPage.AddValuedControl(m_node, this);

            // Null when the element has no such condition; every use below checks for null first.
            m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
            m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);           
        }

        void InitializeComponent()
        {
            this.chBox.CheckedChanged += new System.EventHandler(CheckBoxCheckedChanged);
        }

        public bool ControlVisible {
            get { return m_visible; }
            set { // Update the available status.
                bool oldValue = m_visible;
                // On a change from hidden to shown, the enabled condition is re-evaluated from the
                // current values of the controls it depends on.
                this.Visible = m_visible = value;
                if (!oldValue && value && m_enabledCondition != null)
                    EnabledRequiredControlValueChanged(this, EventArgs.Empty); // Update status.
            }
        }

        public void LoadData(RegistryKey regKey)
        {
            // Holding the lock makes NotifyValueChanged return, so the checks made while loading
            // do not raise ValueChanged; the page's RaiseChanged still runs through
            // CheckBoxCheckedChanged.
            using (m_uiLock.Acquire()){
                ControlEnabled = true;

                string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                string valueName = m_node.GetAttribute("valuename");
                string valueType = m_node.GetAttribute("valuetype");

                // Get value from Registry.
                object value = null;
                bool valueDelExists = false;
                // A missing subkey leaves value null and valueDelExists false for both matches
                // below.
                regKey = regKey.OpenSubKey(keyName);
                if (null != regKey) {
                    value = regKey.GetValue(valueName);
                    valueDelExists = TemplatePolicy.DelValExists(regKey, valueName);
                }

                XmlElement onNode = m_node.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
                bool isOnState = TemplatePolicy.IsMatchValue(value, valueDelExists, 1, valueType, onNode);
                XmlElement offNode = m_node.SelectSingleNode(Loader.AddPrefix("valueoff"), m_nsmgr) as XmlElement;
                bool isOffState = TemplatePolicy.IsMatchValue(value, valueDelExists, 0, valueType, offNode);

                // A match for only "on" checks the box and a match for only "off" clears it, while
                // matching both or neither gives Indeterminate.
                if (isOnState && !isOffState) 
                    chBox.Checked = true;
                else if (!isOnState && isOffState) 
                    chBox.Checked = false;
                else 
                    chBox.CheckState = CheckState.Indeterminate;
            }
        }

        public bool ValidateData(Dictionary<string, string> data)
        {
            // A hidden or disabled control contributes no data and never fails validation.
            if (IsAvailable == false)
                return true;

            if (data != null) {
                string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                string valueName = m_node.GetAttribute("valuename");

                switch (chBox.CheckState) {
                case CheckState.Indeterminate:
                    break;
                case CheckState.Checked: {
                        // ON state.
                        XmlElement onNode = m_node.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
                        // Checked contributes "1" with the valueon definition and Unchecked
                        // contributes "0" with valueoff, while Indeterminate contributes nothing.
                        TemplatePolicy.CollectValue(data, keyName, valueName, 1.ToString(), onNode, m_nsmgr);
                        break;
                    }
                case CheckState.Unchecked: {
                        // OFF state.
                        XmlElement offNode = m_node.SelectSingleNode(Loader.AddPrefix("valueoff"), m_nsmgr) as XmlElement;
                        TemplatePolicy.CollectValue(data, keyName, valueName, 0.ToString(), offNode, m_nsmgr);
                        break;
                    }
                }
            }
            // Always reports success, because this control has no invalid state.
            return true;
        }

        public bool RunScript(RegistryKey regKey, Dictionary<string, string> data)
        {
            // No script applies to a check box, so this always succeeds.
            return true;
        }

        public void ApplyData(RegistryKey regKey, PolicyState state)
        {
            string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            string valueName = m_node.GetAttribute("valuename");

            // The value, its delete marker and the action values of both definitions are cleared
            // first, so switching state leaves nothing from the previous one.
            TemplatePolicy.ClearDelVal(regKey, keyName, valueName);
            TemplatePolicy.DeleteValue(regKey, keyName, valueName);

            XmlElement onNode = m_node.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
            if (onNode != null) 
                TemplatePolicy.DeleteActionValues(onNode.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, keyName);

            XmlElement offNode = m_node.SelectSingleNode(Loader.AddPrefix("valueoff"), m_nsmgr) as XmlElement;
            if (offNode != null) 
                TemplatePolicy.DeleteActionValues(offNode.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, keyName);

           
            // NotConfigured leaves the value cleared and Disabled writes a delete marker. Any
            // other state writes a delete marker when the control is unavailable, and writes the
            // checked or unchecked value only when the state is Enabled.
            switch (state)
            {
                case PolicyState.NotConfigured:
                    break;

                case PolicyState.Disabled:
                    TemplatePolicy.SaveDelVal(regKey, keyName, valueName);
                    break;

                default:
                    if (IsAvailable)
                    {
                        if (state == PolicyState.Enabled)
                        {
                            string valueType = m_node.GetAttribute("valuetype");
                            switch (chBox.CheckState)
                            {
                                case CheckState.Indeterminate:
                                    // Check box might be indeterminate if for example no Checked or UnChecked nodes are written at all or both are empty.
                                    // In this case, it's intentional to not write anything so that an admx/adml file that behave like this can use this checkbox for deletion only.
                                    break;
                                case CheckState.Checked:
                                    // ON state.
                                    TemplatePolicy.SaveValue(regKey, keyName, valueName, 1, valueType, onNode, m_nsmgr);
                                    break;
                                case CheckState.Unchecked:
                                    // OFF state.
                                    TemplatePolicy.SaveValue(regKey, keyName, valueName, new int(), valueType, offNode, m_nsmgr);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        TemplatePolicy.SaveDelVal(regKey, keyName, valueName);
                    }
                    break;
            }
        }

        /// <summary>
        /// The result maps "enabled" and/or "visible" to the value names each condition reads, and
        /// a key is present only when that condition was loaded.
        /// </summary>
        public Dictionary<string,List<string>> InitializeValueChangedListener()
        {
            Dictionary<string, List<string>> requiredValueNames = new Dictionary<string, List<string>>();
            if (m_enabledCondition != null) {
                foreach (IValuedControl control in m_parentPage.GetAllValuedControls(m_enabledCondition.RequiredValueNames)) {
                    control.ValueChanged += new EventHandler(EnabledRequiredControlValueChanged);
                }
                requiredValueNames["enabled"] = m_enabledCondition.RequiredValueNames.ToList();
            }
            if (m_visibleCondition != null) {
                foreach (IValuedControl control in m_parentPage.GetAllValuedControls(m_visibleCondition.RequiredValueNames)) {
                    control.ValueChanged += new EventHandler(VisibleRequiredControlValueChanged);
                }
                requiredValueNames["visible"] = m_visibleCondition.RequiredValueNames.ToList();
            }

            return requiredValueNames;
        }

        public override bool IsAvailable {
            // Making visibility part of availability lets a hidden box be skipped by ValidateData
            // and written as a delete marker by ApplyData.
            get { return ControlEnabled && ControlVisible; }
        }

        void CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // Dependent controls are notified before the page's change event is raised.
            NotifyValueChanged();
            m_parentPage.RaiseChanged();
        }

        void EnabledRequiredControlValueChanged(object sender, EventArgs e)
        {
            // Re-evaluates the condition using all of its required controls, not just the sender.
            Dictionary<string, IValuedControl> valuedControls = m_parentPage.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);
            ControlEnabled = m_enabledCondition.Evaluate(valuedControls);
        }
        void VisibleRequiredControlValueChanged(object sender, EventArgs e)
        {
            Dictionary<string, IValuedControl> valuedControls = m_parentPage.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);
            ControlVisible = m_visibleCondition.Evaluate(valuedControls);
        }
    }
}
