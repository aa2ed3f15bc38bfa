using System.IO;
using System.Net.Mime;

namespace Zalmevik.Cloud.Core.Interfaces.Mail
{
    /// <summary>
    /// This class represents an mail attachment. 
    /// It's similar to the .net MailMessage class.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Name of the attachment
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// File name for the attachemnt
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The transfer encoding used to encode the Attachment content.
        /// </summary>
        public TransferEncoding TransferEncoding { get; set; }
        /// <summary>
        /// Mime type of the attachment
        /// </summary>
        public string MimeType { get; set; }
        /// <summary>
        /// Content of the attachment
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Attachment() { }

        /// <summary>
        /// Constructor using the file path to build the content
        /// </summary>
        /// <param name="filePath">File path to build the content</param>
        /// <param name="mimeType">Mime type of the attachment</param>
        public Attachment(string filePath, string mimeType = null)
        {
            // If the file does not exist, no exception is thrown: Name, FileName and Content stay
            // null, and ToString would then throw.
            var file = new FileInfo(filePath);
            if (file.Exists)
            {
                this.Name = file.Name;
                this.FileName = file.Name;
                using (var stream = new System.IO.FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    this.Content = ReadFully(stream);
                }
            }
            // TransferEncoding keeps its default here, while the other constructors set Base64
            // when a name is given.
            this.MimeType = mimeType;
        }

        /// <summary>
        /// Constructor using the message content and name
        /// </summary>
        /// <param name="bytes">Contents of the attachment</param>
        /// <param name="name">Attachment name</param>
        /// <param name="mimeType">Mime type of the attachment</param>
        /// <param name="fileName">File name</param>
        public Attachment(byte[] bytes, string name = null, string mimeType = null, string fileName = null)
        {
            this.Content = bytes;
            this.Name = name;
            this.FileName = fileName;
            this.MimeType = mimeType;

            // Base64 encoding is chosen only when a name is given; otherwise the enum keeps its
            // default value.
            if (name != null)
            {
                this.TransferEncoding = TransferEncoding.Base64;
            }
        }

        /// <summary>
        /// Constructor using a contiguous chunk of data from an input stream
        /// </summary>
        /// <param name="contentStream">Attachment contents</param>
        /// <param name="name">Name of the attachments</param>
        /// <param name="mimeType">Mime type of the attachment</param>
        /// <param name="fileName">File name</param>
        public Attachment(Stream contentStream, string name = null, string mimeType = null, string fileName = null)
        {
            // Reads from the stream's current position to its end; the stream is not disposed
            // here.
            this.Content = ReadFully(contentStream);
            this.Name = name;
            this.FileName = fileName;
            this.MimeType = mimeType;

            if (name != null)
            {
                this.TransferEncoding = TransferEncoding.Base64;
            }
        }

        /// <summary>
        /// Read the input stream
        /// </summary>
        /// <param name="input">Stream to read</param>
        /// <returns>Bytes read</returns>
        public static byte[] ReadFully(Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0, so any stream length works, even one
            // that is not seekable.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// To string
        /// </summary>
        /// <returns>Attachment string representation</returns>
        public override string ToString()
        {
            // Throws when Content is null.
            return string.Format("{0}, {1}, ({2})", this.Name, this.MimeType, this.Content.Length);
        }
    }
}
