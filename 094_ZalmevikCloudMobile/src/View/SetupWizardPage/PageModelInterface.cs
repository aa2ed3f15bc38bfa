namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Validation status for UserMonitorValidationModel
    /// </summary>
    public enum UserMonitorValidationStatus
    {
        /// <summary>
        /// Unknown, no start
        /// </summary>
        Unknown,

        /// <summary>
        /// Currently work on validation, not result yet
        /// </summary>
        Validating,

        /// <summary>
        /// Determined Invalid
        /// </summary>
        Invalid,

        /// <summary>
        /// Determined Valid
        /// </summary>
        Valid,

        /// <summary>
        /// Not done yet, pending
        /// </summary>
        Pending,

        /// <summary>
        /// Not checked: the domain is not monitored
        /// </summary>
        Skipped
    }

    ///<summary>
    /// Interface to bind Date & Logic behind ConnectionTestPage
    /// </summary>
    public interface IConnectionTestModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Flag for automatically restarting the test
        /// </summary>
        bool IsAutoRestartTest { get; set; }

        /// <summary>
        /// Flag to describe it must valid
        /// </summary>
        bool? Succeeded { get; set; }

        /// <summary>
        /// Result of tests, there may be multiple results per routine.
        /// </summary>
        IDictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>> Results { get; set; }

        /// <summary>
        /// Failure message will be shown on UI
        /// </summary>
        string FailureMessage { get; set; }

        /// <summary>
        /// Failure exception
        /// </summary>
        System.Exception FailureException { get; set; }
    }

    ///<summary>
    /// Interface to bind Date & Logic behind DisplaySpecifierPage
    /// </summary>
    public interface IDisplaySpecifierModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Enable specify-user is requested or not
        /// </summary>
        bool UserEnabled { get; set; }

        /// <summary>
        /// from windows identity
        /// </summary>
        bool UseCurrentUser { get; set; }

        /// <summary>
        /// client may enter name in Domain\samAccount format
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// entered password
        /// </summary>
        string Password { get; set; }
    }

    ///<summary>
    /// Interface to bind Date & Logic behind MobileSettingPage
    /// </summary>
    public interface IMobileSettingModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rather show this page or not, since this page would be removed when launch reset tool
        /// </summary>
        bool RequiredToShow { get; set; }

        /// <summary>
        /// Whether enable the ConfigMobile option
        /// </summary>
        bool UserEnabled { get; set; }

        /// <summary>
        /// enrollment container setting
        /// </summary>
        IList<string> EnrollmentContainers { get; set; }
    }


    ///<summary>
    /// Interface to bind Date & Logic behind SaveAdminCredentialPage
    /// </summary>
    public interface IZalmevikAccountModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Zalmevik user name
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Zalmevik password
        /// </summary>
        string Password { get; set; }
    }

    ///<summary>
    /// Interface to bind Date & Logic behind TenanSelectionPage
    /// </summary>
    public interface ITenantSelectionModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rather show this page or not, since this page would be removed when launch reset tool
        /// </summary>
        bool RequiredToShow { get; set; }

        /// <summary>
        /// Binding to UI
        /// </summary>
        IList<string> AvailableIds { get; set; }

        /// <summary>
        /// Tenant ID of selection
        /// </summary>
        string SelectedId { get; set; }
    }

    ///<summary>
    /// Interface to bind Date & Logic behind UserMonitorPage
    /// </summary>
    public interface IUserMonitorModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Per-domain user monitor settings shown on the page, one entry per domain. Filled by
        /// Initialize, so read it only after that task completes; before then it may be empty or
        /// unset. Initialize returns a Task because loading the domains can take a long time and
        /// must not block the wizard UI thread; callers should await it rather than block on it
        /// from the UI thread, or the form can hang.
        /// </summary>
        IEnumerable<UserMonitorPerDomainSettings> Domains { get; set; }

        // Initialize data, since it'll take long time so need async.
        Task Initialize();
    }

    /// <summary>
    /// Interface to bind Date & Logic behind WebProxyPage
    /// </summary>
    public interface IWebProxyPageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Server address
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// Server port
        /// </summary>
        int Port { get; set; }

        /// <summary>
        /// account name
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// password
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Whether user enables the web proxy settings
        /// </summary>
        bool UserEnabled { get; set; }
    }

    ///<summary>
    /// On-Prem admin account page
    /// </summary>
    public interface IOnPremAdminAccountPageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// administrator user name
        /// </summary>
        string adminUser { get; set; }

        /// <summary>
        /// administrator password
        /// </summary>
        string adminPassword { get; set; }

        /// <summary>
        /// Service URL
        /// </summary>
        string ServiceUrl { get; set; }
    }

    ///<summary>
    /// Reservation Code page
    /// </summary>
    public interface IReservationCodePageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// administrator user name
        /// </summary>
        string adminUser { get; set; }

        /// <summary>
        /// administrator password
        /// </summary>
        string adminPassword { get; set; }

        /// <summary>
        /// Service URL
        /// </summary>
        string ServiceUrl { get; set; }
    }
}
