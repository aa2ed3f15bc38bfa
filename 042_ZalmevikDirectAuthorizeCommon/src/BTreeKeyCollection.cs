/*
 * Exposes the keys of a B+ tree as a collection whose only working member is enumeration. Each
 * enumerator walks the tree by asking for the first key and then, each time, for the key after the
 * one it last returned, keeping no other state. Both types hold the tree object they were given,
 * so they read whatever tree that object currently represents.
 */
using System.Collections;
using System.Collections.Generic;
using BplusDotNet;

namespace Zalmevik.DirectAuthorize.Common
{
    // This class encapsulates the ICollection<string> interface over to contain the keys to a B+ Tree.
    public partial class BTree
    {
        // Class that supports sorted iteration over the items in a BTree.
        public class BTreeKeyCollection : ICollection<string>
        {
            private xBplusTreeBytes m_bplusTree;
            // Construct a collection wrapper around the provided B+ tree.
            public BTreeKeyCollection(xBplusTreeBytes xBplusTreeBytes)
            {
                // Client should ensure that this collection's lifespan is not longer than the associated BTree.
                m_bplusTree = xBplusTreeBytes;
            }

            public void Add(string item)
            {
                throw new System.NotImplementedException();
            }

            public void Clear()
            {
                throw new System.NotImplementedException();
            }

            public bool Contains(string item)
            {
                throw new System.NotImplementedException();
            }

            public void CopyTo(string[] array, int arrayIndex)
            {
                throw new System.NotImplementedException();
            }

            public int Count
            {
                get { throw new System.NotImplementedException(); }
            }

            public bool IsReadOnly
            {
                get { throw new System.NotImplementedException(); }
            }

            public bool Remove(string item)
            {
                throw new System.NotImplementedException();
            }

            public IEnumerator<string> GetEnumerator()
            {
                // Each call returns a new enumerator that starts before the first key, so separate
                // loops do not share a position.
                return new BTreeKeyEnumerator(m_bplusTree);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                throw new System.NotImplementedException();
            }
        }

        // Provide implementation of IEnumerator to allow iteration over the collection.
        private class BTreeKeyEnumerator : IEnumerator<string>
        {
            private readonly xBplusTreeBytes m_bplusTree;

            public BTreeKeyEnumerator(xBplusTreeBytes xBplusTreeBytes)
            {
                m_bplusTree = xBplusTreeBytes;
                // A null Current marks the position before the first key. MoveNext and Reset rely
                // on this.
                Current = null;
            }

            public string Current { get; private set; }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public bool MoveNext()
            {
                string nextKey;
                // For example, with keys "a" and "b", the first call yields "a". The second calls
                // NextKey("a") and yields "b". The third gets null and returns false.
                if (Current == null)
                {
                    nextKey = m_bplusTree.FirstKey();
                }
                else
                {
                    nextKey = m_bplusTree.NextKey(Current);
                }
                if (nextKey == null)
                {
                    // At the end, Current is left at the last key returned rather than being
                    // cleared.
                    return false;
                }
                Current = nextKey;
                return true;
            }

            public void Reset()
            {
                // Clearing Current makes the next MoveNext start again from FirstKey.
                Current = null;
            }

            public void Dispose()
            {
            }
        }
    }
}
