/*
 * Extends the wizard page with a progress bar and a status label in the main panel. The page is
 * driven either directly through the Progress properties or by ProgressHandler, which may be
 * called from another thread. ProgressEventArgs carries an optional increment flag, range, value
 * and status, and ProgressHandler applies each part that is present. Completed is raised whenever
 * an increment leaves the bar at or past its maximum. The page always reports itself as not valid.
 */
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
    public class WizardProgressPage : WizardPage
    {
        protected System.Windows.Forms.ProgressBar m_progressBar;
        protected System.Windows.Forms.Label m_progressLabel;
        public WizardProgressPage()
        {
            // Runs after the base constructor, so it can add the progress controls to the
            // inherited main panel and reapply this type's resources to the inherited controls.
            InitializeComponent();
        }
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

        public event System.EventHandler Completed;

        # region Custom interface methods

        // Status property
        public string Status
        {
            get
            {
                return m_progressLabel.Text;
            }
            set
            {
                m_progressLabel.Text = value;
            }
        }

        // Progress Bar properties
        public int ProgressMaximum
        {
            get
            {
                return m_progressBar.Maximum;
            }
            set
            {
                m_progressBar.Maximum = value;
            }
        }
        public int ProgressMinimum
        {
            get
            {
                return m_progressBar.Minimum;
            }
            set
            {
                m_progressBar.Minimum = value;
            }
        }
        public int ProgressValue
        {
            get
            {
                return m_progressBar.Value;
            }
            set
            {
                m_progressBar.Value = value;
            }
        }
        /// <summary>
        /// Uses the same label as Status, so both properties read and write the same text.
        /// </summary>
        public string ProgressStatus
        {
            get
            {
                return m_progressLabel.Text;
            }
            set
            {
                m_progressLabel.Text = value;
            }
        }

        // Progress is continuously incremental.
        //
        public void ProgressIncrement(int value)
        {
            // Increment clamps the bar to its range. Example: with Maximum 10 and Value 9,
            // Increment(3) leaves Value at 10 and raises Completed; every later increment raises
            // it again, because Value stays at Maximum.
            m_progressBar.Increment(value);
            if ((m_progressBar.Value >= m_progressBar.Maximum) &&
                (Completed != null))
            {
                Completed(this, EventArgs.Empty);
            }
        }
        public void ProgressIncrement()
        {
            ProgressIncrement(1);
        }

        #endregion
        public override bool IsValid
        {
            get
            {
                return false;
            }

        }
        /// <summary>
        /// Applies one update in a fixed order: increment, range, value, status. An args object
        /// that carries both a range and a value therefore first resets the bar to the new minimum
        /// and then sets the value.
        /// </summary>
        public void ProgressHandler(object sender, ProgressEventArgs args)
        {
            // This might be a separate thread, check invoke required
            if (this.InvokeRequired)
            {
                // Calls itself again on the control's thread and returns. Invoke waits for that
                // call, so the update is done by the time this method returns.
                this.Invoke(new ProgressEventHandler(ProgressHandler),
                    new object[] { sender, args });
                return;
            }

            if (args.IsIncrement)
            {
                ProgressIncrement();
            }

            // A range is applied only when either bound is positive, so (0, 0) means no range
            // change. Example: ProgressEventArgs(0, 100) sets Maximum to 100, Minimum to 0 and
            // Value to 0; its Value is still -1, so the next step is skipped.
            if ((args.Maximum > 0) || (args.Minimum > 0))
            {
                ProgressMaximum = args.Maximum;
                ProgressMinimum = args.Minimum;
                m_progressBar.Value = m_progressBar.Minimum;
            }

            // A negative value, including the -1 default, means that no explicit position was
            // given.
            if (args.Value >= 0)
            {
                ProgressValue = args.Value;
            }

            if (args.Status != null)
            {
                Status = args.Status;
            }
        }
    }

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);

    public class ProgressEventArgs : EventArgs
    {
        // Value is set between minimum and maximum
        public int Value = -1;
        public int Maximum;
        public int Minimum;

        // Progress is incremental
        public bool IsIncrement;

        // status message
        public string Status;

        // static incremental event instance

        static ProgressEventArgs m_gIncrement;

        //-- Constructors
        public ProgressEventArgs()
        {
            // Only this constructor sets IsIncrement to true by default. The others leave it false
            // unless they are passed a flag, and they keep Value at -1 and the range at zero, so
            // ProgressHandler changes only what they carry.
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

        /// <summary>
        /// Creates one shared increment instance, with no status, on first use; every caller then
        /// gets that same object.
        /// </summary>
        public static ProgressEventArgs Increment
        {
            get
            {
                if (m_gIncrement == null)
                {
                    m_gIncrement = new ProgressEventArgs();
                }
                return m_gIncrement;
            }
        }
    }
}
