/*
 * Binds a dropdown template control to one registry value on a template page. LoadData selects the
 * item that matches the stored value, and ValidateData and RunScript check the choice and collect
 * it into a shared dictionary. ApplyData clears the value, then rewrites it according to the
 * policy state. The constructor registers the control with its parent page and loads optional
 * enabled and visible conditions. InitializeValueChangedListener then subscribes to the page
 * controls those conditions name, so it needs them registered first. When they change, it
 * re-evaluates the conditions. Text and selection changes are passed on to this control's
 * listeners and to the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
using MessageBox = Zalmevik.DirectControl.Util.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// PageDropDownList is a derived class for dropdownlist template control, it provids more functions for page relative operations.
	internal class PageDropDownList : DropDownList, IPageControl
	{
		private readonly TemplatePage m_parentPage;
		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;
		/// <summary>
		/// Visibility this control was set to, kept apart from Visible because WinForms reports
		/// Visible as false whenever a parent is hidden.
		/// </summary>
		private bool m_visible;

		public PageDropDownList(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
			: base(node, nsmgr, commonScript, standardWidth)
		{
			// Taken before InitializeComponent, from whatever Visible the base constructor left.
			m_visible = Visible;
			InitializeComponent();
			m_parentPage = page;
			m_parentPage.AddValuedControl(m_node, this);

			// Either condition may be null; subscription only happens for a non-null one, and
			// ControlVisible checks before re-evaluating.
			m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
			m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
		}

		private void InitializeComponent()
		{
			comboBox.TextChanged += ComboBoxTextChanged;
			comboBox.SelectedIndexChanged += ComboBoxSelectedIndexChanged;
		}

		public bool ControlVisible
		{
			get
			{
				return m_visible;
			}

			// Only a false-to-true change re-evaluates the enabled condition, so a control shown
			// again picks up the current values it depends on; hiding it or repeating the same
			// value leaves ControlEnabled untouched.
			set
			{
				bool visibleChanged = m_visible != value;
				Visible = m_visible = value;
				if (visibleChanged && value)
				{
					if (m_enabledCondition != null)
					{
						EnabledRequiredControlValueChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public void LoadData(RegistryKey regKey)
		{
			using (m_uiLock.Acquire())
			{
				// Each load starts enabled, whatever an earlier condition result was.
				ControlEnabled = true;
				string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
				string valueName = m_node.GetAttribute("valuename");
				string valueType = m_node.GetAttribute("valuetype");
				object curValue = null;
				bool hasDelValue = false;
				// Reassigns the parameter to the subkey named by keyname; if that subkey is
				// absent, curValue stays null and hasDelValue false, and SelectItem falls back to
				// its no-match path.
				regKey = regKey.OpenSubKey(keyName);
				if (regKey != null)
				{
					curValue = regKey.GetValue(valueName);
					hasDelValue = TemplatePolicy.DelValExists(regKey, valueName);
				}
				SelectItem(curValue, hasDelValue, valueType);
			}
		}

		/// <summary>
		/// An unavailable (disabled or hidden) control passes and adds nothing to data. Otherwise
		/// the required check runs before the value-type check, and a null data only validates.
		/// </summary>
		public bool ValidateData(Dictionary<string, string> data)
		{
			if (!IsAvailable)
			{
				return true;
			}
			if (!CheckRequired())
			{
				return false;
			}
			if (!CheckValueType())
			{
				return false;
			}

			if (data != null)
			{
				// Get value of keyname attribute
				string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
				string value = m_node.GetAttribute("valuename");

				// A listed item contributes its value attribute and its valueon node; free text
				// typed into an editable dropdown contributes the text with no valueon.
				var item = comboBox.SelectedItem as ListItem;
				if (item != null)
				{
					string itemValue = item.Node.GetAttribute("value");
					XmlElement valueOnNode = item.Node.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
					TemplatePolicy.CollectValue(data, keyName, value, itemValue, valueOnNode, m_nsmgr);
				}
				else
				{
					string itemValue = comboBox.Text;
					TemplatePolicy.CollectValue(data, keyName, value, itemValue, null, m_nsmgr);
				}
			}
			return true;
		}

		/// <summary>
		/// The validation engine is created on first use and reused on later calls. A failed script
		/// shows its custom error and focuses the combo box. Any exception also focuses it and is
		/// rethrown unchanged.
		/// </summary>
		public bool RunScript(RegistryKey regKey, Dictionary<string, string> data)
		{
			if (!IsAvailable)
			{
				return true;
			}

			try
			{
				XmlElement validationNode = m_node.SelectSingleNode(Loader.AddPrefix("validation"), m_nsmgr) as XmlElement;
				if (validationNode != null)
				{
					var methodNode = validationNode.SelectSingleNode(Loader.AddPrefix("method"), m_nsmgr) as XmlElement;
					if (m_engine == null)
					{
						m_engine = TemplatePolicy.CreateScriptEngine(validationNode, m_nsmgr, m_commonScript);
					}
					string val = GetValue();
					string groupKeyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
					string customError = string.Empty;
					if (!TemplatePolicy.RunPageValidationScript(m_engine, methodNode, m_nsmgr, val, regKey, data, groupKeyName, ref customError))
					{
						MessageBox.ShowWarning(customError);
						comboBox.Focus();
						return false;
					}
				}
			}
			catch (Exception)
			{
				comboBox.Focus();
				throw;
			}

			return true;
		}

		/// <summary>
		/// Every call first removes the delval marker, the value itself and the action values of
		/// every item's valueon. This means switching from one item to another leaves nothing
		/// behind from the old one. Not configured stops there. Disabled, or a control that is
		/// unavailable even under Enabled, writes a delval marker. Only an available control under
		/// Enabled writes the selected item or the typed text.
		/// </summary>
		public void ApplyData(RegistryKey regKey, PolicyState state)
		{
			string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
			string valueName = m_node.GetAttribute("valuename");
			TemplatePolicy.ClearDelVal(regKey, keyName, valueName);
			TemplatePolicy.DeleteValue(regKey, keyName, valueName);
			foreach (var item in comboBox.Items)
			{
				// Recursively remove valueon values
				var valueOnNode = ((ListItem)item).Node.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
				if (valueOnNode != null)
				{
					TemplatePolicy.DeleteActionValues(valueOnNode.SelectNodes(Loader.AddPrefix("actionvalue"), m_nsmgr), m_nsmgr, regKey, keyName);
				}
			}

			if (state == PolicyState.NotConfigured)
			{
				// setting not configured
				// do nothing
			}
			else if (state == PolicyState.Disabled || !IsAvailable)
			{
				// setting disabled or control unavailable
				TemplatePolicy.SaveDelVal(regKey, keyName, valueName);
			}
			else if (state == PolicyState.Enabled)
			{
				string valueType = m_node.GetAttribute("valuetype");
				var item = comboBox.SelectedItem as ListItem;
				if (item != null)
				{
					var itemValue = item.Node.GetAttribute("value");
					var valueOnNode = item.Node.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
					TemplatePolicy.SaveValue(regKey, keyName, valueName, itemValue, valueType, valueOnNode, m_nsmgr);
				}
				else
				{
					object itemValue = comboBox.Text;
					TemplatePolicy.SaveValue(regKey, keyName, valueName, itemValue, valueType, null, m_nsmgr);
				}
			}
		}

		/// <summary>
		/// Returns the value names each condition depends on, keyed "enabled" and "visible", so a
		/// containing group can merge them.
		/// </summary>
		public Dictionary<string, List<string>> InitializeValueChangedListener()
		{
			var enabledAndVisibleProperties = new Dictionary<string, List<string>>();
			if (m_enabledCondition != null)
			{
				foreach (var item in m_parentPage.GetAllValuedControls(m_enabledCondition.RequiredValueNames))
				{
					item.ValueChanged += new EventHandler(EnabledRequiredControlValueChanged);
				}
				enabledAndVisibleProperties["enabled"] = m_enabledCondition.RequiredValueNames.ToList();
			}

			if (m_visibleCondition != null)
			{
				foreach (var item in m_parentPage.GetAllValuedControls(m_visibleCondition.RequiredValueNames))
				{
					item.ValueChanged += new EventHandler(VisibleRequiredControlValueChanged);
				}
				enabledAndVisibleProperties["visible"] = m_visibleCondition.RequiredValueNames.ToList();
			}
			return enabledAndVisibleProperties;
		}

		public override bool IsAvailable
		{
			get
			{
				// Uses the tracked visibility rather than Visible, so a control counts as visible
				// exactly as its condition or parent last set it.
				return ControlEnabled && ControlVisible;
			}
		}

		// Check whether the value type of the dropdownlist is valid
		private bool CheckValueType()
		{
			// Only free text in an editable DropDown that matches no item and is non-empty is
			// checked, and only for a DWord valuetype. If ConvertValueToType returns null, a
			// warning appears, the combo box takes focus, and validation fails.
			if (comboBox.DropDownStyle == ComboBoxStyle.DropDown
				&& !(comboBox.SelectedItem is ListItem)
				&& comboBox.Text.Length > 0)
			{
				RegistryValueType valueType = SchemaType.GetRegistryValueType(m_node.GetAttribute("valuetype"));
				if (valueType == RegistryValueType.DWord)
				{
					if (TemplatePolicy.ConvertValueToType(comboBox.Text, valueType) == null)
					{
						MessageBox.ShowWarning(Strings.Get("WarnEnterNumber"));
						comboBox.Focus();
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Items are tried in list order and the first match wins. With no match, an editable
		/// DropDown shows the raw value text (empty when nothing was stored), a DropDownList falls
		/// back to SetDefault, and any other style keeps its current selection.
		/// </summary>
		private void SelectItem(object curValue, bool hasDelValue, string type)
		{
			// Find matched one
			foreach (var item in comboBox.Items)
			{
				var value = ((ListItem)item).Node.GetAttribute("value");
				var valueOnElement = ((ListItem)item).Node.SelectSingleNode(Loader.AddPrefix("valueon"), m_nsmgr) as XmlElement;
				if (TemplatePolicy.IsMatchValue(curValue, hasDelValue, value, type, valueOnElement))
				{
					comboBox.SelectedItem = item;
					return;
				}
			}

			if (comboBox.DropDownStyle == ComboBoxStyle.DropDown)
			{
				comboBox.Text = curValue != null ? curValue.ToString() : string.Empty;
			}
			else if (comboBox.DropDownStyle == ComboBoxStyle.DropDownList)
			{
				SetDefault();
			}
		}

		private void ComboBoxTextChanged(object sender, EventArgs e)
		{
			NotifyValueChanged();
			m_parentPage.RaiseChanged();
		}

		private void ComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			NotifyValueChanged();
			m_parentPage.RaiseChanged();
		}

		/// <summary>
		/// Reads the current values of the controls the enabled condition names and sets
		/// ControlEnabled from the result.
		/// </summary>
		private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
		{
			var values = m_parentPage.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);
			ControlEnabled = m_enabledCondition.Evaluate(values);
		}

		private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
		{
			var values = m_parentPage.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);
			ControlVisible = m_visibleCondition.Evaluate(values);
		}
	}
}
