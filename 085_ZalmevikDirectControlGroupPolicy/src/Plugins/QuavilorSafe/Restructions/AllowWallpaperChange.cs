/*
 * Declares a computer-level on/off restriction policy registered through PolicyPluginAttribute,
 * with all behaviour inherited from BooleanPolicyBase. Its members return fixed values: a GUID,
 * strings from Resources, restriction icon and key constants from the base class, a HelpPage entry
 * and a literal value name.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class AllowWallpaperChange : BooleanPolicyBase
    {
        // This needs to be unique to identify your UI snap-in within the Group Policy object
        // You can generate one using guidgen.exe on the Start/Run command
        public override string Id
        {
            // Fixed GUID string; every other Id in this document differs from it.
            get { return "{5A2FE509-D540-4344-A373-F49E7352E1CD}"; }
        }

        public override string[] Category
        {
            get
            {
                // Returns a new array each time, so a caller changing its entries leaves later
                // calls unaffected.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            // Shares the restriction icon pair with the other Allow policies in this document.
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_VALUE_LABEL; }
        }
		public override string KeyName
		{
			// Restriction key constant also used by the other Allow policies here; the value name
			// below is what keeps their settings apart.
			get { return KEY_NAME_SAFE_RESTRICTION; }
		}

		protected override string ValueName
		{
            // Literal equal to the class name but not tied to it, so a class rename leaves this
            // value name as it is.
            get { return "AllowWallpaperChange"; }
		}

		protected override string ExplainText
		{
			get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_ALLOW_WALLPAPER_CHANGE; }
        }
    }
}
