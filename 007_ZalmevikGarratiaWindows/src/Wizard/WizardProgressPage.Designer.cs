using System;

namespace Zalmevik.Garratia.Windows.Wizard
{
    public class WizardProgressPage : WizardPage
    {
        protected System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.Label m_progressLabel;


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardProgressPage));
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_progressLabel = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            resources.ApplyResources(this.panel3, "panel3");
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_progressLabel);
            this.m_mainPanel.Controls.Add(this.m_progressBar);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            this.m_helpProvider.SetShowHelp(this.m_progressBar, ((bool)(resources.GetObject("m_progressBar.ShowHelp"))));
            // 
            // m_progressLabel
            // 
            resources.ApplyResources(this.m_progressLabel, "m_progressLabel");
            this.m_progressLabel.AutoEllipsis = true;
            this.m_progressLabel.Name = "m_progressLabel";
            this.m_helpProvider.SetShowHelp(this.m_progressLabel, ((bool)(resources.GetObject("m_progressLabel.ShowHelp"))));
            // 
            // WizardProgressPage
            // 
            resources.ApplyResources(this, "$this");
            this.m_helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "WizardProgressPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion


        #region Extends base class functionality by adding WizardProgressPage members
        /// <summary>
        /// Construct and Populate a wiz page that show progress of some operation
        /// </summary>
        public WizardProgressPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Emitted when I reach 100% progress.
        /// </summary>
        public event EventHandler Completed;

        public string Status
        {
            get { return m_progressLabel.Text; }
            set { m_progressLabel.Text = value; }
        }

        public int ProgressMaximum
        {
            get { return m_progressBar.Maximum; }
            set { m_progressBar.Maximum = value; }
        }

        public int ProgressMinimum
        {
            get { return m_progressBar.Minimum; }
            set { m_progressBar.Minimum = value; }
        }

        public int ProgressValue
        {
            get { return m_progressBar.Value; }
            set { m_progressBar.Value = value; }
        }

        public string ProgressStatus
        {
            get { return m_progressLabel.Text; }
            set { m_progressLabel.Text = value; }
        }

        /// <summary>
        /// Increment the progress bar by a value.
        /// </summary>
        /// <param name="value">How much to increment the progress bar.</param>
        public void ProgressIncrement(int value)
        {
            m_progressBar.Increment(value);
            if (m_progressBar.Value >= m_progressBar.Maximum)
            {
                // Because we've completed, also fire off event.
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// An overloaded version of ProgressIncrement that has a default incrementing progress bar by one.
        /// </summary>
        public void ProgressIncrement()
        {
            //A default increment value will be one
            ProgressIncrement(1);
        }

        /// <summary>Determine whether this page is ready to continue to the next wizard page.</summary>
        override public bool IsValid
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Handler for progress events.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="args">ProgressEventArgs that contains the appropriate minimums and maximums, whether to increment, and message to update.</param>
        public void ProgressHandler(object sender, ProgressEventArgs args)
        {
            //Potentially a new thread
            if (InvokeRequired)
            {
                Invoke(new ProgressEventHandler(this.ProgressHandler), new object[] {sender, args});
                return;
            }

            if (args.IsIncrement)
                ProgressIncrement();
            if (args.Maximum > 0 || args.Minimum > 0)
            {
                ProgressMaximum = args.Maximum;
                ProgressMinimum = args.Minimum;
                m_progressBar.Value = m_progressBar.Minimum;
            }
            if (args.Value >= 0)
                ProgressValue = args.Value;
            if (args.Status != null)
                Status = args.Status;
        }
        #endregion
    }

    /// <summary>
    /// EventHandler for progress events.
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);

    /// <summary>
    /// EventArg for progress events.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int Maximum, Minimum;
        public bool IsIncrement;
        public string Status;
        public int Value = -1;

        static private ProgressEventArgs m_gIncrement;

        public ProgressEventArgs()
        {
            IsIncrement = true;
        }

        public ProgressEventArgs(string status)
        {
            Status = status;
        }

        public ProgressEventArgs(int progress)
        {
            Value = progress;
        }

        public ProgressEventArgs(string status, int progress)
        {
            Status = status;
            Value = progress;
        }

        public ProgressEventArgs(string status, bool isIncrement)
        {
            IsIncrement = isIncrement;
            Status = status;
        }

        public ProgressEventArgs(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }


        public static ProgressEventArgs Increment
        {
            get
            {
                if (m_gIncrement == null)
                    m_gIncrement = new ProgressEventArgs();

                return m_gIncrement;
            }
        }
    }
}
