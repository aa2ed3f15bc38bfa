/*
 * Declares an on/off computer policy shown under Quavilor Safe and Bluetooth, with PairingState as
 * its value under KEY_NAME_SAFE_BLUETOOTH. BooleanPolicyBase carries all the logic. This class
 * supplies only the identifier, category path, display strings, value name and help page.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Bluetooth
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PairingState : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed identifier, different from every other plugin's identifier here.
        /// </summary>
        public override string Id
        {
            get { return "{D28B09F2-C1EC-4CF6-96AC-3D13900DAC8A}"; }
        }

        /// <summary>
        /// Each call creates a new array, so edits to one result do not affect later calls.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_PAIRING_STATE_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_PAIRING_STATE_PROPERTIES_TITLE; }
        }
        /// <summary>
        /// Neither icon size is set.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_PAIRING_STATE_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }
        protected override string ValueName
        {
            get { return "PairingState"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_PAIRING_STATE_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_PAIRING_STATE; }
        }
    }
}
