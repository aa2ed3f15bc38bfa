/*
 * Turns the iOS in-app purchase restriction into a boolean policy by overriding BooleanPolicyBase
 * with constant getters for identity, category, texts, icons, storage key, value name and help
 * page. No member reads or writes instance state.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowInAppPurchase : BooleanPolicyBase
    {
        /// <summary>
        /// A fixed, braced GUID-format Id that differs from every other Id in this set.
        /// </summary>
        public override string Id
        {
            get { return "{E606B59A-27D3-4E86-B218-B15234914A6C}"; }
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
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }
        /// <summary>
        /// Protected like ValueName and ExplainText, so only code in the class hierarchy reads it.
        /// </summary>
        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        /// <summary>
        /// The value name is plural, allowInAppPurchases, while the class name and resource keys
        /// use the singular IN_APP_PURCHASE; the literal is returned as-is.
        /// </summary>
        protected override string ValueName
        {
            get { return "allowInAppPurchases"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_EXPLAIN); }
        }
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_INAPP_PURCHASE; }
        }
        #endregion
    }
}
