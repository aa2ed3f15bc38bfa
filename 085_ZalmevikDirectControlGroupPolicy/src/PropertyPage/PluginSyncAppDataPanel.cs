/*
 * Edits sync rules for contacts, calendar and notifications through five drop-downs whose items
 * mean not set (0), allow (1) and disallow (2). Each rule is stored as one encoded string of three
 * key/value pairs: app name, sync property and allow flag. LoadData decodes the stored strings
 * with PluginListItemDialog.DecodeValues and sets the matching drop-down, and ApplyData does the
 * reverse with EncodeValues, writing one string for each drop-down not at index 0. The constants
 * at the end of the class are shared by both directions, so stored rules are only recognised while
 * their text stays the same.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginSyncAppDataPanel : PluginEnablePanel
    {
        public PluginSyncAppDataPanel()
        {
            InitializeComponent();
            // Set default selections.
            m_exportContacts.SelectedIndex = 0;
            // Every drop-down starts at not set, so a new panel writes no rules until a choice is
            // made.
            m_exportSPlanner.SelectedIndex = 0;
            m_importContacts.SelectedIndex = 0;
            m_importSPlanner.SelectedIndex = 0;
            m_notification.SelectedIndex = 0;
        }

        internal override void LoadData(PolicyContext context)
        {
            // Initialize controls
            m_exportContacts.SelectedIndex = 0;
            // Resetting first means a drop-down with no stored rule shows not set instead of a
            // value left over from an earlier load.
            m_exportSPlanner.SelectedIndex = 0;
            m_importContacts.SelectedIndex = 0;
            m_importSPlanner.SelectedIndex = 0;
            m_notification.SelectedIndex = 0;

            int index = 0;
            string item;
            // Reads values 0, 1, 2 and so on until one is null or not a string; an empty stored
            // list leaves all five drop-downs at not set.
            while ((item = context.GetValue(index++) as string) != null)
            {
                IEnumerable<KeyValuePair<string, string>> arg = PluginListItemDialog.DecodeValues(item);
                // Keys not tested below are ignored, a missing key stays empty, and when a key
                // repeats the last occurrence wins.
                string AppName = string.Empty, SyncProperty = string.Empty, Allow = string.Empty;
                foreach (KeyValuePair<string, string> kvp in arg)
                {
                    if (kvp.Key.Equals(APP_NAME_KEY))
                    {
                        AppName = kvp.Value;
                    }
                    else if (kvp.Key.Equals(SYNC_PROPERTY_KEY))
                    {
                        SyncProperty = kvp.Value;
                    }
                    else if (kvp.Key.Equals(ALLOW_KEY))
                    {
                        Allow = kvp.Value;
                    }
                }

                // Any Allow other than "1", including a missing one, selects disallow. When two
                // stored rules match the same drop-down, the later one wins, and a rule matching
                // no branch is skipped, so ApplyData does not write it again.
                if (CONTACTS_VALUE.Equals(AppName) && EXPORT_DATE_VALUE.Equals(SyncProperty))
                {
                    m_exportContacts.SelectedIndex = (ALLOW_VALUE.Equals(Allow)) ? 1 : 2;
                }
                else if (X_PLANNER_VALUE.Equals(AppName) && EXPORT_DATE_VALUE.Equals(SyncProperty))
                {
                    m_exportSPlanner.SelectedIndex = (ALLOW_VALUE.Equals(Allow)) ? 1 : 2;
                }
                else if (CONTACTS_VALUE.Equals(AppName) && IMPORT_DATE_VALUE.Equals(SyncProperty))
                {
                    m_importContacts.SelectedIndex = (ALLOW_VALUE.Equals(Allow)) ? 1 : 2;
                }
                else if (X_PLANNER_VALUE.Equals(AppName) && IMPORT_DATE_VALUE.Equals(SyncProperty))
                {
                    m_importSPlanner.SelectedIndex = (ALLOW_VALUE.Equals(Allow)) ? 1 : 2;
                }
                else if (NOTIFICATION_VALUE.Equals(AppName))
                {
                    // A notifications rule with any other sync property leaves that drop-down at
                    // not set.
                    if (SANITIZE_DATA_VALUE.Equals(SyncProperty)) // Sanitized option was saved
                    {
                        m_notification.SelectedIndex = (ALLOW_VALUE.Equals(Allow)) ? 1 : 2;
                    }
                }
            }
        }

        internal override void ApplyData(PolicyContext context)
        {
            List<object> subSettings = new List<object>();
            // One list is reused for all five rules and cleared before each rule after the first,
            // so every encoded entry is built from only its own three pairs.
            List<KeyValuePair<string, string>> arg = new List<KeyValuePair<string, string>>();

            if (m_exportContacts.SelectedIndex != 0)// not set
            {
                arg.Add(new KeyValuePair<string, string>(APP_NAME_KEY, CONTACTS_VALUE));
                arg.Add(new KeyValuePair<string, string>(SYNC_PROPERTY_KEY, EXPORT_DATE_VALUE));
                // Index 1 maps to "1" and index 2 to "0"; for example, export contacts set to
                // disallow is encoded from AppNames=Contacts, SyncProperty=knox-export-data,
                // Allow=0.
                var Allow = (m_exportContacts.SelectedIndex == 1) ? ALLOW_VALUE : DISALLOW_VALUE;
                arg.Add(new KeyValuePair<string, string>(ALLOW_KEY, Allow));
                subSettings.Add(PluginListItemDialog.EncodeValues(arg));
            }
            if (m_exportSPlanner.SelectedIndex != 0)// not set
            {
                arg.Clear();
                arg.Add(new KeyValuePair<string, string>(APP_NAME_KEY, X_PLANNER_VALUE));
                arg.Add(new KeyValuePair<string, string>(SYNC_PROPERTY_KEY, EXPORT_DATE_VALUE));
                var Allow = (m_exportSPlanner.SelectedIndex == 1) ? ALLOW_VALUE : DISALLOW_VALUE;
                arg.Add(new KeyValuePair<string, string>(ALLOW_KEY, Allow));
                subSettings.Add(PluginListItemDialog.EncodeValues(arg));
            }
            if (m_importContacts.SelectedIndex != 0)// not set
            {
                arg.Clear();
                arg.Add(new KeyValuePair<string, string>(APP_NAME_KEY, CONTACTS_VALUE));
                arg.Add(new KeyValuePair<string, string>(SYNC_PROPERTY_KEY, IMPORT_DATE_VALUE));
                var Allow = (m_importContacts.SelectedIndex == 1) ? ALLOW_VALUE : DISALLOW_VALUE;
                arg.Add(new KeyValuePair<string, string>(ALLOW_KEY, Allow));
                subSettings.Add(PluginListItemDialog.EncodeValues(arg));
            }
            if (m_importSPlanner.SelectedIndex != 0)// not set
            {
                arg.Clear();
                arg.Add(new KeyValuePair<string, string>(APP_NAME_KEY, X_PLANNER_VALUE));
                arg.Add(new KeyValuePair<string, string>(SYNC_PROPERTY_KEY, IMPORT_DATE_VALUE));
                var Allow = (m_importSPlanner.SelectedIndex == 1) ? ALLOW_VALUE : DISALLOW_VALUE;
                arg.Add(new KeyValuePair<string, string>(ALLOW_KEY, Allow));
                subSettings.Add(PluginListItemDialog.EncodeValues(arg));
            }
            if (m_notification.SelectedIndex != 0)// not set
            {
                arg.Clear();
                arg.Add(new KeyValuePair<string, string>(APP_NAME_KEY, NOTIFICATION_VALUE));
                arg.Add(new KeyValuePair<string, string>(SYNC_PROPERTY_KEY, SANITIZE_DATA_VALUE));
                var Allow = (m_notification.SelectedIndex == 1) ? ALLOW_VALUE : DISALLOW_VALUE;
                arg.Add(new KeyValuePair<string, string>(ALLOW_KEY, Allow));
                subSettings.Add(PluginListItemDialog.EncodeValues(arg));
            }

            // Entries follow a fixed order: export for Contacts, export for Calendar, import for
            // Contacts, import for Calendar, then notifications; with all five at not set an empty
            // array is passed.
            context.SetEnabled(subSettings.ToArray());
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }

        /// <summary>
        /// Matched on load with case-sensitive comparison, so changing any of these text values
        /// leaves rules stored with the old text unrecognised.
        /// </summary>
        private const string APP_NAME_KEY = "AppNames";
        private const string SYNC_PROPERTY_KEY = "SyncProperty";
        private const string ALLOW_KEY = "Allow";
        private const string ALLOW_VALUE = "1";
        private const string DISALLOW_VALUE = "0";
        private const string CONTACTS_VALUE = "Contacts";
        private const string X_PLANNER_VALUE = "Calendar";
        private const string NOTIFICATION_VALUE = "Notifications";
        private const string EXPORT_DATE_VALUE = "knox-export-data";
        private const string IMPORT_DATE_VALUE = "knox-import-data";
        private const string SANITIZE_DATA_VALUE = "knox-sanitize-data";
    }
}
