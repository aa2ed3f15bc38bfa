/*
 * Stores the list of email IMAP/POP profiles for this policy as numbered string values under one
 * registry key and reads them back. Each profile string names itself through a PayloadDisplayName
 * field read with PluginListItemDialog.GetKeyValue. That name becomes part of the stored value
 * name. StoreValues only appends entries, so the old entries have to be removed with ClearValues
 * first, or stale values stay beside the new ones.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings
{
    [PolicyPlugin(PolicyClass.Machine)]
    class EmailImapPopSetting : ListPolicyBase
    {
        private const string ITEM_VALUE_NAME_PREFIX = "emailImapPop";
        private const string VALUE_NAME = "PayloadDisplayName";

        public override string Id
        {
            get { return "{51251D36-6542-4B10-88DD-80B1792C61C8}"; }
        }

        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER }; }
        }

        public override string Title
        {
            get { return Resources.POLICY_EMAIL_IMAP_POP_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX; }
        }

        protected override string SubKeyName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override string ValueName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_EMAIL_IMAP_POP_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resources.POLICY_EMAIL_IMAP_POP_EXPLAIN; }
        }

        protected override PluginEnablePanel GetSingleItemPanel()
        {
            return new PluginEmailImapPopPanel();
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new EmailImapPopKnoxProfileDialog();
        }

        /// <summary>
        /// Keeps value names that start with the prefix, compared case-insensitively, and puts them
        /// in the order given by GetIndex. It then reads each value and drops any that are not
        /// strings. It also drops any for which GetKeyValue yields null for PayloadDisplayName.
        /// </summary>
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            return regKey.GetValueNames()
                .Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => GetIndex(n))
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null)
                .Where(v => PluginListItemDialog.GetKeyValue(v, VALUE_NAME, "") != null);
        }

        /// <summary>
        /// Each profile becomes a value named prefix_index_name. For example, profiles named Work
        /// and Home are written as emailImapPop_1_Work and emailImapPop_2_Home.
        /// </summary>
        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            var packages = values.Select(v => new
            {
                Name = PluginListItemDialog.GetKeyValue(v, VALUE_NAME, ""),
                Value = v
            }).Where(v => !string.IsNullOrEmpty(v.Name)).Select(v => Tuple.Create(v.Name, v.Value));

            // Numbering starts at 1 and goes up once per stored profile. Two profiles with the
            // same display name still get distinct value names.
            int index = 1;
            foreach (var p in packages)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (index++) + "_" + p.Item1;
                regKey.SetValue(name, p.Item2);
            }
        }

        /// <summary>
        /// Deletes only names that start with the prefix plus an underscore, which matches the
        /// prefix_index_name shape that StoreValues writes. Other values in the key are left alone.
        /// </summary>
        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            string prefix = ITEM_VALUE_NAME_PREFIX + "_";
            foreach (var n in regKey.GetValueNames())
            {
                if (n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(n, false);
                }
            }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_EXCHANGE_SETTINGS; }
        }
    }
}
