/*
 * Defines the Exchange ActiveSync profile list policy for the Knox container. It lives under
 * Software\Policies\Zalmevik in the QuavilorKnoxSettings\Exchange subkey. Profiles go in as
 * numbered string values keyed by their PayloadDisplayName, and LoadValues reads them back in
 * index order. GetPropertyPages replaces the default pages with a list panel built from the
 * profile dialog, followed by the explain text.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings
{
    [PolicyPlugin(PolicyClass.Machine)]
    class ExchangeSettings : ListPolicyBase
    {
        public override string Id { get { return "{3209C493-CCEA-4A05-8B8B-8DEB73670EAC}"; } }
        public override string[] Category { get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER }; } }
        public override string Title { get { return Resources.POLICY_EXCHANGE_TITLE; } }
        public override string SmallIcon { get { return ExchangeActiveSync_16x16; } }
        public override string LargeIcon { get { return ExchangeActiveSync_32x32; } }
        public override string KeyName { get { return @"Software\Policies\Zalmevik"; } }
        protected override string SubKeyName { get { return REG_SUB_KEY; } }
        protected override string ValueLabel { get { return Resources.POLICY_EXCHANGE_VALUE_LABEL; } }
        protected override string ExplainText { get { return Resources.POLICY_EXCHANGE_EXPLAIN_QUAVILOR_KNOX; } }
        protected override string ValueName { get { return "ExchangeActiveSync"; } }

        private const string ITEM_VALUE_NAME_PREFIX = "Exchange";
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
        private const string VALUE_DEVICE_TYPE = "DeviceType";
        private const string DEVICE_TYPE_ANDROID = "A";
        private const string DEVICE_TYPE_IOS = "I";
        /// <summary>
        /// This path is public and built from the same literal as the item prefix. Other code can
        /// reach the Exchange subkey through it without making an instance.
        /// </summary>
        public const string REG_SUB_KEY = @"QuavilorKnoxSettings\" + "Exchange";

        protected override PluginListItemDialog GetItemDialog()
        {
            // A new dialog is made on each call, and each panel built in GetPropertyPages gets its
            // own.
            return new ExchangeSSProfileDialog( true );
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_EXCHANGE_SETTINGS; }
        }

        /// <summary>
        /// Reads values whose names begin with Exchange, case-insensitively, and orders them by
        /// GetIndex. It returns only string values for which GetKeyValue does not yield null for
        /// PayloadDisplayName.
        /// </summary>
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            return regKey.GetValueNames()
                .Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => GetIndex(n))
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null)
                .Where(v => PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, "") != null);
        }

        /// <summary>
        /// Writes each profile as Exchange_n_name. For example, profiles Corp and Lab become
        /// Exchange_1_Corp and Exchange_2_Lab. Callers clear the old Exchange_ values before this
        /// so that renumbered entries do not pile up.
        /// </summary>
        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            var packages = values.Select(v => new
                {
                    Name = PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, ""),
                    Value = v
                }).Where(v => !string.IsNullOrEmpty(v.Name)).Select(v => Tuple.Create(v.Name, v.Value));

            int index = 1;
            foreach (var p in packages)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (index++) + "_" + p.Item1;
                regKey.SetValue(name, p.Item2);
            }
        }

        /// <summary>
        /// The underscore in the prefix limits deletion to the numbered profile entries. Other
        /// values whose names merely begin with Exchange are not removed.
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

        /// <summary>
        /// The panel gets the item dialog plus the reorder, sorting and selection options from the
        /// base members. Those options are read once here, when the page is built.
        /// </summary>
        public override IList GetPropertyPages()
        {
            var panel = new PluginListToOnePanel(ValueLabel, GetItemDialog(), true)
            {
                CanMoveUpDown = CanReorderItems,
                ItemSorter = ItemSorter,
                SelectionLabel = SelectionLabel,
                SelectionValues = SelectionValues,
            };
            // The first page edits the policy through GetContext and this panel. The second only
            // shows ExplainText.
            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, panel, this),
                new PluginExplainPage(ExplainText)
            };
        }
    }
}
