/*
 * A Windows Forms control that builds a captioned text box, with an optional button, from an XML
 * element's attributes and its optional button child element, and exposes it as an IValuedControl.
 * The constructor runs the designer layout first and stores the node, namespace manager and shared
 * script. InitializeUIControls then removes whichever labels or button the element does not need
 * and sizes the text box to a caller-given width. The button opens a Dialog seeded with the
 * current text and copies the dialog's value back on OK. ControlEnabled ties enabling to the
 * value: disabling clears the text and re-enabling restores the default, while condition checks
 * see an empty string when the control is disabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;


using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    //--------------------------------------------------------------------
    //
    //  EditText
    //
    //--------------------------------------------------------------------
    internal class EditText : UserControl, IValuedControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// labTop shows the caption above the row; labInline shows it on the same row, left of the
        /// text box, inside panelIn.
        /// </summary>
        private Label labTop;
        protected TextBox txtBox;
        protected FlowLayoutPanel panel;
        protected Button button;
        private FlowLayoutPanel panelIn;
        private Label labInline;

        /// <summary>
        /// Element read for required, default, width, passwordchar, readonly, charcasing and
        /// maxlength, and for an optional button child.
        /// </summary>
        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;
        protected BaseScriptEngine m_engine;
        protected Script m_commonScript;

        /// <summary>
        /// Space reserved for the button when sizing the text box; the designer also uses it as the
        /// button's width.
        /// </summary>
        private const int BUTTON_WIDTH = 75;
        /// <summary>
        /// An inline caption wider than this is moved above the text box.
        /// </summary>
        private const int LABEL_WIDTH = 100;
        /// <summary>
        /// Lower bound applied to the width attribute.
        /// </summary>
        private const int MIN_WIDTH = 10;

        /// <summary>
        /// Held while ValueChanged is being raised, so NotifyValueChanged can detect reentry.
        /// </summary>
        protected UILock m_uiLock = new UILock();

        //--------------------------------------------------------------------
        //  Constructor
        //--------------------------------------------------------------------
        public EditText(XmlElement node, XmlNamespaceManager nsmgr, Script commonScript, int standardWidth)
        {
            // Must run before InitializeUIControls, which reads, resizes and removes the controls
            // created here.
            InitializeComponent();

            m_node = node;
            m_nsmgr = nsmgr;
            m_commonScript = commonScript;

            InitializeUIControls(standardWidth);
        }

        /// <summary>
        /// Checks if this control has a valid value.
        /// The returned value indicates whether the value is valid or not.
        /// </summary>
        /// <returns></returns>
        protected bool CheckRequired()
        {
            // The element must carry a required attribute that XmlConvert.ToBoolean accepts (true,
            // false, 1 or 0); an empty or missing attribute makes it throw FormatException.
            bool required = XmlConvert.ToBoolean(m_node.GetAttribute("required"));

            if (required && txtBox.Text.Length == 0)
            {
                // Prefers the inline caption. labInline keeps its text even when the caption was
                // moved to the top, so either label can supply the name.
                string text = (labInline.Text.Length > 0 ? labInline.Text : labTop.Text);

                if (text.Length > 0)
                    Zalmevik.DirectControl.Util.MessageBox.ShowWarning(Strings.Get("WarnRequiredValueFor", text));
                else
                    Zalmevik.DirectControl.Util.MessageBox.ShowWarning(Strings.Get("WarnRequiredValue"));

                // Puts the cursor in the empty box so the user can fill it in right after the
                // warning.
                txtBox.Focus();
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets a default value in the text box.
        /// </summary>
        protected void SetDefault()
        {
            txtBox.Text = m_node.GetAttribute("default");
        }

        /// <summary>
        /// Initializes all the UI Controls of this control
        /// to have valid values according to the XmlElement.
        /// </summary>
        private void InitializeUIControls(int standardWidth)
        {
            SuspendLayout();

            Debug.Assert(panel != null);
            Debug.Assert(panelIn != null);
            Debug.Assert(labTop != null);
            Debug.Assert(labInline != null);

            // Horizontal space left for label, text box and button on one row. With the designer
            // margins (this.Margin right 3, txtBox.Margin left 3), a standardWidth of 300 gives
            // 300 - 3 - 3 = 294.
            int width = (standardWidth - this.Margin.Left - this.Margin.Right
                            - this.Padding.Left - this.Padding.Right
                            - panel.Margin.Right - panel.Margin.Left
                            - panel.Padding.Left - panel.Padding.Right
                            - panelIn.Margin.Right - panelIn.Margin.Left
                            - panelIn.Padding.Left - panelIn.Padding.Right
                            - txtBox.Margin.Left - txtBox.Margin.Right);

            // Determine TextBox width
            string strWidth = m_node.GetAttribute("width");
            // With no width attribute, txtWidth is Int32.MaxValue, so each Math.Min below picks
            // the computed space. A width of 5 is raised to 10.
            int txtWidth = (!String.IsNullOrEmpty(strWidth) ? XmlConvert.ToInt32(strWidth) : System.Int32.MaxValue);
            if (txtWidth < MIN_WIDTH) txtWidth = MIN_WIDTH;


            // This local shadows the button field; this.button is the WinForms control, and this
            // local is its XML description.
            XmlElement button = m_node.SelectSingleNode(Loader.AddPrefix("button"), m_nsmgr) as XmlElement;
            string text = Loader.GetTextAttribute(m_node, m_nsmgr);

            // If the button element is there...
            if (button != null)
            {
                // Remove InlineLabel from its parent panel.
                panelIn.Controls.Remove(labInline);

                // Determine the panel items visibility
                if (text.Length > 0)
                    labTop.Text = text;
                else
                    panel.Controls.Remove(labTop);
                
                // Determine the button's text label
                String strValue = Loader.GetTextAttribute(button, m_nsmgr);
                this.button.Text = strValue;
                // button_Click reads the element back from Tag to find its dialog.
                this.button.Tag = button;

                // Determine the textbox width
                txtBox.Width = Math.Min(width - this.button.Margin.Left - this.button.Margin.Right - BUTTON_WIDTH, txtWidth);
            }
            else
            {
                panelIn.Controls.Remove(this.button);
                
                if (text.Length > 0)
                {
                    labInline.Text = text;

                    // if the text length is too long, labInline is moved to the labTop.
                    if (labInline.Width > LABEL_WIDTH)
                    {
                        panelIn.Controls.Remove(labInline);

                        labTop.Text = text;
                        txtBox.Width = Math.Min(width, txtWidth);
                    }
                    else
                    {
                        panel.Controls.Remove(labTop);
                        txtBox.Width = Math.Min(width - labInline.Width - labInline.Margin.Left - labInline.Margin.Right, txtWidth);
                    }
                }
                else
                {
                    panel.Controls.Remove(labTop);
                    panelIn.Controls.Remove(labInline);
                    txtBox.Width = Math.Min(width, txtWidth);
                }
            }


            // Determine password char.
            string strPasswordChar = m_node.GetAttribute("passwordchar");

            // Only the first character of the attribute is used.
            if (!String.IsNullOrEmpty(strPasswordChar))
                txtBox.PasswordChar = strPasswordChar[0];


            // Determine readonly
            string strReadOnly = m_node.GetAttribute("readonly");

            // Without the attribute, the designer default (editable) stays.
            if (!String.IsNullOrEmpty(strReadOnly))
                txtBox.ReadOnly = XmlConvert.ToBoolean(strReadOnly);


            // Determine character casing
            string strCharCasing = m_node.GetAttribute("charcasing");
            txtBox.CharacterCasing = SchemaType.GetCharCasing(strCharCasing);


            // Determine the max length
            string maxLength = m_node.GetAttribute("maxlength");

            // Without the attribute, the TextBox keeps its own default MaxLength.
            if (!String.IsNullOrEmpty(maxLength))
                txtBox.MaxLength = XmlConvert.ToInt32(maxLength);

            ResumeLayout(false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// panel flows top-down, holding labTop and then panelIn; panelIn holds labInline, txtBox
        /// and button left to right. InitializeUIControls later removes from these collections
        /// whatever the element does not use.
        /// </summary>
        private void InitializeComponent()
        {
            this.labTop = new Label();
            this.txtBox = new TextBox();
            this.panel = new FlowLayoutPanel();
            this.panelIn = new FlowLayoutPanel();
            this.labInline = new Label();
            this.button = new Button();
            this.panel.SuspendLayout();
            this.panelIn.SuspendLayout();
            this.SuspendLayout();
            // 
            // labTop
            // 
            this.labTop.AutoSize = true;
            this.labTop.Location = new Point(0, 0);
            this.labTop.Margin = new Padding(0);
            this.labTop.Name = "labTop";
            this.labTop.Size = new Size(0, 13);
            this.labTop.TabIndex = 0;
            // 
            // txtBox
            // 
            this.txtBox.Location = new Point(6, 2);
            this.txtBox.Margin = new Padding(3, 2, 0, 0);
            this.txtBox.Name = "txtBox";
            this.txtBox.Size = new Size(200, 20);
            this.txtBox.TabIndex = 1;
            // 
            // panel
            // 
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel.Controls.Add(this.labTop);
            this.panel.Controls.Add(this.panelIn);
            this.panel.FlowDirection = FlowDirection.TopDown;
            this.panel.Location = new Point(0, 0);
            this.panel.Margin = new Padding(0);
            this.panel.Name = "panel";
            this.panel.Size = new Size(287, 36);
            this.panel.TabIndex = 2;
            this.panel.WrapContents = false;
            // 
            // panelIn
            // 
            this.panelIn.AutoSize = true;
            this.panelIn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panelIn.Controls.Add(this.labInline);
            this.panelIn.Controls.Add(this.txtBox);
            this.panelIn.Controls.Add(this.button);
            this.panelIn.Location = new Point(0, 13);
            this.panelIn.Margin = new Padding(0);
            this.panelIn.Name = "panelIn";
            this.panelIn.Size = new Size(287, 23);
            this.panelIn.TabIndex = 3;
            this.panelIn.WrapContents = false;
            // 
            // labInline
            // 
            this.labInline.AutoSize = true;
            this.labInline.Location = new Point(0, 5);
            this.labInline.Margin = new Padding(0, 5, 3, 0);
            this.labInline.Name = "labInline";
            this.labInline.Size = new Size(0, 13);
            this.labInline.TabIndex = 0;
            // 
            // button
            // 
            this.button.AutoSize = true;
            this.button.Location = new Point(212, 0);
            this.button.Margin = new Padding(6, 0, 0, 0);
            this.button.Name = "button";
            this.button.Size = new Size(BUTTON_WIDTH, 23);
            this.button.TabIndex = 2;
            this.button.UseVisualStyleBackColor = true;
            this.button.Click += new EventHandler(this.button_Click);
            // 
            // EditText
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.panel);
            this.Margin = new Padding(0, 3, 3, 3);
            this.Name = "EditText";
            this.Size = new Size(287, 36);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.panelIn.ResumeLayout(false);
            this.panelIn.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// button control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Click(object sender, EventArgs e)
        {
            // Tag is set only when a button element exists; otherwise the button is removed, so it
            // cannot be clicked.
            XmlElement srcButton = button.Tag as XmlElement;
            Debug.Assert(srcButton != null);
            // A button without a dialog child does nothing when clicked.
            XmlElement dialog = srcButton.SelectSingleNode(Loader.AddPrefix("dialog"), m_nsmgr) as XmlElement;

            if (dialog != null)
            {
                string valueId = srcButton.GetAttribute("valueid");
                Dialog frmDialog = new Dialog(dialog, m_nsmgr, m_commonScript, true);
                frmDialog.CanEncrypt = false;
                // The current text is passed to the dialog under the button's valueid key, and the
                // result is read back from the same key.
                frmDialog.Data.Add(valueId, txtBox.Text);

                // Cancel or any result other than OK leaves the text unchanged.
                if (frmDialog.ShowDialog(this) == DialogResult.OK)
                    txtBox.Text = frmDialog.Data[valueId];
            }
        }


        #endregion

        #region IsAvailable and IValuedControl Implementation
        public virtual bool IsAvailable
        {
            get
            {
                // Availability is simply the text box's enabled state.
                return ControlEnabled;
            }
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// Notify the value of a control has been changed.
        /// </summary>
        public void NotifyValueChanged()
        {
            // If a ValueChanged handler triggers another notification, the lock is still held, so
            // the nested call returns instead of recursing.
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

        /// <summary>
        /// Check the condition type to determine whether the input values satisfy the condition.
        /// </summary>
        public bool CheckIfValueSatisfies(string value, string conditionType)
        {
            // A disabled control compares as empty: when disabled, "equals" with "" is true and
            // "contains" with "x" is false. Unknown condition types return false.
            string LocalValue = IsAvailable ? txtBox.Text : string.Empty;
            switch (conditionType)
            {
                case "equals":
                    return String.Equals(LocalValue, value, System.StringComparison.InvariantCulture);
                case "notequals":
                    return !String.Equals(LocalValue, value, System.StringComparison.InvariantCulture);
                case "contains":
                    return LocalValue.Contains(value);
                case "notcontains":
                    return !LocalValue.Contains(value);
            }
            return false;
        }

        /// <summary>
        /// Enables or disables the text box and its button.
        /// A disabled control is cleared; a newly enabled one gets its default value.
        /// </summary>
        public bool ControlEnabled
        {
            get
            {
                return txtBox.Enabled;
            }
            set
            {
                // Computed before assigning, so the default is applied only on a real
                // disabled-to-enabled transition.
                bool changed = txtBox.Enabled != value;
                txtBox.Enabled = value;
                button.Enabled = value;

                // Disabling always clears the text, so a disabled control never keeps a value.
                if (!value)
                {
                    txtBox.Text = string.Empty;
                    return;
                }

                // Enabling an already enabled control keeps the user's text instead of resetting
                // it to the default.
                if (changed)
                    SetDefault();
            }
        }
        #endregion
    }
}
