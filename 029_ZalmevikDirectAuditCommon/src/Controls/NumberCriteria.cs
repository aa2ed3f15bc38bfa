extern alias gateway;
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// User control to host custom search criteria UI.
    /// </summary>
    public partial class NumberCriteria : CriteriaBase
    {
        /// <summary>
        /// Supplies the keyword and is passed to every predicate this control creates.
        /// </summary>
        NumberPredicateFactory m_factory;

        /// <summary>
        /// Initialize number criteria object
        /// </summary>
        /// <param name="factory">Object to create number criteria</param>
        public NumberCriteria(NumberPredicateFactory factory)
        {
            m_factory = factory;

            InitializeComponent();
            InitCriteria();
        }

        /// <summary>
        /// Initialize criteria.
        /// </summary>
        private void InitCriteria()
        {
            // Item order fixes the indexes. Selecting index 0 makes "Is less than" the default, so
            // an operator is always chosen.
            m_opBox.Items.Add(new OperatorItem(NumberPredicate.OperationType.LessThan, "Is less than"));
            m_opBox.Items.Add(new OperatorItem(NumberPredicate.OperationType.GreaterThan, "Is greater than"));
            m_opBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Validate criteria
        /// </summary>
        /// <returns>True if valid else false</returns>
        public override bool ValidateCriteria()
        {
            // Empty text is rejected for every keyword.
            if (this.m_valTxt.Text.Length == 0)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowWarning(
                    Properties.Resources.EMPTY_STRING_CRITERIA_ERROR);
                this.m_valTxt.Focus();
                return false;
            }

            // Every keyword gets a numeric check, since GetFilter parses the text as a number.
            {
                bool valid = true;
                try
                {
                    // Parsed only to test it. Non-numeric text gives FormatException, and a value
                    // outside the long range, such as 9223372036854775808, gives
                    // OverflowException.
                    Convert.ToInt64(this.m_valTxt.Text);
                }
                catch (FormatException)
                {
                    valid = false;
                }
                catch (OverflowException)
                {
                    valid = false;
                }

                if (!valid)
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowWarning(
                        m_factory.Keyword == "size"
                            ? "Invalid value specified for the Session Size criteria."
                            : "Invalid value specified for the number criteria.");
                    this.m_valTxt.Focus();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Get filted from search criteria UI.
        /// </summary>
        /// <returns>Filter</returns>
        public override Filter GetFilter()
        {
            NumberPredicate filter = null;
            // Returns null when no operator is selected.
            if (m_opBox.SelectedIndex >= 0)
            {
                OperatorItem o = (OperatorItem)m_opBox.SelectedItem;
                // Parses again without catching, so ValidateCriteria must have passed first;
                // non-numeric text throws here.
                long lVal = Convert.ToInt64(m_valTxt.Text);
                filter = NumberPredicate.Create(m_factory, o.OperationType, lVal);
            }

            return filter;
        }

        /// <summary>
        /// Set filter to search criteria UI.
        /// </summary>
        /// <param name="filter">Filter</param>
        public override void SetFilter(Filter filter)
        {
            // A filter that is not a number predicate leaves the control unchanged.
            NumberPredicate numfilter = AqlBuilder.GetPredicateFromFilter(filter) as NumberPredicate;
            if (numfilter != null)
            {
                // Selects the operator whose type matches; with no match the current selection
                // stays.
                foreach (OperatorItem o in m_opBox.Items)
                {
                    if (o.OperationType == numfilter.Type)
                    {
                        m_opBox.SelectedItem = o;
                        break;
                    }
                }

                // The value is shown even when no operator matched.
                m_valTxt.Text = numfilter.Item.ToString();
            }
        }

        /// <summary>
        /// Overridden base class dispose
        /// </summary>
        /// <param name="disposing">If true, disposes any disposable objects.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Custom object to hold number predicate operator.
        /// </summary>
        private class OperatorItem
        {
            private NumberPredicate.OperationType m_type;
            private string m_displayName;

            /// <summary>
            /// Initialize operator item.
            /// </summary>
            /// <param name="type">Operator type</param>
            /// <param name="displayName">Operator display name</param>
            public OperatorItem(NumberPredicate.OperationType type, string displayName)
            {
                m_type = type;
                m_displayName = displayName;
            }

            /// <summary>
            /// Get operation type.
            /// </summary>
            public NumberPredicate.OperationType OperationType
            {
                get { return m_type; }
            }

            /// <summary>
            /// Override ToString default method.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return m_displayName;
            }
        }
    }
}
