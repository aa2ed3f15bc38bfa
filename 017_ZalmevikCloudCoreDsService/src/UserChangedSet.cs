using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// The users one change-detection pass found deleted, created or changed, kept in temp
    /// persisted stores of the pass's session. A changed group stands for a membership change of
    /// its members: they are reported as changed users (attribute "memberOf") unless the pass
    /// already has them as new or deleted. Each user is reported once, in the last form seen.
    /// </summary>
    internal class UserChangedSet : IDisposable
    {
        private const string MEMBER_OF = "memberOf";
        private static readonly ILog s_logger = LogManager.GetLogger("UserChangedSet");

        private readonly TempPersistedDictionary<string, SerializedDirectoryEntry> m_deletedUsers;
        private readonly TempPersistedDictionary<string, SerializedDirectoryEntry> m_newUsers;
        private readonly TempPersistedDictionary<string, SerializedDirectoryEntry> m_changedUsers;
        private readonly TempPersistedDictionary<string, List<string>> m_changedUserAttributes;
        private readonly TempPersistedDictionary<string, string> m_changedGroupMembers;
        private readonly int m_maxUsers;

        public UserChangedSet(string sessionId, int tempPersistedDictionaryCacheSizeMaxInMB)
        {
            m_deletedUsers = new TempPersistedDictionary<string, SerializedDirectoryEntry>(TempPersistedStorageHelper.GenFilepath(sessionId, "DeletedUsers"), tempPersistedDictionaryCacheSizeMaxInMB);
            m_newUsers = new TempPersistedDictionary<string, SerializedDirectoryEntry>(TempPersistedStorageHelper.GenFilepath(sessionId, "NewUsers"), tempPersistedDictionaryCacheSizeMaxInMB);
            m_changedUsers = new TempPersistedDictionary<string, SerializedDirectoryEntry>(TempPersistedStorageHelper.GenFilepath(sessionId, "ChangedUsers"), tempPersistedDictionaryCacheSizeMaxInMB);
            m_changedUserAttributes = new TempPersistedDictionary<string, List<string>>(TempPersistedStorageHelper.GenFilepath(sessionId, "ChangedUserAttributes"), tempPersistedDictionaryCacheSizeMaxInMB);
            m_changedGroupMembers = new TempPersistedDictionary<string, string>(TempPersistedStorageHelper.GenFilepath(sessionId, "ChangedGroupMembers"), tempPersistedDictionaryCacheSizeMaxInMB);
            m_maxUsers = ProxyLib.Settings.GetInt("ADChangeDetector.MaxUserChangesPerIteration", 1000);
        }

        private static string KeyOf(SerializedDirectoryEntry entry)
        {
            return entry.Guid != Guid.Empty ? entry.Guid.ToString() : entry.Path;
        }

        public void RegisterUserDelete(SerializedDirectoryEntry entry)
        {
            var key = KeyOf(entry);
            m_newUsers.Remove(key);
            m_changedUsers.Remove(key);
            m_changedUserAttributes.Remove(key);
            m_deletedUsers[key] = entry;
        }

        public void RegisterUserCreate(SerializedDirectoryEntry entry)
        {
            var key = KeyOf(entry);
            m_deletedUsers.Remove(key);
            m_newUsers[key] = entry;
        }

        public void RegisterUserChange(SerializedDirectoryEntry entry, Dictionary<string, List<string>> changedAttributes)
        {
            var key = KeyOf(entry);
            if (m_newUsers.ContainsKey(key))
            {
                m_newUsers[key] = entry;
                return;
            }
            List<string> attributes;
            if (!m_changedUserAttributes.TryGetValue(key, out attributes))
                attributes = new List<string>();
            m_changedUsers[key] = entry;
            m_changedUserAttributes[key] = attributes.Union(changedAttributes == null ? Enumerable.Empty<string>() : changedAttributes.Keys).ToList();
        }

        /// <summary>
        /// The group's members whose membership changed: with the changed attributes (old
        /// values) given, those that left or joined; without them, all its members.
        /// </summary>
        public void RegisterGroupChange(SerializedDirectoryEntry group, Dictionary<string, List<string>> changedAttributes)
        {
            List<string> current;
            if (!group.Properties.TryGetValue("member", out current))
                current = new List<string>();
            IEnumerable<string> affected = current;
            List<string> old;
            if (changedAttributes != null && changedAttributes.TryGetValue("member", out old))
            {
                old = old ?? new List<string>();
                affected = current.Except(old, StringComparer.OrdinalIgnoreCase).Concat(old.Except(current, StringComparer.OrdinalIgnoreCase));
            }
            foreach (var dn in affected)
                m_changedGroupMembers[dn] = group.Path;
        }

        public bool LimitExceeded()
        {
            return m_deletedUsers.Count + m_newUsers.Count + m_changedUsers.Count + m_changedGroupMembers.Count >= m_maxUsers;
        }

        public IEnumerable<SerializedDirectoryEntry> GetDeletedUsers(CheckChangesContext ccc)
        {
            return m_deletedUsers.Values;
        }

        public IEnumerable<SerializedDirectoryEntry> GetNewUsers(CheckChangesContext ccc)
        {
            return m_newUsers.Values;
        }

        /// <summary>
        /// The changed users from the given position on, with their changed attributes; members
        /// of changed groups follow, read from the directory.
        /// </summary>
        public IEnumerable<Tuple<SerializedDirectoryEntry, List<string>>> GetModifiedUsers(CheckChangesContext ccc, int start)
        {
            var reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in m_changedUsers.Keys.Skip(start))
            {
                ccc.CancelToken.ThrowIfCancellationRequested();
                var entry = m_changedUsers[key];
                reported.Add(entry.Path ?? key);
                yield return Tuple.Create(entry, m_changedUserAttributes[key]);
            }
            var known = new HashSet<string>(m_newUsers.Values.Concat(m_deletedUsers.Values).Select(e => e.Path ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            foreach (var dn in m_changedGroupMembers.Keys)
            {
                ccc.CancelToken.ThrowIfCancellationRequested();
                SerializedDirectoryEntry member = null;
                try
                {
                    using (var de = new DirectoryEntry("LDAP://" + dn))
                    {
                        if (de.SchemaClassName == "user")
                            member = ADChangeDetector.GetSerializedDirectoryEntry(de);
                    }
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("Unable to read group member {0}: {1}", dn, e.Message);
                }
                if (member == null || known.Contains(member.Path ?? string.Empty) || !reported.Add(member.Path ?? dn))
                    continue;
                yield return Tuple.Create(member, new List<string> { MEMBER_OF });
            }
        }

        public void ClearLists()
        {
            m_deletedUsers.Clear();
            m_newUsers.Clear();
            m_changedUsers.Clear();
            m_changedUserAttributes.Clear();
            m_changedGroupMembers.Clear();
        }

        public void Dispose()
        {
            m_deletedUsers.Dispose();
            m_newUsers.Dispose();
            m_changedUsers.Dispose();
            m_changedUserAttributes.Dispose();
            m_changedGroupMembers.Dispose();
        }
    }
}
