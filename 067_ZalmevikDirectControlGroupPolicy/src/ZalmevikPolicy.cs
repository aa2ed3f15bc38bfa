/*
 * Keeps one section's policy settings in an in-memory ZalmevikRegistryKey tree and stores them in
 * the binary Zalmevik.gp file through the nested PolicyFileReader and PolicyFileWriter. Load
 * resets the tree and fills it from the file. Later SetValue and DeleteValue calls on the tree are
 * tracked as dirty names. Save reads the file's current entries, applies the dirty changes on top,
 * rewrites the file through the same locked stream and rebuilds the tree from the written entries,
 * which clears the dirty names. The editor overload of Save also copies the dirty changes to the
 * registry key supplied by the editor and reports the change before writing the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// One section (computer or user) of the product's policy settings, stored in Zalmevik.gp
    /// inside the policy folder and cached as a ZalmevikRegistryKey tree. The computer section maps
    /// to HKLM and the user section to HKCU.
    /// </summary>
    public class ZalmevikPolicy
    {
        #region PolicyFileHeader
        private const string ZALMEVIK_GP_FILE_NAME = "Zalmevik.gp";
        /// <summary>
        /// Must equal the first UInt32 of the file, or ReadHeader rejects the file as badly
        /// formatted.
        /// </summary>
        private const uint ZALMEVIK_GP_SIGNATURE = 0x50474344;  // DCGP
        /// <summary>
        /// Second UInt32 of the header. A file with any other version is rejected, so changing this
        /// value makes existing files unreadable.
        /// </summary>
        private const uint ZALMEVIK_GP_VERSION = 0x1;
        #endregion

        #region Token Definitions
        /// <summary>
        /// Each record is '[' key NUL ';' value-name NUL ';' Int32 kind ';' Int32 size ';' data
        /// ']', with chars UTF-8 encoded and integers little-endian. Example: DWord 5 under key
        /// 'S', value 'A' is '[' 'S' 0 ';' 'A' 0 ';' 4 ';' 4 ';' 5 ']', where each of the last
        /// three numbers takes four bytes.
        /// </summary>
        private const char NULL_CHAR = '\0';
        private const char SEPARATOR_CHAR = ';';
        private const char BEGIN_ENTRY_CHAR = '[';
        private const char END_ENTRY_CHAR = ']';

        // Strings encoded as UTF8 and followed by NULL char.
        static readonly private Encoding PolicyFileEncoding = Encoding.UTF8;
        #endregion

        #region fields
        /// <summary>
        /// Besides choosing HKLM or HKCU, this is passed to the editor's GetRegistryKey and
        /// PolicyChanged calls and to PolicyMigration.
        /// </summary>
        private readonly Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS m_section;
        private readonly string m_policyFile;
        /// <summary>
        /// Load and Save reset and refill this instance in place rather than building a new tree,
        /// so the object returned by RegistryKey reflects their results.
        /// </summary>
        private ZalmevikRegistryKey m_cachedRegistryKey;
        #endregion

        #region Constructor
        /// <summary>
        /// Only builds the path and an empty tree. Nothing is read until Load runs, so a new
        /// instance has no values even when the file exists.
        /// </summary>
        public ZalmevikPolicy(
            string fileSysPath,
            Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            m_policyFile = Path.Combine(fileSysPath, ZALMEVIK_GP_FILE_NAME);
            m_section = section;
            m_cachedRegistryKey = new ZalmevikRegistryKey(
                section == Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE ?
                    RegistryType.HKLM : RegistryType.HKCU);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Probes the file system on every access instead of caching the result, so it sees files
        /// created by Save or by another process.
        /// </summary>
        internal bool Exists
        {
            get
            {
                var result = File.Exists(m_policyFile);
                Zalmevik.DirectControl.Util.Trace.Verbose(
                    "Policy file '{0}' exists: {1}", m_policyFile, result);
                return result;
            }
        }

        internal ZalmevikRegistryKey RegistryKey
        {
            get { return m_cachedRegistryKey; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Order matters here. The file Save rebuilds the cache from the written entries, which
        /// empties every dirty list. The editor's key must therefore receive the changes first, or
        /// UpdateRegistryKey would find nothing to apply. The two guids are only traced and
        /// forwarded to PolicyChanged.
        /// </summary>
        internal void Save(Interface.IGPEInformation gpeInformation, Guid extensionGuid, Guid snapinGuid)
        {
            Zalmevik.DirectControl.Util.Trace.Information(
                "Save policy settings, extension guid: {0}, snapin guid: {1}",
                extensionGuid, snapinGuid);

            UInt32 registryKeyHandle;
            // The editor hands back the section's key as a 32-bit handle. It is wrapped below
            // using the same HKLM or HKCU choice as the cache.
            gpeInformation.GetRegistryKey(m_section, out registryKeyHandle);
            var registryKey = new MsRegistryKey(
                new IntPtr(registryKeyHandle),
                m_section == Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE ?
                    RegistryType.HKLM : RegistryType.HKCU);

            // Firstly, write the set values to the MS registry key
            UpdateRegistryKey(m_cachedRegistryKey, registryKey);

            // Then, inform group policy engine and GPME the corresponding changes
            gpeInformation.PolicyChanged(
                m_section == Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE,
                true /*deletion allowed*/, extensionGuid, snapinGuid);

            // Finally, save the value changes to the file.
            Save();
        }

        public void Save()
        {
            Save(false);
        }

        /// <summary>
        /// With overwriteAll false, the file's current entries are the base and only the cache's
        /// dirty values are applied on top, so values written to the file since the last Load are
        /// kept. With true, the base is empty and the file ends up holding only the dirty values.
        /// For a newly created empty file, the reader sees Position equal to Length (0), skips the
        /// header and yields no entries.
        /// </summary>
        private void Save(bool overwriteAll)
        {
            try
            {
                // Use FileMode.OpenOrCreate so that the existing settings can be read
                // before the file is rewritten through the same stream.
                // ReadWrite is required because we need to read (to support multi-thread accessing) even in Save()
                using (var stream = new FileStream(
                    m_policyFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    // Reader and writer wrap this one stream. Disposing the writer closes the
                    // stream, and the reader's disposal and the outer using close it again, which
                    // a FileStream tolerates.
                    using (PolicyFileReader fileReader = new PolicyFileReader(stream))
                    {
                        // Scratch tree that receives the file's entries and then the dirty
                        // changes. Its flattened form is what gets written.
                        var oldRegistryKey = new ZalmevikRegistryKey(
                          m_section == Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE ?
                            RegistryType.HKLM : RegistryType.HKCU);

                        if (!overwriteAll)
                        {
                            // Read all the registry settings from the Zalmevik.gp file to
                            // the registry tree oldRegistryKey first
                            LoadRegistryKey(fileReader, ref oldRegistryKey);
                        }

                        // Applying changes to cached registry by overwriting the oldRegistryKey tree
                        UpdateRegistryKey(m_cachedRegistryKey, oldRegistryKey);

                        // The dirty registry data are not cleared. This precaution is for the case that 
                        // new members are added into Zalmevik.gp but the registry tree is not updated.

                        var registryEntries = ConvertToRegistryEntries(oldRegistryKey);
                        // Write the newly updated registry key (oldRegistryKey) to the file
                        using (PolicyFileWriter fileWriter = new PolicyFileWriter(stream))
                        {
                            // ConvertToRegistryEntries skips deleted values because GetValueNames
                            // leaves out null tombstones. A deletion applied above therefore
                            // removes that record from the rewritten file.
                            fileWriter.WriteRegistryEntries(registryEntries);
                        }

                        // update the cached one, so that we can tell policy isn't dirty anymore
                        ConvertToRegistryKey(registryEntries, ref m_cachedRegistryKey);
                    }
                }
            }
            catch (System.Security.SecurityException e)
            {
                Zalmevik.DirectControl.Util.Trace.Error(
                    string.Format("Failed to save the Zalmevik policy {0}", m_policyFile), e);
                // The caught exception is only written to the trace, not attached as the inner
                // exception, so callers see just the localized message.
                throw new AccessDeniedException(Strings.Get("ErrorAccessDenied"));
            }
            catch (UnauthorizedAccessException e)
            {
                Zalmevik.DirectControl.Util.Trace.Error(
                    string.Format("Failed to save the Zalmevik policy {0}", m_policyFile), e);
                throw new AccessDeniedException(Strings.Get("ErrorAccessDenied"));
            }
            catch (IOException e)
            {
                Zalmevik.DirectControl.Util.Trace.Error(
                    string.Format("Failed to save the Zalmevik policy {0}", m_policyFile), e);
                // Any other IOException, such as a sharing violation while another process holds
                // the file, becomes FileIOException. A FileIOException thrown by LoadRegistryKey
                // derives from ApplicationException, not IOException, so it passes through
                // unchanged.
                throw new FileIOException(Strings.Get("ErrorPolicyFileUsedByOther"));
            }
        }

        /// <summary>
        /// Does not call Save. The imported settings reach the file only when a later Save runs.
        /// </summary>
        public void ImportSettings(
            string adsPath,
            string fileSysPath,
            uint registryKey,
            CategoryType categoryType)
        {
            Zalmevik.DirectControl.Util.Trace.Information(
                "Import settings, adsPath: {0}, fileSysPath: {1}, registryKey: {2}, section: {3}, category: {4}",
                adsPath, fileSysPath, registryKey, m_section, categoryType);

            var policyMigration = new PolicyMigration(adsPath, fileSysPath, registryKey, m_section);
            policyMigration.MigrateSettings(categoryType, ref m_cachedRegistryKey);
        }

        /// <summary>
        /// Unlike ImportSettings, this saves at once with overwriteAll set. The old file's entries
        /// are never read, and the file is rewritten from the cache's dirty values alone.
        /// </summary>
        public void Migrate(string adsPath, string fileSysPath, uint registryKey, bool force)
        {
            Zalmevik.DirectControl.Util.Trace.Information(
                "Migrate settings, adsPath: {0}, fileSysPath: {1}, registryKey: {2}, section: {3}, force: {4}",
                adsPath, fileSysPath, registryKey, m_section, force);

            // Migration is refused if Zalmevik.gp already exists unless force is true.
            if (!force && Exists)
            {
                // Thrown only when force is false; with force true the Exists probe is skipped
                // entirely.
                throw new AlreadyExistsException(Strings.Get("ErrorPolicyAlreadyMigrated"));
            }

            var policyMigration = new PolicyMigration(adsPath, fileSysPath, registryKey, m_section);
            policyMigration.MigrateSettings(ref m_cachedRegistryKey);

            Save(true);
        }

        /// <summary>
        /// The cache is reset before the file is opened, and entries are converted only after every
        /// record has been read. Any failure therefore leaves the cache empty rather than holding
        /// stale or partial values. A missing file makes the reader throw FileNotFoundException, an
        /// IOException, which surfaces as FileIOException.
        /// </summary>
        public void Load()
        {
            Zalmevik.DirectControl.Util.Trace.Information("Load policy file: {0}", m_policyFile);
            try
            {
                m_cachedRegistryKey.Reset();

                using (PolicyFileReader fileReader = new PolicyFileReader(m_policyFile))
                {
                    LoadRegistryKey(fileReader, ref m_cachedRegistryKey);
                }
            }
            catch (System.Security.SecurityException e)
            {
                Zalmevik.DirectControl.Util.Trace.Error(
                    string.Format("Failed to read the Zalmevik policy {0}", m_policyFile), e);
                throw new AccessDeniedException(Strings.Get("ErrorAccessDenied"));
            }
            catch (UnauthorizedAccessException e)
            {
                Zalmevik.DirectControl.Util.Trace.Error(
                    string.Format("Failed to read the Zalmevik policy {0}", m_policyFile), e);
                throw new AccessDeniedException(Strings.Get("ErrorAccessDenied"));
            }
            catch (IOException e)
            {
                Zalmevik.DirectControl.Util.Trace.Error(
                    string.Format("Failed to read the Zalmevik policy {0}", m_policyFile), e);
                throw new FileIOException(Strings.Get("ErrorPolicyFileUsedByOther"));
            }
        }
        #endregion

        #region File operations
        /// <summary>
        /// Turns I/O errors raised while the open reader reads into FileIOException. A truncated
        /// record never reaches this catch, because ReadRegistryEntry already converts
        /// EndOfStreamException into a format error.
        /// </summary>
        private void LoadRegistryKey(PolicyFileReader reader, ref ZalmevikRegistryKey registryKey)
        {
            try
            {
                ConvertToRegistryKey(reader.ReadRegistryEntries(), ref registryKey);
            }
            catch (IOException e)
            {
                Zalmevik.DirectControl.Util.Trace.Error(
                    string.Format("Failed to read the Zalmevik policy {0}", m_policyFile), e.Message);
                throw new FileIOException(Strings.Get("ErrorPolicyFileUsedByOther"));
            }
        }

        /// <summary>
        /// Replays the source's dirty values into every target. A null value (the tombstone
        /// DeleteValue leaves) deletes the name; any other value is set with its stored kind. The
        /// method then visits every subkey of the source, creates the matching subkey in each
        /// target and recurses. Null targets are skipped at every level. Values loaded through
        /// InitializeValue are never dirty and are never copied.
        /// </summary>
        static private void UpdateRegistryKey(ZalmevikRegistryKey dirtyRegistryKey, params RegistryKey[] registryKeys)
        {
            foreach (var dirtyValueName in dirtyRegistryKey.GetDirtyValueNames())
            {
                var dirtyValue = dirtyRegistryKey.GetValue(dirtyValueName);
                if (dirtyValue == null)
                {
                    foreach (var registryKey in registryKeys)
                    {
                        if (registryKey != null)
                            registryKey.DeleteValue(dirtyValueName);
                    }
                }
                else
                {
                    var valueKind = dirtyRegistryKey.GetValueKind(dirtyValueName);
                    foreach (var registryKey in registryKeys)
                    {
                        if (registryKey != null)
                            registryKey.SetValue(dirtyValueName, dirtyValue, valueKind);
                    }
                }
            }

            foreach (var subKeyName in dirtyRegistryKey.GetSubKeyNames())
            {
                // Matching subkeys are created in the targets even when this subkey has no dirty
                // values, so walking the tree can add empty keys to the targets.
                var subRegistryKey = dirtyRegistryKey.OpenSubKey(subKeyName) as ZalmevikRegistryKey;
                var subRegistryKeys = new List<RegistryKey>();
                foreach (var registryKey in registryKeys)
                {
                    if (registryKey != null)
                        subRegistryKeys.Add(registryKey.CreateSubKey(subKeyName));
                }
                UpdateRegistryKey(subRegistryKey, subRegistryKeys.ToArray());
            }
        }

        /// <summary>
        /// One flat record of the file. KeyName is the full backslash path from the section root,
        /// and it is empty for values stored on the root itself.
        /// </summary>
        private struct RegistryEntry
        {
            public readonly string KeyName;
            public readonly string ValueName;
            public readonly RegistryValueKind Type;
            public readonly object Data;

            public RegistryEntry(string keyName, string valueName, RegistryValueKind type, object data)
            {
                this.KeyName = keyName;
                this.ValueName = valueName;
                this.Type = type;
                this.Data = data;
                Zalmevik.DirectControl.Util.Trace.Verbose(
                    "[{0};{1};{2};{3}]", KeyName, ValueName, Type, Data);
            }
        }

        /// <summary>
        /// Flattens the tree depth-first: a key's own values come first, then each subkey's
        /// entries. Example: a root value A and a subkey 'S' holding value B give the entries ('',
        /// A) and ('S', B), because each key's Name is its full path.
        /// </summary>
        static private IEnumerable<RegistryEntry> ConvertToRegistryEntries(ZalmevikRegistryKey registryKey)
        {
            var registryEntries = new List<RegistryEntry>();

            foreach(var valuename in registryKey.GetValueNames())
            {
                registryEntries.Add(new RegistryEntry(
                    registryKey.Name, valuename, registryKey.GetValueKind(valuename),
                    registryKey.GetValue(valuename)));
            }

            foreach(var subKeyName in registryKey.GetSubKeyNames())
            {
                var subRegistryKey = registryKey.OpenSubKey(subKeyName) as ZalmevikRegistryKey;
                registryEntries.AddRange(ConvertToRegistryEntries(subRegistryKey));
            }

            return registryEntries;
        }

        /// <summary>
        /// Rebuilds the tree from scratch. Reset empties it, including the dirty lists, and
        /// InitializeSubKey creates each entry's KeyName level by level. Values are added through
        /// InitializeValue, so nothing in the rebuilt tree is dirty. A later entry with the same
        /// key and value name, compared case-insensitively, replaces an earlier one.
        /// </summary>
        static private void ConvertToRegistryKey(
            IEnumerable<RegistryEntry> registryEntries, ref ZalmevikRegistryKey registryKey)
        {
            registryKey.Reset();

            foreach (var registryEntry in registryEntries)
            {
                var subReg = registryKey.InitializeSubKey(registryEntry.KeyName);
                subReg.InitializeValue(
                    registryEntry.ValueName, registryEntry.Data, registryEntry.Type);
            }
        }

        /// <summary>
        /// Reads from the stream's current position. Both callers pass a freshly opened stream, so
        /// reading starts at the header.
        /// </summary>
        private class PolicyFileReader : IDisposable
        {
            private readonly BinaryReader m_reader;
            private long? m_length = null;
            private bool m_disposed = false;

            public PolicyFileReader(FileStream fileStream)
            {
                Zalmevik.DirectControl.Util.Trace.Information(
                    "Read Zalmevik policy file: {0}", fileStream.Name);
                m_reader = new BinaryReader(fileStream, PolicyFileEncoding);
            }

            public PolicyFileReader(string file)
            {
                Zalmevik.DirectControl.Util.Trace.Information(
                    "Read Zalmevik policy file: {0}", file);
                // Read access with FileShare.Read admits other readers but cannot open while Save
                // holds the file with FileShare.None, and Save cannot open it while this reader
                // has it.
                var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                m_reader = new BinaryReader(fileStream, PolicyFileEncoding);
            }

            /// <summary>
            /// Taken once and kept, so the end-of-file test compares against the length seen at
            /// first use.
            /// </summary>
            private long Length
            {
                get
                {
                    // Lazy initialization
                    if (!m_length.HasValue)
                    {
                        m_length = m_reader.BaseStream.Length;
                        Zalmevik.DirectControl.Util.Trace.Information(
                            "File length: {0}", m_length);
                    }
                    return m_length.Value;
                }
            }

            private bool IsEndOfFile
            {
                get { return m_reader.BaseStream.Position == Length; }
            }

            /// <summary>
            /// An empty file is accepted without a header and yields no entries. Otherwise at least
            /// 8 bytes must remain for the two UInt32 fields, so a 5-byte file fails before any
            /// read.
            /// </summary>
            private void ReadHeader()
            {
                if (IsEndOfFile != true)
                {
                    // Make sure a valid header is present
                    if (m_reader.BaseStream.Position + 8 > Length)
                    {
                        throw new BadFormatException(Strings.Get("InvalidPolicyFileFormat"));
                    }
                    var signature = m_reader.ReadUInt32();
                    var version = m_reader.ReadUInt32();
                    Zalmevik.DirectControl.Util.Trace.Information(
                        "File signaure: {0}, version: {1}", signature, version);
                    if (signature != ZALMEVIK_GP_SIGNATURE)
                    {
                        throw new BadFormatException(Strings.Get("InvalidPolicyFileFormat"));
                    }

                    if (version != ZALMEVIK_GP_VERSION)
                    {
                        throw new BadFormatException(Strings.Get("InvalidPolicyFileVersion"));
                    }
                }
            }

            /// <summary>
            /// Keeps reading records until the position equals Length exactly. Trailing bytes that
            /// do not form a full record end in BadFormatException rather than being ignored.
            /// </summary>
            public IEnumerable<RegistryEntry> ReadRegistryEntries()
            {
                ReadHeader();

                var registryEntries = new List<RegistryEntry>();
                while (IsEndOfFile != true)
                {
                    registryEntries.Add(ReadRegistryEntry());
                }
                return registryEntries;
            }

            private RegistryEntry ReadRegistryEntry()
            {
                string keyname;
                string valuename;
                RegistryValueKind type;
                int size;
                object data;

                try
                {
                    // Read Begin token                    
                    char ch;

                    // Consumes any characters before '['. In files written by PolicyFileWriter,
                    // the next character after a record is already '['.
                    do
                    {
                        ch = m_reader.ReadChar();
                    } while (ch != BEGIN_ENTRY_CHAR);

                    // Read key name
                    keyname = ReadString();
                    ReadSeparator();

                    // Read value name
                    valuename = ReadString();
                    ReadSeparator();

                    // Read registry value type
                    type = (RegistryValueKind)m_reader.ReadInt32();
                    ReadSeparator();

                    // Read registry value size
                    size = m_reader.ReadInt32();
                    ReadSeparator();

                    // Read registry value data
                    data = ReadData(type, size);

                    // Read end token
                    ch = m_reader.ReadChar();
                }
                catch (EndOfStreamException e)
                {
                    Zalmevik.DirectControl.Util.Trace.Error(
                        "Invalid Zalmevik policy file format. {0}", e.Message);
                    // Running out of bytes anywhere inside a record means the file is truncated,
                    // and this is reported as a format error rather than an I/O error.
                    throw new BadFormatException(Strings.Get("InvalidPolicyFileFormat"));
                }

                return new RegistryEntry(keyname, valuename, type, data);
            }

            private void ReadSeparator()
            {
                m_reader.ReadChar(); // Read Separator token
            }

            /// <summary>
            /// Supported kinds mirror the writer. DWord reads 4 bytes and QWord 8, whatever size
            /// says, and strings are read up to their NUL. Only Binary uses size, reading exactly
            /// that many bytes. Any other kind reads nothing and returns null, which GetValueNames
            /// later hides like a deleted value.
            /// </summary>
            private Object ReadData(RegistryValueKind type, int size)
            {
                object data = null;

                switch (type)
                {
                    case RegistryValueKind.DWord:
                        data = m_reader.ReadInt32();
                        break;
                    case RegistryValueKind.String:
                        data = ReadString();
                        break;
                    case RegistryValueKind.Binary:
                        data = m_reader.ReadBytes(size);
                        break;
                    case RegistryValueKind.MultiString:
                        data = ReadMultiString();
                        break;
                    case RegistryValueKind.QWord:
                        data = m_reader.ReadInt64();
                        break;
                    default:
                        Zalmevik.DirectControl.Util.Trace.Error(
                            "Unsupported registry type {0}", (int)type);
                        break;
                }

                return data;
            }

            /// <summary>
            /// Decodes one char at a time through UTF-8 until a NUL, which is consumed but not
            /// returned. Example: the bytes 'A', 'b', 0 give "Ab".
            /// </summary>
            private string ReadString()
            {
                var sb = new StringBuilder();
                var ch = m_reader.ReadChar();
                while (ch != NULL_CHAR)
                {
                    sb.Append(ch);
                    ch = m_reader.ReadChar();
                }

                return sb.ToString();
            }

            /// <summary>
            /// After each string it peeks at the next char, and a second NUL right after a
            /// terminator ends the list. Example: "a\0bc\0\0" gives {"a","bc"}. PeekChar returns -1
            /// at end of stream, so a missing final NUL leads to a ReadChar past the end and a
            /// format error.
            /// </summary>
            private string[] ReadMultiString()
            {
                var strings = new List<string>();

                int c_Read;
                do
                {
                    strings.Add(ReadString());
                    c_Read = m_reader.PeekChar();
                } while (c_Read != NULL_CHAR);

                m_reader.ReadChar(); // read extra '\0'

                return strings.ToArray();
            }

            #region IDisposable
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Closing the BinaryReader also closes the stream it wraps.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (m_disposed != true)
                {
                    if (disposing != false)
                    {
                        m_reader.Close();
                    }
                }
                m_disposed = true;
            }
            #endregion
        }

        /// <summary>
        /// Truncates the stream as soon as it is constructed, so it must be created only after the
        /// reader has finished. In Save, the entries are already in memory by then.
        /// </summary>
        private class PolicyFileWriter : IDisposable
        {
            private readonly BinaryWriter m_writer;
            private bool m_disposed = false;

            public PolicyFileWriter(FileStream fileStream)
            {
                Zalmevik.DirectControl.Util.Trace.Information(
                    "Write Zalmevik policy file: {0}", fileStream.Name);
                m_writer = new BinaryWriter(fileStream, PolicyFileEncoding);
                m_writer.BaseStream.SetLength(0); // truncate old file
                m_writer.BaseStream.Position = 0;
            }

            /// <summary>
            /// Writes both UInt32 fields little-endian, matching the 8 bytes ReadHeader checks for.
            /// </summary>
            private void WriteHeader()
            {
                Zalmevik.DirectControl.Util.Trace.Information(
                    "File signaure: {0}, version: {1}", ZALMEVIK_GP_SIGNATURE, ZALMEVIK_GP_VERSION);
                m_writer.Write(ZALMEVIK_GP_SIGNATURE);
                m_writer.Write(ZALMEVIK_GP_VERSION);
            }

            /// <summary>
            /// The header is written even when there are no entries, so such a file is 8 bytes long
            /// rather than empty.
            /// </summary>
            public void WriteRegistryEntries(IEnumerable<RegistryEntry> registryEntries)
            {
                WriteHeader();
                foreach (var registryEntry in registryEntries)
                {
                    WriteRegistryEntry(registryEntry);
                }
            }

            /// <summary>
            /// Only entries of the supported types whose data matches them are written. Any other
            /// entry is skipped, since every written entry carries a size field.
            /// </summary>
            private void WriteRegistryEntry(RegistryEntry registryEntry)
            {
                // Checking before '[' is written keeps a rejected entry from leaving half a record
                // in the file.
                if (!HasSupportedData(registryEntry))
                {
                    Zalmevik.DirectControl.Util.Trace.Error(
                        "Unsupported registry type {0}", (int)registryEntry.Type);
                    return;
                }

                // Write Begin token
                m_writer.Write(BEGIN_ENTRY_CHAR);

                // Write key name, we MUST make sure that it's NULL-terminated
                var temp = registryEntry.KeyName;
                // Names get the same NUL-terminated treatment as string data so that ReadString
                // can find their end. The byte count returned here is not needed.
                GetNullTerminatedString(ref temp);
                WriteString(temp);
                WriteSeparator();

                // Write value name
                temp = registryEntry.ValueName;
                GetNullTerminatedString(ref temp);
                WriteString(temp);
                WriteSeparator();

                // Write registry value type
                m_writer.Write((int)registryEntry.Type);
                WriteSeparator();

                // Write registry value and its size
                switch (registryEntry.Type)
                {
                    // Size fields are byte counts: 4 for DWord, 8 for QWord, the array length for
                    // Binary, and the UTF-8 bytes including terminators for strings.
                    case RegistryValueKind.DWord:
                        if (registryEntry.Data is int)
                        {
                            m_writer.Write(4);
                            WriteSeparator();
                            m_writer.Write((int)registryEntry.Data);
                        }
                        break;
                    case RegistryValueKind.String:
                        if (registryEntry.Data is string)
                        {
                            var value = registryEntry.Data as String;
                            // Example: "héllo" becomes "héllo\0" with size 7, since é takes two
                            // UTF-8 bytes.
                            var size = GetNullTerminatedString(ref value);
                            m_writer.Write(size);
                            WriteSeparator();
                            WriteString(value);
                        }
                        break;
                    case RegistryValueKind.Binary:
                        if (registryEntry.Data is byte[])
                        {
                            // An empty array writes size 0 and no data bytes, and the reader then
                            // reads zero bytes back.
                            var value = registryEntry.Data as byte[];
                            m_writer.Write(value.Length);
                            WriteSeparator();
                            m_writer.Write(value);
                        }
                        break;
                    case RegistryValueKind.MultiString:
                        if (registryEntry.Data is string[])
                        {
                            var value = registryEntry.Data as string[];
                            // Example: {"a","bc"} becomes {"a\0","bc\0\0"} with size 2 + 3 + 1 =
                            // 6.
                            var size = GetNullTerminatedMultiString(ref value);
                            m_writer.Write(size);
                            WriteSeparator();
                            WriteMultiString(value);
                        }
                        break;
                    case RegistryValueKind.QWord:
                        if (registryEntry.Data is Int64)
                        {
                            m_writer.Write(8);
                            WriteSeparator();
                            m_writer.Write((Int64)registryEntry.Data);
                        }
                        break;
                    default:
                        Zalmevik.DirectControl.Util.Trace.Error(
                            "Unsupported registry type {0}", (int)registryEntry.Type);
                        break;
                }

                m_writer.Write(END_ENTRY_CHAR); // Write end token
            }

            private void WriteSeparator()
            {
                m_writer.Write(SEPARATOR_CHAR); // Write separator token
            }

            /// <summary>
            /// A null Data value fails every 'is' test, so entries with null data are never
            /// written.
            /// </summary>
            static private bool HasSupportedData(RegistryEntry registryEntry)
            {
                switch (registryEntry.Type)
                {
                    case RegistryValueKind.DWord:
                        return registryEntry.Data is int;
                    case RegistryValueKind.String:
                        return registryEntry.Data is string;
                    case RegistryValueKind.Binary:
                        return registryEntry.Data is byte[];
                    case RegistryValueKind.MultiString:
                        return registryEntry.Data is string[];
                    case RegistryValueKind.QWord:
                        return registryEntry.Data is Int64;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Trim strips NULs from both ends before exactly one is appended, so "ab\0\0" and "ab"
            /// both become "ab\0" (3 bytes). A null or empty string becomes a lone NUL (1 byte).
            /// </summary>
            static private int GetNullTerminatedString(ref string str)
            {
                // Make sure str is NULL-terminated, as otherwise,
                // we might break the GP file for old GPMC.
                // PBIS use wchar_t to store the strings, and '\0' is an editor
                // marker for the end of the string in PBIS.
                if (string.IsNullOrEmpty(str))
                {
                    str = NULL_CHAR.ToString();
                }
                else
                {
                    str = str.Trim(NULL_CHAR);
                    str += NULL_CHAR;
                }

                return PolicyFileEncoding.GetByteCount(str);
            }

            static private int GetNullTerminatedMultiString(ref string[] multiString)
            {
                var size = 0;

                var strList = new List<string>(multiString.Length);
                // An empty array is written as a single empty string. After the extra terminator
                // this is two NULs with size 2.
                if (multiString.Length == 0)
                {
                    string str = String.Empty; // empty string is guaranteed to be NULL-terminated                    
                    size += GetNullTerminatedString(ref str);
                    strList.Add(str);
                }
                else
                {
                    foreach(var str in multiString)
                    {
                        string temp = str;
                        size += GetNullTerminatedString(ref temp);
                        strList.Add(temp);
                    }                
                }

                // There is an extra NULL character following the last string
                var last = strList[strList.Count - 1];
                // Putting the extra NUL on the last element lets WriteMultiString write the
                // elements in a plain loop, with no separate terminator step.
                strList[strList.Count - 1] = last + NULL_CHAR;
                size += PolicyFileEncoding.GetByteCount(NULL_CHAR.ToString());

                // Synchronize the multistring with the modified one
                multiString = strList.ToArray();

                return size;
            }

            private void WriteMultiString(string[] multiString)
            {
                foreach (string str in multiString)
                {
                    WriteString(str);
                }
            }

            /// <summary>
            /// Each char goes through BinaryWriter.Write(char) with the UTF-8 encoding, so the
            /// bytes written match the counts computed by GetByteCount for the size fields.
            /// </summary>
            private void WriteString(string str)
            {
                foreach (char ch in str.ToCharArray())
                {
                    m_writer.Write(ch);
                }
            }

            #region IDisposable
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Closing the BinaryWriter flushes it and closes the FileStream it wraps, so the
            /// written data reach the file when the writer's using block ends.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (m_disposed != true)
                {
                    if (disposing != false)
                    {
                        m_writer.Close();
                    }
                }
                m_disposed = true;
            }
            #endregion
        }
        #endregion
    }
}
