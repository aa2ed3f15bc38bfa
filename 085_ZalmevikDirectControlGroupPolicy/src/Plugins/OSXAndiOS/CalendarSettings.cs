/*
 * Manages a computer-scope list of calendar account profiles: an enable flag
 * "EnableCalendarSettings" under Software\Policies\Zalmevik, and one registry value per profile
 * under the iOSSettings\Calendar subkey. Profiles are edited as strings in an
 * AccountProfileDialog, and each string's PayloadDisplayName is read with
 * PluginListItemDialog.GetKeyValue. StoreValues writes entries as Settings_<n>_<displayName>,
 * LoadValues reads Settings-prefixed values back in GetIndex order, and ClearValues deletes them.
 * StoreValues only adds values, so old entries disappear only through ClearValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSXAndiOS
{
    [PolicyPlugin(PolicyClass.Computer)]
    class CalendarSettings : ListPolicyBase
    {
        /// <summary>
        /// Prefix of every item value name; loading and clearing both match it case-insensitively.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "Settings";
        /// <summary>
        /// Field inside each item string whose value names the profile and becomes the last part of
        /// the registry value name.
        /// </summary>
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";

        public override string Id
        {
            get { return "{294D90D7-0116-4549-8196-8F70F76BBEEC}"; }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Properties.Resources.POLICY_CATEGORY_IOS };
            }
        }

        protected override string EmptyErrorMsg
        {
            get { return Properties.Resources.POLICY_CALENDAR_CHECK_EMPTY; }
        }


        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_CALENDAR_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_CALENDAR_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return CalendarSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return CalendarSettings_32x32; }
        }

        public override string KeyName
        {
            get { return @"Software\Policies\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return @"iOSSettings\Calendar"; }
        }

        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_CALENDAR_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_CALENDAR_EXPLAIN); }
        }

        protected override string ValueName
        {
            get { return "EnableCalendarSettings"; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // Both the dialog title and the default profile name come from calendar resources.
            return new PropertyPage.AccountProfileDialog(Properties.Resources.POLICY_CALENDAR_DIALOG_TITLE, Properties.Resources.POLICY_CALENDAR_DEFAULT_NAME);
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_CALENDAR_SETTINGS; }
        }

        protected override IEnumerable<string> LoadValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            // Keeps only values named with the Settings prefix, sorted by GetIndex, whose data is
            // a string and for which GetKeyValue on the display name is non-null. The raw strings
            // are returned unchanged.
            return from n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)).OrderBy(GetIndex)
                   let v = regKey.GetValue(n) as string
                   where v != null
                   where PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, "") != null
                   select v;
        }

        protected override void StoreValues(API.RegistryKey regKey, API.RegistryKey rootKey, IEnumerable<string> values)
        {
            // Pairs each item with its display name and drops those whose name is null or empty,
            // so an unnamed profile is never stored.
            var items = from v in values
                        select new { Name = PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, ""), Value = v } into v
                        where !String.IsNullOrEmpty(v.Name)
                        select Tuple.Create(v.Name, v.Value);

            // The counter starts at 1 and rises only for stored items. With items named Work,
            // empty and Home, the values become Settings_1_Work and Settings_2_Home.
            int index = 1;
            foreach (var item in items)
            {
                string name = ITEM_VALUE_NAME_PREFIX + "_" + index++ + "_" + item.Item1;
                regKey.SetValue(name, item.Item2);
            }
        }

        protected override void ClearValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            // The prefix has no underscore, so any value beginning with Settings, in any letter
            // case, is deleted.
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
