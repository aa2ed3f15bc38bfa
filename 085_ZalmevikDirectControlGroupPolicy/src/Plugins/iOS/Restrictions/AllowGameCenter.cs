/*
 * Sets up the iOS Game Center restriction as a boolean policy whose overrides return only
 * constants and resource texts. It does not override HelpPage, so the base class's HelpPage
 * applies, and its Id is written in lower-case hex.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowGameCenter : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{3eb19a12-11b9-4576-a72d-8f48f21c22ea}"; }
        }

        #region Properties

        /// <summary>
        /// Each read allocates a new array holding the iOS and Restrictions category names, in that
        /// order.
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
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        /// <summary>
        /// The value name is a literal, kept out of resources so that localization cannot change
        /// it. It differs from every other ValueName in this set.
        /// </summary>
        protected override string ValueName
        {
            get { return "allowGameCenter"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_EXPLAIN); }
        }
        #endregion
    }
}
