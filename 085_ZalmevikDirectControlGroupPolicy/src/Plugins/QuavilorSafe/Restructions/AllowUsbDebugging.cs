/*
 * Declares the AllowUsbDebugging on/off restriction for the computer policy class through
 * BooleanPolicyBase overrides that return constants and resource strings. Unlike the other
 * single-value restrictions in these files, it also overrides DefaultValue.
 */
using Zalmevik.DirectControl.Util;
using CDG = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowUsbDebugging : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID, distinct from the Id of every other policy class in these files.
            get { return @"{DF860523-F20D-44B1-AC48-75CB11E2FEF1}"; }
        }

        public override string[] Category
        {
            get { return new string[] { CDG.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, CDG.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
    
        public override string Title
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_TITLE; }
        }

        /// <summary>
        /// Returns false. This is the only class in these files that overrides DefaultValue, so
        /// each of the others uses whatever the base class supplies.
        /// </summary>
        protected override bool DefaultValue
        {
            get { return false; }
        }

        public override string PropertiesTitle
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_PROPERTIES_TITLE; }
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
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_RESTRICTION; }
        }

        /// <summary>
        /// Value name under the shared restriction key, unique among the restrictions here.
        /// </summary>
        protected override string ValueName
        {
            get { return "AllowUsbDebugging"; }
        }

        protected override string ExplainText
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_EXPLAIN; }
        }

        public override string HelpPage
        {
            // Qualified in full because the bare name HelpPage in this class means this property.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_USB_DEBUGGING; }
        }
    }
}
