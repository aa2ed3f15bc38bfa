/*
 * Turns a checkbox into a dialog field bound to one value id. Checked maps to the node's valueon
 * attribute and unchecked to its valueoff attribute. The constructor registers the control with
 * its parent Dialog and loads optional enabled and visible conditions.
 * InitializeValueChangedListener ties those conditions to the controls they name, so changes there
 * update ControlEnabled and ControlVisible. ApplyData writes the value back only while the control
 * is both enabled and visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// DialogCheckBox checkbox control
	//
	internal class DialogCheckBox : CheckBox, IDialogControl
	{
		private readonly Dialog m_parentDialog;

		/// <summary>
		/// Holds the value LoadData(data) found under the valueid key, and stays empty when there
		/// is none; ValidateData passes it to the conflict check as the starting value.
		/// </summary>
		private string m_initialValue = string.Empty;

		/// <summary>
		/// Either condition is null when the node defines none; the two handlers that use them are
		/// only subscribed or called when their condition exists.
		/// </summary>
		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;

		private bool m_visible;

		// constructor
		public DialogCheckBox(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr) : base(node, nsmgr)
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
			chBox.CheckedChanged += CheckBoxCheckedChanged;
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
				// Only a change from hidden to shown with an enabled condition re-evaluates that
				// condition, so the enabled state is recomputed from the required controls'
				// current values as the control reappears.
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
		/// Leaves the box untouched when the key is missing or the value matches neither attribute.
		/// For example, with valueon "1" and valueoff "0", a stored "0" unchecks the box, while "2"
		/// changes nothing but still becomes m_initialValue.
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

					string valueOn = m_node.GetAttribute("valueon");

					if (string.Compare(curValue, valueOn) == 0)
					{
						chBox.Checked = true;
						return;
					}

					string valueOff = m_node.GetAttribute("valueoff");

					if (string.Compare(curValue, valueOff) == 0)
					{
						chBox.Checked = false;
						return;
					}
				}
			}
		}

		/// <summary>
		/// A hidden or disabled control passes without writing to data. Otherwise a failed conflict
		/// check focuses the checkbox and returns false before data is touched.
		/// </summary>
		public bool ValidateData(Dictionary<string, string> data)
		{
			if (!IsAvailable)
				return true;

			string valueId = m_node.GetAttribute("valueid");

			string input = GetValue();

			// validate no conflict change
			if (!m_parentDialog.ValidateNoConflict(valueId, input, m_initialValue))
			{
				chBox.Focus();
				return false;
			}

			// save validated data
			if (data != null)
				data[valueId] = input;

			return true;
		}

		// actually nothing is needed
		public bool RunScript(Dictionary<string, string> data)
		{
			// Actually nothing is needed for this type of control
			return true;
		}

		/// <summary>
		/// Removing the key first means an unavailable control leaves no entry rather than a stale
		/// one; an indeterminate box stores a null value.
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

		/// <summary>
		/// Attaches the matching handler to each control GetAllValuedControls returns for a
		/// condition's value names. It returns those names keyed by "enabled" or "visible".
		/// </summary>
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

		#endregion

		#region IValuedControl Members

		public override bool IsAvailable
		{
			get
			{
				return ControlEnabled && ControlVisible;
			}
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Returns null for the indeterminate state, and ValidateData and ApplyData pass that null
		/// on unchanged.
		/// </summary>
		private string GetValue()
		{
			string input = null;

			switch (chBox.CheckState)
			{
				case CheckState.Checked:
					input = m_node.GetAttribute("valueon");
					break;
				case CheckState.Unchecked:
					input = m_node.GetAttribute("valueoff");
					break;
				case CheckState.Indeterminate:
					// ignore
					break;
			}
			return input;
		}

		private void CheckBoxCheckedChanged(object sender, EventArgs e)
		{
			NotifyValueChanged();
		}

		#endregion

		#region RequiredControlValueChanged Event Handler

		private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
		{
			Dictionary<string, IValuedControl> requiredValuedControls =
				m_parentDialog.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);

			ControlEnabled = m_enabledCondition.Evaluate(requiredValuedControls);
		}

		/// <summary>
		/// Assigning ControlVisible here can in turn run the enabled handler when the control
		/// becomes visible.
		/// </summary>
		private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
		{
			Dictionary<string, IValuedControl> requiredValuedControls =
				m_parentDialog.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);

			ControlVisible = m_visibleCondition.Evaluate(requiredValuedControls);
		}

		#endregion

	} // end class: DialogCheckBox
} // end namespace Zalmevik.DirectControl.GroupPolicy.UI
