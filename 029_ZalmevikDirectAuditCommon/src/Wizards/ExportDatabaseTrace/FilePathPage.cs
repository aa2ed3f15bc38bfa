/*
 * A wizard page that asks for the folder the trace export is written to. On load the text box is
 * pre-filled with the user's local application data folder. Browse opens a folder dialog that
 * starts at whatever is currently typed. When the user presses Next, ValidateInputs runs and any
 * failure cancels the move to the next page. Other code reads the result through FilePath.
 */
using System;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
	public class FilePathPage : Zalmevik.Garratia.Windows.Wizard.WizardPage
	{
		#region Constructors and destructors

		public FilePathPage()
			: base()
		{
			InitializeComponent();
		}
		#endregion Constructors and destructors

		#region Public properties

		/// <summary>
		/// Gets path to the export file.
		/// </summary>
		public string FilePath
		{
			get
			{
				// Trimmed the same way as in ValidateInputs, so the value read here is the same
				// string that passed validation.
				return m_filePath.Text.Trim();
			}
		}
		#endregion Public properties

		#region Event handlers

		private void FilePathPage_Load(object sender, System.EventArgs e)
		{
			//
			// Set default to user's local application data folder.
			//
			m_filePath.Text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
		}

		private void m_browseBtn_Click(object sender, System.EventArgs e)
        {
			Zalmevik.Garratia.Log.Verbose("Path: {0}", m_filePath.Text);

			//
			// Get folder.
			//
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			// Seeding the dialog with the current text makes it open at the folder already typed
			// or defaulted, not at the root.
			dialog.SelectedPath = m_filePath.Text;
			dialog.Description = Zalmevik.DirectAudit.Common.Properties.Resources.EXPORT_TRACE_FOLDER_DIALOG_DESC;
			if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				//
				// Update path.
				//
				m_filePath.Text = dialog.SelectedPath;

				Zalmevik.Garratia.Log.Verbose("Updated path: {0}", m_filePath.Text);
			}
		}

		private void FilePathPage_Next(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
		{
			//
			// Make sure all inputs are of good values.
			//
			if (!ValidateInputs())
			{
				// Setting Cancel keeps the wizard on this page until the folder passes every
				// check.
				args.Cancel = true;
			}
		}
		#endregion Event handlers

		#region Helper methods

		/// <summary>
		/// Validates user inputs.
		/// </summary>
		/// <returns>Returns <c>true</c> if all inputs are valid.</returns>
		private bool ValidateInputs()
		{
			string folder = m_filePath.Text.Trim();

			//
			// No file path provided.
			//
			if (string.IsNullOrEmpty(folder))
			{
				Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Zalmevik.DirectAudit.Common.Properties.Resources.EXPORT_TRACE_FILE_MISSING);
				return false;
			}

			//
			// Make sure file path is accessible.
			//
			try
			{
				// The object itself is discarded; building it only makes malformed paths, such as
				// ones with invalid characters, throw before the later checks run.
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(folder);
			}
			catch (System.Security.SecurityException)
			{
				// This catch must come before the general one, or access-denied errors would be
				// reported as an invalid path.
				Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Zalmevik.DirectAudit.Common.Properties.Resources.EXPORT_TRACE_FILE_ACCESS_DENIED);
				return false;
			}
			catch (Exception)
			{
				Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Zalmevik.DirectAudit.Common.Properties.Resources.EXPORT_TRACE_FILE_INVALID_PATH);
				return false;
			}

			//
			// Validate path is a full path.
			//
			if (String.IsNullOrEmpty(System.IO.Path.GetPathRoot(folder)))
			{
				// A relative entry has no root and is rejected; for example "Logs" gives an empty
				// root, while "C:\Logs" gives "C:\".
				Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Zalmevik.DirectAudit.Common.Properties.Resources.EXPORT_TRACE_FILE_NOT_FULL_PATH);
				return false;
			}

			//
			// Check to see if directory exist.
			//
			if (!System.IO.Directory.Exists(folder))
			{
				// This runs last, once the path is known to be well-formed and rooted, and the
				// folder must already exist.
				Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Zalmevik.DirectAudit.Common.Properties.Resources.EXPORT_TRACE_FILE_FOLDER_NOT_EXISTS);
				return false;
			}
			return true;
		}
		#endregion Helper methods

		#region Dispose pattern implementation

		/// <summary></summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion Dispose pattern implementation

		#region Windows Form Designer generated code
		/// <summary>
		/// Adds the label, text box and Browse button to the inherited main panel and wires up Load
		/// and Next. Layout is suspended while the controls are set up.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.m_browseBtn = new System.Windows.Forms.Button();
			this.m_filePath = new System.Windows.Forms.TextBox();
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
			this.m_headerDescription.Text = "Enter path of the exported file.";
			this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
			// 
			// m_headerIcon
			// 
			this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
			// 
			// m_headerTitle
			// 
			this.m_headerTitle.Size = new System.Drawing.Size(82, 13);
			this.m_headerTitle.Text = "Export Folder";
			this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
			// 
			// m_headerPanel
			// 
			this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
			// 
			// m_mainPanel
			// 
			this.m_mainPanel.Controls.Add(this.m_browseBtn);
			this.m_mainPanel.Controls.Add(this.m_filePath);
			this.m_mainPanel.Controls.Add(this.label1);
			this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(8, 5);
			this.label1.Name = "label1";
			this.m_helpProvider.SetShowHelp(this.label1, true);
			this.label1.Size = new System.Drawing.Size(72, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "&Export Folder:";
			// 
			// m_browseBtn
			// 
			this.m_browseBtn.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.m_browseBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.m_browseBtn.Location = new System.Drawing.Point(367, 2);
			this.m_browseBtn.Name = "m_browseBtn";
			this.m_browseBtn.Size = new System.Drawing.Size(75, 23);
			this.m_browseBtn.TabIndex = 0;
			this.m_browseBtn.Text = "Browse...";
			this.m_browseBtn.UseVisualStyleBackColor = true;
			this.m_browseBtn.Click += new System.EventHandler(this.m_browseBtn_Click);
			// 
			// m_filePath
			// 
			this.m_filePath.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.m_filePath.Location = new System.Drawing.Point(86, 3);
			this.m_filePath.Name = "m_filePath";
			this.m_filePath.Size = new System.Drawing.Size(275, 20);
			this.m_filePath.TabIndex = 2;
			// 
			// FilePathPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Description = "Enter path of the exported file.";
			this.Name = "FilePathPage";
			this.m_helpProvider.SetShowHelp(this, false);
			this.Title = "Export Folder";
			// 
			// Specify local event handlers.
			// 
			this.Load += new System.EventHandler(this.FilePathPage_Load);
			this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.FilePathPage_Next);

			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
			this.m_headerPanel.ResumeLayout(false);
			this.m_headerPanel.PerformLayout();
			this.m_mainPanel.ResumeLayout(false);
			this.m_mainPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion Windows Form Designer generated code

		#region Private members

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button m_browseBtn;
		private System.Windows.Forms.TextBox m_filePath;

		#endregion Private members
	}

}
