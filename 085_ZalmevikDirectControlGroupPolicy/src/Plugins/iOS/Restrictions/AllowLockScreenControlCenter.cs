/*
 * Describes the iOS lock-screen Control Center restriction as a boolean policy. Every override
 * returns a literal, an inherited constant or a resource string, and the class has no fields, so
 * its instances are interchangeable.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowLockScreenControlCenter : BooleanPolicyBase
    {
        /// <summary>
        /// A braced GUID-format literal. Each restriction class here returns its own Id, and a
        /// copied class needs a fresh one to stay distinct.
        /// </summary>
        public override string Id
        {
            get { return "{6B9F122B-7428-44AE-829C-FDF5117BA92F}"; }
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
        /// Only Title and ExplainText are routed through Resx.GetString; the other text members
        /// read Properties.Resources directly.
        /// </summary>
        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        /// <summary>
        /// This is the class name in camel case. It sits beside the two other lock-screen value
        /// names, allowLockScreenNotificationsView and allowLockScreenTodayView.
        /// </summary>
        protected override string ValueName
        {
            get { return "allowLockScreenControlCenter"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_EXPLAIN); }
        }
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_LOCK_SCREEN_CONTROL_CENTER; }
        }
        #endregion
    }
}
