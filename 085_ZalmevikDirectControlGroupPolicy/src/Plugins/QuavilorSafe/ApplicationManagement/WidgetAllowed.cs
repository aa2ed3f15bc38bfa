using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.ApplicationManagement
{
    /// <summary>
    /// Class WidgetAllowed.
    /// </summary>
    /// <seealso cref="ListPolicyBase" />
    [PolicyPlugin(PolicyClass.Computer)]
    internal class WidgetAllowed : ListPolicyBase
    {
        /// <summary>
        /// The key disable.
        /// </summary>
        private const string KEY_DISABLE = "WidgetBlackList";
        /// <summary>
        /// The key enable.
        /// </summary>
        private const string KEY_ENABLE = "WidgetWhiteList";
        /// <summary>
        /// The data key PKG.
        /// </summary>
        private const string DATA_KEY_PKG = "Package";
        /// <summary>
        /// The data key allow.
        /// </summary>
        private const string DATA_KEY_ALLOW = "Allow";
        /// <summary>
        /// The data value allow true.
        /// </summary>
        private const string DATA_VALUE_ALLOW_TRUE = "1";
        /// <summary>
        /// The data value allow false.
        /// </summary>
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// The internal data keys
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS =
            new[] {DATA_KEY_ALLOW};

        /// <summary>
        /// The sort data keys
        /// </summary>
        private static readonly IList<string> SORT_DATA_KEYS =
            new[] { DATA_KEY_ALLOW };

        /// <summary>
        /// The lists
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS =
            new[]
            {
                PolicyHelper.ListDef.Create(KEY_DISABLE,DATA_KEY_PKG,INTERNAL_DATA_KEYS,new [] { DATA_VALUE_ALLOW_FALSE}),
                PolicyHelper.ListDef.Create(KEY_ENABLE,DATA_KEY_PKG,INTERNAL_DATA_KEYS,new [] {  DATA_VALUE_ALLOW_TRUE}),
            };

        /// <summary>
        /// The display allow deny
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY =
            new[]
            {
                Properties.Resources.POLICY_APP_ALLOW,
                Properties.Resources.POLICY_APP_DISALLOW
            };

        /// <summary>
        /// Gets the policy's GUID.
        /// </summary>
        /// <value>The identifier.</value>
        public override string Id
        {
            // This GUID identifies the policy, so changing it makes settings saved under the old
            // one unreachable.
            get { return "{BB6138EE-A9F5-4A71-B23E-6EE470FBCC83}"; }
        }

        /// <summary>
        /// The policy categories
        /// </summary>
        /// <value>The category.</value>
        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_APPLICATION };
            }
        }
        protected override string EmptyErrorMsg
        {
            get
            {
                // This message is shown when the user enables the policy with an empty list.
                return Properties.Resources.POLICY_SAFE_WIDGET_ALLOWE_CHECK_EMTPY;
            }
        }
        /// <summary>
        /// Gets the policy title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_SAFE_WIDGET_ALLOWED_TITLE); }
        }

        /// <summary>
        /// Gets the properties title.
        /// </summary>
        /// <value>The properties title.</value>
        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_SAFE_WIDGET_ALLOWED_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// Gets the value label for list editor.
        /// </summary>
        /// <value>The value label.</value>
        protected override string ValueLabel
        {
            get
            {
                return Properties.Resources.POLICY_SAFE_WIDGET_ALLOWED_VALUE_LABEL;
            }
        }

        /// <summary>
        /// Gets the text to display in the Explain tab.
        /// </summary>
        /// <value>The explain text.</value>
        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_SAFE_WIDGET_ALLOWED_EXPLAIN); ;
            }
        }

        /// <summary>
        /// Gets the sorter for item.
        /// </summary>
        /// <value>The item sorter.</value>
        protected override Func<string, string, int> ItemSorter
        {
            get
            {
                return SortItems;
            }
        }
        /// <summary>
        /// Sorts the items.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <returns>System.Int32.</returns>
        private static int SortItems(string value1, string value2)
        {
            // Items are ordered by their Allow value only, so entries with the same Allow value
            // keep no defined order among themselves.
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        /// <summary>
        /// Gets the name of the registry key.
        /// </summary>
        /// <value>The name of the key.</value>
        public override string KeyName
        {
            get { return KEY_NAME_SAFE_APPLICATION; }
        }

        /// <summary>
        /// Gets the name of the registry sub key.
        /// </summary>
        /// <value>The name of the sub key.</value>
        protected override string SubKeyName
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the name of the registry value.
        /// </summary>
        /// <value>The name of the value.</value>
        protected override string ValueName
        {
            // The first list's value name, the widget block list, stands in as the value name the
            // base class reports, while LISTS governs what is actually read and written.
            get { return LISTS[0].ValueName; }
        }

        /// <summary>
        /// Gets the item dialog.
        /// </summary>
        /// <returns>PluginListItemDialog.</returns>
        protected override PluginListItemDialog GetItemDialog()
        {
            ApplicationNameDialog dialog = new ApplicationNameDialog();
            dialog.Title = Properties.Resources.POLICY_SAFE_WIDGET_ALLOWED_DIALOG_TITLE;
            dialog.AllowKey = DATA_KEY_ALLOW;
            dialog.PackageKey = DATA_KEY_PKG;
            dialog.AllowDisplayValues = DISPLAY_ALLOW_DENY;
            dialog.AllowLabel = Resources.POLICY_SAFE_APP_NOTIFICATION_DIALOG_LABEL1;
            // Wildcards are accepted here, so a single entry can match many widget packages.
            dialog.AllowWildcard = true;
            dialog.Initialize();
            return dialog;
        }


        /// <summary>
        /// Loads the values.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <param name="rootKey">The root key.</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
           // Both lists are read from the root key, because SubKeyName is null and the items live
           // directly under the application key.
           return PolicyHelper.LoadValues(rootKey, LISTS);
        }

        /// <summary>
        /// Stores the values.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <param name="rootKey">The root key.</param>
        /// <param name="values">The values.</param>
        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Each item is routed to the block or allow list by its Allow value, with "0" going to
            // WidgetBlackList and "1" going to WidgetWhiteList, as declared in LISTS.
            PolicyHelper.StoreValues(rootKey, LISTS, values);
        }

        /// <summary>
        /// Clears the values.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <param name="rootKey">The root key.</param>
        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Both lists are cleared together, so that an item moved between allow and block does
            // not linger in its old list.
            PolicyHelper.ClearValues(rootKey, LISTS);
        }
    }
}
