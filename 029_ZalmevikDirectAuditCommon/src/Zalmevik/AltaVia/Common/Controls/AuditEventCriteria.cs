/*
 * Presents a filter panel for audit events (user, machine, time range, event type, result, role
 * and parameters) and turns the enabled inputs into query values. On load it reads the audit store
 * database list and starts a background worker that adds role names, database by database, to the
 * role combo box; once the worker completes, the role in EventRole is selected. Each checkbox
 * enables its own input, and every control change handler raises CriteriaChanged, except role
 * changes made while the UI lock is held. SetQueryCriteria checks the ticked inputs, showing
 * message boxes on errors, and writes normalized strings into the public properties. InvalidInput
 * and TimeCriteriaValidated then tell the caller whether that snapshot can be used.
 */
extern alias gateway;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class AuditEventCriteria : UserControl
    {
        /// <summary>
        /// Passed to every metadata lookup, the picker dialogs and the role loader.
        /// </summary>
        private Connection m_connection;
        /// <summary>
        /// Hosted inside panel1, so it can only be edited while the time checkbox has enabled that
        /// panel.
        /// </summary>
        private TimeCriteria m_timeCriteria;
        /// <summary>
        /// Null until OnLoad fills it; validation, the picker buttons and the role loader all pass
        /// it on as the set of databases to query.
        /// </summary>
        private Database[] m_databases;
        /// <summary>
        /// Starts true so a control whose criteria were never built does not report a time error;
        /// only SetQueryCriteria changes it afterwards.
        /// </summary>
        private bool m_timeCriteriaValidated = true;

        // Acquired while selecting the loaded role
        // so we avoid firing CriteriaChanged multiple times
        private readonly UILock m_uiLock = new UILock();

        public AuditEventCriteria(Connection connection)
        {
            InitializeComponent();

            m_connection    = connection;
            
            // The factory decides what kind of time predicate the embedded TimeCriteria builds for
            // GetFilter.
            DateTimePredicateFactory predicateFactory = new PrivilegeTimePredicateFactory();
            m_timeCriteria = new TimeCriteria(predicateFactory);
            m_timeCriteria.Dock = DockStyle.Right;
            panel1.Controls.Add(m_timeCriteria);

            // Every optional input starts disabled; its checkbox handler enables it, and
            // LoadDefinedCriteria does the same by setting the checkboxes.
            panel1.Enabled = false;
            txtBox_eventTypes.Enabled = false;
            comboBox_eventLevel.Enabled = false;
            comboBox_eventRole.Enabled = false;
            txtBox_eventParams.Enabled = false;
            comboBox_eventLevel.SelectedItem = string.Empty;
        }

        /// <summary>
        /// These properties are a snapshot written by SetQueryCriteria, not live views of the
        /// controls, so they only reflect the inputs as of the last call.
        /// </summary>
        public string UserName          { get; set; }
        public string MachineName       { get; set; }
        public string EventType         { get; set; }
        public string EventLevel        { get; set; }
        public Filter TimeFilter        { get; set; }
        /// <summary>
        /// Empty when no time criterion is used; otherwise the AQL text built in SetQueryCriteria
        /// or copied from a loaded query.
        /// </summary>
        public string AqlString         { get; set; }
        public string EventRole         { get; set; }
        public string EventParams       { get; set; }
        public TimeCriteria TimeCriteria
        {
            get { return m_timeCriteria; }
        }
        public bool TimeCriteriaValidated
        {
            get { return m_timeCriteriaValidated; }
            set { m_timeCriteriaValidated = value; }
        }
        protected override void OnLoad(EventArgs e)
        {
            // Load the list of database in the audit store            
            AuditStoreDatabasesHelper dbhelper = new AuditStoreDatabasesHelper(m_connection);
            // The loader receives the same array, so validation and role loading work over the
            // same databases.
            m_databases = dbhelper.GetAuditStoreDatabases2(true);
            var loader = new RoleDataLoader();
            loader.ProgressChanged += LoadRoleData_ProgressChanged;
            loader.Completed += LoadRoleData_Completed;
            // The argument order must match the casts at the top of Run: connection first, then
            // the database array.
            loader.Start(this, new object[] { m_connection, m_databases });

            // The worker is already started when the base class raises Load, so Load subscribers
            // run while roles may still be arriving.
            base.OnLoad(e);
        }
        private void LoadRoleData_Completed(object sender, RoleDataLoader.CompletedEventArgs e)
        {
            // Selecting an item raises SelectedIndexChanged; with the lock held that handler
            // returns early, so restoring the role does not report a user change.
            using (m_uiLock.Acquire())
            {
                // EventRole may have been set by LoadDefinedCriteria before any roles existed in
                // the list, so it is selected here once loading is over, even after an error.
                comboBox_eventRole.SelectedItem = EventRole;
            }
            if (e.Error != null)
            {
                Log.Error("Error loading roles: {0}", e.Error);
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        private void LoadRoleData_ProgressChanged(object sender, RoleDataLoader.ProgressChangedEventArgs e)
        {
            foreach (RoleDataLoader.Progress progress in e.ProgressObjects)
            {
                AddRoleItem(progress);
            }
        }

        private void AddRoleItem(RoleDataLoader.Progress progress)
        {
            // The same role can come from several databases, so each name is added once; the combo
            // box is sorted, so the list stays ordered.
            if (progress.role != null && !comboBox_eventRole.Items.Contains(progress.role))
            {
                comboBox_eventRole.Items.Add(progress.role);
            }
        }

        #region Loader: Load Role

        private partial class RoleDataLoader : WorkerThread<RoleDataLoader.Progress, RoleDataLoader.Result>
        {
            /// <summary> The roles come as progress; the loader has no result of its own. </summary>
            internal struct Result { }

            /// <summary>
            /// Progress report type
            /// </summary>
            internal struct Progress
            {
                /// <summary>
                /// One role name per progress report; null names are skipped by AddRoleItem.
                /// </summary>
                public string role;

                public Progress(string role)
                {
                    this.role = role;
                }
            }

            /// <summary>
            /// Name of the worker
            /// </summary>
            protected override string Name
            {
                get { return "Load Audit Event Role Data"; }
            }

            /// <summary>
            /// Run the worker
            /// </summary>
            /// <param name="arguments">Connection, Database[].</param>
            protected override void Run(object[] arguments)
            {
                // Matches the object array built in OnLoad.
                Connection connection  = (Connection)arguments[0];
                var databases          = (Database[])arguments[1];

                // Remembers only the most recent failure; earlier ones are logged as warnings
                // below.
                ZalmevikException lastSeenException = null;
                // Set once any single database returns its roles, even if that list is empty.
                bool atLeastOneSuccess = false;

                foreach (var db in databases)
                {
                    try
                    {
                        try
                        {
                            // Each database is queried on its own, so roles found in reachable
                            // databases are still reported when another database fails.
                            var roles = AuditEventMetaData.GetAllEventRoles(connection, new Database[] { db });

                            foreach (string role in roles)
                            {
                                ReportProgress(new Progress(role));                            
                            }
                            atLeastOneSuccess = true;
                        }
                        catch (SqlException e)
                        {
                            Log.Error("Exception: {0}",e); 
                            // Anything this call throws escapes the inner catch; a
                            // ZalmevikException is caught by the outer handler, and any other
                            // exception ends Run, skipping the remaining databases.
                            Logic.ExceptionHandler.HandleSqlException(e);
                        }
                    }
                    catch (ZalmevikException e)
                    {
                        // Recording the failure and continuing lets the loop reach the other
                        // databases.
                        lastSeenException = e;
                        Log.Warning("Failed to retrieve data from db {0}, error={1}", db.DatabaseName, e);
                    }
                }
                // The last ZalmevikException is rethrown only when no pass succeeded. If no pass
                // succeeded and none raised a ZalmevikException, the worker completes without
                // error and reports no roles.
                if (!atLeastOneSuccess && lastSeenException != null)
                {
                    throw lastSeenException;
                }
            }

        }

        #endregion

        #region CheckBoxes and Buttons Click

        #region Event delegate

        /// <summary>
        /// Raised with fresh EventArgs by OnCriteriaChanged; a change can produce more than one
        /// notification, for example unchecking a box that also clears its text.
        /// </summary>
        public event EventHandler<EventArgs> CriteriaChanged;

        /// <summary>
        /// Reset to false at the start of SetQueryCriteria and set when the type or parameter input
        /// fails validation.
        /// </summary>
        public bool InvalidInput { get; set; }

        /// <summary>
        /// Validates the trimmed parameter text and shows message boxes for any error, as
        /// SetQueryCriteria does.
        /// </summary>
        public bool ValidateEventParamsInput()
        {
            return ValidateEventParamsInput(txtBox_eventParams.Text.Trim());
        }
        #endregion

        /// <summary>
        /// Steps run in a fixed order: user, machine and role first, then time, type, result, role
        /// and parameters. A failed time check returns before the later steps, so the fields after
        /// it keep their values from the previous call.
        /// </summary>
        public void SetQueryCriteria()
        {
            InvalidInput = false;
            UserName = m_userName.Text;
            MachineName = m_machineName.Text;

            // A trimmed, non-empty selected item or null; this value only survives when the time
            // check returns early, since the role step below overwrites it.
            EventRole = comboBox_eventRole.SelectedItem != null && !String.IsNullOrEmpty(comboBox_eventRole.SelectedItem.ToString().Trim()) ?
                        comboBox_eventRole.SelectedItem.ToString().Trim() : null;
           

            if (cb_eventTime.Checked)
            {
                // ValidateCriteria decides whether the time input can be used; on failure only
                // TimeCriteriaValidated reports it.
                if (m_timeCriteria.ValidateCriteria())
                {
                    TimeFilter = m_timeCriteria.GetFilter();
                    Predicate timePredicate = AqlBuilder.GetPredicateFromFilter(TimeFilter);
                    // With a predicate whose AQL text is P, AqlString becomes "1 type = shellui,
                    // wingui, x11gui; time P".
                    AqlString = string.Format("{0} {1} {2}", "1 type = shellui, wingui, x11gui;", "time", timePredicate.ToAql(false));
                    TimeCriteriaValidated = true;
                }
                else
                {
                    TimeCriteriaValidated = false;
                    // InvalidInput stays false on this path, so callers must also check
                    // TimeCriteriaValidated.
                    return;
                }
            }
            else
            {
                TimeFilter = null;
                AqlString = string.Empty;
            }

            if (cb_eventType.Checked)
            {
                // On failure the validator has already shown a message, and EventType keeps its
                // previous value.
                if (ValidateEventTypeInput(txtBox_eventTypes.Text.Trim()))
                {
                    EventType = RebuildEventTypeInput(txtBox_eventTypes.Text.Trim());
                }
                else
                {
                    InvalidInput = true;
                }
            }
            else
            {
                EventType = string.Empty;
            }
            if (cb_eventLevel.Checked)
            {
                // Either "Failed" or "Succeeded", or empty if nothing is selected.
                EventLevel = comboBox_eventLevel.Text;
            }
            else
            {
                EventLevel = string.Empty;
            }

            if (cb_eventRole.Checked)
            {
                // Uses the editable text, so a role typed by the user counts even if it is not in
                // the loaded list.
                EventRole = comboBox_eventRole.Text;
            }
            else
            {
                EventRole = string.Empty;
            }

            if (cb_eventParams.Checked)
            {
                // Validation runs on the trimmed text; the rebuild below does its own trimming, so
                // passing the raw text gives the same result.
                if (ValidateEventParamsInput(txtBox_eventParams.Text.Trim()))
                {
                    EventParams = RebuildEventParamsInput(txtBox_eventParams.Text);
                }
                else
                {
                    InvalidInput = true;
                }
            }
            else
            {
                EventParams = String.Empty;
            }
        }
        /// <summary>
        /// Only ever checks boxes, never unchecks them, so criteria already ticked on this control
        /// stay ticked when the query leaves them empty.
        /// </summary>
        public void LoadDefinedCriteria(QueryEvent query)
        {
            m_userName.Text = query.User;
            m_machineName.Text = query.Machine;
            // Kept for LoadRoleData_Completed, which selects it once the role list has loaded.
            EventRole = query.EventRoles;

            if (!string.IsNullOrEmpty(query.Aql))
            {
                // Checking the box fires its handler, which enables the time panel before the
                // filter is applied.
                cb_eventTime.Checked = true;
                m_timeCriteria.SetFilter(query.TimeFilter);
                AqlString = query.Aql;
            }
            if (!string.IsNullOrEmpty(query.EventTypes))
            {
                cb_eventType.Checked = true;
                txtBox_eventTypes.Text = query.EventTypes;
            }
            // if a result is defined, select it in the combo box            
            if (!string.IsNullOrEmpty(query.EventLevel))
            {
                // Checking the box makes its handler select the first item; the query's result is
                // selected after that, so this order lets the saved value win.
                cb_eventLevel.Checked = true;
                comboBox_eventLevel.Enabled = true;
                // Setup combo box selected value from server record
                comboBox_eventLevel.SelectedItem = query.EventLevel;
            }
            else
            {
                // Neither item is an empty string, so this matches no item.
                comboBox_eventLevel.SelectedItem = string.Empty;
            }

            if (!string.IsNullOrEmpty(query.EventRoles))
            {
                cb_eventRole.Checked = true;
                // The role may not be in the list yet; setting Text as well shows it in the
                // editable box anyway.
                comboBox_eventRole.SelectedItem = query.EventRoles;
                comboBox_eventRole.Text = query.EventRoles;
            }

            if (!string.IsNullOrEmpty(query.EventParams))
            {
                cb_eventParams.Checked = true;
                txtBox_eventParams.Text = query.EventParams;
            }
        }
        /// <summary>
        /// The null check skips raising when no one has subscribed.
        /// </summary>
        private void OnCriteriaChanged()
        {
            if (CriteriaChanged != null)
            {
                CriteriaChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// The panel holds the TimeCriteria control, so this turns the whole time input on or off.
        /// </summary>
        private void cb_eventTime_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_eventTime.Checked)
            {
                panel1.Enabled = true;
            }
            else
            {
                panel1.Enabled = false;
            }
            OnCriteriaChanged();
        }
        private void cb_eventType_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_eventType.Checked)
            {
                txtBox_eventTypes.Enabled = true;
                btn_eventType.Enabled = true;
            }
            else
            {
                txtBox_eventTypes.Enabled = false;
                btn_eventType.Enabled = false;
                // Clearing the text raises TextChanged, which reports a change before the one
                // below.
                txtBox_eventTypes.Text = string.Empty;
            }
            OnCriteriaChanged();
        }
        private void cb_accessGranted_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_eventLevel.Checked)
            {
                comboBox_eventLevel.Enabled = true;
                // Checking the box picks "Failed", the first item, as the default result.
                comboBox_eventLevel.SelectedItem = comboBox_eventLevel.Items[0].ToString();
            }
            else
            {
                comboBox_eventLevel.Enabled = false;
                // Index -1 clears the selection, so the result text is empty when SetQueryCriteria
                // next reads it.
                comboBox_eventLevel.SelectedIndex = -1;
                comboBox_eventLevel.Text = string.Empty;
            }
            OnCriteriaChanged();
        }
        private void m_userName_TextChanged(object sender, EventArgs e)
        {
            OnCriteriaChanged();
        }
        private void m_machineName_TextChanged(object sender, EventArgs e)
        {
            OnCriteriaChanged();
        }

        private void comboBox_eventLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnCriteriaChanged();
        }

        private void btn_eventParams_Click(object sender, EventArgs e)
        {
            // The current text must parse first; if not, the validator shows the error and no
            // dialog opens.
            if (ValidateEventParamsInput(txtBox_eventParams.Text.Trim()))
            {
                    // Show event parameter dialog.
                    var paramsInfo = AuditEventMetaData.GetAllEventParams(m_connection, m_databases);
                    // The dialog starts from the current text and gets the full parameter metadata
                    // for all databases.
                    AddAuditEventParamDialog2 testDialog = new AddAuditEventParamDialog2(m_connection, m_databases, paramsInfo, txtBox_eventParams.Text);
                    // Show testDialog as a modal dialog and determine if DialogResult = OK.
                    if (testDialog.ShowDialog() == DialogResult.OK)
                    {
                        txtBox_eventParams.Text = testDialog.EventParams;
                    }
                    // Raised whether the dialog was accepted or cancelled.
                    OnCriteriaChanged();
                }
        }

        private void btn_eventType_Click(object sender, EventArgs e)
        {
            // As with parameters, invalid current text shows an error and keeps the picker closed.
            if (ValidateEventTypeInput(txtBox_eventTypes.Text.Trim()))
            {
                    // Show event type dialog.
                    var eventTypes = AuditEventMetaData.GetAllEventGroups(m_connection, m_databases, false);
                    var eventTypeDescriptions = AuditEventMetaData.GetAllEventGroupDesc(m_connection, m_databases);
                    // The picker starts from the trimmed current types and returns its own string
                    // on OK.
                    AuditEventTypePicker2 testDialog = new AuditEventTypePicker2(eventTypes, txtBox_eventTypes.Text.Trim(), eventTypeDescriptions);
                    // Show testDialog as a modal dialog and determine if DialogResult = OK.
                    if (testDialog.ShowDialog() == DialogResult.OK)
                    {
                        txtBox_eventTypes.Text = testDialog.EventTypes;
                    }
                    OnCriteriaChanged();
                }
        }
        private void cb_eventParams_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_eventParams.Checked)
            {
                txtBox_eventParams.Enabled = true;
                btn_eventParams.Enabled = true; 
            }
            else
            {
                txtBox_eventParams.Enabled = false;
                btn_eventParams.Enabled = false;
                txtBox_eventParams.Text = string.Empty;
                
            }
            OnCriteriaChanged();
        }

        private void cb_eventRole_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_eventRole.Checked)
            {
                comboBox_eventRole.Enabled = true; 
            }
            else
            {
                comboBox_eventRole.Enabled = false;
                // Clearing the text means an unchecked role is read as empty by SetQueryCriteria.
                comboBox_eventRole.Text = string.Empty;         
            }
            OnCriteriaChanged();
        }

        private void txtBox_eventParams_TextChanged(object sender, EventArgs e)
        {
            OnCriteriaChanged();
        }

        private void txtBox_eventTypes_TextChanged(object sender, EventArgs e)
        {
            OnCriteriaChanged();
        }

        private void comboBox_eventRole_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selections made by LoadRoleData_Completed under the lock are not reported.
            if (m_uiLock.IsAcquired) return;
            
            OnCriteriaChanged();
        }

        #region Validate Fields
        /// <summary>
        /// Split String by seperator.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        static string[] SplitParams(string seperator, string str)
        {
            // A backslash before the separator keeps it as literal text and drops the backslash.
            // With ";", "a;b\;c;d" splits on "\;" into "a;b" and "c;d"; the first gives a and b,
            // then "b" is joined with "c", so the result is a, b;c, d.
            str = str.Trim();
            List<string> tmplist = new List<string>();
            foreach (string i in str.Split(new string[] { "\\" + seperator }, StringSplitOptions.None)) // Remove the \.
            {
                string[] values = i.Split(new string[] { seperator }, StringSplitOptions.RemoveEmptyEntries);
                // Pieces keep seeding the list while it is empty, so in "\;a" the escaped
                // separator has nothing to join onto and the result is just "a".
                if (tmplist.Count == 0)
                    tmplist.AddRange(values);
                else
                {
                    // Empty entries are removed by the split, so "a;;b" gives a and b, and an
                    // empty piece after an escape, as in "a\;", adds nothing.
                    if (values.Length > 0)
                    {
                        // Glues the last value before the escape to the first value after it,
                        // restoring the separator in between.
                        values[0] = tmplist[tmplist.Count - 1] + seperator + values[0];
                        tmplist.RemoveAt(tmplist.Count - 1);
                        tmplist.AddRange(values);
                    }
                }
            }
            return tmplist.ToArray();
        }

        /// <summary>
        /// Validate event type input data.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool ValidateEventTypeInput(string input)
        {
            // Accepts an empty string or separator-split entries that are all known event groups;
            // the first failure shows a message, focuses the text box and returns false.
            bool result = false;
            if (String.IsNullOrEmpty(input))
            {
                result = true; // Empty is allowed.
            }
            else
            {
                string[] eventTypes = SplitParams(";", input);
                foreach (string s in eventTypes)
                {
                    // "All" is accepted only as the sole entry, compared ignoring case, so "all;x"
                    // is rejected.
                    if (string.Equals(s, "All", StringComparison.OrdinalIgnoreCase) && eventTypes.Length > 1)
                    {
                        MessageBox.ShowError("Conflict event types: 'All' and others event type(s)");
                        txtBox_eventTypes.Focus();
                        return result;
                    }
                    else
                    {
                        bool find = false;
                        // The full group list is fetched again for each entry, and the entry is
                        // looked up exactly as split, with no trimming of its own.
                        if (AuditEventMetaData.GetAllEventGroups(m_connection, m_databases, true).Contains(s))
                            find = true;
                        if (!find)
                        {
                            MessageBox.ShowError(string.Format("Event type '{0}' is not found!", s));
                            txtBox_eventTypes.Focus();
                            return result;
                        }
                    }
                }
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Validate a param input to make sure it's suitable for DB operation.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        internal static bool ValidateParamValues(Connection connection, Database[] databases, string paramName, string input)
        {
            // Parses the value as the parameter's declared type and shows an error if it does not
            // fit. Any parameter type without a case here accepts every value.
            bool result = true;

            // The metadata maps parameter names to their types; the caller has already checked
            // that the name is present.
            AuditEventParamType paramType = (AuditEventParamType)AuditEventMetaData.GetAllEventParams(connection, databases)[paramName];
            switch (paramType)
            {
                case AuditEventParamType.UShort:
                    {
                        ushort us;
                        // TryParse also rejects values out of range: "70000" fails for UShort,
                        // whose maximum is 65535, and "-1" fails for every unsigned type.
                        result = ushort.TryParse(input, out us);
                        break;
                    }
                case AuditEventParamType.UInt:
                    {
                        uint ui;
                        result = uint.TryParse(input, out ui);
                        break;
                    }
                case AuditEventParamType.ULong:
                    {
                        ulong ul;
                        result = ulong.TryParse(input, out ul);
                        break;
                    }
                case AuditEventParamType.Short:
                    {
                        short s;
                        result = short.TryParse(input, out s);
                        break;
                    }
                case AuditEventParamType.Int:
                    {
                        int i;
                        result = int.TryParse(input, out i);
                        break;
                    }
                case AuditEventParamType.Long:
                    {
                        long l;
                        result = long.TryParse(input, out l);
                        break;
                    }
                case AuditEventParamType.Guid:
                    {
                        try
                        {
                            // The Guid constructor throws on malformed text, so the catch is what
                            // turns a bad value into false.
                            Guid g = new Guid(input);
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                        break;
                    }
            }

            if (!result)
            {
		        paramType = (AuditEventParamType)AuditEventMetaData.GetAllEventParams(connection, databases)[paramName];
			    // The enum name fills in the type, for example "Parameter 'a' value '70000' is not
			    // of UShort data type or is out of range of that type."
			    MessageBox.ShowError(string.Format("Parameter '{0}' value '{1}' is not of {2} data type or is out of range of that type.", paramName, input, paramType.ToString()));
            }
            return result;            
        }

        /// <summary>
        /// Validate parameter input data.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool ValidateEventParamsInput(string input)
        {
            // The expected format is one or more groups "(name=v1;v2)" with no text between them.
            // Checks stop at the first bad group; empty or null input is valid.
            bool result = true;
            // We can not continue the following validation if user has input '()' and not fixed it.
            bool skipFollowedValidations = false;

            if (input != null && !String.IsNullOrEmpty(input.Trim()))
            {
                // "(a=1;2)(b=x)" splits into "(a=1;2" and "(b=x"; text between groups, such as a
                // space, makes a piece not start with "(".
                string[] keyValues = input.Split(new char[] { ')' }, StringSplitOptions.RemoveEmptyEntries);
                // Only input made of ')' characters, such as "))", leaves no pieces; it falls to
                // the generic format error.
                if (keyValues.Length == 0)
                    result = false;
                else
                {
                    for (int i = 0; i < keyValues.Length; i++)
                    {
                        string item = keyValues[i];
                        if (item.StartsWith("("))
                        {
                            // A piece that is just "(" comes from "()", and the message prints it
                            // as "()" by appending the ')'.
                            if (item.Length == 1)
                            {
                                string message = string.Format("No value entered for parameter '{0})'.", item);
                                MessageBox.ShowError(string.Format(message));
                                skipFollowedValidations = true;
                                result = false;
                                break;
                            }
                            else
                            {
                                string valuePairs = item.Substring(1);
                                if (string.IsNullOrEmpty(valuePairs))
                                {
                                    result = false;
                                    break;
                                }
                                else
                                {
                                    // Only the parts before and after the first '=' are used, so
                                    // "a=1=2" is checked with value "1"; no '=' at all is a format
                                    // error.
                                    string[] values = valuePairs.Split(new char[] { '=' });
                                    if (values.Length <= 1)
                                    {
                                        result = false;
                                        break;
                                    }
                                    else
                                    {
                                        // The name must be a key in the parameter metadata after
                                        // trimming.
                                        if (values[0].Trim().Length == 0 ||
                                            !AuditEventMetaData.GetAllEventParams(m_connection, m_databases).ContainsKey(values[0].Trim()))
                                        {
                                            string message = string.Format("Parameter name '{0}' is not found.", values[0].Trim());
                                            MessageBox.ShowError(string.Format(message));
                                            result = false;
                                            skipFollowedValidations = true;
                                            break;
                                        }
                                        else
                                        {
                                            // A value that is empty or only whitespace, as in "(a=
                                            // )", gets its own message.
                                            if (string.IsNullOrEmpty(values[1].Trim()))
                                            {
                                                string message = string.Format("No value entered for parameter '{0}'.", valuePairs);
                                                MessageBox.ShowError(string.Format(message));
                                                skipFollowedValidations = true;
                                                result = false;
                                                break;
                                            }
                                            // Split entries are never empty strings, but a
                                            // whitespace-only entry, as in "1; ;2", still reaches
                                            // the check below.
                                            var paramValues = SplitParams(";", values[1]);
                                            foreach (string vi in paramValues)
                                            {
                                                if (String.IsNullOrEmpty(vi.Trim()))
                                                {
                                                    MessageBox.ShowError(string.Format("Empty value is entered for parameter '{0}'.", valuePairs));
                                                    skipFollowedValidations = true;
                                                    result = false;
                                                    break;
                                                }

                                                // ValidateParamValues shows its own message, so the
                                                // generic one below is suppressed.
                                                if (!ValidateParamValues(m_connection, m_databases, values[0].Trim(), vi))
                                                {
                                                    skipFollowedValidations = true;
                                                    result = false;
                                                    break;
                                                }
                                                if (!result)
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            // The generic format message appears only when no more specific message was shown, and
            // only this path focuses the text box.
            if (!result && !skipFollowedValidations)
            {
                MessageBox.ShowError(string.Format("Invalid event parameter format: '{0}'", input == null ? "null" : input));
                txtBox_eventParams.Focus();
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Trims each ';'-separated type and rejoins them: " a ; b " becomes "a;b". Empty segments
        /// are kept, so "a;;b" stays as typed.
        /// </summary>
        private string RebuildEventTypeInput(string input)
        {
            StringBuilder output = new StringBuilder();
            string[] eventTypes = input.Trim().Split(new char[] { ';' });
            for (int i = 0; i < eventTypes.Length; i++)
            {
                output.Append(eventTypes[i].Trim());
                if (i != eventTypes.Length - 1)
                {
                    output.Append(";"); // Separator ;
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// Rewrites input that ValidateEventParamsInput has accepted; it relies on that check for
        /// the '(' and '=' in each group. "( a = 1 ; 2 )(b=x)" becomes "(a=1;2)(b=x)".
        /// </summary>
        private string RebuildEventParamsInput(string input)
        {
            StringBuilder output = new StringBuilder();
            string[] keyValues = input.Trim().Split(new char[] { ')' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string i in keyValues)
            {
                if (i.Length > 0)
                {
                    string valuePairs = i.Substring(1);
                    output.Append("(");
                    string[] pairs = valuePairs.Trim().Split(new char[] { '=' });
                    output.Append(pairs[0].Trim());
                    output.Append("=");
                    // Values pass through SplitParams, so escaped separators lose their backslash
                    // before being rejoined with ";".
                    string[] values = SplitParams(";", pairs[1]);
                    for (int j = 0; j < values.Length; j++)
                    {
                        output.Append(values[j].Trim());
                        if (j != values.Length - 1)
                        {
                            output.Append(";"); // Separator ;
                        }
                    }
                    output.Append(")");
                }
            }
            return output.ToString();
        }
        #endregion        

        /// <summary>
        /// Typing in the role box counts as a change unless the UI lock is held.
        /// </summary>
        private void comboBox_eventRole_TextUpdate(object sender, EventArgs e)
        {
            if (m_uiLock.IsAcquired) return;
            OnCriteriaChanged();
        }
    }
}
