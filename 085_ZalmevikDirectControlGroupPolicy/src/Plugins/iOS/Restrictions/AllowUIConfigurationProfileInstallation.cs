/*
 * Declares a computer-class iOS restriction through BooleanPolicyBase overrides. These return a
 * lowercase GUID Id, the iOS and Restrictions category path, localized strings, the restriction
 * icons, the restriction key and the value name allowUIConfigurationProfileInstallation. The
 * resource keys it reads leave out the UI part that appears in the class and value names. It has
 * no HelpPage override.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowUIConfigurationProfileInstallation : BooleanPolicyBase
    {
        public override string Id
        {
            // The GUID is in lowercase and returned unchanged.
            get { return "{af481c77-b0e9-40d1-b088-108d9c8b3b55}"; }
        }

        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Resources.POLICY_CATEGORY_IOS,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get
            {
                // The resource key is ..._ALLOW_CONFIGURATION_PROFILE_INSTALLATION_TITLE, without
                // UI, unlike the class name.
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // Value name literal, which keeps the UI part.
            get { return "allowUIConfigurationProfileInstallation"; }
        }

        protected override string ExplainText
        {
            // No HelpPage override follows, so the inherited HelpPage applies.
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_EXPLAIN); }
        }
    }
}
