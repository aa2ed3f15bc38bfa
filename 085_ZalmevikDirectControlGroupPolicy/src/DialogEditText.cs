/*
 * Binds a text box to one value id. LoadData copies the stored string in, and ValidateData checks
 * the required flag and conflicting edits. RunScript applies the node's optional validation
 * script, and ApplyData writes non-empty text back with an encryption flag read from the node. The
 * constructor registers the control with the parent Dialog and loads optional enabled and visible
 * conditions. InitializeValueChangedListener subscribes to the controls those conditions name, so
 * their changes update ControlEnabled and ControlVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// DialogEditText text control
	//
	internal class DialogEditText : EditText, IDialogControl
	{
		private readonly Dialog m_parentDialog;

		private string m_initialValue = string.Empty;

		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;

		private bool m_visible;

		// constructor
		public DialogEditText(Dialog dialog, XmlElement node, XmlNamespaceManager nsmgr, 
								Script commonScript, int standardWidth)
			: base(node, nsmgr, commonScript, standardWidth)
		{
			// Captures visibility before any setter runs, so ControlVisible starts from the
			// control's initial Visible state.
			m_visible = Visible;

			InitializeComponent();

			m_parentDialog = dialog;

			m_parentDialog.AddValuedControl(m_node, this);

			// get enabled & visible condition
			m_enabledCondition = Condition.LoadDialogCondition(node, "enabled", nsmgr);
			m_visibleCondition = Condition.LoadDialogCondition(node, "visible", nsmgr);
		}

		private void InitializeComponent()
		{
			txtBox.TextChanged += TextBoxTextChanged;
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
				// Only a change from hidden to shown with an enabled condition recomputes the
				// enabled state from the required controls.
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
		/// A missing key leaves both the text box and m_initialValue unchanged; a present key sets
		/// both to the stored string.
		/// </summary>
		public void LoadData(Dictionary<string, FieldData> data)
		{
			using (m_uiLock.Acquire())
			{
				// set up value
				string valueName = m_node.GetAttribute("valueid");

				if (data.ContainsKey(valueName))
				{
					txtBox.Text = m_initialValue = data[valueName].Value;
				}
			}
		}

		/// <summary>
		/// Validates the raw text. Unavailable controls pass without writing, and a failed required
		/// or conflict check returns false, the latter after focusing the text box. Only success
		/// stores the text in data, when data is non-null.
		/// </summary>
		public bool ValidateData(Dictionary<string, string> data)
		{
			if (!IsAvailable)
				return true;

			if (!CheckRequired())
				return false;

			string valueId = m_node.GetAttribute("valueid");

			string input = txtBox.Text;

			// validate no conflict change
			if (!m_parentDialog.ValidateNoConflict(valueId, input, m_initialValue))
			{
				txtBox.Focus();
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
			if (!IsAvailable)
				return true;

			try
			{
				XmlElement validationNode = m_node.SelectSingleNode(Loader.AddPrefix("validation"), m_nsmgr) as XmlElement;

				if (validationNode != null)
				{
					XmlElement method = validationNode.SelectSingleNode(Loader.AddPrefix("method"), m_nsmgr) as XmlElement;

					// Builds the script engine on first use and caches it in m_engine for later
					// runs.
					if (m_engine == null)
						m_engine = TemplatePolicy.CreateScriptEngine(validationNode, m_nsmgr, m_commonScript);

					string message = string.Empty;

					// run script
					// returns true if passed
					// returns false if failed

					if (!TemplatePolicy.RunDialogValidationScript(m_engine, method, txtBox.Text, data, ref message))
					{
						// On failure the script's message is shown as a warning, focus returns to
						// the text box and false is returned.
						Util.MessageBox.ShowWarning(message);
						txtBox.Focus();
						return false;
					}
				}
			}
			catch (Exception)
			{
				// Exceptions from building or running the script refocus the text box and are
				// rethrown unchanged.
				txtBox.Focus();
				throw;
			}

			return true;
		}

		/// <summary>
		/// Removing the key first means an unavailable control, or an empty text box, leaves no
		/// entry for this value.
		/// </summary>
		public void ApplyData(Dictionary<string, FieldData> data)
		{
			// remove existing data, then store the current value if this control is available
			string key = m_node.GetAttribute("valueid");

			if (data.ContainsKey(key))
				data.Remove(key);

			if (!IsAvailable)
				return;

			string input = txtBox.Text;

			if (!string.IsNullOrEmpty(input))
			{
				// XmlConvert.ToBoolean accepts only true, false, 1 or 0 and throws FormatException
				// otherwise. The node's encrypted attribute must therefore hold one of these
				// whenever non-empty text is applied.
				bool encrypted = XmlConvert.ToBoolean(m_node.GetAttribute("encrypted"));
				data[key] = new FieldData(input, encrypted);
			}
		}

		/// <summary>
		/// Attaches the matching handler to each control found for a condition's value names. It
		/// returns those names keyed by "enabled" or "visible".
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

		#region Event Handlers

		private void TextBoxTextChanged(object sender, EventArgs e)
		{
			NotifyValueChanged();
		}

		/// <summary>
		/// Looks up the enabled condition's required controls, evaluates it against them and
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

	} // end class: DialogEditText
} // end namespace Zalmevik.DirectControl.GroupPolicy.UI
