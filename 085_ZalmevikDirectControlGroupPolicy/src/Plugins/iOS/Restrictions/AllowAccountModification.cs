/*
 * Supplies the fixed text, icons, names and Id that BooleanPolicyBase needs for one iOS
 * restriction, each through a getter that computes its value on every call, so instances keep no
 * state of their own.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAccountModification : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            get { return "{676F58A1-6DCF-48C2-A9B8-49DE8B4A61D9}"; }
        }

        public override string[] Category
        {
            // A fresh two-element array is built on each read, iOS category first and restrictions
            // second, so a caller that edits it cannot change what later reads return.
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // Returned verbatim; it is the class name with its first letter lowered, and since
            // KeyName is shared it is the only name part that differs between these restriction
            // classes.
            get { return "allowAccountModification"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_EXPLAIN); }
        }

        public override string HelpPage
        {
            // The type is fully qualified because inside this class the bare name HelpPage means
            // the property being overridden, not the Util type.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_ACCOUNT_MODIFICATION; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
