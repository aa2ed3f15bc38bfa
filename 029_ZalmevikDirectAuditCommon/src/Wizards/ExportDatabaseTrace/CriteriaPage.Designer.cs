using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    partial class CriteriaPage
    {
        /// <summary>
        /// Component designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any object being used.
        /// </summary>
        /// <param name="disposing">True if is managed object.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support -
        /// do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.m_traceFromDate = new System.Windows.Forms.DateTimePicker();
            this.m_traceToDate = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.m_traceToTime = new System.Windows.Forms.DateTimePicker();
            this.m_traceFromTime = new System.Windows.Forms.DateTimePicker();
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
            this.m_mainPanel.Controls.Add(this.m_traceToTime);
            this.m_mainPanel.Controls.Add(this.m_traceFromTime);
            this.m_mainPanel.Controls.Add(this.m_traceToDate);
            this.m_mainPanel.Controls.Add(this.label2);
            this.m_mainPanel.Controls.Add(this.m_traceFromDate);
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            this.m_mainPanel.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(8, 4);
            this.label1.Name = "label1";
            this.m_helpProvider.SetShowHelp(this.label1, true);
            this.label1.Size = new System.Drawing.Size(87, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&From Date/Time:";
            // 
            // m_traceFromDate
            // 
            this.m_traceFromDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_traceFromDate.Location = new System.Drawing.Point(123, 1);
            this.m_traceFromDate.Name = "m_traceFromDate";
            this.m_traceFromDate.Size = new System.Drawing.Size(102, 20);
            this.m_traceFromDate.TabIndex = 1;
            // 
            // m_traceToDate
            // 
            this.m_traceToDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_traceToDate.Location = new System.Drawing.Point(123, 27);
            this.m_traceToDate.Name = "m_traceToDate";
            this.m_traceToDate.Size = new System.Drawing.Size(102, 20);
            this.m_traceToDate.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(8, 30);
            this.label2.Name = "label2";
            this.m_helpProvider.SetShowHelp(this.label2, true);
            this.label2.Size = new System.Drawing.Size(77, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "&To Date/Time:";
            // 
            // m_traceToTime
            // 
            this.m_traceToTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_traceToTime.Location = new System.Drawing.Point(230, 27);
            this.m_traceToTime.Name = "m_traceToTime";
            this.m_traceToTime.ShowUpDown = true;
            this.m_traceToTime.Size = new System.Drawing.Size(102, 20);
            this.m_traceToTime.TabIndex = 5;
            // 
            // m_traceFromTime
            // 
            this.m_traceFromTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_traceFromTime.Location = new System.Drawing.Point(230, 1);
            this.m_traceFromTime.Name = "m_traceFromTime";
            this.m_traceFromTime.ShowUpDown = true;
            this.m_traceFromTime.Size = new System.Drawing.Size(102, 20);
            this.m_traceFromTime.TabIndex = 2;
            // 
            // CriteriaPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CriteriaPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.CriteriaPage_Next);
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

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker m_traceToDate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker m_traceFromDate;
        private System.Windows.Forms.DateTimePicker m_traceToTime;
        private System.Windows.Forms.DateTimePicker m_traceFromTime;
    }
}
