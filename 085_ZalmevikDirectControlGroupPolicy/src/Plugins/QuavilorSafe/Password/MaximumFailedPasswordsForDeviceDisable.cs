using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    /// <summary>
    /// MaximumFailedPasswordsForDeviceDisable policy as specified in the Quavilor SAFE documentation
    /// </summary>
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class MaximumFailedPasswordsForDeviceDisable : NumericPolicyBase
    {
        /// <summary>
        /// Policy unique Id
        /// </summary>
        public override string Id
        {
            // Keep this Id fixed after release; stored settings are tied to the plug-in by it.
            get { return "{9280F93A-1965-4DCF-AA23-7F5AAC965EA9}"; }
        }

        /// <summary>
        /// Policy category
        /// </summary>
        public override string[] Category
        {
            get
            {
                // Sits directly in the passcode branch, alongside the other failed-attempt
                // setting.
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
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_TITLE; }
        }

        /// <summary>
        /// Policy properties title
        /// </summary>
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // Shares the password key with the other password policies; only the value name
            // separates them.
            get { return KEY_NAME_SAFE_PASSWORD; }
        }
        /// <summary>
        /// Gets the name of the value that this policy modifies
        /// </summary>
        protected override string ValueName
        {
            // This stored value name must stay fixed, or settings already written will no longer
            // be read.
            get { return "MaximumFailedPasswordsForDeviceDisable"; }
        }

        protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_MaximumFailedPasswordsForDeviceDisable; }
        }

        /// <summary>
        /// Only the upper limit is overridden, and it is the largest int, so any count up to that
        /// is accepted; the minimum and default come from the base class.
        /// </summary>
        protected override int Maximum
        {
            get { return int.MaxValue; }
        }
    }
}
