using System.ComponentModel;
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// This is a abstract control that can be derived to provide to drop down functionality. The last item in the list of the text "Browse for more..".
    /// When the user selects this item, a dialog should pops up and pass the items back to the drop down list.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DropDownList : UserControl
    {

        private string m_selectedItem;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ComboBox m_list;

        /// <summary>
        /// Occurs when the selected is changed
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Creates a new drop down list.
        /// </summary>
        public DropDownList()
        {
            InitializeComponent();
            // The browse entry is added first. Later items are inserted at index 0, so it stays
            // last.
            m_list.Items.Add( Resources.BROWSE_FOR_MORE );
        }

        /// <summary>
        /// Gets the selected item.
        /// </summary>
        public string SelectedItem
        {
            get
            {
                // Returns the trimmed combo text, so typed text counts as well as a picked item.
                return m_list.Text.Trim();
            }
        }

        /// <summary>
        /// Gets or sets max input length.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return m_list.MaxLength;
            }

            set
            {
                m_list.MaxLength = value;
            }
        }

        /// <summary>
        /// Perform BrwoseFor More operation.
        /// </summary>
        /// <returns>Returns the new selected list item from browser</returns>
        protected virtual string BrowseForMore()
        {
            return null;
        }
        /// <summary>
        /// Adds an jem to the dropdown.
        /// </summary>
        /// <param name="item">
        /// Name of the item to add.
        /// </param>
        public void AddItem( string item )
        {
            // A duplicate is ignored and does not become selected. A new item goes to the top and
            // is selected.
            if ( !m_list.Items.Contains( item ) )
            {
                m_list.Items.Insert( 0, item );
                m_list.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Selects an Item
        /// </summary>
        /// <param name="item">
        /// A previously added item to the dropdown.
        /// </param>
        public void SelectItem( string item )
        {
            int index = m_list.Items.IndexOf( item );
            if ( index > -1 )
            {
                m_list.SelectedIndex = index;
            }
        }

        private void m_list_SelectedIndexChanged( object sender, EventArgs e )
        {
            // Picking the browse entry opens BrowseForMore and adds whatever it returns.
            if ( SelectedItem.Equals( Resources.BROWSE_FOR_MORE ) )
            {
                try
                {
                    string selectedItem = BrowseForMore();
                    if ( !string.IsNullOrEmpty( selectedItem ) )
                    {
                        AddItem( selectedItem );
                        m_selectedItem = selectedItem;
                    }
                }
                finally
                {
                    // Restores the last real selection even if browsing throws or is cancelled, so
                    // the browse entry does not stay selected.
                    m_list.SelectedItem = m_selectedItem;
                }
            }
            else
            {
                // Empty text is stored as null, which clears the selection the next time the
                // browse entry restores it.
                m_selectedItem = string.IsNullOrEmpty( SelectedItem ) ? null : SelectedItem;
            }
        }

        private void m_list_TextChanged( object sender, EventArgs e )
        {
            // Raised on every text change, including typing, not only when the selection changes.
            if ( SelectedItemChanged != null )
            {
                SelectedItemChanged( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.m_list = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_list
            // 
            this.m_list.Anchor = ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right );
            this.m_list.FormattingEnabled = true;
            this.m_list.Location = new System.Drawing.Point( 0, 0 );
            this.m_list.Name = "m_list";
            this.m_list.Size = new System.Drawing.Size( 285, 21 );
            this.m_list.TabIndex = 0;
            this.m_list.SelectedIndexChanged += new System.EventHandler( this.m_list_SelectedIndexChanged );
            this.m_list.TextChanged += new System.EventHandler( this.m_list_TextChanged );
            // 
            // DropDownList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.m_list );
            this.Name = "DropDownList";
            this.Size = new System.Drawing.Size( 285, 21 );
            this.ResumeLayout( false );
        }

        #endregion

    }
}
