/*
 * Maps one policy element of an XML template onto registry values. It decides whether the policy
 * is enabled, disabled or not configured, summarizes one displayed control's value, and writes or
 * removes values when the state changes. The constructor parses the element's attributes once, and
 * GetState drives GetSetting. The private ControlSetting supplies state when the policy has no
 * valuename. Internal static helpers compare, convert, save and delete values against the
 * template's valueon, valueoff and actionvalue nodes, and run validation scripts for other code in
 * the assembly. A removed value is recorded as a marker value named with the **del. prefix, which
 * the read side checks.
 */
namespace Zalmevik.DirectControl.GroupPolicy
{
	using System;
	using System.Xml;
	using System.Text;
	using System.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using Util = Zalmevik.DirectControl.Util;
	using Zalmevik.DirectControl.Util;
	using SchemaType = Zalmevik.DirectControl.GroupPolicy.UI.SchemaType;
	using BaseScriptEngine = Zalmevik.DirectControl.GroupPolicy.UI.BaseScriptEngine;

	/// <summary>
	/// Every registry read and write is relative to the RegistryKey passed into each call, so an
	/// instance keeps no registry handle of its own.
	/// </summary>
	public class TemplatePolicy : API.IPolicy
	{
		#region BLOCKs : DATA&PROPERTY
		private string m_id;
		private string m_title;
		private string m_valuename;
		private string m_valuetype;
		/// <summary>
		/// Key path with leading backslashes removed, so it can be opened as a subkey of the key
		/// passed in and joined with other path parts in SaveParameters.
		/// </summary>
		private string m_keyname;
		/// <summary>
		/// Null when the policy has no page element or the page has no recognized control; GetState
		/// consults it only when m_valuename is empty.
		/// </summary>
		private ControlSetting m_controlSetting;
		private string[] m_category;
		private Script m_commonScript = null;
		/// <summary>
		/// Selected from again on every query; the constructor (through ControlSetting) and
		/// GetPropertyPages may add keyname attributes to this element tree.
		/// </summary>
		private XmlElement m_policyNode = null;
		private XmlNamespaceManager m_nsmgr = null;

		/// <summary>
		/// Placed between validation messages in RunValidationMethod; the literal is a backslash
		/// followed by n, two characters.
		/// </summary>
		private const string NEWLINE = "\\n";
		/// <summary>
		/// Name pattern for the marker that records a deleted value; for the value name Foo it
		/// gives **del.Foo.
		/// </summary>
		private const string RESERVED_REG_VALUE_DEL   = "**del.{0}";
		/// <summary>
		/// Counts of list items leave out this value name, and ControlSetting reads its presence as
		/// the disabled state for prefix and explicit lists.
		/// </summary>
		private const string RESERVED_REG_VALUE_DELVALS = "**delvals.";

		/// <summary>
		/// The node and namespace manager are kept because the state and setting queries select
		/// valueon, valueoff and control children from them on each call.
		/// </summary>
		internal TemplatePolicy(XmlElement policyNode, XmlNamespaceManager nsmgr, string[] category, Script commonScript)
		{
			this.m_policyNode = policyNode;
			this.m_category = category;
			this.m_commonScript = commonScript;
			this.m_nsmgr = nsmgr;

			m_id = policyNode.GetAttribute("id");
			m_title = Loader.GetTitleAttribute(policyNode, m_nsmgr);
			m_valuename = policyNode.GetAttribute("valuename");

			m_keyname = Loader.GetKeyNameAttribute(policyNode, m_nsmgr);
			// Example: a keyname of \Software\X becomes Software\X.
			m_keyname = m_keyname.TrimStart(new char[]{'\\'});
			m_valuetype = policyNode.GetAttribute("valuetype");

			// Building the fallback state reader also writes inherited keyname attributes onto the
			// page element and its controls.
			this.m_controlSetting = ControlSetting.FromPolicy(policyNode, m_nsmgr);
		}
		#endregion

		#region BLOCK : API.IPolicy Members

		public string Id { get { return m_id; } }
		public string Title { get { return m_title; } }

		/// <summary>
		/// These are fixed answers for interface members this type does not vary; KeyName is empty
		/// here rather than m_keyname.
		/// </summary>
		public string PropertiesTitle { get { return null; } }
		public string[] Category { get { return m_category; } }
		public string KeyName { get { return string.Empty; } }
		public int SortIndex { get { return 100; } }
		public string LargeIcon { get { return null; } }
		public string SmallIcon { get { return null; } }

		/// <summary>
		/// Virtual so a derived policy can point to a different help page or path.
		/// </summary>
		public virtual string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.HOME_PAGE; } }
		public virtual string HelpPath { get { return Zalmevik.DirectControl.Util.HelpPage.DEFAULT_PATH; } }

		/// <summary>
		/// Retrieves the state of the specified policy.
		/// </summary>
		public API.PolicyState GetState(API.RegistryKey regKey)
		{
			// An exception anywhere below is logged, and the result then stays at NotConfigured.
			API.PolicyState state = API.PolicyState.NotConfigured;
			try
			{
				// With a valuename, state comes from that single value compared against valueon
				// and valueoff; without one, it comes from the first data control on the page.
				if (!string.IsNullOrEmpty(m_valuename))
				{
					Util.Trace.Information("Get state of {0} policy by {1}\\{2}", m_title, m_keyname, m_valuename);

					object curValue = null;
					// Is there valuename value in registry?
					bool hasDelValue = false;
					// A missing subkey leaves curValue null and hasDelValue false, so neither
					// check below can match and the result is NotConfigured.
					regKey = regKey.OpenSubKey(m_keyname);
					if (regKey != null)
					{
						curValue = regKey.GetValue(m_valuename);
						hasDelValue = DelValExists(regKey, m_valuename);
					}
					XmlElement valueOnNode = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
					// The default 1 is compared when valueon has no value attribute. Enabled is
					// tested first, so if both nodes would match, Enable wins.
					if (IsMatchValue(curValue, hasDelValue, 1, m_valuetype, valueOnNode))
					{
						// policy is enabled
						state = API.PolicyState.Enable;
					}
					else
					{
						// Is policy disabled ?
						XmlElement valueOffNode = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueoff"), m_nsmgr) as XmlElement;
						// The default here is 0; for example, a stored DWORD 0 with a valueoff
						// element that has no value attribute gives Disable.
						if (IsMatchValue(curValue, hasDelValue, 0, m_valuetype, valueOffNode))
						{
							// policy is disabled
							state = API.PolicyState.Disable;
						}
					}
				}
				else if (m_controlSetting != null)
				{
					Util.Trace.Information("Get state of {0} policy by control setting", m_title);
					// If the page had no recognized control, m_controlSetting is null, this branch
					// is skipped and the state stays NotConfigured.
					state = m_controlSetting.GetState(regKey);
				}
			}
			catch (Exception ex)
			{
				Util.Trace.Error(string.Format("Error occurs when getting state of policy {0}", Title), ex);
			}
			Util.Trace.Information("{0} policy state: {1}", m_title, state);
			return state;
		}

		/// <summary>
		/// Generates the setting
		/// </summary>
		public string GetSetting(API.RegistryKey regKey)
		{
			// The enabled text is built from a second read of the registry after this state check;
			// any state other than the three named ones falls back to the not-configured text.
			switch (this.GetState(regKey))
			{
				case Zalmevik.DirectControl.GroupPolicy.API.PolicyState.Enable:
					return GetEnabledPolicySetting(regKey, m_policyNode, m_nsmgr);
				case Zalmevik.DirectControl.GroupPolicy.API.PolicyState.NotConfigured:
					return API.Strings.Get("SettingNotConfigured");
				case Zalmevik.DirectControl.GroupPolicy.API.PolicyState.Disable:
					return API.Strings.Get("SettingDisabled");
				default:
					return API.Strings.Get("SettingNotConfigured");
			}
		}

		/// <summary>
		/// Generates the setting for enabled policy
		/// </summary>
		private string GetEnabledPolicySetting(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr)
		{
			List<string> values = new List<string>();
			// Only the control whose id equals the policy's displayid attribute is summarized;
			// without displayid the result is the generic enabled text.
			string displayId = node.GetAttribute("displayid");
			if (!string.IsNullOrEmpty(displayId))
			{
				// Use this policy's key name as default
				string keyname = Loader.GetKeyNameAttribute(node, nsmgr);
				this.RetrieveValues(regKey, node, nsmgr, keyname, displayId, values);
			}

			// Each Retrieve method adds at most one entry and the walk stops after the first, so
			// First() is the only entry. An empty string from a matching control still counts and
			// is returned instead of the enabled text.
			if (!values.Any())
			{
				return API.Strings.Get("SettingEnabled");
			}
			else
			{
				return values.First();
			}
		}

		/// <summary>
		/// Depth-first walk over the children in document order. It dispatches on the element name
		/// and recurses into every child, so controls nested in a groupbox or other container are
		/// also found.
		/// </summary>
		private void RetrieveValues(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			foreach (XmlElement childNode in node.ChildNodes)
			{
				// Stops once any control has produced a value, so the first matching id in
				// document order wins.
				if (values.Any())
				    break;

				switch (childNode.Name)
				{
					case "checkbox":
						RetrieveCheckBoxValue(regKey, childNode, nsmgr, keyname, displayId, values);
						break;
					case "dropdownlist":
						RetrieveDropDownListValue(regKey, childNode, nsmgr, keyname, displayId, values);
						break;
					case "edittext":
						RetrieveEditTextValue(regKey, childNode, nsmgr, keyname, displayId, values);
						break;
					case "numeric":
						RetrieveNumericValue(regKey, childNode, nsmgr, keyname, displayId, values);
						break;
					case "radiogroup":
						RetrieveRadioGroupValue(regKey, childNode, nsmgr, keyname, displayId, values);
						break;
					case "listbox":
						RetrieveListBoxValue(regKey, childNode, nsmgr, keyname, displayId, values);
						break;
					case "texteditor":
						RetrieveTextEditorValue(regKey, childNode, nsmgr, keyname, displayId, values);
						break;
				}
				// Recursing after a handled control is harmless: the nested loop sees a non-empty
				// list at its first child and stops.
				RetrieveValues(regKey, childNode, nsmgr, keyname, displayId, values);
			}
		}

		/// <summary>
		/// Reports True, False or the not-applicable text. Both valueon and valueoff are tested,
		/// and only a match on exactly one of them gives a boolean.
		/// </summary>
		private static void RetrieveCheckBoxValue(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			string id = node.GetAttribute("id");
			// Returning without adding anything lets the walk go on to later controls.
			if (displayId != id)
				return;

			// A keyname on the control overrides the inherited one for this control only; the
			// parameter is a local copy.
			string und = Loader.GetKeyNameAttribute(node, nsmgr);
			if (!string.IsNullOrEmpty(und))
				keyname = und;

			var valueName = node.GetAttribute("valuename");
			var valueType = node.GetAttribute("valuetype");
			object curValue = null;
			bool hasDelVal = false;
			regKey = regKey.OpenSubKey(keyname);
			if (regKey != null)
			{
				curValue = regKey.GetValue(valueName);
				hasDelVal = Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.DelValExists(regKey, valueName);
			}

			var valueOnNode = node.SelectSingleNode(Loader.AddPrefix("valueon"), nsmgr) as XmlElement;
			var enabled = IsMatchValue(curValue, hasDelVal, 1, valueType, valueOnNode);
			var valueOffNode = node.SelectSingleNode(Loader.AddPrefix("valueoff"), nsmgr) as XmlElement;
			var disabled = IsMatchValue(curValue, hasDelVal, 0, valueType, valueOffNode);
			// Example: a DWORD 1 with bare valueon and valueoff matches on (default 1) and not off
			// (default 0), giving True. A missing value matches neither and gives the
			// not-applicable text.
			var value = enabled && !disabled ? bool.TrueString : !enabled && disabled ? bool.FalseString : API.Strings.Get("SettingNA");

			values.Add(value);
		}

		/// <summary>
		/// Shows the text of the first listitem whose valueon matches the stored value. When no
		/// item matches, an editable list shows the raw stored value and any other list shows an
		/// empty string.
		/// </summary>
		private static void RetrieveDropDownListValue(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			string id = node.GetAttribute("id");
			if (displayId != id)
				return;

			string und = Loader.GetKeyNameAttribute(node, nsmgr);
			if (!string.IsNullOrEmpty(und))
				keyname = und;

			var valueName = node.GetAttribute("valuename");
			var valueType = node.GetAttribute("valuetype");
			var val = string.Empty;
			object currentValue = null;
			var delVal = false;
			var together = regKey.OpenSubKey(keyname);
			if (together != null)
			{
				currentValue = together.GetValue(valueName);
				delVal = Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.DelValExists(together, valueName);
				var editable = XmlConvert.ToBoolean(node.GetAttribute("editable"));
				if (editable && currentValue != null)
					val = currentValue.ToString();
			}

			foreach (XmlElement item in node.SelectNodes(Loader.AddPrefix("listitem"), nsmgr))
			{
				var componentValue = item.GetAttribute("value");
				var valueOnNode = item.SelectSingleNode(Loader.AddPrefix("valueon"), nsmgr) as XmlElement;
				// The item's value attribute is the default compared when its valueon carries no
				// value of its own; the list's valuetype chooses how values are compared.
				if (IsMatchValue(currentValue, delVal, componentValue, valueType, valueOnNode))
				{
					val = Loader.GetTextAttribute(item, nsmgr);
					break;
				}
			}

			values.Add(val);
		}

		/// <summary>
		/// Shows the stored value as text, or an empty string when the key or the value is absent.
		/// </summary>
		private static void RetrieveEditTextValue(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			string id = node.GetAttribute("id");
			if (displayId != id)
				return;

			string und = Loader.GetKeyNameAttribute(node, nsmgr);
			if (!string.IsNullOrEmpty(und))
				keyname = und;

			var valueName = node.GetAttribute("valuename");
			var val = string.Empty;
			var together = regKey.OpenSubKey(keyname);
			if (together != null)
			{
				var enabled = together.GetValue(valueName);
				if (enabled != null)
					val = enabled.ToString();
			}
			// Encrypted fields show a fixed placeholder instead of the stored text, but an empty
			// value stays empty.
			if (XmlConvert.ToBoolean(node.GetAttribute("encrypted")) && !string.IsNullOrEmpty(val))
				val = "(Encrypted Text)";

			values.Add(val);
		}

		/// <summary>
		/// Same lookup as edit text without the masking; the value is shown through ToString, so a
		/// DWORD 30 shows as 30.
		/// </summary>
		private static void RetrieveNumericValue(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			string id = node.GetAttribute("id");
			if (displayId != id)
				return;

			string und = Loader.GetKeyNameAttribute(node, nsmgr);
			if (!string.IsNullOrEmpty(und))
				keyname = und;

			var valueName = node.GetAttribute("valuename");
			var val = string.Empty;
			var together = regKey.OpenSubKey(keyname);
			if (together != null)
			{
				var enabled = together.GetValue(valueName);
				if (enabled != null)
					val = enabled.ToString();
			}

			values.Add(val);
		}

		/// <summary>
		/// Same lookup as the drop-down list over radiobutton children, with no editable fallback:
		/// a value that matches no button shows an empty string.
		/// </summary>
		private static void RetrieveRadioGroupValue(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			string id = node.GetAttribute("id");
			if (displayId != id)
				return;

			string und = Loader.GetKeyNameAttribute(node, nsmgr);
			if (!string.IsNullOrEmpty(und))
				keyname = und;

			var valueName = node.GetAttribute("valuename");
			var valueType = node.GetAttribute("valuetype");
			var val = string.Empty;
			var delVal = false;
			object currentValue = null;
			var together = regKey.OpenSubKey(keyname);
			if (together != null)
			{
				currentValue = together.GetValue(valueName);
				delVal = Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.DelValExists(together, valueName);
			}

			foreach (XmlElement radio in node.SelectNodes(Loader.AddPrefix("radiobutton"), nsmgr))
			{
				var itemValue = radio.GetAttribute("value");
				var valueOnNode = radio.SelectSingleNode(Loader.AddPrefix("valueon"), nsmgr) as XmlElement;
				if (IsMatchValue(currentValue, delVal, itemValue, valueType, valueOnNode))
				{
					val = Loader.GetTextAttribute(radio, nsmgr);
					break;
				}
			}

			values.Add(val);
		}

		/// <summary>
		/// Summarizes a list as a count of items rather than listing them. The listtype attribute
		/// decides where the items are stored, and an unrecognized type adds nothing, so the walk
		/// continues.
		/// </summary>
		private static void RetrieveListBoxValue(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			string id = node.GetAttribute("id");
			if (displayId != id)
				return;

			ListBoxType listir = SchemaType.GetListBoxType(node.GetAttribute("listtype"));
			string und = Loader.GetKeyNameAttribute(node, nsmgr);
			if (!string.IsNullOrEmpty(und))
				keyname = und;
			switch (listir)
			{
				// All items are in one value split on the separator, with empty pieces dropped.
				// For example, a;b;;c with the separator ; counts 3 and shows 3 Items. A missing
				// value adds nothing.
				case ListBoxType.Single:
					string val = node.GetAttribute("valuename");
					string sep = node.GetAttribute("separator");
					regKey = regKey.OpenSubKey(keyname);
					if (regKey != null)
					{
						var oit = regKey.GetValue(val);
						if (oit != null)
						{
							string[] arry = oit.ToString().Split(new string[]{sep}, StringSplitOptions.RemoveEmptyEntries);
							values.Add(string.Format(arry.Length > 1 ? "{0} Items" : "{0} Item", arry.Length));
						}
					}
					break;
				// Counts the value names that start with the prefix, or all names when the prefix
				// is empty, leaving out the delete-all marker, which is matched
				// case-insensitively.
				case ListBoxType.Prefix:
					var prefix = node.GetAttribute("prefix");
					regKey = regKey.OpenSubKey(keyname);
					if (regKey != null)
					{
						var valueNames = string.IsNullOrEmpty(prefix)
							? regKey.GetValueNames()
							: regKey.GetValueNames().Where(s => s.StartsWith(prefix)).ToArray();
						var filtered = valueNames.Count(it => string.Compare(it, RESERVED_REG_VALUE_DELVALS, true) != 0);
						// Only counts above 1 use the plural word, so 0 shows as 0 item.
						values.Add(string.Format(filtered > 1 ? "{0} items" : "{0} item", filtered));
					}
					break;
				// Every value name in the key is an item, apart from the delete-all marker.
				case ListBoxType.Explicit:
					regKey = regKey.OpenSubKey(keyname);
					if (regKey != null)
					{
						var valueNames = regKey.GetValueNames();
						var filtered = valueNames.Count(it => string.Compare(it, RESERVED_REG_VALUE_DELVALS, true) != 0);
						values.Add(string.Format(filtered > 1 ? "{0} items" : "{0} item", filtered));
					}
					break;
			}
		}

		/// <summary>
		/// Counted like a prefix list box: value names under the key, filtered by the optional
		/// prefix, leaving out the delete-all marker.
		/// </summary>
		private static void RetrieveTextEditorValue(API.RegistryKey regKey, XmlElement node, XmlNamespaceManager nsmgr, string keyname, string displayId, List<string> values)
		{
			string id = node.GetAttribute("id");
			if (displayId != id)
				return;

			string und = Loader.GetKeyNameAttribute(node, nsmgr);
			if (!string.IsNullOrEmpty(und))
				keyname = und;

			var prefix = node.GetAttribute("prefix");
			regKey = regKey.OpenSubKey(keyname);
			if (regKey != null)
			{
				var valueNames = string.IsNullOrEmpty(prefix)
					? regKey.GetValueNames()
					: regKey.GetValueNames().Where(s => s.StartsWith(prefix)).ToArray();
				var filtered = valueNames.Count(it => string.Compare(it, RESERVED_REG_VALUE_DELVALS, true) != 0);
				values.Add(string.Format(filtered > 1 ? "{0} items" : "{0} item", filtered));
			}
		}

		/// <summary>
		/// Retrieves the property pages.
		/// </summary>
		public IList GetPropertyPages()
		{
			// The editing page is always added first, followed by one explain page for each
			// explainpage element in document order.
			List<API.PropertyPage> pages = new List<API.PropertyPage>();

			XmlElement pageNode = m_policyNode.SelectSingleNode(Loader.AddPrefix("page"), m_nsmgr) as XmlElement;
			if (pageNode != null) {
				string pageKeyname = Loader.GetKeyNameAttribute(pageNode, m_nsmgr);
				if (null == pageKeyname || pageKeyname.Length == 0) {
					// The policy page need the valuename/keyname, so add it here.
					pageNode.SetAttribute("keyname", this.m_keyname);
				}
			}

			UI.TemplatePage page = new UI.TemplatePage(pageNode, m_nsmgr, m_commonScript);
			pages.Add(page);

			XmlNodeList explainPages = m_policyNode.SelectNodes(Loader.AddPrefix("explainpage"), m_nsmgr);
			foreach (XmlElement explainPage in explainPages)
			{
				UI.TemplateExplainPage ep = new UI.TemplateExplainPage(explainPage, m_nsmgr);
				pages.Add(ep);
			}

			return pages;
		}

		/// <summary>
		/// Sets the state of the policy.
		/// </summary>
		internal void SetState(API.PolicyState newState, API.RegistryKey regKey)
		{
			// Only policies with a valuename are written here; a policy whose state comes from
			// ControlSetting is left unchanged apart from the trace lines.
			if (!string.IsNullOrEmpty(m_valuename))
			{
				Util.Trace.Information("Set state of {0} policy to {1}\\{2}", m_title, m_keyname, m_valuename);
				string type = m_policyNode.GetAttribute("valuetype");
				switch (newState)
				{
					// Not configured removes the main value, every actionvalue of both valueon and
					// valueoff, and the parameter subkeys. For action values marked delete, the
					// marker is cleared instead.
					case API.PolicyState.NotConfigured:
						DeleteValue(regKey, m_keyname, m_valuename);
						XmlElement nodeOn = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
						if (nodeOn != null)
							DeleteActionValues(nodeOn.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, m_keyname);
						XmlElement nodeOff = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueoff"), m_nsmgr) as XmlElement;
						if (nodeOff != null)
							DeleteActionValues(nodeOff.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, m_keyname);
						DeleteParameters(regKey);
						break;
					// Enabling first undoes the valueoff actions, so nothing from an earlier
					// disable remains. It then writes valueon with the default 1, along with its
					// actions and the parameters.
					case API.PolicyState.Enable:
						XmlElement nodeOff1 = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueoff"), m_nsmgr) as XmlElement;
						if (nodeOff1 != null)
							DeleteActionValues(nodeOff1.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, m_keyname);
						XmlElement nodeOn1 = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
						SaveValue(regKey, m_keyname, m_valuename, 1, type, nodeOn1, m_nsmgr);
						SaveParameters(regKey);
						break;
					// Mirror of the enable case: the valueon actions are cleared, then valueoff is
					// written with the default 0.
					case API.PolicyState.Disable:
						XmlElement nodeOn2 = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
						if (nodeOn2 != null)
							DeleteActionValues(nodeOn2.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, m_keyname);
						XmlElement nodeOff2 = m_policyNode.SelectSingleNode(Loader.AddPrefix("valueoff"), m_nsmgr) as XmlElement;
						SaveValue(regKey, m_keyname, m_valuename, 0, type, nodeOff2, m_nsmgr);
						SaveParameters(regKey);
						break;
				}
			}
			Util.Trace.Information("Set state of {0} policy done.", m_title);
		}
		#endregion

		#region BLOCK : Policy Setting Definition
		/// <summary>
		/// Strings are compared case-insensitively and DWORDs as Int32, so "ON" matches "on" and
		/// "1" matches 1. Any other type, or a conversion that throws, counts as no match.
		/// </summary>
		internal static bool CompareValues(object value1, object value2, RegistryValueType type)
		{
			bool match = false;
			try
			{
				switch (type)
				{
					case RegistryValueType.String:
					case RegistryValueType.ExpandString:
						if (string.Compare(Convert.ToString(value1), Convert.ToString(value2), true) == 0)
							match = true;
						break;
					case RegistryValueType.DWord:
						if (Convert.ToInt32(value1) == Convert.ToInt32(value2))
							match = true;
						break;
				}
			}
			catch (Exception ex)
			{
				Util.Trace.Error(System.String.Format("Failed to compare values {0}, {1}", value1, value2), ex);
			}

			return match;
		}

		/// <summary>
		/// A node with delete set matches only when the marker from DelValExists exists. Otherwise
		/// the stored value must be non-null and equal the node's value attribute, compared with
		/// the node's valuetype. If the node is absent or has no value attribute, defaultValue is
		/// used, compared with defaultType. Example: no node, stored DWORD 1, default 1 gives true.
		/// </summary>
		internal static bool IsMatchValue(object curValue, bool hasDelValue, object defaultValue, string defaultType, XmlElement valueNode)
		{
			bool delete = false;
			XmlAttribute valueItem = null;
			if (valueNode != null)
			{
				valueItem = valueNode.GetAttributeNode("value");
				delete = XmlConvert.ToBoolean(valueNode.GetAttribute("delete"));
			}
			if (delete)
			{
				if (hasDelValue)
					return true;
			}
			else if (curValue != null)
			{
				// Use the default value in such situation:
				// <valueon/> contains no value
				if (valueItem == null)
					return CompareValues(curValue, defaultValue, SchemaType.GetRegistryValueType(defaultType));
				else  // <valueon> contains value
				{
					var valueType = valueNode.GetAttribute("valuetype");
					return CompareValues(curValue, valueItem.Value, SchemaType.GetRegistryValueType(valueType));
				}
			}
			return false;
		}

		/// <summary>
		/// Dictionary counterpart of SaveValue. It records what the node would write under the key
		/// keyname\valuename, removes that key for a delete node, and then applies the node's
		/// actionvalues in the same way.
		/// </summary>
		internal static void CollectValue(Dictionary<string, string> data, string keyname, string valuename, string defaultValue, XmlElement valueNode, XmlNamespaceManager nsmgr)
		{
			bool delete = false;
			XmlAttribute valueItem = null;
			if (valueNode != null)
			{
				valueItem = valueNode.GetAttributeNode("value");
				delete = XmlConvert.ToBoolean(valueNode.GetAttribute("delete"));
			}
			// Example key: Software\X\Name, as built by CombineValues.
			string xpath = CombineValues(keyname, valuename);
			if (delete)
			{
				if (data.ContainsKey(xpath))
					data.Remove(xpath);
			}
			else if (valueItem == null)
			{
				data[xpath] = Convert.ToString(defaultValue);
			}
			else
			{
				data[xpath] = valueItem.Value;
			}
			if (valueNode != null)
				SetActionValues(valueNode.SelectNodes(Loader.AddPrefix("actionvalue"), nsmgr), nsmgr, keyname, data);
		}

		/// <summary>
		/// Writes each parameters element into its own subkey named after the value plus a
		/// zero-based index; keyname Software\X and valuename Opt give Software\X\Opt0, then
		/// Software\X\Opt1. Each child becomes a string value named after the child with its inner
		/// text.
		/// </summary>
		private void SaveParameters(API.RegistryKey regKey)
		{
			string prefix = m_keyname + @"\" + m_valuename + "{0}";
			XmlNodeList parameters = m_policyNode.SelectNodes(Loader.AddPrefix("parameters"), m_nsmgr);
			if (parameters == null)
				return;
			int i = 0;
			foreach (XmlElement parameter in parameters)
			{
				var subkey = string.Format(prefix, i);
				var sub = regKey.CreateSubKey(subkey);
				foreach (XmlNode param in parameter.ChildNodes)
				{
					var name = param.Name;
					var value = param.InnerText;
					if (value != null)
						sub.SetValue(name, value);
				}
				i++;
			}
		}

		/// <summary>
		/// Undoes SaveParameters with the same index naming. It removes each named value, then
		/// deletes the subkey once it has no values or subkeys left; a subkey that does not exist
		/// is skipped.
		/// </summary>
		private void DeleteParameters(API.RegistryKey regKey)
		{
			string prefix = m_keyname + @"\" + m_valuename + "{0}";
			XmlNodeList parameters = m_policyNode.SelectNodes(Loader.AddPrefix("parameters"), m_nsmgr);
			if (parameters == null)
				return;
			int i = 0;
			foreach (XmlElement parameter in parameters)
			{
				var subkey = string.Format(prefix, i);
				var sub = regKey.OpenSubKey(subkey, true);
				if (sub != null)
				{
					foreach (var param in parameter.ChildNodes)
					{
						var name = ((XmlNode) param).Name;
						sub.DeleteValue(name);
					}
					if (sub.ValueCount == 0 && sub.SubKeyCount == 0)
						regKey.DeleteSubKey(subkey, false);
				}
				i++;
			}
		}

		/// <summary>
		/// Writes a valueon or valueoff node. The existing value is removed first; then either a
		/// delete marker is written or the typed value is set. Finally the node's actionvalues are
		/// saved relative to the same keyname.
		/// </summary>
		internal static void SaveValue(API.RegistryKey regKey, string keyname, string valuename, object defaultValue, string defaultType, XmlElement valueNode, XmlNamespaceManager nsmgr)
		{
			XmlAttribute valueItem = null;
			bool delete = false;
			if (valueNode != null)
			{
				valueItem = valueNode.GetAttributeNode("value");
				delete = XmlConvert.ToBoolean(valueNode.GetAttribute("delete"));
			}
			using (var keymaster = regKey.CreateSubKey(keyname))
			{
				// Removing the value first means a delete node leaves only the marker, and a
				// failed conversion leaves no value at all.
				keymaster.DeleteValue(valuename);
				if (delete)
				{
					SaveDelVal(keymaster, valuename);
				}
				else
				{
					object value = null;
					if (valueItem == null)
					{
						// With no value attribute, the caller's default (1 or 0 from SetState) is
						// converted to defaultType; for a DWORD this gives the int 1 or 0.
						value = ConvertValueToType(defaultValue, SchemaType.GetRegistryValueType(defaultType));
					}
					else if (valueNode != null)
					{
						var valueType = valueNode.GetAttribute("valuetype");
						value = ConvertValueToType(valueItem.Value, SchemaType.GetRegistryValueType(valueType));
					}
					// A null here, from an unsupported type or bad input, means nothing is
					// written.
					if (value != null)
						keymaster.SetValue(valuename, value);
				}
			}
			if (valueNode != null)
				SaveActionValues(valueNode.SelectNodes(Loader.AddPrefix("actionvalue"), nsmgr), nsmgr, regKey, keyname);
		}

		/// <summary>
		/// Converts the value, removes the old one, and sets the new value only if the conversion
		/// succeeded.
		/// </summary>
		internal static void SaveValue(API.RegistryKey regKey, string valuename, object value, RegistryValueType type)
		{
			object val = ConvertValueToType(value, type);
			regKey.DeleteValue(valuename);
			if (val != null)
				regKey.SetValue(valuename, val);
		}

		/// <summary>
		/// The subkey handle is disposed after the write.
		/// </summary>
		internal static void SaveValue(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, string keyname, string valuename, object value, RegistryValueType type)
		{
			using (var sub = regKey.CreateSubKey(keyname))
				SaveValue(sub, valuename, value, type);
		}

		/// <summary>
		/// Resolves the schema type name to a RegistryValueType, then uses the overload above.
		/// </summary>
		internal static void SaveValue(API.RegistryKey regKey, string keyname, string valuename, object value, string type)
		{
			RegistryValueType valueType = SchemaType.GetRegistryValueType(type);
			SaveValue(regKey, keyname, valuename, value, valueType);
		}

		/// <summary>
		/// Applies each actionvalue element: its own keyname wins, otherwise the caller's is used.
		/// Each value is removed first, then replaced by a delete marker or the converted value.
		/// </summary>
		internal static void SaveActionValues(XmlNodeList nodes, XmlNamespaceManager nsmgr, API.RegistryKey regKey, string keyname)
		{
			foreach (XmlElement actionvalue in nodes)
			{
				var akeyname = Loader.GetKeyNameAttribute(actionvalue, nsmgr);
				if (akeyname == null || akeyname.Length == 0)
					akeyname = keyname;
				var valuename = actionvalue.GetAttribute("valuename");
				var delete = XmlConvert.ToBoolean(actionvalue.GetAttribute("delete"));
				using (var policyRegKey = regKey.CreateSubKey(akeyname))
				{
					policyRegKey.DeleteValue(valuename);
					if (delete)
					{
						SaveDelVal(policyRegKey, valuename);
					}
					else
					{
						var actionType = actionvalue.GetAttribute("valuetype");
						var value = ConvertValueToType(actionvalue.GetAttribute("value"), SchemaType.GetRegistryValueType(actionType));
						if (value != null)
							policyRegKey.SetValue(valuename, value);
					}
				}
			}
		}

		/// <summary>
		/// Dictionary form of SaveActionValues; it stores the raw value attribute without
		/// converting its type.
		/// </summary>
		internal static void SetActionValues(XmlNodeList nodes, XmlNamespaceManager nsmgr, string keyname, Dictionary<string, string> data)
		{
			foreach (XmlElement actionvalue in nodes)
			{
				var akeyname = Loader.GetKeyNameAttribute(actionvalue, nsmgr);
				if (akeyname == null || akeyname.Length == 0)
					akeyname = keyname;
				var valuename = actionvalue.GetAttribute("valuename");
				var delete = XmlConvert.ToBoolean(actionvalue.GetAttribute("delete"));
				string xpath = CombineValues(akeyname, valuename);
				if (delete)
				{
					if (data.ContainsKey(xpath))
						data.Remove(xpath);
				}
				else
				{
					string val = actionvalue.GetAttribute("value");
					data[xpath] = val;
				}
			}
		}

		/// <summary>
		/// Undoes actionvalues: for a delete action the marker is cleared, for any other action the
		/// value is removed. A missing key reaches the two-argument helpers as null and is ignored.
		/// </summary>
		internal static void DeleteActionValues(XmlNodeList nodes, XmlNamespaceManager nsmgr, API.RegistryKey regKey, string keyname)
		{
			foreach (XmlElement actionvalue in nodes)
			{
				var akeyname = Loader.GetKeyNameAttribute(actionvalue, nsmgr);
				if (akeyname == null || akeyname.Length == 0)
					akeyname = keyname;
				var valuename = actionvalue.GetAttribute("valuename");
				if (XmlConvert.ToBoolean(actionvalue.GetAttribute("delete")))
					ClearDelVal(regKey, akeyname, valuename);
				else
					DeleteValue(regKey, akeyname, valuename);
			}
		}

		/// <summary>
		/// Opens the key writable; if it is absent, the null handle is passed on and ignored.
		/// </summary>
		internal static void DeleteValue(API.RegistryKey regKey, string keyname, string valuename)
		{
			using (var together = regKey.OpenSubKey(keyname, true))
				DeleteValue(together, valuename);
		}

		internal static void DeleteValue(API.RegistryKey regKey, string valuename)
		{
			if (regKey != null)
				regKey.DeleteValue(valuename);
		}

		/// <summary>
		/// True when a marker with any content exists, whereas DelValExists also requires the
		/// single-space content.
		/// </summary>
		internal static bool DelValueExist(API.RegistryKey regKey, string valuename)
		{
			var value = string.Format(Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RESERVED_REG_VALUE_DEL, valuename);
			return regKey.GetValue(value) != null;
		}

		/// <summary>
		/// Removes the **del. marker for valuename; a missing key is ignored.
		/// </summary>
		internal static void ClearDelVal(API.RegistryKey regKey, string keyname, string valuename)
		{
			using (var together = regKey.OpenSubKey(keyname, true))
				ClearDelVal(together, valuename);
		}

		internal static void ClearDelVal(API.RegistryKey regKey, string valuename)
		{
			if (regKey != null)
			{
				string deleteValuename = string.Format(Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RESERVED_REG_VALUE_DEL, valuename);
				regKey.DeleteValue(deleteValuename);
			}
		}

		/// <summary>
		/// Opens or creates keyname, then writes the marker there.
		/// </summary>
		internal static void SaveDelVal(API.RegistryKey regKey, string keyname, string valuename)
		{
			using (var subkey = regKey.CreateSubKey(keyname))
				SaveDelVal(subkey, valuename);
		}

		/// <summary>
		/// Any previous marker is removed before the single-space string is written.
		/// </summary>
		internal static void SaveDelVal(API.RegistryKey regKey, string valuename)
		{
			string deleteValuename = string.Format(Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RESERVED_REG_VALUE_DEL, valuename);
			regKey.DeleteValue(deleteValuename);
			regKey.SetValue(deleteValuename, " ");
		}

		/// <summary>
		/// True only when the marker exists and holds exactly the single-space string that
		/// SaveDelVal writes; any other content or a non-string value reads as false.
		/// </summary>
		internal static bool DelValExists(API.RegistryKey regKey, string valuename)
		{
			string deleteValuename = string.Format(Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RESERVED_REG_VALUE_DEL, valuename);
			return regKey.GetValue(deleteValuename) as String == " ";
		}

		/// <summary>
		/// String types go through Convert.ToString, and DWORD goes through Convert.ToInt32, so
		/// "42" becomes 42. Other types return null, and a failed conversion is logged and also
		/// returns null, which callers treat as nothing to write.
		/// </summary>
		internal static object ConvertValueToType(object value, RegistryValueType type)
		{
			object ret = null;
			try
			{
				switch (type)
				{
					case RegistryValueType.String:
					case RegistryValueType.ExpandString:
						ret = Convert.ToString(value);
						break;
					case RegistryValueType.DWord:
						ret = Convert.ToInt32(value);
						break;
				}
			}
			catch (Exception ex)
			{
				Util.Trace.Error(System.String.Format("Failed to convert value {0} to type {1}", value, type), ex);
			}
			return ret;
		}

		/// <summary>
		/// Builds a Script from the validate element's dotnetscript child. The engine is chosen by
		/// that child's element name and initialized with its language attribute and the shared
		/// common script.
		/// </summary>
		internal static BaseScriptEngine CreateScriptEngine(XmlElement validateNode, XmlNamespaceManager nsmgr, Script commonScript)
		{
			Script ps = new Script();
			XmlElement dotnetNode = validateNode.SelectSingleNode(Loader.AddPrefix("dotnetscript"), nsmgr) as XmlElement;
			if (dotnetNode != null)
				ps.AddDotNetScript(dotnetNode, nsmgr);

			BaseScriptEngine engine = BaseScriptEngine.Create(dotnetNode.Name);
			engine.Init(dotnetNode.GetAttribute("language"), ps, commonScript);
			return engine;
		}

		/// <summary>
		/// Collect the parameters, parameters maybe value or value name, if it's value name, find it in dictionary or else in registry
		/// </summary>
		internal static List<object> CollectParameters(XmlNodeList paramNodes, XmlNamespaceManager nsmgr, API.RegistryKey regKey, Dictionary<string, string> data, string keyname)
		{
			// Parameter order follows the child elements; children with other names add nothing.
			List<object> prameters = new List<object>();
			foreach (XmlElement paramNode in paramNodes)
			{
				string paramName = paramNode.Name;
				switch (paramName)
				{
					case "param":
						prameters.Add(paramNode.GetAttribute("value"));
						break;
					case "paramval":
						var pkeyname = Loader.GetKeyNameAttribute(paramNode, nsmgr);
						// An empty keyname attribute falls back to the caller's keyname.
						if (pkeyname.Length == 0)
							pkeyname = keyname;
						var pvaluename = paramNode.GetAttribute("valuename");
						string key = CombineValues(pkeyname, pvaluename);
						// The dictionary is checked before the registry, so values edited on the
						// page but not yet saved are the ones validated. When neither has the
						// value, null is added to keep positions aligned.
						if (data.ContainsKey(key))
						{
							prameters.Add(data[key]);
						}
						else
						{
							string value = null;
							var pregKey = regKey.OpenSubKey(pkeyname);
							if (pregKey != null)
							{
								var vo = pregKey.GetValue(pvaluename);
								if (vo != null)
									value = vo.ToString();
							}
							prameters.Add(value);
						}
						break;
				}
			}
			return prameters;
		}

		/// <summary>
		/// Collect the parameters, parameters maybe value or value id, if it's id, find it in dictionary (already build inside page validation event handler)
		/// </summary>
		internal static List<object> CollectParameters(XmlNodeList paramNodes, Dictionary<string, string> data)
		{
			// For paramid, valueid is looked up in data, and null is added when it is absent so
			// the parameter positions stay aligned. Children that are not elements, such as
			// comments, are skipped.
			List<object> prameters = new List<object>();
			foreach (object paramNodeObj in paramNodes)
			{
				XmlElement paramNode = paramNodeObj as XmlElement;
				if (paramNode == null)
					continue;
				string paramName = paramNode.Name;
				switch (paramName)
				{
					case "param":
						prameters.Add(paramNode.GetAttribute("value"));
						break;
					case "paramid":
						string key = paramNode.GetAttribute("valueid");
						if (data.ContainsKey(key))
						{
							prameters.Add(data[key]);
						}
						else
						{
							prameters.Add(null);
						}
						break;
				}
			}
			return prameters;
		}

		/// <summary>
		/// Run validation method, return true for valid, false for invalid.
		/// If validation failed, error message will be return in message
		/// </summary>
		internal static bool RunValidationMethod(BaseScriptEngine engine, string method, object[] parameters, ref string message)
		{
			// The script signals failure by returning a non-empty array of messages; null, a
			// result that is not an array, or an empty array means valid. Two messages A and B are
			// joined as A\nB.
			var nol = engine.RunMethod(method, parameters) as Array;
			if (nol != null && nol.Length > 0)
			{
				StringBuilder sb = new StringBuilder();
				foreach (string str in nol)
				{
					if (sb.Length > 0)
						sb.Append(Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.NEWLINE);
					sb.Append(str);
				}
				message = sb.ToString();
				return false;
			}
			return true;
		}

		internal static bool RunPageValidationScript(BaseScriptEngine engine, XmlElement methodNode, XmlNamespaceManager nsmgr,
			object value, API.RegistryKey regKey, Dictionary<string, string> data, string keyname, ref string message)
		{
			var prameters = CollectParameters(methodNode.ChildNodes, nsmgr, regKey, data, keyname);
			// The control's own value is inserted at index 0, so it is the script method's first
			// argument, ahead of the parameters from the child elements.
			prameters.Insert(0, value);
			var method = methodNode.GetAttribute("name");
			return Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RunValidationMethod(engine, method, prameters.ToArray(), ref message);
		}

		internal static bool RunPageValidationScript(BaseScriptEngine engine, XmlElement methodNode, XmlNamespaceManager nsmgr,
			API.RegistryKey regKey, Dictionary<string, string> data, string keyname, ref string message)
		{
			// Same as the overload above but with no leading value, so the arguments are only
			// those from the child elements.
			var prameters = CollectParameters(methodNode.ChildNodes, nsmgr, regKey, data, keyname);
			var method = methodNode.GetAttribute("name");
			return Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RunValidationMethod(engine, method, prameters.ToArray(), ref message);
		}

		/// <summary>
		/// Run dialog validation script, the parameters will collect from validate method's parameter nodes, return true for valid, false for invalid.
		/// If validation failed, error message will be return in message
		/// </summary>
		internal static bool RunDialogValidationScript(BaseScriptEngine engine, XmlElement methodNode, string value,
			Dictionary<string, string> data, ref string message)
		{
			var prameters = CollectParameters(methodNode.ChildNodes, data);
			// The edited value is inserted at index 0, ahead of the values collected by id.
			prameters.Insert(0, value);
			var method = methodNode.GetAttribute("name");
			return Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RunValidationMethod(engine, method, prameters.ToArray(), ref message);
		}

		internal static bool RunDialogValidationScript(BaseScriptEngine engine, XmlElement methodNode, Dictionary<string, string> data, ref string message)
		{
			var prameters = CollectParameters(methodNode.ChildNodes, data);
			var method = methodNode.GetAttribute("name");
			return Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.RunValidationMethod(engine, method, prameters.ToArray(), ref message);
		}

		/// <summary>
		/// Run page Data Preprocessor script, the parameters will collect from method's parameter nodes, return the processed string.
		/// </summary>
		internal static string RunDataProcessScript(BaseScriptEngine engine, XmlElement methodNode, XmlNamespaceManager nsmgr,
			string value, API.RegistryKey regKey, Dictionary<string, string> data, string keyname)
		{
			// Parameters are resolved from page data first, then the registry, with the value
			// inserted in front. A return value that is not a string comes back as null.
			var prameters = Zalmevik.DirectControl.GroupPolicy.TemplatePolicy.CollectParameters(methodNode.ChildNodes, nsmgr,
				regKey, data, keyname);
			prameters.Insert(0, value);
			var method = methodNode.GetAttribute("name");
			return engine.RunMethod(method, prameters.ToArray()) as string;
		}

		/// <summary>
		/// Strips leading backslashes from the key and joins it to the name with exactly one
		/// backslash: \Software\X and Name give Software\X\Name, and so does Software\X\ with Name.
		/// </summary>
		internal static string CombineValues(string value1, string value2)
		{
			string value = string.Empty;
			value1 = value1.TrimStart(new char[]{'\\'});
			if (value1.EndsWith(@"\"))
				value = string.Format(@"{0}{1}", value1, value2);
			else
				value = string.Format(@"{0}\{1}", value1, value2);
			return value;
		}
		#endregion

		/// <summary>
		/// Fallback state reader for policies without a valuename. It remembers the key and the
		/// value name or prefix of the first data control on the page, and infers the state from
		/// what exists under that key.
		/// </summary>
		private class ControlSetting
		{
			public static ControlSetting FromPolicy(XmlElement policyNode, XmlNamespaceManager nsmgr)
			{
				ControlSetting controlSetting = null;

				string keyname = Loader.GetKeyNameAttribute(policyNode, nsmgr);
				XmlElement pageNode = policyNode.SelectSingleNode(Loader.AddPrefix("page"), nsmgr) as XmlElement;
				if (pageNode != null)
				{
					// The keyname is written onto the element itself, so later readers of the page
					// see the inherited value.
					InheritKeyname(pageNode, nsmgr, keyname);
					controlSetting = GetControlSetting(pageNode, nsmgr);
				}

				return controlSetting;
			}

			private static void InheritKeyname(XmlElement node, XmlNamespaceManager nsmgr, string parentKeyname)
			{
				// Only fills in a keyname that is missing or empty; an explicit one is kept.
				if (string.IsNullOrEmpty(Loader.GetKeyNameAttribute(node, nsmgr)))
					node.SetAttribute("keyname", parentKeyname);
			}

			/// <summary>
			/// Scans the children in order and returns the setting of the first data control. It
			/// descends into groupbox elements, passing the group's keyname down; text elements and
			/// unknown names are skipped.
			/// </summary>
			private static ControlSetting GetControlSetting(XmlElement controlGroupNode, XmlNamespaceManager nsmgr)
			{
				ControlSetting controlSetting = null;
				string keyname = Loader.GetKeyNameAttribute(controlGroupNode, nsmgr);

				foreach (XmlNode node in controlGroupNode.ChildNodes)
				{
					// The scan stops once a setting exists; a groupbox that yields null lets it
					// continue with the next sibling.
					if (controlSetting != null)
						break;

					XmlElement element = node as XmlElement;
					if (element == null)
						continue;

					switch (element.Name)
					{
						case "text":
							continue;

						case "edittext":
						case "numeric":
						case "dropdownlist":
						case "checkbox":
						case "radiogroup":
							InheritKeyname(element, nsmgr, keyname);
							string keyNameForEditor = Loader.GetKeyNameAttribute(element, nsmgr);
							string valueNameForEditor = element.GetAttribute("valuename");
							controlSetting = new ControlSetting(keyNameForEditor, valueNameForEditor, SettingType.Single);
							continue;

						case "listbox":
							InheritKeyname(element, nsmgr, keyname);
							string keyNameForListBox = Loader.GetKeyNameAttribute(element, nsmgr);
							ListBoxType listtype = SchemaType.GetListBoxType(element.GetAttribute("listtype"));
							// An unrecognized listtype leaves the setting null, so later siblings
							// are still tried.
							if (listtype == ListBoxType.Single)
							{
								string valueNameForListBox = element.GetAttribute("valuename");
								controlSetting = new ControlSetting(keyNameForListBox, valueNameForListBox, SettingType.Single);
							}
							else if (listtype == ListBoxType.Prefix)
							{
								string prefix = element.GetAttribute("prefix");
								controlSetting = new ControlSetting(keyNameForListBox, prefix, SettingType.Prefix);
							}
							else if (listtype == ListBoxType.Explicit)
							{
								controlSetting = new ControlSetting(keyNameForListBox, string.Empty, SettingType.Explicit);
							}
							continue;

						case "texteditor":
							InheritKeyname(element, nsmgr, keyname);
							string keyNameForTextEditor = Loader.GetKeyNameAttribute(element, nsmgr);
							// A text editor is read like an explicit list: any value other than
							// the delete-all marker in the key means enabled.
							controlSetting = new ControlSetting(keyNameForTextEditor, string.Empty, SettingType.Explicit);
							continue;

						case "groupbox":
							InheritKeyname(element, nsmgr, keyname);
							controlSetting = GetControlSetting(element, nsmgr);
							continue;
					}
				}

				return controlSetting;
			}

			enum SettingType
			{
				Single,
				Prefix,
				Explicit
			}

			private string m_valuename;
			private string m_keyname;
			private SettingType m_type;

			private ControlSetting(string keyname, string valuename, SettingType type)
			{
				m_keyname = keyname;
				m_valuename = valuename;
				m_type = type;
			}

			public API.PolicyState GetState(API.RegistryKey regKey)
			{
				API.PolicyState state = API.PolicyState.NotConfigured;
				// A missing key means NotConfigured for every setting type.
				var keyMaster = regKey.OpenSubKey(m_keyname);
				if (keyMaster != null)
				{
					switch (m_type)
					{
						case SettingType.Single:
							// The value's presence means enabled and a **del. marker means
							// disabled; if both are present, the result is enabled.
							if (keyMaster.GetValue(m_valuename) != null)
								state = API.PolicyState.Enable;
							else if (keyMaster.GetValue(string.Format(RESERVED_REG_VALUE_DEL, m_valuename)) != null)
								state = API.PolicyState.Disable;
							break;

						case SettingType.Prefix:
							if (!string.IsNullOrEmpty(m_valuename))
							{
								// Only the first prefixed name is checked; for the prefix Srv,
								// that is Srv1.
								string m_valuenamePrefix = m_valuename + "1";
								if (keyMaster.GetValue(m_valuenamePrefix) != null)
									state = API.PolicyState.Enable;
								else if (keyMaster.GetValue(RESERVED_REG_VALUE_DELVALS) != null)
									state = API.PolicyState.Disable;
							}
							else
							{
								// Without a prefix, a key whose only value is the delete-all
								// marker counts as disabled, and any other non-empty key as
								// enabled.
								if ((keyMaster.ValueCount == 1) && (keyMaster.GetValue(RESERVED_REG_VALUE_DELVALS) != null))
									state = API.PolicyState.Disable;
								else if (keyMaster.ValueCount > 0)
									state = API.PolicyState.Enable;
							}
							break;

						case SettingType.Explicit:
							// Same rule as the prefix-less case: the marker alone means disabled,
							// any other non-empty key means enabled.
							if ((keyMaster.ValueCount == 1) && (keyMaster.GetValue(RESERVED_REG_VALUE_DELVALS) != null))
								state = API.PolicyState.Disable;
							else if (keyMaster.ValueCount > 0)
								state = API.PolicyState.Enable;
							break;
					}
				}
				return state;
			}
		}
	}
}
