/*
 * Edits a list of package names for the computer policy class. It builds on ListPolicyBase but
 * replaces how items are read from, written to and removed from the registry. Each item becomes
 * its own registry value whose name starts with Setting_ and a running number. The TextDialog from
 * GetItemDialog keeps the entered text under the field key data, and StoreValues reads that same
 * key back, so the two must change together.
 */
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AppWhitelist : ListPolicyBase
    {
        public override string Id => "{8978C77B-A40A-43C4-B968-C925F8AF5F89}";

        public override string[] Category
        {
            get
            {
                return new[] { 
                R.POLICY_CATEGORY_QUAVILOR_KNOX, 
                R.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                R.POLICY_CATEGORY_KNOX_APPMGMT 
            };
            }
        }

        /// <summary>
        /// This is the prefix for per-item value names. The written names add an underscore, a
        /// 1-based number, another underscore and the full item text.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "Setting";

        protected override string EmptyErrorMsg
        {
            get
            {
                return R.POLICY_KNOX_APP_WHITELIST_CHECK_EMPTY;
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => R.POLICY_KNOX_APP_WHITELIST_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_APP_WHITELIST_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return R.POLICY_KNOX_APP_WHITELIST_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => R.POLICY_KNOX_APP_WHITELIST_EXPLAIN); }
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_APP_WHITELIST;
            }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX; }
        }

        protected override string SubKeyName
        {
            get { return "appWhitelist"; }
        }

        protected override string ValueName
        {
            get { return "appWhitelist"; }
        }

        /// <summary>
        /// Each entry is checked with IsValidPackageName. No duplicate or empty-input messages are
        /// set on this dialog.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            return new TextDialog("data", R.POLICY_KNOX_APP_WHITELIS_COLUMN)
            {
                Title = R.POLICY_KNOX_APP_WHITELIST_VALUE_TITLE,
                FieldName = R.POLICY_KNOX_APP_WHITELIST_VALUE_FIELD,
                FieldValidator = PluginListItemDialog.IsValidPackageName,
                ErrMsgValidator = R.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID
            };
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Only string values are kept, in the order ListPolicyBase.GetIndex gives for their
            // names. A Setting_ value of any other type is dropped by the as-cast and the null
            // filter.
            return regKey.GetValueNames().Where(n => n.StartsWith("Setting_")) // don't use StartsWith(ITEM_VALUE_NAME_PREFIX) because this would also match "SettingsEnableFlags"
                         .OrderBy(ListPolicyBase.GetIndex)
                         .Select(n => (regKey.GetValue(n) as string))
                         .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Items whose data field comes back empty are skipped entirely. They get no registry
            // value and use up no number.
            var pairs = values.Select(v => new { n = PluginListItemDialog.GetKeyValue(v, "data", ""), v = v }).Where(v => !string.IsNullOrEmpty(v.n));

            int i = 1;
            foreach (var it in pairs)
            {
                // The counter rises only for kept items. For example, three items where the second
                // has an empty data field give Setting_1_ and Setting_2_ names. The whole item
                // string, not just its data field, is appended to the name and also stored as the
                // value.
                string subKeyName = ITEM_VALUE_NAME_PREFIX + "_" + i++ + "_" + it.v;
                regKey.SetValue(subKeyName, it.v);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // This matches the Setting_ prefix while ignoring case and removes each such value.
            // That way entries from an earlier, longer list do not remain beside newly numbered
            // ones.
            foreach (string valueName in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_", System.StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(valueName, false);
            }
        }
    }
}
