namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    using System;
    using System.Windows.Forms;
    using Zalmevik.Garratia.Windows.Wizard;
    using Zalmevik.DirectAudit.Common.Logic.Api.DB;

    public class SchedulingPage : WizardPage
    {
        #region Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_scheduleUnit;
        private System.Windows.Forms.ComboBox m_schedule;
        private System.Windows.Forms.CheckBox m_setSchedule;
        private System.Windows.Forms.Label m_lblFrequency;
        private System.Windows.Forms.ComboBox m_frequencyUnit;
        private System.Windows.Forms.ComboBox m_frequency;

        #endregion

        #region Construction

        public SchedulingPage()
        {
            Load += new EventHandler(SchedulingPage_Load);
            InitializeComponent();
            this.m_setSchedule.Click += new System.EventHandler(this.m_setSchedule_Click);
        }

        #endregion

        #region Event Handlers
        private void m_setSchedule_Click(object sender, EventArgs e)
        {
            this.m_schedule.Enabled = this.m_setSchedule.Checked;
            this.m_scheduleUnit.Enabled = this.m_setSchedule.Checked;
        }

        private void SchedulingPage_Load(object sender, EventArgs e)
        {
            // Data collection frequency
            m_frequency.Items.Clear();
            for (int hour = 1; hour <= 24; hour++)
            {
                m_frequency.Items.Add(hour);
            }

            m_frequencyUnit.Items.Clear();
            m_frequencyUnit.Items.Add(ReportingSyncIntervalUnitType.Hours);
            m_frequencyUnit.Items.Add(ReportingSyncIntervalUnitType.Minutes);

            // Data collection scheduling
            m_schedule.Items.Clear();
            for (int hour = 1; hour <= 12; hour++)
            {
                m_schedule.Items.Add(hour);
            }

            m_scheduleUnit.Items.Clear();
            m_scheduleUnit.Items.Add(ReportingSyncScheduleUnitType.am);
            m_scheduleUnit.Items.Add(ReportingSyncScheduleUnitType.pm);

            // Settings
            this.m_setSchedule.Checked = false;
            this.m_schedule.Enabled = false;
            this.m_scheduleUnit.Enabled = false;

            m_frequency.SelectedIndex = 23;
            m_frequencyUnit.SelectedIndex = 0;

            m_schedule.SelectedIndex = 9;
            m_scheduleUnit.SelectedIndex = 1;
        }
        #endregion
        #region Implementation

        public void GetSyncFrequency(out int interval, out ReportingSyncIntervalUnitType unit)
        {
            // The index of combo box starts from 0, while the value of frequency starts from 1.
            interval = (m_frequency.SelectedIndex == -1) ?
                Convert.ToInt32(m_frequency.Text) : (m_frequency.SelectedIndex + 1);
            unit = (ReportingSyncIntervalUnitType)m_frequencyUnit.SelectedIndex;
        }

        public int SyncStartSchedule
        {
            get
            {
                if (!m_setSchedule.Checked)
                {
                    return -1;
                }

                int hour = m_schedule.SelectedIndex + 1;
                int unitType = m_scheduleUnit.SelectedIndex;
                if (unitType == 0)
                {
                    // Specify hour and pick AM/PM
                    return (hour == 12) ? 0 : hour;
                }
                else
                {
                    // Specify hour and pick AM/PM
                    return (hour == 12) ? 12 : hour + 12;
                }
            }
        }

        private void m_frequencyUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The hour values in Combo box list is 1,2,...,24.
            // The index of combo box starts from 0.
            // As soon as the Unit has been changed, remove/add the items to combo list.
            for (int i = 25; i <= 30; i++)
            {
                if (m_frequencyUnit.SelectedIndex == 0)
                {
                    // We have Hours 1..24 in the list.
                    m_frequency.Items.Remove(i);
                }
                else
                {
                    if (!m_frequency.Items.Contains(i))
                    {
                        m_frequency.Items.Add(i);
                    }
                }
            }

            if (m_frequencyUnit.SelectedIndex == 0)
            {
                // If the unit is Hours, the Editing is disabled. The input value should be 1, 2,...,24 from combo list.
                m_frequency.DropDownStyle = ComboBoxStyle.DropDownList;

                // Make sure one of valid values is selected.
                if (string.IsNullOrEmpty(m_frequency.Text) ||
                    Convert.ToInt32(m_frequency.Text) > 24)
                {
                    m_frequency.SelectedIndex = 23;
                }
            }
            else
            {
                // When the unit is minute, we allow user to input the number in text box.
                m_frequency.DropDownStyle = ComboBoxStyle.DropDown;
            }
        }

        private void m_frequency_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(m_frequency.Text) && !IsSyncFrequencyValid(m_frequency.Text))
            {
                m_frequency.Text = string.Empty;
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.ERROR_INVALID_SYNC_FREQUENCY);
            }

            StateChangedHandler(sender, e);
        }

        public override bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(m_frequency.Text) && IsSyncFrequencyValid(m_frequency.Text);
            }
        }

        private static bool IsSyncFrequencyValid(string frequency)
        {
            try
            {
                int value = Convert.ToInt32(frequency);
                return value > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.m_frequency = new System.Windows.Forms.ComboBox();
            this.m_frequencyUnit = new System.Windows.Forms.ComboBox();
            this.m_lblFrequency = new System.Windows.Forms.Label();
            this.m_setSchedule = new System.Windows.Forms.CheckBox();
            this.m_schedule = new System.Windows.Forms.ComboBox();
            this.m_scheduleUnit = new System.Windows.Forms.ComboBox();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = Properties.Resources.REPORTING_DATA_COLLECTION_FREQUENCY;
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_scheduleUnit);
            this.m_mainPanel.Controls.Add(this.m_schedule);
            this.m_mainPanel.Controls.Add(this.m_setSchedule);
            this.m_mainPanel.Controls.Add(this.m_lblFrequency);
            this.m_mainPanel.Controls.Add(this.m_frequencyUnit);
            this.m_mainPanel.Controls.Add(this.m_frequency);
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            this.m_mainPanel.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(240, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = Properties.Resources.REPORTING_SCHEDULING_TITLE;
            // 
            // m_frequency
            // 
            this.m_frequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.m_frequency.FormattingEnabled = true;
            this.m_frequency.Location = new System.Drawing.Point(171, 35);
            this.m_frequency.Name = "m_frequency";
            this.m_frequency.Size = new System.Drawing.Size(58, 21);
            this.m_frequency.TabIndex = 5;
            this.m_frequency.TextChanged += new System.EventHandler(this.m_frequency_TextChanged);
            // 
            // m_frequencyUnit
            // 
            this.m_frequencyUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_frequencyUnit.FormattingEnabled = true;
            this.m_frequencyUnit.Location = new System.Drawing.Point(235, 35);
            this.m_frequencyUnit.Name = "m_frequencyUnit";
            this.m_frequencyUnit.Size = new System.Drawing.Size(84, 21);
            this.m_frequencyUnit.TabIndex = 6;
            this.m_frequencyUnit.SelectedIndexChanged += new System.EventHandler(this.m_frequencyUnit_SelectedIndexChanged);
            // 
            // m_lblFrequency
            // 
            this.m_lblFrequency.AutoSize = true;
            this.m_lblFrequency.Location = new System.Drawing.Point(3, 35);
            this.m_lblFrequency.Name = "m_lblFrequency";
            this.m_lblFrequency.Size = new System.Drawing.Size(95, 13);
            this.m_lblFrequency.TabIndex = 7;
            this.m_lblFrequency.Text = Properties.Resources.REPORTING_SCHEDULING_DATA_COLLECTION_FREQUENCY;
            // 
            // m_setSchedule
            // 
            this.m_setSchedule.AutoSize = true;
            this.m_setSchedule.Location = new System.Drawing.Point(6, 64);
            this.m_setSchedule.Name = "m_setSchedule";
            this.m_setSchedule.Size = new System.Drawing.Size(140, 17);
            this.m_setSchedule.TabIndex = 8;
            this.m_setSchedule.Text = Properties.Resources.REPORTING_SCHEDULING_DATA_COLLECTION_SCHEDULE;
            this.m_setSchedule.UseVisualStyleBackColor = true;
            // 
            // m_schedule
            // 
            this.m_schedule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_schedule.FormattingEnabled = true;
            this.m_schedule.Location = new System.Drawing.Point(171, 62);
            this.m_schedule.Name = "m_schedule";
            this.m_schedule.Size = new System.Drawing.Size(58, 21);
            this.m_schedule.TabIndex = 9;
            // 
            // m_scheduleUnit
            // 
            this.m_scheduleUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_scheduleUnit.FormattingEnabled = true;
            this.m_scheduleUnit.Location = new System.Drawing.Point(235, 62);
            this.m_scheduleUnit.Name = "m_scheduleUnit";
            this.m_scheduleUnit.Size = new System.Drawing.Size(84, 21);
            this.m_scheduleUnit.TabIndex = 10;
            // 
            // SchedulingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = Properties.Resources.REPORTING_DATA_COLLECTION_FREQUENCY;
            this.m_helpProvider.SetShowHelp(this, false);
            this.Name = "SchedulingPage";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }
         #endregion

        #endregion

    }

}
