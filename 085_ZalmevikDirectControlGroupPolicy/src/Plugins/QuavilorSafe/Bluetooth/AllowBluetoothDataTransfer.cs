/*
 * Declares an on/off computer policy listed under Quavilor Safe and then Bluetooth. It names
 * AllowBluetoothDataTransfer as its value under KEY_NAME_SAFE_BLUETOOTH. Reading, writing and
 * state handling come from BooleanPolicyBase, and this class supplies only the identifier,
 * category path, display strings, value name and help page.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Bluetooth
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowBluetoothDataTransfer : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed identifier string. Each plugin in these files returns a different one.
        /// </summary>
        public override string Id
        {
            get { return "{24D2D519-5584-4C4C-B4AF-1A4510FABE96}"; }
        }

        /// <summary>
        /// Builds a new two-level array on every call, so a caller that changes the array does not
        /// alter later results.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_PROPERTIES_TITLE; }
        }
        /// <summary>
        /// Neither icon size has an image; both return null.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }
        protected override string ValueName
        {
            get { return "AllowBluetoothDataTransfer"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_BLUETOOTH_DATA_TRANSFER; }
        }
    }
}
