/*
 * Declares a computer-class boolean policy stored as the value EnableNFC under the key
 * KEY_NAME_KNOX_RESTRICTIONS, filed under the Knox, Knox container and restriction categories.
 * Like AllowBluetooth, it gives BooleanPolicyBase an identifier, texts and a value name, and
 * returns null for both icon names.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowNfc : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{45067959-EAF7-4E3C-801E-0BD089FC3122}"; }
        }

        public override string[] Category
        {
            get
            {
                // The array holds three entries despite the trailing comma, and a new array is
                // built on each read.
                return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_RESTRICTION,
                                    };

            }
        }

        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            // Both icon properties return null, so no icon resource is named for this policy.
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // This policy shares the restrictions key with AllowBluetooth and is told apart from
            // it only by its value name.
            get { return KEY_NAME_KNOX_RESTRICTIONS; }
        }

        protected override string ValueName
        {
            get { return "EnableNFC"; }
        }

        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_EXPLAIN; } }
    }
}
