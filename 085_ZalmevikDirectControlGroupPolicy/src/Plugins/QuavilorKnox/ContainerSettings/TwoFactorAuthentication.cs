/*
 * Declares a computer-class on/off policy that BooleanPolicyBase stores as the value
 * EnforceMultifactorAuthentication under KEY_NAME_KNOX. The class supplies only identity,
 * categories, strings and icons; all reading and writing happens in the base. The stored name
 * differs from the class name, so registry data is found by ValueName, not by the class.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings
{
    [PolicyPlugin(PolicyClass.Computer)]
    class TwoFactorAuthentication : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{E6EF97BB-55B6-4EB1-A2BA-0F4265DCF714}"; }
        }

        public override string[] Category
        {
            // Four category entries: the two Knox container ones the other container policies use,
            // then the passcode and advanced passcode ones, in that order.
            get { return new[] {Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Resources.POLICY_CATEGORY_PASSCODE, Resources.POLICY_CATEGORY_ADVANCED_PASSCODE}; }
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            // Icons are given as resource names, a 16x16 and a 32x32 variant of the same image.
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }

        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX; }
        }

        protected override string ValueName
        {
            // Anything reading this setting from the registry has to use this name, not the policy
            // title.
            get { return "EnforceMultifactorAuthentication"; }
        }
        
        protected override string ExplainText
        {
            get { return Resources.POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_EXPLAIN; }
        }
    }
}
