namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Zalmevik.Cloud.Core.ProxyLib;

    /// <summary>
    /// Turns AutoUpdater events into a single Status that UI classes observe through
    /// UpdateStatusChanged. Status is assigned on whatever thread raises the updater event, or on
    /// the check task, so listeners must marshal to the UI thread themselves.
    /// </summary>
    public class AutoUpdateModel
    {
        // To check whether the update is finished, we check the assembly version
        // of the assembly that has updated. In .NET 4.6 and later, when the fix is updated,
        // The application will restart automatically, but in .NET 4.5 or earlier it is the
        // Application's responsibility to restart the application.
        //
        // You may use other methods to check whether the update is finished,
        // depending on your customization of the updaters.
        private const Int32 CHECK_UPDATE_FINISHED_TIMEOUT = 60; // Check update is finished for up to 10 minutes

        private Status m_updateStatus; // Current update status.
        private Exception m_exception;
        private ErrorType m_exceptionType;
        private readonly AutoUpdater m_updater;
        private String m_updateVersion; // All fields of the offered version, for CheckUpdateFinished.

        public enum ErrorType
        {
            CheckError,
            DownloadError,
            UpdateError
        }

        public enum Status
        {
            /// <summary>
            /// Nothing happened
            /// </summary>
            Idle,
            /// <summary>
            /// Querying update service for newest version information.
            /// </summary>
            Checking,
            /// <summary>
            /// Found a new update.
            /// </summary>
            UpdateFound,
            /// <summary>
            /// Didn't find a new update, the same version with the program.
            /// </summary>
            NoUpdateAvailable,
            /// <summary>
            /// Downloading the update package.
            /// </summary>
            Downloading,
            /// <summary>
            /// A new update package is downloaded, ready to update.
            /// </summary>
            ReadyToApply,
            /// <summary>
            /// In the process of applying update.
            /// </summary>
            Updating,
            /// <summary>
            /// The program has did everything needed to install the package.
            /// Depending on your implementation of the Updater, this value may not be necessary.
            /// </summary>
            UpdateFinished,
            /// <summary>
            /// Some exception happened
            /// </summary>
            Error
        }

        public String ErrorMsg { get; private set; }

        public event PropertyChangedEventHandler UpdateStatusChanged;

        public Status UpdateStatus
        {
            get { return m_updateStatus; }
            // Raises UpdateStatusChanged on every assignment, even when the value is unchanged,
            // and on the assigning thread.
            private set
            {
                m_updateStatus = value;
                if (UpdateStatusChanged != null)
                {
                    UpdateStatusChanged(this, new PropertyChangedEventArgs("UpdateStatus"));
                }
            }
        }

        public String Version { get; private set; }

        public String Published { get; private set; }

        public String Size { get; private set; }

        public Exception UpdateException
        {
            get { return m_exception; }
        }

        public ErrorType ExceptionType
        {
            get { return m_exceptionType; }
        }

        public String UpdateInfo { get; set; }

        public Boolean IsBusy
        {
            get { return m_updater.IsBusy; }
        }

        public String UpdateLocation
        {
            get { return m_updater.UpdateLocation; }
        }

        public String CurrentVersion
        {
            get { return m_updater.CurrentVersion.ToString(3); }
        }

        public AutoUpdateModel(AutoUpdater controller)
        {
            m_updater = controller;
            m_updater.CheckForUpdateCompleted += CheckForUpdateCompleted;
            m_updater.DownloadUpdateCompleted += DownloadUpdateCompleted;
            m_updater.UpdateFound += UpdateFound;
            m_updater.UpdateStarting += UpdateStarting;
        }


        private void UpdateStarting(object sender,
            AutoUpdater.UpdateStartingEventArgs e)
        {
            // Updating is published before the check task starts, so listeners see it first.
            UpdateStatus = Status.Updating;
            // The path is read on this thread and handed to the task as its state.
            String assemblyPath = Assembly.GetExecutingAssembly().Location;

            // Create new Thread to check whether update has finished successfully.
            Task.Factory.StartNew(CheckUpdateFinished, assemblyPath);
        }
    
        /// <summary>
        /// Polls the file on disk, not the loaded assembly. GetAssemblyName reads the file's
        /// metadata, so it sees a replaced binary. It makes up to 60 attempts with a 10 s sleep
        /// before each read: 60 × 10 s = 600 s.
        /// </summary>
        private void CheckUpdateFinished(object state)
        {
            String assemblyPath = state as String;
            if (assemblyPath == null)
            {
                assemblyPath = Assembly.GetExecutingAssembly().Location;
            }
            
            Log.Information("Checking update of assembly at: " + assemblyPath);

            // In .NET 4.6 or later, application will restart automatically after it is updated.
            // so we have to check whether the update is finished in some other ways.
            // Here we get the version of the assembly to check whether it has changed, it wait (600) seconds at most.
            Int32 waitedTime = CHECK_UPDATE_FINISHED_TIMEOUT;
            String newerVersion = null;

            while (waitedTime > 0)
            {
                try
                {
                    Thread.Sleep(10000); // We sleep 10 seconds each time, until the update has finished.

                    var assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                    newerVersion = assemblyName.Version.ToString();

                    var compareResult = IsSameVersion(newerVersion, m_updateVersion);
                    if (compareResult != null)
                    {
                        if (compareResult.Value >= 0)
                        {
                            // If the versions are the same, or the current is newer, set status to updateFinished.
                            UpdateStatus = Status.UpdateFinished;
                            // Version has changed, which means the update has installed successfully. I exit the loop.
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Fails to check whether the update is finished, try again after 10 seconds:{0}", e.ToString());
                }

                // A failed read still uses up one of the 60 attempts.
                --waitedTime;
            }

            // Reached only when all attempts ran out. A successful break leaves waitedTime above
            // 0.
            if (waitedTime == 0)
            {
                Log.Warning("The update fails to apply in 10 minutes.");
                Log.Warning("CheckUpdateFinished: Update version={0}, Current Version={1}", Version, newerVersion);
                //Assume we failed to install the new version. Application restart has been by the updater automatically.

                if (Version == null || newerVersion == null)
                {
                    // In this situation, the current version may not support auto update process,
                    // we just set UpdateFinished here so the customized updater can do something to download
                    // a new version, which supports the new process.
                    UpdateStatus = Status.UpdateFinished;
                }
                else
                {
                    // In this situation, the current version is same with the update version, then we know the update
                    // process does not working and we just go back to Idle state.
                    UpdateStatus = Status.Idle;
                }
            }
        }

        private Int32? IsSameVersion(String versionA, String versionB)
        {
            // versionA: >0 if it is newer than versionB.
            //           =0 if it is the same.
            //           <0 if it is older than versionB
            // NOTE: Return null in case we can not compare the 2 version strings.

            Int32? result = null;
            if (versionA != null && versionB != null)
            {
                var fieldsA = versionA.Split('.');
                var fieldsB = versionB.Split('.');
                var versionFieldsA = new List<String>();
                var versionFieldsB = new List<String>();

                versionFieldsA.AddRange(fieldsA);
                versionFieldsB.AddRange(fieldsB);

                while (versionFieldsA.Count > versionFieldsB.Count)
                {
                    versionFieldsB.Add("0");
                }

                while (versionFieldsA.Count < versionFieldsB.Count)
                {
                    versionFieldsA.Add("0");
                }

                Int32 iA = 0;
                Int32 iB = 0;

                // Stops at the first field that differs. If all fields are equal, the result stays
                // 0.
                for (Int32 i = 0; i < versionFieldsA.Count; ++i)
                {
                    if (Int32.TryParse(versionFieldsA[i], out iA) &&
                        Int32.TryParse(versionFieldsB[i], out iB))
                    {
                        if (iA > iB)
                        {
                            result = 1;
                            break;
                        }
                        else if (iA < iB)
                        {
                            result = -1;
                            break;
                        }
                        else
                        {
                            result = 0;
                        }
                    }
                    else
                    {
                        result = null;
                        break;
                    }
                }
            }

            return result;
        }

        private void CheckForUpdateCompleted(
            Object sender,
            AutoUpdater.CompletedEventArgs e)
        {
            // A cancelled check leaves the status that CancelAsync set, which is Idle.
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error == null)
            {
                var updater = sender as AutoUpdater;
                // A missing sender, a missing latest version, or a latest version equal to the
                // current one all count as no update.
                if (updater == null || updater.LatestVersion == null || updater.LatestVersion.Equals(updater.CurrentVersion))
                {
                    UpdateStatus = Status.NoUpdateAvailable;
                }
                else
                {
                    // The download starts only if the UpdateFound handler left the status at
                    // UpdateFound. NoUpdateAvailable or UpdateFinished set there ends the flow
                    // here.
                    if (UpdateStatus == Status.UpdateFound)
                    {
                        UpdateStatus = Status.Downloading;
                        DownloadUpdateAsync();
                    }
                }
            }
            else
            {
                HandleException(e.Error, ErrorType.CheckError);
            }
        }

        private void DownloadUpdateCompleted(
            Object sender,
            AutoUpdater.CompletedEventArgs e)
        {
            // As with the check, a cancelled download keeps the Idle status that CancelAsync set.
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error == null)
            {
                UpdateStatus = Status.ReadyToApply;
            }
            else
            {
                HandleException(e.Error, ErrorType.DownloadError);
            }
        }

        private void HandleException(Exception e, ErrorType type)
        {
            if (e == null)
            {
                return;
            }

            // An inner WebException gets the message that includes UpdateLocation.
            switch (type)
            {
                case ErrorType.CheckError:
                    if (e.InnerException is System.Net.WebException)
                    {
                        ErrorMsg = String.Format(Properties.Resources.UPDATE_DISPLAY_FAIL_TO_CHECK_UPDATE_MSG, UpdateLocation);
                    }
                    else
                    {
                        ErrorMsg = Properties.Resources.UPDATE_DISPLAY_FAIL_TO_CHECK;
                    }
                    break;

                case ErrorType.DownloadError:
                    if (e.InnerException is System.Net.WebException)
                    {
                        ErrorMsg = String.Format(Properties.Resources.UPDATE_DISPLAY_FAIL_TO_DOWNLOAD_UPDATE_MSG, UpdateLocation);
                    }
                    else
                    {
                        ErrorMsg = Properties.Resources.UPDATE_DISPLAY_FAIL_TO_DOWNLOAD;
                    }
                    break;

                case ErrorType.UpdateError:
                    ErrorMsg = Properties.Resources.UPDATE_DISPLAY_FAIL_TO_APPLY_UPDATE;
                    break;
            }
            
            // The message, exception and type are stored before the status changes, so listeners
            // reacting to Error read the new values.
            m_exception = e;
            m_exceptionType = type;
            UpdateStatus = Status.Error;

        }

        /// <summary>
        /// The current version is read from the executable file. If it is equal to or newer than
        /// the offered version, the update counts as already installed.
        /// </summary>
        private void UpdateFound(Object sender, AutoUpdater.UpdateFoundEventArgs e)
        {

            // Get newer version of the assembly, if it is the same with the current, just report successfully.
            // the latest version may be older than the version of program while the developer
            // didn't change the file version in their AssemblyInfo.cs file.
            //
            String currentVersion = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString();
            String newerVersion = e.Version.ToString();

            var compareResult = IsSameVersion(currentVersion, newerVersion);
            if (compareResult != null)
            {
                if (compareResult.Value >= 0)
                {
                    UpdateStatus = Status.UpdateFinished;
                    return;
                }
            }

            // In the case, the sizes of the files in the update directory are all 0, the updater will still
            // Find the update directory has been InitialState.
            if (e.FileSize > 0)
            {
                UpdateStatus = Status.UpdateFound;
                // Three fields for display, like CurrentVersion; CheckUpdateFinished compares all fields.
                Version = e.Version.ToString(3);
                m_updateVersion = e.Version.ToString();
                Published = e.PostedDate.ToString(CultureInfo.CurrentCulture);
                // Bytes to MiB: 5242880 bytes gives 5.0, which is then formatted with the
                // culture's fixed-point default.
                Double size = e.FileSize / 1048576.0;
                Size = String.Format("{0:F} MB", size);
            }
            else
            {
                // A size of zero or less is treated as no update and is only logged.
                UpdateStatus = Status.NoUpdateAvailable;
                
                Log.Warning("Ignored update package - version:{0} date:{1} size:{2}", e.Version, e.PostedDate, e.FileSize);
            }
        }

        /// <summary>
        /// Does nothing while the updater is busy.
        /// </summary>
        public void CheckForUpdateAsync()
        {
            if (IsBusy)
            {
                return;
            }

            UpdateStatus = Status.Checking;
            try
            {
                m_updater.CheckForUpdateAsync();
            }
            catch (Exception e)
            {
                // CancelAsync sets Idle and HandleException then sets Error. Swapping the two
                // calls would leave the status at Idle.
                CancelAsync();
                HandleException(e, ErrorType.CheckError);
            }

        }

        public void CancelAsync()
        {
            // Idle is set before cancelling, so the Cancelled completion that follows has nothing
            // to change.
            UpdateStatus = Status.Idle;
            if (IsBusy)
            {
                m_updater.CancelAsync();
            }
        }

        public void ApplyUpdate()
        {

            // Ignored while a check or download is running.
            if (IsBusy)
            {
                return;
            }
            
            try
            {
                m_updater.ApplyUpdate();
            }
            catch (Exception e)
            {
                HandleException(e, ErrorType.UpdateError);
            }
        }

        private void DownloadUpdateAsync()
        {
            if (IsBusy)
            {
                return;
            }

            // When called from CheckForUpdateCompleted, which already set Downloading, this raises
            // a second Downloading notification.
            UpdateStatus = Status.Downloading;
            try
            {
                // The task is not awaited. Only exceptions thrown synchronously by the call reach
                // this catch.
                m_updater.DownloadUpdateAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                CancelAsync();
                HandleException(e, ErrorType.DownloadError);
            }
        }

    }
}
