/*
 * Keeps a list of strings, entered through PackageRevocationCheckDialog, as numbered values in the
 * AppRevocationCheck sub key under KEY_NAME_KNOX_CERTIFICATE. ListPolicyBase drives the page and
 * calls the three storage hooks here. StoreValues writes AppRevocationCheck_1, _2 and so on in
 * list order. LoadValues reads them back ordered by GetIndex, and ClearValues deletes every value
 * starting with the prefix.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.DeviceSettings
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AppRevocationCheck : ListPolicyBase
    {
        /// <summary>
        /// Used as sub key, base value name and the prefix ClearValues matches; item names add an
        /// underscore and a number.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "AppRevocationCheck";

        public override string Id
        {
            get { return "{5F0BB539-7276-4DF6-B7F9-63EAD748B4DC}"; }
        }

        public override string[] Category
        {
            get { return new [] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_DEVICE }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_APP_REVOCATION_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_APP_REVOCATION_CHECK_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_APP_REVOCATION_CHECK_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_APP_REVOCATION_CHECK_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_APP_REVOCATION_CHECK_EXPLAIN);
            }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_CERTIFICATE; }
        }

        protected override string SubKeyName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override string ValueName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        /// <summary>
        /// Each call builds a new dialog; the policy keeps no reference to it.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            return new PackageRevocationCheckDialog();
        }

        protected override IEnumerable<string> LoadValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            // Only names with the underscore form are read, so a value named just
            // AppRevocationCheck is skipped; order comes from GetIndex, not from the order the
            // registry lists names. Non-string data becomes null through the as-cast and is
            // filtered out. This match is case-sensitive, unlike the one in ClearValues.
            return regKey.GetValueNames().Where(n => n.StartsWith("AppRevocationCheck_")).OrderBy(GetIndex).Select(
                n => regKey.GetValue(n) as string).Where(v => v != null);
            
        }

        protected override void StoreValues(API.RegistryKey regKey, API.RegistryKey rootKey, IEnumerable<string> values)
        {
            // Numbering starts at 1 in enumeration order, e.g. three items become
            // AppRevocationCheck_1, _2 and _3. Nothing is deleted here, so after a longer earlier
            // list the higher numbers remain unless ClearValues ran first.
            var index = 1;
            foreach (var value in values)
            {
                var name = "AppRevocationCheck_" + index++;
                regKey.SetValue(name, value);
            }
        }

        protected override void ClearValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            var prefix = ITEM_VALUE_NAME_PREFIX;
            // The prefix has no underscore and case is ignored, so both the numbered items and a
            // bare AppRevocationCheck value are removed.
            foreach (var name in regKey.GetValueNames().Where(
                    n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(name, false);
            }
        }
    }
}
