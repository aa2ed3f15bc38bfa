/*
 * Defines a computer-class list policy for notification entries kept in a blacklist and a
 * whitelist value, plus a mode value named ApplicationNotificationMode chosen from three
 * selections. Load and store pass the mode value name to PolicyHelper along with LISTS, while
 * clear passes only LISTS. The enabled check needs both base enablement and a string at the mode
 * value. The summary text maps that string through SELECTIONS and falls back to the Disabled text
 * for anything it does not know.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.ApplicationManagement
{
    /// <summary>
    /// Implement translating logic of ApplicationManagement\ApplicationNotificationList policy model
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AppNotification : ListPolicyBase
    {
        /// <summary>
        /// These initializers use constants declared further down; const values are fixed at
        /// compile time, so their textual order does not matter.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_ALLOW };

        private static readonly IList<string> SORT_DATA_KEYS = new[] { DATA_KEY_ALLOW };

        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(VALUE_NAME_DISABLE, DATA_KEY_VALUE, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_FALSE}),
            PolicyHelper.ListDef.Create(VALUE_NAME_ENABLE, DATA_KEY_VALUE, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_TRUE})
        };

        /// <summary>
        /// Keys are the strings stored at the mode value and values are their display text.
        /// SelectionValues and GetEnabledValue share this map, so a key added here is both offered
        /// and recognised.
        /// </summary>
        private static readonly Dictionary<string, string> SELECTIONS = new Dictionary<string, string>
        {
            { "2", Properties.Resources.POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_ALL },
            { "4", Properties.Resources.POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_TEXT_AND_SOUND },
            { "3", Properties.Resources.POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_TEXT }
        };

        /// <summary>
        /// Returned by ValueName, unlike the other list policies here, which return
        /// LISTS[0].ValueName.
        /// </summary>
        private const string VALUE_NAME = "ApplicationNotificationMode";
        private const string VALUE_NAME_DISABLE = "NotificationBlackList";
        private const string VALUE_NAME_ENABLE = "NotificationWhiteList";

        private const string DATA_KEY_ALLOW = "Allow";
        private const string DATA_KEY_VALUE = "Value";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// Passed to the dialog as the text for the Allow choice, with the allow text first.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { Properties.Resources.POLICY_APP_ALLOW, Properties.Resources.POLICY_APP_DISALLOW };

        #region Overrides

        public override string Id => "{99A7FFCF-E23E-44EB-81C7-B78BC6534C9C}";

        public override string[] Category => new []{ Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_APPLICATION };

        protected override string EmptyErrorMsg => Properties.Resources.POLICY_SAFE_APP_NOTIFICATION_CHECK_EMTPY;

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_NOTIFICATION_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_SAFE_APP_NOTIFICATION_PROPERTIES_TITLE;

        protected override string ValueLabel => Properties.Resources.POLICY_SAFE_APP_NOTIFICATION_VALUE_LABEL;

        protected override string ExplainText => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_NOTIFICATION_EXPLAIN);

        protected override string SelectionLabel => Properties.Resources.POLICY_SAFE_APP_NOTIFICATION_SELECTION_LABEL;

        protected override Dictionary<string, string> SelectionValues => SELECTIONS;

        protected override Func<string, string, int> ItemSorter => SortItems;

        private static int SortItems(string value1, string value2)
        {
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        public override string KeyName => KEY_NAME_SAFE_APPLICATION;

        protected override string SubKeyName => null;

        protected override string ValueName => VALUE_NAME;

        protected override PropertyPage.PluginListItemDialog GetItemDialog()
        {
            // Data keys Allow and Value match those in LISTS. Unlike AppLaunchable, wildcards are
            // permitted in entries.
            var dialog = new PropertyPage.ApplicationNameDialog
            {
                Title = Properties.Resources.POLICY_SAFE_APP_NOTIFICATION_DIALOG_TITLE,
                AllowKey = DATA_KEY_ALLOW,
                PackageKey = DATA_KEY_VALUE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                AllowWildcard = true
            };

            dialog.Initialize();
            return dialog;
        }

        protected override bool? CheckPolicyEnabled(RegistryKey regKey, RegistryKey rootKey)
        {
            // A null base result is passed through unchanged and a false one stays false; only a
            // true result reaches the mode check.
            var result = base.CheckPolicyEnabled(regKey, rootKey);
            if (!result.HasValue)
            {
                return null;
            }

            if (!result.Value)
            {
                return false;
            }

            // Enabled only when the mode value exists and holds a string. A missing value gives
            // null, and any other data type fails the type test; both yield false.
            return regKey.GetValue(ValueName) is string;
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // The value at index 0 of the context is treated as the stored mode.
            object enabled = context.GetValue(0);
            // A missing mode reads as Not Configured.
            if (enabled == null) return Properties.Resources.POLICY_SETTING_NOT_CONFIGURED;
            var enableStr = enabled as string;
            // Non-string data or an unknown key, for example "5", reads as Disabled rather than
            // throwing at the lookup below.
            if (null == enableStr || !SELECTIONS.ContainsKey(enableStr)) return Properties.Resources.POLICY_SETTING_DISABLED;
            return SELECTIONS[enableStr];
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Unlike the other list policies here, this passes the mode value name rather than
            // null.
            return PolicyHelper.LoadValues(rootKey, LISTS, ValueName);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Stores through the same LISTS table and mode value name as LoadValues.
            PolicyHelper.StoreValues(rootKey, LISTS, values, ValueName);
        }


        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Only LISTS is passed here, with no mode value name.
            PolicyHelper.ClearValues(rootKey, LISTS);
        }

        #endregion
    }
}
