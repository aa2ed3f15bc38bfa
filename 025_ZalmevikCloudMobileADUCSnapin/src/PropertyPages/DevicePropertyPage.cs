using System;
using System.ComponentModel;
using System.DirectoryServices;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    /// <summary>
    ///     Computer Property page to view device basic info
    /// </summary>
    public partial class DevicePropertyPage : PropertyPage
    {
        /// <summary>
        /// The page is offered only for computer objects; the comparison ignores case.
        /// </summary>
        private const string OBJECTCLASS = "computer";
        private readonly DevicePropertyPanel m_devicePropertyPanel;

        private BackgroundWorker m_loadWorker;

        /// <summary>
        ///     Creates the <see cref="DevicePropertyPage" /> with specified ADsPath and ObjectClass
        /// </summary>
        /// <param name="adsPath">
        ///     Specified ADsPath
        /// </param>
        /// <param name="objectClass">
        ///     Specified ObjectClass
        /// </param>
        /// <returns>
        ///     The <see cref="DevicePropertyPage" /> instance created with ADsPath and ObjectClass,
        ///     <code>
        ///         null reference
        ///     </code>
        ///     if the specified objectClass is not "computer"
        /// </returns>
        public static DevicePropertyPage CreatePage(string adsPath, string objectClass)
        {
            if (!OBJECTCLASS.Equals(objectClass, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            using (var de = ADHelper.GetDirectoryEntryFromSpecifiedDC(adsPath))
            {
                return CreatePage(de);
            }
        }

        /// <summary>
        ///     Creates the <see cref="DevicePropertyPage" /> with specified <see cref="DirectoryEntry" />
        /// </summary>
        /// <param name="de">
        ///     Specified DirectoryEntry
        /// </param>
        /// <returns>
        ///     The <see cref="DevicePropertyPage" /> instance created with DirectoryEntry,
        ///     <code>
        ///         null reference
        ///     </code>
        ///     if the specified objectClass is not "computer"
        /// </returns>
        public static DevicePropertyPage CreatePage(DirectoryEntry de)
        {
            if (!OBJECTCLASS.Equals(de.SchemaClassName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var computer = new Computer(de);
            // Non-iOS computers get no page, and callers treat null as not applicable.
            if (!computer.IsiOS)
            {
                return null;
            }
            // Only the DN and OS are kept; the directory entry is disposed by the caller after
            // this returns.
            return new DevicePropertyPage(computer.DN.ToString(), computer.OS);
        }

        /// <summary>
        ///     Creates the <see cref="DevicePropertyPage" /> with specified Directory computer
        /// </summary>
        /// <param name="adComputer">
        ///     Specified Directory computer
        /// </param>
        /// <returns>
        ///     The <see cref="DevicePropertyPage" /> instance created with AD computer,
        ///     <code>
        ///         null reference
        ///     </code>
        ///     if the specified computer is not iOS
        /// </returns>
        public static DevicePropertyPage CreatePage(DirectoryObject adComputer)
        {
            // This overload skips the class check and relies on the caller passing a computer
            // object.
            var computer = new Computer(adComputer);
            if (!computer.IsiOS)
            {
                return null;
            }

            return new DevicePropertyPage(adComputer.DN.ToString(), computer.OS);
        }

        private DevicePropertyPage(string computerDn, string os)
        {
            this.InitializeComponent();
            this.ComputerDn = computerDn;
            this.OS = os;

            // The OS match is exact and case sensitive; any other value, including other
            // spellings, gets the Android panel. A null OS throws here.
            if (this.OS.Equals("iOS")||this.OS.Equals("OS X"))
            {
                this.m_devicePropertyPanel = new iOSDevicePropertyPanel();
            }
            else
            {
                this.m_devicePropertyPanel = new AndroidDevicePropertyPanel();
            }

            this.m_devicePropertyPanel.Anchor = System.Windows.Forms.AnchorStyles.Left
                                                | System.Windows.Forms.AnchorStyles.Right
                                                | System.Windows.Forms.AnchorStyles.Top
                                                | System.Windows.Forms.AnchorStyles.Bottom;

            // The panel goes in row 1, under the designer label in row 0.
            this.m_deviceLayout.Controls.Add(this.m_devicePropertyPanel, 0, 1);
        }

        public string ComputerDn { get; set; }

        public string OS { get; set; }

        /// <summary>
        ///     Override to start loading LoadWorker_DoWork in background
        /// </summary>
        /// <returns>
        ///     True for starting to load data
        /// </returns>
        protected override bool LoadData()
        {
            // A new worker is made on each load, so handlers are never attached twice to one
            // worker.
            this.m_loadWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            this.m_loadWorker.DoWork += this.LoadWorker_DoWork;
            this.m_loadWorker.RunWorkerCompleted += this.LoadWorker_RunWorkerCompleted;
            this.m_loadWorker.RunWorkerAsync(this.ComputerDn);

            return base.LoadData();
        }

        /// <summary>
        ///     Override to kill the background thread if it's busy
        /// </summary>
        /// <returns>
        ///     True for success
        /// </returns>
        protected override bool DisposeResources()
        {
            if (this.m_loadWorker != null && this.m_loadWorker.IsBusy)
            {
                // Cancellation is only a request and is checked only before the cloud call, so the
                // call itself still runs to the end.
                this.m_loadWorker.CancelAsync();
            }

            return base.DisposeResources();
        }

        private void LoadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run counts as failure, so e.Result, which throws when cancelled, is
            // never read.
            var succeed = !e.Cancelled;
            if (e.Error != null)
            {
                Log.Error("Error occurred when loading data: {0}", e.Error);
                MessageBox.ShowError(Resources.ERROR_GET_DEVICE, e.Error);
                succeed = false;
            }

            // On failure a null result is passed, and the panel still gets display data built from
            // the directory.
            var display = DevicePropertyHelper.GetDeviceDisplayInfo(succeed ? (GetDeviceActionResult)e.Result : null, this.ComputerDn);

            this.m_devicePropertyPanel.LoadData(display);
        }

        private void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The event may arrive off the UI thread; it is then marshalled straight to
            // LoadDataCompleted, past the handle check.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new RunWorkerCompletedEventHandler(this.LoadDataCompleted), new[] { sender, e });
                return;
            }

            // If the page was closed before the load finished, the result is dropped.
            if (!this.IsHandleCreated)
            {
                return;
            }

            this.LoadDataCompleted(sender, e);
        }

        private void LoadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var computerDn = (string)e.Argument;
            var worker = (BackgroundWorker)sender;
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            Log.Verbose("Loading device properties, ComputerDN = {0}", computerDn);

            using (var forest = ADForest.CreateInstance())
            {
                var computerName = DistinguishedName.Get(computerDn);
                using (var adComputer = forest.GetDirectoryObject(computerName))
                {
                    if (adComputer == null)
                    {
                        throw new ZalmevikException(string.Format(Resources.ERROR_COMPUTER_NOTFOUND, computerDn));
                    }

                    var computer = new Computer(adComputer);
                    var deviceId = computer.DeviceUDID;
                    var customerId = computer.CustomerId;

                    // An empty device ID means the cloud service cannot be asked, so it is raised
                    // as an error for the completed handler to show.
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        throw new ZalmevikException(string.Format(Resources.ERROR_DEVICE_UUID_CANNOT_GET, computerName.CanonicalName));
                    }

                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // The result is set inside the callback, so a failed call leaves e.Result
                    // unset and the error path is used.
                    InternalProxyClient.ExecuteCall<IiOSInternalProxy>(customerId, channel =>
                    {
                        var result = channel.GetDevice(deviceId);
                        e.Result = result;
                        return result;
                    });
                }
            }
        }
    }
}
