/*
 * Declares an on/off computer policy listed under Quavilor Safe and Bluetooth, with
 * DiscoverableState as its value under KEY_NAME_SAFE_BLUETOOTH. All behaviour comes from
 * BooleanPolicyBase. This class fills in only the identifier, category path, display strings,
 * value name and help page.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Bluetooth
{
    [PolicyPlugin(PolicyClass.Computer)]
    class DiscoverableState : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed identifier that differs from those of the other plugins shown.
        /// </summary>
        public override string Id
        {
            get { return "{C3C9BDBA-7C9B-44F3-977E-20C66DD89129}"; }
        }

        /// <summary>
        /// A new array is built per call, so a caller's edits to it never reach later calls.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_PROPERTIES_TITLE; }
        }
        /// <summary>
        /// Both icon properties return null.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }
        protected override string ValueName
        {
            get { return "DiscoverableState"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_DISCOVERABLE_STATE; }
        }
    }
}
