/*
 * Keeps a process-wide registry of session objects in a static ConcurrentDictionary keyed by
 * string, so any thread can add, remove, look up or iterate sessions without its own locking.
 * Values are stored as plain objects, and each caller picks a type when reading, either by casting
 * or by filtering in ForEachSession. GetSessions reports only entries that implement
 * IProtocolJumpDetails.
 */
using Zalmevik.Server.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Server.Common
{
    public static class SessionManager
    {
        static ConcurrentDictionary<string, object> s_sessions = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Get All sessions
        /// </summary>
        /// <returns>List of sessions</returns>
        public static List<SessionDetails> GetSessions()
        {
            return s_sessions.Values.Where(o => o is IProtocolJumpDetails).Select(s => (s as IProtocolJumpDetails).GetSessionDetails()).ToList();
        }

        /// <summary>
        /// Do something for each session
        /// </summary>
        public static void ForEachSession<T>(Action<string,T> action)
        {
            // Enumeration takes no lock, so sessions added or removed during the loop may or may
            // not be visited.
            foreach (var pair in s_sessions)
            {
                if (pair.Value is T)
                {
                    action(pair.Key,(T)pair.Value);
                }
            }
        }

        /// <summary>
        /// Try to add a session to the list
        /// </summary>
        /// <param name="key"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public static bool TryAddSession(String key, Object session)
        {
            // Returns false and leaves the stored session unchanged when the key already exists.
            return s_sessions.TryAdd(key, session);
        }

        /// <summary>
        /// Try to remove session from the list
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool TryRemoveSession(String key)
        {
            Object value = null;

            return TryRemoveSession(key, out value);
        }

        public static bool TryRemoveSession(String key, out Object value)
        {
            return s_sessions.TryRemove(key, out value);
        }

        public static Object TryGetSessionObject(String key)
        {
            Object session = null;

            // A missing key and a stored null both return null, so callers cannot tell the two
            // apart.
            if (s_sessions.TryGetValue(key, out session))
            {
                return session;
            }
            else
            {
                return null;
            }
        }

        public static Object GetSessionObject(String key)
        {
            Object session = TryGetSessionObject(key);

            if (session == null)
            {
                throw new KeyNotFoundException();
            }

            return session;
        }

        public static T TryGetSession<T>(String key)
        {
            // A wrong type throws InvalidCastException. A missing key gives null for a
            // reference-type T and throws for a value-type T.
            return (T)TryGetSessionObject(key);
        }

        public static T GetSession<T>(String key)
        {
            Object obj = TryGetSessionObject(key);
            // Throws KeyNotFoundException both for a missing key and for a key whose stored value
            // is null.
            if (obj == null)
            {
                throw new KeyNotFoundException();
            }

            return (T)obj;
        }
    }
}
