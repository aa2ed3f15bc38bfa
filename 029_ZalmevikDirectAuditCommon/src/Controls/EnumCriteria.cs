/*
 * Lets the user build an equals or not-equals filter on one enum column. The constructor fills an
 * operator drop-down and a value list from the factory's target enum. GetFilter turns the two
 * selections into an EnumPredicate, and SetFilter does the reverse by selecting the operator and
 * value found in an existing filter. Each list item carries the data the predicate needs and shows
 * its display text through ToString.
 */
extern alias gateway;
using System.ComponentModel;
using System;
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Logic;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// This is a enum criteria which can be used in a ColumnVisitor
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class EnumCriteria : CriteriaBase
    {


        /// <summary>
        /// Pairs a filter type with the text shown in the operator box.
        /// </summary>
        private class OperatorItem
        {
            private EnumPredicate.FilterType m_type;
            private string m_displayName;


            public OperatorItem( EnumPredicate.FilterType type, string displayName )
            {
                m_type = type;
                m_displayName = displayName;
            }

            public EnumPredicate.FilterType FilterType
            {
                get
                {
                    return m_type;
                }
            }

            public override string ToString()
            {
                return m_displayName;
            }
        }

        /// <summary>
        /// Holds an enum member's integer value, which the predicate stores, together with its
        /// display name.
        /// </summary>
        private class EnumValueItem
        {
            private string m_enumName;
            private int m_enumValue;


            public EnumValueItem( string name, int value )
            {
                m_enumName = name;
                m_enumValue = value;
            }

            public string Name
            {
                get
                {
                    return m_enumName;
                }
            }

            public int Value
            {
                get
                {
                    return m_enumValue;
                }
            }


            public override string ToString()
            {
                return m_enumName;
            }
        }

        private EnumPredicateFactory m_factory;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The operator box uses DropDownList style, so only the listed operators can be picked and
        /// no free text can be typed.
        /// </summary>
        private System.Windows.Forms.ComboBox m_opBox;
        private System.Windows.Forms.ListBox m_enumValues;

        /// <summary>
        /// Creates a enum criteria control.
        /// </summary>
        public EnumCriteria( EnumPredicateFactory factory )
        {
            // The factory must be stored before InitCriteria, which reads its target enum.
            // InitCriteria must run after InitializeComponent, which creates the boxes it fills.
            m_factory = factory;
            InitializeComponent();

            InitCriteria();
        }


        private void InitCriteria()
        {
            m_opBox.Items.Add( new OperatorItem( EnumPredicate.FilterType.Equals, "Equals" ) );
            m_opBox.Items.Add( new OperatorItem( EnumPredicate.FilterType.NotEquals, "Not equals" ) );
            // Selecting the first item means a new control starts at Equals.
            m_opBox.SelectedIndex = 0;

            // populate the enum value list.
            if ( m_factory.TargetEnum.Equals( typeof( State ) ) )
            {
                foreach ( State item in Enum.GetValues( m_factory.TargetEnum ) )
                {
                    string text = DisplayString.Get( item );
                    // The value is kept as an int so GetFilter can pass it directly to
                    // EnumPredicate.Create.
                    m_enumValues.Items.Add( new EnumValueItem( text, ( int )item ) );
                }
            }
            else
            {
                // Any target enum other than State is read as SessionStatus values.
                foreach ( SessionStatus item in Enum.GetValues( m_factory.TargetEnum ) )
                {
                    // skip the search status - user could not use this value to search
                    if ( SessionStatus.Searching != item )
                    {
                        string text = DisplayString.Get( item );
                        m_enumValues.Items.Add( new EnumValueItem( text, ( int )item ) );
                    }
                }
            }
            // The first value is preselected so GetFilter has a value without user input.
            m_enumValues.SelectedIndex = 0;

        }

        /// <summary>
        /// returns the filter when the current control is checked.
        /// </summary>
        /// <returns>An enum predicate</returns>
        public override Filter GetFilter()
        {
            EnumPredicate pred = null;
            // Only the operator selection is checked; with no operator selected the method returns
            // null.
            if ( m_opBox.SelectedIndex >= 0 )
            {

                OperatorItem item = ( OperatorItem )m_opBox.SelectedItem;
                EnumValueItem value = ( EnumValueItem )m_enumValues.SelectedItem;
                // For example, "Not equals" with a value whose int is 2 yields a NotEquals
                // predicate with value 2.
                pred = EnumPredicate.Create( m_factory, item.FilterType, value.Value );


            }
            return pred;
        }

        /// <summary>
        /// Set the enum predicate.
        /// </summary>
        /// <param name="filter">The enum predicate</param>
        public override void SetFilter( Filter filter )
        {

            // A filter that does not resolve to an EnumPredicate leaves both selections unchanged.
            EnumPredicate pred = AqlBuilder.GetPredicateFromFilter( filter ) as EnumPredicate;

            if ( null != pred )
            {
                // select the item using pred's value.

                foreach ( OperatorItem item in m_opBox.Items )
                {
                    if ( item.FilterType == pred.Type )
                    {
                        m_opBox.SelectedItem = item;
                        break;
                    }
                }

                // select the value.

                foreach ( EnumValueItem item in m_enumValues.Items )
                {
                    // Values are matched by integer. If none matches, the earlier value stays
                    // selected even though the operator may already have changed.
                    if ( item.Value == pred.Value )
                    {
                        m_enumValues.SelectedItem = item;
                        return;
                    }
                }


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
            this.m_opBox = new System.Windows.Forms.ComboBox();
            this.m_enumValues = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // m_opBox
            // 
            this.m_opBox.Anchor = ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right );
            this.m_opBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_opBox.FormattingEnabled = true;
            this.m_opBox.Location = new System.Drawing.Point( 8, 9 );
            this.m_opBox.Name = "m_opBox";
            this.m_opBox.Size = new System.Drawing.Size( 349, 21 );
            this.m_opBox.TabIndex = 0;
            // 
            // m_enumValues
            // 
            this.m_enumValues.Anchor = ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right );
            this.m_enumValues.FormattingEnabled = true;
            this.m_enumValues.Location = new System.Drawing.Point( 8, 37 );
            this.m_enumValues.Name = "m_enumValues";
            this.m_enumValues.Size = new System.Drawing.Size( 349, 147 );
            this.m_enumValues.TabIndex = 1;
            // 
            // EnumCriteria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.m_enumValues );
            this.Controls.Add( this.m_opBox );
            this.Name = "EnumCriteria";
            this.Size = new System.Drawing.Size( 365, 200 );
            this.ResumeLayout( false );
        }

        #endregion
    }
}
