/*
 * Describes the iOS restriction on using the assistant while locked via BooleanPolicyBase
 * overrides; it overrides no HelpPage, so the base class's member applies.
 */
using System.Text;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    /// <summary>
    /// Internal by default; the attribute gives it PolicyClass.Computer like the other restrictions
    /// here.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAssistantWhileLocked : BooleanPolicyBase
    {
        #region Public Properties

        public override string Id
        {
            // The Id uses lowercase hex digits, unlike the uppercase Ids of most other classes
            // shown; it is returned as written.
            get { return "{64cc7cb3-912e-4374-9ea5-ab73da03f799}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Properties.Resources.POLICY_CATEGORY_IOS, 
                                        Properties.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_TITLE); }
        }

        public override string PropertiesTitle
        {
            // Read straight from the resource property, without the Resx.GetString lambda used for
            // Title and ExplainText.
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        protected override string ValueName
        {
            // The value name is the class name with a lowercase first letter.
            get { return "allowAssistantWhileLocked"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_EXPLAIN); }
        }
        #endregion      // BooleanPolicy Setup
    }
}
