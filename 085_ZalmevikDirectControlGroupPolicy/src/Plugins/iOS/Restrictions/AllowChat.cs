/*
 * Supplies the iOS chat restriction's Id, category path, localized strings, icons and key and
 * value names as BooleanPolicyBase overrides; HelpPage is not overridden, so the base class's
 * member applies.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowChat : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            // Constant uppercase GUID-format Id, unique among the restriction classes shown.
            get { return "{D1AF2CF8-C6DD-4DCB-AEA5-86E79F7C1943}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CHAT_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CHAT_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            // Icons come from inherited RestrictionsSettings members, shared with all the
            // restriction classes here.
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CHAT_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // Returns the inherited KEY_NAME_RESTRICTION, as every restriction here does; the
            // value name below is what is specific to chat.
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "allowChat"; }
        }

        protected override string ExplainText
        {
            // The explain text is fetched through Resx.GetString with a lambda naming the resource
            // property rather than reading it directly.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CHAT_EXPLAIN); }
        }

        #endregion      // BooleanPolicy Setup
    }
}
