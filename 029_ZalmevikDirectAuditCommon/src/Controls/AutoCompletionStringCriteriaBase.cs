extern alias gateway;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// String criteria whose value box suggests entries while the user types. A derived control
    /// loads the entries into AutoCompleteHelper and then calls CreateListboxAndToolTip and
    /// InitialEvent; the suggestions are matched against the line the caret is on.
    /// </summary>
    public class AutoCompletionStringCriteriaBase : StringCriteria
    {
        protected Connection m_Connection;

        private AuditStoreDatabasesHelper m_auditStoreDatabasesHelper;

        private AutoCompleteHelper m_autoCompleteHelper;

        private ListBoxEx m_listBox;

        private ToolTip m_toolTip;

        public AutoCompletionStringCriteriaBase( StringPredicateFactory factory, Connection connection )
            : base( factory )
        {
            m_Connection = connection;
            m_auditStoreDatabasesHelper = new AuditStoreDatabasesHelper( connection );
            // As in the quick-word builder, the list holds at most MaxLength distinct entries.
            m_autoCompleteHelper = new AutoCompleteHelper( connection );
            m_autoCompleteHelper.AutoCompletionDatas = new List<ICompletionData>( AutoCompleteHelper.MaxLength );
            m_autoCompleteHelper.ListDatas = new List<string>();
        }

        protected AuditStoreDatabasesHelper AuditStoreDatabasesHelper
        {
            get { return m_auditStoreDatabasesHelper; }
        }

        protected AutoCompleteHelper AutoCompleteHelper
        {
            get { return m_autoCompleteHelper; }
        }

        /// <summary>
        /// Creates the hidden suggestion list under the value box, and the tool tip that shows the
        /// selected suggestion in full.
        /// </summary>
        protected void CreateListboxAndToolTip()
        {
            m_listBox = new ListBoxEx();
            m_listBox.Visible = false;
            m_listBox.IntegralHeight = true;
            m_listBox.Left = m_valTxt.Left;
            m_listBox.Width = m_valTxt.Width;
            m_listBox.Height = m_listBox.ItemHeight * AutoCompleteHelper.ListMaxLength;
            Controls.Add( m_listBox );
            m_listBox.BringToFront();

            m_toolTip = new ToolTip();
        }

        /// <summary>
        /// Wires the value box and the list: typing refreshes the list, Down moves into it, Enter
        /// or a double click takes the selection, and Esc hides it.
        /// </summary>
        protected void InitialEvent()
        {
            m_valTxt.KeyPress += new KeyPressEventHandler( ValueText_KeyPress );
            m_valTxt.KeyDown += new KeyEventHandler( ValueText_KeyDown );
            m_valTxt.EscPressed += new CancelEventHandler( EscKeyPressed );
            m_listBox.EscPressed += new CancelEventHandler( EscKeyPressed );
            m_listBox.EnterPressed += new CancelEventHandler( ListBox_EnterPressed );
            m_listBox.DoubleClick += new EventHandler( ListBox_DoubleClick );
            m_listBox.SelectedIndexChanged += new EventHandler( ListBox_SelectedIndexChanged );
        }

        private int CurrentLineIndex
        {
            get { return m_valTxt.GetLineFromCharIndex( m_valTxt.SelectionStart ); }
        }

        private string CurrentLineText
        {
            get
            {
                int line = CurrentLineIndex;
                return line < m_valTxt.Lines.Length ? m_valTxt.Lines[line] : string.Empty;
            }
        }

        private void ValueText_KeyPress( object sender, KeyPressEventArgs e )
        {
            // The text before the caret on its line plus the typed character is the prefix.
            string line = CurrentLineText;
            int column = m_valTxt.SelectionStart - m_valTxt.GetFirstCharIndexFromLine( CurrentLineIndex );
            string prefix = line.Substring( 0, Math.Max( 0, Math.Min( column, line.Length ) ) );

            IList<string> members = AutoCompleteHelper.AutoCompIntelli.ListMembers( prefix, e.KeyChar );
            if ( members == null || members.Count == 0 )
            {
                HideList();
                return;
            }
            m_listBox.Items.Clear();
            foreach ( string member in members )
            {
                m_listBox.Items.Add( member );
            }
            int lineHeight = m_valTxt.Font.Height;
            m_listBox.Top = m_valTxt.Top + ( CurrentLineIndex + 1 ) * lineHeight;
            m_listBox.Visible = true;
        }

        private void ValueText_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.KeyData == Keys.Down && m_listBox.Visible && m_listBox.Items.Count > 0 )
            {
                m_listBox.Focus();
                m_listBox.SelectedIndex = 0;
                e.SuppressKeyPress = true;
            }
        }

        private void EscKeyPressed( object sender, CancelEventArgs e )
        {
            // Esc is only taken while the list is open; otherwise the form gets it (Cancel).
            if ( m_listBox.Visible )
            {
                HideList();
                m_valTxt.Focus();
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void ListBox_EnterPressed( object sender, CancelEventArgs e )
        {
            TakeSelection();
        }

        private void ListBox_DoubleClick( object sender, EventArgs e )
        {
            TakeSelection();
        }

        private void ListBox_SelectedIndexChanged( object sender, EventArgs e )
        {
            if ( m_listBox.SelectedItem != null )
            {
                m_toolTip.SetToolTip( m_listBox, m_listBox.SelectedItem.ToString() );
            }
        }

        /// <summary>
        /// Replaces the caret's line with the selected suggestion.
        /// </summary>
        private void TakeSelection()
        {
            if ( m_listBox.SelectedItem == null )
            {
                return;
            }
            string[] lines = m_valTxt.Lines;
            int line = CurrentLineIndex;
            if ( line < lines.Length )
            {
                lines[line] = m_listBox.SelectedItem.ToString();
            }
            else
            {
                Array.Resize( ref lines, lines.Length + 1 );
                lines[lines.Length - 1] = m_listBox.SelectedItem.ToString();
                line = lines.Length - 1;
            }
            m_valTxt.Lines = lines;
            m_valTxt.SelectionStart = m_valTxt.GetFirstCharIndexFromLine( line ) + lines[line].Length;
            HideList();
            m_valTxt.Focus();
        }

        private void HideList()
        {
            if ( m_listBox != null )
            {
                m_listBox.Visible = false;
            }
        }
    }
}
