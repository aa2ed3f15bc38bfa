/*
 * Presents a drop-down list as a dialog field bound to one value id, selecting the list item whose
 * value attribute matches the stored string. The constructor registers it with the parent Dialog
 * and loads optional enabled and visible conditions, which InitializeValueChangedListener later
 * ties to the controls they name. ValidateData checks the required flag and conflicting edits, and
 * RunScript runs the node's optional validation script. ApplyData writes the current value only
 * while the control is enabled and visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// DialogDropDownList combobox control
	//
	internal class DialogDropDownList : DropDownList, IDialogControl
	{
		private readonly Dialog m_parentDialog;

		private string m_initialValue = string.Empty;

		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;

		private bool m_visible;

		// constructor
		public DialogDropDownList(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr,
									Script commonScript, int standardWidth)
			: base(node, nsmgr, commonScript, standardWidth)
		{
			m_visible = Visible;

			InitializeComponent();

			m_parentDialog = dialog;

			m_parentDialog.AddValuedControl(node, this);

			// get enabled & visible condition
			m_enabledCondition = Condition.LoadDialogCondition(node, "enabled", nsmgr);
			m_visibleCondition = Condition.LoadDialogCondition(node, "visible", nsmgr);
		}

		private void InitializeComponent()
		{
			comboBox.TextChanged += ComboBoxTextChanged;
			comboBox.SelectedIndexChanged += ComboBoxSelectedIndexChanged;
		}

		#region IDialogControl Members

		public bool ControlVisible
		{
			get
			{
				return m_visible;
			}
			set
			{
				// Re-runs the enabled condition only on a change from hidden to shown, so the
				// enabled state reflects the current required values when the control reappears.
				bool changed = (m_visible != value);

				Visible = m_visible = value;

				if (changed)
				{
					if (value && m_enabledCondition != null)
						// condition changed to satisfied, call EnabledRequiredControlValueChanged
						EnabledRequiredControlValueChanged(this, EventArgs.Empty);
				}
			}
		}

		public void LoadData()
		{
			// load dialog box default value
			using (m_uiLock.Acquire())
			{
				SetDefault();
			}
		}

		/// <summary>
		/// Keeps the loaded string as m_initialValue even when no item matches it; SelectItem
		/// decides what the box then shows.
		/// </summary>
		public void LoadData(Dictionary<string, FieldData> data)
		{
			using (m_uiLock.Acquire())
			{
				// set up value
				string valueName = m_node.GetAttribute("valueid");

				if (data.ContainsKey(valueName))
				{
					string curValue = m_initialValue = data[valueName].Value;

					SelectItem(curValue);
				}
			}
		}

		/// <summary>
		/// Unavailable controls pass unchecked. The required check runs before the conflict check,
		/// and either failure returns false before anything is written to data.
		/// </summary>
		public bool ValidateData(Dictionary<string, string> data)
		{
			if (!IsAvailable)
				return true;

			if (!CheckRequired())
				return false;

			string valueId = m_node.GetAttribute("valueid");

			string input = GetValue();

			// validate no conflict change
			if (!m_parentDialog.ValidateNoConflict(valueId, input, m_initialValue))
			{
				comboBox.Focus();
				return false;
			}

			// save validated data
			if (data != null)
				data[valueId] = input;

			// Note: script validation is not checked in this time,
			// it will be checked finally when we try to save data. 
			return true;
		}

		// run script
		// only affect current dialog box and its child control
		public bool RunScript(Dictionary<string, string> data)
		{
			// Hidden or disabled controls skip the script, and a node without a validation child
			// passes.
			if (!IsAvailable)
				return true;

			try
			{
				XmlElement validationNode = m_node.SelectSingleNode(Loader.AddPrefix("validation"), m_nsmgr) as XmlElement;

				if (validationNode != null)
				{
					XmlElement method = validationNode.SelectSingleNode(Loader.AddPrefix("method"), m_nsmgr) as XmlElement;

					// Builds the script engine on the first run and caches it in m_engine for
					// later runs.
					if (m_engine == null)
						m_engine = TemplatePolicy.CreateScriptEngine(validationNode, m_nsmgr, m_commonScript);

					string input = GetValue();

					string message = string.Empty;

					// run script
					// returns true if passed
					// returns false if failed

					if (!TemplatePolicy.RunDialogValidationScript(m_engine, method, input, data, ref message))
					{
						Util.MessageBox.ShowWarning(message);
						comboBox.Focus();
						return false;
					}
				}
			}
			catch (Exception)
			{
				// Any exception from building or running the script moves focus back to the combo
				// box and is rethrown unchanged.
				comboBox.Focus();
				throw;
			}

			return true;
		}

		/// <summary>
		/// Removing the key first means a hidden or disabled list leaves no entry instead of a
		/// stale one.
		/// </summary>
		public void ApplyData(Dictionary<string, FieldData> data)
		{
			// remove existing data, then store the current value if this control is available
			string key = m_node.GetAttribute("valueid");

			if (data.ContainsKey(key))
				data.Remove(key);

			if (!IsAvailable)
				return;

			string input = GetValue();

			data[key] = new FieldData(input, false);
		}

		public Dictionary<string, List<string>> InitializeValueChangedListener()
		{
			Dictionary<string, List<string>> valueChangedProperties = new Dictionary<string, List<string>>();

			// enabled
			// when required values change -> enabled changes
			if (m_enabledCondition != null)
			{
				foreach (IValuedControl control in m_parentDialog.GetAllValuedControls(m_enabledCondition.RequiredValueNames))
				{
					control.ValueChanged += EnabledRequiredControlValueChanged;
				}

				// set up valueChangedProperties mapping
				valueChangedProperties["enabled"] = m_enabledCondition.RequiredValueNames.ToList();
			}

			// visible
			// when required values change -> visible changes
			if (m_visibleCondition != null)
			{
				foreach (IValuedControl control in m_parentDialog.GetAllValuedControls(m_visibleCondition.RequiredValueNames))
				{
					control.ValueChanged += VisibleRequiredControlValueChanged;
				}

				// set up valueChangedProperties mapping
				valueChangedProperties["visible"] = m_visibleCondition.RequiredValueNames.ToList();
			}

			return valueChangedProperties;
		}

		#endregion // IDialogControl Members

		#region IValuedControl Members

		public override bool IsAvailable
		{
			get
			{
				return ControlEnabled && ControlVisible;
			}
		}

		#endregion // IValuedControl Members

		#region Helper Methods

		/// <summary>
		/// Matches each item node's value attribute first. Failing that, an editable DropDown shows
		/// the raw non-empty string and a DropDownList falls back to SetDefault; any other case
		/// keeps the current state. For example, stored "B" with items "A" and "C" shows text "B"
		/// in DropDown style but resets a DropDownList.
		/// </summary>
		private void SelectItem(string curValue)
		{
			foreach (ListItem item in comboBox.Items)
			{
				string value = item.Node.GetAttribute("value");

				if (string.Compare(curValue, value) == 0)
				{
					comboBox.SelectedItem = item;
					return;
				}
			}

			if (comboBox.DropDownStyle == ComboBoxStyle.DropDown && !string.IsNullOrEmpty(curValue))
			{
				comboBox.Text = curValue;
				return;
			}

			if (comboBox.DropDownStyle == ComboBoxStyle.DropDownList)
			{
				SetDefault();
				return;
			}
		}

		#endregion // Helper Methods

		#region Event Handlers

		private void ComboBoxTextChanged(object sender, EventArgs e)
		{
			NotifyValueChanged();
		}

		private void ComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			NotifyValueChanged();
		}

		/// <summary>
		/// Looks up the controls named by the enabled condition, evaluates it against them and
		/// assigns the result to ControlEnabled.
		/// </summary>
		private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
		{
			Dictionary<string, IValuedControl> requiredValuedControls =
				m_parentDialog.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);

			ControlEnabled = m_enabledCondition.Evaluate(requiredValuedControls);
		}

		private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
		{
			Dictionary<string, IValuedControl> requiredValuedControls =
				m_parentDialog.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);

			ControlVisible = m_visibleCondition.Evaluate(requiredValuedControls);
		}

		#endregion // Event Handlers

	} // end class: DialogDropDownList
} // end namespace Zalmevik.DirectControl.GroupPolicy.UI
