/*
 * Defines a Computer-class list policy that records, per package name, whether installation is
 * allowed ("1") or denied ("0"). Entries are split across a whitelist value and a blacklist value
 * under the Knox application key. The dialog builds each entry from a package and a State choice.
 * PolicyHelper performs load, store and clear against the root key using LISTS, while enabled
 * detection and disabling use the policy key.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    using Zalmevik.DirectControl.GroupPolicy.API;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
    using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

    [PolicyPluginAttribute(Zalmevik.DirectControl.GroupPolicy.API.PolicyClass.Computer)]
    class InstallContainerApp : ListPolicyBase
    {
        /// <summary>
        /// The whitelist name also serves as ValueName, and the blacklist name appears only in
        /// LISTS.
        /// </summary>
        private const string KEY_ENABLE = "AppInstallWhitelist";
        private const string KEY_DISABLE = "AppInstallBlacklist";

        private const string DATA_KEY_PKG = "Package";
        private const string DATA_KEY_STATE = "State";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// State is the sole internal data key. The identical SORT_DATA_KEYS array is not
        /// referenced in this class.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new string[] { DATA_KEY_STATE };
        private static readonly IList<string> SORT_DATA_KEYS = new string[] { DATA_KEY_STATE };

        /// <summary>
        /// The first definition ties the blacklist to State "0" and the second ties the whitelist
        /// to State "1". For example, a package chosen as denied sits with AppInstallBlacklist.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new PolicyHelper.ListDef[] {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new string[] {DATA_VALUE_ALLOW_FALSE}),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new string[] {DATA_VALUE_ALLOW_TRUE}),
        };

        /// <summary>
        /// These are the labels for the State choice, with allow before disallow.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new string[] {
            Resources.POLICY_APP_ALLOW, Resources.POLICY_APP_DISALLOW
        };

        public override string Id
        {
            get { return "{02089CA2-24EB-47E9-B8E5-6F801C522A14}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Resources.POLICY_CATEGORY_KNOX_APPMGMT }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_CHECK_EMPTY; }
        }

        public override string Title
        {
            // Title and ExplainText resolve their resource through Resx.GetString with an
            // expression lambda, whereas the other strings come straight from Resources.
            get { return Resx.GetString(() => Resources.POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_EXPLAIN); }
        }

        protected override string ValueName
        {
            get { return KEY_ENABLE; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // The dialog title comes from the VALUE_TITLE resource. A new dialog is created per
            // call, mapping the package to Package and the choice to State, and wildcards are
            // accepted.
            ApplicationNameDialog dialog = new ApplicationNameDialog
            {
                Title = Resources.POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_VALUE_TITLE,
                PackageKey = DATA_KEY_PKG,
                AllowKey = DATA_KEY_STATE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                AllowWildcard = true
            };
            // Initialize follows the initializer, so every property is already assigned when it
            // runs.
            dialog.Initialize();
            return dialog;
        }

        protected override bool? CheckPolicyEnabled(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // The enabled state is judged from regKey against both list definitions.
            return PolicyHelper.CheckPolicyEnabled(regKey, LISTS);
        }

        protected override void SetPolicyDisabled(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // The base disable logic runs before the list-specific disable values are written into
            // regKey.
            base.SetPolicyDisabled(regKey, rootKey);
            PolicyHelper.SetDisableValues(regKey, LISTS);
        }

        protected override IEnumerable<string> LoadValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // Loading works on rootKey, not regKey, matching the store and clear steps so all
            // three use the same location.
            return PolicyHelper.LoadValues(rootKey, LISTS);
        }

        protected override void StoreValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey, IEnumerable<string> values)
        {
            PolicyHelper.StoreValues(rootKey, LISTS, values);
        }

        protected override void ClearValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // Clearing uses the same rootKey and LISTS as loading and storing.
            PolicyHelper.ClearValues(rootKey, LISTS);
        }
    }
}
