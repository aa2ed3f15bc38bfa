/*
 * Declares a computer-class boolean policy stored as the value EnableBluetooth under the key
 * KEY_NAME_KNOX_RESTRICTIONS, filed under the Knox, Knox container and restriction categories. It
 * supplies BooleanPolicyBase with an identifier, display texts and a value name, and returns null
 * for both icon names.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowBluetooth : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{3251694F-8331-455E-A466-8111D36B974E}"; }
        }

        public override string[] Category
        {
            get
            {
                // The trailing comma after the last entry is legal in a C# array initializer, and
                // the array still holds three entries.
                return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_RESTRICTION,
                                    };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            // No icon resource is named here, unlike the password policies, which return embedded
            // .ico resource names.
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // This is the restrictions key, not the passcode key the password policies use.
            get { return KEY_NAME_KNOX_RESTRICTIONS; }
        }

        protected override string ValueName
        {
            get { return "EnableBluetooth"; }
        }

        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_EXPLAIN; } }
    }
}
