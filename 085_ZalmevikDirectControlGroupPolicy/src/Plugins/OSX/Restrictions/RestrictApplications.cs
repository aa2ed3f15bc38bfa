/*
 * Defines a computer-scope boolean policy whose flag is the value "appRestriction" under the same
 * OSX restriction key as the eject and system-preferences policies. Only metadata and the registry
 * location are given here, and the toggle behaviour is inherited from BooleanPolicyBase.
 */
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class RestrictApplications : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{40A14D89-D054-4657-A692-BAB9F20B37BC}"; }
        }

        public override string[] Category
        {
            get
            {
                // Two-level category, OSX then Restrictions, which places this policy beside
                // RestrictSystemPreferences rather than under the media entry.
                return new string[] { Properties.Resources.POLICY_CATEGORY_OSX, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // Shared base constant, so several restriction flags live as separate values in one
            // key and are told apart only by ValueName.
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        protected override string ValueName
        {
            // Value name written as a literal; changing it points the policy at a different
            // registry value in the shared key.
            get { return "appRestriction"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_RESTRICT_APPLICATIONS; }
        }
    }
}
