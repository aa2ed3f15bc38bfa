/*
 * Opens the standard property sheet for one selected device. The device is found in the directory
 * by its DN, and the sheet may include a second page listing installed apps. Each page is created
 * through PropertyPageFactory, and its sheet-page handle is collected in a list. PropSheetHost.Run
 * is called only from inside the factory callbacks, after the last needed page has been added. If
 * the directory lookup fails, an error is shown and logged, and no sheet opens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages;
using Zalmevik.Cloud.Mobile.ProxyClient;
using CfwDirEntry = Zalmevik.Garratia.DirectoryServices.DirectoryObject;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class PropertyPage : ContextMenuItem
    {
        /// <summary>
        /// The selection this item acts on; only its last element is ever used.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;
        /// <summary>
        /// The parent control, passed to both the page factory and the sheet host.
        /// </summary>
        private readonly Control m_control;

        #region constructor/destructor

        public PropertyPage(IEnumerable<Computer> selectedItems, Control control)
        {
            m_selectedItems = selectedItems;
            m_control = control;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Properties.Resources.MENUITEM_PROPERTIES; }
        }
        public override string Desc
        {
            get { return Properties.Resources.MENUDESC_PROPERTIES; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Walks the whole selection and keeps the last item. For two selected devices A then B,
        /// the sheet opens for B. An empty selection leaves null, which the static overload turns
        /// into a silent return.
        /// </summary>
        public override void Invoke()
        {
            Computer computer = null;
            foreach (var item in m_selectedItems)
            {
                computer = item;
            }

            Invoke(computer, m_control);
        }

        public static void Invoke(Computer computer, Control control)
        {
            // A missing device or parent control means there is nothing to show, so it returns
            // without connecting to the directory.
            if (computer == null || control == null)
                return;

            // The forest must be connected before GetDirectoryObject can look up the DN.
            using (var adForest = ADForest.CreateInstance())
            {
                adForest.Connect();
                // A null result means the DN was not found; that case goes to the error branch
                // below.
                using (var adComputer = adForest.GetDirectoryObject(computer.DN))
                {
                    if (adComputer != null)
                    {
                        using (var host = new PropSheetHost(adForest, control))
                        {
                            // Page handles are collected in the order they are created. The device
                            // page is always first, so pages[0] is the start page given to Run.
                            var pages = new List<IntPtr>();

                            // device property page
                            PropertyPageFactory.GetFactory<DevicePropertyPage>().AddPage(control,
                                () => DevicePropertyPage.CreatePage(adComputer.DirectoryEntry),
                                p =>
                                {
                                    // The device page is added before any other, which keeps it at
                                    // index 0.
                                    pages.Add(p.PropSheetPage);

                                    var flavor = Computer.GetDeviceFlavor(adComputer.DirectoryEntry);
                                    // The installed-apps page is added only when the device has
                                    // neither SSO flavor flag; devices with either flag get a
                                    // one-page sheet.
                                    if (!flavor.HasFlag(Computer.Flavor.ZalmevikSSO) &&
                                        !flavor.HasFlag(Computer.Flavor.QuavilorSSO))
                                    {
                                        PropertyPageFactory
                                            .GetFactory<DeviceInstalledAppsPage>().AddPage(control, () => DeviceInstalledAppsPage.CreatePage(adComputer.DirectoryEntry), (p2) =>
                                            {
                                                pages.Add(p2.PropSheetPage);
                                                // Run is called only after the second page is in the
                                                // list, so the sheet opens with both pages.
                                                host.Run(adComputer.NativeObject, pages, pages[0]);
                                            }, Properties.Resources.DEVICE_INSTALLED_APPS_PAGE_TITLE);
                                    }
                                    else
                                    {
                                        // With a single page, Run starts from that same page.
                                        host.Run(adComputer.NativeObject, pages, pages[0]);
                                    }
                                }, Resx.GetString(() => Properties.Resources.DEVICE_PROPERTY_PAGE_TITLE));
                        }
                    }
                    else
                    {
                        // The same formatted text with the DN is shown to the user and written to
                        // the log.
                        Zalmevik.Garratia.Windows.MessageBox.ShowError(string.Format(Properties.Resources.ERROR_COMPUTER_NOTFOUND, computer.DN));
                        Log.Error(string.Format(Properties.Resources.ERROR_COMPUTER_NOTFOUND, computer.DN));
                    }
                }
            }
        }

        #endregion
    }
}
