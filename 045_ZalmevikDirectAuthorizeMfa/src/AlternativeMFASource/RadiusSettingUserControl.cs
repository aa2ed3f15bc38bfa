/*
 * Lets a user view and edit RADIUS client settings, with two-way sync by name. The host pushes
 * values in through UpdateValue, which can lock a field. Each edit is reported out through
 * OnUIUpdate under the same names ("IP", "Port", "PreSharedSecret", "Enabled", "ReceiveTimeout").
 * Whether the Group Policy notice label is visible decides whether the Enabled checkbox may switch
 * the other inputs on and off.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public partial class RadiusSettingUserControl : UserControl
    {
        public delegate void UserControlUpdateFunc(string name, object value);
        /// <summary>
        /// Starts as an empty lambda so the handlers can raise it with no null check even when
        /// nobody has subscribed.
        /// </summary>
        private event UserControlUpdateFunc onUIUpdate = (name, value) => { };
        public event UserControlUpdateFunc OnUIUpdate
        {
            add
            {
                onUIUpdate += value;
            }
            remove
            {
                onUIUpdate -= value;
            }
        }

        public RadiusSettingUserControl()
        {
            InitializeComponent();
            // On validation the masked box parses its text as an IPAddress.
            m_radiusServer.ValidatingType = typeof(IPAddress);
        }

        /// <summary>
        /// Setting Text or Value here fires the matching change handler when the content changes,
        /// so pushed values are echoed back through OnUIUpdate. Port and ReceiveTimeout need a
        /// boxed int within the spinner's range (1–65535 and 0–3600), or the cast or the Value
        /// setter throws. PreSharedSecret ignores locked.
        /// </summary>
        public void UpdateValue(string name, object value, bool locked = false)
        {
            switch (name)
            {
                case "IP":
                    m_radiusServer.Text = value as string;
                    m_radiusServer.Enabled = !locked;
                    break;
                case "Port":
                    m_radiusServerPort.Value = (int)value;
                    m_radiusServerPort.Enabled = !locked;
                    break;
                case "PreSharedSecret":
                    m_presharedSecret.Text = value as string;
                    break;
                case "Enabled":
                    m_radiusEnabled.Checked = (bool)value;
                    // CheckedChanged does not fire when the state is unchanged, so the handler is
                    // called directly to bring the other inputs into line either way. This runs
                    // before the checkbox's own lock is applied.
                    checkBox1_CheckedChanged(this, null);
                    m_radiusEnabled.Enabled = !locked;
                    break;
                case "ReceiveTimeout":
                    m_recvTimeout.Value = (int)value;
                    m_recvTimeout.Enabled = !locked;
                    break;
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            onUIUpdate("Enabled", m_radiusEnabled.Checked);
            // While the notice is shown, the per-field locks from UpdateValue are kept instead of
            // following the checkbox.
            if (!groupPolicyNoticeLabel.Visible)
                m_recvTimeout.Enabled = m_radiusServer.Enabled = m_presharedSecret.Enabled = m_radiusServerPort.Enabled = m_radiusEnabled.Checked;
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            onUIUpdate("Port", (int)m_radiusServerPort.Value);
        }

        private void m_radiusServerPort_TextChanged(object sender, EventArgs e)
        {
            // A cleared spinner gets its current Value written back as text, so the field never
            // stays blank. For example, clearing 1812 puts "1812" back, and 1812 is reported.
            if (String.IsNullOrWhiteSpace(m_radiusServerPort.Text))
            {
                m_radiusServerPort.Text = m_radiusServerPort.Value.ToString();
            }
            onUIUpdate("Port", (int)m_radiusServerPort.Value);
        }

        private void presharedSecret_TextChanged(object sender, EventArgs e)
        {
            onUIUpdate("PreSharedSecret", m_presharedSecret.Text);
        }

        private void numericUpDown2_ValueChanged(object sender, EventArgs e)
        {
            onUIUpdate("ReceiveTimeout", (int)m_recvTimeout.Value);
        }

        private void m_recvTimeout_TextChanged(object sender, EventArgs e)
        {
            if (String.IsNullOrWhiteSpace(m_recvTimeout.Text))
            {
                m_recvTimeout.Text = m_recvTimeout.Value.ToString();
            }
            onUIUpdate("ReceiveTimeout", (int)m_recvTimeout.Value);
        }

        private void radiusServerIP_TextChanged(object sender, EventArgs e)
        {
            onUIUpdate("IP", m_radiusServer.Text);
        }

        public void RefreshGPEnabled()
        {
            // The notice shows when Enabled is locked, or when RADIUS is on and any other input is
            // disabled, so call this after UpdateValue has applied the locks.
            groupPolicyNoticeLabel.Visible = !m_radiusEnabled.Enabled || (m_radiusEnabled.Checked && !(m_presharedSecret.Enabled && m_radiusServerPort.Enabled && m_recvTimeout.Enabled && m_radiusServer.Enabled));
        }
    }
}
