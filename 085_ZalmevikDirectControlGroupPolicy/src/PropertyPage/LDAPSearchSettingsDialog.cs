/*
 * Edits one LDAP search entry made of a description, a scope and a search base, and packs the
 * three into one string. LoadData splits an incoming tag on '+' and decodes each part into the
 * controls; on OK, ValidateData checks the fields, then the values are escaped and joined with '+'
 * into m_encodedString, which GetEncodedString returns. Escaping turns '+' into ":2", ':' into
 * "::" and '|' into ":3", so a '+' inside a field never splits it. For example, "a+b", "Subtree"
 * and "c:d" encode to "a:2b+Subtree+c::d" and split back into the same three values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class LDAPSearchSettingsDialog : BaseForm
    {
        /// <summary>
        /// Holds the result of the last OK that passed validation; it stays empty until then, or
        /// until SetEncodedString replaces it.
        /// </summary>
        private string m_encodedString
        {
            get;
            set;
        }

        private const char VALUES_SEPARATOR = '+';

        /// <summary>
        /// Maps scope names to combo box indexes, and the index is used as the scope level in both
        /// directions, so the combo box items must keep this Base, One Level, Subtree order.
        /// </summary>
        private readonly Dictionary<string, int> SCOPE_LEVEL = new Dictionary<string, int>
		{
			{"Base", 0}, 
			{"One Level", 1}, 
			{"Subtree", 2}
		};

        public LDAPSearchSettingsDialog()
        {
            InitializeComponent();

            m_encodedString = string.Empty;
        }

        public string GetEncodedString()
        {
            return m_encodedString;
        }

        public void SetEncodedString(string encodedString)
        {
            m_encodedString = encodedString;
        }

        /// <summary>
        /// A null or empty tag resets the form instead of decoding. Otherwise the parts are read by
        /// position: 0 is the description, 1 the scope name and 2 the search base.
        /// </summary>
        public void LoadData(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                var values = SplitEncodedString(tag);
                m_description.Text = values[0];

                // A scope name that is not in the map leaves the current selection unchanged.
                if (SCOPE_LEVEL.ContainsKey(values[1]))
                {
                    m_scope.SelectedIndex = SCOPE_LEVEL[values[1]];
                }

                m_searchBase.Text = values[2];
            }
            else
            {
                // Set as default filter detail.
                m_scope.SelectedIndex = 0;
                m_description.Clear();
                m_searchBase.Clear();
            }
        }

        /// <summary>
        /// The split drops empty parts before decoding, so the values after an empty part move down
        /// one position; "+Subtree+base" yields only two values.
        /// </summary>
        public string[] SplitEncodedString(string encodedString)
        {
            return
                encodedString.Split(new[] { VALUES_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => DecodeValue(v))
                    .ToArray();
        }

        /// <summary>
        /// Checks the fields in form order and stops at the first empty one, which gets focus and
        /// its own error message.
        /// </summary>
        private bool ValidateData()
        {
            if (m_description.Text.Length == 0)
            {
                Focus(m_description);
                MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_DESCRICPTION_EMPTY);
                return false;
            }

            if (m_scope.Text.Length == 0)
            {
                Focus(m_scope);
                MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_SCOPE_EMPTY);
                return false;
            }

            if (m_searchBase.Text.Length == 0)
            {
                Focus(m_searchBase);
                MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_SEARCHBASE_EMPTY);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recurses to the topmost parent first. On the way back, each enclosing TabPage is
        /// selected in its TabControl before the inner control takes focus, and every other control
        /// on the path calls Focus() itself.
        /// </summary>
        private void Focus(Control control)
        {
            if (control == null)
            {
                return;
            }

            Focus(control.Parent);

            var tab = control as TabPage;
            var tabControl = control.Parent as TabControl;

            if ((tabControl != null) && (tab != null))
            {
                tabControl.SelectedTab = tab;
            }
            else
            {
                control.Focus();
            }
        }

        private string EncodeValue(string value)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in value)
            {
                if (c == VALUES_SEPARATOR)
                {
                    builder.Append(':');
                    builder.Append('2');
                }
                else if (c == ':')
                {
                    builder.Append(':');
                    builder.Append(':');
                }
                else if (c == '|')
                {
                    builder.Append(':');
                    builder.Append('3');
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reverses EncodeValue: a ':' consumes the next character, which becomes '+' for '2' and
        /// '|' for '3' and is otherwise appended as is, so "::" yields ':'.
        /// </summary>
        private string DecodeValue(string value)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < value.Length; ++i)
            {
                if (value[i] == ':')
                {
                    i++;
                    if (value[i] == '2')
                    {
                        builder.Append(VALUES_SEPARATOR);
                        continue;
                    }
                    else if (value[i] == '3')
                    {
                        builder.Append('|');
                        continue;
                    }
                }
                builder.Append(value[i]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Joins the encoded values with '+' between them and adds no trailing separator.
        /// </summary>
        private string EncodeValues(string[] values)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < values.Length; ++i)
            {
                builder.Append(EncodeValue(values[i]));
                if (i < values.Length - 1)
                {
                    builder.Append(VALUES_SEPARATOR);
                }
            }

            return builder.ToString();
        }

        private void m_OK_Click(object sender, EventArgs e)
        {
            if (!ValidateData())
            {
                // Resetting DialogResult keeps the dialog open, because the OK button's own
                // DialogResult would otherwise close it.
                this.DialogResult = DialogResult.None;
                return;
            }

            // The selected index is looked up as a map value to get the scope name; for example,
            // index 2 gives "Subtree".
            var scope = SCOPE_LEVEL.FirstOrDefault(x => x.Value == m_scope.SelectedIndex).Key;
            var values = new[] { m_description.Text, scope, m_searchBase.Text };
            m_encodedString = EncodeValues(values);
        }
    }
}
