/*
 * Declares an on/off computer policy under Quavilor Safe and Bluetooth that names
 * LimitedDiscoverableState as its value beneath KEY_NAME_SAFE_BLUETOOTH. Reading, writing and the
 * enabled state are left to BooleanPolicyBase. This class provides only the identifier, category
 * path, display text, value name and help page.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Bluetooth
{
    [PolicyPlugin(PolicyClass.Computer)]
    class LimitedDiscoverableState : BooleanPolicyBase
    {
        /// <summary>
        /// Constant identifier, unlike that of any other plugin in these files.
        /// </summary>
        public override string Id
        {
            get { return "{D932E8DA-DCE6-4DF5-872C-6A00DC060C03}"; }
        }

        /// <summary>
        /// Returns a freshly built array each time, so altering one result leaves the next one
        /// unchanged.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                                     Resources.POLICY_CATEGORY_BLUETOOTH };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_PROPERTIES_TITLE; }
        }
        /// <summary>
        /// No icons are given for either size.
        /// </summary>
        public override string SmallIcon
        {
            get { return null; }
        }
        public override string LargeIcon
        {
            get { return null; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }
        protected override string ValueName
        {
            get { return "LimitedDiscoverableState"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_LIMITED_DISCOVERABLE_STATE; }
        }
    }
}
