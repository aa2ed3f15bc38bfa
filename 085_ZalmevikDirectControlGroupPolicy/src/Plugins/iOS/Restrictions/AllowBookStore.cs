/*
 * Defines the iOS bookstore restriction by overriding BooleanPolicyBase getters with a fixed Id,
 * categories, resource text, shared icons and key and value names; with no HelpPage override, the
 * base class's HelpPage applies.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowBookstore : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            // Lowercase GUID-format Id returned verbatim; it differs from every other Id in this
            // set.
            get { return "{68cb8fff-590a-4ff0-b5f6-b8f78aac6297}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            // The resource names spell BOOK_STORE as two words while the value name below spells
            // bookstore as one; each must be kept exactly as it stands.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // Same inherited key as every restriction shown, so allowBookstore alone separates
            // this value from the others.
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "allowBookstore"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EXPLAIN); }
        }
        #endregion      // BooleanPolicy Setup
    }
}
