/*
 * Yields the string values of a directory group's member attribute, fetching them one page at a
 * time. Each MoveNext first walks the values already buffered. Once they run out, it asks the
 * directory entry to reload only the next numeric range of the member attribute, keeps the
 * returned values as the new buffer, and adds their count to a running total that fixes where the
 * following range starts. A short page, a missing attribute or the range-not-found error ends the
 * walk, and from then on MoveNext keeps returning false.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    ///  This enumerator enumerates the _explicit_ members of an AD group using attribute range retrieval
    ///  to avoid hitting AD's default return maximum of 1500
    /// </summary>
    public class ExplicitGroupMemberEnumerator : IEnumerator<string>
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ExplicitGroupMemberEnumerator");
        /// <summary>
        /// Entry whose property cache is reloaded for every range; Dispose leaves it to the caller.
        /// </summary>
        private DirectoryEntry m_group;
        private readonly string m_groupDn;
        private readonly int m_maxPageSize;

        /// <summary>
        /// Count of values received so far; it is the start index of the next range and the offset
        /// that moves the range forward.
        /// </summary>
        private int m_totalNumMembersFound;
        /// <summary>
        /// Set once no further range should be requested; it is checked only after the buffer is
        /// drained, so values already buffered are still returned.
        /// </summary>
        private bool m_lastRange;
        /// <summary>
        /// Values of the current range and the position of Current within them; null and -1
        /// together mean nothing is buffered.
        /// </summary>
        private PropertyValueCollection m_valueBuffer = null;
        private int m_indexInValueBuffer = -1;

        public ExplicitGroupMemberEnumerator(DirectoryEntry groupArg)
        {
            m_group = groupArg;
            // Falls back to 1500 when the setting is absent, so the first request covers range
            // 0-1499.
            m_maxPageSize = Settings.GetInt("RangedRetrievalMaxPageSize", 1500);

            // Used only in log messages; it is null when the entry has no distinguishedName
            // loaded.
            m_groupDn = m_group.Properties.Contains("distinguishedName") ?
                (string)m_group.Properties["distinguishedName"][0] : null;
            s_logger.DebugFormat("ExplicitGroupMemberEnumerator: groupGuid={0}, groupDn={1}, maxPageSize={2}", m_group.Guid, m_groupDn, m_maxPageSize);

            m_totalNumMembersFound = 0;
            m_lastRange = false;
            InvalidateValueBuffer();

        }

        private void InvalidateValueBuffer()
        {
             m_valueBuffer = null;
             m_indexInValueBuffer = -1;
        }

        public bool MoveNext ()
        {
            // As long as we still have members in the range we just retrieved, our job is easy
            if (m_valueBuffer != null && m_valueBuffer.Count - 1 > m_indexInValueBuffer)
            {
                m_indexInValueBuffer++;
                return true;
            }

            // Cleared before fetching so that a failed or empty fetch leaves no stale page behind.
            InvalidateValueBuffer();

            if (m_lastRange) {
                return false;
            }

            int rangeBegin = m_totalNumMembersFound;
            // The end is inclusive: with 1500 found and a page size of 1500, this asks for
            // member;range=1500-2999.
            int rangeEnd = m_totalNumMembersFound + m_maxPageSize - 1;

            string attrWithRange = String.Format("member;range={0}-{1}", rangeBegin, rangeEnd);
            s_logger.DebugFormat("ExplicitGroupMemberEnumerator.MoveNext: memberRangePropertyName={0}", attrWithRange);

            try {
                // Reloads only the requested range of the member attribute into the entry's
                // property cache, which the lines below then read.
                m_group.RefreshCache(new string[] {attrWithRange});
            } catch (DirectoryServicesCOMException e) {
                // At the end of the range, this generates DirectoryServicesCOMException with
                // ExtendedError 8481: The specified range could not be found for this attribute.
                if (e.ExtendedError == 8481) {
                    s_logger.WarnFormat("DirectoryServicesCOMException with ExtendedError 8481 indicates no more ranges");
                    m_lastRange = true;
                    return false;
                } else {
                    s_logger.WarnFormat("Unexpected DirectoryServicesCOMException with ExtendedError {0}: {1}", e.ExtendedError, e);
                    // The running count is unchanged and the walk is not marked finished, so a
                    // later MoveNext asks for the same range again.
                    throw;
                }
            }
            PropertyCollection props = m_group.Properties;

            if (props.Contains("member")) {
                PropertyValueCollection valuesInRange = props["member"];

                if (valuesInRange != null && valuesInRange.Count > 0) {
                    m_valueBuffer = valuesInRange;
                    m_indexInValueBuffer = 0;

                    m_totalNumMembersFound += valuesInRange.Count;
                }

                // A page shorter than the page size is the last one: for example, 200 values with
                // a size of 1500 ends the walk after those 200. A full page leads to one more
                // request, which may then end with the range error.
                if (valuesInRange == null || valuesInRange.Count < m_maxPageSize) {
                    m_lastRange = true;
                }
                s_logger.DebugFormat("memberPropertyValueCollection.Count={0}, totalNumMembersFound={1}, lastRange={2}", valuesInRange == null ? "<null>" : valuesInRange.Count.ToString(), m_totalNumMembersFound, m_lastRange);
            } else {
                s_logger.DebugFormat("Explicit group member serach group {0}({1}) does not contain member property, empty group?", m_groupDn, m_group.Guid);
                // A missing attribute is treated as the end, whether the group is empty or the
                // previous full page was the last.
                m_lastRange = true;
            }

            if (m_valueBuffer == null)
            {
                s_logger.DebugFormat("ExplicitGroupMemberEnumerator.MoveNext: searchResult contains null or empty memberPropertyValueCollection");
            }

            // True only when this fetch produced values; the index is already 0, so Current
            // returns the first of them.
            return m_valueBuffer != null;
        }

        /// <summary>
        /// Valid only after MoveNext has returned true; before that, the buffer is null or the
        /// index is -1.
        /// </summary>
        public string Current
        {
            get
            {
                return (string)m_valueBuffer[m_indexInValueBuffer];
            }
        }

        object IEnumerator.Current { get { return Current; } }

        /// <summary>
        /// Enumeration is one-pass; to start over, create a new enumerator.
        /// </summary>
        public void Reset()
        {
            throw new NotImplementedException("ExplicitGroupMemberEnumerator. Reset not supported.");
        }

        public void Dispose()
        {
            // nothing to do   
        }
    }
}
