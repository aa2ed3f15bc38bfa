/*
 * Adds the device pages to the property sheet for a directory object selected in the console. The
 * base class reads the selection and passes the entries here, and only the first entry is used.
 * The device property page is always offered through its factory. The installed-apps page is also
 * offered unless the device flavor carries either SSO flag. Validation handlers are attached to
 * the shared factories only on the first call in the process, guarded by a static flag.
 */
using System.DirectoryServices;
using System.Runtime.InteropServices;

using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.AducPropertyPages
{
    /// <summary>
    /// AducDevicePropertyPage
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId(PROG_ID)]
    [GuidAttribute(GUID)]
    public class AducDevicePropertyPage : AducPropertyPageBase
    {
        private const string GUID = "F79FD49B-5C9E-440F-BD54-ECD6FDBFB30A";
        private const string PROG_ID = "Zalmevik.Cloud.Mobile.ADUC.Snapin.AducPropertyPages.AducDevicePropertyPage";
        /// <summary>
        /// Static, so it is shared by every instance and stays true for the life of the process
        /// once set.
        /// </summary>
        private static bool m_isLoaded = false;

        /// <summary>
        /// Reference: http://msdn.microsoft.com/en-us/library/cc219371.aspx
        /// </summary>
        /// <param name="entries"></param>
        protected override void AddPages(DirectoryEntry[] entries)
        {
            var fac1 = PropertyPageFactory.GetFactory<DevicePropertyPage>();
            var fac2 = PropertyPageFactory.GetFactory<DeviceInstalledAppsPage>();

            // In DevicePropertyPage we need IExtendPropertySheet2 interface to make progress dialog;
            // However managed c# also object support this interface, we must skip it for DevicePropertyPage and DeviceInstalledAppsPage
            if (!m_isLoaded)
            {
                // Each time the factory validates a page, the add is cancelled when the sender
                // implements IExtendPropertySheet; the same rule is applied to both factories.
                fac1.AddPageValidating += (s, e) => { e.Cancel = s is Zalmevik.Garratia.Windows.MMCLib.IExtendPropertySheet; }; // https://msdn.microsoft.com/en-us/library/windows/desktop/bb773354(v=vs.85).aspx
                fac2.AddPageValidating += (s, e) => { e.Cancel = s is Zalmevik.Garratia.Windows.MMCLib.IExtendPropertySheet; };
                m_isLoaded = true;
            }

            // A null array gives a null entry, and entries[0] can itself be null when the base
            // class failed to refresh that object.
            var entry = entries != null ? entries[0] : null;

            // For personal device, skip the Installed-Apps page.
            bool isPersonal = false;
            // With no entry, the flavor cannot be read, so the installed-apps page is still
            // offered.
            if (entry != null)
            {
                var flavor = Computer.GetDeviceFlavor(entry);
                // Either flag is enough, so a device that has both flavors is also treated as
                // personal.
                if (flavor.HasFlag(Computer.Flavor.ZalmevikSSO) || flavor.HasFlag(Computer.Flavor.QuavilorSSO))
                {
                    isPersonal = true;
                }
            }

            // The final delegate returns true only when entry is null.
            fac1.AddPage(this,
                        () => DevicePropertyPage.CreatePage(entry),
                        AddPage,
                        Resx.GetString(() => Resources.DEVICE_PROPERTY_PAGE_TITLE),
                        () => { return (entry != null) ? false : true; });

            // Evaluated after the device page is queued, so that page is offered even for personal
            // devices.
            if (!isPersonal)
            {
                fac2.AddPage(this,
                            () => DeviceInstalledAppsPage.CreatePage(entry),
                            AddPage,
                            Resx.GetString(() => Resources.DEVICE_INSTALLED_APPS_PAGE_TITLE),
                            () => { return (entry != null) ? false : true; });
            }
        }

    }
}
