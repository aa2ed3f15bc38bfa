/*
 * Defines a computer policy that whitelists System Preferences panes: an enable flag plus one
 * 1-or-0 value per pane, all under the OS X restriction key. The pane value names in
 * m_systemPreferencesItems and the labels split from a resource pair up by position. These pairs
 * feed both the PluginBooleanListPanel on the property page and the template from
 * WritePolicyTemplate. The nested Context writes pane values on enable and removes a separate
 * internet-account value on every state change. It still honours that value when reading the mail,
 * contacts and calendars pane, and GetEnabledValue summarises by counting panes set to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class SystemPreferencesWhiteList : PolicyBase
    {
        private const string ID = "{00DA88D6-6DE4-4931-9F71-4C694132F316}";
        /// <summary>
        /// Name of the policy's own flag; it is passed to the context and the template ahead of the
        /// pane names.
        /// </summary>
        private const string VALUE_NAME = "EnabledSystemPreferencesWhiteList";

        public override string Id
        {
            get { return ID; }
        }

        public override string[] Category
        {
            get { return new []{ Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS, Resources.POLICY_CATEGORY_RESTRICTIONS_PREFERENCES }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        public override System.Collections.IList GetPropertyPages()
        {
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.PluginPolicyPage(
                    Title,
                    SmallIcon,
                    GetContext, 
                    new PluginBooleanListPanel(m_systemPreferencesLabelItems),
                    this),
                new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.PluginExplainPage(
                    Resx.GetString(() => Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_EXPLAIN))
            };
        }

        /// <summary>
        /// Pane value names. Their order must match the labels resource, because SetEnabled,
        /// GetEnabledValue and WritePolicyTemplate all pair entries by index.
        /// </summary>
        static string[] m_systemPreferencesItems =
        {
            "systemPreferencesAllowAppStore",
            "systemPreferencesAllowBluetooth",
            "systemPreferencesAllowCDsAndDVDs",
            "systemPreferencesAllowZalmevik",
            "systemPreferencesAllowDateAndTime",
            "systemPreferencesAllowDesktopAndScreenSaver",
            "systemPreferencesAllowDisplays",
            "systemPreferencesAllowDock",
            "systemPreferencesAllowEnergySaver",
            "systemPreferencesAllowExtensions",
            "systemPreferencesAllowFibreChannel",
            "systemPreferencesAllowGeneral",
            "systemPreferencesAllowiCloud",
            "systemPreferencesAllowInk",
            "systemPreferencesAllowMailContactsAndCalendars",
            "systemPreferencesAllowKeyboard",
            "systemPreferencesAllowLanguageAndText",
            "systemPreferencesAllowMissionControl",
            "systemPreferencesAllowMobileMe",
            "systemPreferencesAllowMouse",
            "systemPreferencesAllowNetwork",
            "systemPreferencesAllowNotifications",
            "systemPreferencesAllowParentalControls",
            "systemPreferencesAllowPrintAndScan",
            "systemPreferencesAllowProfiles",
            "systemPreferencesAllowSecurityAndPrivacy",
            "systemPreferencesAllowSharing",
            "systemPreferencesAllowSoftwareUpdate",
            "systemPreferencesAllowSound",
            "systemPreferencesAllowSpeech",
            "systemPreferencesAllowSpotlight",
            "systemPreferencesAllowStartupDisk",
            "systemPreferencesAllowTimeMachine",
            "systemPreferencesAllowTrackpad",
            "systemPreferencesAllowUniversalAccess",
            "systemPreferencesAllowUsersAndGroups",
            "systemPreferencesAllowXsan",
        };
        /// <summary>
        /// Labels come from one resource string split on |, giving one label per pane in the same
        /// order as m_systemPreferencesItems.
        /// </summary>
        static string[] m_systemPreferencesLabelItems = Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_ITEMS.Split('|').ToArray();

        /// <summary>
        /// Separate value that the context deletes on each state change but still reads for the
        /// mail, contacts and calendars pane.
        /// </summary>
        private const string INTERNET_ACCOUNT_PREFERENCE = "systemPreferencesAllowInternetAccount";
        private const string CONTACT_CALENDAR_PREFERENCE = "systemPreferencesAllowMailContactsAndCalendars";
        private sealed class Context : EnablePolicyContext
        {
            public Context(RegistryKey regKey, string valueName, params string[] valueNames)
                : base(regKey, valueName, valueNames)
            {
            }

            /// <summary>
            /// Base SetEnabled gets no values, and each pane is then written here by position as 1
            /// or 0: values[0] goes to systemPreferencesAllowAppStore, values[1] to
            /// systemPreferencesAllowBluetooth, and so on. Each entry is cast to bool, so the panel
            /// must supply booleans in pane order.
            /// </summary>
            public override void SetEnabled(params object[] values)
            {
                base.SetEnabled();
                for(int i = 0; i < values.Length; i++)
                    RegistryKey.SetValue(m_systemPreferencesItems[i], (bool)values[i] ? 1 : 0);

                // clean internet account preference if it existed
                RegistryKey.DeleteValue(INTERNET_ACCOUNT_PREFERENCE);
            }

            /// <summary>
            /// Like SetEnabled and SetDisabled, this first applies the base state change and then
            /// drops the internet-account value.
            /// </summary>
            public override void SetNotConfigured()
            {
                base.SetNotConfigured();
                // clean internet account preferences if it existed
                RegistryKey.DeleteValue(INTERNET_ACCOUNT_PREFERENCE);
            }

            public override void SetDisabled()
            {
                base.SetDisabled();
                // clean internet account preferences if it existed
                RegistryKey.DeleteValue(INTERNET_ACCOUNT_PREFERENCE);
            }

            public override bool? GetValueAsBoolean(int index)
            {
                // if it's enabled, over-write it from internet account preference
                if (GetValueName(index) == CONTACT_CALENDAR_PREFERENCE)
                {
                    // Only an int equal to 1 counts. Any other type or number falls through to the
                    // pane's own value, so the internet-account value can turn this pane on but
                    // never off.
                    var value = RegistryKey.GetValue(INTERNET_ACCOUNT_PREFERENCE) as int?;
                    if (value.HasValue && value.Value == 1)
                    {
                        return true;
                    }
                }

                return base.GetValueAsBoolean(index);
            }
        }
        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // The pane names follow VALUE_NAME in the context's name list.
            return new Context(regKey, VALUE_NAME, m_systemPreferencesItems);
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // Pane i is read at context index i + 1, which skips index 0. Counts of 0 and 1 use
            // the singular format and higher counts use the plural; for example, three true panes
            // give POLICY_VALUE_LIST_ITEMS formatted with 3.
            int count = 0;
            for (int i = 0; i < m_systemPreferencesItems.Length; i++)
            {
                bool? v = context.GetValueAsBoolean(i + 1);
                if (v.HasValue && v == true)
                    count++;
            }
            if (count > 1)
                return string.Format(Resources.POLICY_VALUE_LIST_ITEMS, count);
            else
                return string.Format(Resources.POLICY_VALUE_LIST_ITEM, count);
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SYSTEM_PREFERENCES_WHITELIST; }
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // If the label count differs from the pane count, for example when the resource has a
            // different number of | separators, no template entry is written for this policy.
            if (m_systemPreferencesLabelItems.Length == m_systemPreferencesItems.Length)
            {
                var list = new List<KeyValuePair<string, string>>();
                for (int i = 0; i < m_systemPreferencesItems.Length; i++)
                {
                    list.Add(new KeyValuePair<string, string>(m_systemPreferencesItems[i], m_systemPreferencesLabelItems[i]));
                }
                // BatchAddPart runs the callback once per pair in array order, adding a boolean
                // part with the pane's label and value name.
                writer.AddPolicy(this.Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_EXPLAIN, VALUE_NAME).BatchAddPart(list, (value, partWriter) =>
                {
                    partWriter.AddBooleanPart(value.Value, value.Key, null);
                });
            }
        }
    }
}
