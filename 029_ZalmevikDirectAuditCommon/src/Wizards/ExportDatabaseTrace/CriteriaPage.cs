/*
 * Collects a time window for exporting a trace. Each end of the window has a date picker and a
 * time picker, and these are combined into one start and one end DateTime. The start defaults to
 * one hour before the time picker's initial value. Moving to the next page is cancelled with a
 * warning unless the start is strictly earlier than the end.
 */
using System;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    /// <summary>
    /// Trace export criteria.
    /// </summary>
    public partial class CriteriaPage : WizardPage
    {
        /// <summary>
        /// Length of the default window in hours; InitializeDefaultValue subtracts it from the
        /// start time picker.
        /// </summary>
        private const double DefaultTraceTimeInterval = 1;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CriteriaPage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it writes to the pickers that method
            // creates.
            InitializeDefaultValue();
        }        

        /// <summary>
        /// Valid trace start date time.
        /// </summary>
        public DateTime TraceFromDateTime
        {
            get 
            {
                DateTime datetime = m_traceFromDate.Value;
                // Date drops the date picker's own time part, so only the time picker supplies the
                // time of day; e.g. day D at 09:00 from the date picker plus 14:30 from the time
                // picker gives day D at 14:30.
                datetime = datetime.Date;
                return datetime.Add(m_traceFromTime.Value.TimeOfDay);
            }
        }
        /// <summary>
        /// Valid trace end date time.
        /// </summary>
        public DateTime TraceToDateTime
        {
            get
            {
                DateTime datetime = m_traceToDate.Value;
                datetime = datetime.Date;
                return datetime.Add(m_traceToTime.Value.TimeOfDay);
            }
        }

        #region Private Methods

        private void InitializeDefaultValue()
        {
            // Moves the start back one hour; just after midnight the date goes back a day with it.
            m_traceFromTime.Value = m_traceFromTime.Value.Subtract(TimeSpan.FromHours(DefaultTraceTimeInterval));
            // The date picker also receives the shifted time, but TraceFromDateTime discards that
            // time part and keeps only the date.
            m_traceFromDate.Value = m_traceFromTime.Value;
        }

        private void CriteriaPage_Next(object sender, Wizard.WizardEventArgs args)
        {
            if (!ValidateInputs())
            {
                args.Cancel = true;
            }
        }
        private bool ValidateInputs()
        {
            // Equal values count as no range, so a zero-length window is rejected; on false the
            // Next handler sets args.Cancel, which keeps the wizard on this page.
            if (TraceFromDateTime >= TraceToDateTime)
            {
                MessageBox.ShowWarning(Resources.EXPORT_TRACE_DATETIME_NO_RANGE);
                return false;
            }
            return true;
        }

        #endregion
    }
}
