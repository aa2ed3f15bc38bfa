using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Util = Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// DialogListBox list box control 
	//
	internal class DialogListBox : ListBox, IDialogControl
	{
		/// <summary>
		/// Dialog that owns the value registry, the conflict check and the condition lookups.
		/// </summary>
		private readonly Dialog m_parentDialog;

		/// <summary>
		/// Never assigned after construction, so the conflict check always compares against an
		/// empty string.
		/// </summary>
		private readonly string m_initialValue = string.Empty;

		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;

		/// <summary>
		/// Requested visibility, kept apart from Visible, which also reflects the parent's state.
		/// </summary>
		private bool m_visible;

		public DialogListBox(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript)
			: base(node, nsmgr, commonScript)
		{
			m_visible = Visible;

			m_parentDialog = dialog;

			// Registered before InitializeUIControls sets m_uniqueValueId.
			m_parentDialog.AddValuedControl(node, this);

			InitializeUIControls();

			// get enabled & visible condition
			m_enabledCondition = Condition.LoadDialogCondition(node, "enabled", nsmgr);
			m_visibleCondition = Condition.LoadDialogCondition(node, "visible", nsmgr);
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
				bool changed = (m_visible != value);

				Visible = m_visible = value;

				if (changed)
				{
					// Recomputes enabled from the current required values when the control becomes
					// visible.
					if (value && m_enabledCondition != null)
						// condition changed to satisfied, call EnabledRequiredControlValueChanged
						EnabledRequiredControlValueChanged(this, EventArgs.Empty);
				}
			}
		}

		public void LoadData()
		{
			// because it must be an unique control (that has unique value id), do not do the duplicated initialization
		}

		/// <summary>
		/// Items are appended to whatever the list already holds. Empty pieces are dropped, so
		/// "a;;b" with separator ";" loads as two items.
		/// </summary>
		public void LoadData(Dictionary<string, FieldData> data)
		{
			// set up value
			string valueName = m_node.GetAttribute("valueid");

			string separator = m_node.GetAttribute("separator");

			if (data.ContainsKey(valueName))
			{
				string[] array = data[valueName].Value
					.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);

				foreach (string text in array)
				{
					listView.Items.Add(text);
				}
			}
		}

		/// <summary>
		/// Min and max are checked before the conflict check. Unavailable controls always pass.
		/// </summary>
		public bool ValidateData(Dictionary<string, string> data)
		{
			if (!IsAvailable)
				return true;

			// check min & max
			if (!CheckMaxMin())
				return false;

			string valueId = m_node.GetAttribute("valueid");

			string input = GetValue();

			// validate no conflict change
			if (!m_parentDialog.ValidateNoConflict(valueId, input, m_initialValue))
			{
				listView.Focus();
				return false;
			}

			// save validated data
			if (data != null)
				data[valueId] = input;

			return true;
		}

		// run script
		// only affect current dialog box and its child control
		public bool RunScript(Dictionary<string, string> data)
		{
			// do nothing for this control
			// it is a list of value set control
			return true;
		}

		public void ApplyData(Dictionary<string, FieldData> data)
		{
			// remove existing data, then store the current value if this control is available
			string key = m_node.GetAttribute("valueid");

			if (data.ContainsKey(key))
				data.Remove(key);

			if (!IsAvailable)
				return;

			// An empty list yields "", which is still stored, unlike the text field.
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

		#endregion

		#region Helper Methods

		private void InitializeUIControls()
		{
			// The first column's Tag is used as the valueid. A Tag that is not a string gives
			// null.
			string attr = (listView.Columns[0].Tag as string);

			// the valueid on column definition xml node
			m_uniqueValueId = attr;
		}

		/// <summary>
		/// Items are joined with the separator, so "a" and "b" with ";" give "a;b". An item that
		/// contains the separator splits apart on the next load.
		/// </summary>
		private string GetValue()
		{
			string separator = m_node.GetAttribute("separator");

			StringBuilder sb = new StringBuilder();

			foreach (ListViewItem item in listView.Items)
			{
				if (sb.Length > 0)
					sb.Append(separator);
				sb.Append(item.Text);
			}

			return sb.ToString();
		}

		/// <summary>
		/// The separator is passed on to the item dialog, and encryption is turned off for list
		/// entries.
		/// </summary>
		protected override void InitializeDialog(Dialog dialog)
		{
			// get other attribute information
			dialog.CanEncrypt = false;
			dialog.Separator = m_node.GetAttribute("separator");
		}

		#endregion

		#region RequiredControlValueChanged Event Handler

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

		#endregion // RequiredControlValueChanged Event Handler

	} // end class: DialogListBox
} // end namespace Zalmevik.DirectControl.GroupPolicy.UI
