/*
 * Declares a computer-level policy that holds one string, registered through PolicyPluginAttribute
 * and built on StringPolicyBase, which owns the editing and storage logic. This class supplies
 * constant strings and two switches. It lists three categories, adding the advanced passcode
 * group. It also overrides ErrMsgEmpty and ValidateRegex, which none of the on/off policies in
 * this document touch.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class PasswordPattern : StringPolicyBase
    {
        private const string ITEM_VALUE_NAME_PREFIX = "Setting";

        /// <summary>
        /// Policy unique Id
        /// </summary>
        public override string Id
        {
            // Fixed GUID string, distinct from every other policy Id in this document.
            get { return "{5C1D3E51-4F69-4944-80CB-2DE163A6ED2E}"; }
        }

        /// <summary>
        /// Policy category
        /// </summary>
        public override string[] Category
        {
            get
            {
                // Three entries here against two in the on/off password policies; a fresh array on
                // each get keeps a caller from changing later results.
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
            get { return Resources.POLICY_PASSWORD_SAFE_PasswordPattern_TITLE; }
        }

        /// <summary>
        /// Policy properties title
        /// </summary>
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_PasswordPattern_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_PASSWORD_SAFE_PasswordPattern_VALUE_LABEL; }
        }
        
        protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_PasswordPattern_EXPLAIN; }
		}
        
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_PasswordPattern; }
        }

        public override string KeyName
        {
            // Same key constant as the other password policies in this document; among them,
            // ValueName is the only part of the key/value pair that differs.
            get { return KEY_NAME_SAFE_PASSWORD; }
        }
        /// <summary>
        /// Gets the name of the value that this policy modifies
        /// </summary>
        protected override string ValueName
        {
            get { return "PasswordPattern"; }
        }

        protected override string ErrMsgEmpty
        {
            // Replaces the base class's empty-entry message with one specific to the password
            // pattern; the wording itself lives in Resources.
            get { return Resources.POLICY_PASSWORD_SAFE_PASSWORD_PATTERN_VALIDATE_EMPTY; }
        }

        protected override bool ValidateRegex
        {
            // Constant true, so every instance turns on the base class's ValidateRegex switch;
            // what that check does is decided in StringPolicyBase.
            get { return true; }
        }
    }
}
