/*
 * Describes the iOS restriction on using a fingerprint to unlock, overriding BooleanPolicyBase
 * members with getters that return constants, inherited icons and resource strings on every call.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// The class is internal since no access modifier is given; PolicyClass.Computer is set through
    /// the attribute.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowFingerprintForUnlock : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            get { return "{3BDAFBDE-D332-4368-AE02-727830C0B755}"; }
        }

        public override string[] Category
        {
            // A new array per read, iOS category then restrictions category, so callers cannot
            // alter it for others.
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_PROPERTIES_TITLE; }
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
            // The value label is read directly from its resource property, not through
            // Resx.GetString as Title and ExplainText are.
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // allowFingerprintForUnlock matches the class name with a lowercase first letter.
            get { return "allowFingerprintForUnlock"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_EXPLAIN); }
        }

        public override string HelpPage
        {
            // Namespace-qualified because the bare HelpPage name inside this class means the
            // property itself.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_FINGERPRINT_FOR_UNLOCK; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
