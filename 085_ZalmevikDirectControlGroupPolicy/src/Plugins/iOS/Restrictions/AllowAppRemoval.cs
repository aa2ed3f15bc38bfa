/*
 * Describes the iOS app removal restriction through BooleanPolicyBase overrides that return
 * constants and resource text; it overrides no HelpPage, so whatever BooleanPolicyBase gives for
 * HelpPage applies.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// Internal by default since no access modifier is given; the attribute carries
    /// PolicyClass.Computer.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAppRemoval : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            get { return "{92AC33C6-1E08-4574-B7CE-D6C02A31445D}"; }
        }

        public override string[] Category
        {
            // Returns a newly allocated array on each call, so callers may keep or change it
            // without affecting other reads.
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // Returned as written; with KeyName shared, allowAppRemoval is the part of the key and
            // value names unique to this class.
            get { return "allowAppRemoval"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_EXPLAIN); }
        }

        #endregion      // BooleanPolicy Setup
    }
}
