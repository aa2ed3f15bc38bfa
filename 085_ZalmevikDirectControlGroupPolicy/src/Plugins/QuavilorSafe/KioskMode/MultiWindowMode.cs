/*
 * Declares a boolean computer policy that the shared base stores as the AllowMultiWindowMode value
 * under the kiosk-mode key, using only the strings and names given here. It sits in the same two
 * categories as the other kiosk-mode plugins and shows no icon, since both icon properties return
 * null.
 */
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.KioskMode
{
	[PolicyPlugin(PolicyClass.Computer)]
	class MultiWindowMode : BooleanPolicyBase
	{
		#region properties
		public override string Id { get { return "{53C286E4-E695-41AA-A91C-2518B67C31F4}"; } }

		public override string[] Category
		{
			get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_QUAVILOR_SAFE_KIOSK_MODE}; }
		}

		public override string Title { get { return Resources.POLICY_QUAVILOR_SAFE_MULTI_WINDOW_TITLE; } }

		public override string PropertiesTitle { get { return Resources.POLICY_QUAVILOR_SAFE_MULTI_WINDOW_PROPERTIES_TITLE; } }

		public override string SmallIcon { get { return null; } }

		public override string LargeIcon { get { return null; } }

		protected override string ValueLabel
		{
			get { return Resources.POLICY_QUAVILOR_SAFE_MULTI_WINDOW_VALUE_LABEL; }
		}

		public override string KeyName
		{
			get { return KEY_NAME_SAFE_KIOSK_MODE; }
		}

		/// <summary>
		/// Registry value name the base reads and writes; renaming it leaves settings stored under
		/// the old name unread.
		/// </summary>
		protected override string ValueName { get { return "AllowMultiWindowMode"; } }

		protected override string ExplainText { get { return Resources.POLICY_QUAVILOR_SAFE_MULTI_WINDOW_EXPLAIN; } }

		#endregion
	}
}
