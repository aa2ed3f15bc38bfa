using System;
using System.Collections.Generic;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Per-thread named values (caller credentials, call context, cached serializers...). Pooled
    /// threads call <see cref="Clear"/> before and after each work item.
    /// </summary>
    public static class ThreadContext
    {
        private static IThreadContextStash s_stash = new ThreadStaticStash();

        /// <summary>
        /// Replaces the default [ThreadStatic] stash.
        /// </summary>
        public static void SetStash(IThreadContextStash stash)
        {
            s_stash = stash ?? throw new ArgumentNullException(nameof(stash));
        }

        public static void Set<T>(string name, T value)
        {
            s_stash.Set(name, value);
        }

        public static bool Remove(string name)
        {
            return s_stash.Remove(name);
        }

        public static T Value<T>(string name, Func<T> factory)
        {
            return s_stash.Value(name, factory);
        }

        public static void Clear()
        {
            s_stash.Clear();
        }

        private class ThreadStaticStash : IThreadContextStash
        {
            [ThreadStatic]
            private static Dictionary<string, object> t_values;

            private static Dictionary<string, object> Values => t_values ?? (t_values = new Dictionary<string, object>());

            public void Set<T>(string name, T value)
            {
                Values[name] = value;
            }

            public bool Remove(string name)
            {
                return Values.Remove(name);
            }

            public T Value<T>(string name, Func<T> factory)
            {
                object value;
                if (Values.TryGetValue(name, out value) && value is T)
                    return (T)value;
                if (factory == null)
                    return default(T);
                T created = factory();
                Values[name] = created;
                return created;
            }

            public void Clear()
            {
                t_values = null;
            }
        }
    }
}
