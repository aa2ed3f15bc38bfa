/*
 * Declares the iOS restriction whose value name is allowCloudKeychainSync as a boolean policy. Its
 * overrides only return constants: a category pair, localized texts, the shared restriction icons
 * and key, and a help page.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// Tagged PolicyClass.User like every other plugin in this set.
    /// </summary>
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowCloudKeychainSync : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{F30C46D6-2CDD-4FBA-9C87-3349A15C7D2B}"; }
        }

        #region Properties


        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_IOS, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// Both icon getters return the inherited 16x16 and 32x32 names that all restriction
        /// classes here share.
        /// </summary>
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_VALUE_LABEL; }
        }
        /// <summary>
        /// KEY_NAME_RESTRICTION is the same for all thirteen classes shown, while each of their
        /// ValueName literals is different.
        /// </summary>
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        protected override string ValueName
        {
            get { return "allowCloudKeychainSync"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_EXPLAIN); }
        }
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_CLOUD_KEYCHAIN_SYNC; }
        }

        #endregion
    }
}
