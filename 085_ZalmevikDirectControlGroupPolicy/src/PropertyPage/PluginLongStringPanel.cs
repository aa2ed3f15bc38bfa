/*
 * Edits a single free-text policy value under a label supplied by the caller: LoadData fills the
 * box from value 0, ApplyData writes the box's text back, and ValidateData rejects blank text only
 * when an empty-value message has been set.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginLongStringPanel : PluginEnablePanel
    {
        private string m_errMsgEmpty = string.Empty;

        public PluginLongStringPanel(string valueLabel)
        {
            InitializeComponent();
            m_label.Text = valueLabel;
        }

        public string ErrMsgEmpty
        {
            set { m_errMsgEmpty = value; }
        }
        internal override void LoadData(PolicyContext context)
        {
            string value = context.GetValueAsString(0);
            // A null value leaves whatever text the box already holds.
            if (value != null)
            {
                m_value.Text = value;
            }
        }

        internal override bool ValidateData(PolicyContext context)
        {
            // With no message set the check is skipped, so blank text is accepted; Trim makes
            // whitespace-only text count as blank.
            if (!string.IsNullOrEmpty(m_errMsgEmpty) &&
                m_value.Enabled && m_value.Text.Trim().Length == 0)
            {
                m_value.Focus();
                MessageBox.ShowError(m_errMsgEmpty);
                return false;
            }
            return true;
        }

        internal override void ApplyData(PolicyContext context)
        {
            context.SetEnabled(m_value.Text);
        }

        private void m_value_TextChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }
    }
}
