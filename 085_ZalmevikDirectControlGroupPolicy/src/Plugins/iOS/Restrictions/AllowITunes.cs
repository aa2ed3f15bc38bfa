/*
 * Describes the iOS iTunes restriction as a boolean policy: a fixed Id, a category pair, localized
 * texts, shared icons and key, a value name and a help page. All members are stateless getters
 * that override BooleanPolicyBase.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowITunes : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{5290FE98-F8A0-4A71-841D-3B70A19CF633}"; }
        }

        #region Properties

        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_IOS, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        /// <summary>
        /// Title and ExplainText pass a lambda to Resx.GetString, whereas PropertiesTitle and
        /// ValueLabel read Properties.Resources directly.
        /// </summary>
        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ITUNES_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ITUNES_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ITUNES_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        /// <summary>
        /// The value name is spelled allowiTunes, with a lower-case i and an upper-case T, so it is
        /// not the class name AllowITunes in camel case. The literal is returned exactly as
        /// written.
        /// </summary>
        protected override string ValueName
        {
            get { return "allowiTunes"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ITUNES_EXPLAIN); }
        }
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_ALLOW_ITUNES; }
        }
        #endregion
    }
}
