/*
 * Lets the user pick one of two YubiKey slots and whether touch is required, then programs the
 * chosen slot with a random ASCII password when moving forward. Each time the page becomes active
 * it queries the key and relabels both slots. The slot 1 radio handler enables only the touch
 * checkbox under the selected slot, and OnNext reads that state. A failed save cancels navigation.
 */
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAuthorize.Mfa.Properties;
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa.OfflineWizard
{
    public partial class YubiKeyPage : Zalmevik.Garratia.Windows.Wizard.WizardPage
    {
        public YubiKeyPage()
            : base()
        {
            InitializeComponent();       
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Checking slot 1 raises its CheckedChanged handler, which also disables the slot 2
            // touch checkbox.
            m_slot1Option.Checked = true;
        }

        protected override void OnPageActive(object sender, Wizard.WizardEventArgs e)
        {
            base.OnPageActive(sender, e);

            bool programmed = false, requireTouch = false;
            // Labels are reset on every activation, so a slot whose query returns false shows a
            // plain label rather than one left from an earlier visit.
            m_slot1Option.Text = "&Slot 1";
            m_slot2Option.Text = "&Slot 2";

            YubiKey key = new YubiKey();
            if (key.GetSlot1Info(out programmed, out requireTouch))
            {
                m_slot1Option.Text = programmed ? "&Slot 1 (already programmed)" : "&Slot 1 (empty)";
                m_checkBoxSlot1.Checked = requireTouch;
            }
            if (key.GetSlot2Info(out programmed, out requireTouch))
            {
                m_slot2Option.Text = programmed ? "Sl&ot 2 (already programmed)" : "Sl&ot 2 (empty)";
                m_checkBoxSlot2.Checked = requireTouch;
            }
        }

        public short GetSelectedYubiKeySlot()
        {
            // Slot 1 maps to 0 and slot 2 to 1.
            return (short)(m_slot1Option.Checked ? 0 : 1);
        }

        private void m_slot1Option_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                m_checkBoxSlot1.Enabled = radioButton.Checked;
                // Selecting slot 2 unchecks slot 1 and raises this same handler, so slot 2 needs
                // no handler of its own.
                m_checkBoxSlot2.Enabled = !m_checkBoxSlot1.Enabled;
            }
        }

        public override void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            // generate a random password as the key
            string userPassword = CloudConfig.GenRandomUserPassword();
            byte[] key = System.Text.Encoding.ASCII.GetBytes(userPassword);
            // Only the selected slot's checkbox is enabled, so this reads the touch setting of
            // that slot alone.
            bool requireTouch = (m_checkBoxSlot1.Enabled && m_checkBoxSlot1.Checked) ||
                Convert.ToBoolean(m_checkBoxSlot2.Enabled && m_checkBoxSlot2.Checked);

            try
            {
                CloudConfig.SaveYubiKeyInfo(this, GetSelectedYubiKeySlot(), requireTouch, null, key);
            }
            catch (Exception x)
            {
                // Errors carrying the YubiKey prefix are shown without it. Any other error shows a
                // generic resource message.
                string msg = x.Message.StartsWith(YubiKey.YubiKeyErrorPrefix) ? x.Message.Substring(YubiKey.YubiKeyErrorPrefix.Length) : Resources.ERROR_PASSCODE_VERIFY;
                Zalmevik.Garratia.Log.Error("Failed to save MFA offline YubiKey info: {0}", msg);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(msg);

                // Cancelling keeps the wizard on this page. base.OnNext still runs afterwards.
                e.Cancel = true;
            }

            base.OnNext(sender, e);
        }
    }
}
