/*
 * Describes the iOS lock-screen Today view restriction as a boolean policy. Every getter returns
 * fixed data: the braced Id, the iOS-then-Restrictions category pair, resource-backed texts, the
 * shared restriction icons and key, the value name allowLockScreenTodayView and a help page
 * constant.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowLockScreenTodayView : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{85C4795D-9C7B-4138-9C21-0D14E9F67FAF}"; }
        }

        #region Properties

        /// <summary>
        /// Because a new array is built on each read, callers can modify the result without
        /// affecting this class.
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
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_TITLE); }
        }

        /// <summary>
        /// Unlike Title and ExplainText, which go through Resx.GetString, this reads
        /// Properties.Resources directly.
        /// </summary>
        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        protected override string ValueName
        {
            get { return "allowLockScreenTodayView"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_EXPLAIN); }
        }
        /// <summary>
        /// Taken by its full name from Zalmevik.DirectControl.Util.HelpPage, which supplies one
        /// constant for each restriction class here that overrides HelpPage.
        /// </summary>
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_LOCK_SCREEN_TODAY_VIEW; }
        }
        #endregion
    }
}
