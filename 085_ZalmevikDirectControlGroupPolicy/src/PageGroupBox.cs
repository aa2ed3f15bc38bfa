/*
 * Builds child page controls from the element children of its XML node and hands each page
 * operation to them. Children without their own keyname inherit the group's. ValidateData and
 * RunScript stop at the first child that fails, and ApplyData runs unavailable children before
 * available ones. Enabled and visible states are pushed down to every child whenever they are set.
 * InitializeValueChangedListener subscribes the group's own conditions and merges the value names
 * its children's conditions use. When the group becomes enabled or visible, it makes those named
 * controls notify, so the children re-evaluate conditions the cascade just overrode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	internal class PageGroupBox : GroupBox, IPageControl
	{
		private readonly TemplatePage m_parentPage;
		private readonly Condition m_enabledCondition;
		private readonly Condition m_visibleCondition;
		private bool m_visible;
		/// <summary>
		/// Children in XML order; labels from text elements are added to the panel but not here, so
		/// they take no part in load, apply or cascading.
		/// </summary>
		private readonly List<IPageControl> m_pageControls = new List<IPageControl>();
		/// <summary>
		/// Merged from direct children only; a nested group box keeps its own children's names in
		/// its own map. Names repeat if several children depend on the same value.
		/// </summary>
		private readonly Dictionary<string, List<string>> m_valueChangedProperties = new Dictionary<string, List<string>>();

		public PageGroupBox(TemplatePage page, XmlElement node, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
			: base(node, nsmgr, commonScript)
		{
			m_visible = gpBox.Visible;
			m_parentPage = page;
			m_enabledCondition = Condition.LoadPageCondition(node, "enabled", nsmgr);
			m_visibleCondition = Condition.LoadPageCondition(node, "visible", nsmgr);
			// Children are built here, so they register with the page while this group is being
			// constructed.
			InitializeUIControls(standardWidth);
		}

		/// <summary>
		/// The setter pushes the same value to every child, overriding their own enabled
		/// conditions. On a false-to-true change it then makes the controls those conditions depend
		/// on raise ValueChanged. Each child re-evaluates and can disable itself again.
		/// </summary>
		public bool ControlEnabled
		{
			get
			{
				return panel.Enabled;
			}

			set
			{
				bool enabledChanged = panel.Enabled != value;
				panel.Enabled = value;
				foreach (var childControl in m_pageControls)
				{
					childControl.ControlEnabled = value;
				}
				if (enabledChanged && value)
				{
					if (m_valueChangedProperties.ContainsKey("enabled"))
					{
						foreach (var item in m_parentPage.GetAllValuedControls(m_valueChangedProperties["enabled"]))
						{
							item.NotifyValueChanged();
						}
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

			// Unlike ControlEnabled, this re-notifies whenever the value is true, even if the
			// group was already visible; each child dropdown or text control also re-checks its
			// enabled condition when it turns visible.
			set
			{
				gpBox.Visible = m_visible = value;
				foreach (var childControl in m_pageControls)
				{
					childControl.ControlVisible = value;
				}

				if (value)
				{
					if (m_valueChangedProperties.ContainsKey("visible"))
					{
						foreach (var item in m_parentPage.GetAllValuedControls(m_valueChangedProperties["visible"]))
						{
							item.NotifyValueChanged();
						}
					}
				}
			}
		}

		public void LoadData(RegistryKey regKey)
		{
			// Enables the group and every child first, then each child loads and applies its own
			// reset.
			ControlEnabled = true;
			foreach (var pageControl in m_pageControls)
			{
				pageControl.LoadData(regKey);
			}
		}

		/// <summary>
		/// Children are visited in order and the first false is returned at once, so later children
		/// are left unchecked.
		/// </summary>
		public bool ValidateData(Dictionary<string, string> data)
		{
			foreach (var pageControl in m_pageControls)
			{
				if (!pageControl.ValidateData(data))
				{
					return false;
				}
			}
			return true;
		}

		public bool RunScript(RegistryKey regKey, Dictionary<string, string> data)
		{
			foreach (var pageControl in m_pageControls)
			{
				if (!pageControl.RunScript(regKey, data))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// OrderBy on a bool puts false first and keeps ties in order. For children [A available, B
		/// unavailable], B applies before A. Because each child deletes its value before writing,
		/// any available child sharing a value with an unavailable one writes last and keeps its
		/// value instead of a delval marker.
		/// </summary>
		public void ApplyData(RegistryKey regKey, PolicyState state)
		{
			foreach (var pageControl in m_pageControls.OrderBy(c => c.ControlEnabled && c.ControlVisible))
			{
				pageControl.ApplyData(regKey, state);
			}
	    }

		public Dictionary<string, List<string>> InitializeValueChangedListener()
		{
			var dependedProperties = new Dictionary<string, List<string>>();
			if (m_enabledCondition != null)
			{
				var requiredControls = m_parentPage.GetAllValuedControls(m_enabledCondition.RequiredValueNames);
				foreach (var item in requiredControls)
				{
					item.ValueChanged += new EventHandler(EnabledRequiredControlValueChanged);
				}

				dependedProperties["enabled"] = m_enabledCondition.RequiredValueNames.ToList();
			}

			if (m_visibleCondition != null)
			{
				var requiredControls = m_parentPage.GetAllValuedControls(m_visibleCondition.RequiredValueNames);
				foreach (var item in requiredControls)
				{
					item.ValueChanged += new EventHandler(VisibleRequiredControlValueChanged);
				}

				dependedProperties["visible"] = m_visibleCondition.RequiredValueNames.ToList();
			}

			foreach (var childControl in m_pageControls)
			{
				var childDependedProperties = childControl.InitializeValueChangedListener();
				foreach (var childItem in childDependedProperties)
				{
					if (!m_valueChangedProperties.ContainsKey(childItem.Key))
					{
						m_valueChangedProperties[childItem.Key] = new List<string>();
					}
					m_valueChangedProperties[childItem.Key].AddRange(childItem.Value);
				}
			}
			return dependedProperties;
		}

		private void InitializeUIControls(int standardWidth)
		{
			SuspendLayout();
			// Width left for children after the group box, panel and this control's margins and
			// padding. For example, 400 minus gpBox padding 3+3 and margin 3+3 with everything
			// else zero gives 388.
			int childWidth = standardWidth - gpBox.Padding.Left - gpBox.Padding.Right - gpBox.Margin.Left - gpBox.Margin.Right
				- panel.Padding.Left - panel.Padding.Right - panel.Margin.Left - panel.Margin.Right
				- Margin.Left - Margin.Right - Padding.Left - Padding.Right;

			string groupKeyName = Loader.GetKeyNameAttribute(m_node, m_nsmgr);
			// Only element nodes are used, and unrecognised element names are skipped. Tablelayout
			// and text elements get no inherited keyname, and only edittext, dropdownlist,
			// groupbox and tablelayout children receive childWidth.
			foreach (XmlNode node in m_node.ChildNodes)
			{
				var element = node as XmlElement;
				if (element == null)
				{
					continue;
				}
				string name = element.Name;
				switch (name)
				{
					case "edittext":
						SetKeyname(element, groupKeyName);
						var edittextControl = new PageEditText(m_parentPage, element, m_nsmgr, m_commonScript, childWidth);
						AddPageControl(edittextControl);
						break;
					case "numeric":
						SetKeyname(element, groupKeyName);
						var numericControl = new PageNumeric(m_parentPage, element, m_nsmgr, m_commonScript);
						AddPageControl(numericControl);
						break;
					case "dropdownlist":
						SetKeyname(element, groupKeyName);
						var dropdownlistControl = new PageDropDownList(m_parentPage, element, m_nsmgr, m_commonScript, childWidth);
						AddPageControl(dropdownlistControl);
						break;
					case "listbox":
						SetKeyname(element, groupKeyName);
						var listboxControl = new PageListBox(m_parentPage, element, m_nsmgr, m_commonScript);
						AddPageControl(listboxControl);
						break;
					case "checkbox":
						SetKeyname(element, groupKeyName);
						var checkboxControl = new PageCheckBox(m_parentPage, element, m_nsmgr);
						AddPageControl(checkboxControl);
						break;
					case "groupbox":
						SetKeyname(element, groupKeyName);
						var groupboxControl = new PageGroupBox(m_parentPage, element, m_nsmgr, m_commonScript, childWidth);
						AddPageControl(groupboxControl);
						break;
					case "radiogroup":
						SetKeyname(element, groupKeyName);
						var radiogroupControl = new PageRadioGroup(m_parentPage, element, m_nsmgr);
						AddPageControl(radiogroupControl);
						break;
					case "tablelayout":
						var tablePanelControl = new PageTableLayout(m_parentPage, element, m_nsmgr, m_commonScript, childWidth);
						AddPageControl(tablePanelControl);
						break;
					case "texteditor":
						SetKeyname(element, groupKeyName);
						var texteditorControl = new PageTextEditor(m_parentPage, element, m_nsmgr, m_commonScript);
						AddPageControl(texteditorControl);
						break;
					case "text":
						var textControl = new Label
						{
							AutoSize = true,
							UseMnemonic = false,
							Text = element.GetAttribute("text"),
							Margin = new Padding(0, 3, 3, 0)
						};
						panel.Controls.Add(textControl);
						break;
				}
			}
			// Passing false resumes layout logic without forcing an immediate layout pass.
			ResumeLayout(false);
		}

		private void AddPageControl(IPageControl control)
		{
			m_pageControls.Add(control);
			panel.Controls.Add(control as Control);
		}

		/// <summary>
		/// Writes the inherited keyname into the XML element itself, so the child reads it when
		/// constructed; an element with its own keyname keeps it.
		/// </summary>
		private void SetKeyname(XmlElement node, String groupKeyname)
		{
			if (String.IsNullOrEmpty(Loader.GetKeyNameAttribute(node,m_nsmgr)))
			{
				node.SetAttribute("keyname", groupKeyname);
			}
		}

		/// <summary>
		/// Evaluates the group's enabled condition from the current values; setting ControlEnabled
		/// then cascades to all children.
		/// </summary>
		private void EnabledRequiredControlValueChanged(object sender, EventArgs e)
		{
			var values = m_parentPage.GetRequiredValuedControls(m_enabledCondition.RequiredValueNames);
			ControlEnabled = m_enabledCondition.Evaluate(values);
		}

		/// <summary>
		/// Evaluates the group's visible condition; setting ControlVisible cascades to all children
		/// and re-notifies their dependencies when true.
		/// </summary>
		private void VisibleRequiredControlValueChanged(object sender, EventArgs e)
		{
			var values = m_parentPage.GetRequiredValuedControls(m_visibleCondition.RequiredValueNames);
			ControlVisible = m_visibleCondition.Evaluate(values);
		}
	}
}
