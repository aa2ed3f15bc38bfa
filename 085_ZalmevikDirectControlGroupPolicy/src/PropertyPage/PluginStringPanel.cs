/*
 * Edits one string value for a policy plugin in a labelled text box. LoadData fills the box from
 * the context, and ApplyData writes the text back through SetEnabled. ValidateData can reject the
 * text in three ways: when it is empty, when it is not a usable regular expression, or when the
 * caller's ValidateString returns false. Any edit raises the base panel's change notification.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicyAPI;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Group Policy Preferences Plugin Panel for String
    /// </summary>
    public partial class PluginStringPanel : PluginEnablePanel
    {
        /// <summary>
        /// Maps each opening bracket to its closing one. IsBracketValid uses the keys to spot
        /// openers and the values to spot closers.
        /// </summary>
        private static readonly Dictionary<char, char> m_brackets = new Dictionary<char, char>()
        {
            {'[', ']'},
            {'{', '}'},
            {'(', ')'}
        };

        /// <summary>
        /// Set through CheckValidRegex and read only in ValidateData.
        /// </summary>
        private bool                                   m_checkRegex;

        /// <exclude />
        public PluginStringPanel(string valueLabel, bool defaultValue = true)
        {
            InitializeComponent();
            m_label.Text = valueLabel;
        }

        /// <summary>
        /// Validate data func
        /// </summary>
        public Func<string, bool> ValidateString { get; set; }

        /// <summary>
        /// While this stays empty, ValidateData skips both the emptiness check and the regex check.
        /// </summary>
        private string m_errMsgEmpty = string.Empty;

        /// <summary>
        /// Error message if string is empty
        /// </summary>
        public string ErrMsgEmpty
        {
            set
            {
                m_errMsgEmpty = value;
            }
        }

        /// <summary>
        /// Whether the entered value must be a valid regular expression
        /// </summary>
        public bool CheckValidRegex
        {
            set
            {
                m_checkRegex = value;
            }
        }

        /// <summary>
        /// Whether add number 1 to the enable value
        /// </summary>
        public bool IsStoreEnableValue { get; set; }
        
        /// <exclude />
        internal override void LoadData(PolicyContext context)
        {
            // A null result leaves the text box unchanged.
            string value = context.GetValueAsString(PluginValueIndex.VALUE);
            if(value != null)
            {
                this.m_value.Text = value;
            }
        }
        
        /// <exclude />
        internal override void ApplyData(PolicyContext context)
        {
            // When set, "1" is passed as an extra argument to SetEnabled.
            if(IsStoreEnableValue)
            {
                context.SetEnabled(this.m_value.Text, "1");
            }
            else
            {
                context.SetEnabled(this.m_value.Text);
            }
        }

        private void m_value_TextChanged(object sender, EventArgs e)
        {
            // Forwards every edit so the base panel can report that the page changed.
            OnChanged(sender, e);
        }

        /// <summary>
        /// Validate entered data
        /// </summary>
        /// <param name="context">Plugin Context</param>
        /// <returns>True if the data is valid, false if not</returns>
        internal override bool ValidateData(PolicyContext context)
        {
            // Both checks below depend on an empty-string message being set. ValidateString still
            // runs afterwards either way.
            if (!string.IsNullOrEmpty(m_errMsgEmpty))
            {
                if (m_value.Enabled && m_value.Text.Length == 0)
                {
                    m_value.Focus();
                    MessageBox.ShowError(m_errMsgEmpty);
                    return false;
                }

                // The regex test uses the trimmed text, but ValidateString receives the text
                // untrimmed.
                if (m_value.Enabled && m_checkRegex && !IsValidRegex(m_value.Text.Trim()))
                {
                    m_value.Focus();
                    MessageBox.ShowError(Resources.POLICY_VALIDATE_REGEX);
                    return false;
                }
            }

            if (ValidateString == null)
            {
                return true;
            }
            return ValidateString(m_value.Text);
        }

        private bool IsValidRegex(string input)
        {
            try
            {
                // The constructor throws on a pattern that does not parse. The object itself is
                // discarded.
                Regex regex = new Regex(input);
            }
            catch
            {
                return false;
            }
            return IsBracketValid(input);
        }

        private bool IsBracketValid(string input)
        {
            Stack<char> stack = new Stack<char>();
            // Holds the previous character, so it can detect a backslash escape and an opener
            // directly followed by its closer.
            char escapeChar = '\0';
            foreach (var character in input)
            {
                // A character after a backslash is skipped and the tracker is reset, so "\\(" is
                // treated as literal. In "\\\\(" the second backslash is consumed and the '(' is
                // pushed.
                if (escapeChar == '\\')
                {
                    escapeChar = '\0';
                    continue;
                }

                // Rejects an empty bracket pair. In "a()" the ')' arrives just after '(' and fails
                // here.
                if (m_brackets.ContainsKey(escapeChar) && m_brackets[escapeChar] == character)
                {
                    return false;
                }

                if (m_brackets.ContainsKey(character))
                {
                    stack.Push(character);
                }

                // A closer pops the most recent opener and must match it. "(]" fails because
                // m_brackets['('] is ')'.
                if (m_brackets.ContainsValue(character))
                {
                    if (stack.Count == 0)
                    {
                        return false;
                    }
                    char searchChar = stack.Pop();
                    if (m_brackets[searchChar] != character)
                    {
                        return false;
                    }
                }
                escapeChar = character;
            }
            // Openers left on the stack, as in "(a", mean the brackets are unbalanced.
            if (stack.Count != 0)
            {
                return false;
            }
            return true;
        }
    }
}
