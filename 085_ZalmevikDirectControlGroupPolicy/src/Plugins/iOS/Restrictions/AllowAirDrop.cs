/*
 * Declares the AirDrop restriction for iOS as a BooleanPolicyBase subclass whose overrides return
 * fixed strings, shared icons and localized resource text on each read.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAirDrop : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            // The Id is a constant GUID-format string; each restriction class shown here returns a
            // different one.
            get { return "{144B58C7-C947-4FC4-9025-3F9B649F9138}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_AIR_DROP_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_AIR_DROP_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            // Both icon getters return inherited RestrictionsSettings members, the 16x16 one for
            // SmallIcon and the 32x32 one for LargeIcon, shared by every restriction shown.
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_AIR_DROP_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // KEY_NAME_RESTRICTION is inherited and returned by all the restriction classes shown,
            // so among key and value names only ValueName, here allowAirDrop, differs.
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "allowAirDrop"; }
        }

        protected override string ExplainText
        {
            // ExplainText, like Title, is fetched through Resx.GetString with a lambda rather than
            // read from the resource property directly.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_AIR_DROP_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_AIR_DROP; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
