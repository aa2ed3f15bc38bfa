using System.Collections.Generic;
using System.Net.Mail;

namespace Zalmevik.Cloud.Core.Interfaces.Mail
{
    /// <summary>
    /// The interface definition for a mail message.
    /// </summary>
    public interface IMailMessage
    {
        /// <summary>
        /// Gets or sets the mail message sender.
        /// </summary>
        MailAddress From { get; set; }

        /// <summary>
        /// Gets or sets the mail message destination address(es).
        /// </summary>
        IList<MailAddress> To { get; set; }

        /// <summary>
        /// Gets or sets the mail message destination carbon copy (Cc) address(es).
        /// </summary>
        IList<MailAddress> Cc { get; set; }

        /// <summary>
        /// Gets or sets the mail message destination blind carbon copy (Bcc) address(es).
        /// </summary>
        IList<MailAddress> Bcc { get; set; }

        /// <summary>
        /// Gets or sets the mail message's "Reply-To" address(es).
        /// </summary>
        IList<MailAddress> ReplyTo { get; set; }
        
        /// <summary>
        /// Gets or sets the message subject.
        /// </summary>
        string Subject { get; set; }

        /// <summary>
        /// Gets or sets the message's HTML-encoded body.
        /// </summary>
        string Html { get; set; }

        /// <summary>
        /// Gets or sets the message's plain text body.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets or sets the message's headers. THIS FEATURE IS NOT SUPPORTED BY SENDGRID. INCLUDING HEADERS IN YOUR EMAIL WILL CAUSE THE MESSAGE FAIL TO OPEN ON MOST DEVICES!
        /// </summary>
        IList<KeyValuePair<string, string>> Headers { get; set; }

        /// <summary>
        /// Gets or sets the list of attachments for the message.
        /// </summary>
        IList<Attachment> Attachments { get; set; }

        /// <summary>
        /// Gets or sets the collection of categories for the message. THIS FEATURE IS NOT SUPPORTED BY SENDGRID OR AZURE. INCLUDING CATEGORIES IN YOUR EMAIL HAS NO EFFECT!
        /// </summary>
        IList<string> Categories { get; set; }

        /// <summary>
        /// Converts the <see cref="IMailMessage"/> to a <see cref="MailMessage"/>.
        /// </summary>
        /// <returns>The converted mail message.</returns>
        /// <remarks>
        /// If multiple recipients are in <see cref="Cc"/> or <see cref="Bcc"/> then 
        /// they are each added to their corresponding MailMessage address collection.
        /// </remarks>
        System.Net.Mail.MailMessage ToMailMessage();
    }
}
