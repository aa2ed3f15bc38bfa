<<<<<<< HEAD
using System;
=======
>>>>>>> part-10
using System.IO;
using System.Xml;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
<<<<<<< HEAD
    /// XML documents and readers that resolve no external entities and process no DTDs.
    /// </summary>
    public static class SecureXml
    {
=======
    /// XML read without DTD processing or external resolution, so untrusted documents cannot
    /// pull in entities or files.
    /// </summary>
    public static class SecureXml
    {
        private static XmlReaderSettings ReaderSettings()
        {
            return new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        }

>>>>>>> part-10
        public static XmlDocument CreateBlankXmlDocument()
        {
            return new XmlDocument { XmlResolver = null };
        }

        public static XmlReader GetXmlReader(string xml)
        {
<<<<<<< HEAD
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            return XmlReader.Create(new StringReader(xml), settings);
=======
            return XmlReader.Create(new StringReader(xml), ReaderSettings());
>>>>>>> part-10
        }

        public static XmlDocument ReadXmlDocument(string xml)
        {
<<<<<<< HEAD
            XmlDocument document = CreateBlankXmlDocument();
            using (XmlReader reader = GetXmlReader(xml))
=======
            var document = CreateBlankXmlDocument();
            using (var reader = GetXmlReader(xml))
>>>>>>> part-10
            {
                document.Load(reader);
            }
            return document;
        }
    }
}
