/*
 * Declares an on/off computer policy shown under Quavilor Safe and Bluetooth, with
 * DesktopConnectivityState as its value under KEY_NAME_SAFE_BLUETOOTH. BooleanPolicyBase does all
 * the reading, writing and state work. This class adds only the identifier, category path, display
 * text, value name and help page.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Bluetooth
{
    [PolicyPlugin(PolicyClass.Computer)]
    class DesktopConnectivityState : BooleanPolicyBase
    {
        /// <summary>
        /// Constant identifier, distinct from the identifiers of the other plugins here.
        /// </summary>
        public override string Id
        {
            get { return "{25844E68-47D0-4501-B05D-DA5C66815F18}"; }
        }

        /// <summary>
        /// Each call returns a fresh array, so changes a caller makes to it do not carry over to
        /// later calls.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_PROPERTIES_TITLE; }
        }
        /// <summary>
        /// No icon is supplied for either size.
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }
        protected override string ValueName
        {
            get { return "DesktopConnectivityState"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_DESKTOP_CONNECTIVITY_STATE; }
        }
    }
}
