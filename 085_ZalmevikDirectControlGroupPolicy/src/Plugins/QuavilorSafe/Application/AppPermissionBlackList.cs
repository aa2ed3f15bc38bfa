using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Application
{
    /// <summary>
    /// Class AppPermissionBlackList.
    /// Implements the <see cref="ListPolicyBase" />
    /// </summary>
    /// <seealso cref="ListPolicyBase" />
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AppPermissionBlackList : ListPolicyBase
    {
        /// <summary>
        /// The item value name prefix
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "AppPermissionBlackList";

        /// <summary>
        /// The value name enabled
        /// </summary>
        private const string VALUE_NAME_ENABLED = "AppPermissionBlackList";

        /// <summary>
        /// The value key
        /// </summary>
        private const string VALUE_KEY = "Permission";

        /// <summary>
        /// The reg sub key
        /// </summary>
        public const string REG_SUB_KEY = "AppPermissionBlackList";

        /// <summary>
        /// Gets the policy's GUID.
        /// </summary>
        /// <value>The identifier.</value>
        public override string Id
        {
            // This GUID identifies the policy, so changing it makes saved settings unreachable.
            get { return "{7A2BEF5B-5203-492B-817A-D0AC4D8A42B9}"; }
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

        /// <summary>
        /// Gets the empty error MSG.
        /// </summary>
        /// <value>The empty error MSG.</value>
        protected override string EmptyErrorMsg
        {
            get
            {
                return Properties.Resources.POLICY_APPLICATION_SAFE_AppPermissionBlackList_CHECK_EMPTY;
            }
        }

        /// <summary>
        /// Gets the policy title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_APPLICATION_SAFE_AppPermissionBlackList_TITLE); }
        }

        /// <summary>
        /// Gets the properties title.
        /// </summary>
        /// <value>The properties title.</value>
        public override string PropertiesTitle
        {
            get
            {
                return Properties.Resources.POLICY_APPLICATION_SAFE_AppPermissionBlackList_PROPERTIES_TITLE;
            }
        }

        /// <summary>
        /// Gets the small icon resource name.
        /// </summary>
        /// <value>The small icon.</value>
        /// <remarks>A small image of size 16x16 square pixels for display in listviews.</remarks>
        public override string SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the large icon resource name.
        /// </summary>
        /// <value>The large icon.</value>
        /// <remarks>A large image of size 32x32 square pixels for display in listviews.</remarks>
        public override string LargeIcon
        {
            get { return null; }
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
            get { return REG_SUB_KEY; }
        }

        /// <summary>
        /// Gets the value label for list editor.
        /// </summary>
        /// <value>The value label.</value>
        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_LABEL; }
        }

        /// <summary>
        /// Gets the text to display in the Explain tab.
        /// </summary>
        /// <value>The explain text.</value>
        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_APPLICATION_SAFE_AppPermissionBlackList_EXPLAIN);
            }
        }

        /// <summary>
        /// Gets the name of the registry value.
        /// </summary>
        /// <value>The name of the value.</value>
        protected override string ValueName
        {
            get { return VALUE_NAME_ENABLED; }
        }

        /// <summary>
        /// Gets the item dialog.
        /// </summary>
        /// <returns>PluginListItemDialog.</returns>
        protected override PluginListItemDialog GetItemDialog()
        {
            ApplicationPermissionBlackListDialog dialog = new ApplicationPermissionBlackListDialog();
            dialog.Title = Properties.Resources.POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_TITLE;
            // The dialog stores the permission under this key, and StoreValues reads the same key
            // back, so the two must match.
            dialog.PermissionKey = VALUE_KEY;
            dialog.Initialize();
            return dialog;
        }

        /// <summary>
        /// Gets the help page.
        /// </summary>
        /// <value>The help page.</value>
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_AppPermissionBlackList; }
        }

        /// <summary>
        /// Loads the values.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <param name="rootKey">The root key.</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Values are ordered by their numeric suffix so that "_10" follows "_2". Values that
            // are not strings are ignored.
            return regKey.GetValueNames()
            .Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)).OrderBy(n => GetIndex(n)) // Need to sort by name specially
            .Select(n => regKey.GetValue(n) as string)
            .Where(v => v != null);
        }

        /// <summary>
        /// Stores the values.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <param name="rootKey">The root key.</param>
        /// <param name="values">The values.</param>
        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Items with no Permission value are dropped before numbering, so they leave no gaps.
            var keyValues = values
               .Select(v => new { Name = PluginListItemDialog.GetKeyValue(v, VALUE_KEY, ""), Value = v })
               .Where(v => !string.IsNullOrEmpty(v.Name))
               .Select(v => Tuple.Create(v.Name, v.Value));
            // Numbering starts at 1. Two kept items are written as AppPermissionBlackList_1 and
            // AppPermissionBlackList_2.
            int index = 1;
            foreach (var value in keyValues)
            {
                string name = $"{ITEM_VALUE_NAME_PREFIX}_{index++}";
                regKey.SetValue(name, value.Item2);
            }
        }

        /// <summary>
        /// Clears the values.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <param name="rootKey">The root key.</param>
        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Any value name starting with the prefix is deleted, case-insensitively, including
            // the bare "AppPermissionBlackList".
            foreach (var n in regKey.GetValueNames())
            {
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    // Passing false means that missing values are ignored instead of raising an
                    // error.
                    regKey.DeleteValue(n, false);
                }
            }
        }
    }
}
