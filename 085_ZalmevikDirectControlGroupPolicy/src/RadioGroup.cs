using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// The UI radio group control: a group box with one radio button per "radiobutton" element.
    /// Each button's Tag holds its element, whose "value" is the group's value when it is checked.
    /// </summary>
    internal class RadioGroup : UserControl, IValuedControl
    {
        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;

        /// <summary>
        /// Buttons in template order.
        /// </summary>
        protected List<RadioButton> m_buttons = new List<RadioButton>();

        /// <summary>
        /// Guards NotifyValueChanged against re-entry while handlers run.
        /// </summary>
        protected UILock m_uiLock = new UILock();

        private System.Windows.Forms.GroupBox groupBox;
        private FlowLayoutPanel panel;

        public RadioGroup(XmlElement node, XmlNamespaceManager nsmgr)
        {
            m_node = node;
            m_nsmgr = nsmgr;
            InitializeUIControls();
        }

        private void InitializeUIControls()
        {
            SuspendLayout();
            panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.FlowDirection = FlowDirection.TopDown;
            panel.WrapContents = false;
            panel.Dock = DockStyle.Fill;

            foreach (XmlElement buttonNode in m_node.SelectNodes(Loader.AddPrefix("radiobutton"), m_nsmgr))
            {
                RadioButton button = new RadioButton();
                button.AutoSize = true;
                button.UseMnemonic = false;
                button.Text = Loader.GetTextAttribute(buttonNode, m_nsmgr);
                button.Tag = buttonNode;
                m_buttons.Add(button);
                panel.Controls.Add(button);
            }

            groupBox = new System.Windows.Forms.GroupBox();
            groupBox.AutoSize = true;
            groupBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupBox.Text = Loader.GetTextAttribute(m_node, m_nsmgr);
            groupBox.Controls.Add(panel);

            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(groupBox);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Checks the button marked checked="true", or the first one when none is.
        /// </summary>
        protected void SetDefault()
        {
            RadioButton defaultButton = null;
            foreach (RadioButton button in m_buttons)
            {
                string isChecked = (button.Tag as XmlElement).GetAttribute("checked");
                if (isChecked.Length > 0 && XmlConvert.ToBoolean(isChecked))
                {
                    defaultButton = button;
                    break;
                }
            }
            if (defaultButton == null && m_buttons.Count > 0)
                defaultButton = m_buttons[0];
            if (defaultButton != null)
                defaultButton.Checked = true;
        }

        /// <summary>
        /// The value of the checked button, or null when none is checked.
        /// </summary>
        protected string GetValue()
        {
            foreach (RadioButton button in m_buttons)
            {
                if (button.Checked)
                    return (button.Tag as XmlElement).GetAttribute("value");
            }
            return null;
        }

        public event EventHandler ValueChanged;

        public virtual bool IsAvailable
        {
            get
            {
                return ControlEnabled;
            }
        }

        public void NotifyValueChanged()
        {
            if (m_uiLock.IsAcquired)
                return;

            using (m_uiLock.Acquire())
            {
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        public bool CheckIfValueSatisfies(string value, string conditionType)
        {
            // A disabled group compares as an empty string, as the other controls do.
            string cValue = IsAvailable ? (GetValue() ?? string.Empty) : string.Empty;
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
                    return false;
            }
        }

        public bool ControlEnabled
        {
            get
            {
                return panel.Enabled;
            }
            set
            {
                // Disabling clears the selection; re-enabling restores the default.
                bool enableStateChanged = (panel.Enabled != value);
                panel.Enabled = value;
                if (!value)
                {
                    foreach (RadioButton button in m_buttons)
                        button.Checked = false;
                }
                else if (enableStateChanged)
                {
                    SetDefault();
                }
            }
        }
    }
}
