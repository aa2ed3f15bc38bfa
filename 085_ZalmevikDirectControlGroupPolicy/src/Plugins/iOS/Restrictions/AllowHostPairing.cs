/*
 * Defines the iOS host pairing restriction as a BooleanPolicyBase subclass with no fields, whose
 * getters return its Id, category path, resource text, icons, key and value names and help page.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowHostPairing : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            // Fixed uppercase GUID-format Id, different from each other restriction's Id in this
            // set.
            get { return "{C6C999EE-F71B-4055-879F-D89FEF3F9E69}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            // Title goes through Resx.GetString with a lambda that names the resource property;
            // PropertiesTitle below reads the property directly.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // Shared inherited key KEY_NAME_RESTRICTION; allowHostPairing below is the part
            // specific to this restriction.
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "allowHostPairing"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_EXPLAIN); }
        }

        public override string HelpPage
        {
            // Util.HelpPage is spelled out in full because HelpPage alone here refers to the
            // property being overridden.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_HOST_PAIRING; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
