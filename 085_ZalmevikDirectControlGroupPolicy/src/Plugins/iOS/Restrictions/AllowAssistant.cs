/*
 * Provides the iOS assistant restriction's Id, categories, localized texts, icons, key and value
 * names and help page by overriding BooleanPolicyBase getters that keep no state.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAssistant : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            // A fixed GUID-format Id, distinct from the Id of every other restriction class shown.
            get { return "{87A45782-0243-4138-ABD5-AF7D593168CF}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            // Resx.GetString receives a lambda that names the resource property, not the string
            // itself; the same pattern is used for ExplainText.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // allowAssistant is paired with the shared KEY_NAME_RESTRICTION; the related assistant
            // restrictions use longer value names starting with the same words.
            get { return "allowAssistant"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_EXPLAIN); }
        }

        public override string HelpPage
        {
            // Full namespace is required because HelpPage by itself would bind to the property
            // this getter belongs to.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_ASSISTANT; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
