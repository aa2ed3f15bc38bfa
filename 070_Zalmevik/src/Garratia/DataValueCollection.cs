using System.Collections;
using System.Collections.Generic;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Represents a collection of data values. It is like a string array but you can specify either an enumeration/list or a single of string.
    /// </summary>
    public class DataValueCollection : IList<string>
    {
        private IList<string> m_list;

        /// <summary>
        /// Instantiates a new instance of the <see cref="DataValueCollection"/> class.
        /// </summary>
        public DataValueCollection()
        {
            m_list = new List<string>();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="DataValueCollection"/> class.
        /// </summary>
        /// <param name="list">The list to be copied.</param>
        internal DataValueCollection(IList<string> list)
        {
            // The list is copied, so later changes to the caller's list do not affect this
            // collection, and changes here do not affect the caller's list.
            m_list = new List<string>(list);
        }

        /// <summary>
        /// Gets or sets the data value or value collection. If there are more than one item then assign a string list. If there are only one item, then you can either assign a string or a string list. If there are no items, then you can only assign a string list.
        /// </summary>
        public object Value
        {
            get
            {
                // The shape of the result depends on the count. Two or more items return the list,
                // one item returns the bare string, and none returns null. Callers must check the
                // type, not just for null.
                if (Count > 1)
                {
                    // This returns the internal list itself, not a copy, so changes made through
                    // the returned object show up in this collection.
                    return m_list;
                }
                else if (Count == 1)
                {
                    return m_list[0];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // The collection is cleared before the type check. A rejected value therefore
                // still leaves the collection empty, and assigning null leaves it empty without
                // throwing.
                this.Clear();
                // A string is an IEnumerable of char, not of string, so it never matches this
                // branch and is handled as a single value below. A list or array of strings,
                // including an empty one, lands here.
                if (value is IEnumerable<string>)
                {
                    // Items are added as they are enumerated, null entries included. Any
                    // duplicates are kept.
                    foreach (var item in value as IEnumerable<string>)
                        this.Add(item);
                }
                else if (value is string)
                {
                    this.Add(value as string);
                }
                else if (value != null)
                {
                    // Any other type is rejected, such as an int or a list of objects. This
                    // happens after the clear, so the previous contents are already gone.
                    throw new System.ArgumentException("Only string or string list is allowed.");
                }
            }
        }

        #region IList<string> Members

        /// <summary>
        /// Removes the item at the specified position from the <see cref="DataValueCollection" />.
        /// </summary>
        /// <param name="index">The item's index.</param>
        public void RemoveAt(int index)
        {
            m_list.RemoveAt(index);
        }

        /// <summary>
        /// Gets the position of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// The index of the item.
        /// </returns>
        public int IndexOf(string item)
        {
            return m_list.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item into the <see cref="DataValueCollection" />.
        /// </summary>
        /// <param name="index">The index in <see cref="DataValueCollection" /> where the item should be inserted.</param>
        /// <param name="item">The item to insert.</param>
        public void Insert(int index, string item)
        {
            m_list.Insert(index, item);
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element (value) to get or set in the collection</param>
        /// <returns>The element at the specified index.</returns>
        public string this[int index]
        {
            get
            {
                return m_list[index];
            }
            set
            {
                m_list[index] = value;
            }
        }
        #endregion

        #region ICollection<string> Members

        /// <summary>
        /// Removes all items from the <see cref="DataValueCollection" />.
        /// </summary>
        public void Clear()
        {
            m_list.Clear();
        }

        /// <summary>
        /// Gets the number of items in the <see cref="DataValueCollection" />.
        /// </summary>
        public int Count
        {
            get { return m_list.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            // The backing store is always a List of string in the shown constructors, so this
            // reports false.
            get { return m_list.IsReadOnly; }
        }

        /// <summary>
        /// Adds an item to the <see cref="DataValueCollection" />.
        /// </summary>
        /// <param name="item">The item to be added to the <see cref="DataValueCollection" />.</param>
        public void Add(string item)
        {
            m_list.Add(item);
        }

        /// <summary>
        /// Determines whether the <see cref="DataValueCollection" /> contains the specified item.
        /// </summary>
        /// <param name="item">The item to locate.</param>
        /// <returns>
        /// true if item was found in the <see cref="DataValueCollection" />
        /// </returns>
        public bool Contains(string item)
        {
            return m_list.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="DataValueCollection" /> to an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">The one-dimensional array that is the destination of the elements copied from <see cref="DataValueCollection" />. The array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(string[] array, int arrayIndex)
        {
            m_list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific item from the <see cref="DataValueCollection" />.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>
        /// true if item was successfully removed from the <see cref="DataValueCollection" />; otherwise, false. This method also returns false if item is not found in the original <see cref="DataValueCollection" />.
        /// </returns>
        public bool Remove(string item)
        {
            return m_list.Remove(item);
        }

        #endregion

        #region IEnumerable<string> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator{T}"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<string> GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both iterate the same backing
        /// list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
    }
}
