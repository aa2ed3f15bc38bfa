/*
 * Keeps a list of per-app data-sync settings for the Knox container as a computer list policy,
 * with each entry stored as its own value under the AllowChangeDataSync subkey of the Knox
 * restrictions key. LoadValues reads entries back by their Setting name prefix in GetIndex order.
 * StoreValues writes them with a running number and names taken from each entry. ClearValues
 * removes every prefixed value. The property pages pair a PluginSyncAppDataPanel with the explain
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowChangeSyncAppData : ListPolicyBase
    {
        /// <summary>
        /// Every list entry's value name begins with this prefix. Load and clear match it
        /// case-insensitively, so the enable value AllowChangeDataSync is never picked up as an
        /// entry.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "Setting";
        const string VALUE_NAME_ENABLED = "AllowChangeDataSync";

        /// <summary>
        /// Public and equal to the enable value name, so the subkey and the value share the string
        /// AllowChangeDataSync.
        /// </summary>
        public const string REG_SUB_KEY = "AllowChangeDataSync";

        public override string Id { get { return "{2D96508B-8843-40F1-838F-E5A61850C184}"; } }
        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                    Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                    Properties.Resources.POLICY_CATEGORY_RESTRICTION
                };
            }
        }

        public override string Title { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_TITLE); } }
        public override string PropertiesTitle { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        public override string KeyName { get { return KEY_NAME_KNOX_RESTRICTIONS; } }

        protected override string SubKeyName
        {
            get
            {
                return REG_SUB_KEY;
            }
        }

        public override IList GetPropertyPages()
        {
            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginSyncAppDataPanel(), this),
                new PluginExplainPage(ExplainText)
            };
        }

        protected override string ValueLabel
        {
            get
            {
                return String.Empty;
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return null;
        }

        protected override string ExplainText { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_EXPLAIN); } }

        protected override string ValueName
        {
            get
            {
                return VALUE_NAME_ENABLED;
            }
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {

            // The query is lazy and reads the key only when the caller enumerates it, so regKey
            // must still be open then. Values that are not strings give null through the as cast
            // and are dropped.
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => GetIndex(n))
                .Select(n => regKey.GetValue(n) as string).Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Each entry's name joins its AppNames and SyncProperty fields with an underscore; for
            // fields Mail and Full the name is Mail_Full.
            var updatedValues = from val in values
                                let name = PluginListItemDialog.GetKeyValue(val, "AppNames", String.Empty) + "_" +
                                           PluginListItemDialog.GetKeyValue(val, "SyncProperty", String.Empty)
                                where !String.IsNullOrEmpty(name)
                                select Tuple.Create(name, val);
            var i = 1;
            foreach (var updatedVal in updatedValues)
            {
                // Numbering starts at 1 and counts only written entries, so a second entry
                // Mail_Full becomes Setting_2_Mail_Full, and two entries with equal fields still
                // get distinct names. Nothing is deleted here, so older Setting values stay unless
                // ClearValues runs.
                var valueName = String.Format("{0}_{1}_{2}", ITEM_VALUE_NAME_PREFIX, i++, updatedVal.Item1);
                regKey.SetValue(valueName, updatedVal.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            var existingValues = regKey.GetValueNames();
            foreach (var val in existingValues)
            {
                // Any name starting with Setting, in any case, is removed, not just the names
                // StoreValues wrote.
                if (val.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(val, false);
                }
            }
        }

        /// <summary>
        /// The summary is the same fixed resource string whatever the context holds.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_ENABLED;
        }
    }
}
