namespace Zalmevik.DirectAudit.Common.Controls
{
    partial class AlertTimeCriteria
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlertTimeCriteria));
            this.m_firstDate = new System.Windows.Forms.DateTimePicker();
            this.m_contains = new System.Windows.Forms.TextBox();
            this.m_firstTime = new System.Windows.Forms.DateTimePicker();
            this.m_timeNormalOpList = new System.Windows.Forms.ComboBox();
            this.m_normalPanel = new System.Windows.Forms.Panel();
            this.m_normalPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_firstDate
            // 
            this.m_firstDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.m_firstDate, "m_firstDate");
            this.m_firstDate.Name = "m_firstDate";
            // 
            // m_contains
            // 
            resources.ApplyResources(this.m_contains, "m_contains");
            this.m_contains.Name = "m_contains";
            // 
            // m_firstTime
            // 
            resources.ApplyResources(this.m_firstTime, "m_firstTime");
            this.m_firstTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_firstTime.Name = "m_firstTime";
            this.m_firstTime.ShowUpDown = true;
            // 
            // m_timeNormalOpList
            // 
            resources.ApplyResources(this.m_timeNormalOpList, "m_timeNormalOpList");
            this.m_timeNormalOpList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_timeNormalOpList.FormattingEnabled = true;
            this.m_timeNormalOpList.Name = "m_timeNormalOpList";
            this.m_timeNormalOpList.SelectedIndexChanged += new System.EventHandler(this.m_timeNormalOpList_SelectedIndexChanged);
            // 
            // m_normalPanel
            // 
            resources.ApplyResources(this.m_normalPanel, "m_normalPanel");
            this.m_normalPanel.Controls.Add(this.m_timeNormalOpList);
            this.m_normalPanel.Controls.Add(this.m_firstDate);
            this.m_normalPanel.Controls.Add(this.m_firstTime);
            this.m_normalPanel.Controls.Add(this.m_contains);
            this.m_normalPanel.Name = "m_normalPanel";
            // 
            // AlertTimeCriteria
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_normalPanel);
            this.Name = "AlertTimeCriteria";
            this.m_normalPanel.ResumeLayout(false);
            this.m_normalPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DateTimePicker m_firstDate;
        private System.Windows.Forms.DateTimePicker m_firstTime;
        private System.Windows.Forms.ComboBox m_timeNormalOpList;
        private System.Windows.Forms.TextBox m_contains;
        private System.Windows.Forms.Panel m_normalPanel;
    }
}
