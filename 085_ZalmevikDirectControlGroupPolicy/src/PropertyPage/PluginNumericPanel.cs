/*
 * Holds one integer policy value in an up-down control bounded by the constructor's min and max,
 * and stores it through SetEnabled. LoadData reads index 0 and switches to the BackwardCompatible
 * bounds when the stored value is out of range, then clamps it through SetValue. Both value
 * changes and raw text edits raise Changed.
 */
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginNumericPanel : PluginEnablePanel
    {
        public PluginNumericPanel(string valueLabel, int min = 0, int max = 100, int defaultValue = 0)
        {
            this.InitializeComponent();
            m_valueLabel.Text = valueLabel;
            m_value.Minimum = min;
            m_value.Maximum = max;
            this.SetValue(defaultValue);
            // The control grows by the measured width of the max text.
            var maxWidth = System.Windows.Forms.TextRenderer.MeasureText(max.ToString(), m_value.Font).Width;
            m_value.Width += maxWidth;
            ((System.Windows.Forms.TextBox)m_value.Controls[1]).TextChanged += this.m_value_text_ValueChanged;
        }

        internal override void LoadData(PolicyContext context)
        {
            // A null value means nothing is stored, so the default stays.
            var value = (int?)context.GetValue(0);
            if (value.HasValue)
            {
                // E.g. range 0–100 and a stored 500 switch to the BackwardCompatible bounds, so
                // those must be set before LoadData.
                if (value.Value > m_value.Maximum || value.Value < m_value.Minimum)
                {
                    m_value.Minimum = BackwardCompatibleMinimum;
                    m_value.Maximum = BackwardCompatibleMaximum;
                }
                this.SetValue(value.Value);
            }
        }

        /// <summary>
        /// NumericUpDown.Value throws outside Minimum..Maximum, so the value is clamped first, e.g.
        /// 150 with range 0–100 becomes 100.
        /// </summary>
        private void SetValue(int value)
        {
            if (value <= m_value.Minimum)
            {
                m_value.Value = m_value.Minimum;
            }
            else if (value >= m_value.Maximum)
            {
                m_value.Value = m_value.Maximum;
            }
            else
            {
                m_value.Value = value;
            }
        }

        internal override void ApplyData(PolicyContext context)
        {
            context.SetEnabled((int)m_value.Value);
        }
        private void m_value_ValueChanged(object sender, System.EventArgs e)
        {
            OnChanged(sender, e);
        }
        private void m_value_text_ValueChanged(object sender, System.EventArgs e)
        {
            OnChanged(sender, e);
        }
        internal override bool ValidateData(PolicyContext context)
        {
            try
            {
                // Text is parsed because it holds typed input that may not yet be in Value; a
                // disabled control always passes.
                if (m_value.Enabled) { int.Parse(m_value.Text); }
                return true;
            }
            catch
            {
                MessageBox.ShowWarning(Resources.PLUGIN_NUMERIC_PANEL_ERROR_MESSAGE);
                return false;
            }
        }
        public int BackwardCompatibleMaximum { get; set; }
        public int BackwardCompatibleMinimum { get; set; }
        private void m_value_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Decimal separators are always blocked; the minus sign is blocked while the minimum
            // is not negative.
            if (e.KeyChar == ',' || e.KeyChar == '.') { e.Handled = true; }
            if (e.KeyChar == '-' && m_value.Minimum >= 0) { e.Handled = true; }
        }
    }
}
