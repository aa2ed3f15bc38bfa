/*
 * Declares a computer-scope on/off policy in the passcode category by overriding BooleanPolicyBase
 * members with fixed strings: a GUID, resource texts, embedded icon paths, and the value name
 * "allowSimple" under KEY_NAME_PASSCODE. It holds no state and has no logic of its own.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AllowSimple : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{A83BC127-F261-4028-AF51-3937F4B7A796}"; }
        }
        public override string[] Category
        {
            // Builds a fresh two-element array on each read, with the root category first and
            // passcode second, so no caller can alter a shared instance.
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_PASSCODE }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_PASSCODE_ALLOW_SIMPLE_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSCODE_ALLOW_SIMPLE_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }
        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSCODE_ALLOW_SIMPLE_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // AutoLock, LockGracePeriod and MaxAge use the same key constant and none of the four
            // sets a SubKeyName, so only ValueName tells their values apart.
            get { return KEY_NAME_PASSCODE; }
        }
        protected override string ValueName
        {
            get { return "allowSimple"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_PASSCODE_ALLOW_SIMPLE_EXPLAIN; }
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_ALLOW_SIMPLE; }
        }
    }
}
