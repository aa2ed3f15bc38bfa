/*
 * Provides the constant description of the iOS restriction named allowFindMyFriendsModification as
 * a boolean policy. Its identity, its placement under iOS then Restrictions, its localized texts,
 * icons, storage key and help page all come from getters that keep no state.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowFindMyFriendsModification : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{CFB0759E-0F3A-4E0E-A4DE-D37DC698E36A}"; }
        }

        #region Properties

        /// <summary>
        /// Returns a fresh two-element array on each call: index 0 holds the iOS category name and
        /// index 1 the Restrictions name.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_IOS, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        /// <summary>
        /// Title is resolved through Resx.GetString with a lambda pointing at the resource
        /// property. This is a different path from the direct Properties.Resources reads that
        /// PropertiesTitle and ValueLabel use.
        /// </summary>
        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_VALUE_LABEL; }
        }
        /// <summary>
        /// This is the same KEY_NAME_RESTRICTION key that every class here returns.
        /// </summary>
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        protected override string ValueName
        {
            get { return "allowFindMyFriendsModification"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_EXPLAIN); }
        }
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_FIND_MY_FRIENDS_MODIFICATION; }
        }
        #endregion
    }
}
