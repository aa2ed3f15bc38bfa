/*
 * Registers a computer policy that stores a list of mail profile strings under
 * Software\Policies\Zalmevik\iOSSettings\Mail, enabled through EnableMailSettings, and edits each
 * entry in a MailProfileDialog. Every entry is identified by its PayloadDisplayName field.
 * StoreValues numbers the named entries into values called Settings_<n>_<name>, LoadValues gathers
 * Settings-prefixed values back in GetIndex order, and ClearValues removes them. Because
 * StoreValues never deletes anything, stale entries disappear only if ClearValues runs first.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSXAndiOS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using API;
    using Zalmevik.DirectControl.Util;
    using RegistryKey = API.RegistryKey;
    using Properties;
    using PropertyPage;

    [PolicyPlugin(PolicyClass.Computer)]
    internal class MailSettings : ListPolicyBase
    {
        /// <summary>
        /// Compared ordinally and without regard to case in all three list methods. SETTINGS_9_x
        /// would therefore also load and be cleared.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX  = "Settings";
        public override string Id
        {
            get { return "{8E5F7BBD-C6C2-4389-8304-B37F64854DDA}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_IOS }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_MAIL_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_MAIL_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_MAIL_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return MailSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return MailSettings_32x32; }
        }

        public override string KeyName
        {
            get { return @"Software\Policies\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return @"iOSSettings\Mail"; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_MAIL_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_MAIL_EXPLAIN);
            }
        }

        protected override string ValueName
        {
            get
            {
                return "EnableMailSettings";
            }
        }

        /// <summary>
        /// Entry field whose text goes into the value name. An entry with an empty or missing
        /// display name is not saved.
        /// </summary>
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";

        protected override PluginListItemDialog GetItemDialog()
        {
            return new MailProfileDialog();
        }

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_MAIL_SETTINGS;

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Name filtering and ordering happen before any value is read. The GetValue calls are
            // deferred until enumeration, and values that are not strings, or whose
            // PayloadDisplayName lookup gives null, are left out.
            return from v in from n in regKey.GetValueNames()
                                 where n.StartsWith(ITEM_VALUE_NAME_PREFIX,
                                     StringComparison.OrdinalIgnoreCase)
                                 orderby GetIndex(n)
                                 select regKey.GetValue(n) as string
                             where v != null
                             where PluginListItemDialog.GetKeyValue(v,VALUE_PROFILE_NAME,"")!=null
                             select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Projects each entry to a (name, text) pair and filters out the pairs with a null or
            // empty name before numbering.
            var items = from v in from v in values
                                  select new {
                                      Name = PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, ""),
                                      Value = v
                                  }

                        where !string.IsNullOrEmpty(v.Name)
                        select Tuple.Create(v.Name, v.Value);
            // Incremented only for surviving entries. Example: Work, Home become Settings_1_Work
            // and Settings_2_Home. A blank-named entry between them would not consume index 2.
            var i = 1;
            foreach (var item in items)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + item.Item1;
                // A duplicate display name yields a second value with a higher index rather than
                // overwriting the first one.
                regKey.SetValue(name,  item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Every name starting with the prefix in any casing is deleted, and other values in
            // the key stay.
            foreach (var n in regKey.GetValueNames())
            {
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(n, false);
                } 
            }
        }
    }
}
