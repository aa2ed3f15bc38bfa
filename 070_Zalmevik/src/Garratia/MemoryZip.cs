using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Static helpers that compress to and extract from ZIP data held wholly in memory, plus a
    /// tar.gz extractor that checks entry paths before writing anything.
    /// </summary>
    public class MemoryZip
    {
        public static int Level {
            get { return m_level; }
            set { m_level = value; }
        }

        /// <summary>
        /// Shared by every caller through the static Level property; a change affects all later
        /// Compress calls in the process.
        /// </summary>
        static int m_level = 9; // Max compression level

        /// <summary>
        /// Zips the given byte array into a byte array without touching the filesystem. Leaves the ZIP as ENTRY "x"
        /// </summary>
        /// <param name="data">The byte array to compress</param>
        /// <returns>The zipped byte array</returns>
        public static byte[] Compress(byte[] data)
        {
            // Write ZIP to memory
            using (MemoryStream ms = new MemoryStream()) 
            using (ZipOutputStream z = new ZipOutputStream(ms))
            {
                // The archive always holds exactly one entry with this fixed name, so Decompress
                // and DecompressedSize can simply take the first entry.
                ZipEntry entry = new ZipEntry("x");
                entry.DateTime = DateTime.Now;
                z.SetLevel(m_level);
                z.PutNextEntry(entry);
                z.Write(data, 0, data.Length);
                // Finish writes the central directory; without it ms.ToArray would return an
                // archive that readers cannot open.
                z.Finish();
                z.Close();
                // ToArray still works after the ZIP stream has closed the MemoryStream, which is
                // why the bytes are read here, inside the using block.
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Decompresses a previously compressed byte array via ZipOutputStream, Compress method or Zip command
        /// 
        /// This routine expects at least one entry inside the zipped archive.  It extracts the FIRST one
        /// and returns the extracted version.
        /// 
        /// Does NOT support password protected archives.
        /// </summary>
        /// 
        /// <param name="data">The data to uncompress</param>
        /// 
        /// <returns>The uncompressed version of the data.</returns>
        public static byte[] Decompress(byte[] data)
        {
            byte[] decompressed = null;

            using (MemoryStream ms = new MemoryStream(data))
            using (ZipInputStream zis = new ZipInputStream(ms))
            {
                // An archive with no entries gives a null entry here, so the next line throws
                // NullReferenceException.
                ZipEntry entry = zis.GetNextEntry();
                // Size comes from the entry header; an entry of unknown size reports -1, and new
                // byte[-1] throws OverflowException.
                decompressed = new byte[entry.Size];
                // A single Read call may return fewer bytes than asked, so Read is repeated
                // until the buffer is full or the entry ends.
                int read = 0, n;
                while (read < decompressed.Length && (n = zis.Read(decompressed, read, decompressed.Length - read)) > 0) read += n;
            }

            return decompressed;
        }

        /// <summary>
        /// Returns the size of the first item in the zip archive for pre-allocating memory buffers.
        /// </summary>
        /// <param name="data">The zipped data</param>
        /// <returns>The uncompressed size of the first entry</returns>
        public static int DecompressedSize(byte[] data)
        {
            int decompressedSize;
            using (MemoryStream ms = new MemoryStream(data))
            using (ZipInputStream zis = new ZipInputStream(ms))
            {
                ZipEntry entry = zis.GetNextEntry();
                // Entry sizes above Int32.MaxValue wrap to a negative number in this cast.
                decompressedSize = (int)entry.Size;
            }
            return decompressedSize;
        }

        /// <summary>
        /// Decompresses a previously compressed byte array via ZipOutputStream, Compress method or Zip command
        /// 
        /// This routine expects at least one entry inside the zipped archive.  It extracts the FIRST one
        /// and returns the extracted version in the buffer provided.
        /// 
        /// Does NOT support password protected archives.
        /// 
        /// You must use MemoryZip.DecommpressedSize to determine the buffer size required.
        /// 
        /// </summary>
        /// 
        /// <param name="data">The data to uncompress</param>
        /// <param name="buffer">The buffer receiving the uncompressed data</param>
        public static void Decompress(byte[] data, byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (ZipInputStream zis = new ZipInputStream(ms))
            {
                ZipEntry entry = zis.GetNextEntry();
                // A buffer larger than the entry is allowed; only the first entry.Size bytes are
                // written and the rest keeps its old contents.
                if (buffer.Length < entry.Size)
                {
                    throw new ArgumentException("Provided buffer is not large enough to decompress into", "buffer");
                }
                int read = 0, n;
                while (read < (int)entry.Size && (n = zis.Read(buffer, read, (int)entry.Size - read)) > 0) read += n;
            }
        }

        /// <summary>
        /// Extract a TGZ archive (SharpZip library)
        /// </summary>
        /// <param name="gzArchiveName">Path of the archive</param>
        /// <param name="destFolder">Folder to extract into</param>
        /// <param name="isOverWrite">Whether to extract when the folder already holds files</param>
        public static void ExtractTGZ(String gzArchiveName, String destFolder, bool isOverWrite)
        {
            // The check only looks at files directly in destFolder; subfolders alone do not count,
            // and a missing folder makes GetFiles throw DirectoryNotFoundException.
            if (System.IO.Directory.GetFiles(destFolder).Length != 0 && !isOverWrite) return;

            // The archive is fully read once for validation before anything is extracted, so a bad
            // entry leaves the folder untouched.
            CheckTarEntryNames(gzArchiveName, destFolder);

            // These streams are closed by hand rather than by using, so an exception in
            // ExtractContents leaves the archive file open.
            Stream inStream = File.OpenRead(gzArchiveName);
            Stream gzigpStream = new GZipInputStream(inStream);

            TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzigpStream);
            tarArchive.ExtractContents(destFolder);

            tarArchive.Close();
            gzigpStream.Close();
            inStream.Close();
        }

        /// <summary>
        /// Ensures every entry of a TGZ archive resolves to a location inside the destination folder.
        /// </summary>
        /// <param name="gzArchiveName">Path of the archive</param>
        /// <param name="destFolder">Folder to extract into</param>
        private static void CheckTarEntryNames(String gzArchiveName, String destFolder)
        {
            // The root must end with a separator so the prefix test below rejects sibling folders,
            // e.g. "C:\out2\x" against root "C:\out\".
            string sep = Path.DirectorySeparatorChar.ToString();
            string root = Path.GetFullPath(destFolder);
            if (!root.EndsWith(sep)) root += sep;

            using (Stream inStream = File.OpenRead(gzArchiveName))
            using (Stream gzStream = new GZipInputStream(inStream))
            using (TarInputStream tarStream = new TarInputStream(gzStream))
            {
                TarEntry entry;
                while ((entry = tarStream.GetNextEntry()) != null)
                {
                    // Tar names use '/'; converting them first lets IsPathRooted and GetFullPath
                    // see the real Windows path.
                    string name = entry.Name.Replace('/', Path.DirectorySeparatorChar);
                    if (Path.IsPathRooted(name))
                    {
                        // Absolute entry names are made relative to the destination instead of
                        // rejected, so "/etc/x" is checked as root + "etc\x".
                        name = name.Substring(Path.GetPathRoot(name).Length);
                    }
                    // GetFullPath folds ".." segments, so "a\..\..\x" resolves above root and
                    // fails the test below.
                    string target = Path.GetFullPath(Path.Combine(root, name));
                    // Adding sep lets an entry that names the root itself ("." or "") pass; the
                    // comparison ignores case because Windows paths do.
                    if (!(target + sep).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new TarException("Archive entry lies outside the destination folder: " + entry.Name);
                    }
                }
            }
        }
    }
}
