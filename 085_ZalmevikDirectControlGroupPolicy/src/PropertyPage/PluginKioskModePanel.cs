/*
 * Edits a kiosk-mode policy with three modes: default, MDM or a custom package. LoadData maps
 * stored values 1 to 4 onto the radio buttons, package box, auto-update checkbox and time picker,
 * and ApplyData writes back only the values the chosen mode uses, leaving the rest null. The
 * change handlers enable or disable the dependent controls to match the selection, and
 * ValidateData relies on that enabled state.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginKioskModePanel : PluginEnablePanel
    {
        public const string KIOSK_DEFAULT = "Default";
        public const string KIOSK_MDM = "MDM";
        public const string KIOSK_CUSTOM = "Custom";
        private static readonly DateTime TIME_BASE = new DateTime(2010, 1, 1, 0, 0, 0);
        /// <summary>
        /// Default auto-update time in minutes after midnight, shown as 02:00 against the midnight
        /// base.
        /// </summary>
        private const int DEFAULT_TIME = 120;
        
        public PluginKioskModePanel()
        {
            InitializeComponent();
            string csPattern =
                 CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            m_autoUpdateTime.Format = DateTimePickerFormat.Custom;
            m_autoUpdateTime.CustomFormat = csPattern;
            m_autoUpdateTime.Value = TIME_BASE.AddMinutes(DEFAULT_TIME);
        }
        internal override bool ValidateData(PolicyContext context)
        {
            // Checking Enabled means a package name is ignored once the box is disabled; blank or
            // whitespace-only text is reported before the format check.
            if (m_custom.Checked && m_packageName.Enabled &&
                string.IsNullOrWhiteSpace(m_packageName.Text))
            {
                MessageBox.ShowError(Properties.Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PACKAGE_NAME_EMPTY);
                return false;
            }
            else if (m_custom.Checked && m_packageName.Enabled &&
                !PluginListItemDialog.IsValidPackageName(m_packageName.Text))
            {
                MessageBox.ShowError(Properties.Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PACKAGE_NAME_INVALID);
                return false;
            }
            return true;
        }
        internal override void LoadData(PolicyContext context)
        {
            // Missing values fall back to an empty mode and name, false and 120; a mode that
            // matches none of the constants, compared case-sensitively, leaves the radio selection
            // as it was.
            string mode = context.GetValueAsString(1) ?? "";
            string packageName = context.GetValueAsString(2) ?? "";
            bool bAutoUpdate = context.GetValueAsBoolean(3) ?? false;
            int autoUpdateTime = context.GetValueAsInt32(4) ?? DEFAULT_TIME;
            if (mode.Equals(KIOSK_DEFAULT))
            {
                m_default.Checked = true;
            }
            else if (mode.Equals(KIOSK_MDM))
            {
                m_zalmevik.Checked = true;
            }
            else if (mode.Equals(KIOSK_CUSTOM))
            {
                m_custom.Checked = true;
            }
            m_packageName.Text = packageName;
            // The stored boolean is the inverse of the checkbox, and ApplyData inverts it again,
            // so a round trip keeps the stored value.
            m_enableAutoUpdate.Checked = !bAutoUpdate;
            // Turns minutes after midnight into a time: 90 shows as 01:30, while 1500 spills into
            // the next day and shows as 01:00, which ApplyData later reads back as 60.
            m_autoUpdateTime.Value = TIME_BASE.AddMinutes(autoUpdateTime);
        }

        internal override void ApplyData(PolicyContext context)
        {
            string mode;
            string packageName = null;
            bool? bAutoUpdate = null;
            int? autoUpdateTime = null;
            if (m_zalmevik.Checked)
            {
                mode = KIOSK_MDM;
                // Auto-update is stored only in MDM mode, and the time only while the checkbox is
                // checked: 02:15 gives 2*60 + 15 = 135.
                bAutoUpdate = ! m_enableAutoUpdate.Checked;
                if (m_enableAutoUpdate.Checked) {
                    DateTime end = m_autoUpdateTime.Value;
                    autoUpdateTime = end.Hour*60 + end.Minute;
                }
            }
            else if (m_custom.Checked)
            {
                mode = KIOSK_CUSTOM;
                packageName = m_packageName.Text;
            }
            else
            {
                mode = KIOSK_DEFAULT;
            }
            context.SetEnabled(true, mode, packageName, bAutoUpdate, autoUpdateTime);
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            // Handles CheckedChanged from all three radios, so it also runs for the button being
            // unchecked; the time picker is enabled only when MDM and the checkbox are both
            // checked.
            m_packageLabel.Enabled = m_packageName.Enabled = m_custom.Checked;
            m_enableAutoUpdate.Enabled = m_zalmevik.Checked;
            m_autoUpdateTime.Enabled = m_enableAutoUpdate.Checked && m_zalmevik.Checked;
            OnChanged(sender, e);
        }
        private void m_packageName_TextChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }

        private void m_disableAutoUpdate_CheckedChanged(object sender, EventArgs e)
        {
            m_autoUpdateTime.Enabled = m_enableAutoUpdate.Checked && m_zalmevik.Checked;
            OnChanged(sender, e);
        }

        private void m_autoUpdateTime_ValueChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }
    }
}
