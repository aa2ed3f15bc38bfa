/*
 * Declares a computer-level on/off restriction policy on BooleanPolicyBase, registered through
 * PolicyPluginAttribute. Its members return fixed strings for identity, display text, help, icons
 * and storage location. The base class supplies every other part of its behaviour.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class AllowWiFi : BooleanPolicyBase
    {
        // This needs to be unique to identify your UI snap-in within the Group Policy object
        // You can generate one using guidgen.exe on the Start/Run command
        public override string Id
        {
            // Fixed GUID string, not repeated by any other policy Id in this document.
            get { return "{25F336A7-6BF9-42E1-91D3-9EEE21E8A660}"; }
        }

        public override string[] Category
        {
            get
            {
                // Two categories, restriction second, in a new array on each get, the same pair as
                // the other Allow policies.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_VALUE_LABEL; }
        }
		public override string KeyName
		{
			// Restriction key constant shared by all four Allow policies in this document;
			// ValueName is what separates them.
			get { return KEY_NAME_SAFE_RESTRICTION; }
		}

		protected override string ValueName
		{
            // Literal matching the class name but independent of it; renaming the class does not
            // change it.
            get { return "AllowWiFi"; }
		}

		protected override string ExplainText
		{
			get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_ALLOW_WIFI; }
        }
    }
}
