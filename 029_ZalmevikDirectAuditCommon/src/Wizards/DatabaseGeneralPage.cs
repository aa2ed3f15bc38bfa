using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// Database general information page.
    /// </summary>
    public partial class DatabaseGeneralPage : WizardPage
    {
        /// <summary>
        /// Default name thread
        /// </summary>
        protected abstract partial class LoadDefaultNameThread : WorkerThread<LoadDefaultNameThread.ProgressData, LoadDefaultNameThread.ResultData>
        {
            /// <summary> The thread reports no progress, only its result. </summary>
            public struct ProgressData { }

            /// <summary>
            /// Carries the chosen display name back to the page. Name is the last candidate tried,
            /// so it is set even when validation failed for a reason other than a duplicate.
            /// </summary>
            public struct ResultData
            {
                public string Name;

                public ResultData(string name)
                {
                    Name = name;
                }
            }

            /// <summary>
            /// Validate the display name
            /// </summary>
            /// <param name="connection">A connection to the database cluster</param>
            /// <param name="name">The display name</param>
            protected abstract void ValidateDisplayName(Connection connection, string name);

            /// <summary>
            /// Name
            /// </summary>
            protected override string Name
            {
                get { return "Load default name thread"; }
            }

            /// <summary>
            /// Run
            /// </summary>
            /// <param name="arguments">Arguments</param>
            protected override void Run(object[] arguments)
            {
                // Arguments are positional: [0] the connection, [1] the base name, [2] a format
                // string taking the base name as {0} and the index as {1}.
                Connection connection = (Connection)arguments[0];
                string baseName = (string)arguments[1];
                string formatString = (string)arguments[2];

                Log.Verbose("Load default name: {0} {1}", baseName, formatString);

                int nextIndex = 0;
                bool nameIsValid = true;

                // Get next valid display name
                string defaultName = baseName;
                // Tries the base name first, then numbered variants until one is not reported as
                // existing. With base "Audit" and format "{0} {1}", the candidates are "Audit",
                // "Audit 1", "Audit 2" and so on.
                do
                {
                    // Reset on each pass. Only a duplicate clears it, so any other outcome ends
                    // the loop.
                    nameIsValid = true;

                    try
                    {
                        ValidateDisplayName(connection, defaultName);
                    }
                    catch (AlreadyExistsException e)
                    {
                        nameIsValid = false;
                        nextIndex++;
                        // The index is formatted as a string in the current culture before it is
                        // inserted at {1}.
                        defaultName = string.Format(CultureInfo.CurrentCulture, formatString, baseName, nextIndex.ToString(CultureInfo.CurrentCulture));
                        Log.Verbose("Display name {0} already exists, error={1}", defaultName, e);
                    }
                    catch (ZalmevikException e)
                    {
                        // A failure other than a duplicate is only logged. The loop then stops and
                        // keeps the current candidate as the default.
                        Log.Error("Failed to validate the display name, error={0}", e);
                    }
                }
                while (!nameIsValid);

                // Set only after the loop exits, so the completed handler sees the first accepted
                // candidate.
                Result = new ResultData(defaultName);
            }
        }

        /// <summary>
        /// Connection to the database cluster
        /// </summary>
        protected Connection m_connection;

        /// <summary>
        /// Constructor.
        /// </summary>
        private DatabaseGeneralPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection">A connection to the database cluster</param>
        protected DatabaseGeneralPage(Connection connection)
        {
            // Stored before InitializeComponent so the connection is available to any handler the
            // designer wires up.
            m_connection = connection;
            InitializeComponent();
        }

        /// <summary>
        /// True if the dialog is valid
        /// </summary>
        public override bool IsValid
        {
            // A name made only of whitespace counts as empty, because DisplayName is trimmed.
            get { return DisplayName.Length > 0; }
        }

        /// <summary>
        /// The database display name
        /// </summary>
        public string DisplayName
        {
            get { return m_name.Text.Trim(); }
        }

        /// <summary>
        /// Start loading the default name
        /// </summary>
        /// <returns>True if loading has started</returns>
        protected virtual bool StartLoad()
        {
            // The base page never loads a default. A derived page returns true only after it has
            // started its own load, and that load must end in LoadDefaultNameCompleted.
            return false;
        }

        /// <summary>
        /// Validate the display name
        /// </summary>
        protected virtual void ValidateDisplayName()
        {
        }

        /// <summary>
        /// Page load event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void DatabaseGeneralPage_Load(object sender, EventArgs e)
        {
            if (StartLoad())
            {
                // The name box stays locked while the background lookup runs, so the user cannot
                // type text that the result would then overwrite.
                m_name.Enabled = false;
                Cursor = Cursors.WaitCursor;
            }
        }

        /// <summary>
        /// Load default name thread completed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Completed event args</param>
        protected void LoadDefaultNameCompleted(object sender, WorkerThread<LoadDefaultNameThread.ProgressData, LoadDefaultNameThread.ResultData>.CompletedEventArgs e)
        {
            // The text box is filled and re-enabled before any error dialog opens, so the page
            // stays usable after a failed lookup.
            m_name.Text = e.Result.Name;
            m_name.Enabled = true;
            Cursor = Cursors.Default;

            if (e.Error != null)
            {
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        /// <summary>
        /// Compute the current state when the name changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_name_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Next event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">Arguments</param>
        private void DatabaseGeneralPage_Next(object sender, Wizard.WizardEventArgs args)
        {
            try
            {
                using (CursorSwitch cs = new CursorSwitch(this, Cursors.WaitCursor))
                {
                    // The wait cursor is restored when the using block exits, including when
                    // validation throws.
                    ValidateDisplayName();
                }
            }
            catch (ZalmevikException e)
            {
                MessageBox.ShowWarning(e.Message);
                // Cancelling keeps the wizard on this page after a validation failure.
                args.Cancel = true;
            }
        }
    }
}
