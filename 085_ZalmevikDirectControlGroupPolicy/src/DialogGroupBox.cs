using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// DialogGroupBox: nested group box
	//
	internal class DialogGroupBox : GroupBox, IDialogControl
	{
		/// <summary>
		/// Dialog shared with all nested controls. Children register their own values there, not
		/// with this group.
		/// </summary>
		private readonly Dialog m_parentDialog;

		/// <summary>
		/// Direct children only. Nested groups hold their own children.
		/// </summary>
		private readonly List<IDialogControl> m_dialogControls = new List<IDialogControl>();
		/// <summary>
		/// Union of the children's condition value names, keyed "enabled" or "visible". Filled by
		/// InitializeValueChangedListener, so it is empty until that runs.
		/// </summary>
		private readonly Dictionary<string, List<string>> m_valueChangedProperties = new Dictionary<string, List<string>>();

		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;

		private bool m_visible;

		/// <summary>
		/// The group registers no value of its own. It only forwards to its children.
		/// </summary>
		public DialogGroupBox(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr,
								Script commonScript, int standardWidth)
			: base(node, nsmgr, commonScript)
		{
			m_visible = gpBox.Visible;

			m_parentDialog = dialog;

			// get enabled & visible condition
			m_enabledCondition = Condition.LoadDialogCondition(node, "enabled", nsmgr);
			m_visibleCondition = Condition.LoadDialogCondition(node, "visible", nsmgr);

			InitializeUIControls(standardWidth);
		}
		#region Overrides

		#region IDialogControl Members

		/// <summary>
		/// Enabled is taken from the inner panel, not from the group box itself.
		/// </summary>
		public bool ControlEnabled
		{
			get
			{
				return panel.Enabled;
			}
			set
			{
				// make this group box's border and background show greyed out
				panel.Enabled = value;

				// Every child is forced to the group's state. A child's own condition is reapplied
				// only through the notifications below.
				foreach (IDialogControl control in m_dialogControls)
				{
					// wrapped child control, hints: the parent group control UI is greyed out.
					control.ControlEnabled = value;
				}

				// this control is enabled, and has condition to make other property changed
				if (value && m_valueChangedProperties.ContainsKey("enabled"))
				{
					// when enabled is changed to "true", all its required values may affect other properties
					foreach (IValuedControl control in
						m_parentDialog.GetAllValuedControls(m_valueChangedProperties["enabled"]))
					{
						control.NotifyValueChanged();
					}
				}
			}
		}

		public bool ControlVisible
		{
			get
			{
				return m_visible;
			}
			// Unlike the leaf controls, there is no changed check here, so children are reset and
			// re-notified on every assignment.
			set
			{
				gpBox.Visible = m_visible = value;

				foreach (IDialogControl control in m_dialogControls)
				{
					// wrapped child control, hints: the parent group control UI is visible/invisible.
					control.ControlVisible = value;
				}

				// this control is visible, and has condition to make other properties changed
				if (value && m_valueChangedProperties.ContainsKey("visible"))
				{
					// when visible is changed to "true", all its required values may affect other properties
					foreach (IValuedControl control in
						m_parentDialog.GetAllValuedControls(m_valueChangedProperties["visible"]))
					{
						control.NotifyValueChanged();
					}
				}
			}
		}

		public void LoadData()
		{
			foreach (IDialogControl control in m_dialogControls)
			{
				control.LoadData();
			}
		}

		public void LoadData(Dictionary<string, FieldData> data)
		{
			foreach (IDialogControl control in m_dialogControls)
			{
				control.LoadData(data);
			}
		}

		/// <summary>
		/// Stops at the first child that fails, so later children are not checked and focus stays
		/// on the failing one.
		/// </summary>
		public bool ValidateData(Dictionary<string, string> data)
		{
			foreach (IDialogControl control in m_dialogControls)
			{
				if (!control.ValidateData(data))
					return false;
			}

			return true;
		}

		// run script
		// only affect current dialog box and its child control
		public bool RunScript(Dictionary<string, string> data)
		{
			foreach (IDialogControl control in m_dialogControls)
			{
				if (!control.RunScript(data))
					return false;
			}

			return true;
		}

		/// <summary>
		/// OrderBy puts false before true, and it is stable. Unavailable children run first and
		/// only remove their keys, then available children write theirs. If two children share a
		/// valueid, the available one's value survives.
		/// </summary>
		public void ApplyData(Dictionary<string, FieldData> data)
		{
			foreach (IDialogControl control in m_dialogControls.OrderBy(c => c.ControlEnabled && c.ControlVisible))
			{
				// Note: do not allow any of the settings in a disabled or hidden
				//		 group be sent to the Active Directory server
				control.ApplyData(data);
			}
		}

		/// <summary>
		/// Only this group's own conditions are returned to the caller. The children's mappings are
		/// kept in m_valueChangedProperties for re-notification.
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


			// set up nested controls' properties
			foreach (IDialogControl dialogControl in m_dialogControls)
			{
				Dictionary<string, List<string>> innerValueChangedProperties = dialogControl.InitializeValueChangedListener();

				foreach (KeyValuePair<string, List<string>> pair in innerValueChangedProperties)
				{
					// Lists are appended, so two children depending on the same value add that
					// name twice.
					if (!m_valueChangedProperties.ContainsKey(pair.Key))
						m_valueChangedProperties[pair.Key] = new List<string>();

					m_valueChangedProperties[pair.Key].AddRange(pair.Value);
				}
			}

			return valueChangedProperties;
		}

		#endregion // IDialogControl Members

		#endregion // Overrides

		#region Helper Methods

		/// <summary>
		/// Builds the child controls from the XML children in document order. Unknown element names
		/// are ignored.
		/// </summary>
		private void InitializeUIControls(int standardWidth)
		{
			this.SuspendLayout();

			// standardWidth is the width of caller FlowLayoutPanel
			// FlowLayoutPanel
			//    GroupBox <-- this
			//      Panel
			//        controls

			int width = standardWidth - gpBox.Padding.Left - gpBox.Padding.Right - gpBox.Margin.Left - gpBox.Margin.Right
						- panel.Padding.Left - panel.Padding.Right - panel.Margin.Left - panel.Margin.Right
						- Margin.Left - Margin.Right - Padding.Left - Padding.Right;

			// do not size this GroupBox and panel, they work cooperating with their parent FlowLayoutPanel
			// which can ensure the style is consistent and look good

			// process all child xml nodes
			// they can be edittext, numeric, dropdownlist, listbox, checkbox, text, groupbox, radiogroup or tablelayout control
			foreach (XmlElement info in m_node.ChildNodes.OfType<XmlElement>())
			{
				switch (info.Name)
				{
					case "edittext":
						{
							DialogEditText control = new DialogEditText(m_parentDialog, info, m_nsmgr, m_commonScript, width);

							AddDialogControl(control);

							break;
						}
					// Only edittext, dropdownlist, groupbox and tablelayout receive the computed
					// width.
					case "numeric":
						{
							DialogNumeric control = new DialogNumeric(m_parentDialog, info, m_nsmgr, m_commonScript);

							AddDialogControl(control);

							break;
						}
					case "dropdownlist":
						{
							DialogDropDownList control = new DialogDropDownList(m_parentDialog, info, m_nsmgr, m_commonScript, width);

							AddDialogControl(control);

							break;
						}
					case "listbox":
						{
							DialogListBox control = new DialogListBox(m_parentDialog, info, m_nsmgr, m_commonScript);

							AddDialogControl(control);

							break;
						}
					case "checkbox":
						{
							DialogCheckBox control = new DialogCheckBox(m_parentDialog, info, m_nsmgr);

							AddDialogControl(control);

							break;
						}
					case "groupbox":
						{
							// nested DialogGroupBox

							DialogGroupBox control = new DialogGroupBox(m_parentDialog, info, 
																		m_nsmgr, m_commonScript, width);

							// add to the list
							AddDialogControl(control);

							break;
						}
					case "radiogroup":
						{
							DialogRadioGroup control = new DialogRadioGroup(m_parentDialog, info, m_nsmgr);

							// add to the list
							AddDialogControl(control);

							break;
						}
					case "tablelayout":
						{
							DialogTableLayout control = new DialogTableLayout(m_parentDialog, info, m_nsmgr, m_commonScript, width);

							// add to the list
							AddDialogControl(control);

							break;
						}
					case "text":
						{
							Label label = new Label();
							label.AutoSize = true;
							// With UseMnemonic off, '&' in the template text shows literally
							// instead of marking an access key.
							label.UseMnemonic = false;
							label.Text = Loader.GetTextAttribute(info, m_nsmgr);
							label.Margin = new Padding(0, 3, 3, 0);

							// label is just Windows control
							panel.Controls.Add(label);

							break;
						}
				}
			}

			// Passing false defers the pending layout instead of forcing it here.
			this.ResumeLayout(false);
		}
		private void AddDialogControl(IDialogControl control)
		{
			// add to the list
			m_dialogControls.Add(control);

			panel.Controls.Add(control as Control);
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

		#endregion

	} // end class: DialogGroupBox
} // end namespace Zalmevik.DirectControl.GroupPolicy.UI
