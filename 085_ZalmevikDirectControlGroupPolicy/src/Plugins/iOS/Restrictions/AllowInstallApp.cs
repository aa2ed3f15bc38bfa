/*
 * Defines the iOS app-installation restriction as a boolean policy through read-only overrides of
 * BooleanPolicyBase. The titles and explain text come from resource strings under the INSTALL_APPS
 * keys, while the value name is the literal allowAppInstallation.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// PolicyClass.User is passed to the attribute, as in every class in this set.
    /// </summary>
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowInstallApp : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{4A432257-39B9-43BE-8ABC-7A185FAB37EC}"; }
        }

        #region Properties

        /// <summary>
        /// A new array is allocated on each read, so the iOS and Restrictions names are fetched
        /// from Properties.Resources every time.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_IOS, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }
        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        /// <summary>
        /// The literal does not follow the class name AllowInstallApp because the words are
        /// reordered, so searching for the value by class name will not find it.
        /// </summary>
        protected override string ValueName
        {
            get { return "allowAppInstallation"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_EXPLAIN); }
        }
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_INSTALL_APP; }
        }
        #endregion
    }
}
