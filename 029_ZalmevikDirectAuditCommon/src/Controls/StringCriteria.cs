extern alias gateway;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.Common.Logic;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class StringCriteria : CriteriaBase
    {
        /// <summary>
        /// Operater item class.
        /// </summary>
        private class OperatorItem
        {
            /// <summary>
            /// Type of filter.
            /// </summary>
            private StringPredicate.FilterType m_type;

            /// <summary>
            /// Display name for the operator.
            /// </summary>
            private string m_displayName;

            /// <summary>
            /// Whether search type is negated.
            /// </summary>
            private StringPredicate.SearchType m_isNegated;


            /// <summary>
            /// Initialize OperatorItem.
            /// </summary>
            /// <param name="displayName">The display name for this operator.</param>
            public OperatorItem(StringPredicate.FilterType type, string displayName, StringPredicate.SearchType isNegated)
            {
                // The operator pairs a filter type with a search type. The combo box shows the
                // display name through ToString.
                m_type = type;
                m_displayName = displayName;
                m_isNegated = isNegated;
            }

            /// <summary>
            /// Gets the type of this filter.
            /// </summary>
            public StringPredicate.FilterType FilterType
            {
                get { return m_type; }
            }

            /// <summary>
            /// Gets whether search type for this filter is negated.
            /// </summary>
            public StringPredicate.SearchType IsNegated
            {
                get { return m_isNegated; }
            }

            /// <summary>
            /// Gets text to display for this item.
            /// </summary>
            /// <returns>Display name for this item.</returns>
            public override string ToString()
            {
                return m_displayName;
            }
        };

        /// <summary>
        /// Derived text box class. Used to trap esc key pressed events.
        /// </summary>
        public class TextBoxEx : TextBox
        {
            /// <summary>
            /// Fires when the Esc key is pressed.
            /// Unless the handler sets e.Cancel = true, the key is treated as input.
            /// </summary>
            public event CancelEventHandler EscPressed;

            /// <summary>
            /// Process the key input.
            /// </summary>
            /// <param name="keyData">Key data</param>
            /// <returns>True if key input is handled.false otherwise.</returns>
            protected override bool IsInputKey(Keys keyData)
            {
                bool result = base.IsInputKey(keyData);

                if (keyData == Keys.Escape && this.EscPressed != null)
                {
                    CancelEventArgs args = new CancelEventArgs(false);

                    this.EscPressed(this, args);

                    if (!args.Cancel)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Derived list box class. Used to trap esc and enter key pressed events.
        /// </summary>
        public class ListBoxEx : ListBox
        {
            /// <summary>
            /// Fires when the Esc key is pressed.
            /// Unless the handler sets e.Cancel = true, the key is treated as input.
            /// </summary>
            public event CancelEventHandler EscPressed;

            /// <summary>
            /// Fires when the Enter key is pressed.
            /// Unless the handler sets e.Cancel = true, the key is treated as input.
            /// </summary>
            public event CancelEventHandler EnterPressed;

            /// <summary>
            /// Process the key input.
            /// </summary>
            /// <param name="keyData">Keys.</param>
            /// <returns>True if key is handled.false otherwise.</returns>
            protected override bool IsInputKey(Keys keyData)
            {
                bool result = base.IsInputKey(keyData);

                if (keyData == Keys.Escape && this.EscPressed != null)
                {
                    CancelEventArgs args = new CancelEventArgs(false);

                    this.EscPressed(this, args);

                    if (!args.Cancel)
                    {
                        result = true;
                    }
                }

                // Enter is trapped the same way as Esc. It stays input for the list unless the
                // handler cancels it.
                if (keyData == Keys.Return && this.EnterPressed != null)
                {
                    CancelEventArgs enterArgs = new CancelEventArgs(false);

                    this.EnterPressed(this, enterArgs);

                    if (!enterArgs.Cancel)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Factory class.
        /// </summary>
        private StringPredicateFactory m_factory;

        /// <summary>
        /// Initializes StringCriteria with the specified factory and whether negation is hidden or not.
        /// </summary>
        /// <param name="factory">Factory class.</param>
        /// <param name="hideNegation">Whether negation is hidden or not.</param>
        public StringCriteria(StringPredicateFactory factory, bool hideNegation = false)
        {
            // The factory must be set before InitCriteria, which reads its flags to build the
            // operator list.
            m_factory = factory;
            InitializeComponent();

            this.InitCriteria(hideNegation);
        }

        /// <summary>
        /// Init the StringCriteria.
        /// </summary>
        /// <param name="hideNegation">Whether negation is hidden or not.</param>
        private void InitCriteria(bool hideNegation)
        {
            // The flags are checked in order: keyword contains, full text, exact only, then
            // standard. Only the standard set is affected by hideNegation.
            if (m_factory.IsKeywordContains)
            {
                m_opBox.Items.Add(
                     new OperatorItem(
                          StringPredicate.FilterType.KeywordContains,
                          "Contains",
                          StringPredicate.SearchType.ContainsAnyOf));
                m_opBox.Items.Add(
                     new OperatorItem(
                          StringPredicate.FilterType.KeywordContains,
                          "Not contains",
                          StringPredicate.SearchType.DoesNotContains));
            }
            else if (m_factory.IsFullTextSearch)
            {
                m_opBox.Items.Add(
                    new OperatorItem(
                        StringPredicate.FilterType.FullTextContains,
                        "Contains any of",
                        StringPredicate.SearchType.ContainsAnyOf));
                m_opBox.Items.Add(
                    new OperatorItem(
                        StringPredicate.FilterType.FullTextContains,
                        "Does not contain",
                        StringPredicate.SearchType.DoesNotContains));
                m_opBox.Items.Add(
                    new OperatorItem(
                        StringPredicate.FilterType.FullTextContains,
                        "Contains all of",
                        StringPredicate.SearchType.ContainsAllOf));
            }
            else if (m_factory.IsExactMatchOnly)
            {
                m_opBox.Items.Add(new OperatorItem(StringPredicate.FilterType.ExactMatch, "Is (exactly)", StringPredicate.SearchType.ContainsAnyOf));
            }
            else
            {
                m_opBox.Items.Add(new OperatorItem(StringPredicate.FilterType.ExactMatch, "Is (exactly)", StringPredicate.SearchType.ContainsAnyOf));
                if (!hideNegation) m_opBox.Items.Add(new OperatorItem(StringPredicate.FilterType.ExactMatch, "Is not (exactly)", StringPredicate.SearchType.DoesNotContains));
                m_opBox.Items.Add(new OperatorItem(StringPredicate.FilterType.StartsWith, "Starts with", StringPredicate.SearchType.ContainsAnyOf));
                if (!hideNegation) m_opBox.Items.Add(new OperatorItem(StringPredicate.FilterType.StartsWith, "Not starts with", StringPredicate.SearchType.DoesNotContains));
            }
            // Every branch adds at least one operator, so index 0 always exists.
            m_opBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Validate the criteria.
        /// </summary>
        /// <returns>True if the criteria string is not empty.false otherwise.</returns>
        /// <remarks>A message box is shown if the criteria is not valid.</remarks>
        public override bool ValidateCriteria()
        {
            // Only a completely empty box is rejected here. Whitespace counts as content.
            if (m_valTxt.Text.Length == 0)
            {
                MessageBox.ShowWarning(Resources.EMPTY_STRING_CRITERIA_ERROR);
                m_valTxt.Focus();
                return false;
            }

            // For session ids, every line must parse as a GUID, blank lines included. The first
            // bad line stops validation with a warning.
            if (m_factory.Keyword == "sessionid")
            {
                foreach (string item in m_valTxt.Lines)
                {
                    bool isValidText = true;

                    try
                    {
                        new Guid(item);
                    }
                    catch (ArgumentException)
                    {
                        isValidText = false;
                    }
                    catch (FormatException)
                    {
                        isValidText = false;
                    }
                    catch (OverflowException)
                    {
                        isValidText = false;
                    }

                    if (isValidText == false)
                    {
                        MessageBox.ShowWarning("Invalid GUID string format for Session Id.");
                        m_valTxt.Focus();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets Filter from string criteria.
        /// </summary>
        /// <returns>Filter.</returns>
        public override Filter GetFilter()
        {
            StringPredicate predicate = null;

            if (m_opBox.SelectedIndex >= 0)
            {
                OperatorItem item = (OperatorItem)m_opBox.SelectedItem;
                List<string> targetStrings = new List<string>();

                // Blank lines are skipped. Starts-with values get a trailing "*", so "adm" becomes
                // "adm*".
                foreach (string criteria in m_valTxt.Lines)
                {
                    if (string.IsNullOrEmpty(criteria) == false)
                    {
                        if (item.FilterType == StringPredicate.FilterType.StartsWith)
                        {
                            targetStrings.Add(criteria + "*");
                        }
                        else
                        {
                            targetStrings.Add(criteria);
                        }
                    }
                }

                // If every line is blank, the predicate is built with an empty list.
                predicate = StringPredicate.Create(m_factory, item.FilterType, targetStrings);
                // The negation is carried as a search type, not as a bool.
                predicate.IsNegated = item.IsNegated;
            }

            return predicate;
        }

        /// <summary>
        /// Sets the filter.
        /// </summary>
        /// <param name="filter">The filter to set.</param>
        public override void SetFilter(Filter filter)
        {
            // Filters that are not string predicates are ignored and leave the control unchanged.
            StringPredicate predicate = AqlBuilder.GetPredicateFromFilter(filter) as StringPredicate;
            if (predicate != null)
            {
                // For a NotFilter the current operator is kept; only the values are loaded.
                if (!(filter is NotFilter))
                {
                    foreach (OperatorItem item in m_opBox.Items)
                    {
                        // An operator matches only when both its filter type and its search type
                        // match. If none does, the selection stays as it was.
                        if (item.FilterType == predicate.Type && item.IsNegated == predicate.IsNegated)
                        {
                            m_opBox.SelectedItem = item;
                            break;
                        }
                    }
                }

                string[] criteria = new string[predicate.TargetStrings.Count];
                predicate.TargetStrings.CopyTo(criteria, 0);

                // Strips the one trailing "*" that GetFilter adds, so "adm*" shows as "adm" again.
                if (predicate.Type == StringPredicate.FilterType.StartsWith)
                {
                    for (int i = 0; i < criteria.Length; ++i)
                    {
                        string text = criteria[i];
                        if (text.EndsWith("*", StringComparison.OrdinalIgnoreCase))
                        {
                            criteria[i] = text.Substring(0, text.Length-1);
                        }
                    }
                }

                m_valTxt.Lines = criteria;
            }
        }
    }
}
