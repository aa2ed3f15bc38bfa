using System;
using System.Collections.Generic;
using System.Windows;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// The ViewModel for ServicePage: the services this computer can be connected to (the ones not
    /// connected yet); connecting one closes the page with true.
    /// </summary>
    internal class ServicePage : ViewModelBase
    {
        public ServicePage()
        {
            var items = new List<IServiceOption>();
            if (!IdentityService.IsConnected())
            {
                items.Add(new IdentityServiceOption() { Id = "Identity", Type = ServiceType.Identity, Name = "Identity Services platform", Description = "Enroll this computer to a cloud tenant." });
            }
            if (!ZoneService.IsConnected())
            {
                items.Add(new ZoneServiceOption() { Id = "Zone", Type = ServiceType.Zone, Name = "Privilege Elevation Service", Description = "Join this computer to a zone." });
            }
            if (!AuditService.IsConnected())
            {
                items.Add(new AuditServiceOption() { Id = "Audit", Type = ServiceType.Audit, Name = "Auditing and Monitoring Service", Description = "Audit this computer with an installation." });
            }
            Items = items;
            ConnectCommand = new Command(c => Connect(c as IServiceOption ?? SelectedItem));
        }

        public IList<IServiceOption> Items { get; private set; }
        public IServiceOption SelectedItem { get; set; }
        public Command ConnectCommand { get; protected set; }
        public Action<bool> CloseAction { get; set; }
        public Window Parent { get; set; }

        private void Connect(IServiceOption option)
        {
            if (option == null) return;
            bool? ret = option.Connect(Parent);
            if (ret == true && CloseAction != null)
            {
                CloseAction(true);
            }
        }
    }
}
