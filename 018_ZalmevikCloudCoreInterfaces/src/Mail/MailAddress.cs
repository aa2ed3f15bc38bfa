namespace Zalmevik.Cloud.Core.Interfaces.Mail
{
    /// <summary>
    /// This class represents an email address
    /// </summary>
    public class MailAddress
    {
        /// <summary>
        ///  Email address
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Display Name of the email address
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public MailAddress() : this(string.Empty, string.Empty) { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="address">Email address</param>
        public MailAddress(string address) : this(address, string.Empty) { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="address">Email address</param>
        /// <param name="displayName">Display Name</param>
        public MailAddress(string address, string displayName)
        {
            // Parameters are stored as given; the address is not checked until ToMailMessage
            // builds a System.Net.Mail.MailAddress.
            this.Address = address;
            this.DisplayName = displayName;
        }
    }
}
