/*
 * Declares a computer-level on/off restriction policy built on BooleanPolicyBase and registered
 * through PolicyPluginAttribute. The class only returns constants: its GUID, resource texts, the
 * restriction icons, the restriction key and a literal value name. BooleanPolicyBase provides the
 * behaviour.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class AllowVpn : BooleanPolicyBase
    {
        // This needs to be unique to identify your UI snap-in within the Group Policy object
        // You can generate one using guidgen.exe on the Start/Run command
        public override string Id
        {
            // Fixed GUID string, not shared with any other policy in this document.
            get { return "{48D9E054-F041-4D10-8E7B-23BE3EC121A0}"; }
        }

        public override string[] Category
        {
            get
            {
                // Two-entry array built anew on each get, matching the category pair of the other
                // Allow policies here.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_VALUE_LABEL; }
        }
		public override string KeyName
		{
			// Same restriction key as the other Allow policies in this document, so only the value
			// name distinguishes this setting.
			get { return KEY_NAME_SAFE_RESTRICTION; }
		}

		protected override string ValueName
		{
            // Literal matching the class name without being derived from it; renaming the class
            // does not rename the stored value.
            get { return "AllowVpn"; }
		}

		protected override string ExplainText
		{
			get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_ALLOW_VPN; }
        }
    }
}
