using System;
using System.Collections.Generic;

using Zalmevik.Garratia.Windows;
using static Zalmevik.DirectAudit.Common.Controls.StringCriteria;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// This class controls how to handle string type-based alert criteria
    /// </summary>
    public partial class AlertStringCriteria : CriteriaBase
    {
        private readonly string m_attribute;
        private readonly IList<string> m_allowedOperators;
        private readonly bool m_quoted;

        /// <summary>
        /// Constructor with an attribute, allowed operator list and quoted preference.
        /// This method throws exception if the attribute is empty, or the allowed operator list is null or empty.
        /// </summary>
        /// <param name="attribute">data type attribute</param>
        /// <param name="allowedOperators">allowed operator list</param>
        /// <param name="quoted">indicate the criteria need be quoted.</param>
        public AlertStringCriteria(string attribute, IList<string> allowedOperators, bool quoted)
            : base()
        {
            // The arguments are checked before any control is built. The operator list must not be
            // empty, because InitCriteria selects index 0.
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
            m_quoted = quoted;

            InitializeComponent();
            InitCriteria();
        }

        private void InitCriteria()
        {
            foreach (string customOp in m_allowedOperators)
            {
                m_opBox.Items.Add(customOp);
            }

            m_opBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Validate current criteria setup is complete and valid, 
        /// If any error occurs during validation, an alert message is poped up 
        /// to remind the user an action need to correct the error.
        /// </summary>
        /// <returns>if validation succeeds, return true; otherwise, return false.</returns>
        public override bool ValidateCriteria()
        {
            if (!IsUnaryOperator() && m_valTxt.Text.Length == 0)
            {
                MessageBox.ShowWarning(Resources.EMPTY_STRING_CRITERIA_ERROR);
                m_valTxt.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// criteria query string
        /// </summary>
        public string Criteria
        {
            get
            {
                if (m_quoted)
                {
                    // The unary operators (has value, is null) take no value. Other operators give
                    // "attr op value", with the value in double quotes when m_quoted is set.
                    return IsUnaryOperator()
                        ? string.Format(@"{0} {1}", m_attribute, m_opBox.SelectedItem)
                        : string.Format(@"{0} {1} ""{2}""", m_attribute, m_opBox.SelectedItem, m_valTxt.Text);
                }
                else
                {
                    return IsUnaryOperator()
                        ? string.Format(@"{0} {1}", m_attribute, m_opBox.SelectedItem)
                        : string.Format(@"{0} {1} {2}", m_attribute, m_opBox.SelectedItem, m_valTxt.Text);
                }
            }
            set
            {
                // The operator is the second space-separated token, so the attribute and the
                // operator name must not contain spaces.
                m_opBox.SelectedIndex = m_opBox.FindStringExact(value.Split(' ')[1]);
                if (!IsUnaryOperator())
                {
                    // The quoted form "User = "bob"" has 12 characters. Here valIndex is 4+1+3 = 8
                    // (just past the opening quote) and valLength is 12-8-1 = 3.
                    int valIndex = m_attribute.Length + (m_opBox.SelectedItem as string).Length + 3;
                    int valLength = value.Length - valIndex - 1;

                    // Without quotes, "User = bob" has 10 characters. The value starts one
                    // character earlier (7) and keeps its last character, giving a length of
                    // 10-8-1+2 = 3.
                    if (!m_quoted)
                    {
                        --valIndex;
                        valLength += 2;
                    }

                    m_valTxt.Text = value.Substring(valIndex, valLength);
                }
            }
        }

        private bool IsUnaryOperator()
        {
            string op = m_opBox.SelectedItem as string;
            return string.Equals(op, new HasValueQueryOperator().DisplayName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(op, new IsNullQueryOperator().DisplayName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
