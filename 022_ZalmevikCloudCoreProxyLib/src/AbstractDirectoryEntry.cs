using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// A directory object read either as a DirectoryEntry or as a SearchResult, so the group
    /// searches can walk users and the groups they find in one form.
    /// </summary>
    public class AbstractDirectoryEntry
    {
        private readonly DirectoryEntry m_entry;
        private readonly SearchResult m_result;

        public AbstractDirectoryEntry(DirectoryEntry entry)
        {
            m_entry = entry;
        }

        public AbstractDirectoryEntry(SearchResult result)
        {
            m_result = result;
        }

        public static implicit operator AbstractDirectoryEntry(DirectoryEntry entry)
        {
            return entry == null ? null : new AbstractDirectoryEntry(entry);
        }

        public static implicit operator AbstractDirectoryEntry(SearchResult result)
        {
            return result == null ? null : new AbstractDirectoryEntry(result);
        }

        public string Path
        {
            get { return m_entry != null ? m_entry.Path : m_result.Path; }
        }

        public string DistinguishedName
        {
            get { return GetValue<string>("distinguishedName"); }
        }

        private IEnumerable Values(string attribute)
        {
            if (m_entry != null)
                return m_entry.Properties.Contains(attribute) ? m_entry.Properties[attribute] : new object[0];
            return m_result.Properties.Contains(attribute) ? m_result.Properties[attribute] : new object[0];
        }

        /// <summary>
        /// The first value of the attribute, or default(T) when it has none of that type.
        /// </summary>
        public T GetValue<T>(string attribute)
        {
            return GetValues<T>(attribute).FirstOrDefault();
        }

        public IEnumerable<T> GetValues<T>(string attribute)
        {
            return Values(attribute).OfType<T>().ToList();
        }
    }
}
