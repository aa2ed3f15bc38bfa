/*
 * Defines the AllowSettingsChanges on/off restriction for the computer policy class. Every member
 * is a BooleanPolicyBase override that returns a constant, a resource string or an inherited name,
 * so the class keeps no state. It shares its category, icons and key with the other restriction
 * classes here and differs only in GUID, texts, help page and value name.
 */
using Zalmevik.DirectControl.Util;
using CDG = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowSettingsChanges : BooleanPolicyBase
    {
        public override string Id
        {
            get { return @"{11CAC2F7-9C85-4026-B2D9-F0CA0AEB98B3}"; }
        }

        public override string[] Category
        {
            // A new two-element array on each read, the safe category first and then the
            // restrictions category, so changing a returned element never alters a later result.
            get { return new string[] { CDG.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, CDG.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
    
        public override string Title
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "AllowSettingsChanges"; }
        }

        protected override string ExplainText
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_EXPLAIN; }
        }

        public override string HelpPage
        {
            // Fully qualified because inside this class the bare name HelpPage means this
            // property, not the Util class.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_SETTINGS_CHANGES; }
        }
    }
}
