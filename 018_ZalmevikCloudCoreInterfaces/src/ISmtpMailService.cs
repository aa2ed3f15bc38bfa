/*
 * Sends a mail message through the given SMTP host and port, with further options carried in a
 * DataEntity.
 */
using System.ServiceModel;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces.Mail;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface ISmtpMailService
    {
        void Send(string host, int port, DataEntity options, MailMessage message);
    }
}
