using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    /// <summary>
    /// MaximumNumericSequenceLength policy as specified in the Quavilor SAFE documentation
    /// </summary>
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class MaximumNumericSequenceLength : NumericPolicyBase
    {
        /// <summary>
        /// The allowed range is 1 to 16 with a default of 5, the same as the character sequence
        /// policy.
        /// </summary>
        private const int MAX_LENGTH = 16;
        private const int MIN_LENGTH = 1;
        private const int DEFAULT = 5;

        /// <summary>
        /// Policy unique Id
        /// </summary>
        public override string Id
        {
            // Keep this Id unchanged once shipped; stored settings are matched to the plug-in by
            // it.
            get { return "{9D7092DF-A57D-4C6C-B570-F72E9E2CBA15}"; }
        }

        /// <summary>
        /// Policy category
        /// </summary>
        public override string[] Category
        {
            get
            {
                // Three-level path placing the policy in the advanced passcode branch.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_PASSCODE,
                    Resources.POLICY_CATEGORY_ADVANCED_PASSCODE
                };
            }
        }

        /// <summary>
        /// Policy title
        /// </summary>
        public override string Title
        {
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_TITLE; }
        }

        /// <summary>
        /// Policy properties title
        /// </summary>
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_PROPERTIES_TITLE; }
        }
        /// <summary>
        /// Get the 16x16 pixel icon for this snap-in.
        /// </summary>
        public override string SmallIcon
        {
            get { return PasscodeSettings_16x16; }
        }

        /// <summary>
        /// Get the 32x32 pixel icon for this snap-in.
        /// </summary>
        public override string LargeIcon
        {
            get { return PasscodeSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // Shares the password key with the other password policies; the value name must be
            // unique among them.
            get { return KEY_NAME_SAFE_PASSWORD; }
        }
        /// <summary>
        /// Gets the name of the value that this policy modifies
        /// </summary>
        protected override string ValueName
        {
            // This stored value name must stay fixed, or earlier settings are not read back.
            get { return "MaximumNumericSequenceLength"; }
        }

        protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_MaximumNumericSequenceLength; }
        }

        protected override int Maximum
        {
            // Upper limit of the entry range; 16 is the largest accepted value.
            get { return MAX_LENGTH; }
        }
        protected override int Minimum
        {
            // A minimum of 1 keeps zero and negative values outside the accepted range.
            get { return MIN_LENGTH; }
        }
        protected override int Default
        {
            // Default 5 sits within the range 1 to 16.
            get { return DEFAULT; }
        }
    }
}
