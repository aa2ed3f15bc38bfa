using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Group Policy Preferences Plugin Panel for a selection: a label and a drop-down list of the
    /// allowed values' display names. The stored value is the selected item's key. Keys kept only
    /// for backward compatibility are listed too when a policy still holds one.
    /// </summary>
    public partial class PluginSelectionPanel : PluginEnablePanel
    {
        private readonly Dictionary<string, string> m_allowedValues;
        private readonly Dictionary<string, string> m_backwardCompatibleValues;

        private FlowLayoutPanel m_panel;
        private Label m_label;
        private ComboBox m_value;

        public PluginSelectionPanel(string valueLabel, Dictionary<string, string> allowedValues, Dictionary<string, string> backwardCompatibleValues)
        {
            m_allowedValues = allowedValues;
            m_backwardCompatibleValues = backwardCompatibleValues;
            InitializeComponent();
            m_label.Text = valueLabel;
            foreach (var item in m_allowedValues)
            {
                m_value.Items.Add(item);
            }
            ResizeComboBox(m_value, 30, item => ((KeyValuePair<string, string>)item).Value);
        }

        private void InitializeComponent()
        {
            this.m_panel = new FlowLayoutPanel();
            this.m_label = new Label();
            this.m_value = new ComboBox();
            this.m_panel.SuspendLayout();
            this.SuspendLayout();

            this.m_panel.AutoSize = true;
            this.m_panel.FlowDirection = FlowDirection.TopDown;
            this.m_panel.WrapContents = false;
            this.m_panel.Dock = DockStyle.Fill;
            this.m_panel.Controls.Add(this.m_label);
            this.m_panel.Controls.Add(this.m_value);

            this.m_label.AutoSize = true;
            this.m_label.Margin = new Padding(3, 6, 3, 3);

            this.m_value.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_value.DisplayMember = "Value";
            this.m_value.ValueMember = "Key";
            this.m_value.SelectedIndexChanged += new EventHandler(this.m_value_SelectedIndexChanged);

            this.Controls.Add(this.m_panel);
            this.Name = "PluginSelectionPanel";
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal override void LoadData(PolicyContext context)
        {
            string value = context.GetValue() as string;
            if (value == null)
            {
                return;
            }

            if (!m_allowedValues.ContainsKey(value) && m_backwardCompatibleValues != null && m_backwardCompatibleValues.ContainsKey(value))
            {
                m_value.Items.Add(new KeyValuePair<string, string>(value, m_backwardCompatibleValues[value]));
            }

            foreach (KeyValuePair<string, string> item in m_value.Items)
            {
                if (item.Key == value)
                {
                    m_value.SelectedItem = item;
                    break;
                }
            }
        }

        internal override void ApplyData(PolicyContext context)
        {
            context.SetEnabled(((KeyValuePair<string, string>)m_value.SelectedItem).Key);
        }

        /// <summary>
        /// A value has to be selected before the policy can be enabled.
        /// </summary>
        internal override bool ValidateData(PolicyContext context)
        {
            if (m_value.SelectedItem == null)
            {
                m_value.Focus();
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Strings.Get("WarnValidValueFor", m_label.Text));
                return false;
            }
            return true;
        }

        private void m_value_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }
    }
}
