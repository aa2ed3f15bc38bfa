/*
 * Defines the iOS diagnostic-submission restriction as a boolean policy through constant overrides
 * of BooleanPolicyBase. Unlike most classes in this set, it does not override HelpPage, so
 * whatever the base class provides for HelpPage is used.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowDiagnosticSubmission : BooleanPolicyBase
    {
        /// <summary>
        /// The Id uses lower-case hex digits, as AllowGameCenter's does, while the other classes
        /// here use upper case.
        /// </summary>
        public override string Id
        {
            get { return "{43c35354-7fa4-4c9c-a06d-37515df1c055}"; }
        }

        #region Properties

        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_IOS, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_TITLE); }
        }

        /// <summary>
        /// Read straight from Properties.Resources, without the Resx.GetString wrapper that Title
        /// and ExplainText use.
        /// </summary>
        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }
        /// <summary>
        /// ValueLabel is protected, so only this class and its base hierarchy can read it.
        /// </summary>
        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        protected override string ValueName
        {
            get { return "allowDiagnosticSubmission"; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_EXPLAIN); }
        }

        #endregion
    }
}
