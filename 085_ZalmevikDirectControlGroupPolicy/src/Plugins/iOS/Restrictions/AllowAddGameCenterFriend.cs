/*
 * Describes the Game Center friend restriction for iOS by overriding BooleanPolicyBase members
 * with constants and resource lookups, all read through getters that hold no state.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// With no access modifier the class is internal to its assembly; the attribute tags it with
    /// PolicyClass.Computer.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAddGameCenterFriend : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            get { return "{251CFCF1-EE79-4A86-81EE-8A88D28FD9D4}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            // Title goes through Resx.GetString with a lambda naming the resource property,
            // whereas PropertiesTitle below returns the resource string directly.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        #endregion // Public Properties

        #region BooleanPolicy Setup

        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // The value name reads allowAddingGameCenterFriends, which differs in wording from the
            // class name, so it cannot be derived from the class name and must be kept as written.
            get { return "allowAddingGameCenterFriends"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_EXPLAIN); }
        }

        public override string HelpPage
        {
            // Points at GP_ALLOW_ADD_GAME_CENTER; the Util namespace is named in full because
            // HelpPage alone would resolve to this property.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_ADD_GAME_CENTER; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
