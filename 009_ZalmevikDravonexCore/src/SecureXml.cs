using System;
using System.IO;
using System.Xml;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// XML documents and readers that resolve no external entities and process no DTDs.
    /// </summary>
    public static class SecureXml
    {
        public static XmlDocument CreateBlankXmlDocument()
        {
            return new XmlDocument { XmlResolver = null };
        }

        public static XmlReader GetXmlReader(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            return XmlReader.Create(new StringReader(xml), settings);
        }

        public static XmlDocument ReadXmlDocument(string xml)
        {
            XmlDocument document = CreateBlankXmlDocument();
            using (XmlReader reader = GetXmlReader(xml))
            {
                document.Load(reader);
            }
            return document;
        }
    }
}
