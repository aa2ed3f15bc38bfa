using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// The values of one column that must stay unique in a list: the value id of the column and
    /// the (lower-case) values already in the list.
    /// </summary>
    internal class ExplicitValueName
    {
        public ExplicitValueName(string valueId)
        {
            ValueId = valueId;
            Values = new List<string>();
        }

        public string ValueId { get; private set; }

        public List<string> Values { get; private set; }
    }

    /// <summary>
    /// The dialog a template describes with a "dialog" element (list items, edit buttons). Its
    /// "page" children become tabs; without them the dialog element itself is the one page. The
    /// values travel in Data, keyed by each control's "valueid". Where CanEncrypt is set, the
    /// values of encrypted fields are joined with KeyValueSeparator and Separator and stored
    /// encrypted under "EncryptedData".
    /// </summary>
    internal class Dialog : BaseForm
    {
        public const string EnabledConditionName = "enabled";
        public const string VisibleConditionName = "visible";
        public const string ValueidAttribute = "valueid";
        public const string ValueAttribute = "value";
        public const string TextAttribute = "text";
        public const string ValidationNodeName = "validation";
        public const string MethodNodeName = "method";

        private const string PageNodeName = "page";
        private const string EncryptedDataName = "EncryptedData";
        private const int StandardWidth = 400;

        private readonly XmlElement m_dialogNode;
        private readonly XmlNamespaceManager m_nsmgr;
        private readonly Script m_commonScript;
        private readonly bool m_loadFromData;
        private readonly List<DialogPage> m_pages = new List<DialogPage>();
        private readonly Dictionary<string, List<IValuedControl>> m_valuedControls = new Dictionary<string, List<IValuedControl>>();
        private BaseScriptEngine m_engine;

        /// <summary>
        /// loadFromData true fills the controls from Data when the dialog opens (editing an item);
        /// false leaves the template defaults (adding one).
        /// </summary>
        public Dialog(XmlElement dialogNode, XmlNamespaceManager nsmgr, Script commonScript, bool loadFromData)
        {
            m_dialogNode = dialogNode;
            m_nsmgr = nsmgr;
            m_commonScript = commonScript;
            m_loadFromData = loadFromData;
            Data = new Dictionary<string, string>();
            CanEncrypt = false;
            InitializeUIControls();
        }

        public Dictionary<string, string> Data { get; private set; }

        public ExplicitValueName ExplicitValueName { get; set; }

        public bool CanEncrypt { get; set; }

        public string Separator { get; set; }

        public string KeyValueSeparator { get; set; }

        private void InitializeUIControls()
        {
            SuspendLayout();
            Text = Loader.GetTitleAttribute(m_dialogNode, m_nsmgr);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            XmlNodeList pageNodes = m_dialogNode.SelectNodes(Loader.AddPrefix(PageNodeName), m_nsmgr);
            if (pageNodes.Count == 0)
            {
                m_pages.Add(new DialogPage(this, m_dialogNode, m_nsmgr, m_commonScript, StandardWidth));
            }
            else
            {
                foreach (XmlElement pageNode in pageNodes)
                    m_pages.Add(new DialogPage(this, pageNode, m_nsmgr, m_commonScript, StandardWidth));
            }

            var layout = new TableLayoutPanel();
            layout.AutoSize = true;
            layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            layout.ColumnCount = 1;
            layout.Padding = new Padding(8);

            if (m_pages.Count == 1)
            {
                m_pages[0].AutoSize = true;
                layout.Controls.Add(m_pages[0]);
            }
            else
            {
                var tabs = new TabControl();
                tabs.Size = new Size(StandardWidth + 16, 300);
                foreach (DialogPage page in m_pages)
                {
                    var tab = new TabPage(page.Title);
                    page.Dock = DockStyle.Fill;
                    tab.Controls.Add(page);
                    tabs.TabPages.Add(tab);
                }
                layout.Controls.Add(tabs);
            }

            var buttons = new FlowLayoutPanel();
            buttons.AutoSize = true;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Fill;
            var bnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var bnOK = new Button { Text = "OK" };
            bnOK.Click += new EventHandler(bnOK_Click);
            buttons.Controls.Add(bnCancel);
            buttons.Controls.Add(bnOK);
            layout.Controls.Add(buttons);

            Controls.Add(layout);
            AcceptButton = bnOK;
            CancelButton = bnCancel;

            // Every control has registered itself by now, so the conditions can find the
            // controls they listen to.
            foreach (DialogPage page in m_pages)
                page.InitializeValueChangedListener();

            ResumeLayout(false);
            PerformLayout();

            Load += new EventHandler(Dialog_Load);
        }

        private void Dialog_Load(object sender, EventArgs e)
        {
            if (m_loadFromData)
            {
                Dictionary<string, FieldData> data = GetFieldData();
                foreach (DialogPage page in m_pages)
                    page.LoadData(data);
            }
            else
            {
                foreach (DialogPage page in m_pages)
                    page.LoadData();
            }

            // Conditions are evaluated once every control holds its value.
            foreach (IValuedControl control in GetAllValuedControls())
                control.NotifyValueChanged();
        }

        /// <summary>
        /// Data as field values; the encrypted bundle is decrypted back into its fields.
        /// </summary>
        private Dictionary<string, FieldData> GetFieldData()
        {
            var data = new Dictionary<string, FieldData>();
            foreach (var kv in Data)
            {
                if (CanEncrypt && string.Equals(kv.Key, EncryptedDataName, StringComparison.OrdinalIgnoreCase))
                {
                    string plain = ValueHelper.DecryptString(kv.Value, this);
                    foreach (var pair in SplitValues(plain))
                        data[pair.Key] = new FieldData(pair.Value, true);
                }
                else
                {
                    data[kv.Key] = new FieldData(kv.Value);
                }
            }
            return data;
        }

        private IEnumerable<KeyValuePair<string, string>> SplitValues(string values)
        {
            if (string.IsNullOrEmpty(values))
                yield break;
            foreach (string item in values.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = item.IndexOf(KeyValueSeparator, StringComparison.Ordinal);
                if (index < 0)
                    yield return new KeyValuePair<string, string>(item, string.Empty);
                else
                    yield return new KeyValuePair<string, string>(item.Substring(0, index), item.Substring(index + KeyValueSeparator.Length));
            }
        }

        private void bnOK_Click(object sender, EventArgs e)
        {
            var check = new Dictionary<string, string>();
            foreach (DialogPage page in m_pages)
            {
                if (!page.ValidateData(check))
                    return;
            }
            foreach (DialogPage page in m_pages)
            {
                if (!page.RunScript(check))
                    return;
            }
            if (!RunValidationScript(check))
                return;

            var fields = new Dictionary<string, FieldData>();
            foreach (DialogPage page in m_pages)
                page.ApplyData(fields);

            Data.Clear();
            var encrypted = new List<string>();
            foreach (var kv in fields)
            {
                if (CanEncrypt && kv.Value.Encrypted)
                    encrypted.Add(kv.Key + KeyValueSeparator + kv.Value.Value);
                else
                    Data[kv.Key] = kv.Value.Value;
            }
            if (encrypted.Count > 0)
                Data[EncryptedDataName] = ValueHelper.EncryptString(string.Join(Separator, encrypted.ToArray()), this);

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The dialog's own "validation" element, run on all the values after each control passed.
        /// </summary>
        private bool RunValidationScript(Dictionary<string, string> data)
        {
            XmlElement validationNode = m_dialogNode.SelectSingleNode(Loader.AddPrefix(ValidationNodeName), m_nsmgr) as XmlElement;
            if (validationNode == null)
                return true;

            XmlElement methodNode = validationNode.SelectSingleNode(Loader.AddPrefix(MethodNodeName), m_nsmgr) as XmlElement;
            if (m_engine == null)
                m_engine = TemplatePolicy.CreateScriptEngine(validationNode, m_nsmgr, m_commonScript);
            string message = string.Empty;
            if (!TemplatePolicy.RunDialogValidationScript(m_engine, methodNode, data, ref message))
            {
                Zalmevik.DirectControl.Util.MessageBox.ShowWarning(message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// False, after a warning, when the value of the unique column is changed to one the list
        /// already holds (compared in lower case).
        /// </summary>
        internal bool ValidateNoConflict(string valueId, string value, string initialValue)
        {
            if (ExplicitValueName == null || ExplicitValueName.ValueId != valueId || value == null)
                return true;

            string lower = value.ToLower();
            if (initialValue != null && lower == initialValue.ToLower())
                return true;

            if (ExplicitValueName.Values.Contains(lower))
            {
                Zalmevik.DirectControl.Util.MessageBox.ShowWarning(Strings.Get("WarnValidValueFor", value));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rules as TemplatePage.GetRequiredValuedControls, by value id.
        /// </summary>
        internal Dictionary<string, IValuedControl> GetRequiredValuedControls(IEnumerable<string> valueIds)
        {
            var dict = new Dictionary<string, IValuedControl>();
            foreach (string valueId in valueIds)
            {
                if (m_valuedControls.ContainsKey(valueId) && !dict.ContainsKey(valueId))
                {
                    var availableControls = m_valuedControls[valueId].Where(c => c.IsAvailable);
                    if (!availableControls.Any())
                    {
                        dict.Add(valueId, m_valuedControls[valueId].First());
                    }
                    else if (availableControls.Skip(1).Any())
                    {
                        throw new InvalidOperationException(string.Format("Multiple controls with valueid '{0}' are enabled.", valueId));
                    }
                    else
                    {
                        dict.Add(valueId, availableControls.First());
                    }
                }
            }
            return dict;
        }

        internal List<IValuedControl> GetAllValuedControls(IEnumerable<string> valueIds = null)
        {
            IEnumerable<KeyValuePair<string, List<IValuedControl>>> dict = m_valuedControls;
            if (valueIds != null)
                dict = m_valuedControls.Where(s => valueIds.Contains(s.Key));
            return dict.SelectMany(s => s.Value).ToList();
        }

        internal void AddValuedControl(XmlElement node, IValuedControl control)
        {
            string valueId = node.GetAttribute(ValueidAttribute);
            if (string.IsNullOrEmpty(valueId))
            {
                throw new InvalidOperationException(string.Format("valueid does not exist under control {0}.", node.Name));
            }
            if (!m_valuedControls.ContainsKey(valueId))
            {
                m_valuedControls.Add(valueId, new List<IValuedControl>());
            }
            m_valuedControls[valueId].Add(control);
        }
    }
}
