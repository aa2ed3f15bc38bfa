/*
 * Presents an on-disk B+ tree, kept as a pair of files that share a base path and differ only by
 * the .keys and .data extensions, as a dictionary from strings to byte arrays. The constructor
 * chooses, from the FileMode and from whether both files already exist, to reopen the pair or to
 * delete it and initialize a fresh one. Clear repeats that delete-and-initialize on a live
 * instance. Reads, writes and removals go straight to the tree, and pending changes are kept or
 * dropped through Commit and RollBack. Static helpers check, delete or relocate a file pair
 * without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using BplusDotNet;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    // This class manages a BplusTree and associated data file on disk. It closely follows
    // most of the interface of a Dictionary, using a string key and and array of bytes as value.
    //
    // BTree will not clean up previous instance of a BTree when using Filemode Create or
    // OpenOrCreate.
    public partial class BTree : IDictionary<string, byte[]>, IDisposable
    {
        /// <summary>
        /// The live tree handle. Clear replaces it with a new one, and Dispose sets it to null
        /// after shutting it down.
        /// </summary>
        private BplusDotNet.xBplusTreeBytes m_bplusTree;
        /// <summary>
        /// This is rebuilt whenever m_bplusTree is replaced. A Keys collection fetched before Clear
        /// still wraps the previous tree object.
        /// </summary>
        private BTreeKeyCollection m_bTreeKeyCollection;
        private readonly string m_baseFilePath;
        /// <summary>
        /// Only OpenNew uses this, passing it to Initialize. OpenExisting reopens the files without
        /// it.
        /// </summary>
        private readonly int m_keyPrefixLength;

        //
        // Manage files.
        //

        public const string KeyFileExtension = ".keys";

        public const string DataFileExtension = ".data";

        /// <summary>
        /// Set once by Dispose(bool). After that, ThrowIfDisposed makes every public instance
        /// member except Dispose throw.
        /// </summary>
        private bool m_disposed;
        public BTree(string baseFilePath, FileMode fileMode, int keyPrefixLength)
        {
            if (string.IsNullOrEmpty(baseFilePath))
            {
                throw new ArgumentException("Base file path may not be null or empty", baseFilePath);
            }
            m_baseFilePath = baseFilePath;
            m_keyPrefixLength = keyPrefixLength;

            // Both files must be present for the pair to count as existing. A lone .keys or .data
            // file is treated as absent.
            var existingFile = File.Exists(GetKeyFile(baseFilePath)) && File.Exists(GetDataFile(baseFilePath));

            switch (fileMode)
            {
                // This throws only when both files exist. If just one exists, the Delete below
                // removes it before new files are initialized.
                case FileMode.CreateNew:
                    {
                        if (existingFile)
                        {
                            throw new IOException("File already exists");
                        }
                        Delete(baseFilePath);
                        OpenNew();
                        break;
                    }
                case FileMode.Create:
                    {
                        // File.Delete does not throw for a missing file, so Create works whether
                        // or not either file is present.
                        Delete(baseFilePath);
                        OpenNew();
                        break;
                    }
                case FileMode.Open:
                    {
                        if (!existingFile)
                        {
                            // This is thrown if either file is missing, not only when both are
                            // missing.
                            throw new FileNotFoundException("File not found", baseFilePath);
                        }
                        OpenExisting();
                        break;
                    }
                case FileMode.OpenOrCreate:
                    {
                        if (existingFile)
                        {
                            OpenExisting();
                        }
                        else
                        {
                            // This branch also covers a lone leftover file, which is removed so
                            // Initialize starts from an empty pair.
                            Delete(baseFilePath);
                            OpenNew();
                        }
                        break;
                    }
                default:
                    {
                        throw new ArgumentException(SafeFormat.Format("File mode {0} is not supported", fileMode));
                    }
            }
        }

        //
        // Provide some additional methods beyond the IDictionary interface.
        //

        // Write pending changes to the data file.
        public void Commit()
        {
            ThrowIfDisposed();
            m_bplusTree.Commit();
        }

        // Discard let B+ Tree discard changes pending since the last commit.
        public void RollBack()
        {
            ThrowIfDisposed();
            // Abort drops the changes made since the last Commit, so the tree's contents revert to
            // the last committed state.
            m_bplusTree.Abort();
        }

        // Close the file.
        public void Close()
        {
            ThrowIfDisposed();
            // Close checks for disposal first, so a second Close throws ObjectDisposedException,
            // while calling Dispose repeatedly does not.
            Dispose();
        }

        // Check if empty as faster
        public bool IsEmpty()
        {
            ThrowIfDisposed();
            // A null first key means the tree holds no keys. The answer comes without counting
            // entries, which Count cannot provide.
            return m_bplusTree.FirstKey() == null;
        }

        //
        // Implement file management of the underlying data.
        //

        // Check if BTree exists. Throws if only one of the files exists. 
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public static bool Exists(string baseFileName)
        {
            var keyFileExists = File.Exists(GetKeyFile(baseFileName));
            var dataFileExists = File.Exists(GetDataFile(baseFileName));

            // A mismatched pair is reported as an error rather than as true or false. The
            // constructor, by contrast, deletes such a leftover in its create modes.
            if (keyFileExists != dataFileExists)
            {
                throw new IOException("Only one of the key and data files exist");
            }

            return keyFileExists;
        }

        public static void Delete(string baseFileName)
        {
            // Each delete is skipped silently when its file is missing, so this works on a full,
            // partial or absent pair.
            File.Delete(GetKeyFile(baseFileName));
            File.Delete(GetDataFile(baseFileName));
        }

        private static void MoveFile(string sourceFileName, string destDirectory, string prefixCode)
        {
            if (File.Exists(sourceFileName))
            {
                var fileInfo = new FileInfo(sourceFileName);
                // Make sure there are no name conflicts
                var destinationFileName = Path.Combine(destDirectory, String.Format("{0}_{1}", prefixCode, fileInfo.Name));
                Log.Verbose("Move file from {0} to {1}.", sourceFileName, destinationFileName);
                // File.Move throws if the destination already exists. The per-call prefix keeps
                // repeated moves of the same base name into one directory apart.
                File.Move(sourceFileName, destinationFileName);
            }
        }

        public static void Move(string baseFileName, string destDirectory)
        {
            Log.Verbose("Move BTree files {0} to {1}.", baseFileName, destDirectory);
            // One GUID is shared by both files, so the moved .keys and .data files still share a
            // base name and can be found as a pair.
            var prefixCode = Guid.NewGuid().ToString();
            MoveFile(GetKeyFile(baseFileName), destDirectory, prefixCode);
            MoveFile(GetDataFile(baseFileName), destDirectory, prefixCode);
        }

        //
        // Implement all unimplemented IDictionary members. 
        //
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void Add(string key, byte[] value)
        {
            ThrowIfDisposed();
            throw new NotImplementedException();
        }

        //
        // Implement all supported IDictionary members. Pass them down to the B+ tree underlying it.
        //

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public bool ContainsKey(string key)
        {
            ThrowIfDisposed();
            return m_bplusTree.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get
            {
                ThrowIfDisposed();
                // xBplusTreeBytes can internally precache keys so we a reference version of them with 
                // each instance of BTree. 
                return m_bTreeKeyCollection;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public bool Remove(string key)
        {
            ThrowIfDisposed();
            // The key is checked first so the method can return the bool that IDictionary.Remove
            // requires, reporting false for a missing key instead of calling RemoveKey.
            if (m_bplusTree.ContainsKey(key))
            {
                m_bplusTree.RemoveKey(key);
                return true;
            }
            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public bool TryGetValue(string key, out byte[] value)
        {
            ThrowIfDisposed();
            // Looking the key up first lets a missing key produce false and a null value instead
            // of going through the indexer.
            if (m_bplusTree.ContainsKey(key))
            {
                value = m_bplusTree[key];
                return true;
            }
            value = null;
            return false;
        }

        public ICollection<byte[]> Values
        {
            get
            {
                ThrowIfDisposed();
                throw new NotImplementedException();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public byte[] this[string key]
        {

            get
            {
                ThrowIfDisposed();
                return m_bplusTree[key];
            }
            set
            {
                ThrowIfDisposed();
                // This inserts the key or overwrites its value. Like other changes, it is pending
                // until Commit.
                m_bplusTree[key] = value;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void Add(KeyValuePair<string, byte[]> item)
        {
            ThrowIfDisposed();
            throw new NotImplementedException();
        }

        public void Clear()
        {
            ThrowIfDisposed();
            // The current tree is shut down before its files are deleted. OpenNew then creates an
            // empty pair at the same base path and a fresh key collection.
            m_bplusTree.Shutdown();
            Delete(m_baseFilePath);
            OpenNew();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public bool Contains(KeyValuePair<string, byte[]> item)
        {
            ThrowIfDisposed();
            throw new NotImplementedException();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void CopyTo(KeyValuePair<string, byte[]>[] array, int arrayIndex)
        {
            ThrowIfDisposed();
            throw new NotImplementedException();
        }

        // Return count of key-value pairs in the dictionary
        public int Count
        {
            get
            {
                ThrowIfDisposed();
                throw new NotImplementedException();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                ThrowIfDisposed();
                return false;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public bool Remove(KeyValuePair<string, byte[]> item)
        {
            ThrowIfDisposed();
            throw new NotImplementedException();
        }

        public IEnumerator<KeyValuePair<string, byte[]>> GetEnumerator()
        {
            ThrowIfDisposed();
            throw new NotImplementedException();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            ThrowIfDisposed();
            throw new NotImplementedException();
        }

        //
        // Implement utility functions to support above method. 
        //

        private static string GetKeyFile(string baseFileName)
        {
            // Path.ChangeExtension replaces any existing extension. Both "store" and "store.db"
            // map to "store.keys", so base paths that differ only by extension share one file
            // pair.
            return Path.ChangeExtension(baseFileName, KeyFileExtension);
        }

        private static string GetDataFile(string baseFileName)
        {
            return Path.ChangeExtension(baseFileName, DataFileExtension);
        }

        private void OpenNew()
        {
            // Initialize creates the two files. The constructor and Clear delete any previous pair
            // before calling this.
            m_bplusTree = xBplusTreeBytes.Initialize(GetKeyFile(m_baseFilePath), GetDataFile(m_baseFilePath), m_keyPrefixLength);
            m_bTreeKeyCollection = new BTreeKeyCollection(m_bplusTree);
        }

        private void OpenExisting()
        {
            // The key stream is opened first, and each later step disposes whatever streams are
            // already open if it fails, so a failed open leaves no file handles behind.
            Stream keyStream = new FileStream(GetKeyFile(m_baseFilePath), FileMode.Open, FileAccess.ReadWrite);
            Stream dataStream;
            try
            {
                dataStream = new FileStream(GetDataFile(m_baseFilePath), FileMode.Open, FileAccess.ReadWrite);
            }
            catch (Exception)
            {
                keyStream.Dispose();
                throw;
            }
            try
            {
                // On success, both streams are handed to the reopened tree and are not disposed
                // here.
                m_bplusTree = xBplusTreeBytes.ReOpen(keyStream, dataStream);
            }
            catch (Exception)
            {
                keyStream.Dispose();
                dataStream.Dispose();
                throw;
            }
            m_bTreeKeyCollection = new BTreeKeyCollection(m_bplusTree);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Dispose Pattern

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // The tree is shut down only on an explicit Dispose. On the finalizer path,
                // disposing is false and m_bplusTree is not touched.
                if (disposing && m_bplusTree != null)
                {
                    // Attempt a clean shutdown.
                    try
                    {
                        m_bplusTree.Shutdown();
                    }
                    catch (Exception e)
                    {
                        // A failed shutdown is logged and swallowed, so Dispose itself does not
                        // throw, and the instance is still marked disposed.
                        Log.Verbose("Unable to cleanly shutdown BTree: {0}", e);
                    }
                    m_bplusTree = null;
                }
                m_disposed = true;
            }
        }

        ~BTree()
        {
            Dispose(false);
        }

        #endregion

        private void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("BTree");
            }
        }
    }
}
