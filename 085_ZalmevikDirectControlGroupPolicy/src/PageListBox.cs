/*
 * Binds a list-box control on a template page to registry values in one of three layouts, chosen
 * by the node's listtype attribute. Single keeps all items in one separator-joined string value.
 * Prefix stores one value per item, named by a prefix and a counter. Explicit stores each item as
 * a value name/data pair. LoadData fills listView from the registry, ValidateData calls
 * CheckMaxMin and backs up a Single list into the shared data dictionary, and ApplyData removes
 * the old values before writing new items or the "**delvals." marker according to the policy
 * state. Enabled and visible conditions from the node are re-evaluated whenever the page controls
 * they name raise ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    class PageListBox : ListBox, IPageControl
    {
        /// <summary>
        /// Reserved value name that ApplyData writes with a single space as its data. LoadData
        /// skips it, comparing case-insensitively, so it never shows up as a list item.
        /// </summary>
        private const string RESERVED_REG_VALUE_DELVALS = "**delvals.";
        private readonly TemplatePage m_parentPage;
        private readonly Condition m_enabledCondition;
        private readonly Condition m_visibleCondition;
        /// <summary>
        /// Requested visibility, kept in its own field and read by IsAvailable together with
        /// ControlEnabled.
        /// </summary>
        private bool m_visible;

        public PageListBox(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript)
            : base(node, nsmgr, commonScript)
        {
            // Seeded from the current Visible value before any condition has been evaluated.
            m_visible = this.Visible;
            InitializeComponent();
            m_parentPage = page;
            m_parentPage.AddValuedControl(node, this);
            InitializeUIControls();

            // A null result means the node has no such condition. The setter below checks for
            // null, and the handlers that evaluate a condition are only attached when it was
            // loaded.
            m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
            m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
        }

        /// <summary>
        /// Every ItemChanged from the base list box is forwarded to the page as a page change.
        /// </summary>
        private void InitializeComponent()
        {
            ItemChanged += new EventHandler(PageListBoxItemChanged);
        }

        public bool ControlVisible
        {
            get { return m_visible; }
            set
            {
                bool changed = (m_visible != value);
                Visible = m_visible = value;
                // When the control goes from hidden to shown and has an enabled condition,
                // ControlEnabled is recomputed from the required controls' current values, because
                // IsAvailable needs both flags.
                if (changed && value && m_enabledCondition != null)
                    EnabledRequiredControlValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Marks the control enabled, then adds one row per registry value found under the node's
        /// key. Nothing is added when the subkey cannot be opened or the value is absent. The rows
        /// are added between BeginUpdate and EndUpdate, so the list redraws once.
        /// </summary>
        public void LoadData(API.RegistryKey regKey)
        {
            ControlEnabled = true;

            // init
            listView.BeginUpdate();

            ListBoxType listType = SchemaType.GetListBoxType(m_node.GetAttribute("listtype"));
            string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            switch (listType)
            {
                case ListBoxType.Single:
                    string valueName = m_node.GetAttribute("valuename");
                    string valSeparator = m_node.GetAttribute("separator");

                    // regKey is rebound to the subkey, and a null from OpenSubKey skips the whole
                    // branch.
                    regKey = regKey.OpenSubKey(keyPath);
                    if (regKey != null)
                    {
                        object value = regKey.GetValue(valueName);
                        if (value != null)
                        {
                            // Empty pieces are dropped: with separator ";" the string "a;;b"
                            // yields the two rows "a" and "b", each stored under column 0's tag.
                            string[] values = value.ToString().Split(new string[] { valSeparator }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string val in values)
                            {
                                string columnURI = listView.Columns[0].Tag as string;
                                Dictionary<string, string> item = new Dictionary<string, string>{
                                    {columnURI, val}};
                                ListViewItem lvi = new ListViewItem();
                                UpdateListViewItem(lvi, item);
                                listView.Items.Add(lvi);
                            }
                        }
                    }
                    break;
                case ListBoxType.Prefix:
                    string prefix = m_node.GetAttribute("prefix");

                    regKey = regKey.OpenSubKey(keyPath);
                    if (regKey != null)
                    {
                        // An empty prefix takes every value name; otherwise only names starting
                        // with the prefix are kept, e.g. prefix "Item" keeps "Item1" and "Item2".
                        string[] valueNames = string.IsNullOrEmpty(prefix) ? regKey.GetValueNames() : regKey.GetValueNames().Where(s => s.StartsWith(prefix)).ToArray();
                        foreach (string name in valueNames)
                        {
                            if (string.Compare(name, RESERVED_REG_VALUE_DELVALS, true) == 0)
                                continue;

                            if (!string.IsNullOrEmpty(prefix) && !name.StartsWith(prefix))
                                continue;

                            object value = regKey.GetValue(name);
                            if (value != null)
                            {
                                string prefValue = value.ToString();
                                // Each stored string is split into a key/value dictionary, which
                                // UpdateListViewItem turns into one row.
                                Dictionary<string, string> valueItem = ExtractValueWithEncryptedData(prefValue);

                                ListViewItem VItem = new ListViewItem();
                                UpdateListViewItem(VItem, valueItem);
                                listView.Items.Add(VItem);
                            }
                        }
                    }
                    break;
                case ListBoxType.Explicit:
                    regKey = regKey.OpenSubKey(keyPath);
                    if (regKey != null)
                    {
                        foreach (string name in regKey.GetValueNames())
                        {
                            if (string.Compare(name, RESERVED_REG_VALUE_DELVALS, true) == 0)
                                continue;

                            object value = regKey.GetValue(name);
                            if (value != null)
                            {
                                string prefValue = value.ToString();
                                Dictionary<string, string> item = new Dictionary<string, string>();
                                ListViewItem VItem = new ListViewItem();
                                // Column 0's tag receives the value name and column 1's tag the
                                // value data. A column without a string tag is left out of the
                                // row's dictionary.
                                string columnName = listView.Columns[0].Tag as string;
                                string columnData = listView.Columns[1].Tag as string;
                                if(null != columnName)
                                    item.Add(columnName, name);
                                if (null != columnData)
                                    item.Add(columnData, prefValue);
                                UpdateListViewItem(VItem, item);
                                listView.Items.Add(VItem);
                            }
                        }
                    }
                    break;
            }

            // complete
            listView.EndUpdate();
        }

        /// <summary>
        /// Returns true without any check when the control is unavailable, and false when
        /// CheckMaxMin fails. Only a Single list is copied into data, under the key path and value
        /// name joined by TemplatePolicy.CombineValues, as the same separator-joined string
        /// ApplyData writes. Prefix and Explicit lists add nothing.
        /// </summary>
        public bool ValidateData(Dictionary<string, string> data)
        {
            if (!IsAvailable)
                return true;

            if (!CheckMaxMin())
                return false;

            // backup
            if (data != null)
            {
                ListBoxType listType = SchemaType.GetListBoxType(m_node.GetAttribute("listtype"));
                if (listType == ListBoxType.Single)
                {
                    string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
                    string valueName = m_node.GetAttribute("valuename");
                    string finalKeyPath = TemplatePolicy.CombineValues(keyPath, valueName);
                    string valSeparator = m_node.GetAttribute("separator");
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    foreach (ListViewItem item in listView.Items)
                    {
                        // The separator goes only between rows, so rows "a" and "b" with ";" give
                        // "a;b", and an empty list gives an empty string.
                        if (builder.Length > 0)
                            builder.Append(valSeparator);
                        builder.Append(item.Text);
                    }
                    data[finalKeyPath] = builder.ToString();
                }
            }
            return true;
        }

        /// <summary>
        /// List boxes run no validation script, so this step always succeeds.
        /// </summary>
        public bool RunScript(API.RegistryKey regKey, Dictionary<string, string> data)
        {
            return true;
        }

        /// <summary>
        /// Removes the previously written values first, then acts by state. Disabled, or any state
        /// other than NotConfigured while the control is unavailable, writes the deletion marker.
        /// Enabled with the control available writes the current rows. NotConfigured keeps only the
        /// removal. An unknown listtype returns without touching the registry.
        /// </summary>
        public void ApplyData(API.RegistryKey regKey, API.PolicyState state)
        {
            ListBoxType listType = SchemaType.GetListBoxType(m_node.GetAttribute("listtype"));
            // The node needs an additive attribute that XmlConvert accepts (true, false, 1 or 0).
            // GetAttribute returns an empty string when the attribute is absent, and
            // XmlConvert.ToBoolean throws on it.
            bool additive = XmlConvert.ToBoolean(m_node.GetAttribute("additive"));
            string keyPath = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
            
            switch (listType)
            {
                case ListBoxType.Single:
                    string valueName = m_node.GetAttribute("valuename");
                    // Both the marker and the value are removed before the state decides what to
                    // write, so no earlier write stays behind.
                    TemplatePolicy.ClearDelVal(regKey, keyPath, valueName);

                    TemplatePolicy.DeleteValue(regKey, keyPath, valueName);
                    if (state == API.PolicyState.Disabled || (state != API.PolicyState.NotConfigured && !IsAvailable))
                        TemplatePolicy.SaveDelVal(regKey, keyPath, valueName);
                    else if (state == API.PolicyState.Enabled)
                    {
                        string valSeparator = m_node.GetAttribute("separator");
                        System.Text.StringBuilder builder = new System.Text.StringBuilder();
                        foreach (ListViewItem item in listView.Items)
                        {
                            if (builder.Length > 0)
                                builder.Append(valSeparator);
                            builder.Append(item.Text);
                        }
                        TemplatePolicy.SaveValue(regKey, keyPath, valueName,
                            builder.ToString(), RegistryValueType.String);
                    }
                    break;
                case ListBoxType.Prefix:
                    {
                        string prefix = m_node.GetAttribute("prefix");
                        // Opened writable so that old values can be deleted. A missing key is
                        // created further down only when something has to be written.
                        API.RegistryKey keySetting = regKey.OpenSubKey(keyPath, true);
                        if (keySetting != null)
                        {
                            // Removes every value whose name starts with the prefix, or every
                            // value in the key when the prefix is empty.
                            var itemsForDelete = !string.IsNullOrEmpty(prefix) ? keySetting.GetValueNames().Where(s => s.StartsWith(prefix)) : keySetting.GetValueNames();
                            foreach (string deleteItem in itemsForDelete)
                                keySetting.DeleteValue(deleteItem);
                        }

                        if (state == API.PolicyState.Disabled || (state != API.PolicyState.NotConfigured && !IsAvailable))
                        {
                            if (keySetting == null)
                                keySetting = regKey.CreateSubKey(keyPath);
                            keySetting.SetValue(RESERVED_REG_VALUE_DELVALS, " ");
                        }
                        else if (state == API.PolicyState.Enabled)
                        {
                            if (keySetting == null)
                                keySetting = regKey.CreateSubKey(keyPath);
                            // Unless the list is additive, the marker value is written next to the
                            // new items.
                            if (!additive)
                                keySetting.SetValue(RESERVED_REG_VALUE_DELVALS, " ");

                            int index = 1;
                            foreach (ListViewItem item in listView.Items)
                            {
                                // With prefix "Item", three rows are saved as Item1, Item2 and
                                // Item3. Without a prefix, each row's text is its own value name.
                                string itemValueName = string.IsNullOrEmpty(prefix) ? item.Text : $"{prefix}{index}";
                                var metaDic = item.Tag as Dictionary<string, string>;
                                // A row whose Tag holds a dictionary is saved as its joined
                                // key/value string; a row without one is saved as its text.
                                string expandedSubValue = GenerateValueWithEncryptedData(metaDic, item.Text);

                                TemplatePolicy.SaveValue(keySetting, itemValueName,
                                    expandedSubValue, RegistryValueType.String);
                                index++;
                            }
                        }
                        break;
                    }
                case ListBoxType.Explicit:
                    {
                        API.RegistryKey keySetting = regKey.OpenSubKey(keyPath, true);
                        if (keySetting != null)
                        {
                            // Every existing value in the key is deleted, including the marker.
                            foreach (string deleteItem in keySetting.GetValueNames())
                                keySetting.DeleteValue(deleteItem);
                        }

                        if (state == API.PolicyState.Disabled || (state != API.PolicyState.NotConfigured && !IsAvailable))
                        {
                            if (keySetting == null)
                                keySetting = regKey.CreateSubKey(keyPath);
                            keySetting.SetValue(RESERVED_REG_VALUE_DELVALS, " ");
                        }
                        else if (state == API.PolicyState.Enabled)
                        {
                            if (keySetting == null)
                                keySetting = regKey.CreateSubKey(keyPath);
                            if (!additive)
                                keySetting.SetValue(RESERVED_REG_VALUE_DELVALS, " ");

                            foreach (ListViewItem item in listView.Items)
                            {
                                var dic = item.Tag as Dictionary<string, string>;
                                string regItemColumn0 = item.Text;
                                // The data comes from the Tag dictionary entry keyed by the row
                                // text when one exists, otherwise from the second column's text,
                                // otherwise an empty string.
                                string regItemColumn1 = (dic != null && dic.ContainsKey(regItemColumn0)) ? dic[regItemColumn0] : (item.SubItems.Count > 1 ? item.SubItems[1].Text : string.Empty);
                                TemplatePolicy.SaveValue(keySetting, regItemColumn0, regItemColumn1, RegistryValueType.String);
                            }
                        }
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Subscribes to ValueChanged on each page control named by the enabled and visible
        /// conditions. Returns the names each condition depends on under the keys "enabled" and
        /// "visible", and leaves a key out when its condition is missing.
        /// </summary>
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

        /// <summary>
        /// An unavailable control is skipped by ValidateData and, in any state other than
        /// NotConfigured, makes ApplyData write the marker.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return ControlEnabled && ControlVisible;
            }
        }

        private void PageListBoxItemChanged(object sender, EventArgs e)
        {
            m_parentPage.RaiseChanged();
        }

        /// <summary>
        /// Looks up the controls the enabled condition names and sets ControlEnabled from the
        /// condition's result.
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

        /// <summary>
        /// Stores column 0's tag in m_uniqueValueId; this is the same key that LoadData uses for
        /// Single rows.
        /// </summary>
        private void InitializeUIControls()
        {
            string uniqueValueId = listView.Columns[0].Tag as string;
            m_uniqueValueId = uniqueValueId;
        }

        /// <summary>
        /// Every item dialog allows encryption and uses the node's separator. Only Prefix lists
        /// also get the key/value separator, and they are the only lists whose values LoadData and
        /// ApplyData handle as key/value pairs.
        /// </summary>
        protected override void InitializeDialog(Dialog dialog)
        {
            ListBoxType listType = SchemaType.GetListBoxType(m_node.GetAttribute("listtype"));

            dialog.CanEncrypt = true;

            dialog.Separator = m_node.GetAttribute("separator");
            if (listType == ListBoxType.Prefix)
                dialog.KeyValueSeparator = m_node.GetAttribute("keyvalueseparator");
        }

        /// <summary>
        /// Splits a stored Prefix value into key/value pairs. Everything after the first
        /// "EncryptedData" key and its separator is kept whole as the EncryptedData value,
        /// separators included; only the text before it is split. Example with ";" and "=":
        /// "a=1;b=2;EncryptedData=x;y" gives index 8 and EncryptedData "x;y". The left part
        /// "a=1;b=2;" is trimmed to "a=1;b=2", which yields a→1 and b→2.
        /// </summary>
        private Dictionary<string, string> ExtractValueWithEncryptedData(string valueString)
        {
            string valSeparator = m_node.GetAttribute("separator");
            string valSubSeparator = m_node.GetAttribute("keyvalueseparator");

            Dictionary<string, string> result = new Dictionary<string, string>();
            const string EVALUE_NAME = "EncryptedData";

            int index = valueString.IndexOf(string.Format("{0}{1}", EVALUE_NAME, valSubSeparator));
            string leftStr;
            // Index 0 means the value starts with EncryptedData and holds no ordinary pairs.
            if (index >= 0)
            {
                string rightStr = valueString.Substring(index);
                int sidx = rightStr.IndexOf(valSubSeparator);
                string evalValue = rightStr.Substring(sidx + 1);
                result.Add(EVALUE_NAME, evalValue);
                leftStr = valueString.Substring(0, index);
                // TrimEnd treats the separator as a set of characters and strips any trailing run
                // of them, which removes the separator that came before EncryptedData.
                if (leftStr.Length > 0)
                    leftStr = leftStr.TrimEnd(valSeparator.ToCharArray());
            }
            else
                leftStr = valueString;

            // normal part
            string[] values = leftStr.Split(new string[] { valSeparator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string val in values)
            {
                // A piece without the key/value separator becomes a key with an empty value. Text
                // after a second separator is dropped, so "a=b=c" gives a→b. Dictionary.Add throws
                // if a key repeats within the string.
                string[] pairvals = val.Split(new string[] { valSubSeparator }, StringSplitOptions.None);
                result.Add(pairvals.Length > 0 ? pairvals[0] : string.Empty, pairvals.Length > 1 ? pairvals[1] : string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Builds the stored string for a Prefix row, the reverse of ExtractValueWithEncryptedData.
        /// Pairs are sorted with EncryptedData last, each is written as key, key/value separator,
        /// value, and the pairs are joined with the separator. For example, {b:2, EncryptedData:x,
        /// a:1} gives "a=1;b=2;EncryptedData=x". Returns defaultValue when the row has no
        /// dictionary.
        /// </summary>
        private string GenerateValueWithEncryptedData(Dictionary<string, string> data, string defaultValue)
        {
            if (data != null)
            {
                SortedDictionary<string, string> newData = new SortedDictionary<string, string>(data, new EncryptedDataComparer());

                string valSeparator = m_node.GetAttribute("separator");
                string valSubSeparator = m_node.GetAttribute("keyvalueseparator");

                string[] displayValues = newData.Select(p => string.Format("{0}{1}{2}", p.Key, valSubSeparator, p.Value)).ToArray();
                return string.Join(valSeparator, displayValues);
            }
            else
                return defaultValue;
        }

        /// <summary>
        /// Puts the EncryptedData key, matched case-insensitively, after every other key, so it is
        /// written last, where the extraction looks for it. All other keys are ordered with
        /// string.CompareTo.
        /// </summary>
        private class EncryptedDataComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                const string EVALUE_NAME = "EncryptedData";
                if (string.Equals(x, EVALUE_NAME, StringComparison.OrdinalIgnoreCase))
                    return 1;

                if (string.Equals(y, EVALUE_NAME, StringComparison.OrdinalIgnoreCase))
                    return -1;

                return x.CompareTo(y);
            }
        }
    }
}
