/*
 * Loads a binary registry policy file into the base RegistryPolicy store while the object is being
 * built. The constructor calls Parse, which checks the 8-byte header through ReadHeader and then
 * reads bracketed entries with ReadRegistryEntry until the stream ends. Each entry becomes either
 * a plain value through AddValue or, when its name starts with "**", a directive through
 * AddSpecialValue. Once the last entry is read, ApplySpecialValues carries out the recorded
 * deletions. Subclasses can replace the character encoding and the header check, and those
 * overrides already apply during the base constructor.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;

namespace Zalmevik.Dravonex.Core.GP
{
    [DataContract(Name = "RegistryPolicy"), Serializable]
    public class FileRegistryPolicy : RegistryPolicy
    {
        public class InvalidFileSignature : Exception
        {
            public InvalidFileSignature() { }
        }

        public class InvalidFileFormat : Exception
        {
            public InvalidFileFormat(string message) : base(message) { }
        }

        protected enum RegistryValueType
        {
            REG_NONE = 0,
            REG_SZ = 1,
            REG_EXPAND_SZ = 2,
            REG_BINARY = 3,
            REG_DWORD = 4,
            REG_DWORD_LITTLE_ENDIAN = 4,
            REG_DWORD_BIG_ENDIAN = 5,
            REG_LINK = 6,
            REG_MULTI_SZ = 7,
            REG_RESOURCE_LIST = 8,
            REG_FULL_RESOURCE_DESCRIPTOR = 9,
            REG_RESOURCE_REQUIREMENTS_LIST = 10,
            REG_QWORD = 11,
            REG_QWORD_LITTLE_ENDIAN = 11
        }

        private const int REGFILE_SIGNATURE = 0x67655250;   // "PReg" in ASCII

        private string m_sourceFile;
        public int Version { get; set; }

        public FileRegistryPolicy(string filePath, PolicyClass policyClass)
                : base(policyClass)
        {
            m_sourceFile = filePath;
            // Parse runs inside the constructor, so a file that is missing, truncated or malformed
            // makes construction itself throw, and the caller gets no object at all.
            Parse();
        }

        protected virtual Encoding PolicyFileEncoding
        {
            get
            {
                // Unicode here is UTF-16 little-endian, so every bracket, separator and string
                // character takes two bytes, while the type and size fields are still read as raw
                // 4-byte integers.
                return Encoding.Unicode;
            }
        }

        /// <summary>
        /// Load the file and invoke the parser for the file data type.
        /// </summary>
        private void Parse()
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(m_sourceFile, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs, PolicyFileEncoding);
                if (br.BaseStream.Position + 8 > br.BaseStream.Length)
                {
                    // Signature and version in header takes 8 bytes
                    throw new InvalidFileFormat("Invalid policy file format.");
                }

                ReadHeader(br);
                // Entries are read back to back until the position reaches the end of the file; an
                // entry cut off partway raises EndOfStreamException.
                while (fs.Position < fs.Length)
                {
                    ReadRegistryEntry(br);
                }

                // Deletions are applied only after every entry has been read, so a **DEL. entry
                // recorded before its value appears in the file still removes that value.
                ApplySpecialValues();
            }
            catch (EndOfStreamException)
            {
                throw new InvalidFileFormat("Invalid policy file format.");
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
        }

        protected virtual void ReadHeader(BinaryReader br)
        {
            // A wrong first integer raises InvalidFileSignature, which Parse does not catch, so it
            // reaches the caller unchanged.
            if (br.ReadInt32() != REGFILE_SIGNATURE)
            {
                throw new InvalidFileSignature();
            }
            Version = br.ReadInt32();
        }

        protected virtual void ReadRegistryEntry(BinaryReader br)
        {
            // Each entry has the layout [key;name;type;size;data]: key and name are NUL-terminated
            // strings, and type and size are 4-byte integers, each separated by ';'.
            SkipChar('[', br);
            string key = ReadString(br);
            SkipChar(';', br);
            string name = ReadString(br);
            SkipChar(';', br);
            RegistryValueType type = (RegistryValueType)br.ReadInt32();
            SkipChar(';', br);
            int readLength = br.ReadInt32();
            SkipChar(';', br);

            string data = null;
            switch (type)
            {
                // For REG_SZ the data is read up to its NUL, and the size field is not used to
                // advance the stream.
                case RegistryValueType.REG_SZ:
                    data = ReadString(br);
                    break;
                case RegistryValueType.REG_DWORD:
                    data = br.ReadInt32().ToString();
                    break;
                // Any other type is skipped by its size in bytes and leaves data null, which
                // AddValue ignores, so only string and DWORD values reach the store.
                default:
                    br.ReadBytes(readLength);
                    break;
            }

            // Names that begin with ** are directives such as **DEL.Name rather than values, and
            // they are passed on without their data and with force false.
            if (!name.StartsWith("**"))
            {
                AddValue(key, name, data);
            }
            else
            {
                AddSpecialValue(key, name, force: false);
            }

            SkipChar(']', br);
        }

        /// <summary>
        /// Read and throw a char from the file until it is correct type
        /// </summary>
        private void SkipChar(char expectedChar, BinaryReader br)
        {
            char c = br.ReadChar();
            if (c != expectedChar)
            {
                // A mismatch throws InvalidFileFormat naming both characters, for example
                // "Expected ;, but got x".
                throw new InvalidFileFormat(string.Format("Expected {0}, but got {1}", expectedChar, c));
            }
        }

        private string ReadString(BinaryReader br)
        {
            StringBuilder sb = new StringBuilder();
            char c;
            // Characters are appended until a NUL is read; the terminator is consumed but not
            // kept, so an immediate NUL gives an empty string.
            while ((c = br.ReadChar()) != '\0')
            {
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
