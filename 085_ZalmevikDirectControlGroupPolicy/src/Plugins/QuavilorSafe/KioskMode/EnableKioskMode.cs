/*
 * Defines the kiosk-mode policy. Its on/off state is the kioskModeEnabled value under the shared
 * kiosk-mode key, and its settings are four more values beside it. GetPropertyPages passes
 * GetContext to the policy page so the page can build a context from a registry key.
 * GetEnabledValue turns that context into the summary text. WritePolicyTemplate exports the same
 * switch plus the type choice and package string, and its selection keys must match the strings
 * GetEnabledValue compares against.
 */
using System.Collections.Generic;
using System.Collections;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.KioskMode
{
	[PolicyPlugin(PolicyClass.Computer)]
	class EnableKioskMode : PolicyBase
	{
		#region properties
		public override string Id { get { return "{638BF7F2-87C7-4CB9-8215-BBD58F6F449D}"; } }

		public override string[] Category
		{
			get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_QUAVILOR_SAFE_KIOSK_MODE}; }
		}

		public override string Title { get { return Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TITLE; } }

		public override string PropertiesTitle { get { return Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PROPERTIES_TITLE; } }

		public override string SmallIcon { get { return null; } }

		public override string LargeIcon { get { return null; } }
		#endregion

		#region PolicyBase
		/// <summary>
		/// Registry value names shared by GetContext and WritePolicyTemplate; renaming one means
		/// this code no longer reads settings already stored under the old name.
		/// </summary>
		const string VALUE_NAME = "kioskModeEnabled";
		const string VALUE_KIOSK_TYPE = "kioskType";
		const string VALUE_KIOSK_PACKAGE = "kioskPackageName";
		const string VALUE_KIOSK_DISABLE_AUTOUPDATE = "kioskDisableAutoUpdate";
		const string VALUE_KIOSK_AUTOUPDATE_TIME = "kioskAppUpdateTime";

		public override string KeyName
		{
			get { return KEY_NAME_SAFE_KIOSK_MODE; }
		}

		public override IList GetPropertyPages()
		{
			// The first page edits the values through the kiosk panel and calls back into
			// GetContext; the second page only shows the explain text.
			return new List<API.PropertyPage>
			{
				new PluginPolicyPage(
					Title,
					SmallIcon,
					GetContext,
					new PluginKioskModePanel(),
					this
				),
				new PluginExplainPage(
					Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_EXPLAIN
				)
			};
		}

		protected override PolicyContext GetContext(RegistryKey regKey)
		{
			return new BooleanPolicyContext(regKey, VALUE_NAME,
				new string[] {
					VALUE_KIOSK_TYPE,
					VALUE_KIOSK_PACKAGE,
					VALUE_KIOSK_DISABLE_AUTOUPDATE,
					VALUE_KIOSK_AUTOUPDATE_TIME
				}
			);
		}

		protected override string GetEnabledValue(PolicyContext context)
		{
			string val = "";
			// Index 1 is read as the kiosk type, and a null result is reported as not configured.
			string type = context.GetValueAsString(1);
			if (type == null)
			{
				return Resources.POLICY_SETTING_NOT_CONFIGURED;
			}
			// Any type other than the three keys leaves val empty, so an empty summary is
			// returned. For example, MDM yields the second template label, and Custom with nothing
			// at index 2 falls back to the third label.
			switch (type)
			{
				case "Default":
					val = Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE1;
					break;
				case "MDM":
					val = Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE2;
					break;
				case "Custom":
					val = context.GetValueAsString(2) ?? Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE3;
					break;
			}

			return val;
		}

		public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
		{
			writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_EXPLAIN, VALUE_NAME)
				.AddSelectionPart(Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE, VALUE_KIOSK_TYPE, new Dictionary<string, string>
				{
					{ "Default",Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE1 },
					{ "MDM", Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE2 },
					{ "Custom", Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE3 }
				})
				.AddStringPart(Resources.POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_PACKAGE, VALUE_KIOSK_PACKAGE);
		}

		#endregion
	}
}
