using System.Collections;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Class representing a RoleAssignmentList.
    /// </summary>
    public class RoleAssignmentList : Serializable, IList<RoleAssignment>
    {
        /// <summary>
        /// List of RoleAssignments
        /// </summary>
        private readonly List<RoleAssignment> m_roleAssignments;

        /// <summary>
        /// SID of the user for which the assignments are valid
        /// </summary>
        public SerializableSid Sid { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public RoleAssignmentList()
        {
            // The list always exists, so members never need a null check on m_roleAssignments.
            m_roleAssignments = new List<RoleAssignment>();
        }

        /// <summary>
        /// Add all elements of the given enumerable to our internal array
        /// </summary>
        /// <param name="roleAssignments">List of role assignments to add</param>
        public void AddRange(IEnumerable<RoleAssignment> roleAssignments)
        {
            // Appends in enumeration order; null items in the input are kept as they are.
            m_roleAssignments.AddRange(roleAssignments);
        }

        /// <summary>
        /// Version number for use when serializing
        /// </summary>
        private const short Version = 1;

        #region serialization

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryWriter">The SimpleBinaryWriter to write to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Layout is version, sid, count, then each assignment in list order, so Deserialize
            // can size its loop.
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Sid);
            simpleBinaryWriter.Write(m_roleAssignments.Count);
            foreach (var roleAssignment in m_roleAssignments)
                simpleBinaryWriter.Write(roleAssignment);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <exception cref="IncompatibleVersionException">Thrown when the version number in the byte stream is wrong</exception>
        /// <param name="simpleBinaryReader">The SimpleBinaryReader to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Only a version newer than this class is refused; older streams are read as version
            // 1.
            var version = simpleBinaryReader.ReadInt16();
            if (version > Version)
                throw new IncompatibleVersionException(this, Version, version);

            Sid = simpleBinaryReader.Read<SerializableSid>();
            // The count written by Serialize drives the loop; zero yields an empty list, and a
            // negative count reads no items.
            var numberOfAssignments = simpleBinaryReader.ReadInt32();
            // Existing entries are dropped, so deserializing into a used instance replaces rather
            // than appends.
            m_roleAssignments.Clear();
            for (var index = 0; index < numberOfAssignments; index++)
            {
                // Each assignment checks its own version, so one too-new entry aborts the whole
                // list read.
                var roleAssignment = simpleBinaryReader.Read<RoleAssignment>();
                m_roleAssignments.Add(roleAssignment);
            }
        }
        #endregion

        /// <summary>
        /// See base class.
        /// </summary>
        /// <returns>String representation of this object</returns>
        public override string ToString()
        {
            // The list sid is printed alongside the assignments, each of which carries its own
            // sid.
            return SafeFormat.Format("(Sid={0}, Assignments={1})",
                Sid == null ? "<none>" : Sid.ToString(),
                m_roleAssignments.ListToString());
        }

        #region IList<RoleAssignment> members

        /// <summary>
        /// Gets the index of the item in our list
        /// </summary>
        /// <param name="item">Item to seek</param>
        /// <returns>The index of the item in the list</returns>
        public int IndexOf(RoleAssignment item)
        {
            // Lookups use RoleAssignment equality, which is reference equality since that type
            // does not override Equals.
            return m_roleAssignments.IndexOf(item);
        }

        /// <summary>
        /// Insert an item
        /// </summary>
        /// <param name="index">Index where we should insert</param>
        /// <param name="item">The item to insert</param>
        public void Insert(int index, RoleAssignment item)
        {
            m_roleAssignments.Insert(index, item);
        }

        /// <summary>
        /// Remove one index
        /// </summary>
        /// <param name="index">Index to remove</param>
        public void RemoveAt(int index)
        {
            m_roleAssignments.RemoveAt(index);
        }

        /// <summary>
        /// Get or set the item at a given index
        /// </summary>
        /// <param name="index">Index to change</param>
        /// <returns>Role assignment at the given index</returns>
        public RoleAssignment this[int index]
        {
            get
            {
                return m_roleAssignments[index];
            }
            set
            {
                m_roleAssignments[index] = value;
            }
        }

        /// <summary>
        /// Add an item to the end of our list
        /// </summary>
        /// <param name="item">Item to add</param>
        public void Add(RoleAssignment item)
        {
            m_roleAssignments.Add(item);
        }

        /// <summary>
        /// Clear our list
        /// </summary>
        public void Clear()
        {
            m_roleAssignments.Clear();
        }

        /// <summary>
        /// Indicates whether the list contains a given item
        /// </summary>
        /// <param name="item">Item to look for</param>
        /// <returns>True if we contain this item</returns>
        public bool Contains(RoleAssignment item)
        {
            // Matches by reference, so a distinct copy with equal fields is not found.
            return m_roleAssignments.Contains(item);
        }

        /// <summary>
        /// Clobber a given array with the results of CopyTo
        /// </summary>
        /// <param name="array">Array to clobber</param>
        /// <param name="arrayIndex">Index at which to clobber</param>
        public void CopyTo(RoleAssignment[] array, int arrayIndex)
        {
            m_roleAssignments.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets a count of the elements in this list
        /// </summary>
        public int Count
        {
            get { return m_roleAssignments.Count; }
        }

        /// <summary>
        /// Gets a Boolean value indicating if this collection is or is not ReadOnly
        /// </summary>
        public bool IsReadOnly
        {
            // The list is always writable, including while it is being enumerated elsewhere.
            get { return false; }
        }

        /// <summary>
        /// Remove an item from the list
        /// </summary>
        /// <param name="item">Item to remove</param>
        /// <returns>True if the item was removed; false if it wasn't found</returns>
        public bool Remove(RoleAssignment item)
        {
            // Removes only the first matching reference.
            return m_roleAssignments.Remove(item);
        }

        /// <summary>
        /// Interface method to return IEnumerator(RoleAssignment)
        /// </summary>
        /// <returns>IEnumerator with RoleAssignment params</returns>
        public IEnumerator<RoleAssignment> GetEnumerator()
        {
            // List enumerators throw if the list changes during enumeration.
            return m_roleAssignments.GetEnumerator();
        }

        /// <summary>
        /// Interface method to return IEnumerator
        /// </summary>
        /// <returns>IEnumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_roleAssignments.GetEnumerator();
        }
        #endregion
    }
}
