using System;
using Zalmevik.WinAgent.ServiceConfig.View;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// ViewModel for zone (privilege elevation) service
    /// </summary>
    public class ZoneServiceOption : ViewModelBase, IServiceOption
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ServiceType Type { get; set; }

        public string ImagePath
        {
            get { return "Images/zone.jpg"; }
        }

        /// <summary>
        /// Open zone setting window for user
        /// </summary>
        public bool? Connect(System.Windows.Window parent)
        {
            View.ZonePage dlg = new View.ZonePage();
            dlg.Owner = parent;
            using (new CurrentActiveWindow(dlg))
            {
                return dlg.ShowDialog();
            }
        }
    }
}
