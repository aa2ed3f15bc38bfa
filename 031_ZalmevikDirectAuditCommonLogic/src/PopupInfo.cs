/*
 * Holds the settings for a popup: a message, an image, the file names each came from, and an
 * on/off flag, all starting empty or false. Two static helpers move images between a file and
 * text. Convert2Txt turns a file's bytes into a Base64 string that can be held in PopupImage.
 * Convert2ImageFile writes such a string back out to a new temporary file and returns its path.
 */
using System;

using System.IO;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public class PopupInfo
    {
        private string m_popupMessage;
        private string m_popupMessageFile;
        private string m_popupImage;
        private string m_popupImageFile;
        private bool m_popupEnabled;

        /// <summary>
        /// Reads the whole file into memory in one ReadBytes call; disposing the BinaryReader also
        /// closes fs, so the stream is released on return. Example: a 3-byte file yields a
        /// 4-character Base64 string.
        /// </summary>
        static public string Convert2Txt(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

            using (BinaryReader br = new BinaryReader(fs))
            {
                Byte[] bytes = br.ReadBytes((int)fs.Length);
                return Convert.ToBase64String(bytes);
            }
        }

        static public string Convert2ImageFile(string imageTxt)
        {
            // A fresh GUID name together with FileMode.CreateNew means an existing file is never
            // overwritten; nothing in this class deletes the returned file.
            string tempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".tmp";
            // Invalid Base64 throws here, before any temporary file is created.
            Byte[] bytes = Convert.FromBase64String(imageTxt);
            using (FileStream file = new FileStream(tempFile, FileMode.CreateNew))
            {
                file.Write(bytes, 0, bytes.Length);
            }
            return tempFile;
        }

        /// <summary>
        /// Empty strings rather than null let callers read any text property without a null check,
        /// and every popup starts disabled.
        /// </summary>
        public PopupInfo()
        {
            m_popupMessage = string.Empty;
            m_popupMessageFile = string.Empty;
            m_popupImage = string.Empty;
            m_popupImageFile = string.Empty;
            m_popupEnabled = false;
        }
        /// <summary>
        /// popup message
        /// </summary>
        public string PopupMessage
        {
            get
            {
                return m_popupMessage;
            }
            set
            {
                m_popupMessage = value;
            }
        }

        /// <summary>
        /// popup message file name
        /// </summary>
        public string PopupMessageFile
        {
            get
            {
                return m_popupMessageFile;
            }
            set
            {
                m_popupMessageFile = value;
            }
        }
        /// <summary>
        /// popup message image
        /// </summary>
        public string PopupImage
        {
            get
            {
                return m_popupImage;
            }
            set
            {
                m_popupImage = value;
            }
        }

        /// <summary>
        /// popup message image file name
        /// </summary>
        public string PopupImageFile
        {
            get
            {
                return m_popupImageFile;
            }
            set
            {
                m_popupImageFile = value;
            }
        }

        /// <summary>
        /// enable popup message
        /// </summary>
        public bool PopupEnabled
        {
            get
            {
                return m_popupEnabled;
            }
            // The flag is only stored; nothing in this class checks it before the conversion
            // helpers run.
            set
            {
                m_popupEnabled = value;
            }
        }

        
    }
}
