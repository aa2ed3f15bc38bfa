using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace Zalmevik.Cloud.Core.Interfaces.Mail
{
    /// <summary>
    /// This class represents an Mail message to be sent to a list of mail recipients
    /// </summary>
    public class MailMessage : IMailMessage
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="from">Mail address of the sender</param>
        /// <param name="to">List of mail addresses for the recipients</param>
        /// <param name="cc">List of mail addresses for the CC recipients</param>
        /// <param name="bcc">List of mail addresses for the BCC recipients</param>
        /// <param name="subject">Mail subject</param>
        /// <param name="html">Mail content in Html format</param>
        /// <param name="text">Mail content in Text format</param>
        public MailMessage(MailAddress from, IList<MailAddress> to, IList<MailAddress> cc, IList<MailAddress> bcc,
            string subject, string html, string text)
            : this()
        {
            // Null recipient lists become empty lists, so the Add methods and GetRecipients never
            // run on null.
            this.From = from;
            this.To = to ?? new List<MailAddress>();
            this.Cc = cc ?? new List<MailAddress>();
            this.Bcc = bcc ?? new List<MailAddress>();
            this.Subject = subject;
            this.Text = text;
            this.Html = html;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public MailMessage()
        {
            // The null checks always pass here, because nothing has set the properties before this
            // constructor runs.
            if (this.To == null)
            {
                this.To = new List<MailAddress>();
            }
            if (this.Cc == null)
            {
                this.Cc = new List<MailAddress>();
            }
            if (this.Bcc == null)
            {
                this.Bcc = new List<MailAddress>();
            }

            this.ReplyTo = new List<MailAddress>();
            this.Headers = new List<KeyValuePair<string, string>>();
            this.Categories = new List<string>();
            this.Attachments = new List<Attachment>();
            this.LinkedResources = new List<LinkedResource>();
        }
        #endregion

        /// <summary>
        /// Mail address of the sender
        /// </summary>
        public MailAddress From { get; set; }

        /// <summary>
        /// List of addresses for the recipients.
        /// </summary>
        public IList<MailAddress> To { get; set; }

        /// <summary>
        /// List of short addresses for the CC recipients
        /// </summary>
        public IList<MailAddress> Cc { get; set; }

        /// <summary>
        /// List of short addresses for the BCC recipients.
        /// </summary>
        public IList<MailAddress> Bcc { get; set; }

        /// <summary>
        /// List of reply-to recipients.
        /// </summary>
        public IList<MailAddress> ReplyTo { get; set; }

        /// <summary>
        /// Mail subject
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Mail content in html format
        /// </summary>
        public string Html { get; set; }

        /// <summary>
        /// Mail content in text format
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Extra headers as an ordered list, so the same header name can appear more than once.
        /// </summary>
        public IList<KeyValuePair<string, string>> Headers { get; set; }

        /// <summary>
        /// List of Attachments
        /// </summary>
        public IList<Attachment> Attachments { get; set; }

        /// <summary>
        /// Categories are not used by ToMailMessage.
        /// </summary>
        public IList<String> Categories { get; set; }

        /// <summary>
        /// Embedded resources, which are attached only to the HTML view.
        /// </summary>
        public IList<LinkedResource> LinkedResources { get; set; } 

        /// <summary>
        /// Add a recipient to the To list
        /// </summary>
        /// <param name="address">Recipient address</param>
        /// <param name="displayName">Display name</param>
        public void AddTo(string address, string displayName = null)
        {
            var recipient = new MailAddress(address, displayName);
            To.Add(recipient);
        }

        /// <summary>
        /// Add a recipient to the To list
        /// </summary>
        /// <param name="addresses">Recipient addresses</param>
        public void AddTo(IEnumerable<string> addresses)
        {
            if (addresses != null)
            {
                foreach (var address in addresses)
                {
                    // Null entries are skipped, but empty strings are added.
                    if (address != null)
                        AddTo(address); //add without display name.
                }
            }
        }

        /// <summary>
        /// Add a recipient to the Cc list
        /// </summary>
        /// <param name="address">Recipient address</param>
        /// <param name="displayName">Display name</param>
        public void AddCc(string address, string displayName = null)
        {
            var recipient = new MailAddress(address, displayName);
            Cc.Add(recipient);
        }

        /// <summary>
        /// Add a recipient to the CC list of the mail message
        /// </summary>
        /// <param name="addresses">Recipient addresses</param>
        public void AddCc(IEnumerable<string> addresses)
        {
            if (addresses != null)
            {
                foreach (var address in addresses)
                {
                    if (address != null)
                        AddCc(address); //add without display name.
                }
            }
        }

        /// <summary>
        /// Add a recipient to the Bcc list
        /// </summary>
        /// <param name="address">Recipient address</param>
        /// <param name="displayName">Display name</param>
        public void AddBcc(string address, string displayName = null)
        {
            var recipient = new MailAddress(address, displayName);
            Bcc.Add(recipient);
        }

        /// <summary>
        /// Add a recipient to the BCC list of the mail message
        /// </summary>
        /// <param name="addresses">Recipient addresses</param>
        public void AddBcc(IEnumerable<string> addresses)
        {
            if (addresses != null)
            {
                foreach (var address in addresses)
                {
                    if (address != null)
                        AddBcc(address); //add without display name.
                }
            }
        }

        /// <summary>
        /// Add an attachment to the mail message
        /// </summary>
        /// <param name="att">Attachment to add</param>
        public void AddAttachment(Attachment att)
        {
            Attachments.Add(att);
        }

        /// <summary>
        /// Add an attachment to the mail message
        /// </summary>
        /// <param name="filePath">The path of the file to be added to the mail message</param>
        /// <param name="mimeType">Optional mime type to use for the attachment</param>
        public void AddAttachment(string filePath, string mimeType = null)
        {
            Attachments.Add(new Attachment(filePath, mimeType));
        }

        /// <summary>
        /// Add an attachment to the mail message
        /// </summary>
        /// <param name="bytes">Bytes to be attached</param>
        /// <param name="name">Attachment name</param>
        /// <param name="mimeType">Optional mime type to use for the attachment</param>
        /// <param name="fileName">Optional file name for the attachment</param>
        public void AddAttachment(byte[] bytes, string name = null, string mimeType = null, string fileName = null)
        {
            Attachments.Add(new Attachment(bytes, name, mimeType, fileName));
        }

        /// <summary>
        /// Add an attachment to the mail message
        /// </summary>
        /// <param name="contentStream">Stream containing the bytes to be attached</param>
        /// <param name="name">Attachment name</param>
        /// <param name="mimeType">Optional mime type to use for the attachment</param>
        /// <param name="fileName">Optional file name for the attachment</param>
        public void AddAttachment(System.IO.Stream contentStream, string name = null, string mimeType = null, string fileName = null)
        {
            Attachments.Add(new Attachment(contentStream, name, mimeType, fileName));
        }

        /// <summary>
        /// Retrieves all the email addresses from the To, CC and BCC lists.
        /// </summary>
        /// <returns>All the email addresses</returns>
        public IEnumerable<string> GetRecipients()
        {
            var to = To.ToList();
            var cc = Cc.ToList();
            var bcc = Bcc.ToList();
            // Union removes duplicates by object reference, not by address, so the same address in
            // To and Cc is returned twice unless both entries are the same object.
            return to.Union(cc.Union(bcc)).Select(address => address.Address);
        }

        /// <summary>
        /// Add additional headers
        /// </summary>
        /// <param name="headers">Headers to add</param>
        public void AddHeaders(IList<KeyValuePair<string, string>> headers)
        {
            // Throws when headers is null, unlike the recipient methods.
            foreach (var header in headers)
            {
                Headers.Add(header);
            }
        }

        /// <summary>
        /// Builds a System.Net.Mail message; From must not be null, and invalid addresses throw
        /// FormatException here.
        /// </summary>
        public System.Net.Mail.MailMessage ToMailMessage()
        {
            var message = new System.Net.Mail.MailMessage
            {
                From = new System.Net.Mail.MailAddress(this.From.Address, this.From.DisplayName),
                Subject = this.Subject,
            };

            Cc.ToList().ForEach(ma => message.CC.Add(new System.Net.Mail.MailAddress(ma.Address, ma.DisplayName)));
            Bcc.ToList().ForEach(ma => message.Bcc.Add(new System.Net.Mail.MailAddress(ma.Address, ma.DisplayName)));
            ReplyTo.ToList().ForEach(ma => message.ReplyToList.Add(new System.Net.Mail.MailAddress(ma.Address, ma.DisplayName)));
            To.ToList().ForEach(ma => message.To.Add(new System.Net.Mail.MailAddress(ma.Address, ma.DisplayName)));
            Headers.ToList().ForEach(kv => message.Headers.Add(kv.Key, kv.Value));

            // A newly built message already has empty collections; clearing them makes it clear
            // that only the views and attachments below are sent.
            message.Attachments.Clear();
            message.AlternateViews.Clear();

            // Each attachment gets its own memory stream, which is disposed with the message; an
            // attachment with null Content throws.
            Attachments.ToList()
                .ForEach(
                    a =>
                    message.Attachments.Add(new System.Net.Mail.Attachment(new System.IO.MemoryStream(a.Content), a.Name,
                        a.MimeType)));

            // Text is added before HTML because mail clients usually show the last alternative
            // they support, so HTML is preferred when it can be shown.
            if (Text != null)
            {
                AlternateView txtview = AlternateView.CreateAlternateViewFromString(Text, null, "text/plain");
                message.AlternateViews.Add(txtview);
            }

            if (Html != null)
            {
                AlternateView htmlview = AlternateView.CreateAlternateViewFromString(Html, null, "text/html");
                // Resources are attached only to the HTML view, so they are left out when Html is
                // null.
                if (this.LinkedResources != null && this.LinkedResources.Any())
                {
                    foreach (LinkedResource resource in this.LinkedResources)
                    {
                        htmlview.LinkedResources.Add(resource.ToSystemNetLinkedResource());
                    }
                }
                message.AlternateViews.Add(htmlview);
            }

            return message;
        }
    }
}
