using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    /// <summary>
    /// MinimumCharacterChangeLength policy as specified in the Quavilor SAFE documentation
    /// </summary>
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class MinimumCharacterChangeLength : NumericPolicyBase
    {
        /// <summary>
        /// The allowed range is 1 to 16 with a default of 3, so the default always lies inside the
        /// range.
        /// </summary>
        private const int MAX_LENGTH = 16;
        private const int MIN_LENGTH = 1;
        private const int DEFAULT = 3;

        /// <summary>
        /// Policy unique Id
        /// </summary>
        public override string Id
        {
            // Keep this Id unchanged after release; stored settings are matched to the plug-in
            // through it.
            get { return "{E31A4570-186E-4163-AFBF-836EFE9C6F4D}"; }
        }

        /// <summary>
        /// Policy category
        /// </summary>
        public override string[] Category
        {
            get
            {
                // Unlike the sequence-length policies, this one sits directly in the passcode
                // branch, not the advanced one.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_PASSCODE
                };
            }
        }

        /// <summary>
        /// Policy title
        /// </summary>
        public override string Title
        {
            get { return Resources.POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_TITLE; }
        }

        /// <summary>
        /// Policy properties title
        /// </summary>
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // Shares the password key with the other password policies; the value name must be
            // unique under it.
            get { return KEY_NAME_SAFE_PASSWORD; }
        }
        /// <summary>
        /// Gets the name of the value that this policy modifies
        /// </summary>
        protected override string ValueName
        {
            // This stored value name must stay fixed, or earlier settings are not read back.
            get { return "MinimumCharacterChangeLength"; }
        }

        protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_MinimumCharacterChangeLength; }
        }

        protected override int Maximum
        {
            // Upper limit of the entry range; values above 16 are outside it.
            get { return MAX_LENGTH; }
        }
        protected override int Minimum
        {
            // A minimum of 1 keeps zero and negative values outside the accepted range.
            get { return MIN_LENGTH; }
        }
        protected override int Default
        {
            // Offered when no value is set; 3 lies within the range 1 to 16.
            get { return DEFAULT; }
        }
    }
}
