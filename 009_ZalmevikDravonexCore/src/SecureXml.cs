using System.IO;
using System.Xml;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// XML read without DTD processing or external resolution, so untrusted documents cannot
    /// pull in entities or files.
    /// </summary>
    public static class SecureXml
    {
        private static XmlReaderSettings ReaderSettings()
        {
            return new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        }

        public static XmlDocument CreateBlankXmlDocument()
        {
            return new XmlDocument { XmlResolver = null };
        }

        public static XmlReader GetXmlReader(string xml)
        {
            return XmlReader.Create(new StringReader(xml), ReaderSettings());
        }

        public static XmlDocument ReadXmlDocument(string xml)
        {
            var document = CreateBlankXmlDocument();
            using (var reader = GetXmlReader(xml))
            {
                document.Load(reader);
            }
            return document;
        }
    }
}
