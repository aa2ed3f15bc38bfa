/*
 * Defines the AllowUsbMediaPlayer on/off restriction for the computer policy class as
 * BooleanPolicyBase overrides. Each override returns a constant, a CDG resource string or an
 * inherited name. With no fields and no getter depending on another, the members can be read in
 * any order.
 */
using Zalmevik.DirectControl.Util;
using CDG = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowUsbMediaPlayer : BooleanPolicyBase
    {
        public override string Id
        {
            get { return @"{2502E1A4-292C-4573-888B-A01CB6B577A0}"; }
        }

        public override string[] Category
        {
            // A new two-element array on every read, the safe category first and then the
            // restrictions category, so edits to a returned array do not persist.
            get { return new string[] { CDG.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, CDG.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
    
        public override string Title
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_PROPERTIES_TITLE; }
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
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_RESTRICTION; }
        }

        protected override string ValueName
        {
            // Value name under the shared restriction key; it matches the class name only by
            // spelling.
            get { return "AllowUsbMediaPlayer"; }
        }

        protected override string ExplainText
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_EXPLAIN; }
        }

        public override string HelpPage
        {
            // The Util class is named in full since HelpPage alone refers to this property.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_USB_MEDIA_PLAYER; }
        }
    }
}
