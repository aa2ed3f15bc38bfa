/*
 * Static XmlSerializer helpers that write objects to a file or a string and read them back from
 * either. Unless namespaces are supplied, the writers suppress the default namespace declarations.
 * The file writer creates missing parent directories first. AuditTrailTargetEventViewer loads its
 * event definitions through the file reader.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

using Zalmevik.DirectAudit.AuditTrail.Common;

namespace Zalmevik.DirectAudit.AuditTrail
{
    /// <summary>
    /// Serialization helper
    /// </summary>
    public static class Serializer
    {
        public static void SerializeToXML<T>(T t, string outFilename, XmlSerializerNamespaces inNameSpaces)
        {
            // Creates each missing parent directory in turn. For a UNC path such as
            // \\server\share\dir\file, the prefixes "", "\" and "\\server" are skipped, so
            // creation starts at the share.
            if (outFilename.Contains("\\"))
            {
                string[] splits = outFilename.Split("\\".ToCharArray());
                for (int i = 0; i < splits.Length - 1; i++)
                {
                    string dir = String.Join("\\", splits, 0, i + 1);
                    if (dir.Length > 0 && !(outFilename.StartsWith("\\\\") && i < 3) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }
            }

            XmlSerializerNamespaces n = inNameSpaces;
            if (n == null)
            {
                n = new XmlSerializerNamespaces();
                // Mapping an empty prefix to an empty namespace keeps XmlSerializer from emitting
                // its default xsi and xsd declarations.
                n.Add("", "");
            }

            XmlSerializer xs = new XmlSerializer(t.GetType());
            TextWriter tw = new StreamWriter(outFilename);
            xs.Serialize(tw, t, n);
            tw.Close();
        }

        public static string SerializeToXML<T>(T t, XmlSerializerNamespaces inNameSpaces)
        {
            XmlSerializerNamespaces n = inNameSpaces;
            if (n == null)
            {
                n = new XmlSerializerNamespaces();
                n.Add("", "");
            }

            XmlSerializer xs = new XmlSerializer(t.GetType());
            TextWriter tw = new StringWriter();
            xs.Serialize(tw, t, n);
            return tw.ToString();
        }

        /// <summary>
        /// This function deserializes the given file.
        /// 
        /// </summary>
        /// <param name="inFilename">Full path of the file that will be deserialized</param>
        /// <returns></returns>
        public static T DeserializeFromXML<T>(string inFilename)
        {
            // A missing file raises FileNotFoundException instead of returning a default value.
            if (File.Exists(inFilename))
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                TextReader tr = new StreamReader(inFilename);
                XmlTextReader xreader = new XmlTextReader(tr);
                // With no resolver set, external resources referenced by the document are not
                // fetched.
                xreader.XmlResolver = null;
                try
                {
                    // Moves the reader onto its first node before deserializing; any exception
                    // from this read is ignored and deserialization still proceeds.
                    xreader.Read();
                }
                catch { };
                T result = (T)xs.Deserialize(xreader);
                tr.Close();
                return result;
            }
            else
            {
                throw new FileNotFoundException(inFilename);
            }
        }

        /// <summary>
        /// Reads the text through a plain StringReader, without the resolver setting that the file
        /// overload applies.
        /// </summary>
        public static T DeserializeFromXML<T>(ref string inString)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            TextReader tr = new StringReader(inString);
            T result = (T)xs.Deserialize(tr);
            tr.Close();
            return result;
        }
    }
}
