using System;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// One connected service in the main page's list (identity, zone or audit): what it is, where it
    /// is connected to, its status and the disconnect/settings commands of its row.
    /// </summary>
    public abstract class ServiceControlBase : ViewModelBase
    {
        protected const string ZoneServiceName = "Privilege Elevation Service";
        protected const string ZoneServiceDescConnected = "This computer is joined to a zone.";
        protected const string AuditServiceName = "Auditing and Monitoring Service";
        protected const string AuditServiceDescConnected = "This computer is audited by an installation.";
        protected const string IdentityServiceName = "Identity Services platform";
        protected const string IdentityServiceDescConnected = "This computer is enrolled to a cloud tenant.";

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string ImagePath { get; }
        public abstract ServiceType Type { get; }
        public abstract bool IsGPControlled { get; }
        public virtual bool AllowDisconnect { get { return true; } }

        /// <summary>
        /// Where the service is connected to (zone, installation or tenant host)
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Id of the connection (zone guid, installation id or tenant url)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The service this one depends on (identity on the zone it takes its tenant from)
        /// </summary>
        public ServiceControlBase DependTo { get; set; }

        public Command DisconnectCommand { get; protected set; }
        public Command SettingsCommand { get; protected set; }

        /// <summary>
        /// Called by the main page when a disconnect starts and ends
        /// </summary>
        public Action StartServiceDisconnect { get; set; }
        public Action EndServiceDisconnect { get; set; }

        private bool m_isBusy;
        public bool IsBusy {
            get { return m_isBusy; }
            set {
                m_isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private string m_status;
        public string Status {
            get { return m_status; }
            set {
                m_status = value;
                OnPropertyChanged("Status");
            }
        }

        private string m_statusImagePath;
        public string StatusImagePath {
            get { return m_statusImagePath; }
            set {
                m_statusImagePath = value;
                OnPropertyChanged("StatusImagePath");
            }
        }
    }
}
