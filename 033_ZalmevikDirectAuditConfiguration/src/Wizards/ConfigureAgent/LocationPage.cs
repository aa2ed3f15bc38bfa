/*
 * Collects the offline data folder and the share of free disk space to keep for the spool, shown
 * on a 1 to 100 slider. Load fills both from AgentSettings, creating the stored spool folder if it
 * is missing. Next validates the path, offers to create a missing folder and probes file access,
 * then compares actual free space with the slider. If the space is enough, or the user accepts the
 * shortfall, Next stores the slider as the fraction DiskCheckThreshold. Other wizard code reads
 * DataLocation, FreeDiskForSpool and DiskCheckThreshold afterwards.
 */
using System;
using System.IO;
using System.Globalization;
using System.Security;
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Configuration.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureAgent
{
    public partial class LocationPage : WizardPage
    {
        public LocationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A fraction from 0.01 to 1.0 that only LocationPage_Next writes; it stays 0 until Next
        /// runs.
        /// </summary>
        internal float DiskCheckThreshold { get; set; }
        
        internal string DataLocation
        {
            // Trimmed, so leading or trailing spaces never reach validation, directory creation or
            // the disk query.
            get { return m_location.Text.Trim(); }
        }

        internal string FreeDiskForSpool
        {
            // Slider position as a percent string, e.g. 15 gives "15%".
            get { return m_diskSizeBar.Value.ToString() + "%"; }
        }

        public override bool IsValid
        {
            // Because DataLocation is trimmed, text made only of spaces counts as empty.
            get { return DataLocation.Length > 0; }
        }

        internal bool IsServerCore
        {
            get { return !m_browseButton.Enabled; }
            // The flag is stored only as the browse button's Enabled state; true disables
            // browsing, so the path must be typed.
            set { m_browseButton.Enabled = !value; }
        }

        private void m_location_TextChanged(object sender, EventArgs e)
        {
            // Every edit goes to StateChangedHandler; IsValid depends on this text.
            StateChangedHandler(sender, e);
        }

        private void m_browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = Properties.Resources.BROWSE_FOLDER_DESC;
                // The dialog opens at the current location, and only OK replaces the text, which
                // raises TextChanged.
                dlg.SelectedPath = DataLocation;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    m_location.Text = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Turns any failure of Directory.CreateDirectory into a DirectAuditException carrying the
        /// original message, the one exception type its callers catch.
        /// </summary>
        private static void CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                throw new DirectAuditException(String.Format(CultureInfo.CurrentCulture, Zalmevik.DirectAudit.Configuration.Properties.Resources.ERROR_CREATE_DIRECTORY, e.Message));
            }
        }

        /// <summary>
        /// A failed path check sets Cancel but does not return, so the free-space check below still
        /// runs and may prompt as well.
        /// </summary>
        private void LocationPage_Next(object sender, Wizard.WizardEventArgs args)
        {
            if (ValidatePath(DataLocation))
            {
                if(!Directory.Exists(DataLocation))
                {
                    if (DialogResult.Yes == MessageBox.ShowQuestion(String.Format(CultureInfo.CurrentCulture, Properties.Resources.ASK_CREATE_DIRECTORY, DataLocation)))
                    {
                        try
                        {
                            CreateDirectory(DataLocation);
                            try
                            {
                                // Listing files recursively raises UnauthorizedAccessException
                                // when the new folder cannot be read; the loop stops after the
                                // first file.
                                string[] files = Directory.GetFiles(DataLocation, "*", System.IO.SearchOption.AllDirectories);
                                for (int index = 0; index < files.Length; index++)
                                {
                                    FileInfo f = new FileInfo(files[index]);
                                    // We don't need to do anything but get the info for the file to check permission
                                    break;
                                }
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                MessageBox.ShowError(Properties.Resources.ERROR_FILE_ACCESS_DENIED, e);
                                args.Cancel = true;
                            }
                        }
                        catch (DirectAuditException directException)
                        {
                            args.Cancel = true;
                            MessageBox.ShowWarning(directException.Message);
                        }
                    }
                    else
                    {
                        // Declining to create the folder keeps the wizard on this page.
                        args.Cancel = true;
                    }
                }
            }
            else
            {
                args.Cancel = true;
            }

            // Both sides are percents. For example, 12.5% free against a slider at 20 prompts, and
            // the message gets the fraction 0.125.
            float freeSpacePercent = GetFreeDiskSpace();
            if (freeSpacePercent < m_diskSizeBar.Value)
            {
                if (DialogResult.Yes == MessageBox.ShowQuestion(String.Format(CultureInfo.CurrentCulture, Properties.Resources.ERROR_FREE_DISK_SPACE_NOT_ENOUGH_FOR_SPOOL, freeSpacePercent / 100)))
                {
                    // Slider value over Maximum, e.g. 20 / 100 = 0.2.
                    DiskCheckThreshold = (float)m_diskSizeBar.Value / m_diskSizeBar.Maximum;
                }
                else
                {
                    args.Cancel = true;
                }
            }
            else
            {
                DiskCheckThreshold = (float)m_diskSizeBar.Value / m_diskSizeBar.Maximum;
            }
        }

        /// <summary>
        /// Runs three checks in order, each showing its own error and returning false on failure.
        /// First, building a DirectoryInfo rejects malformed paths, with SecurityException reported
        /// as access denied. Next, the path must already be absolute. Last, for an existing folder,
        /// every file beneath it is visited so an unreadable subfolder raises
        /// UnauthorizedAccessException. A folder that does not exist yet passes.
        /// </summary>
        private bool ValidatePath(string dataLocation)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(dataLocation);
            }
            catch (SecurityException e)
            {
                MessageBox.ShowError(Properties.Resources.ERROR_FILE_ACCESS_DENIED, e);
                return false;
            }
            catch (Exception e)
            {
                MessageBox.ShowError(Properties.Resources.ERROR_NOT_VALID_PATH, e);
                return false;
            }
            if (!IsFullPath(dataLocation))
            {
                MessageBox.ShowError(Properties.Resources.ERROR_NOT_FULL_PATH);
                return false;
            }
            if (Directory.Exists(dataLocation))
            {
                try
                {
                    string[] files = Directory.GetFiles(dataLocation, "*", System.IO.SearchOption.AllDirectories);
                    for (int index = 0; index < files.Length; index++)
                    {
                        FileInfo f = new FileInfo(files[index]);
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    MessageBox.ShowError(Properties.Resources.ERROR_FILE_ACCESS_DENIED, e);
                    return false;
                }
            }
            return true;
        }

        private bool IsFullPath(string path)
        {
            // A relative or unnormalized path differs from its full form: "C:\Data\..\Logs"
            // becomes "C:\Logs" and is rejected, while "C:\Logs" passes.
            return string.Equals(path, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Settings hold the threshold as a fraction, e.g. 0.1 becomes 10 here. Failure to create
        /// the spool folder is only logged, so the page still loads.
        /// </summary>
        private void LocationPage_Load(object sender, EventArgs e)
        {
            // When Policy setting FreeDiskSpace is set, don't let user change configuration
            if (AgentSettings.IsDiskCheckThresholdGPConfiged)
            {
                m_diskSizeBar.Enabled = false;
                m_freeDisk.Enabled = false;
            }

            float threshold = AgentSettings.DiskCheckThreshold * 100f;
            string spoolDir = AgentSettings.SpoolDir;
            if (!String.IsNullOrEmpty(spoolDir))
            {
                try
                {
                    if (!Directory.Exists(spoolDir))
                    {
                        CreateDirectory(spoolDir);
                    }
                }
                catch (DirectAuditException ex)
                {
                    Log.Error("Error occurs when creating directory '{0}', error={1}", spoolDir, ex);
                }
            }
            // Setting the text raises TextChanged, so the page state reflects the loaded path.
            m_location.Text = spoolDir;
            // Set here because assigning Value in code does not raise Scroll. Truncated, so 12.9
            // shows as 12.
            m_freeDisk.Text = ((int)threshold).ToString() + "%";
            // The truncated value must lie within the slider's 1 to 100 range, or TrackBar throws.
            m_diskSizeBar.Value = (int)threshold;
        }

        private float GetFreeDiskSpace()
        {
            WindowsApi.DiskInfoStruct diskInfo = WindowsApi.GetDiskFreeSpace(DataLocation);
            // Getting the drive info may fail; that must not keep the user from going on with the wizard.
            if (diskInfo != null)
            {
                // Free bytes available to the caller over total bytes, e.g. 50 GB of 200 GB gives
                // 25.
                return ((float)diskInfo.FreeBytesAvailable / diskInfo.TotalNumberOfBytes) * 100;
            }
            else
                return 100f;
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            // Keeps the label in step with the slider while the user drags it.
            m_freeDisk.Text = m_diskSizeBar.Value.ToString() + "%";
        }

    }
}
