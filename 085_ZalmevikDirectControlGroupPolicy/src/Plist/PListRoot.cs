using System;
using System.IO;
using System.Text;
using Claunia.PropertyList;

namespace Zalmevik.Dravonex.Plist
{
    /// <summary>
    /// Encoding of a property list file.
    /// </summary>
    public enum PListFormat
    {
        Xml,
        Binary
    }

    /// <summary>
    /// A property list read from a file: its root object and the format the file uses. The
    /// parsing is done by plist-cil, which throws on a file that is not a property list.
    /// </summary>
    public class PListRoot
    {
        private static readonly byte[] BinaryHeader = Encoding.ASCII.GetBytes("bplist");

        private PListRoot(NSObject root, PListFormat format)
        {
            Root = root;
            Format = format;
        }

        public NSObject Root { get; private set; }

        public PListFormat Format { get; private set; }

        public static PListRoot Load(string filename)
        {
            byte[] bytes = File.ReadAllBytes(filename);
            NSObject root = PropertyListParser.Parse(bytes);
            if (root == null)
            {
                throw new FormatException(string.Format("'{0}' is not a property list.", filename));
            }
            return new PListRoot(root, IsBinary(bytes) ? PListFormat.Binary : PListFormat.Xml);
        }

        private static bool IsBinary(byte[] bytes)
        {
            if (bytes.Length < BinaryHeader.Length)
                return false;
            for (int i = 0; i < BinaryHeader.Length; i++)
            {
                if (bytes[i] != BinaryHeader[i])
                    return false;
            }
            return true;
        }
    }
}
