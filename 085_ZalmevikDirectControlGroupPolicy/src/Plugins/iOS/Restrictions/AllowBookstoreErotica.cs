/*
 * Declares the iOS bookstore erotica restriction through BooleanPolicyBase overrides that return
 * constants and resource text on each call; it overrides no HelpPage.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// Internal, as no access modifier is written; the attribute marks it PolicyClass.Computer.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowBookstoreErotica : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            get { return "{be1ec2f8-7308-4b49-91b0-025acb84619f}"; }
        }

        public override string[] Category
        {
            // Each read allocates a new array holding the iOS and restrictions category names in
            // that order.
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            // Title and ExplainText go through Resx.GetString with a lambda over the resource
            // property; PropertiesTitle and ValueLabel do not.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // allowBookstoreErotica extends the allowBookstore value name of the bookstore
            // restriction, both under the shared restriction key.
            get { return "allowBookstoreErotica"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_EXPLAIN); }
        }
        #endregion      // BooleanPolicy Setup
    }
}
