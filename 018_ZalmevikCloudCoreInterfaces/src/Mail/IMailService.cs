namespace Zalmevik.Cloud.Core.Interfaces.Mail
{
    /// <summary>
    /// The interface definition for IMailServices.
    /// </summary>
    public interface IMailService
    {
        /// <summary>
        /// Send a <see cref="IMailMessage"/> message.
        /// </summary>
        /// <param name="msg">The mail message.</param>
        void Send(IMailMessage msg);

        /// <summary>
        /// Send a <see cref="IMailMessage"/> message and suppress any exceptions thrown.
        /// </summary>
        /// <param name="msg">The mail message.</param>
        /// <param name="supressExceptions">If true, exceptions encountered when sending are suppressed. If false, exceptions will be thrown as expected.</param>
        void Send(IMailMessage msg, bool supressExceptions);
    }
}
