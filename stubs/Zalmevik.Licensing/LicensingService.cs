// Stand-in for the client of the Zalmevik Licensing Service, the service that keeps the installed
// licences and counts the computers that use them; a computer asks it for a licence before it
// joins a zone. Neither the service nor any licence is on these machines: every request is refused.

namespace Zalmevik.Licensing
{
    /// <summary>
    /// The licensing service's answer to a computer's licence request
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>A licence of the type is the computer's.</summary>
        Licensed,
        /// <summary>More computers use the type than are licensed, within the allowed capacity.</summary>
        OverLicensed,
        /// <summary>The licences in use exceed the allowed capacity: no new computer is licensed.</summary>
        CapacityExceeded,
        /// <summary>No valid licence of the type was found for the computer.</summary>
        NoLicense
    }

    public static class LicensingService
    {
        /// <summary>
        /// Asks the licensing service for a licence of the given type ("Workstation" or "Server")
        /// for the computer, to join a zone of the domain.
        /// </summary>
        public static LicenseStatus RequestComputerLicense(string domain, string computerName, string licenseType)
        {
            // No licensing service answers here, so no licence is found.
            return LicenseStatus.NoLicense;
        }
    }
}
