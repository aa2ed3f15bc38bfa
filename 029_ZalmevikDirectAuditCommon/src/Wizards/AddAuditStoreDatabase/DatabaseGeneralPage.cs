/*
 * Wizard page for entering an Audit Store database's display name, built on the shared
 * DatabaseGeneralPage. It supplies validation specific to Audit Store databases for both the typed
 * name and a generated default name. When a default name is given, StartLoad runs a background
 * LoadNameThread that finds a usable name from defaultName and duplicatedNameFormat. The base
 * page's LoadDefaultNameCompleted handler receives the result.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;

namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase
{
	public class DatabaseGeneralPage : Common.Wizards.DatabaseGeneralPage
	{
		public DatabaseGeneralPage(Connection connection, int auditStoreId, string defaultName, string duplicatedNameFormat)
			: base(connection)
		{
		    m_auditStoreId = auditStoreId;
			m_defaultName = defaultName;
			m_duplicatedNameFormat = duplicatedNameFormat;
			InitializeComponent();
		}

		/// <summary>
		/// Passes empty strings, so StartLoad starts no background thread and no name is filled in
		/// automatically.
		/// </summary>
		public DatabaseGeneralPage(Connection connection, int auditStoreId)
			: this(connection, auditStoreId, string.Empty, string.Empty)
		{
		}

		/// <summary>
		/// Overrides only the validation step of the base name loader, so candidate names are
		/// checked against Audit Store database rules.
		/// </summary>
		private class LoadNameThread : Common.Wizards.DatabaseGeneralPage.LoadDefaultNameThread
		{
			public LoadNameThread()
			{
			}

			protected override void ValidateDisplayName(Connection connection, string name)
			{
				Validation.ValidateAuditStoreDatabaseDisplayName(connection, name);
			}
		}

		/// <summary>
		/// Returns true only when a default name was supplied and the thread started. The created
		/// thread is kept so Dispose can release it.
		/// </summary>
		protected override bool StartLoad()
		{
			bool started = false;
			if (!String.IsNullOrEmpty(m_defaultName))
			{
				m_nameThread = new LoadNameThread();
				m_nameThread.Completed += new EventHandler<Zalmevik.Garratia.Windows.Threading.WorkerThread<LoadDefaultNameThread.ProgressData, LoadDefaultNameThread.ResultData>.CompletedEventArgs>(LoadDefaultNameCompleted);
				m_nameThread.Start(this, m_connection, m_defaultName, m_duplicatedNameFormat);
				started = true;
			}
			return started;
		}

		protected override void ValidateDisplayName()
		{
			Validation.ValidateAuditStoreDatabaseDisplayName(m_connection, DisplayName);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// m_nameThread is null unless StartLoad started a thread, hence the check.
				if(m_nameThread != null)
					m_nameThread.Dispose();

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);		
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
			this.m_headerPanel.SuspendLayout();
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
			this.m_headerDescription.Text = "Enter the friendly display name for the Audit Store database.";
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
			this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
			// 
			// DatabaseGeneralPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Description = "Enter the friendly display name for the Audit Store database.";
			this.Name = "DatabaseGeneralPage";
			this.m_helpProvider.SetShowHelp(this, false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
			this.m_headerPanel.ResumeLayout(false);
			this.m_headerPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private Common.Wizards.DatabaseGeneralPage.LoadDefaultNameThread m_nameThread;
		private string m_defaultName;
        private string m_duplicatedNameFormat;
	    private int m_auditStoreId;
	}
}
