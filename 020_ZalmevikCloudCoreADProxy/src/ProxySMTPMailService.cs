/*
 * Sends a mail message over SMTP using host, port and options taken from a DataEntity, trying up
 * to the configured retry count. Each attempt builds, configures and disposes its own SmtpClient
 * and records a per-attempt failure counter on error. If every attempt fails, the last exception
 * is rethrown.
 */
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.Interfaces.Mail;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using System.Net;
using System.Net.Mail;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public class ProxySMTPMailService : CloudOnlyRpcController, ISmtpMailService
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ProxySMTPMailService");

        /// <summary>
        /// The delivery method option must be an enum member name, for example "Network"; a name
        /// that does not parse throws inside Send's try and counts as a failed attempt.
        /// </summary>
        private void SetParams(SmtpClient client, string host, int port, DataEntity options)
        {
            client.Host = host;
            client.Port = port;

            client.EnableSsl = options.Get<bool>(SmtpOptionFields.EnableSsl);
            string DeliveryMethod = options.Get(SmtpOptionFields.SmtpDeliveryMethod);
            client.DeliveryMethod = (SmtpDeliveryMethod)System.Enum.Parse(typeof(SmtpDeliveryMethod), DeliveryMethod);

            string username = options.Get(SmtpOptionFields.UserName);
            string password = options.Get(SmtpOptionFields.Password);
            client.Credentials = new NetworkCredential(username, password);
        }
        /// <summary>
        /// Send to the SMTP mail server through the local connector
        /// </summary>
        public void Send(string host, int port, DataEntity options, Zalmevik.Cloud.Core.Interfaces.Mail.MailMessage message)
        {
            // Convert to mime
            System.Net.Mail.MailMessage mime = message.ToMailMessage();

            // Get the number of tries
            int max_tries = options.Get<int>(SmtpOptionFields.MaxRetires);
            // The loop pre-increments, so a max_tries of 3 makes attempts 1, 2 and 3. A max_tries
            // of 0 or less makes no attempt and returns without error.
            int num_tries = 0;
            System.Exception last_failure = null;
            while (++num_tries <= max_tries) 
            {
                try
                {
                    // Parameters are applied inside the per-attempt block, so option errors are
                    // retried like send errors.
                    using (SmtpClient client = new SmtpClient())
                    {
                        Zalmevik.Dravonex.Core.Diagnostics.Navel.LintBall.Build("Core").
                                        Get("SMTPMail/Send").Drop(() => {
                            SetParams(client, host, port, options);

                            // send the email (connection will be done on behalf of host)
                            s_logger.DebugFormat("Sending SMTP mail via connector {0}:{1}", client.Host, client.Port);
                            client.Send(mime);
                        });
                        // Cleared after a success so that failures from earlier attempts are not
                        // thrown after the loop.
                        last_failure = null;
                        break;
                    }
                } catch (System.Exception ex) {
                    // The counter name carries the attempt number, so a failure on the second try
                    // increments "SMTPMail/Failures/Try2".
                    Zalmevik.Dravonex.Core.Diagnostics.Navel.LintBall.Build("Core").
                                    Get("SMTPMail/Failures/Try" + num_tries, Zalmevik.Dravonex.Core.Diagnostics.Navel.Lint.Style.INCREMENTING).Deposit();
                    s_logger.WarnFormat("Failed {0} times to send email via connector due to: {1}", num_tries, ex);
                    last_failure = ex;
                }
            }

            if (last_failure != null) {
                throw last_failure;
            }
        }
    }
}
