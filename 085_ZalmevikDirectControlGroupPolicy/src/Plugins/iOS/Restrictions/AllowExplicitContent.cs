/*
 * Maps the iOS explicit-content restriction onto BooleanPolicyBase by returning fixed strings from
 * overridden getters. The class holds no fields, so several instances yield identical values, and
 * Category allocates a fresh array on every read.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowExplicitContent : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{77E46AD7-95D3-4B69-9F5C-2FE321F42DA3}"; }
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
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        /// <summary>
        /// Here the value name repeats the class name in camel case, but that is not a rule of the
        /// set: AllowITunes, AllowInAppPurchase and AllowInstallApp use different spellings.
        /// </summary>
        protected override string ValueName
        {
            get { return "allowExplicitContent"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_EXPLAIN); }
        }
        /// <summary>
        /// The help page constant is taken from Zalmevik.DirectControl.Util.HelpPage by its full
        /// name; this file has no using for that namespace.
        /// </summary>
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_EXPLICIT_CONTENT ; }
        }
        #endregion
    }
}
