/*
 * Edits one policy value list, either as a list of entries managed through a dialog or, when there
 * is at most one entry, as a single form with a name, a host and four flags. LoadData reads an
 * optional selection key and then the raw entry strings from the policy context. It picks list
 * mode for two or more entries and form mode otherwise. ApplyData writes values back in the same
 * order. In form mode the one entry's tag is decoded from comma-separated Key:Value pairs, merged
 * with the form fields and encoded again.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage {
    using CheckBox = System.Windows.Forms.CheckBox;

    using Zalmevik.Garratia.Windows;
    using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
    using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

    public class PluginListToOnePanel : PluginEnablePanel {
        /// <summary>
        /// Shared by the Add, Edit and Configure handlers. In form mode it is replaced by an
        /// ExchangeSSToOneProfileDialog bound to m_name.
        /// </summary>
        private PluginListItemDialog m_dialog;
        /// <summary>
        /// Panel height with the selection row shown. The two heights are measured from the
        /// designer layout before anything is hidden.
        /// </summary>
        private readonly int m_fullHeight;
        private readonly int m_listOnlyHeight;
        private readonly bool m_smartCardVisible;

        /// <summary>
        /// An entry string has the form "Key:Value,Key:Value". Only the first ':' of a pair splits
        /// the name from its value, and EncodeValue escapes both separators inside values.
        /// </summary>
        const char VALUE_NAME_SEPARATOR = ':';
        const char VALUES_SEPARATOR = ',';
        const string VALUE_PROFILE_NAME = "PayloadDisplayName";	//do not localize
        const string VALUE_HOST			= "Host";				//do not localize
        const string VALUE_SSL			= "SSL";				//do not localize
        const string VALUE_TLS			= "TLS";				//do not localize
        const string VALUE_SSL_ACCEPT_ALL_CERTS = "AcceptAllCertificates";	//do not localize
        const string VALUE_CERT			= "ProvideCertificate";	//do not localize

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel m_tablePanel;
        private Panel m_listPanel;
        private ListView m_list;
        private Button m_moveDown;
        private Button m_moveUp;
        private Button m_add;
        private Button m_remove;
        private Button m_edit;
        private Label m_valueLabel;
        private TableLayoutPanel m_selectionPanel;
        private Label m_selectionLabel;
        private ComboBox m_selection;
        private Panel m_configurePanel;
        private Button m_configure;
        private Label m_nameLabel;
        private TextBox m_name;
        private Label m_hostLabel;
        private TextBox m_host;
        private CheckBox m_ssl;
        private CheckBox m_tls;
        private CheckBox m_sslAllCerts;
        private CheckBox m_cert;

        public PluginListToOnePanel(string valueLabel, PluginListItemDialog dialog, 
                                    bool smartcardAuthVisible = false) {
            InitializeComponent();
            // These must be read before HideShowSelectionPanel runs, because that method sets
            // Height from them.
            m_fullHeight = m_selectionPanel.Height + m_listPanel.Height;
            m_listOnlyHeight = m_listPanel.Height;
            HideShowSelectionPanel(false);
            m_valueLabel.Text = valueLabel;
            m_dialog = dialog;
            // The list width is split evenly between the dialog's columns. For example, a width of
            // 300 with three columns gives 100 each.
            int columnWidth = m_list.Width / dialog.Columns.Count();
            foreach (string col in dialog.Columns) {
                m_list.Columns.Add(col, columnWidth);
            }
            // Gives the dialog read access to the current list items through GetItems.
            dialog.GetListItems = GetItems;
            m_list.ListViewItemSorter = new ItemsSorter(this);

            m_configurePanel.Visible = true;
            m_tablePanel.Visible = false;
            m_smartCardVisible = smartcardAuthVisible;
        }

        private void HideShowSelectionPanel(bool show) {
            // Returns early when the visibility is unchanged, so Height is not reset on repeated
            // calls.
            if (show == m_selectionPanel.Visible) {
                return;
            }
            m_selectionPanel.Visible = show;
            Height = show ? m_fullHeight : m_listOnlyHeight;
        }

        public string SelectionLabel {
            // Returns null while the selection row is hidden, not the label's stale text.
            get => m_selectionPanel.Visible ? m_selectionLabel.Text : null;
            set {
                // A null or empty label hides the selection row.
                HideShowSelectionPanel(!string.IsNullOrEmpty(value));
                m_selectionLabel.Text = value;
            }
        }

        public Dictionary<string, string> SelectionValues {
            // Rebuilds a key-to-display map from the combo items. Item1 is the stored key and
            // Item2 is the shown text. While the row is hidden the getter gives null.
            get =>
            m_selectionPanel.Visible ?
                    m_selection.Items.OfType<Tuple<string, string>>().ToDictionary(i => i.Item1, i => i.Item2) : null;

            set {
                // A null or empty map hides the row. The items are still cleared, so old choices
                // never linger.
                HideShowSelectionPanel(value != null && value.Count > 0);
                m_selection.Items.Clear();
                if (value == null) {
                    return;
                }
                m_selection.DisplayMember = nameof(Tuple<string, string>.Item2);
                m_selection.Items.AddRange(value.Select(i => Tuple.Create(i.Key, i.Value)).ToArray());
                if (m_selection.Items.Count > 0) {
                    m_selection.SelectedIndex = 0;
                }
                // The widest display text is measured in the combo's font and added to its current
                // width. With no items, DefaultIfEmpty makes the increase 0.
                int maxWidth = m_selection.Items.OfType<Tuple<string, string>>().
                    Select(item => TextRenderer.MeasureText(item.Item2, m_selection.Font).Width).DefaultIfEmpty(0).Max();
                m_selection.Width += maxWidth;
            }
        }

        public bool CanMoveUpDown {
            get => m_moveUp.Visible;
            // One flag shows or hides both move buttons together.
            set => m_moveUp.Visible = m_moveDown.Visible = value;
        }

        /// <summary>
        /// Compares the Tag strings of two list items. When it is null, ItemsSorter treats every
        /// pair as equal.
        /// </summary>
        public Func<string, string, int> ItemSorter { get; set; }

        /// <summary>
        /// The read order must match ApplyData. The selection key comes first, but only while the
        /// selection row is visible, followed by entry strings until the context returns a
        /// non-string or null.
        /// </summary>
        internal override void LoadData(PolicyContext context) {
            int valueIndex = 0;
            if (m_selectionPanel.Visible) {
                string key = context.GetValue(valueIndex++) as string;
                Tuple<string, string> selection = m_selection.Items.Cast<Tuple<string, string>>()
                    .Where(i => i.Item1 == key).FirstOrDefault();
                if (selection != null) {
                    m_selection.SelectedItem = selection;
                }
            }
            while (true) {	//read all values for the policy panel
                var raw = context.GetValue(valueIndex++) as string;
                if (raw == null) {
                    break;
                }
                m_dialog.LoadData(raw);
                m_list.Items.Add(m_dialog.ListItem);
            }
            // Two or more entries can't fit the single form, so the list view is shown instead.
            // Add is disabled in that case.
            if (m_list.Items.Count > 1) {
                m_configurePanel.Visible = false;
                m_tablePanel.Visible = true;
                m_add.Enabled = false;
            } else {
                // Form mode swaps in a profile dialog tied to the name box. Configure_Click and
                // ApplyData rely on this dialog.
                m_dialog = new ExchangeSSToOneProfileDialog(m_name, m_smartCardVisible);
                m_dialog.LoadData(string.Empty);

                m_tablePanel.Visible = false;
                m_configurePanel.Visible = true;
                if (m_list.Items.Count > 0) {
                    // Only the first entry is read here. Missing keys leave a text box with null
                    // and a check box unchecked, and only the stored value "1" checks a box.
                    var values = DecodeValues((string)m_list.Items[0].Tag); //singleton is assumed
                    m_name.Text = values.Where(v => v.Key == VALUE_PROFILE_NAME).Select(v => v.Value).FirstOrDefault();
                    m_host.Text = values.Where(v => v.Key == VALUE_HOST).Select(v => v.Value).FirstOrDefault();
                    m_ssl.Checked = values.Where(v => v.Key == VALUE_SSL).Select(v => v.Value).FirstOrDefault() == "1";
                    m_tls.Checked = values.Where(v => v.Key == VALUE_TLS).Select(v => v.Value).FirstOrDefault() == "1";
                    m_sslAllCerts.Checked = values.Where(v => v.Key == VALUE_SSL_ACCEPT_ALL_CERTS).Select(v => v.Value).FirstOrDefault() == "1";
                    m_cert.Checked = values.Where(v => v.Key == VALUE_CERT).Select(v => v.Value).FirstOrDefault() == "1";
                }
            }
        }

        /// <summary>
        /// Splits on ',' into pairs, then splits each pair at its first ':' and decodes the value
        /// part. For example, "Host:a:1b,SSL:1" gives (Host, "a,b") and (SSL, "1"). A pair with no
        /// ':' gets an empty value. Null or empty input gives no pairs.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> DecodeValues(string raw) {
            if (string.IsNullOrEmpty(raw)) {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }
            return raw.Split(VALUES_SEPARATOR).Select(v => v.Split(new[] { VALUE_NAME_SEPARATOR }, 2))
                .Select(v => new { Id = v[0], Value = v.Length > 1 ? DecodeValue(v[1]) : string.Empty })
                .Select(v => new KeyValuePair<string, string>(v.Id, v.Value)).ToList();
        }

        /// <summary>
        /// Escapes ',' as ":1" and ':' as "::", so an encoded value never contains ',' and
        /// splitting on ',' keeps pairs apart. For example, "a,b:c" becomes "a:1b::c".
        /// </summary>
        private static string EncodeValue(string value) {
            var sb = new System.Text.StringBuilder();
            foreach (char c in value) {
                switch (c) {
                    case VALUES_SEPARATOR:
                        sb.Append(VALUE_NAME_SEPARATOR);
                        sb.Append('1');
                        break;
                    case VALUE_NAME_SEPARATOR:
                        sb.Append(VALUE_NAME_SEPARATOR);
                        sb.Append(VALUE_NAME_SEPARATOR);
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private static string DecodeValue(string value) {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < value.Length; i++) {
                // The prefix ++i consumes the character after a ':'. If that character is '1', a
                // ',' is produced. Otherwise the character itself is appended, so "::" turns back
                // into ":".
                if (value[i] == VALUE_NAME_SEPARATOR && value[++i] == '1') {
                    sb.Append(VALUES_SEPARATOR);
                    continue;
                }
                sb.Append(value[i]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// The field checks run only in form mode and only for enabled boxes. The name is trimmed
        /// before the empty check, but the host is not. context.Validate runs only if the base
        /// check passes.
        /// </summary>
        internal override bool ValidateData(PolicyContext context) {
            if (m_configurePanel.Visible) {
                if (m_name.Enabled && m_name.Text.Trim().Length == 0) {
                    m_name.Focus();
                    MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_NAME_EMPTY);
                    return false;
                }
                if (m_host.Enabled && m_host.Text.Length == 0) {
                    m_host.Focus();
                    MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_HOST_EMPTY);
                    return false;
                }
                if (m_host.Enabled && !PluginListItemDialog.IsValidExchangeServer(m_host.Text)) {
                    m_host.Focus();
                    MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_HOST_INVALID);
                    return false;
                }
            }
            return base.ValidateData(context) && context.Validate();
        }

        /// <summary>
        /// Writes either one merged entry built from the form, or every list entry unchanged. If a
        /// selection is shown, its key is written before the entries.
        /// </summary>
        internal override void ApplyData(PolicyContext context) {
            var values = new List<object>();
            // This query is deferred, so First() below also sees an item added to the list after
            // this line.
            var rawValues = from item in m_list.Items.OfType<ListViewItem>() select item.Tag;
            if (m_configurePanel.Visible) {
                var fullValues = new Dictionary<string, string>();
                // With an empty list, a starting entry is built from the profile dialog's default
                // key-value string. This ensures the merge below has a first item to decode.
                if (m_list.Items.Count == 0) {
                    m_dialog = new ExchangeSSToOneProfileDialog(m_name,m_smartCardVisible);
                    m_dialog.LoadData(string.Empty);
                    ListViewItem item = new ListViewItem();
                    item.Tag = m_dialog.getKeyValueString();
                    m_list.Items.Add(item);
                }

                // The existing pairs are copied first, so keys the form does not show keep their
                // stored values. If a key repeats, the later pair wins.
                foreach(KeyValuePair<string,string> rawValue in DecodeValues(rawValues.First().ToString()))
                {
                    fullValues[rawValue.Key] = rawValue.Value;
                }

                addValuesTextbox(fullValues, VALUE_PROFILE_NAME, m_name);
                addValuesTextbox(fullValues, VALUE_HOST, m_host);
                addValuesCheckbox(fullValues, VALUE_SSL, m_ssl);
                addValuesCheckbox(fullValues, VALUE_TLS, m_tls);
                addValuesCheckbox(fullValues, VALUE_SSL_ACCEPT_ALL_CERTS,m_sslAllCerts);
                addValuesCheckbox(fullValues, VALUE_CERT, m_cert);

                // fullValues always holds at least the six keys written just above, so Aggregate
                // without a seed always has an element to start from.
                var finalValue = fullValues.Select(c => c.Key + VALUE_NAME_SEPARATOR + EncodeValue(c.Value)).Aggregate((v1, v2) => v1 + VALUES_SEPARATOR + v2);
                values.Add(finalValue);
            } else { 
                values.AddRange(rawValues);
            }
            // The selection key is inserted at index 0, matching the position LoadData reads it
            // from.
            var selectedItem = m_selectionPanel.Visible ? (Tuple<string, string>) m_selection.SelectedItem : null;
            if (selectedItem != null) {
                values.Insert(0, selectedItem.Item1);
            }

            context.SetEnabled(values.ToArray());
        }

        /// <summary>
        /// A hidden text box stores an empty string rather than its text. A visible one stores its
        /// trimmed text.
        /// </summary>
        private void addValuesTextbox(Dictionary<string,string> configList, string key, TextBox control)
        {
            string value = string.Empty;
            if(control.Visible)
            {
                value = control.Text.Trim();
            }
            configList[key] = value;
        }

        private void addValuesCheckbox(Dictionary<string, string> configList, string key, CheckBox control)
        {
            string value = string.Empty;
            if (control.Visible)
            {
                // "1" and "0" are the values LoadData compares against to set check boxes. A
                // hidden box stores an empty string, which LoadData reads as unchecked.
                value = control.Checked? "1" : "0" ;
            }
            configList[key] = value;
        }

        private IEnumerable<ListViewItem> GetItems() => m_list.Items.OfType<ListViewItem>();

        /// <summary>
        /// The dialog is reset to empty data before it is shown. On OK its item is added and Add is
        /// disabled, so the button adds one entry at a time until Remove empties the list.
        /// </summary>
        private void Add_Click(object sender, EventArgs e) {
            m_dialog.LoadData(string.Empty);
            if (m_dialog.ShowDialog(this) == DialogResult.OK) {
                m_list.Items.Add(m_dialog.ListItem);
                OnChanged(sender, e);
                m_add.Enabled = false;
            }
        }

        /// <summary>
        /// Also wired to the list's ItemActivate event. Only the first selected item is loaded into
        /// the dialog, and only OK raises a change.
        /// </summary>
        private void Edit_Click(object sender, EventArgs e) {
            var item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null) {
                return;
            }
            m_dialog.LoadData(item);
            if (m_dialog.ShowDialog(this) == DialogResult.OK) {
                OnChanged(sender, e);
            }
        }

        private void Configure_Click(object sender, EventArgs e) {
            // A fresh profile dialog is created on each click. When the list is empty, Add_Click
            // shows that new dialog and adds the entry.
            m_dialog = new ExchangeSSToOneProfileDialog(m_name, m_smartCardVisible);
            if (m_list.Items.Count == 0) {
                Add_Click(sender, e);
                return;
            }

            var item = m_list.Items[0];
            m_dialog.LoadData(item);
            if (m_dialog.ShowDialog(this) == DialogResult.OK) {
                OnChanged(sender, e);
            }
        }


        /// <summary>
        /// Add is re-enabled only once the list has become empty.
        /// </summary>
        private void Remove_Click(object sender, EventArgs e) {
            var item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null) {
                return;
            }
            m_list.Items.Remove(item);
            OnChanged(sender, e);
            if (m_list.Items.Count > 0)
            {
                m_add.Enabled = false;
            }
            else
            {
                m_add.Enabled = true;
            }
        }

        /// <summary>
        /// The new index is clamped to the list bounds. For example, moving the top item up gives
        /// -1, which is clamped to 0, equals the old index, and so nothing moves.
        /// </summary>
        private static void MoveListViewItem(ListView list, Func<int, int> updateIndex) {
            var item = list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null) {
                return;
            }
            int oldIndex = item.Index;
            int newIndex = updateIndex(oldIndex);
            if (newIndex < 0) {
                newIndex = 0;
            }
            else if (newIndex >= list.Items.Count) {
                newIndex = list.Items.Count - 1;
            }
            if (oldIndex == newIndex) {
                return;
            }
            list.Items.Remove(item);
            list.Items.Insert(newIndex, item);
        }

        /// <summary>
        /// OnChanged is raised even when the clamp leaves the item in place.
        /// </summary>
        private void MoveUp_Click(object sender, EventArgs e) {
            MoveListViewItem(m_list, i => i - 1);
            OnChanged(sender, e);
        }

        private void MoveDown_Click(object sender, EventArgs e) {
            MoveListViewItem(m_list, i => i + 1);
            OnChanged(sender, e);
        }

        /// <summary>
        /// The move buttons are enabled only where a move is possible. Up needs an index above 0,
        /// and down needs an index below the last.
        /// </summary>
        private void List_SelectedIndexChanged(object sender, EventArgs e) {
            var item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            bool selected = item != null;
            m_edit.Enabled = m_remove.Enabled = selected;
            bool canMoveUp = selected && item.Index > 0;
            bool canMoveDown = selected && item.Index < m_list.Items.Count - 1;
            m_moveUp.Enabled = canMoveUp;
            m_moveDown.Enabled = canMoveDown;
        }

        private void ListEnabledChanged(object sender, EventArgs e)
        {
            // Drops the selection while the list is disabled, so no selected item remains on a
            // disabled list.
            if (!m_list.Enabled)
            {
                m_list.SelectedItems.Clear();
            }
        }

        private void Selection_SelectedIndexChanged(object sender, EventArgs e) {
            OnChanged(sender, e);
        }

  
        /// <summary>
        /// TLS and accept-all-certificates can be changed only while SSL is checked. The designer
        /// starts SSL checked.
        /// </summary>
        private void Ssl_CheckedChanged(object sender, EventArgs e) {
            m_sslAllCerts.Enabled = m_ssl.Checked;
            m_tls.Enabled = m_ssl.Checked;
            OnChanged(sender, e);
        }

        /// <summary>
        /// Shared change handler for the name and host text boxes and for the TLS, accept-all and
        /// certificate check boxes.
        /// </summary>
        private void onCheckedChanged(object sender, EventArgs e) {
            OnChanged(sender, e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes, positions and texts come from the resource file through ApplyResources. The event
        /// handlers for the buttons, list, combo and form fields are wired here.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PluginListToOnePanel));
            tableLayoutPanel1 = new TableLayoutPanel();
            m_tablePanel = new TableLayoutPanel();
            m_listPanel = new Panel();
            m_list = new ListView();
            m_moveDown = new Button();
            m_moveUp = new Button();
            m_add = new Button();
            m_remove = new Button();
            m_edit = new Button();
            m_valueLabel = new Label();
            m_selectionPanel = new TableLayoutPanel();
            m_selectionLabel = new Label();
            m_selection = new ComboBox();
            m_configurePanel = new Panel();
            m_cert = new CheckBox();
            m_nameLabel = new Label();
            m_name = new TextBox();
            m_hostLabel = new Label();
            m_host = new TextBox();
            m_ssl = new CheckBox();
            m_tls = new CheckBox();
            m_sslAllCerts = new CheckBox();
            m_configure = new Button();
            tableLayoutPanel1.SuspendLayout();
            m_tablePanel.SuspendLayout();
            m_listPanel.SuspendLayout();
            m_selectionPanel.SuspendLayout();
            m_configurePanel.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(m_tablePanel, 0, 0);
            tableLayoutPanel1.Controls.Add(m_configurePanel, 0, 1);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_tablePanel
            // 
            resources.ApplyResources(m_tablePanel, "m_tablePanel");
            m_tablePanel.Controls.Add(m_listPanel, 0, 1);
            m_tablePanel.Controls.Add(m_selectionPanel, 0, 0);
            m_tablePanel.Name = "m_tablePanel";
            // 
            // m_listPanel
            // 
            resources.ApplyResources(m_listPanel, "m_listPanel");
            m_listPanel.Controls.Add(m_list);
            m_listPanel.Controls.Add(m_moveDown);
            m_listPanel.Controls.Add(m_moveUp);
            m_listPanel.Controls.Add(m_add);
            m_listPanel.Controls.Add(m_remove);
            m_listPanel.Controls.Add(m_edit);
            m_listPanel.Controls.Add(m_valueLabel);
            m_listPanel.Name = "m_listPanel";
            // 
            // m_list
            // 
            resources.ApplyResources(m_list, "m_list");
            m_list.FullRowSelect = true;
            m_list.HideSelection = false;
            m_list.Name = "m_list";
            m_list.UseCompatibleStateImageBehavior = false;
            m_list.View = System.Windows.Forms.View.Details;
            m_list.ItemActivate += new EventHandler(Edit_Click);
            m_list.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);
            m_list.EnabledChanged += new EventHandler(ListEnabledChanged);
            // 
            // m_moveDown
            // 
            resources.ApplyResources(m_moveDown, "m_moveDown");
            m_moveDown.Name = "m_moveDown";
            m_moveDown.UseVisualStyleBackColor = true;
            m_moveDown.Click += new EventHandler(MoveDown_Click);
            // 
            // m_moveUp
            // 
            resources.ApplyResources(m_moveUp, "m_moveUp");
            m_moveUp.Name = "m_moveUp";
            m_moveUp.UseVisualStyleBackColor = true;
            m_moveUp.Click += new EventHandler(MoveUp_Click);
            // 
            // m_add
            // 
            resources.ApplyResources(m_add, "m_add");
            m_add.Name = "m_add";
            m_add.UseVisualStyleBackColor = true;
            m_add.Click += new EventHandler(Add_Click);
            // 
            // m_remove
            // 
            resources.ApplyResources(m_remove, "m_remove");
            m_remove.Name = "m_remove";
            m_remove.UseVisualStyleBackColor = true;
            m_remove.Click += new EventHandler(Remove_Click);
            // 
            // m_edit
            // 
            resources.ApplyResources(m_edit, "m_edit");
            m_edit.Name = "m_edit";
            m_edit.UseVisualStyleBackColor = true;
            m_edit.Click += new EventHandler(Edit_Click);
            // 
            // m_valueLabel
            // 
            resources.ApplyResources(m_valueLabel, "m_valueLabel");
            m_valueLabel.Name = "m_valueLabel";
            // 
            // m_selectionPanel
            // 
            resources.ApplyResources(m_selectionPanel, "m_selectionPanel");
            m_selectionPanel.Controls.Add(m_selectionLabel, 0, 0);
            m_selectionPanel.Controls.Add(m_selection, 1, 0);
            m_selectionPanel.Name = "m_selectionPanel";
            // 
            // m_selectionLabel
            // 
            resources.ApplyResources(m_selectionLabel, "m_selectionLabel");
            m_selectionLabel.Name = "m_selectionLabel";
            // 
            // m_selection
            // 
            m_selection.DropDownStyle = ComboBoxStyle.DropDownList;
            m_selection.FormattingEnabled = true;
            resources.ApplyResources(m_selection, "m_selection");
            m_selection.Name = "m_selection";
            m_selection.SelectedIndexChanged += new EventHandler(Selection_SelectedIndexChanged);
            // 
            // m_configurePanel
            // 
            resources.ApplyResources(m_configurePanel, "m_configurePanel");
            m_configurePanel.Controls.Add(m_cert);
            m_configurePanel.Controls.Add(m_nameLabel);
            m_configurePanel.Controls.Add(m_name);
            m_configurePanel.Controls.Add(m_hostLabel);
            m_configurePanel.Controls.Add(m_host);
            m_configurePanel.Controls.Add(m_ssl);
            m_configurePanel.Controls.Add(m_tls);
            m_configurePanel.Controls.Add(m_sslAllCerts);
            m_configurePanel.Controls.Add(m_configure);
            m_configurePanel.Name = "m_configurePanel";
            // 
            // m_cert
            // 
            resources.ApplyResources(m_cert, "m_cert");
            m_cert.Name = "m_cert";
            m_cert.UseVisualStyleBackColor = true;
            m_cert.CheckedChanged += new EventHandler(onCheckedChanged);
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(m_nameLabel, "m_nameLabel");
            m_nameLabel.Name = "m_nameLabel";
            // 
            // m_name
            // 
            resources.ApplyResources(m_name, "m_name");
            m_name.Name = "m_name";
            m_name.TextChanged += new EventHandler(onCheckedChanged);
            // 
            // m_hostLabel
            // 
            resources.ApplyResources(m_hostLabel, "m_hostLabel");
            m_hostLabel.Name = "m_hostLabel";
            // 
            // m_host
            // 
            resources.ApplyResources(m_host, "m_host");
            m_host.Name = "m_host";
            m_host.TextChanged += new EventHandler(onCheckedChanged);
            // 
            // m_ssl
            // 
            resources.ApplyResources(m_ssl, "m_ssl");
            m_ssl.Checked = true;
            m_ssl.CheckState = CheckState.Checked;
            m_ssl.Name = "m_ssl";
            m_ssl.UseVisualStyleBackColor = true;
            m_ssl.CheckedChanged += new EventHandler(Ssl_CheckedChanged);
            // 
            // m_tls
            // 
            resources.ApplyResources(m_tls, "m_tls");
            m_tls.Name = "m_tls";
            m_tls.UseVisualStyleBackColor = true;
            m_tls.CheckedChanged += new EventHandler(onCheckedChanged);
            // 
            // m_sslAllCerts
            // 
            resources.ApplyResources(m_sslAllCerts, "m_sslAllCerts");
            m_sslAllCerts.Name = "m_sslAllCerts";
            m_sslAllCerts.UseVisualStyleBackColor = true;
            m_sslAllCerts.CheckedChanged += new EventHandler(onCheckedChanged);
            // 
            // m_configure
            // 
            resources.ApplyResources(m_configure, "m_configure");
            m_configure.Name = "m_configure";
            m_configure.UseVisualStyleBackColor = true;
            m_configure.Click += new EventHandler(Configure_Click);
            // 
            // PluginListToOnePanel
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "PluginListToOnePanel";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            m_tablePanel.ResumeLayout(false);
            m_tablePanel.PerformLayout();
            m_listPanel.ResumeLayout(false);
            m_listPanel.PerformLayout();
            m_selectionPanel.ResumeLayout(false);
            m_selectionPanel.PerformLayout();
            m_configurePanel.ResumeLayout(false);
            m_configurePanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

        /// <summary>
        /// Bridges the ListView sorter interface to the panel's ItemSorter delegate. The delegate
        /// is looked up on every comparison, so it can be set after construction.
        /// </summary>
        private class ItemsSorter : IComparer {
            private readonly PluginListToOnePanel m_parent;
            public ItemsSorter(PluginListToOnePanel parent) { m_parent = parent; }
            public int Compare(object x, object y) {
                if (m_parent.ItemSorter == null) {
                    return 0;
                }
                var itemX = x as ListViewItem;
                var itemY = y as ListViewItem;
                var valueX = itemX == null ? null : itemX.Tag as string;
                var valueY = itemY == null ? null : itemY.Tag as string;
                // Equal tags, including two null or non-string tags, compare as 0. Otherwise an
                // item without a string tag sorts before one with a tag.
                if (valueX == valueY) {
                    return 0;
                }
                if (valueX == null) {
                    return -1;
                }
                if (valueY == null) {
                    return 1;
                }
                return m_parent.ItemSorter(valueX, valueY);
            }
        }
    }
}
