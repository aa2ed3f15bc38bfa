extern alias gateway;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// This is the control for criteria of time type.
    /// </summary>
    public partial class TimeCriteria : CriteriaBase
    {
        #region "Member Variables"
        /// <summary>
        /// Replaced by ChangeFactory; every predicate GetFilter builds takes whichever factory is
        /// current then.
        /// </summary>
        DateTimePredicateFactory m_factory;
        #endregion

        #region "Constructors"
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory to create filter</param>
        public TimeCriteria(DateTimePredicateFactory factory)
        {
            m_factory = factory;
            // Designer setup must run first, since every control touched below is created there.
            InitializeComponent();

            // Custom format is required, or CustomFormat below is ignored by DateTimePicker.
            m_firstDate.Format = DateTimePickerFormat.Custom;
            m_secondDate.Format = DateTimePickerFormat.Custom;
            m_firstTime.Format = DateTimePickerFormat.Custom;
            m_secondTime.Format = DateTimePickerFormat.Custom;

            // Fixed ISO-style pattern, so the date shows the same under any regional setting.
            m_firstDate.CustomFormat = "yyyy-MM-dd";
            m_secondDate.CustomFormat = "yyyy-MM-dd";

            // 24-hour clock, so no AM/PM field is needed to tell times apart.
            m_firstTime.CustomFormat = "HH:mm:ss";
            m_secondTime.CustomFormat = "HH:mm:ss";

            // This is necessary for TimeCriteria since it includes 'predefined time items'. 
            this.InitCriteria();
        }

        /// <summary>
        /// This method is used to initialize this control, such as add item to the comboboxes.
        /// </summary>
        private void InitCriteria()
        {
            // Checking this radio raises CheckedChanged, which enables only the normal panel
            // before the lists are filled.
            m_radioTimeNormal.Checked = true;

            // Each operator is added plain then negated; SetFilter matches on type plus negation,
            // so every pair must stay unique.
            this.m_timeNormalOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.Before, "Is before", false) );
            this.m_timeNormalOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.Before, "Is not before", true) );
            this.m_timeNormalOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.After, "Is after", false) );
            this.m_timeNormalOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.After, "Is not after", true) );
            this.m_timeNormalOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.Between, "Is between", false) );
            this.m_timeNormalOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.Between, "Is not between", true) );
            // Setting an index raises SelectedIndexChanged, which here disables the second date
            // and time because "Is before" needs one moment.
            m_timeNormalOpList.SelectedIndex = 0;

            // Both items share one operation type and differ only by negation.
            this.m_timeInPastOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.InPastPeriod, "Is in past", false) );
            this.m_timeInPastOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.InPastPeriod, "Is not in past", true) );
            m_timeInPastOpList.SelectedIndex = 0;

            // Zero or negative counts are not allowed; GetFilter also rejects values below 1.
            this.m_timeInPastNum.Minimum = 1;
            // Int32.MaxValue keeps the cast to int in GetFilter and ValidateCriteria from
            // overflowing.
            this.m_timeInPastNum.Maximum = Int32.MaxValue;

            // The unit order here is the order shown to the user; SetFilter finds units by value,
            // not position.
            this.m_timeInPastUnitList.Items.Add( new InPasUnitItem(DateTimePredicate.TimeUnit.Day, "day(s)") );
            this.m_timeInPastUnitList.Items.Add( new InPasUnitItem(DateTimePredicate.TimeUnit.Hour, "hour(s)") );
            this.m_timeInPastUnitList.Items.Add( new InPasUnitItem(DateTimePredicate.TimeUnit.Minute, "minute(s)") );
            m_timeInPastUnitList.SelectedIndex = 0;

            // Plain and negated forms of the predefined-range operator.
            this.m_timeInOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.Predefined, "Is in", false) );
            this.m_timeInOpList.Items.Add( new OperatorItem(DateTimePredicate.OperationType.Predefined, "Is not in", true) );
            m_timeInOpList.SelectedIndex = 0;

            // SetFilter finds these by PredefinedTime value, so each value may appear only once.
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.Today, "today") );
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.Yesterday, "yesterday") );
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.ThisWeek, "this week") );
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.LastWeek, "last week") );
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.ThisMonth, "this month") );
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.LastMonth, "last month") );
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.ThisYear, "this year") );
            this.m_timeInPredefinedList.Items.Add( new PredefinedTimeItem(DateTimePredicate.PredefinedTime.LastYear, "last year") );
            // Every list gets a selection, so GetFilter's index checks pass for a freshly built
            // control.
            m_timeInPredefinedList.SelectedIndex = 0;
        }
        #endregion
        #region "Methods"
        #region "Public"
        /// <summary>
        /// This is a method for change the Factory for creating filter.
        /// </summary>
        /// <param name="factory">The new Factory for creating filter</param>
        public void ChangeFactory(DateTimePredicateFactory factory)
        {
            // Affects only filters built later; filters already returned keep their old factory.
            m_factory = factory;
        }

        /// <summary>
        /// Set the control as read-only status.
        /// </summary>
        public void SetControlReadOnly()
        {
            // Disabling the radios stops the user switching modes; the panels stay as
            // RefreshRadioControls left them.
            m_radioTimeNormal.Enabled = false;
            m_radioTimeInPast.Enabled = false;
            m_radioTimeIn.Enabled = false;

            m_timeInPastOpList.ReadOnly = true;
            m_firstDate.ReadOnly = true;
            // The spin buttons are hidden because ReadOnly only blocks keys and mouse clicks, not
            // the up-down arrows.
            m_firstTime.ShowUpDown = false;
            m_firstTime.ReadOnly = true;
            m_secondDate.ReadOnly = true;
            m_secondTime.ShowUpDown = false;
            m_secondTime.ReadOnly = true;

            // This control names its read-only flag NotEditable; it blocks keys and the up and
            // down buttons.
            m_timeInPastNum.NotEditable = true;
            m_timeInPastUnitList.ReadOnly = true;

            m_timeInOpList.ReadOnly = true;
            m_timeInPredefinedList.ReadOnly = true;

            m_timeNormalOpList.ReadOnly = true;
        }

        /// <summary>
        /// This is method to get a Filter based on user's inputs.
        /// </summary>
        /// <returns>A Filter instance which is built based on user's inputs. Null if user's input is wrong (or be blank) which can't build a Filter.</returns>
        public override Filter GetFilter()
        {
            // Stays null when the checked mode has no selection, which callers read as input that
            // cannot build a filter.
            DateTimePredicate filter = null;
            if (m_radioTimeNormal.Checked)
            {
                if (m_timeNormalOpList.SelectedIndex >= 0)
                {
                    filter = new DateTimePredicate(m_factory);
                    OperatorItem item = (OperatorItem)m_timeNormalOpList.SelectedItem;
					
                    // Date and time come from separate pickers; only the date part of one and the
                    // time part of the other are joined.
                    DateTime first = m_firstDate.Value.Date.Add(m_firstTime.Value.TimeOfDay);
                    DateTime second= m_secondDate.Value.Date.Add(m_secondTime.Value.TimeOfDay);

                    // Between needs its bounds ordered, so they are swapped when the user enters
                    // them backwards.
                    if (item.FilterType == DateTimePredicate.OperationType.Between)
                    {
                        // Equal bounds reach the else branch; ValidateCriteria rejects that case
                        // beforehand.
                        if (first < second)
                        {
                            filter.Init(item.FilterType, first, second);
                        }
                        else
                        {
                            filter.Init(item.FilterType, second, first);
                        }
                    }
                    else
                    {
                        // Before and after read only the first moment; the second is passed but
                        // unused.
                        filter.Init(item.FilterType, first, second); // Use first value only.
                    }
                    // Negation is kept on the predicate rather than wrapping it in a NotFilter.
                    filter.IsNegated = item.IsNegated;
                }
            }
            else if( m_radioTimeInPast.Checked )
            {
                // The count check repeats the control's minimum of 1 in case the value was set out
                // of range.
                if (m_timeInPastOpList.SelectedIndex >= 0 &&
                    m_timeInPastNum.Value >= 1 &&
                    m_timeInPastUnitList.SelectedIndex >= 0)
                {
                    filter = new DateTimePredicate(m_factory);
                    OperatorItem item = (OperatorItem)m_timeInPastOpList.SelectedItem;
                    // Safe to cast because Maximum is Int32.MaxValue; decimals are truncated.
                    int count = (int)m_timeInPastNum.Value;
                    DateTimePredicate.TimeUnit unit = ((InPasUnitItem)m_timeInPastUnitList.SelectedItem).Unit;

                    // The in-past operation type is not passed; this overload is taken to select
                    // it.
                    filter.Init( count, unit );
                    filter.IsNegated = item.IsNegated;
                }
            }
            else if( m_radioTimeIn.Checked )
            {
                if( m_timeInOpList.SelectedIndex >= 0 &&
                    m_timeInPredefinedList.SelectedIndex >= 0)
                {
                    filter = new DateTimePredicate(m_factory);
                    OperatorItem item = (OperatorItem)m_timeInOpList.SelectedItem;
                    DateTimePredicate.PredefinedTime predefined = ((PredefinedTimeItem)m_timeInPredefinedList.SelectedItem).PredefinedTime;

                    // The operator item supplies only negation; the range comes from the
                    // predefined value.
                    filter.Init(predefined);
                    filter.IsNegated = item.IsNegated;
                }
            }
			
            return filter;
        }

        /// <summary>
        /// This is a method to set the value to filter.
        /// </summary>
        /// <param name="filter">The filter to fetch the value from</param>
        public override void SetFilter(Filter filter)
        {
            // A wrapping NotFilter is unwrapped here, with negation handled below.
            DateTimePredicate timeFilter = AqlBuilder.GetPredicateFromFilter(filter) as DateTimePredicate;
            if (timeFilter != null)
            {
                bool isNot = (filter is NotFilter);
                // Outer NotFilter and the predicate's own flag cancel out: both set means not
                // negated.
                isNot = isNot != timeFilter.IsNegated;

                bool bFind = false;
                #region Checking for normal filter
                // The three lists are searched in order and the first matching type and negation
                // wins.
                foreach (OperatorItem item in m_timeNormalOpList.Items)
                {
                    if (timeFilter.FilterType == item.FilterType && isNot == item.IsNegated)
                    {
                        m_timeNormalOpList.SelectedItem = item;
                        // Zero ticks marks an unset time, so the current moment is shown instead;
                        // both pickers take the full value and each shows its own part.
                        m_firstDate.Value = m_firstTime.Value = timeFilter.FirstTime.Ticks == 0 ? DateTime.Now : timeFilter.FirstTime;
                        m_secondDate.Value = m_secondTime.Value = timeFilter.SecondTime.Ticks == 0 ? DateTime.Now : timeFilter.SecondTime;
                        // Checking the radio last refreshes the panels to show the restored mode.
                        m_radioTimeNormal.Checked = true;
                        bFind = true;
                        break;
                    }
                }
                #endregion

                if (!bFind)
                {
                    #region Checking for "in past" filter
                    foreach (OperatorItem item in m_timeInPastOpList.Items)
                    {
                        if (timeFilter.FilterType == item.FilterType && isNot == item.IsNegated)
                        {
                            m_timeInPastOpList.SelectedItem = item;
                            // Throws if UnitNumber falls outside 1 to Int32.MaxValue.
                            m_timeInPastNum.Value = timeFilter.UnitNumber;
                            // If no unit matches, the previous unit selection is left in place.
                            foreach (InPasUnitItem unitItem in m_timeInPastUnitList.Items)
                            {

                                if (timeFilter.Unit == unitItem.Unit)
                                {
                                    m_timeInPastUnitList.SelectedItem = unitItem;
                                    break;
                                }
                            }
                            m_radioTimeInPast.Checked = true;
                            bFind = true;
                            break;
                        }
                    }
                    #endregion
                    if (!bFind)
                    {
                        #region Checking for "in" filter
                        foreach (OperatorItem item in m_timeInOpList.Items)
                        {
                            if (timeFilter.FilterType == item.FilterType && isNot == item.IsNegated)
                            {
                                m_timeInOpList.SelectedItem = item;
                                // If no predefined value matches, the previous selection stays.
                                foreach (PredefinedTimeItem predefinedItem in m_timeInPredefinedList.Items)
                                {
                                    if (timeFilter.Predefined == predefinedItem.PredefinedTime)
                                    {
                                        m_timeInPredefinedList.SelectedItem = predefinedItem;
                                        break;
                                    }
                                }
                                m_radioTimeIn.Checked = true;
                                // No further list follows, so no found flag is needed here.
                                break;
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Check the input.
        /// </summary>
        /// <returns>false if the input is wrong in some case</returns>
        public override bool ValidateCriteria()
        {
            // This range check runs whatever mode is selected, since the in-past fields always
            // hold values.
            int count = (int)m_timeInPastNum.Value;
            // Safe cast only because InitCriteria always leaves a unit selected.
            DateTimePredicate.TimeUnit unit = ((InPasUnitItem)this.m_timeInPastUnitList.SelectedItem).Unit;
            try
            {
                if (unit == DateTimePredicate.TimeUnit.Day)
                {
                    // Days count back from midnight today, including today; 30 days goes back 29
                    // days, to midnight.
                    DateTime start = DateTime.Today.AddDays(-(double)(count - 1));
                }
                else if (unit == DateTimePredicate.TimeUnit.Hour)
                {
                    // The result is discarded; the call only tests whether subtracting the hours
                    // stays within DateTime's range.
                    DateTime start = DateTime.Now.AddHours(-(double)count);
                }
                else
                {
                    // Minutes is the fallback for every other unit.
                    DateTime start = DateTime.Now.AddMinutes(-(double)count);
                }
            }
            catch (ArgumentOutOfRangeException exception)
            {
                Log.Error("Failed to pass the validation to the value of the NumericUpDown ctrl in Add Criteria. Reason:{0}", new object[] { exception });
                MessageBox.ShowError(Resources.ERROR_VALUE_OUT_OF_RANGE);
                // Focus goes to the count so the user can correct it.
                this.m_timeInPastNum.Focus();
                return false;
            }
            if (m_radioTimeNormal.Checked)
            {
                if (m_timeNormalOpList.SelectedIndex >= 0)
                {
                    OperatorItem item = (OperatorItem)m_timeNormalOpList.SelectedItem;
                    if (item.FilterType == DateTimePredicate.OperationType.Between)
                    {
                        DateTime first = m_firstDate.Value.Date.Add(m_firstTime.Value.TimeOfDay);
                        DateTime second = m_secondDate.Value.Date.Add(m_secondTime.Value.TimeOfDay);
                        // Exactly equal bounds give an empty range, so between is rejected;
                        // reversed bounds are allowed and swapped by GetFilter.
                        if (first.Equals(second))
                        {
                            MessageBox.ShowError(Resources.ERROR_BETWEEN_VALUE_IS_THE_SAME);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        #endregion
        #region "Private"
        /// <summary>
        /// This is a method to update the radio control's behaviors.
        /// </summary>
        private void RefreshRadioControls()
        {
            // Only the panel of the checked radio is enabled, so one mode's inputs are active at a
            // time.
            m_normalPanel.Enabled = m_radioTimeNormal.Checked;
            m_inPastPanel.Enabled = m_radioTimeInPast.Checked;
            m_inPanel.Enabled = m_radioTimeIn.Checked;
        }
        #endregion
        #endregion

        #region "Event Handlers"
        /// <summary>
        /// All three radios share one handler body, since each change can disable another panel.
        /// </summary>
        private void m_radioTimeNormal_CheckedChanged(object sender, EventArgs e)
        {
            RefreshRadioControls();
        }

        private void m_radioTimeInPast_CheckedChanged(object sender, EventArgs e)
        {
            RefreshRadioControls();
        }

        private void m_radioTimeIn_CheckedChanged(object sender, EventArgs e)
        {
            RefreshRadioControls();
        }

        private void m_timeNormalOpList_SelectedIndexChanged(object sender, EventArgs e)
        {
            OperatorItem item = m_timeNormalOpList.SelectedItem as OperatorItem;
            // The second moment is used only by between; a null item, as when nothing is selected,
            // disables it.
            m_secondDate.Enabled = m_secondTime.Enabled = item != null && item.FilterType == DateTimePredicate.OperationType.Between;
        }
        #endregion

        #region Definition of Data Structures
        /// <summary>
        /// This is a class to save/fetch the Operators for expected time range.
        /// </summary>
        public class OperatorItem
        {
            #region "Member Variables"
            /// <summary>
            /// Save the filter type.
            /// </summary>
            private DateTimePredicate.OperationType m_type;

            /// <summary>
            /// Save the text to display in the combo box.
            /// </summary>
            private string					m_displayName;

            /// <summary>
            /// Save whether this item is negated.
            /// </summary>
            private bool					m_isNegated;
            #endregion

            #region "Constructors"
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type">The filter type</param>
            /// <param name="displayName">The text to display in the combo box</param>
            /// <param name="isNegated">Whether it is negated</param>
            public OperatorItem(DateTimePredicate.OperationType type, string displayName, bool isNegated)
            {
                m_type = type;
                m_displayName = displayName;
                m_isNegated = isNegated;
            }
            #endregion

            #region "Properties"
            /// <summary>
            /// This is a read only property.
            /// Get the filter type of the item.
            /// </summary>
            public DateTimePredicate.OperationType FilterType { get { return m_type; } }

            /// <summary>
            /// This is a read-only property.
            /// Get whether the item is negated.
            /// </summary>
            public bool IsNegated { get { return m_isNegated; } }
            #endregion

            /// <summary>
            /// Return the display value of the item to display.
            /// </summary>
            /// <returns>The display value of the item to display</returns>
            public override string ToString()
            {
                // ComboBox shows items through ToString, so this is the text the user sees.
                return m_displayName;
            }
        }

        /// <summary>
        /// This is a class to save/fetch the units for "in past" filter.
        /// </summary>
        public class InPasUnitItem
        {
            #region "Member Variables"
            /// <summary>
            /// Save the unit.
            /// </summary>
            private DateTimePredicate.TimeUnit m_unit;

            /// <summary>
            /// Save the text to display.
            /// </summary>
            private string m_display;
            #endregion

            #region "COnstructors"
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="unit">Unit of the item</param>
            /// <param name="display">The text to display</param>
            public InPasUnitItem(DateTimePredicate.TimeUnit unit, string display)
            {
                m_unit = unit;
                m_display = display;
            }
            #endregion

            #region "Properties"
            /// <summary>
            /// This is a read-only property.
            /// Get the unit of the item.
            /// </summary>
            public DateTimePredicate.TimeUnit Unit
            {
                get { return m_unit; }
            }
            #endregion

            /// <summary>
            /// Return the display value of the item to display.
            /// </summary>
            /// <returns>The display value of the item to display</returns>
            public override string ToString()
            {
                return m_display;
            }
        }

        /// <summary>
        /// This is the class to save/fetch the pre-defined type combo box's item.
        /// </summary>
        public class PredefinedTimeItem
        {
            #region "Member Variables"
            /// <summary>
            /// Save the predefined type of the item.
            /// </summary>
            DateTimePredicate.PredefinedTime m_predefined;

            /// <summary>
            /// Save the text to display.
            /// </summary>
            private string m_display;
            #endregion

            #region "Constructors"
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="predefined">The predefined time type</param>
            /// <param name="display">The text to display</param>
            public PredefinedTimeItem(DateTimePredicate.PredefinedTime predefined, string display)
            {
                m_predefined = predefined;
                m_display = display;
            }
            #endregion

            #region "Properties"

            /// <summary>
            /// Get the predefined time type of the item.
            /// </summary>
            public DateTimePredicate.PredefinedTime PredefinedTime
            {
                get { return m_predefined; }
            }
            #endregion
            /// <summary>
            /// Get the display value of the item to display.
            /// </summary>
            /// <returns>The display value of the item to display</returns>
            public override string ToString()
            {
                return m_display;
            }
        }
        #endregion
    }
}
