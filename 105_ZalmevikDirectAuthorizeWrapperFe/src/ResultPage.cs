using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties;
using static Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase.Wizard;
using Zalmevik.DirectAuthorize.Wrapper.Feature.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// Final wizard page. It reports the commit outcome in m_desc and m_details. Sections are
    /// appended in the order successes, failures, errors, warnings.
    /// </summary>
    internal class ResultPage : WizardBase.WizardPage
    {
        private WindowsFeatureManagerModel m_model;
        private UILock m_lock = new UILock();

        // Windows Feature Install reports an error code 461762 for auto restart feature. http://technet.microsoft.com/en-us/library/ee391375.aspx
        private const int ERROR_CODE_IGNORE_ERROR = 461762;

        /// <summary>
        /// Construcor
        /// </summary>
        public ResultPage(WindowsFeatureManagerModel model)
        {
            InitializeComponent();
            m_model = model;
        }

        /// <summary>
        /// Gets the Wizard instance
        /// </summary>
        public WindowsFeatureWizard Wizard
        {
            get { return (WindowsFeatureWizard)base.Wizard; }
        }

        /// <summary>
        /// Updates the title of the wizard
        /// </summary>
        public void UpdateOnWizardType()
        {
            // Any action other than Add gets the remove title.
            this.Title = (m_model.Action == ActionType.Add) ? Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageTitleAdd : Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageTitleRemove;
        }


        /// <summary>
        /// Method that's invoked when "commit" errors out
        /// </summary>
        private void ShowCommitError()
        {
            // Replaces the whole details text rather than appending, so no partial result output
            // is mixed with the commit error.
            m_desc.Text = Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageErrorCommit;

            List<string> error = new List<string>();
            error.Add(String.Format("Failed to commit the features."));
            error.Add(m_model.CommitError.Message);
            m_details.Lines = error.ToArray();
        }


        /// <summary>
        /// Method that's invoked when "commit" completes successfully
        /// </summary>
        private void ShowCommitResults()
        {
            ICommitResult result = m_model.CommitResult;
        
            // This is only a first guess. WriteCommittedFeatures may overwrite it for a partial
            // commit or when nothing succeeded, so it must be set before that call.
            m_desc.Text = (m_model.Action == ActionType.Add && result.IsSuccess) ? Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageSucceedAdd : (m_model.Action == ActionType.Add && !result.IsSuccess) ? Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageFailAdd : (m_model.Action == ActionType.Remove && result.IsSuccess) ? Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageSucceedRemove : Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageFailRemove;

            // The order of these calls is the order of the sections in m_details.
            WriteCommittedFeatures(result);
            WriteFailedFeatures(result);
            WriteErrors(result);
            WriteWarnings(result);

            // Scroll back to top
            m_details.SelectionStart = 0;
            // After appending, the caret sits at the end. This brings the view back to the first
            // section.
            m_details.ScrollToCaret();
        }

        //Some commit features may have failed with a specific known error that can be ignored
        //If this is the case, they should be added to the successful feature list
        private bool WriteCommittedFeatures(ICommitResult result)
        {
            // Returns true only when a success section was written.
            bool rbvalue = false;
            bool ignoreErrors = false;

            List<ICommitFeatureResult> successfulCommitResults =
                new List<ICommitFeatureResult>();
            List<ICommitFeatureResult> failedCommitResults =
                new List<ICommitFeatureResult>();

            //put the successful features into their own list
            //put the failed features into their own list
            foreach (ICommitFeatureResult feature in result.FeatureResults)
            {
                if (feature.IsSuccess)
                    successfulCommitResults.Add(feature);
                else
                    failedCommitResults.Add(feature);
            }

            //now get the features that can ignore this error
            List<ICommitFeatureResult> errorsIgnored = this.GetFeaturesIgnoreErrors(result);

            //if the list of failed results is greater than zero AND
            //if there is at least one restartable feature AND
            //The errors can be ignored
            if (failedCommitResults.Count > 0 && errorsIgnored.Count > 0)
            {
                // Failures are moved to the success list only when every failed feature is
                // ignorable. With 3 failed and 2 ignorable, nothing moves and all 3 stay failures.
                ignoreErrors = failedCommitResults.All(i => errorsIgnored.Contains(i));
            }

            //if all the feature failures were because of restarts
            //we can ignore the failures and we must write them
            //to the successfulCommit Results
            if (ignoreErrors)
                successfulCommitResults.AddRange(errorsIgnored);

            // When nothing succeeded, the description falls back to the fail text, even if the
            // overall result reported success.
            if (successfulCommitResults.Count > 0)
            {
                rbvalue = true;
                if (m_model.IsPartialCommit)
                {
                    m_desc.Text = (m_model.Action == ActionType.Add) ? Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageSomeFeatureFailAdd : Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageSomeFeatureFailRemove;
                }
                m_details.AppendText((m_model.Action == ActionType.Add) ?
                    String.Format("{0}{1}{1}", Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageDetailsSuccessAdd, System.Environment.NewLine) :
                    String.Format("{0}{1}{1}", Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageDetailsSuccessRemove, System.Environment.NewLine));

                // The try/finally turns bullets off again so that text appended later is never
                // bulleted, even if building the tree throws.
                try
                {
                    m_details.BulletIndent = 15;
                    m_details.SelectionBullet = true;
                    Log.Information("Committed features:");

                    TreeNode summaryRootNode = new TreeNode();
                    // The cache ignores case, so names that differ only in case share one summary
                    // node.
                    Dictionary<string, TreeNode> summaryNodeCache =
                        new Dictionary<string, System.Windows.Forms.TreeNode>(StringComparer.OrdinalIgnoreCase);

                    foreach (ICommitFeatureResult cf in successfulCommitResults)
                    {
                        Log.Information(" - {0}", cf.DisplayName);
                        m_model.BuildSummaryTree(summaryRootNode, summaryNodeCache, cf.Name, cf.DisplayName);
                    }

                    // FillTextTreeSummary changes SelectionIndent per level. The caller's indent
                    // is restored so later sections are not indented.
                    int selectionIndent = m_details.SelectionIndent;
                    // A start of -15 makes top-level entries indent 0, children 15 and
                    // grandchildren 30, because each level adds 15 before writing.
                    FillTextTreeSummary(summaryRootNode, m_details, -15);
                    m_details.SelectionIndent = selectionIndent;
                }
                finally
                {
                    m_details.SelectionBullet = false;
                }

                m_details.AppendText(System.Environment.NewLine);
            }
            else
            {
                m_desc.Text = (m_model.Action == ActionType.Add) ? Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageFailAdd: Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageFailRemove;
            }
            return rbvalue;
        }

        /// <summary>
        /// Some commit features may have failed with a specific known error that can be ignored
        /// If this is the case, they should be added to the successful feature list
        /// </summary>
        /// <param name="result">Object with the l;ist of failed features in it</param>
        /// <returns>List of features whose errors can be ignored</returns>
        private List<ICommitFeatureResult> GetFeaturesIgnoreErrors(ICommitResult result)
        {
            // A feature is ignorable only when all of these hold: the OS version is 6.1, the
            // commit exit codes include RebootRequired, the feature failed and needs a restart, it
            // has at least one error message, and every error message carries
            // ERROR_CODE_IGNORE_ERROR. A failed feature with no error messages is never ignorable.
            List<ICommitFeatureResult> errorsIgnored =
                new List<ICommitFeatureResult>();

            //ip exit code for a commit is REBOOT_REQUIRED (1001)
            //if we are not on a Windows7 or Windows2008 R2, the PerformCommitAndReboot function will not have been called
            //make sure we are on a Windows7/Windows2008 R2 machine
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1 && result.ExitCodes.Contains(CommitResultExitCode.FailedRestartRequired))
            {
                //only go through the failures
                foreach (ICommitFeatureResult cf in result.FeatureResults)
                {
                    if (!cf.IsSuccess && cf.IsRestartNeeded)
                    {
                        bool allErrorsIgnored = false;

                        //query for any feature that has an error message
                        IEnumerable<ICommitFeatureMessage> errMsgs =
                            cf.Messages.Where(i => i.MessageType == CommitFeatureMessageType.Error);

                        //if there are any, check if ALL error codes are ignorable
                        if (errMsgs.Count() > 0)
                        {
                            // A single error message with any other code keeps the feature as a
                            // real failure.
                            allErrorsIgnored =
                                errMsgs.All(i => i.ErrorCode == ERROR_CODE_IGNORE_ERROR);

                            if (allErrorsIgnored)
                            {
                                errorsIgnored.Add(cf);
                            }
                        }
                    }
                }
            }

            return errorsIgnored;
        }



        /// <summary>
        /// Method to write the features that could not be committed
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool WriteFailedFeatures(ICommitResult result)
        {
            // Returns true only when a failure section was written.
            bool rbvalue = false;

            //we might need to ignore "feature failures" that have specific error codes
            //each feature may have its own messages. Some specific features messages
            //have specific error codes that "require a reboot" that we can safel
            //ignore
            //for example, the Remote Access feature may fail with errror 461762;
            //this is a message to say that a failure for automatic restarts failed
            //we shouldn't show this error, since we already suppress automatic
            //restarts
            bool ignoreErrors = false;

            List<ICommitFeatureResult> failedCommit =
                new List<ICommitFeatureResult>();

            //first get all the failed features
            foreach (ICommitFeatureResult cf in result.FeatureResults)
            {
                if (!cf.IsSuccess)
                    failedCommit.Add(cf);
            }

            //now get the features that can ignore this error
            List<ICommitFeatureResult> errorsIgnored = this.GetFeaturesIgnoreErrors(result);

            //if the list of failed results is greater than zero AND
            //if there is at least one restartable feature AND
            //The errors can be ignored
            if (failedCommit.Count > 0 && errorsIgnored.Count > 0)
            {
                // This must match the rule in WriteCommittedFeatures. Otherwise a feature could be
                // listed both as committed and as failed.
                ignoreErrors = failedCommit.All(i => errorsIgnored.Contains(i));
            }

            // When all failures are ignorable, they were already listed as successes, so no
            // failure section is written.
            if (!ignoreErrors && failedCommit.Count > 0)
            {
                rbvalue = true;
                m_details.AppendText(m_model.Action == ActionType.Add ?
                    String.Format("{0}{1}{1}", Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageDetailsFailAdd, System.Environment.NewLine) :
                    String.Format("{0}{1}{1}", Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties.Resources.ResultPageDetailsFailRemove, System.Environment.NewLine));

                try
                {
                    // Failed entries use a wider bullet indent (30) than the committed summary
                    // (15).
                    m_details.BulletIndent = 30;
                    m_details.SelectionBullet = true;
                    Log.Information("Failed features:");
                    foreach (ICommitFeatureResult cf in failedCommit)
                    {
                        Log.Information(" - {0}", cf.DisplayName);
                        m_details.AppendText(String.Format("{0}{1}", cf.DisplayName, System.Environment.NewLine));
                    }
                }
                finally
                {
                    m_details.SelectionBullet = false;
                }
                m_details.AppendText(System.Environment.NewLine);
            }
            return rbvalue;
        }

        /// <summary>
        /// Method to write "errors" items
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool WriteErrors(ICommitResult result)
        {
            bool rbvalue = false;

            //some WindowsFeatures can produce errors
            //get any commit errors and store them in a list
            bool ignoreErrors = false;
            List<ICommitFeatureResult> failedCommit =
                new List<ICommitFeatureResult>();
            List<ICommitFeatureResult> errorsIgnored =
                new List<ICommitFeatureResult>();

            foreach (ICommitFeatureResult cf in result.FeatureResults)
            {
                if (!cf.IsSuccess)
                    failedCommit.Add(cf);
            }

            errorsIgnored = this.GetFeaturesIgnoreErrors(result);

            if (failedCommit.Count > 0 && errorsIgnored.Count > 0)
            {
                // Same all-or-nothing rule as the other two sections.
                ignoreErrors = failedCommit.All(i => errorsIgnored.Contains(i));
            }

            // When the failures are ignored, the entire Errors section is suppressed, including
            // errors not tied to a feature.
            if (!ignoreErrors && result.Errors.Count > 0)
            {
                rbvalue = true;
                m_details.AppendText(String.Format("Errors:{0}{0}", System.Environment.NewLine));

                // The base font is read once. Each bold line derives from it, not from the bold
                // selection font.
                Font font = m_details.Font;

                Log.Information("Error during commit:");
                foreach (CommitError err in result.Errors)
                {
                    // Logged before the null check, so an error without messages still appears in
                    // the log but not on the page.
                    Log.Information("- {0}", err.Messages);
                    if (err.Messages == null)
                        continue;

                    // Each message line is written indented on its own line and bolded one at a
                    // time.
                    StringReader reader = new StringReader(err.Messages);
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        // Add text
                        int start = m_details.TextLength;
                        m_details.AppendText(String.Format("    {0}{1}", line, System.Environment.NewLine));
                        // The range includes the trailing newline, so the bold selection covers
                        // the whole appended line.
                        int end = m_details.TextLength;

                        // Change to bold
                        m_details.Select(start, end - start);
                        m_details.SelectionFont = new Font(font, FontStyle.Bold);
                        // Next line
                        line = reader.ReadLine();
                    }
                    m_details.AppendText(System.Environment.NewLine);
                }
            }

            return rbvalue;
        }


        /// <summary>
        /// Method to write "warnings" items
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool WriteWarnings(ICommitResult result)
        {
            bool rbvalue = false;

            // Warnings are always shown. The restart-error rule does not apply here.
            if (result.Warnings.Count > 0)
            {
                rbvalue = true;
                m_details.AppendText(String.Format("Warnings:{0}{0}", System.Environment.NewLine));

                Log.Information("Warning during commit");
                foreach (CommitWarning warn in result.Warnings)
                {
                    Log.Information("- {0}", warn.Messages);
                    // A warning without messages is logged but writes nothing, not even a blank
                    // line.
                    if (warn.Messages == null)
                        continue;

                    StringReader reader = new StringReader(warn.Messages);

                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        m_details.AppendText(String.Format("    {0}{1}", line, System.Environment.NewLine));
                        // Next line
                        line = reader.ReadLine();
                    }
                    m_details.AppendText(System.Environment.NewLine);
                }
            }

            return rbvalue;
        }

        /// <summary>
        /// Recursive function that writes a flat tree of entries
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="rtb"></param>
        /// <param name="selectionIndent"></param>
        private void FillTextTreeSummary(TreeNode tn, RichTextBox rtb, int selectionIndent)
        {
            // Children get 15 more than their parent. Every node is written on its own line at its
            // depth's indent.
            selectionIndent += 15;
            foreach (TreeNode childNode in tn.Nodes)
            {
                rtb.SelectionIndent = selectionIndent;
                // Writes to m_details while the indent is set on rtb. This only lines up because
                // the caller passes m_details as rtb.
                m_details.AppendText(String.Format("{0}{1}", childNode.Text, System.Environment.NewLine));
                FillTextTreeSummary(childNode, rtb, selectionIndent);
            }
        }
        
        protected internal override void OnPageActive(object sender, WizardEventArgs e)
        {
            // Page setup and output run while m_lock is held.
            using (m_lock.Acquire())
            {
                // Cancel is disabled and there is no previous page, because the commit has already
                // run by the time this page is shown.
                Wizard.DisableCancel = true;
                PreviousPage = null;

                // A commit error takes precedence. CommitResult is read only when CommitError is
                // null.
                if (m_model.CommitError == null)
                {
                    ShowCommitResults();
                }
                else
                {
                    ShowCommitError();
                }

                // StateChangedHandler runs after the details are written and before the base page
                // activation.
                StateChangedHandler(sender, e);
                base.OnPageActive(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.m_desc = new Label();
            this.label1 = new Label();
            this.m_details = new RichTextBox();
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_mainPanel.SuspendLayout();
            this.panel3.SuspendLayout();
            this.m_headerPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.tableLayoutPanel1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);

            // 
            // m_headerTitle
            // 
            this.m_headerTitle.Size = new System.Drawing.Size(63, 20);
            this.m_headerTitle.Text = "Results";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom| AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.m_desc, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_details, 0, 4);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 3F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(542, 285);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_desc
            // 
            this.m_desc.AutoSize = true;
            this.m_desc.Location = new System.Drawing.Point(3, 0);
            this.m_desc.Name = "m_desc";
            this.m_desc.Size = new System.Drawing.Size(116, 13);
            this.m_desc.TabIndex = 0;
            this.m_desc.Text = "Installation succeeded.";

            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Details:";

            // 
            // m_details
            // 
            this.m_details.Dock = DockStyle.Fill;
            this.m_details.Location = new System.Drawing.Point(3, 52);
            this.m_details.Name = "m_details";
            this.m_details.ReadOnly = true;
            this.m_details.Size = new System.Drawing.Size(536, 230);
            this.m_details.TabIndex = 2;
            this.m_details.Text = "";

            // 
            // ResultPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "ResultPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Results";
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_mainPanel.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label m_desc;
        private Label label1;
        private RichTextBox m_details;
    }
}
