/*
 * Renders one XML-described numeric field. The constructor places a label either inline or above a
 * NumericUpDown, depending on whether it fits within LABEL_WIDTH. It then reads the maximum,
 * minimum, step and decimal places from the element. Through IValuedControl the field compares its
 * displayed text against conditions and is enabled or disabled; disabling blanks the text, and
 * re-enabling reloads the element's default. CheckRequired checks the typed text for presence and
 * range.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
	/// Summary description for NumericUpDown.
	/// </summary>
	
    internal class Numeric:UserControl, IValuedControl
	{
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected System.Windows.Forms.NumericUpDown numericUpDown;
        private System.Windows.Forms.Label labTop;
        private System.Windows.Forms.Label labInline;
        private System.Windows.Forms.FlowLayoutPanel panelIn;
        protected System.Windows.Forms.FlowLayoutPanel panel;

        protected UILock m_uiLock = new UILock();

        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;
        protected Script m_commonScript;
        protected BaseScriptEngine m_engine;

        /// <summary>
        /// Widest inline label, in pixels, before it moves above the input box.
        /// </summary>
        private const int LABEL_WIDTH = 220;

        public Numeric(XmlElement node, XmlNamespaceManager nsmgr, Script commonScript)
		{
            InitializeComponent();

			m_node = node;
			m_nsmgr = nsmgr;
			m_commonScript = commonScript;
            InitializeUIControls();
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
            this.numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.labTop = new System.Windows.Forms.Label();
            this.labInline = new System.Windows.Forms.Label();
            this.panelIn = new System.Windows.Forms.FlowLayoutPanel();
            this.panel = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).BeginInit();
            this.panelIn.SuspendLayout();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // numericUpDown
            // 
            this.numericUpDown.Location = new System.Drawing.Point(6, 0);
            this.numericUpDown.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.numericUpDown.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDown.Name = "numericUpDown";
            this.numericUpDown.Size = new System.Drawing.Size(95, 20);
            this.numericUpDown.TabIndex = 0;
            // 
            // labTop
            // 
            this.labTop.AutoSize = true;
            this.labTop.Location = new System.Drawing.Point(0, 0);
            this.labTop.Margin = new System.Windows.Forms.Padding(0);
            this.labTop.Name = "labTop";
            this.labTop.Size = new System.Drawing.Size(0, 13);
            this.labTop.TabIndex = 1;
            // 
            // labInline
            // 
            this.labInline.AutoSize = true;
            this.labInline.Location = new System.Drawing.Point(0, 3);
            this.labInline.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.labInline.Name = "labInline";
            this.labInline.Size = new System.Drawing.Size(0, 13);
            this.labInline.TabIndex = 2;
            // 
            // panelIn
            // 
            this.panelIn.AutoSize = true;
            this.panelIn.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelIn.Controls.Add(this.labInline);
            this.panelIn.Controls.Add(this.numericUpDown);
            this.panelIn.Location = new System.Drawing.Point(0, 13);
            this.panelIn.Margin = new System.Windows.Forms.Padding(0);
            this.panelIn.Name = "panelIn";
            this.panelIn.Size = new System.Drawing.Size(101, 20);
            this.panelIn.TabIndex = 3;
            this.panelIn.WrapContents = false;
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
            this.panel.Size = new System.Drawing.Size(101, 33);
            this.panel.TabIndex = 4;
            this.panel.WrapContents = false;
            // 
            // Numeric
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.panel);
            this.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.Name = "Numeric";
            this.Size = new System.Drawing.Size(101, 33);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).EndInit();
            this.panelIn.ResumeLayout(false);
            this.panelIn.PerformLayout();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        #region Initialization
        private void InitializeUIControls()
        {
            SuspendLayout();

            // Get and set label
            string text = Loader.GetTextAttribute(m_node, m_nsmgr);
            // Without label text both labels are removed. Otherwise the inline label is measured
            // after it gets the text and is moved above when wider than 220 pixels, keeping its
            // text for CheckRequired.
            if (text == null || text.Length == 0)
            {
                panel.Controls.Remove(labTop);
                panelIn.Controls.Remove(labInline);
            }
            else
            {
                labInline.Text = text;
                if (labInline.Width > LABEL_WIDTH)
                {
                    panelIn.Controls.Remove(labInline);
                    labTop.Text = text;
                }
                else
                {
                    panel.Controls.Remove(labTop);
                }
            }

            // Initialize items
            numericUpDown.Maximum = XmlConvert.ToDecimal(m_node.GetAttribute(XmlNames.Max));
            // These attributes replace the designer's 0 to 9999 range. XmlConvert.ToDecimal and
            // ToInt32 throw FormatException on an empty or non-numeric value.
            numericUpDown.Minimum = XmlConvert.ToDecimal(m_node.GetAttribute(XmlNames.Min));
            numericUpDown.Increment = XmlConvert.ToDecimal(m_node.GetAttribute(XmlNames.Spin));
            numericUpDown.DecimalPlaces = XmlConvert.ToInt32(m_node.GetAttribute(XmlNames.DecimalPlaces));
            ResumeLayout(false);
        }

        /// <summary>
        /// Returns the value as a boxed decimal, or null when Convert.ToDecimal fails, in which
        /// case the failure is logged. For example, "abc" gives null.
        /// </summary>
        protected object ConvertToDecimal(object value)
        {
            object valObj = null;
            try
            {
                valObj = Convert.ToDecimal(value);
            }
            catch (Exception e)
            {
                // Log it here
                Zalmevik.DirectControl.Util.Trace.Error(string.Format("Failed to convert {0} to decimal", value), e);
            }
            return valObj;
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
            // scope.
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
            // Comparisons use the displayed text, so formatting counts: with DecimalPlaces 2, a
            // value of 5 shows with two decimals and does not equal "5". A disabled field compares
            // as empty.
            string cValue = IsAvailable ? numericUpDown.Text : string.Empty;
            switch (conditionType)
            {
                case XmlNames.Equals:
                    return string.Equals(cValue, value, StringComparison.InvariantCulture);
                case XmlNames.NotEquals:
                    return !string.Equals(cValue, value, StringComparison.InvariantCulture);
                case XmlNames.Contains:
                    return cValue.Contains(value);
                case XmlNames.NotContains:
                    return !cValue.Contains(value);
                default:
                    // Unknown condition types never match.
                    return false;
            }
        }

        public bool ControlEnabled
        {
            get { return numericUpDown.Enabled; }
            set
            {
                // The old state is read first, so the default is reloaded only when going from
                // disabled to enabled.
                bool enableStateChanged = (numericUpDown.Enabled != value);
                numericUpDown.Enabled = value;
                if (!value)
                {
                    // Only the text is blanked; Value keeps its number.
                    numericUpDown.Text = string.Empty;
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

        #region Common methods
        protected bool CheckRequired()
        {
            // A required field fails when its text is empty, which happens after disabling or when
            // the user clears the box.
            if (XmlConvert.ToBoolean(m_node.GetAttribute(XmlNames.Required)) && numericUpDown.Text.Length == 0)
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
                numericUpDown.Focus();
                return false;
            }

            // Non-empty text must parse as a decimal in the current culture and lie within Minimum
            // and Maximum. With a range of 0 to 100, the text 150 or abc fails with a valid-value
            // warning, and focus returns to the box.
            if (numericUpDown.Text.Length > 0)
            {
                decimal val;
                if (!decimal.TryParse(numericUpDown.Text, out val) || val < numericUpDown.Minimum || val > numericUpDown.Maximum)
                {
                    string str = labInline.Text.Length > 0 ? labInline.Text : labTop.Text;

                    if (str.Length > 0)
                    {
                        Zalmevik.DirectControl.Util.MessageBox.ShowWarning(Strings.Get("WarnValidValueFor", str));
                    }
                    else
                    {
                        Zalmevik.DirectControl.Util.MessageBox.ShowWarning(Strings.Get("WarnValidValue"));
                    }
                    numericUpDown.Focus();
                    return false;
                }
            }
            return true;
        }

        protected void SetDefault()
        {
            // The default attribute is parsed with no fallback for bad text. An out-of-range
            // default falls back to Minimum: a range of 1 to 10 with a default of 20 gives 1.
            decimal val = XmlConvert.ToDecimal(m_node.GetAttribute(XmlNames.Default));
            if (val >= numericUpDown.Minimum && val <= numericUpDown.Maximum)
            {
                numericUpDown.Value = val;
                // Text is written from Value so the box shows the number again after
                // ControlEnabled blanked it.
                numericUpDown.Text = numericUpDown.Value.ToString();
            }
            else
            {
                numericUpDown.Value = numericUpDown.Minimum;
                numericUpDown.Text = numericUpDown.Value.ToString();
            }
        }
        #endregion
    }
}
