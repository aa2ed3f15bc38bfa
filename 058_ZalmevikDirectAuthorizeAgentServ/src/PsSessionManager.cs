/*
 * Tracks sessions keyed by process id and session id, storing user name, auth type, URL and UTC
 * creation time for each. Every public call locks the map and first prunes entries whose process
 * is no longer running, so entries disappear once their process exits, even without Remove.
 * GetDiagnostics returns the remaining entries, oldest first, as diagnostic records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public  class PsSessionManager
    {
        /// <summary>
        /// Keyed by (processId, sessionId), so one process can hold several sessions; the map
        /// itself is the lock object for all access.
        /// </summary>
        private Dictionary<Tuple<int, int>, Session> m_sessionMap = new Dictionary<Tuple<int, int>, Session>();

        public PsSessionManager()
        {
        }

        private class Session
        {
            public DateTime CreatedTime { get; set; }
            public string Username { get; set; }
            public string AuthType { get; set; }
            public string HttpUrl { get; set; }
        }

        public void Add(int processId, int sessionId, string name, string authType, string httpUrl)
        {
            lock (m_sessionMap)
            {
                InternalClearZombieItem();
                var key = new Tuple<int, int>(processId, sessionId);
                // The indexer overwrites an existing entry for the same pair, which also resets
                // its creation time.
                m_sessionMap[key] = new Session { Username = name, CreatedTime = DateTime.UtcNow, AuthType = authType, HttpUrl = httpUrl };
            }
        }

        public void Remove(int processId, int sessionId)
        {
            lock (m_sessionMap)
            {
                InternalClearZombieItem();
                var key = new Tuple<int, int>(processId, sessionId);
                m_sessionMap.Remove(key);
            }
        }

        public IEnumerable<PsSessionDiagnostics> GetDiagnostics()
        {
            // Because this is an iterator, the lock is taken on the first MoveNext and held until
            // enumeration finishes or the enumerator is disposed.
            lock (m_sessionMap)
            {
                InternalClearZombieItem();
                foreach (var item in m_sessionMap.OrderBy(x => x.Value.CreatedTime))
                {
                    yield return ConvertTo(item.Key.Item1, item.Key.Item2, item.Value);
                }
            }
        }

        private void InternalClearZombieItem()
        {
            var sessionProcesses = m_sessionMap.Keys.Select(x => x.Item1).Distinct();
            var runningProcessIds = Process.GetProcesses().Select(x => x.Id).Intersect(sessionProcesses);
            var zombieProcess = sessionProcesses.Except(runningProcessIds);
            // ToList materializes the keys before removal, since removing from the dictionary
            // while enumerating Keys would throw. Example: with keys (100,1), (100,2) and (200,1),
            // if process 200 is not running, only (200,1) is removed.
            var zombieKeys = m_sessionMap.Keys.Where(key => zombieProcess.Contains(key.Item1)).ToList();
            foreach (var key in zombieKeys)
            {
                m_sessionMap.Remove(key);
            }
        }

        private static PsSessionDiagnostics ConvertTo(int processId, int sessionId, Session session)
        {
            return new PsSessionDiagnostics
            {
                ProcessId = processId,
                SessionId = sessionId,
                Username = session.Username,
                AuthType = session.AuthType,
                HttpUrl = session.HttpUrl,
                CreatedTime = session.CreatedTime
            };
        }
    }
}
