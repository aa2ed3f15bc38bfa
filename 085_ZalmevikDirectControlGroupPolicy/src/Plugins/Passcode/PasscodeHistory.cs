/*
 * Declares a computer-scope passcode policy holding a whole number, "pinHistory", bounded 1 to 50
 * with default 3 through NumericPolicyBase overrides. Like MaxFailedAttempts, it writes under the
 * literal path plus "iOSSettings\Passcode". It pairs an IsShowLabel check on CCModeEnable with the
 * ignored-mode label text, whereas the other two classes with that check use the enforced-mode
 * text.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class PasscodeHistory : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{5FF6279D-1F81-464D-8C02-65F9FFF43841}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_PASSCODE }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_PASSCODE_HISTORY_TITLE; }
        }

        protected override string LabelText
        {
            get { return Resources.POLICY_KNOX_ENABEL_CC_MODE_IGNORED_DESCRIPTION; }
        }
        /// <summary>
        /// Shows the note only when the QuavilorKnoxSettings string value CCModeEnable equals "1".
        /// </summary>
        protected override bool IsShowLabel(RegistryKey reg)
        {
            // Requires a non-null reg. An absent QuavilorKnoxSettings subkey yields null here, and
            // the method returns false without reading any value.
            RegistryKey knoxSettings = reg.OpenSubKey("QuavilorKnoxSettings");
            if (knoxSettings != null)
            {
                foreach (string name in knoxSettings.GetValueNames())
                {
                    // A string CCModeEnable of "1" returns true on the spot. A stored "01" or " 1"
                    // fails the exact string comparison and leads to false.
                    if ((name == "CCModeEnable") &&
                        (knoxSettings.GetValue(name) as string == "1"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSCODE_HISTORY_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }
        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }
        public override string KeyName
        {
            // Same literal root and SubKeyName as MaxFailedAttempts, so ValueName alone tells
            // "pinHistory" from "maxFailedAttempts" there.
            get { return "Software\\Policies\\Zalmevik"; }
        }
        protected override string SubKeyName
        {
            get { return "iOSSettings\\Passcode"; }
        }
        protected override string ValueName
        {
            get { return "pinHistory"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_PASSCODE_HISTORY_EXPLAIN; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSCODE_HISTORY_VALUE_LABEL; }
        }

        /// <summary>
        /// Accepts 1 to 50 with default 3, which lies inside that range.
        /// </summary>
        protected override int Maximum
        {
            get { return 50; }
        }
        protected override int Minimum
        {
            get { return 1; }
        }
        protected override int Default
        {
            get { return 3; }
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_PASSCODE_HISTORY; }
        }
    }
}
