/*
 * Presents a byte-array store (the BTree) as a string-keyed dictionary of TValue. Each entry is
 * stored as a serialized WrappedValue, which holds either a value or an Error. Writes go through
 * Serialize. The indexer getter and the two-argument TryGetValue go through Deserialize, which
 * rethrows a stored Error's Exception. The three-argument TryGetValue instead returns the Error to
 * the caller. Every public member other than the constructor and Dispose first checks the disposed
 * flag, so calls made after Dispose or Close throw ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalmevik.Garratia;
namespace Zalmevik.DirectAuthorize.Common
{
    public class SerializedBTree<TValue>: IDictionary<string, TValue>, IDisposable where TValue :Serializable,new()
    {
        /// <summary>
        /// Owned by this instance: Dispose(true) disposes it and sets it to null, so nothing may
        /// use it after disposal.
        /// </summary>
        private BTree m_bTree;
        private bool m_disposed=false;

        /// <summary>
        /// Stored record layout, in order: Int16 version, then the value, then the error.
        /// Deserialize reads the fields back in that same order.
        /// </summary>
        private class WrappedValue : Serializable
        {
            /// <summary>
            /// Written at the front of every record. Readers accept any stored version up to this
            /// one.
            /// </summary>
            const Int16 Version=1;

            public TValue Value { get; set; }
            public  Error Error{ get; set;}

            public WrappedValue()
            {
                this.Value = default(TValue);
                this.Error = null;
            }
            public WrappedValue(TValue value,Error error)
            {
                this.Value = value;
                this.Error = error;
            }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write(Version);
                simpleBinaryWriter.Write(this.Value);
                simpleBinaryWriter.Write(this.Error);
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                Int16 version=simpleBinaryReader.ReadInt16();
                // Records written by a newer layout are refused: a stored version 2 against
                // Version 1 throws. Versions 1 and lower read on.
                if (version > Version)
                    throw new IncompatibleVersionException(this, Version, version);
                this.Value = simpleBinaryReader.Read<TValue>();
                this.Error = simpleBinaryReader.Read<Error>();
            }

            public override String ToString()
            {
                return SafeFormat.Format("(Value={0}, Error={1})", new object[] {
                        this.Value==null?"<none>": this.Value.ToString(),
                        this.Error==null?"<none>":this.Error.ToString() });
            }
        }

        public SerializedBTree(BTree bTree)
        {
            this.m_bTree = bTree;
        }

        public void Commit()
        {
            this.ThrowIfDisposed();
            this.m_bTree.Commit();
        }

        public void RollBack()
        {
            this.ThrowIfDisposed();
            this.m_bTree.RollBack();
        }

        /// <summary>
        /// The disposed check runs before Dispose, so closing an instance twice throws, while
        /// calling Dispose twice does not.
        /// </summary>
        public void Close()
        {
            this.ThrowIfDisposed();
            this.Dispose();
        }

        public bool IsEmpty()
        {
            this.ThrowIfDisposed();
            return this.m_bTree.IsEmpty();
        }

        /// <summary>
        /// Stores default(TValue) together with the error under the key. A later this[key] or
        /// two-argument TryGetValue then throws error.Exception. The three-argument TryGetValue
        /// instead returns true, a default value and the error.
        /// </summary>
        public void AddException(String key,Error error)
        {
            this.ThrowIfDisposed();
            this.m_bTree[key] = Serialize(default(TValue), error);
        }

        public void Add(string key, TValue value)
        {
            this.ThrowIfDisposed();
            throw new System.NotImplementedException();
        }

        public bool ContainsKey(string key)
        {
            this.ThrowIfDisposed();
            return this.m_bTree.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get
            {
                this.ThrowIfDisposed();
                return this.m_bTree.Keys;
            }
        }

        public bool Remove(string key)
        {
            this.ThrowIfDisposed();
            return this.m_bTree.Remove(key);
        }

        /// <summary>
        /// The return value reports only whether the key exists. If the stored record carries an
        /// Error, the Deserialize call throws its Exception rather than returning true.
        /// </summary>
        public bool TryGetValue(string key, out TValue value)
        {
            this.ThrowIfDisposed();
            byte[] bytes;
            bool ret = this.m_bTree.TryGetValue(key, out bytes);
            if (ret)
                value = Deserialize(bytes);
            else
                value = default(TValue);
            return ret;
        }
        /// <summary>
        /// return error (null) if no error attached
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool TryGetValue(string key, out TValue value, out Error error)
        {
            this.ThrowIfDisposed();
            byte[] bytes;
            bool ret = this.m_bTree.TryGetValue(key, out bytes);
            if(ret)
            {
                // Decoded directly rather than through Deserialize, so a stored Error is handed
                // back in the out parameter instead of being thrown.
                WrappedValue wrappedValue = Serializable.Deserialize<WrappedValue>(bytes);
                value = wrappedValue.Value;
                error = wrappedValue.Error;
            }
            else
            {
                value = default(TValue);
                // A missing key yields false, a default value and a null error. A present key with
                // no attached error also gives a null error, so callers must check the return
                // value to tell these apart.
                error = null;
            }
            return ret;
        }
        
        public ICollection<TValue> Values
        {
            get
            {
                this.ThrowIfDisposed();
                throw new System.NotImplementedException();
            }
        }

        public TValue this[string key]
        {
            get
            {
                this.ThrowIfDisposed();
                // Goes through Deserialize, so reading a key stored by AddException throws that
                // error's Exception.
                return Deserialize(this.m_bTree[key]);
            }
            set
            {
                this.ThrowIfDisposed();
                // Writes the value with a null Error, which replaces any error previously attached
                // to the key.
                this.m_bTree[key] = Serialize(value);
            }
        }

        public void Add(KeyValuePair<string, TValue> item)
        {
            this.ThrowIfDisposed();
            throw new System.NotImplementedException();
        }

        public void Clear()
        {
            this.ThrowIfDisposed();
            this.m_bTree.Clear();
        }

        public bool Contains(KeyValuePair<string, TValue> item)
        {
            this.ThrowIfDisposed();
            throw new System.NotImplementedException();
        }

        public void CopyTo(KeyValuePair<string, TValue>[] array, int arrayIndex)
        {
            this.ThrowIfDisposed();
            throw new System.NotImplementedException();
        }

        public int Count
        {
            get
            {
                this.ThrowIfDisposed();
                throw new System.NotImplementedException();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                this.ThrowIfDisposed();
                return false;
            }
        }

        public bool Remove(KeyValuePair<string, TValue> item)
        {
            this.ThrowIfDisposed();
            throw new System.NotImplementedException();
        }

        public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
        {
            this.ThrowIfDisposed();
            throw new System.NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            this.ThrowIfDisposed();
            throw new System.NotImplementedException();
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do after an explicit dispose, so it is suppressed.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Deserialize value, throwing the attached error if there is one
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static TValue Deserialize(byte[] bytes)
        {
            WrappedValue wrappedValue = Serializable.Deserialize<WrappedValue>(bytes);
            // Turns a stored failure back into an exception at read time. Callers of this path
            // never see the Error object itself.
            if (wrappedValue.Error != null)
                throw wrappedValue.Error.Exception;
            else
                return wrappedValue.Value;
        }
        /// <summary>
        /// Serialize value, with optional error attached
        /// </summary>
        /// <param name="value"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private static byte[] Serialize(TValue value, Error error=null)
        {
            // The error defaults to null, so ordinary writes store a plain value record.
            return Serializable.Serialize(new WrappedValue(value, error));
        }


        /// <summary>
        /// The flag makes a second call a no-op. Only the explicit path (disposing true) touches
        /// m_bTree. The finalizer path just sets the flag, since the tree may already have been
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!this.m_disposed)
            {
                if (disposing)
                {
                    this.m_bTree.Dispose();
                    this.m_bTree = null;
                }
                this.m_disposed=true;
            }
        }

        ~SerializedBTree()
        {
            // Passes false so the finalizer leaves the BTree alone.
            Dispose(false);
        }

        private void ThrowIfDisposed()
        {
            // Guards every public member against use after Dispose or Close.
            if (this.m_disposed)
                throw new System.ObjectDisposedException("SerializedBTree");
        }
    }
}
