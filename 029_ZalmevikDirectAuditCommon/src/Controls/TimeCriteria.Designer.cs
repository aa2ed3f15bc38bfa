extern alias gateway;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.Common.Controls
{
	public partial class TimeCriteria
	{
		private IContainer components;
		private RadioButton m_radioTimeNormal;
		private RadioButton m_radioTimeInPast;
		private RadioButton m_radioTimeIn;
		private UserDefinedComboBox m_timeInPastOpList;
		private UserDefinedDateTimePicker m_firstDate;
		private UserDefinedDateTimePicker m_firstTime;
		private UserDefinedDateTimePicker m_secondTime;
		private UserDefinedNumericUpDown m_timeInPastNum;
		private UserDefinedComboBox m_timeInPastUnitList;
		private UserDefinedComboBox m_timeInOpList;
		private UserDefinedComboBox m_timeInPredefinedList;
		private UserDefinedComboBox m_timeNormalOpList;
		private UserDefinedDateTimePicker m_secondDate;
		private Panel m_normalPanel;
		private Panel m_inPastPanel;
		private Panel m_inPanel;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeCriteria));
			this.m_radioTimeNormal = new System.Windows.Forms.RadioButton();
			this.m_radioTimeInPast = new System.Windows.Forms.RadioButton();
			this.m_radioTimeIn = new System.Windows.Forms.RadioButton();
			this.m_timeInPastOpList = new UserDefinedComboBox();
			this.m_firstDate = new UserDefinedDateTimePicker();
			this.m_secondDate = new UserDefinedDateTimePicker();
			this.m_firstTime = new UserDefinedDateTimePicker();
			this.m_secondTime = new UserDefinedDateTimePicker();
			this.m_timeInPastNum = new UserDefinedNumericUpDown();
			this.m_timeInPastUnitList = new UserDefinedComboBox();
			this.m_timeInOpList = new UserDefinedComboBox();
			this.m_timeInPredefinedList = new UserDefinedComboBox();
			this.m_timeNormalOpList = new UserDefinedComboBox();
			this.m_normalPanel = new System.Windows.Forms.Panel();
			this.m_inPastPanel = new System.Windows.Forms.Panel();
			this.m_inPanel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.m_timeInPastNum)).BeginInit();
			this.m_normalPanel.SuspendLayout();
			this.m_inPastPanel.SuspendLayout();
			this.m_inPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_radioTimeNormal
			// 
			resources.ApplyResources(this.m_radioTimeNormal, "m_radioTimeNormal");
			this.m_radioTimeNormal.Name = "m_radioTimeNormal";
			this.m_radioTimeNormal.UseVisualStyleBackColor = true;
			this.m_radioTimeNormal.CheckedChanged += new System.EventHandler(this.m_radioTimeNormal_CheckedChanged);
			// 
			// m_radioTimeInPast
			// 
			resources.ApplyResources(this.m_radioTimeInPast, "m_radioTimeInPast");
			this.m_radioTimeInPast.Name = "m_radioTimeInPast";
			this.m_radioTimeInPast.UseVisualStyleBackColor = true;
			this.m_radioTimeInPast.CheckedChanged += new System.EventHandler(this.m_radioTimeInPast_CheckedChanged);
			// 
			// m_radioTimeIn
			// 
			resources.ApplyResources(this.m_radioTimeIn, "m_radioTimeIn");
			this.m_radioTimeIn.Name = "m_radioTimeIn";
			this.m_radioTimeIn.UseVisualStyleBackColor = true;
			this.m_radioTimeIn.CheckedChanged += new System.EventHandler(this.m_radioTimeIn_CheckedChanged);
			// 
			// m_timeInPastOpList
			// 
			this.m_timeInPastOpList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_timeInPastOpList.FormattingEnabled = true;
			resources.ApplyResources(this.m_timeInPastOpList, "m_timeInPastOpList");
			this.m_timeInPastOpList.Name = "m_timeInPastOpList";
			this.m_timeInPastOpList.ReadOnly = false;
			// 
			// m_firstDate
			// 
			this.m_firstDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			resources.ApplyResources(this.m_firstDate, "m_firstDate");
			this.m_firstDate.Name = "m_firstDate";
			this.m_firstDate.ReadOnly = false;
			// 
			// m_secondDate
			// 
			this.m_secondDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			resources.ApplyResources(this.m_secondDate, "m_secondDate");
			this.m_secondDate.Name = "m_secondDate";
			this.m_secondDate.ReadOnly = false;
			// 
			// m_firstTime
			// 
			resources.ApplyResources(this.m_firstTime, "m_firstTime");
			this.m_firstTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.m_firstTime.Name = "m_firstTime";
			this.m_firstTime.ReadOnly = false;
			this.m_firstTime.ShowUpDown = true;
			// 
			// m_secondTime
			// 
			resources.ApplyResources(this.m_secondTime, "m_secondTime");
			this.m_secondTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.m_secondTime.Name = "m_secondTime";
			this.m_secondTime.ReadOnly = false;
			this.m_secondTime.ShowUpDown = true;
			// 
			// m_timeInPastNum
			// 
			resources.ApplyResources(this.m_timeInPastNum, "m_timeInPastNum");
			this.m_timeInPastNum.Name = "m_timeInPastNum";
			this.m_timeInPastNum.NotEditable = false;
			this.m_timeInPastNum.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
			// 
			// m_timeInPastUnitList
			// 
			resources.ApplyResources(this.m_timeInPastUnitList, "m_timeInPastUnitList");
			this.m_timeInPastUnitList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_timeInPastUnitList.FormattingEnabled = true;
			this.m_timeInPastUnitList.Name = "m_timeInPastUnitList";
			this.m_timeInPastUnitList.ReadOnly = false;
			// 
			// m_timeInOpList
			// 
			this.m_timeInOpList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_timeInOpList.FormattingEnabled = true;
			resources.ApplyResources(this.m_timeInOpList, "m_timeInOpList");
			this.m_timeInOpList.Name = "m_timeInOpList";
			this.m_timeInOpList.ReadOnly = false;
			// 
			// m_timeInPredefinedList
			// 
			resources.ApplyResources(this.m_timeInPredefinedList, "m_timeInPredefinedList");
			this.m_timeInPredefinedList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_timeInPredefinedList.FormattingEnabled = true;
			this.m_timeInPredefinedList.Name = "m_timeInPredefinedList";
			this.m_timeInPredefinedList.ReadOnly = false;
			// 
			// m_timeNormalOpList
			// 
			resources.ApplyResources(this.m_timeNormalOpList, "m_timeNormalOpList");
			this.m_timeNormalOpList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_timeNormalOpList.FormattingEnabled = true;
			this.m_timeNormalOpList.Name = "m_timeNormalOpList";
			this.m_timeNormalOpList.ReadOnly = false;
			this.m_timeNormalOpList.SelectedIndexChanged += new System.EventHandler(this.m_timeNormalOpList_SelectedIndexChanged);
			// 
			// m_normalPanel
			// 
			resources.ApplyResources(this.m_normalPanel, "m_normalPanel");
			this.m_normalPanel.Controls.Add(this.m_timeNormalOpList);
			this.m_normalPanel.Controls.Add(this.m_firstDate);
			this.m_normalPanel.Controls.Add(this.m_firstTime);
			this.m_normalPanel.Controls.Add(this.m_secondTime);
			this.m_normalPanel.Controls.Add(this.m_secondDate);
			this.m_normalPanel.Name = "m_normalPanel";
			// 
			// m_inPastPanel
			// 
			resources.ApplyResources(this.m_inPastPanel, "m_inPastPanel");
			this.m_inPastPanel.Controls.Add(this.m_timeInPastOpList);
			this.m_inPastPanel.Controls.Add(this.m_timeInPastNum);
			this.m_inPastPanel.Controls.Add(this.m_timeInPastUnitList);
			this.m_inPastPanel.Name = "m_inPastPanel";
			// 
			// m_inPanel
			// 
			resources.ApplyResources(this.m_inPanel, "m_inPanel");
			this.m_inPanel.Controls.Add(this.m_timeInOpList);
			this.m_inPanel.Controls.Add(this.m_timeInPredefinedList);
			this.m_inPanel.Name = "m_inPanel";
			// 
			// TimeCriteria
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_inPanel);
			this.Controls.Add(this.m_inPastPanel);
			this.Controls.Add(this.m_normalPanel);
			this.Controls.Add(this.m_radioTimeIn);
			this.Controls.Add(this.m_radioTimeInPast);
			this.Controls.Add(this.m_radioTimeNormal);
			this.Name = "TimeCriteria";
			((System.ComponentModel.ISupportInitialize)(this.m_timeInPastNum)).EndInit();
			this.m_normalPanel.ResumeLayout(false);
			this.m_inPastPanel.ResumeLayout(false);
			this.m_inPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}

	internal class UserDefinedComboBox : ComboBox
	{
		private bool readOnly;

		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}
			set
			{
				readOnly = value;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (readOnly)
			{
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (readOnly)
			{
				e.Handled = true;
			}
			base.OnKeyPress(e);
		}

		protected override void WndProc(ref Message m)
		{
			if (!(m.Msg == 513 || m.Msg == 515) || !readOnly)
			{
				base.WndProc(ref m);
			}
		}
	}

	internal class UserDefinedNumericUpDown : NumericUpDown
	{
		private bool readOnly;

		public bool NotEditable
		{
			get
			{
				return readOnly;
			}
			set
			{
				readOnly = value;
			}
		}

		public override void DownButton()
		{
			if (!readOnly)
			{
				base.DownButton();
			}
		}

		public override void UpButton()
		{
			if (!readOnly)
			{
				base.UpButton();
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (readOnly)
			{
				e.Handled = true;
			}
			base.OnKeyPress(e);
		}
	}

	internal class UserDefinedDateTimePicker : DateTimePicker
	{
		private bool readOnly;

		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}
			set
			{
				readOnly = value;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (readOnly)
			{
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (readOnly)
			{
				e.Handled = true;
			}
			base.OnKeyPress(e);
		}

		protected override void WndProc(ref Message m)
		{
			if (!(m.Msg == 513 || m.Msg == 515) || !readOnly)
			{
				base.WndProc(ref m);
			}
		}
	}
}
