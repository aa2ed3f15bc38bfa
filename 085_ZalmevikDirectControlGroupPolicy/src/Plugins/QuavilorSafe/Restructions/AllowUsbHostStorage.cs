/*
 * Declares the AllowUsbHostStorage on/off restriction for the computer policy class. Every member
 * overrides BooleanPolicyBase and returns fixed data: a GUID, a two-part category, CDG resource
 * texts, the inherited restriction icons and key, and a literal value name. There are no fields,
 * so reads share no state and need no order.
 */
using Zalmevik.DirectControl.Util;
using CDG = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowUsbHostStorage : BooleanPolicyBase
    {
        public override string Id
        {
            get { return @"{368E1CB5-ACA1-48E8-9E3C-DB6A5F64973D}"; }
        }

        public override string[] Category
        {
            // Built fresh on every read, so a caller that alters an element does not affect the
            // next call.
            get { return new string[] { CDG.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, CDG.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
    
        public override string Title
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_PROPERTIES_TITLE; }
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
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_RESTRICTION; }
        }

        protected override string ValueName
        {
            // Value name under the shared key; it differs from the names of the other
            // restrictions, which all use the same key.
            get { return "AllowUsbHostStorage"; }
        }

        protected override string ExplainText
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_USB_HOST_STORAGE; }
        }
    }
}
