/*
 * Binds one check box to the registry integer allowNetworkHomeSharePoint. LoadValues reads it once
 * per panel instance, StoreValues writes 1 or 0, and ClearValues deletes it. Each toggle of the
 * box raises the panel's change notification.
 */
using System;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Resources = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX
{
    public partial class LoginSettingPanel : PluginCustomPanel
    {
        private const string KEY_NAME = "allowNetworkHomeSharePoint";
        /// <summary>
        /// Set after the first load, so later LoadValues calls keep the user's unsaved toggles
        /// instead of rereading the registry.
        /// </summary>
        private bool m_hasLoad = false;

        public LoginSettingPanel()
        {
            InitializeComponent();
        }

        public override void LoadValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            if (m_hasLoad)
                return;
            // A missing value falls back to 0, which unchecks the box; any nonzero value, such as
            // 5, checks it.
            int allowNetworkHomeSharePoint = (int)regKey.GetValue(KEY_NAME, 0);
            if (allowNetworkHomeSharePoint != 0)
            {
                m_homeSharePoint.Checked = true;
            }
            else
            {
                m_homeSharePoint.Checked = false;
            }
            m_hasLoad = true;
        }

        public override void StoreValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            var value = m_homeSharePoint.Checked ? 1 : 0;
            regKey.SetValue(KEY_NAME, value);
        }

        public override void ClearValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            // Deletes the value instead of writing 0, so a cleared policy leaves no entry behind.
            regKey.DeleteValue(KEY_NAME, false);
        }

        private void m_homeSharePoint_CheckedChanged(object sender, EventArgs e)
        {
            // Forwards every toggle so the hosting page learns the panel has changed.
            base.OnChanged(sender, e);
        }
    }
}
