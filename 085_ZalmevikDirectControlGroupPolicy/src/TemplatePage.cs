/*
 * Builds a policy property page from a page element of a template: each known child element
 * becomes a page control in a flow layout panel. Controls that carry a value register under their
 * value name, so conditions and scripts can find them. Condition parses trees of and, or, equals,
 * notequals, contains and notcontains from XML and evaluates them against a map from value names
 * to valued controls. The page passes the property page calls on to its controls. LoadData reads
 * the registry and then notifies every valued control. ValidateData runs the control checks, then
 * the section scripts, then an optional page validation script, and ApplyData writes with enabled,
 * visible controls last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    internal abstract class Condition
    {
        /// <summary>
        /// Returns the names of the required valuename of the control.
        /// </summary>
        public abstract IEnumerable<string> RequiredValueNames { get; }
        /// <summary>
        /// Evaluates if all condition statements are true.
        /// </summary>
        public abstract bool Evaluate(Dictionary<string, IValuedControl> parameters);

        /// <summary>
        /// Page conditions key their statements by the "valuename" attribute, while dialog
        /// conditions use "valueid"; parsing is otherwise the same.
        /// </summary>
        public static Condition LoadPageCondition(XmlElement node, string nodeName, XmlNamespaceManager nsmgr)
        {
            return Load(node, nodeName, "valuename", nsmgr);
        }

        public static Condition LoadDialogCondition(XmlElement node, string nodeName, XmlNamespaceManager nsmgr)
        {
            return Load(node, nodeName, "valueid", nsmgr);
        }

        static private Condition Load(XmlElement node, string nodeName, string valueKeyAttrName, XmlNamespaceManager nsmgr)
        {
            // The relative path selects only direct children of node with that name; no match
            // yields null, meaning the element has no condition.
            XmlNodeList nodeList = node.SelectNodes(Loader.AddPrefix(nodeName), nsmgr);
            if (nodeList != null && nodeList.Count > 1)
            {
                throw new InvalidOperationException(string.Format("More than one element named {0}.", nodeName));
            }
            if (nodeList != null && nodeList.Count > 0)
            {
                XmlElement conditionNode = nodeList[0] as XmlElement;
                if (conditionNode != null)
                {
                    XmlNodeList childNodeList = conditionNode.ChildNodes;
                    // The condition element must hold exactly one child node, which becomes the
                    // root of the condition tree.
                    if (childNodeList.Count != 1)
                    {
                        throw new InvalidOperationException(string.Format("Only one child node is allowed under {0}.", nodeName));
                    }
                    return LoadCondition(childNodeList[0], valueKeyAttrName, nsmgr);
                }
            }
            return null;
        }

        private static Condition LoadCondition(System.Xml.XmlNode node, string valueKeyAttrName, XmlNamespaceManager nsmgr)
        {
            // Dispatches on the element name, so an unknown operator fails while loading, before
            // any evaluation.
            switch (node.Name)
            {
                case "and":
                case "or":
                    return LoadCompositeCondition(node, valueKeyAttrName, nsmgr);
                case "equals":
                case "notequals":
                case "contains":
                case "notcontains":
                    return LoadConditionStatement(node, valueKeyAttrName);
                default:
                    throw new InvalidOperationException(string.Format("Invalid composite condition: {0}", node.Name));
            }
        }

        private static Condition LoadCompositeCondition(XmlNode node, string valueKeyAttrName, XmlNamespaceManager nsmgr)
        {
            XmlNodeList childNodeList = node.ChildNodes;
            // Composites are strictly binary; three tests need nesting, for example an "and" whose
            // second child is an "or".
            if (childNodeList.Count != 2)
            {
                throw new InvalidOperationException("Invalid number of conditions in composite condition.");
            }
            XmlNode firstChildNode = childNodeList[0];
            XmlNode secondChildNode = childNodeList[1];
            switch (node.Name)
            {
                case "and":
                    return new Condition.AndCondition(LoadCondition(firstChildNode, valueKeyAttrName, nsmgr), LoadCondition(secondChildNode, valueKeyAttrName, nsmgr));
                case "or":
                    return new Condition.OrCondition(LoadCondition(firstChildNode, valueKeyAttrName, nsmgr), LoadCondition(secondChildNode, valueKeyAttrName, nsmgr));
            }
            // Reached only for names other than "and" and "or", which LoadCondition never passes
            // here.
            return null;
        }

        private static Condition LoadConditionStatement(XmlNode node, string valueKeyAttrName)
        {
            XmlElement nodeElement = node as XmlElement;
            if (!(node is XmlElement))
            {
                throw new InvalidOperationException(string.Format("{0} is not an element.", node.Name));
            }
            // A missing attribute gives an empty string, and the ConditionStatement constructor
            // rejects an empty value name.
            string valueName = nodeElement.GetAttribute(valueKeyAttrName);
            string value = nodeElement.GetAttribute("value");
            if (string.IsNullOrEmpty(valueKeyAttrName))
            {
                throw new ArgumentNullException(valueKeyAttrName);
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // The literal "null", in any letter case, is turned into an empty string for
            // comparison.
            if (string.Equals(value, "null", StringComparison.InvariantCultureIgnoreCase))
            {
                value = string.Empty;
            }
            switch (node.Name)
            {
                case "equals":
                case "notequals":
                case "contains":
                case "notcontains":
                    return new Condition.ConditionStatement(node.Name, valueName, value);
            }
            return null;
        }

        //Condition.AndCondition (CompositeCondition Class)
        private class AndCondition : Condition.CompositeCondition
        {
             public AndCondition(Condition first, Condition second)
            : base(first, second)
            {
            }

            public override bool Evaluate(Dictionary<string, IValuedControl> parameters)
            {
                // Short-circuits: when the first operand is false, the second is not evaluated, so
                // its value-name lookup cannot throw.
                return m_first.Evaluate(parameters) && m_second.Evaluate(parameters);
            }
        }

        //Condition.OrCondition (CompositeCondition Class)
        private class OrCondition : Condition.CompositeCondition
        {
            public OrCondition(Condition first, Condition second)
                : base(first, second)
            {
            }
            public override bool Evaluate(Dictionary<string, IValuedControl> parameters)
            {
                // Short-circuits on a true first operand, in the same way as AndCondition.
                return m_first.Evaluate(parameters) || m_second.Evaluate(parameters);
            }
        }
        //Condition.ConditionStatement
        private class ConditionStatement : Condition
        {
            /// <summary>
            /// All three parts are required; value may be empty, which is how the literal "null" is
            /// represented.
            /// </summary>
            public ConditionStatement(string conditionType, string valueName, string value)
            {
                if (string.IsNullOrEmpty(conditionType))
                {
                    throw new ArgumentNullException("conditionType");
                }
                if (string.IsNullOrEmpty(valueName))
                {
                    throw new ArgumentNullException("valueName");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                m_conditionType = conditionType;
                m_valueName = valueName;
                m_value = value;
            }

            public override IEnumerable<string> RequiredValueNames
            {
                get { return new string[] { m_valueName }; }
            }

            public override bool Evaluate(Dictionary<string, IValuedControl> parameters)
            {
                // The caller must supply a control for every name in RequiredValueNames; a missing
                // one throws instead of evaluating to false.
                if (!parameters.ContainsKey(m_valueName))
                {
                    throw new InvalidOperationException(string.Format("ValueName '{0}' is not found in parameters.", m_valueName));
                }
                // The comparison itself is done by the control, using the operator name as given
                // in the XML.
                return parameters[m_valueName].CheckIfValueSatisfies(m_value, m_conditionType);
            }

            private readonly string m_conditionType;
            private readonly string m_value;
            private readonly string m_valueName;
        }

        private abstract class CompositeCondition : Condition
        {

            protected CompositeCondition(Condition first, Condition second)
            {
                m_first = first;
                m_second = second;
            }

            public override IEnumerable<string> RequiredValueNames
            {
                // Union removes duplicates, so "equals A" and-ed with "contains A" requires only
                // {"A"}.
                get { return m_first.RequiredValueNames.Union(m_second.RequiredValueNames); }
            }

            protected readonly Condition m_first;
            protected readonly Condition m_second;
        }
    }

    /// <summary>
    /// A Property Page for GPE which is defined in ADM or ADMX file.
    /// </summary>
    public class TemplatePage : API.PropertyPage
    {
        /// <summary>
        /// Make designer happy
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplatePage));
            this.panelScroll = new System.Windows.Forms.Panel();
            this.panel = new System.Windows.Forms.FlowLayoutPanel();
            this.panelScroll.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelScroll
            // 
            resources.ApplyResources(this.panelScroll, "panelScroll");
            this.panelScroll.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelScroll.Controls.Add(this.panel);
            this.panelScroll.Name = "panelScroll";
            // 
            // panel
            // 
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            // 
            // TemplatePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelScroll);
            this.Name = "TemplatePage";
            this.panelScroll.ResumeLayout(false);
            this.panelScroll.PerformLayout();
            this.ResumeLayout(false);
        }



        /// <summary>
        /// Construct a TemplatePage which is defined in an ADM or ADMX tempalte file. The constructor allows you to setup
        /// UI controls based on the XML-formatted string. The string is read off from the template file.
        /// </summary>
        /// <param name="pageNode">A <see cref="XmlElement"/> object representing an &lt;page&gt; node in a template file.</param>
        internal TemplatePage(XmlElement pageNode, XmlNamespaceManager nsmgr, Script commonScript)
        {
            // Must run first: InitializeUIControls measures panelScroll and adds controls to
            // panel.
            InitializeComponent();
            this.m_pageNode = pageNode;
            this.m_nsmgr = nsmgr;
            this.m_commonScript = commonScript;
            this.m_pageControls = new List<IPageControl>();
            this.InitializeUIControls();
            foreach (IPageControl control in this.m_pageControls)
            {
                // Listeners are wired only after every control has been created and added to the
                // page.
                control.InitializeValueChangedListener();
            }
        }

        /// <summary>
        /// Title of tab page
        /// </summary>
        public override string Title
        {
            get
            {
                return Strings.Get("TitlePolicy");
            }
        }

        /// <summary>
        /// Load policy setting from registry for all the UI controls.
        /// </summary>
        /// <param name="regKey">A <see cref="RegistryKey"/> object which represents computer configuration or user configuration registry hive.</param>
        public override void LoadData(RegistryKey regKey)
        {
            // Load policy setting for each UI control
            foreach (IPageControl control in this.m_pageControls)
            {
                // Every control reads its data before any change notification is sent.
                control.LoadData(regKey);
            }
            // Force valued controls to update themselves
            foreach (IValuedControl valuedControl in this.GetAllValuedControls())
            {
                // Notifying after all loads means each reaction sees the fully loaded page rather
                // than the order in which controls loaded.
                valuedControl.NotifyValueChanged();
            }
        }

        /// <summary>
        /// Save policy setting into registry for all the UI controls when user presses OK or Apply button.
        /// </summary>
        /// <param name="regKey">A <see cref="RegistryKey"/> object which represents computer configuration or user configuration registry hive.</param>
        public override void ApplyData(RegistryKey regKey)
        {
            // save data to registry for every control, enabled and visible ones last.
            foreach (IPageControl control in from c in this.m_pageControls
                                             orderby c.ControlEnabled && c.ControlVisible
                                             select c)
            {
                // Ordering by a bool puts false first, and OrderBy is stable; disabled or hidden
                // controls write first and enabled, visible ones last. Where controls write the
                // same value, the last write comes from a control the user can use.
                control.ApplyData(regKey, PolicyState.Set);
            }
        }

        /// <summary>
        /// Verify an input of all UI controls when user presses OK of Apply button. This function is called
        /// before ApplyData(). If verification fails, ApplyData() will not be called. You should bring the control into focus if 
        /// input is invalid so user can correct the error.
        /// </summary>
        /// <param name="regKey">A <see cref="RegistryKey"/> object which represents computer configuration or user configuration registry hive.</param>
        /// <returns>Return true if all inputs are valid, otherwise return false.</returns>
        public override bool ValidateData(RegistryKey regKey)
        {
            // With no page element there is nothing to check, and validation passes.
            if (m_pageNode != null)
            {
                Dictionary<string, string> keyValueDictionary = null;
                // The descendant axis searches the whole page subtree; the dictionary exists only
                // when some paramval appears, otherwise null is passed on.
                if (m_pageNode.SelectNodes("descendant::" + Loader.AddPrefix("paramval"), m_nsmgr).Count > 0)
                {
                    keyValueDictionary = new Dictionary<string, string>();
                }

                // Every control's own check runs before any script, and the first failure ends
                // validation.
                foreach (IPageControl pageControl in m_pageControls)
                {
                    // check options before calling script methods
                    if ((!pageControl.ValidateData(keyValueDictionary)))
                    {
                        return false;
                    }
                }

                foreach (IPageControl pageControl in m_pageControls)
                {
                    // run section scripts
                    if (!pageControl.RunScript(regKey, keyValueDictionary))
                    {
                        return false;
                    }
                }
                // The validation element is looked up only as a direct child of the page.
                XmlElement validationNode = m_pageNode.SelectSingleNode(Loader.AddPrefix("validation"), m_nsmgr) as XmlElement;
                if (null != validationNode)
                {
                    XmlElement scriptMethod = validationNode.SelectSingleNode(Loader.AddPrefix("method"), m_nsmgr) as XmlElement;
                    // The engine is created on first use and reused by later validations of this
                    // page.
                    if (null == m_engine)
                    {
                        m_engine = TemplatePolicy.CreateScriptEngine(validationNode, m_nsmgr, m_commonScript);
                    }
                    string pageElementName = Loader.GetKeyNameAttribute(m_pageNode, m_nsmgr);
                    string message = string.Empty;
                    // The script fills message on failure, and it is shown to the user as a
                    // warning.
                    if (!TemplatePolicy.RunPageValidationScript(m_engine, scriptMethod, m_nsmgr, regKey, keyValueDictionary, pageElementName, ref message))
                    {
                        Zalmevik.DirectControl.Util.MessageBox.ShowWarning(message);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Save policy setting into registry for all the UI controls with a specific PolicyState.
        /// </summary>
        /// <param name="regKey">A <see cref="RegistryKey"/> object which represents computer configuration or user configuration registry hive.</param>
        /// <param name="state">A <see cref="PolicyState"/> object which represents a PolicyState for a specific setting.</param>
        public void ApplyData(RegistryKey regKey, PolicyState state)
        {
            // apply section data to registry
            foreach (IPageControl pageControl in from c in this.m_pageControls
                                                 orderby c.ControlEnabled && c.ControlVisible
                                                 select c)
            {
                // Same order as the override: disabled or hidden controls first, enabled and
                // visible ones last.
                pageControl.ApplyData(regKey, state);
            }
        }

        /// <summary>
        /// Enble or disable all controls
        /// </summary>
        /// <param name="enabled">Enable or disable.</param>
        public void Refresh(bool enabled)
        {
            // TabStop follows the enabled state; the notifications below let dependent controls
            // update after the change.
            this.TabStop = enabled;
            foreach (IPageControl control in this.m_pageControls)
            {
                control.ControlEnabled = enabled;
            }
            // Force valued controls to update themselves
            foreach (IValuedControl valuedControl in this.GetAllValuedControls())
            {
                valuedControl.NotifyValueChanged();
            }
        }

        /// <summary>
        /// Set key name if it is null or empty.
        /// </summary>
        /// <param name="node">A control element</param>
        /// <param name="pageKeyname">A keyname of a page </param>
        private void SetKeyname(XmlElement node, string pageKeyname)
        {
            // A control inherits the page's key name only when it has none of its own.
            if (Loader.GetKeyNameAttribute(node, this.m_nsmgr).Length == 0)
            {
                node.SetAttribute("keyname", pageKeyname);
            }
        }

        private void AddPageControl(IPageControl control)
        {
            m_pageControls.Add(control);
            // The control is added to the panel as a UserControl.
            panel.Controls.Add(control as UserControl);
        }

        /// <summary>
        /// Constructor parse the xml node to initialize every UI controls.
        /// </summary>
        private void InitializeUIControls()
        {
            if (m_pageNode != null)
            {
                string pageKeyname = Loader.GetKeyNameAttribute(m_pageNode, this.m_nsmgr);
                this.SuspendLayout();
                // Width left for controls inside both panels, minus one vertical scroll bar; for
                // example, a 400-pixel panelScroll with 3-pixel panel margins on each side, no
                // padding and a 17-pixel scroll bar leaves 400 − 6 − 17 = 377.
                int width = panelScroll.Width - panelScroll.Margin.Right - panelScroll.Margin.Left - panelScroll.Padding.Right - panelScroll.Padding.Left
                            - panel.Padding.Right - panel.Padding.Left - panel.Margin.Right - panel.Margin.Left 
                            - SystemInformation.VerticalScrollBarWidth;
                // Child order in the XML sets the order of controls in the flow panel.
                foreach (object childNode in this.m_pageNode.ChildNodes)
                {
                    XmlElement childElement = childNode as XmlElement;
                    if (childElement != null)
                    {
                        switch (childElement.Name)
                        {
                            case "edittext":
                                SetKeyname(childElement, pageKeyname);
                                PageEditText editTextCtrl = new PageEditText(this, childElement, this.m_nsmgr, this.m_commonScript, width);
                                this.AddPageControl(editTextCtrl);
                                break;
                            case "numeric":
                                SetKeyname(childElement, pageKeyname);
                                PageNumeric numericCtrl = new PageNumeric(this, childElement, this.m_nsmgr, this.m_commonScript);
                                this.AddPageControl(numericCtrl);
                                break;
                            case "dropdownlist":
                                SetKeyname(childElement, pageKeyname);
                                PageDropDownList dropDownCtrl = new PageDropDownList(this, childElement, this.m_nsmgr, this.m_commonScript, width);
                                this.AddPageControl(dropDownCtrl);
                                break;
                            case "listbox":
                                SetKeyname(childElement, pageKeyname);
                                PageListBox listBoxCtrl = new PageListBox(this, childElement, this.m_nsmgr, this.m_commonScript);
                                this.AddPageControl(listBoxCtrl);
                                break;
                            case "checkbox":
                                SetKeyname(childElement, pageKeyname);
                                PageCheckBox checkBoxCtrl = new PageCheckBox(this, childElement, this.m_nsmgr);
                                this.AddPageControl(checkBoxCtrl);
                                break;
                            case "groupbox":
                                SetKeyname(childElement, pageKeyname);
                                PageGroupBox groupBoxCtrl = new PageGroupBox(this, childElement, this.m_nsmgr, this.m_commonScript, width); 
                                this.AddPageControl(groupBoxCtrl);
                                break;
                            case "radiogroup":
                                SetKeyname(childElement, pageKeyname);
                                PageRadioGroup radioGroupCtrl = new PageRadioGroup(this, childElement, this.m_nsmgr);
                                this.AddPageControl(radioGroupCtrl);
                                break;
                            // Table layouts are the only registered control here that does not
                            // receive the page key name.
                            case "tablelayout":
                                PageTableLayout tableLayoutCtrl = new PageTableLayout(this, childElement, this.m_nsmgr, this.m_commonScript, width);
                                this.AddPageControl(tableLayoutCtrl);
                                break;
                            case "texteditor":                                
                                SetKeyname(childElement, pageKeyname);
                                PageTextEditor textEditor = new PageTextEditor(this, childElement, this.m_nsmgr, this.m_commonScript);
                                this.AddPageControl(textEditor);
                                break;
                            // Text elements become plain labels that are not added to
                            // m_pageControls, so they take no part in load, validate or apply.
                            case "text":
                                Label label = new Label();
                                label.AutoSize = true;
                                // With mnemonics off, an '&' in the text is shown as typed.
                                label.UseMnemonic = false;
                                label.Text = Loader.GetTextAttribute(childElement, this.m_nsmgr);
                                label.Margin = new Padding(0, 3, 3, 0);
                                panel.Controls.Add(label);
                                break;
                            case "supported":
                                // Only stored, for the Supported property.
                                this.m_supported = Loader.GetTextAttribute(childElement, this.m_nsmgr);
                                break;
                            // Other element names, and non-element nodes, are skipped.
                            default:
                                break;
                        }
                    }
                }
            }
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Gets the supported OSs.
        /// </summary>
        public string Supported { get { return m_supported; } }

        /// <summary>
        /// Returns an dictionary which contains required valued controls by name.
        /// </summary>
        /// <param name="valueNames">names of required value</param>
        /// <returns>A dictionary which contains required valued controls by name.</returns>
        internal Dictionary<string, IValuedControl> GetRequiredValuedControls(IEnumerable<string> valueNames)
        {
            // For each name, picks the one available control; if none is available, it picks the
            // first registered. Names without controls and repeated names are skipped; for
            // example, "Port" with two controls, one available, maps to that one.
            var dict = new Dictionary<string, IValuedControl>();
            foreach (string valueName in valueNames)
            {
                if (m_valuedControls.ContainsKey(valueName) && !dict.ContainsKey(valueName))
                {
                    var availableControls = m_valuedControls[valueName].Where(c => c.IsAvailable);
                    if (!availableControls.Any())
                    {
                        dict.Add(valueName, m_valuedControls[valueName].First());
                    }
                    else
                    {
                        // Checks for a second available control without counting them all.
                        if (availableControls.Skip(1).Any())
                        {
                            throw new InvalidOperationException(string.Format("Multiple controls with valuename '{0}' are enabled.", valueName));
                        }
                        else
                        {
                            dict.Add(valueName, availableControls.First());
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// A null argument means all value names; the result flattens the lists in registration
        /// order.
        /// </summary>
        internal List<IValuedControl> GetAllValuedControls(IEnumerable<string> valueNames = null)
        {
            IEnumerable<KeyValuePair<string, List<IValuedControl>>> dict;
            if (valueNames == null)
            {
                dict = this.m_valuedControls;
            }
            else
            {
                dict = m_valuedControls.Where(s => valueNames.Contains(s.Key));
            }
            return dict.SelectMany(s => s.Value).ToList();
        }

        internal void AddValuedControl(XmlElement node, IValuedControl control)
        {
            // Registration needs a valuename attribute; several controls may share one name, each
            // kept in the list under it.
            string valueName = node.GetAttribute("valuename");
            if (string.IsNullOrEmpty(valueName))
            {
                throw new InvalidOperationException(string.Format("valuename does not exist under control {0}.", node.Name));
            }
            if (!m_valuedControls.ContainsKey(valueName))
            {
                m_valuedControls.Add(valueName, new List<IValuedControl>());
            }
            m_valuedControls[valueName].Add(control);
        }

        private System.Windows.Forms.Panel panelScroll;
        private System.Windows.Forms.FlowLayoutPanel panel;
        private string m_supported;
        /// <summary>
        /// The page element the controls were built from; ValidateData also reads its scripts and
        /// paramval entries.
        /// </summary>
        private XmlElement m_pageNode;
        private XmlNamespaceManager m_nsmgr;
        private List<IPageControl> m_pageControls;
        /// <summary>
        /// Maps each value name to every control registered under it, in registration order.
        /// </summary>
        private readonly Dictionary<string, List<IValuedControl>> m_valuedControls = new Dictionary<string, List<IValuedControl>>();
        private Script m_commonScript;
        /// <summary>
        /// Created lazily by ValidateData and reused by later calls.
        /// </summary>
        private BaseScriptEngine m_engine;
    }
}
