/*
 * Declares a computer-level on/off restriction policy on BooleanPolicyBase, registered through
 * PolicyPluginAttribute. It returns constant strings only, using the restriction category, key and
 * icon pair instead of the passcode ones the password policies use. Everything else is handled by
 * the base class.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class AllowVideoRecord : BooleanPolicyBase
    {
        // This needs to be unique to identify your UI snap-in within the Group Policy object
        // You can generate one using guidgen.exe on the Start/Run command
        public override string Id
        {
            // Fixed GUID string; it differs from every other policy Id in this document.
            get { return "{6313E180-B892-4ECF-B6A5-B130A1E8F613}"; }
        }

        public override string[] Category
        {
            get
            {
                // A fresh array with the restriction category in second place, built on each get,
                // so edits by a caller do not persist.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            // Restriction icon pair, the one shared by the four Allow policies here, rather than
            // the passcode pair.
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_VALUE_LABEL; }
        }
		public override string KeyName
		{
			// Restriction key constant shared by the four Allow policies in this document;
			// ValueName tells them apart.
			get { return KEY_NAME_SAFE_RESTRICTION; }
		}

		protected override string ValueName
		{
            get { return "AllowVideoRecord"; }
		}

		protected override string ExplainText
		{
			get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_ALLOW_VIDEO_RECORD; }
        }
    }
}
