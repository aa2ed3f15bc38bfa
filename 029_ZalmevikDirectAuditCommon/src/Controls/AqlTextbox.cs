extern alias gateway;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Class for AqlChangedEventAgs.
    /// </summary>
    public class AqlChangedEventArgs : EventArgs
    {
        /// <summary>
        /// aql for this event
        /// </summary>
        private string m_aql;

        /// <summary>
        /// Initialize AqlChangedEventArgs
        /// </summary>
        public AqlChangedEventArgs(string aql)
        {
            // Stores the query text as given; it is not checked or copied.
            m_aql = aql;
        }

        /// <summary>
        /// Gets Aql property.
        /// </summary>
        public string Aql
        {
            get { return m_aql; }
        }
    }

    /// <summary>
    /// Expert mode AQL box.
    /// </summary>
    public partial class AqlTextBox : UserControl
    {
        /// <summary>
        /// Text length of highlight.
        /// </summary>
        private int m_intellisenseTextLength;

        /// <summary>
        /// Start postion of highlight.
        /// </summary>
        private int m_intellisenseStartPosition = -1;

        /// <summary>
        /// Init the specified control.
        /// </summary>
        public AqlTextBox()
        {
            this.InitializeComponent();

            // Both inner controls share one Esc handler, so Esc acts the same whether focus is in
            // the text box or in the suggestion list.
            this.m_aqlTextbox.EscPressed += this.EscKeyPressed;
            this.m_autoCompleteList.EscPressed += this.EscKeyPressed;
        }

        /// <summary>
        /// The control's Text is the inner text box's text. Setting it raises the inner
        /// TextChanged, which this control re-raises.
        /// </summary>
        public override string Text
        {
            get { return this.m_aqlTextbox.Text; }
            set { this.m_aqlTextbox.Text = value; }
        }

        /// <summary>
        /// Event handlers for the text box KeyDown event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// This method is used to handle auto-completion/intellisense when the user
        /// hits space, as well as updates the intellisense list when various other
        /// keys are pressed.
        /// </remarks>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity")]
        private void aqlTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Ctrl+Space always asks for completion. Tab asks only while the list is hidden;
                // while it is shown, Tab accepts the selection in the branch further down.
                if (e.KeyData == (Keys.Space | Keys.Control) ||
                    (this.m_autoCompleteList.Visible == false && e.KeyData == Keys.Tab))
                {
                    AqlIntelliSense aqlIntelliSense = new AqlIntelliSense();
                    Logic.AutoCompleteRet aReturn = aqlIntelliSense.CompleteWord(
                        this.m_aqlTextbox.Text,
                        this.m_aqlTextbox.SelectionStart);

                    if (aReturn != null)
                    {
                        IList<string> uniqueItems = new List<string>();

                        // WordEnd is inclusive, so the span length is WordEnd - WordStart + 1. For
                        // example, WordStart 4 and WordEnd 6 cover 3 characters.
                        string prefix = this.m_aqlTextbox.Text.Substring(
                            aReturn.WordStart,
                            aReturn.WordEnd - aReturn.WordStart + 1);

                        // An empty prefix keeps every member. Otherwise only members that start
                        // with the typed prefix are kept, ignoring case.
                        if (prefix.Length > 0)
                        {
                            for (int i = 0; i < aReturn.Members.Count; ++i)
                            {
                                if (aReturn.Members[i].StartsWith(
                                    prefix,
                                    StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    uniqueItems.Add(aReturn.Members[i]);
                                }
                            }
                        }
                        else
                        {
                            // This uses the returned list itself rather than a copy.
                            uniqueItems = aReturn.Members;
                        }

                        if (uniqueItems.Count > 0)
                        {
                            // A single match is written straight into the text, with no list.
                            // Several matches open the list over the same span.
                            if (uniqueItems.Count == 1)
                            {
                                this.CompleteWord(
                                    uniqueItems[0],
                                    aReturn.WordStart,
                                    aReturn.WordEnd - aReturn.WordStart + 1);
                                this.HideAutoCompleteList();
                            }
                            else
                            {
                                this.ShowAutoCompleteList(
                                    uniqueItems,
                                    aReturn.WordStart,
                                    aReturn.WordEnd - aReturn.WordStart + 1);
                            }
                        }

                        // The trigger key is swallowed whenever completion returned a result, even
                        // with no matches, so no space or tab is inserted.
                        e.SuppressKeyPress = true;
                    }
                }
                else if (e.KeyData == Keys.Up)
                {
#pragma warning disable 440 // import warning
                    // While the list is open, Up and Down move its selection and the caret stays
                    // put. Selection stops at the first and last item.
                    if (this.m_autoCompleteList.Visible == true)
                    {
                        if (this.m_autoCompleteList.SelectedIndex > 0)
                        {
                            this.m_autoCompleteList.SelectedIndex -= 1;
                        }

                        e.SuppressKeyPress = true;
                    }
#pragma warning restore 440
                }
                else if (e.KeyData == Keys.Down)
                {
#pragma warning disable 440 // import warning
                    if (this.m_autoCompleteList.Visible == true)
                    {
                        if (this.m_autoCompleteList.SelectedIndex <
                            this.m_autoCompleteList.Items.Count - 1)
                        {
                            this.m_autoCompleteList.SelectedIndex += 1;
                        }

                        e.SuppressKeyPress = true;
                    }
#pragma warning restore 440
                }
                else if (e.KeyData == Keys.Escape)
                {
#pragma warning disable 440 // import warning
                    // Esc is swallowed only when it actually closes the list.
                    if (this.m_autoCompleteList.Visible == true)
                    {
                        this.HideAutoCompleteList();
                        e.SuppressKeyPress = true;
                    }
#pragma warning restore 440
                }
                else if (e.KeyData == Keys.Tab ||
                         e.KeyData == Keys.Enter ||
                         e.KeyData == Keys.Return ||
                         e.KeyData == Keys.OemSemicolon ||
                         e.KeyData == Keys.Oemcomma)
                {
#pragma warning disable 440 // import warning
                    // Tab, Enter, semicolon and comma accept the selected item. AcceptsReturn and
                    // AcceptsTab are on, so Enter and Tab must be swallowed or they would go into
                    // the text. The semicolon is swallowed too and appended to the item by hand.
                    // The comma is not swallowed, so it is typed after the completed word.
                    if (this.m_autoCompleteList.Visible == true)
                    {
                        if (this.m_autoCompleteList.SelectedIndex >= 0)
                        {
                            string selectedItemText = this.m_autoCompleteList.SelectedItem.ToString();
                            if (e.KeyData == Keys.OemSemicolon)
                            {
                                selectedItemText += ";";
                            }

                            this.CompleteWord(selectedItemText);
                            this.HideAutoCompleteList();

                            if (e.KeyData != Keys.Oemcomma)
                            {
                                e.SuppressKeyPress = true;
                            }
                        }
                    }
#pragma warning restore 440
                }
                else if ((e.KeyCode != Keys.ControlKey) &&
                         (e.KeyCode != Keys.Menu) &&
                         (e.KeyCode != Keys.ShiftKey) &&
                         (e.KeyCode != Keys.Space))
                {
                        // The list stays open for key codes 0x30–0x39, 0x41–0x5A, 0x61–0x7A and
                        // Shift+minus. Any other key, except bare modifiers and space, closes it.
                        if (e.KeyValue < 0x30 || e.KeyValue > 0x39)
                        {
                            if (e.KeyValue < 0x41 || e.KeyValue > 0x5a)
                            {
                                if (e.KeyValue < 0x61 || e.KeyValue > 0x7a)
                                {
                                    if (e.Shift == false || e.KeyCode != Keys.OemMinus)
                                    {
#pragma warning disable 440 // import warning
                                        if (this.m_autoCompleteList.Visible == true)
                                        {
                                            this.HideAutoCompleteList();
                                        }
#pragma warning restore 440
                                    }
                                }
                            }
                        }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                this.HideAutoCompleteList();

                e.SuppressKeyPress = false;
            }
            catch
            {
                // Any other failure lets the key through and is rethrown to the caller.
                e.SuppressKeyPress = false;
                throw;
            }
        }

        /// <summary>
        /// Event handlers for the text box KeyPress event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// This method is used to handle auto-completion while the user
        /// is typing information in the text box window that there is
        /// some auto-completing required.
        /// </remarks>
        private void aqlTextbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // KeyPress runs before the character is inserted. The pending character is
                // therefore added by hand to the text between the start position and the caret.
                if (this.m_autoCompleteList.Visible == true)
                {
                    if (char.IsLetterOrDigit(e.KeyChar) ||
                        e.KeyChar == '_' ||
                        e.KeyChar == ' ')
                    {
                        // The length counts the pending character. With start 10 and caret 13, the
                        // length is 4: 3 typed characters plus the new one.
                        this.m_intellisenseTextLength =
                            this.m_aqlTextbox.SelectionStart - this.m_intellisenseStartPosition + 1;
                        string intellisenseText =
                            this.m_aqlTextbox.Text.Substring(
                            this.m_intellisenseStartPosition,
                            this.m_intellisenseTextLength - 1) +
                            e.KeyChar;

                        bool itemFound = false;
                        for (int i = 0; i < this.m_autoCompleteList.Items.Count; ++i)
                        {
                            if (this.m_autoCompleteList.Items[i].ToString().StartsWith(
                                intellisenseText,
                                StringComparison.OrdinalIgnoreCase) == true)
                            {
                                this.m_autoCompleteList.SelectedIndex = i;
                                itemFound = true;
                                break;
                            }
                        }

                        // A space that matches no item accepts the current selection. The length
                        // drops by one because the space itself never reaches the text. The space
                        // is then consumed.
                        if (itemFound == false && e.KeyChar == ' ')
                        {
                            if (this.m_autoCompleteList.SelectedIndex >= 0)
                            {
                                string selectedItemText = this.m_autoCompleteList.SelectedItem.ToString();
                                this.m_intellisenseTextLength--;
                                this.CompleteWord(selectedItemText);
                            }

                            this.HideAutoCompleteList();
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        // Any other character closes the list and is still typed.
                        this.HideAutoCompleteList();
                    }
                }
                else
                {
                    // Cut off the text before the cursor position
                    string aqlText = this.m_aqlTextbox.Text.Substring(0, this.m_aqlTextbox.SelectionStart);

                    AqlIntelliSense aqlIntelliSense = new AqlIntelliSense();
                    IList<string> members = aqlIntelliSense.ListMembers(aqlText, e.KeyChar);
                    if (members != null)
                    {
                        if (members.Count == 1)
                        {
                            // A single member is inserted at the caret, prefixed with the pressed
                            // character. The keypress is marked handled so that character is not
                            // typed twice.
                            this.CompleteWord(e.KeyChar + members[0], this.m_aqlTextbox.SelectionStart, 0);
                            e.Handled = true;
                        }
                        else
                        {
                            // With several members the character is still typed. The list's start
                            // position is set just after it.
                            this.ShowAutoCompleteList(members);
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                this.HideAutoCompleteList();

                e.Handled = false;
            }
            catch
            {
                e.Handled = false;
                throw;
            }
        }

        /// <summary>
        /// Event handler for the list box DoubleClick event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// This method is used to handle auto-completion when the user
        /// double clicks on an item in the list box.
        /// </remarks>
        private void m_autoCompleteList_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (this.m_autoCompleteList.SelectedItem != null)
                {
                    this.CompleteWord(this.m_autoCompleteList.SelectedItem.ToString());
                    this.HideAutoCompleteList();
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // If the stored span is stale, the item is appended at the end of the text and the
                // caret moves to the end.
                if (this.m_autoCompleteList.SelectedItem != null)
                {
                    this.m_aqlTextbox.Text += this.m_autoCompleteList.SelectedItem.ToString();
                    this.m_aqlTextbox.SelectionStart = this.m_aqlTextbox.Text.Length;
                }

                this.HideAutoCompleteList();
            }
        }

        /// <summary>
        /// Event handler for the list box KeyDown event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// This method is used to handle auto-completion when the user
        /// presses Enter key on an item in the list box.
        /// </remarks>
        private void m_autoCompleteList_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyData == Keys.Return ||
                    e.KeyData == Keys.Enter ||
                    e.KeyData == Keys.Return ||
                    e.KeyData == Keys.Space)
                {
                    if (this.m_autoCompleteList.SelectedItem != null)
                    {
                        this.CompleteWord(this.m_autoCompleteList.SelectedItem.ToString());
                        this.HideAutoCompleteList();
                        e.SuppressKeyPress = true;
                    }
                }
                else if (e.KeyData == Keys.Escape)
                {
                    this.HideAutoCompleteList();
                    e.SuppressKeyPress = true;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                if (this.m_autoCompleteList.SelectedItem != null)
                {
                    this.m_aqlTextbox.Text += this.m_autoCompleteList.SelectedItem.ToString();
                    this.m_aqlTextbox.SelectionStart = this.m_aqlTextbox.Text.Length;
                }

                this.HideAutoCompleteList();

                e.SuppressKeyPress = false;
            }
        }

        /// <summary>
        /// This method is used to show and position the auto-complete list
        /// </summary>
        /// <param name="members">Values that should be shown in the list.</param>
        private void ShowAutoCompleteList(IList<string> members)
        {
            if (members != null && members.Count > 0)
            {
                // The +1 skips the character that KeyPress has not inserted yet. The typed length
                // starts at 0.
                this.m_intellisenseStartPosition = this.m_aqlTextbox.SelectionStart + 1;
                this.m_intellisenseTextLength = 0;

                this.m_autoCompleteList.Items.Clear();

                foreach (string item in members)
                {
                    this.m_autoCompleteList.Items.Add(item);
                }

                this.ShowAutoCompleteListUI();
            }
        }

        /// <summary>
        /// This method is used to show and position the auto-complete list
        /// </summary>
        /// <param name="members">Values that should be shown in the list.</param>
        /// <param name="startPosition">Start position for auto-complete</param>
        /// <param name="textLength">Text length for auto-complete</param>
        private void ShowAutoCompleteList(IList<string> members, int startPosition, int textLength)
        {
            if (members != null && members.Count > 0)
            {
                this.m_intellisenseStartPosition = startPosition;
                this.m_intellisenseTextLength = textLength;

                this.m_autoCompleteList.Items.Clear();

                foreach (string item in members)
                {
                    this.m_autoCompleteList.Items.Add(item);
                }

                this.ShowAutoCompleteListUI();
            }
        }

        /// <summary>
        /// Show the autocomplete list UI.
        /// </summary>
        private void ShowAutoCompleteListUI()
        {
            // The list is anchored at the character before the caret. It is moved right by one
            // font height and down by one line plus 2 pixels.
            Point point =
                this.m_aqlTextbox.GetPositionFromCharIndex
                (this.m_aqlTextbox.SelectionStart - 1);
            point.X +=
                this.m_aqlTextbox.Location.X +
                (int)Math.Ceiling(this.m_aqlTextbox.Font.GetHeight());
            point.Y +=
                this.m_aqlTextbox.Location.Y +
                (int)Math.Ceiling(this.m_aqlTextbox.Font.GetHeight()) + 2;
            // The position is clamped so the list's right edge stays inside the text box and its
            // bottom stays inside this control.
            point.X = Math.Min(
                point.X,
                this.m_aqlTextbox.Location.X + this.m_aqlTextbox.Size.Width - this.m_autoCompleteList.Size.Width);
            point.Y = Math.Min(
                point.Y,
                this.ClientSize.Height - this.m_autoCompleteList.Size.Height);
            this.m_autoCompleteList.Location = point;

            this.m_autoCompleteList.BringToFront();
            this.m_autoCompleteList.Show();

            if (this.m_autoCompleteList.Items.Count > 0)
            {
                // The first item is preselected so that accept keys work at once.
                this.m_autoCompleteList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// This method is used to hide the auto-complete list
        /// </summary>
        public void HideAutoCompleteList()
        {
            // -1 marks "no active span". The single-argument CompleteWord does nothing while it is
            // set.
            this.m_intellisenseStartPosition = -1;
            this.m_intellisenseTextLength = 0;

            this.m_autoCompleteList.Hide();
        }

        /// <summary>
        /// Complete the specified word.
        /// </summary>
        /// <param name="word"> Word to be completed.</param>
        private void CompleteWord(string word)
        {
            // Replaces m_intellisenseTextLength characters at the start position and puts the
            // caret after the word. For example, start 7, length 3 and "select" give caret 13.
            // Substring throws ArgumentOutOfRangeException if the span runs past the text; the
            // callers catch it.
            if (this.m_intellisenseStartPosition >= 0)
            {
                int i;
                string originalText = this.m_aqlTextbox.Text;
                string part1 = originalText.Substring(0, this.m_intellisenseStartPosition);
                string part2 =
                    originalText.Substring(
                        this.m_intellisenseStartPosition + this.m_intellisenseTextLength,
                        originalText.Length - (this.m_intellisenseStartPosition + this.m_intellisenseTextLength));

                this.m_aqlTextbox.Text = part1 + word + part2;

                i = part1.Length + word.Length;
                this.m_aqlTextbox.SelectionStart = i;
            }
        }

        /// <summary>
        /// Complete the specified word.
        /// </summary>
        /// <param name="word">Word to be completed.</param>
        /// <param name="startPosition">Start position of highlight for autocomplete.</param>
        /// <param name="textLength">Text length of highlight for autocomplete.</param>
        private void CompleteWord(string word, int startPosition, int textLength)
        {
            // A textLength of 0 inserts without replacing anything. A negative start does nothing.
            if (startPosition >= 0)
            {
                int i;
                string originalText = this.m_aqlTextbox.Text;
                string part1 = originalText.Substring(0, startPosition);
                string part2 =
                    originalText.Substring(startPosition + textLength, originalText.Length - (startPosition + textLength));

                this.m_aqlTextbox.Text = part1 + word + part2;

                i = part1.Length + word.Length;
                this.m_aqlTextbox.SelectionStart = i;
            }
        }

        public event EventHandler TextChanged;
        /// <summary>
        /// Re-raises the inner text box's TextChanged with this control as sender.
        /// </summary>
        private void m_aqlTextbox_TextChanged(object sender, EventArgs e)
        {
            if (this.TextChanged != null)
            {
                this.TextChanged(this, e);
            }
        }

        #region Nested type: ListBoxEx

        /// <summary>
        /// Derived list box class. Used to trap esc key pressed events
        /// and prevent closure of the dialog.
        /// </summary>
        private class ListBoxEx : ListBox
        {
            /// <summary>
            /// Fires when the Esc key is pressed.
            /// Unless the handler sets e.Cancel = true, the key is treated as input and the form will not close.
            /// </summary>
            public event CancelEventHandler EscPressed;

            /// <summary>
            /// Process the key input.
            /// </summary>
            /// <param name="keyData">Keys.</param>
            /// <returns>True if key is handled.false otherwise.</returns>
            protected override bool IsInputKey(Keys keyData)
            {
                // Returning true makes Esc ordinary input for this control, so the dialog does not
                // act on it. A handler that sets Cancel leaves the base result.
                bool result = base.IsInputKey(keyData);

                if (keyData.Equals(Keys.Escape) && this.EscPressed != null)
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

        #endregion

        #region Nested type: TextBoxEx

        /// <summary>
        /// Derived text box class. Used to trap esc key pressed events
        /// and prevent closure of the dialog.
        /// </summary>
        private class TextBoxEx : TextBox
        {
            /// <summary>
            /// Fires when the Esc key is pressed.
            /// Unless the handler sets e.Cancel = true, the key is treated as input and the form will not close.
            /// </summary>
            public event CancelEventHandler EscPressed;

            /// <summary>
            /// Process the key input.
            /// </summary>
            /// <param name="keyData">Key data</param>
            /// <returns>True if key input is handled.false otherwise.</returns>
            protected override bool IsInputKey(Keys keyData)
            {
                // Same Esc trapping as the list: Esc stays input unless the handler cancels.
                bool result = base.IsInputKey(keyData);

                if (keyData.Equals(Keys.Escape) == true && this.EscPressed != null)
                {
                    CancelEventArgs args = new CancelEventArgs(false);

                    this.EscPressed(this, args);

                    if (args.Cancel == false)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        #endregion

        /// <summary>
        /// The first Esc closes the list and is kept as input. Esc with the list already hidden is
        /// cancelled, so the form receives it.
        /// </summary>
        private void EscKeyPressed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_autoCompleteList.Visible)
            {
                HideAutoCompleteList();
            }
            else
            {
                e.Cancel = true;
            }
        }
    }
}
