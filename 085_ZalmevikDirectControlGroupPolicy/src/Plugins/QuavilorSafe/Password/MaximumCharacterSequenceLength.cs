using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    /// <summary>
    /// MaximumCharacterSequenceLength policy as specified in the Quavilor SAFE documentation
    /// </summary>
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class MaximumCharacterSequenceLength : NumericPolicyBase
    {
        /// <summary>
        /// The allowed range is 1 to 16 with a default of 5; changing the limits must keep the
        /// default inside them.
        /// </summary>
        private const int MAX_LENGTH = 16;
        private const int MIN_LENGTH = 1;
        private const int DEFAULT = 5;

        /// <summary>
        /// Policy unique Id
        /// </summary>
        public override string Id
        {
            // Keep this Id unchanged once shipped; existing Group Policy objects refer to it.
            get { return "{68707B52-5BA8-40FD-809E-E0DF984BFBE7}"; }
        }

        /// <summary>
        /// Policy category
        /// </summary>
        public override string[] Category
        {
            get
            {
                // Three-level path placing the policy in the advanced passcode branch, as with the
                // numeric sequence length.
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
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_TITLE; }
        }

        /// <summary>
        /// Policy properties title
        /// </summary>
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // Shares the password key with the other password policies; the value name must not
            // clash.
            get { return KEY_NAME_SAFE_PASSWORD; }
        }
        /// <summary>
        /// Gets the name of the value that this policy modifies
        /// </summary>
        protected override string ValueName
        {
            // This stored value name must stay fixed, or saved settings are not found.
            get { return "MaximumCharacterSequenceLength"; }
        }

        protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_MaximumCharacterSequenceLength; }
        }

        protected override int Maximum
        {
            // Upper limit of the entry range, the same 16 as the numeric sequence policy.
            get { return MAX_LENGTH; }
        }
        protected override int Minimum
        {
            // A minimum of 1 keeps zero outside the accepted range.
            get { return MIN_LENGTH; }
        }
        protected override int Default
        {
            // Default 5 sits inside the range 1 to 16.
            get { return DEFAULT; }
        }
    }
}
