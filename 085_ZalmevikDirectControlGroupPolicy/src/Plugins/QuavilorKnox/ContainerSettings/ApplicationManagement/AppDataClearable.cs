/*
 * Defines a Computer-class list policy of package names, each marked allowed ("1") or disallowed
 * ("0"), stored as two registry values under the Knox application key. Its dialog yields one
 * package plus a State choice per entry. PolicyHelper does every read, write and clear against the
 * root key using LISTS. The enabled check and the disable step run against the policy key.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    using Zalmevik.DirectControl.GroupPolicy.API;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
    using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

    [PolicyPluginAttribute(Zalmevik.DirectControl.GroupPolicy.API.PolicyClass.Computer)]
    class AppDataClearable : ListPolicyBase
    {
        /// <summary>
        /// The whitelist name is reused as ValueName, while the blacklist name is referenced only
        /// inside LISTS.
        /// </summary>
        private const string KEY_ENABLE = "AppDataClearableWhitelist";
        private const string KEY_DISABLE = "AppDataClearableBlacklist";

        private const string DATA_KEY_PKG = "Package";
        private const string DATA_KEY_STATE = "State";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// Only State is treated as internal data. SORT_DATA_KEYS holds the same key, but nothing
        /// in this class hands it to a sorter.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new string[] { DATA_KEY_STATE };
        private static readonly IList<string> SORT_DATA_KEYS = new string[] { DATA_KEY_STATE };

        /// <summary>
        /// The blacklist definition is paired with State "0" and the whitelist definition with
        /// State "1". An entry saved as "1" therefore corresponds to the second definition.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new PolicyHelper.ListDef[] {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new string[] {DATA_VALUE_ALLOW_FALSE}),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new string[] {DATA_VALUE_ALLOW_TRUE}),
        };

        /// <summary>
        /// These are the dialog's labels for the State choice, in allow-then-disallow order.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new string[] {
            Resources.POLICY_APP_ALLOW, Resources.POLICY_APP_DISALLOW
        };

        public override string Id
        {
            get { return "{0F74147B-77B3-4FB3-AE79-47747FE0EC33}"; }
        }

        public override string[] Category
        {
            // Files the policy under Knox, then container, then application management, in that
            // order.
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Resources.POLICY_CATEGORY_KNOX_APPMGMT }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_KNOX_APP_DATA_CLEAR_CHECK_EMPTY; }
        }

        public override string Title
        {
            // The title and the explain text are fetched through Resx.GetString with an expression
            // lambda, and the other strings are returned as plain resources.
            get { return Resx.GetString(() => Resources.POLICY_KNOX_APP_DATA_CLEAR_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_APP_DATA_CLEAR_PROPERTIES_TITLE; }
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
            get { return KEY_NAME_KNOX_APPLICATION; }
        }

        protected override string SubKeyName
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
           get { return Resources.POLICY_KNOX_APP_DATA_CLEAR_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_KNOX_APP_DATA_CLEAR_EXPLAIN); }
        }
        
        protected override string ValueName
        {
            get { return KEY_ENABLE; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // Each call returns a freshly built dialog that stores the package under Package and
            // the choice under State, with wildcards permitted in the package name.
            ApplicationNameDialog dialog = new ApplicationNameDialog
            {
                Title = Resources.POLICY_KNOX_APP_DATA_CLEAR_DIALOG_TITLE,
                PackageKey = DATA_KEY_PKG,
                AllowKey = DATA_KEY_STATE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                AllowWildcard = true
            };
            // Initialize runs after the property initializer, so the keys and display values are
            // already set when it executes.
            dialog.Initialize();
            return dialog;
        }

        protected override bool? CheckPolicyEnabled(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // Enabled state comes from regKey checked against both list definitions.
            return PolicyHelper.CheckPolicyEnabled(regKey, LISTS);
        }

        protected override void SetPolicyDisabled(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // The base class disables first, and then both lists get their disable values written
            // into regKey.
            base.SetPolicyDisabled(regKey, rootKey);
            PolicyHelper.SetDisableValues(regKey, LISTS);
        }

        protected override IEnumerable<string> LoadValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // Reads use rootKey with LISTS, and StoreValues and ClearValues below use the same
            // root key and table.
            return PolicyHelper.LoadValues(rootKey, LISTS);
        }

        protected override void StoreValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey, IEnumerable<string> values)
        {
            PolicyHelper.StoreValues(rootKey, LISTS, values);
        }

        protected override void ClearValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            PolicyHelper.ClearValues(rootKey, LISTS);
        }
    }
}
