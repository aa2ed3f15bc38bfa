/*
 * Declares a boolean computer policy that the shared base stores as the StatusBarVisibility value
 * under the kiosk-mode key. Its title, label and explain text come from the status-bar resources.
 * It carries no icon and shares its category path with the other kiosk-mode plugins, so only its
 * Id, strings and value name set it apart.
 */
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.KioskMode
{
	[PolicyPlugin(PolicyClass.Computer)]
	class NavigationBarVisibility : BooleanPolicyBase
	{
		#region properties
		public override string Id { get { return "{C42A2220-3FE9-4EAF-B6E5-38F8F9420974}"; } }

		public override string[] Category
		{
			get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_QUAVILOR_SAFE_KIOSK_MODE}; }
		}

		public override string Title { get { return Resources.POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_TITLE; } }

		public override string PropertiesTitle { get { return Resources.POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_PROPERTIES_TITLE; } }

		public override string SmallIcon { get { return null; } }

		public override string LargeIcon { get { return null; } }

		protected override string ValueLabel
		{
			get { return Resources.POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_VALUE_LABEL; }
		}

		public override string KeyName
		{
			get { return KEY_NAME_SAFE_KIOSK_MODE; }
		}

		/// <summary>
		/// Must differ from the other kiosk-mode value names, because all of them are written under
		/// the same key.
		/// </summary>
		protected override string ValueName { get { return "StatusBarVisibility"; } }

		protected override string ExplainText { get { return Resources.POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_EXPLAIN; } }

		#endregion
	}
}
