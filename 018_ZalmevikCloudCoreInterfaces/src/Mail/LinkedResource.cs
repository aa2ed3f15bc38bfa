using System.Net.Mail;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.Interfaces.Mail
{
    /// <summary>
    /// This class represents an single A/V media resource that is embedded into the html.
    /// </summary>
    public class LinkedResource
    {
        /// <summary>
        /// Gets the Content ID for the resource
        /// </summary>
        [JsonProperty]
        public string ContentId { get; private set; }

        /// <summary>
        /// Gets the raw bytes for the resource object
        /// </summary>
        [JsonProperty]
        public byte[] ContentBytes { get; private set; }

        /// <summary>
        /// Gets the mime type for this resource
        /// </summary>
        [JsonProperty]
        public string ContentType { get; private set; }

        /// <summary>
        /// ctor
        /// </summary>
        public LinkedResource()
        { }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="contentId">The content-ID value that will be referenced within the email's html content.</param>
        /// <param name="contentBytes">The raw bytes of the content.</param>
        /// <param name="contentType">The mime type associated with the content.</param>
        public LinkedResource(string contentId, byte[] contentBytes, string contentType)
        {
            // JsonProperty on the private setters lets Newtonsoft.Json fill these read-only
            // properties during deserialization.
            ContentId = contentId;
            ContentBytes = contentBytes;
            ContentType = contentType;
        }

        /// <summary>
        /// Convert this LinkedResource to a .Net-native version of same object.
        /// </summary>
        /// <returns>converted LinkedResource object</returns>
        internal System.Net.Mail.LinkedResource ToSystemNetLinkedResource()
        {
            // The returned resource owns the memory stream and its lifetime follows the System.Net
            // message; ContentBytes must not be null.
            return new System.Net.Mail.LinkedResource(new System.IO.MemoryStream(this.ContentBytes), this.ContentType)
            {
                ContentId = this.ContentId
            };
        }
    }
}
