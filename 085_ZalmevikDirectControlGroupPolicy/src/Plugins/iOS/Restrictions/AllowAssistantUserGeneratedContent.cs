/*
 * Declares the iOS restriction on assistant user generated content as a BooleanPolicyBase subclass
 * whose getters return constants, inherited icons and resource text, recomputed on every read.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// No access modifier, so the class is internal; the attribute tags it as a
    /// PolicyClass.Computer plugin.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAssistantUserGeneratedContent : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            get { return "{7C5C7731-CE61-49A6-B98E-CBCD65C62E7C}"; }
        }

        public override string[] Category
        {
            // Two entries in fixed order, iOS first, in a new array per call so a caller's edits
            // stay local.
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // The key name is the inherited KEY_NAME_RESTRICTION shared by all restriction classes
            // shown; KeyName is public while ValueName is protected.
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "allowAssistantUserGeneratedContent"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_EXPLAIN); }
        }

        public override string HelpPage
        {
            // Util.HelpPage is written out in full since the short name would resolve to this
            // overriding property.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_ASSISTANT_USER_GENERATED_CONTENT; }
        }
        #endregion      // BooleanPolicy Setup
    }
}
