/*
 * Wraps a WinForms check box as a policy control whose caption and default state come from an XML
 * element. Its value reads as checked only while the box is enabled, and CheckIfValueSatisfies
 * compares that value against condition strings. Disabling the box clears it, and re-enabling
 * restores the default from the element's checked attribute. ValueChanged is raised through
 * NotifyValueChanged under a UI lock, so it is not raised again while a handler is still running.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// The UI custom Check box control. 
    /// </summary>
    /// <remarks>
    /// Try to create a uniform Check box control for developing GP policies.
    /// </remarks>
    internal partial class CheckBox: UserControl, IValuedControl
    {
        /// <summary>
        /// Holds "True" and "1", and FALSE_VALUES holds "False" and "0". Comparisons ignore case,
        /// so "true" matches as well.
        /// </summary>
        private static readonly String[] TRUE_VALUES = {bool.TrueString, 1.ToString()};
        private static readonly String[] FALSE_VALUES = { bool.FalseString, 0.ToString() };

        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;

        protected UILock m_uiLock = new UILock();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize a CheckBox control by node and XmlNamespaceManager.
        /// </summary>
        /// <param name="node">The xml node to load control information.</param>
        /// <param name="nsmgr">The namespace manager for parsing the node.</param>
        public CheckBox(XmlElement node, XmlNamespaceManager nsmgr)
        {
            InitializeComponent();
            m_node = node;
            m_nsmgr = nsmgr;
            // Only the caption is set here; the checked state is left as the designer made it.
            InitializeUIControls();
        }

        /// <summary>
        /// Set the default check state for the UI check box with the default xml element.
        /// </summary>
        protected void SetDefault()
        {
            // XmlConvert.ToBoolean accepts true, false, 1 and 0. A missing attribute gives an
            // empty string, which it rejects with an exception.
            chBox.Checked = XmlConvert.ToBoolean(m_node.GetAttribute("checked"));
        }

        private void InitializeUIControls()
        {
            // Empty text leaves the designer's caption unchanged.
            String direction = Loader.GetTextAttribute(m_node, m_nsmgr);
            if (direction.Length > 0)
            {
                chBox.Text = direction;
            }
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// A disabled box counts as unavailable.
        /// </summary>
        public virtual bool IsAvailable
        {
            get
            {
                return ControlEnabled;
            }
        }

        public void NotifyValueChanged()
        {
            // A call made while the lock is held, such as from a ValueChanged handler, returns
            // without raising the event, so handlers do not recurse.
            if (m_uiLock.IsAcquired)
                return;

            using (m_uiLock.Acquire())
            {
                // Notify the value changed if needed.
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            } // release(m_uiLock)
        }

        public bool CheckIfValueSatisfies(string value, string conditionType)
        {
            // A disabled box always reads as false. For example, an enabled, checked box with
            // value "TRUE" returns true for equals and false for notequals. A disabled box with
            // value "0" returns true for equals.
            var compliantValues = IsAvailable && chBox.Checked ? TRUE_VALUES : FALSE_VALUES;
            switch (conditionType)
            {
                case "equals":
                    if (string.Equals(compliantValues[0], value, StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(compliantValues[1], value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                    break;

                case "notequals":
                    if (!string.Equals(compliantValues[0], value, StringComparison.InvariantCultureIgnoreCase) &&
                        !string.Equals(compliantValues[1], value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                    break;
            }
            // Any other conditionType falls through to false.
            return false;
        }

        public bool ControlEnabled
        {
            get
            {
                return chBox.Enabled;
            }
            set
            {
                // True when the state actually changes. In the enable branch that means the box
                // was disabled, so enabling an already enabled box keeps its current check.
                bool bWasDisabled = (chBox.Enabled != value);
                chBox.Enabled = value;
                if (!value)
                {
                    // Disabling always clears the check.
                    chBox.Checked = false;
                }
                else if (bWasDisabled)
                {
                    SetDefault();
                }
            }
        }
    }
}
