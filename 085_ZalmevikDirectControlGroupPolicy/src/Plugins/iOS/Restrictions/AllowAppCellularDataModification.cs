/*
 * Defines the iOS restriction on changing app cellular data use by overriding BooleanPolicyBase
 * with getters that return constants or resource strings, storing nothing between calls.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAppCellularDataModification : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            get { return "{1ADF3B75-C5F9-4187-9D14-429D3ADBFBB5}"; }
        }

        public override string[] Category
        {
            // Builds a new array every time, ordered iOS category then restrictions category,
            // matching every other restriction in this set.
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_TITLE); }
        }

        public override string PropertiesTitle
        {
            // PropertiesTitle and ValueLabel return the resource property directly, while Title
            // and ExplainText pass a lambda to Resx.GetString.
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // Literal value name allowAppCellularDataModification; it equals the class name with a
            // lowercase first letter.
            get { return "allowAppCellularDataModification"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_EXPLAIN); }
        }

        public override string HelpPage
        {
            // Qualified with the full namespace because the unqualified name HelpPage here refers
            // to the property being overridden.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_APP_CELLULAR_DATA_MODIFICATION; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
