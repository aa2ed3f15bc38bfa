/*
 * Defines a computer-class list policy of strings, tied to the key KEY_NAME_KNOX_PASSCODE with
 * "forbidden" as both sub key and value name. The item dialog builds each entry with a "data"
 * field of up to 16 characters. StoreValues writes each entry whose field is non-empty into its
 * own registry value, LoadValues reads those values back in index order, and ClearValues deletes
 * them. StoreValues never removes earlier values itself, so stale entries go only through
 * ClearValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;


namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdForbiddenStrings : ListPolicyBase
    {
        /// <summary>
        /// Every item value name starts with this prefix plus an underscore, which is how
        /// LoadValues and ClearValues tell item values apart from other values in the key.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "Setting";
        const int MAX_LENGTH = 16;
        public override string Id
        {
            get { return "{D3DF0902-98FB-4FAE-A974-EED19E36EF90}"; }
        }

        public override string[] Category
        {
            get
            {
                return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE,
                                        Resources.POLICY_CATEGORY_ADVANCED_PASSCODE};
            }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_KNOX_PASSWD_FORBIDDEN_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_PASSWD_FORBIDDEN_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_FORBIDDEN_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }

        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_LABEL; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_FORBIDDEN_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_FORBIDDEN; } }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string SubKeyName
        {
            get { return "forbidden"; }
        }

        protected override string ValueName
        {
            get
            {
                // Well, known value name
                return "forbidden";
            }
        }

        /// <summary>
        /// The dialog is built on the key "data", the same key StoreValues reads back through
        /// GetKeyValue, so the two names must change together.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            return new TextDialog("data")
            {
                Title = Resources.POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_TITLE,
                FieldName = Resources.POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_FIELD,
                MaximumLength = MAX_LENGTH
            };
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Keeps names starting with "Setting_" using a case-sensitive match and sorts them
            // with ListPolicyBase.GetIndex. A value that is not a string becomes null through the
            // as cast and is dropped.
            return from n in regKey.GetValueNames().Where(n => n.StartsWith(PasswdForbiddenStrings.ITEM_VALUE_NAME_PREFIX + "_")).OrderBy(ListPolicyBase.GetIndex)
                   select regKey.GetValue(n) as string into v
                   where v != null
                   select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Pairs each entry with its "data" field, defaulting to an empty string, and drops
            // entries whose field is null or empty, so an entry without text is never written.
            var checkedValues = from v in values
                                let data = PluginListItemDialog.GetKeyValue(v, "data", "")
                                select new { data, v }
                                   into temp
                                   where !string.IsNullOrEmpty(temp.data)
                                   select temp;
            // Numbering restarts at 1 on every call and advances only for kept entries, so indexes
            // run 1, 2, 3 with no gaps even when entries were dropped.
            int i = 1;
            foreach (var value in checkedValues)
            {
                // For a second kept entry e the name is "Setting_2_" followed by the whole of e,
                // and the data written is e as well.
                var valueName = PasswdForbiddenStrings.ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + value.v;
                regKey.SetValue(valueName, value.v);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            //delete old value
            string prefix = PasswdForbiddenStrings.ITEM_VALUE_NAME_PREFIX + "_";
            // Matches the prefix ignoring case, so a name such as "setting_1_x" is removed here,
            // though the case-sensitive filter in LoadValues would not read it.
            var valueNames = from n in regKey.GetValueNames()
                             where n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                             select n;
            foreach (var name in valueNames)
            {
                regKey.DeleteValue(name, false);
            }
        }
    }
}
