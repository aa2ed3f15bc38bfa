using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// This class controls how to handle the time type-based alert criteria
    /// </summary>
    public partial class AlertTimeCriteria : CriteriaBase
    {
        private readonly string m_attribute;
        private readonly IList<string> m_allowedOperators;

        /// <summary>
        /// Constructor with an attribute and allowed operator list.
        /// This method throws exception if the attribute is empty, or the allowed operator list is null or empty.
        /// </summary>
        /// <param name="attribute">data type attribute</param>
        /// <param name="allowedOperators">allowed operator list</param>
        public AlertTimeCriteria(string attribute, IList<string> allowedOperators)
            : base()
        {
            if (string.IsNullOrEmpty(attribute))
            {
                throw new ArgumentException("attribute");
            }
            if (allowedOperators == null || allowedOperators.Count == 0)
            {
                throw new ArgumentException("allowedOperators");
            }

            m_attribute = attribute;
            m_allowedOperators = allowedOperators;

            // InitializeComponent sets the Short and Time formats. The custom formats must be
            // applied afterwards, or the designer values would replace them.
            InitializeComponent();

            m_firstDate.Format = DateTimePickerFormat.Custom;
            m_firstTime.Format = DateTimePickerFormat.Custom;
            m_firstDate.CustomFormat = "yyyy-MM-dd";
            m_firstTime.CustomFormat = "HH:mm:ss";

            // The SelectedIndexChanged handler is wired in InitializeComponent, so selecting index
            // 0 here already runs UpdateControls and sets which inputs are enabled.
            InitCriteria();
        }

        private void InitCriteria()
        {
            foreach (string customOp in m_allowedOperators)
            {
                m_timeNormalOpList.Items.Add(customOp);
            }

            m_timeNormalOpList.SelectedIndex = 0;
        }

        /// <summary>
        /// Validate current criteria setup is complete and valid, 
        /// If any error occurs during validation, an alert message is poped up 
        /// to remind the user an action need to correct the error.
        /// </summary>
        /// <returns>if validation succeeds, return true; otherwise, return false.</returns>
        public override bool ValidateCriteria()
        {
            // Only the contains operator takes free text. The date and time pickers always hold a
            // value, so other operators need no check.
            if (string.Equals(m_timeNormalOpList.SelectedItem as string,
                new ContainsQueryOperator().DisplayName, StringComparison.OrdinalIgnoreCase) &&
                string.IsNullOrEmpty(m_contains.Text))
            {
                MessageBox.ShowWarning(Resources.EMPTY_STRING_CRITERIA_ERROR);
                m_contains.Focus();
                return false;
            }

            return true;
        }

        private void m_timeNormalOpList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void UpdateControls()
        {
            if (string.Equals(m_timeNormalOpList.SelectedItem as string,
                new ContainsQueryOperator().DisplayName, StringComparison.OrdinalIgnoreCase))
            {
                m_contains.Enabled = true;
                m_firstDate.Enabled = false;
                m_firstTime.Enabled = false;
            }
            else
            {
                m_contains.Enabled = false;
                m_firstDate.Enabled = true;
                m_firstTime.Enabled = true;
            }
        }

        /// <summary>
        /// criteria query string
        /// </summary>
        public string Criteria
        {
            get
            {
                // The date comes from the first picker and the time of day from the second. The
                // combined value is formatted with the current culture's default DateTime format.
                string attrVal = string.Equals(m_timeNormalOpList.SelectedItem as string,
                    new ContainsQueryOperator().DisplayName, StringComparison.OrdinalIgnoreCase)
                    ? m_contains.Text
                    : m_firstDate.Value.Date.Add(m_firstTime.Value.TimeOfDay).ToString();

                // The value is always quoted, whichever input it came from.
                return string.Format(@"{0} {1} ""{2}""", m_attribute, m_timeNormalOpList.SelectedItem, attrVal);
            }
            set
            {
                string op = value.Split(' ')[1];
                m_timeNormalOpList.SelectedIndex = m_timeNormalOpList.FindStringExact(op);
                // With a 4-character attribute and a 2-character operator, valIndex is 9, the
                // first character after the opening quote. valLength drops the closing quote.
                int valIndex = m_attribute.Length + (m_timeNormalOpList.SelectedItem as string).Length + 3;
                int valLength = value.Length - valIndex - 1;
                if (string.Equals(new ContainsQueryOperator().DisplayName, op, StringComparison.OrdinalIgnoreCase))
                {
                    m_contains.Text = value.Substring(valIndex, valLength);
                }
                else
                {
                    DateTime restored = DateTime.Parse(value.Substring(valIndex, valLength));
                    m_firstDate.Value = restored;
                    m_firstTime.Value = restored;
                }

                // This is called explicitly because SelectedIndexChanged does not fire when the
                // restored operator is already selected.
                UpdateControls();
            }
        }
    }
}
