/*
 * Binds a text template control to one registry string value. LoadData reads the value, decrypting
 * it when the node is marked encrypted. RunScript runs an optional validation script, then an
 * optional data-process script, then encryption, and keeps the result in m_data. ApplyData writes
 * m_data, so RunScript has to succeed before an Enabled apply writes the current text.
 * ValidateData, by contrast, collects the raw typed text. Enabled and visible conditions are
 * loaded in the constructor and subscribed to by InitializeValueChangedListener.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
using MessageBox = Zalmevik.DirectControl.Util.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// PageEditText is a derived class for Edittext template control, it provids more functions for page relative operations.
	internal class PageEditText : EditText, IPageControl
	{
		private readonly TemplatePage m_parentPage;
		/// <summary>
		/// Separate from the validation engine because the dataprocess node builds its own engine;
		/// it is created on first use and reused.
		/// </summary>
		private BaseScriptEngine m_processEngine;
		/// <summary>
		/// Processed and possibly encrypted text from the last RunScript that got past validation;
		/// null before that.
		/// </summary>
		private string m_data;
		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;
		private bool m_visible;

		public PageEditText(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
			: base(node, nsmgr, commonScript, standardWidth)
		{
			m_visible = Visible;
			InitializeComponent();
			m_parentPage = page;
			m_parentPage.AddValuedControl(m_node, this);

			m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
			m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
		}

		private void InitializeComponent()
		{
			txtBox.TextChanged += TextBoxTextChanged;
		}

		public bool ControlVisible
		{
			get
			{
				return m_visible;
			}

			set
			{
				// A false-to-true change re-evaluates the enabled condition so the shown control
				// reflects current values; hiding it leaves ControlEnabled unchanged.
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
				ControlEnabled = true;
				string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
				string valueName = m_node.GetAttribute("valuename");
				string value = string.Empty;
				// A missing subkey or value leaves the text box empty.
				regKey = regKey.OpenSubKey(keyName);
				if (regKey != null)
				{
					object curValue = regKey.GetValue(valueName);
					if (curValue != null)
					{
						value = curValue.ToString();
					}
				}

				// When encrypted is true, the stored text is decrypted before display: the success
				// callback replaces value, and an error callback shows the message.
				if (XmlConvert.ToBoolean(m_node.GetAttribute("encrypted")))
				{
					// decrypt the data
					ValueHelper.DecryptString(value, this, resultValue =>
					{
                        value = resultValue;
					}, 
					errorMessage => 
					{ 
						MessageBox.ShowError(errorMessage); 
					});
				}

				txtBox.Text = value;
			}
		}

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

			// The raw text, not m_data, goes into data under the path combined from keyname and
			// valuename; a null data only validates.
			if (data != null)
			{
				// Get value of keyname attribute
				string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
				string valueName = m_node.GetAttribute("valuename");
				string path = TemplatePolicy.CombineValues(keyName, valueName);
				data[path] = txtBox.Text;
			}
			return true;
		}

		/// <summary>
		/// Unavailable controls pass without touching m_data. A failed validation returns before
		/// m_data changes, so it keeps its previous content. Exceptions focus the text box and are
		/// rethrown.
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
					string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
					string customError = string.Empty;
					if (!TemplatePolicy.RunPageValidationScript(m_engine, methodNode, m_nsmgr, txtBox.Text, regKey, data, keyName, ref customError))
					{
						MessageBox.ShowWarning(customError);
						txtBox.Focus();
						return false;
					}
				}

				// Data processing runs on plain text and encryption comes last, so the process
				// script never sees ciphertext.
				string text = txtBox.Text;
				var dataProcessNode = m_node.SelectSingleNode(Loader.AddPrefix("dataprocess"), m_nsmgr) as XmlElement;
				if (dataProcessNode != null)
				{
					var methodNode = dataProcessNode.SelectSingleNode(Loader.AddPrefix("method"), m_nsmgr) as XmlElement;
					if (m_processEngine == null)
					{
						m_processEngine = TemplatePolicy.CreateScriptEngine(dataProcessNode, m_nsmgr, m_commonScript);
					}
					string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
					text = TemplatePolicy.RunDataProcessScript(m_processEngine, methodNode, m_nsmgr, text, regKey, data, keyName);
				}

				if (XmlConvert.ToBoolean(m_node.GetAttribute("encrypted")))
				{
					// encrypt the value
					text = ValueHelper.EncryptString(text, this, null, null);
				}

				m_data = text;
			}
			catch (Exception)
			{
				txtBox.Focus();
				throw;
			}
			return true;
		}

		/// <summary>
		/// Clears the delval marker and the value first, so each state starts from nothing.
		/// Disabled, or unavailable under Enabled, writes a delval marker, and Enabled writes
		/// m_data always as a String regardless of any valuetype attribute.
		/// </summary>
		public void ApplyData(RegistryKey regKey, PolicyState state)
		{
			string keyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
			string valueName = m_node.GetAttribute("valuename");
			TemplatePolicy.ClearDelVal(regKey, keyName, valueName);
			TemplatePolicy.DeleteValue(regKey, keyName, valueName);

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
				TemplatePolicy.SaveValue(regKey, keyName, valueName, m_data, RegistryValueType.String);
			}
		}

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
				return ControlEnabled && ControlVisible;
			}
		}

		private void TextBoxTextChanged(object sender, EventArgs e)
		{
			NotifyValueChanged();
			m_parentPage.RaiseChanged();
		}

		/// <summary>
		/// Re-reads the controls named by the enabled condition and sets ControlEnabled from its
		/// result.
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
