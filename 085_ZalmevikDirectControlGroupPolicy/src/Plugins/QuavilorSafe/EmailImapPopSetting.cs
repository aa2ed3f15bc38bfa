/*
 * Keeps a list of IMAP/POP mail profile strings in the emailImapPop subkey of KEY_NAME_SAFE,
 * edited one at a time through EmailImapPopKnoxProfileDialog. Each entry's PayloadDisplayName
 * becomes part of its value name, emailImapPop_<n>_<name>. The subkey, the enable value and the
 * item prefix all use the same text. ClearValues therefore matches the prefix plus an underscore,
 * which spares the bare emailImapPop value while removing every numbered entry.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using API;
    using Properties;
    using PropertyPage;

    /// <summary>
    /// Computer-side policy for Quavilor IMAP/POP mail profiles. Unlike the others, it also supplies
    /// a single-item panel.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class EmailImapPopSetting : ListPolicyBase
    {
        /// <summary>
        /// Reused as the subkey name, the enable value name and the entry-name prefix.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX  = "emailImapPop";
        public override string Id
        {
            get { return "{75572778-9439-493D-A937-8EF36D3C683C}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE }; }
        }

        public override string Title
        {
            get { return Resources.POLICY_SAFE_EMAIL_IMAP_POP_TITLE; }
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
            get { return KEY_NAME_SAFE; }
        }

        protected override string SubKeyName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override string ValueName
        {
            get
            {
                return ITEM_VALUE_NAME_PREFIX;
            }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_SAFE_EMAIL_IMAP_POP_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resources.POLICY_SAFE_EMAIL_IMAP_POP_EXPLAIN;
            }
        }

        /// <summary>
        /// Field of each entry whose text forms part of the stored value name.
        /// </summary>
        private const string VALUE_NAME = "PayloadDisplayName";

        protected override PluginEnablePanel GetSingleItemPanel()
        {
            return new PluginEmailImapPopPanel();
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new EmailImapPopKnoxProfileDialog();
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Selects prefixed names ordered by GetIndex and reads them lazily as strings.
            // Non-string values, and entries whose display-name lookup returns null, are filtered
            // out.
            return from v in from n in regKey.GetValueNames()
                             where n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)
                             orderby GetIndex(n)
                             select regKey.GetValue(n) as string
                   where v != null
                   where PluginListItemDialog.GetKeyValue(v, VALUE_NAME, "") != null
                   select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Attaches the display name to each entry and keeps only the entries whose name is
            // non-empty, so unnamed profiles are never written.
            var items = from v in from v in values
                                  select new {
                                      Name = PluginListItemDialog.GetKeyValue(v, VALUE_NAME, ""),
                                      Value = v
                                  }

                        where !string.IsNullOrEmpty(v.Name)
                        select Tuple.Create(v.Name, v.Value);
            // Example: profiles named Office and Personal are written as emailImapPop_1_Office and
            // emailImapPop_2_Personal. The index advances only for stored entries.
            var i = 1;
            foreach (var item in items)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + item.Item1;
                // Writes without deleting. A value such as emailImapPop_3_Old from an earlier save
                // stays unless ClearValues runs beforehand.
                regKey.SetValue(name,  item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            foreach (var n in regKey.GetValueNames())
            {
                // The trailing underscore matters here. Without it, the enable value named
                // emailImapPop would also start with the prefix and be deleted along with the
                // list.
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_", StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(n, false);
                } 
            }
        }
    }
}
