using System.DirectoryServices;
using System.Runtime.InteropServices;

using Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.AducPropertyPages
{
    /// <summary>
    /// AducAssignedDevicesPage
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId(PROG_ID)]
    [GuidAttribute(GUID)]
    public class AducAssignedDevicesPage : AducPropertyPageBase
    {
        private const string GUID = "10A95C31-7D95-4902-B25D-FA356384341B";
        private const string PROG_ID = "Zalmevik.Cloud.Mobile.ADUC.Snapin.AducPropertyPages.AducAssignedDevicesPage";
        /// <summary>
        /// This flag is separate from the device page's flag, so each class attaches its own
        /// handler once per process.
        /// </summary>
        private static bool m_isLoaded = false;

        /// <summary>
        /// Reference: http://msdn.microsoft.com/en-us/library/cc219371.aspx
        /// </summary>
        /// <param name="entries"></param>
        protected override void AddPages(DirectoryEntry[] entries)
        {
            var fac = PropertyPageFactory.GetFactory<AssignedDevicesPage>();

            //If we don’t skip the ‘archive’ property page in AddPages method, we will see ‘attribute is single valued, but more than one attributes specified in list’ error.
            if (!m_isLoaded)
            {
                // The page is cancelled for senders that implement IExtendPropertySheet, as the
                // note above explains.
                fac.AddPageValidating += (s, e) => { e.Cancel = s is Zalmevik.Garratia.Windows.MMCLib.IExtendPropertySheet; }; // https://msdn.microsoft.com/en-us/library/windows/desktop/bb773354(v=vs.85).aspx
                m_isLoaded = true;
            }

            // Only the first selected object is used. It is null when no object could be read or
            // its refresh failed.
            var entry = entries != null ? entries[0] : null;
            fac.AddPage(this,
                        () => AssignedDevicesPage.CreatePage(entry),
                        p => { AddPage(p); },
                        Resx.GetString(() => Properties.Resources.ASSIGNED_DEVICES_PAGE_TITLE),
                        // For a OU, entry is null, then it has no this page. But for a group, entry is not null, it has this page.
                        () =>
                        {
                            return (entry != null) ? false : true;
                        });
        }
    }
}
