/*
 * Declares two computer-scope list policies that hold email addresses for container mail, one for
 * the HTML format setting and one for forwarding. Each edits items through a TextDialog keyed
 * "Email" and checked with Validator.IsValidEmailAddress, then keeps the list in the registry as
 * numbered values named prefix_1, prefix_2 and so on. LoadValues reads every value whose name
 * starts with the prefix, and ClearValues deletes those values. StoreValues writes the current
 * list without deleting anything, so stale entries from a longer earlier list remain unless
 * ClearValues has run on the same key first. The two classes are identical apart from their names,
 * resources and Id.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Email
{
    [PolicyPlugin(PolicyClass.Computer)]
    class EmailUseHtmlFormat : ListPolicyBase
    {
        /// <summary>
        /// LoadValues, StoreValues and ClearValues all use this prefix. If they disagree, stored
        /// items will not be found or removed.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "EmailUseHtmlFormat";
        const string VALUE_NAME_ENABLED = "EmailUseHtmlFormat";
        /// <summary>
        /// This is the dialog's field key. StoreValues extracts the address with the same key, so
        /// the two must match.
        /// </summary>
        const string VALUE_KEY = "Email";

        public const string REG_SUB_KEY = "EmailUseHtmlFormat";

        public override string Id => "{73F6EFC2-4506-4354-9D8C-66018CC0D58C}";
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_EMAIL
            };

        protected override string EmptyErrorMsg => Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_CHECK_EMPTY;

        public override string Title => Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_TITLE;

        public override string PropertiesTitle => Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        public override string KeyName => KEY_NAME_KNOX_EMAIL;
        protected override string SubKeyName => REG_SUB_KEY;
        protected override string ValueLabel => Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_LABEL;

        protected override string ExplainText => Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_EXPLAIN;
        protected override string ValueName => REG_SUB_KEY;

        protected override PluginListItemDialog GetItemDialog()
        {
            // The dialog reports duplicate, empty and malformed addresses with separate messages,
            // and its third constructor argument is left null.
            return new TextDialog(VALUE_KEY,
                Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_LIST_HEADER, null)
            {
                Title = Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_TITLE,
                FieldName = Resources.POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_FIELD,
                ErrMsgDuplicate = Resources.POLICY_EMAIL_VALIDATE_EMAIL_DUPLICATE,
                ErrMsgEmpty = Resources.POLICY_EMAIL_VALIDATE_EMAIL_EMPTY,
                ErrMsgValidator = Resources.POLICY_EMAIL_VALIDATE_EMAIL_INVALID,
                FieldValidator = Validator.IsValidEmailAddress
            };
        }

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_EMAIL_USE_HTML_FORMAT;


        /// <summary>
        /// Matches value names case-insensitively, so a value named exactly EmailUseHtmlFormat also
        /// passes the StartsWith test. It orders the matches by GetIndex and drops any value that
        /// is not a string, so a number stored under a matching name is skipped.
        /// </summary>
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => GetIndex(n)).Select(n => regKey.GetValue(n) as string).Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // An item is kept only if its "Email" field, read by GetKeyValue with "" as the
            // default, is non-empty. Item1 serves only as that filter; the whole original item
            // string in Item2 is what gets written.
            var written = values.Select(v => new
                    { Content = PluginListItemDialog.GetKeyValue(v, VALUE_KEY, ""), Origin = v })
                .Where(v => !string.IsNullOrEmpty(v.Content)).Select(v => Tuple.Create(v.Content, v.Origin));
            // Numbering starts at 1 and counts only the items that are written. For example, items
            // a, b (with an empty email) and c become EmailUseHtmlFormat_1 = a and
            // EmailUseHtmlFormat_2 = c.
            int i = 1;
            foreach (var item in written)
            {
                string itemKey = ITEM_VALUE_NAME_PREFIX + "_" + i++;
                regKey.SetValue(itemKey, item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Deletes every value whose name starts with the prefix in any letter case, including
            // one named exactly the prefix. Passing false means a value that has already gone
            // raises no error.
            foreach (var n in regKey.GetValueNames())
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                    regKey.DeleteValue(n, false);
        }
    }

    /// <summary>
    /// Forwarding-address counterpart of EmailUseHtmlFormat, identical except for the
    /// EmailForwarding prefix and names, its resource strings and its Id.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class EmailForwarding : ListPolicyBase
    {
        const string ITEM_VALUE_NAME_PREFIX = "EmailForwarding";
        const string VALUE_NAME_ENABLED = "EmailForwarding";
        const string VALUE_KEY = "Email";

        public const string REG_SUB_KEY = "EmailForwarding";

        public override string Id => "{15D4D152-0577-4C27-BED7-2B8108D5F5B2}";
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_EMAIL
            };

        protected override string EmptyErrorMsg => Resources.POLICY_KNOX_EMAIL_FORWARDING_CHECK_EMPTY;

        public override string Title => Resources.POLICY_KNOX_EMAIL_FORWARDING_TITLE;

        public override string PropertiesTitle => Resources.POLICY_KNOX_EMAIL_FORWARDING_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        public override string KeyName => KEY_NAME_KNOX_EMAIL;
        protected override string SubKeyName => REG_SUB_KEY;
        protected override string ValueLabel => Resources.POLICY_KNOX_EMAIL_FORWARDING_VALUE_LABEL;

        protected override string ExplainText => Resources.POLICY_KNOX_EMAIL_FORWARDING_EXPLAIN;
        protected override string ValueName => REG_SUB_KEY;

        protected override PluginListItemDialog GetItemDialog()
        {
            return new TextDialog(VALUE_KEY,
                Resources.POLICY_KNOX_EMAIL_FORWARDING_LIST_HEADER, null)
            {
                Title = Resources.POLICY_KNOX_EMAIL_FORWARDING_VALUE_TITLE,
                FieldName = Resources.POLICY_KNOX_EMAIL_FORWARDING_VALUE_FIELD,
                ErrMsgDuplicate = Resources.POLICY_EMAIL_VALIDATE_EMAIL_DUPLICATE,
                ErrMsgEmpty = Resources.POLICY_EMAIL_VALIDATE_EMAIL_EMPTY,
                ErrMsgValidator = Resources.POLICY_EMAIL_VALIDATE_EMAIL_INVALID,
                FieldValidator = Validator.IsValidEmailAddress
            };
        }

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_EMAIL_FORWARDING;


        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => GetIndex(n)).Select(n => regKey.GetValue(n) as string).Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Uses the same filter as above: items whose "Email" field is empty are skipped, and
            // the rest are written whole, numbered from EmailForwarding_1 with no gaps.
            var written = values.Select(v => new
                    { Content = PluginListItemDialog.GetKeyValue(v, VALUE_KEY, ""), Origin = v })
                .Where(v => !string.IsNullOrEmpty(v.Content)).Select(v => Tuple.Create(v.Content, v.Origin));
            int i = 1;
            foreach (var item in written)
            {
                string itemKey = ITEM_VALUE_NAME_PREFIX + "_" + i++;
                regKey.SetValue(itemKey, item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            foreach (var n in regKey.GetValueNames())
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                    regKey.DeleteValue(n, false);
        }
    }
}
