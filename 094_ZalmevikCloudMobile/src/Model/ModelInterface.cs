namespace Zalmevik.Cloud.Mobile.Model
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Model interface for IPhoneConfigForm
    /// </summary>
    internal interface IConfigMobileSettings
    {

        /// <summary>
        /// Gets a value indicating whether to use new proxyId from cloud.
        /// </summary>
        bool UseNewProxyId { get; }

        /// <summary>
        /// Gets or sets a value indicating whether mobile paclet is enable.
        /// </summary>
        bool EnableMobile { get; set; }

        /// <summary>
        /// Gets the list of enrollment groups for mobile paclet
        /// </summary>
        BindingList<EnrollmentGroup> EnrollmentGroups { get; }

        /// <summary>
        /// api to add new enrollment group
        /// </summary>
        /// <param name="owner">dialog owner</param>
        void AddEnrollmentGroup(IWin32Window owner);

        /// <summary>
        /// api to edit existed enrollment group
        /// </summary>
        /// <param name="owner">dialog owner</param>
        /// <param name="selected">object want to edit</param>
        void EditEnrollmentGroup(IWin32Window owner, EnrollmentGroup selected);

        /// <summary>
        /// Validate enrollment group and enrollment scope settings. Show error prompt with details.
        /// </summary>
        /// <returns>Whether it passed validation.</returns>
        bool ValidateEnrollmentGroups();

        /// <summary>
        /// Raised when a property value changes
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Model interface for FinishForm
    /// </summary>
    internal interface IFinishSettings
    {
        /// <summary>
        /// flag when any warning has been detected
        /// </summary>
        bool HasWarning { get; }

        /// <summary>
        /// error reason for current setting has problem
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Raised when a property value changes
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
