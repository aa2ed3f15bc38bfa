/*
 * Renders one XML-described drop-down field. The constructor lays out a label and a combo box,
 * fills the list from child list-item elements and remembers the item flagged as selected. The
 * label sits beside the combo box when it fits within LABEL_WIDTH and above it otherwise; the
 * combo box width comes from the caller's standard width, the element's width limit and any inline
 * label. Through IValuedControl the field reports its value, tests it against conditions and is
 * enabled or disabled: disabling blanks it, and re-enabling restores the default item.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;

using Zalmevik.DirectControl.Util;
using System.Collections.Generic;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
	/// Summary description for DropDownList.
	/// </summary>
	
    internal class DropDownList: UserControl, IValuedControl
	{
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected System.Windows.Forms.FlowLayoutPanel panel;
        private System.Windows.Forms.FlowLayoutPanel panelIn;
        private System.Windows.Forms.Label labInline;
        private System.Windows.Forms.Label labTop;
        protected System.Windows.Forms.ComboBox comboBox;

        protected UILock m_uiLock = new UILock();
        
        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;
        protected Script m_commonScript;
        protected BaseScriptEngine m_engine;
        
        private ListItem       m_defaultItem;

        /// <summary>
        /// Widest inline label, in pixels, before the label moves above the combo box.
        /// </summary>
        private const int LABEL_WIDTH = 150;
        /// <summary>
        /// Lower bound applied to the element's width attribute.
        /// </summary>
        private const int MIN_WIDTH = 50;

        public DropDownList(XmlElement node, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
		{
            InitializeComponent();

			m_node = node;
			m_nsmgr = nsmgr;
			m_commonScript = commonScript;
            InitializeUIControls(standardWidth);
		}
        
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panel = new System.Windows.Forms.FlowLayoutPanel();
            this.labTop = new System.Windows.Forms.Label();
            this.panelIn = new System.Windows.Forms.FlowLayoutPanel();
            this.labInline = new System.Windows.Forms.Label();
            this.comboBox = new System.Windows.Forms.ComboBox();
            this.panel.SuspendLayout();
            this.panelIn.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel.Controls.Add(this.labTop);
            this.panel.Controls.Add(this.panelIn);
            this.panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new System.Windows.Forms.Padding(0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(56, 34);
            this.panel.TabIndex = 0;
            this.panel.WrapContents = false;
            // 
            // labTop
            // 
            this.labTop.AutoSize = true;
            this.labTop.Location = new System.Drawing.Point(0, 0);
            this.labTop.Margin = new System.Windows.Forms.Padding(0);
            this.labTop.Name = "labTop";
            this.labTop.Size = new System.Drawing.Size(0, 13);
            this.labTop.TabIndex = 0;
            // 
            // panelIn
            // 
            this.panelIn.AutoSize = true;
            this.panelIn.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelIn.Controls.Add(this.labInline);
            this.panelIn.Controls.Add(this.comboBox);
            this.panelIn.Location = new System.Drawing.Point(0, 13);
            this.panelIn.Margin = new System.Windows.Forms.Padding(0);
            this.panelIn.Name = "panelIn";
            this.panelIn.Size = new System.Drawing.Size(56, 21);
            this.panelIn.TabIndex = 0;
            this.panelIn.WrapContents = false;
            // 
            // labInline
            // 
            this.labInline.AutoSize = true;
            this.labInline.Location = new System.Drawing.Point(0, 3);
            this.labInline.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.labInline.Name = "labInline";
            this.labInline.Size = new System.Drawing.Size(0, 13);
            this.labInline.TabIndex = 0;
            // 
            // comboBox
            // 
            this.comboBox.FormattingEnabled = true;
            this.comboBox.Location = new System.Drawing.Point(6, 0);
            this.comboBox.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.comboBox.Name = "comboBox";
            this.comboBox.Size = new System.Drawing.Size(50, 21);
            this.comboBox.TabIndex = 1;
            // 
            // DropDownList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.panel);
            this.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.Name = "DropDownList";
            this.Size = new System.Drawing.Size(56, 34);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.panelIn.ResumeLayout(false);
            this.panelIn.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

        #region Initialization
        private void InitializeUIControls(int standardWidth)
        {
            // With the margins set in InitializeComponent, the deductions below total 6 pixels:
            // the control's own right margin of 3 and the combo box's left margin of 3. So a
            // standard width of 400 leaves 394 for the combo box and any inline label.
            SuspendLayout();

            // Calculate available width
            int availableWidth = standardWidth
                - Margin.Left - Margin.Right - Padding.Left - Padding.Right
                - panel.Margin.Right - panel.Margin.Left - panel.Padding.Right - panel.Padding.Left
                - panelIn.Margin.Right - panelIn.Margin.Left - panelIn.Padding.Right - panelIn.Padding.Left
                - comboBox.Margin.Left - comboBox.Margin.Right;

            string widthAttr = m_node.GetAttribute(XmlNames.Width);
            // A missing or empty width attribute means no limit. A value such as 30 is raised to
            // 50, while 300 caps the combo box at 300 even when more space is available.
            int widthLimit = (!string.IsNullOrEmpty(widthAttr)) ? XmlConvert.ToInt32(widthAttr) : Int32.MaxValue;
            if (widthLimit < MIN_WIDTH)
            {
                // Set minimal width, since limit is too small.
                widthLimit = MIN_WIDTH;
            }

            // Get and set label
            string text = Loader.GetTextAttribute(m_node, m_nsmgr);
            // Without label text both labels are dropped, and the combo box takes the full
            // available width, capped by the limit.
            if (text == null || text.Length == 0)
            {
                panel.Controls.Remove(labTop);
                panelIn.Controls.Remove(labInline);
                comboBox.Width = Math.Min(availableWidth, widthLimit);
            }
            else
            {
                labInline.Text = text;
                // The inline label gets the text first so its auto-sized width can be measured. It
                // keeps that text even when it is moved above, and CheckRequired reads it first
                // when naming the field.
                if (labInline.Width > LABEL_WIDTH)
                {
                    panelIn.Controls.Remove(labInline);
                    labTop.Text = text;
                    comboBox.Width = Math.Min(availableWidth, widthLimit);
                }
                else
                {
                    panel.Controls.Remove(labTop);
                    // In the inline case the label width and its margins (0 and 3) come out of the
                    // space: a 100-pixel label leaves 394 - 100 - 3 = 291, and then the width
                    // limit applies.
                    comboBox.Width = Math.Min(availableWidth - labInline.Width - labInline.Margin.Left - labInline.Margin.Right, widthLimit);
                }
            }
            
            // Editable
            if (XmlConvert.ToBoolean(m_node.GetAttribute(XmlNames.Editable)))
            {
                // An editable list lets the user type a value that is not in the list, and
                // GetValue then returns that text. XmlConvert.ToBoolean accepts only true, false,
                // 1 or 0 and throws on anything else, including an empty string.
                comboBox.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else
            {
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            }

            // Initialize items
            foreach (XmlElement listitem in m_node.SelectNodes(Loader.AddPrefix(XmlNames.Listitem), m_nsmgr))
            {
                // When several items are flagged as selected, the last one becomes the default;
                // when none is, the default stays null.
                ListItem item = new ListItem(listitem);
                comboBox.Items.Add(item);
                if (XmlConvert.ToBoolean(listitem.GetAttribute(XmlNames.Selected)))
                {
                    // Hold the default item
                    m_defaultItem = item;
                }
            }

            // Sorting is switched on after the items are added; m_defaultItem holds a reference,
            // so the reordering does not disturb it.
            comboBox.Sorted = XmlConvert.ToBoolean(m_node.GetAttribute(XmlNames.Sort));

            ResumeLayout();
        }
        #endregion

        #region IValuedControl Members

        public event System.EventHandler ValueChanged;

        public virtual bool IsAvailable
        {
            get { return this.ControlEnabled; }
        }

        public void NotifyValueChanged()
        {
            // The event is skipped while m_uiLock is acquired, and it is raised inside an Acquire
            // scope that ends with the using block.
            if (m_uiLock.IsAcquired)
            {
                return;
            }
            using (m_uiLock.Acquire())
            {
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool CheckIfValueSatisfies(string value, string conditionType)
        {
            // A disabled field counts as empty. Equals against an empty string then succeeds, and
            // Contains for any non-empty string fails.
            string cValue = IsAvailable ? (this.GetValue() ?? string.Empty) : string.Empty;
            switch (conditionType)
            {
                case XmlNames.Equals:
                    return string.Equals(cValue, value, StringComparison.InvariantCulture);
                case XmlNames.NotEquals:
                    return !string.Equals(cValue, value, StringComparison.InvariantCulture);
                case XmlNames.Contains:
                    // Contains is an ordinal, case-sensitive substring test, unlike the
                    // invariant-culture Equals comparisons above.
                    return cValue.Contains(value);
                case XmlNames.NotContains:
                    return !cValue.Contains(value);
                // Unknown condition types never match.
                default:
                    return false;
            }
        }

        public bool ControlEnabled
        {
            get { return comboBox.Enabled; }
            set
            {
                // The old state is read before assignment, so the default is restored only on a
                // disabled-to-enabled change; enabling an already enabled control keeps the
                // current choice.
                bool enableStateChanged = (comboBox.Enabled != value);
                comboBox.Enabled = value;
                if (!value)
                {
                    // Disabling clears both the selection and any typed text.
                    comboBox.SelectedItem = null;
                    comboBox.Text = string.Empty;
                }
                else
                {
                    // If the previous state is dis-enabled, then set the default value
                    if (enableStateChanged)
                    {
                        SetDefault();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The combo box displays ToString, which is the element's text attribute, while GetValue
        /// reads the value attribute through Node.
        /// </summary>
        protected class ListItem
        {
            public ListItem(XmlElement node)
            {
                m_node = node;
                this.m_name = node.GetAttribute(XmlNames.Text);
            }

            public XmlElement Node { get { return m_node; } }
            public override string ToString()
            {
                return m_name;
            }

            private XmlElement m_node;
            private string m_name;
        }

        #region Common methods
        protected bool CheckRequired()
        {
            // Only a field marked required is checked; the text is empty when nothing is selected
            // or typed.
            if (XmlConvert.ToBoolean(m_node.GetAttribute(XmlNames.Required)))
            {
                if (comboBox.Text == null || comboBox.Text.Length == 0)
                {
                    string str = labInline.Text.Length > 0 ? labInline.Text : labTop.Text;
                    if (str.Length > 0)
                    {
                        Zalmevik.DirectControl.Util.MessageBox.ShowWarning(Strings.Get("WarnRequiredValueFor", str));
                    }
                    else
                    {
                        Zalmevik.DirectControl.Util.MessageBox.ShowWarning(Strings.Get("WarnRequiredValue"));
                    }
                    comboBox.Focus();
                    // Focus returns to the combo box, and false signals to the caller that
                    // validation failed.
                    return false;
                }
            }
            return true;
        }

        protected void SetDefault()
        {
            // A null default item clears the selection.
            comboBox.SelectedItem = m_defaultItem;
        }

        protected string GetValue()
        {
            ListItem item = comboBox.SelectedItem as ListItem;
            string retVal;
            // With no selected ListItem, the raw combo box text is returned, which covers values
            // typed into an editable list.
            if (item != null)
            {
                retVal = item.Node.GetAttribute(XmlNames.Value);
            }
            else
            {
                retVal = comboBox.Text;
            }
            return retVal;
        }
        #endregion
    }
}
