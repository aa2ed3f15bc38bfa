/*
 * Filter copies the given table, removes the keys listed in ExcludedEntries, then removes each key
 * that fails IncludePattern or matches ExcludePattern, and returns the values that remain, or null
 * when the input is null.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace Zalmevik.Garratia.RPC
{
    public class NISObjectFilter
    {
        protected string m_includePattern;
        public string IncludePattern
        {
            get { return m_includePattern; }
            set { m_includePattern = value; }
        }

        protected string m_excludePattern;
        public string ExcludePattern
        {
            get { return m_excludePattern; }
            set { m_excludePattern = value; }
        }


        protected string[] m_excludedEntries;
        public string[] ExcludedEntries
        {
            get { return m_excludedEntries; }
            // A null assignment is stored as an empty array, but the field itself starts out null
            // until the setter is first used.
            set { if (value == null) { m_excludedEntries = new String[0]; } else { m_excludedEntries = value; } }
        }

        public ICollection Filter(Hashtable objects)
        {
            Hashtable results = null;

            if (objects != null)
            {
                results = new Hashtable(objects);

                // The check is still needed because m_excludedEntries is null until
                // ExcludedEntries is assigned.
                if (ExcludedEntries != null)
                {
                    foreach (String ee in ExcludedEntries)
                    {
                        results.Remove(ee);
                    }
                }

                // Keys are enumerated from the untouched input table so that removing from the
                // copy never changes a collection that is being enumerated.
                foreach (string key in objects.Keys)
                {
                    if (IncludePattern != null)
                    {
                        // A pattern matches anywhere in the key unless it is anchored, so "adm"
                        // keeps both "admin" and "sysadm".
                        Match m = Regex.Match(key, IncludePattern);
                        if (!m.Success)
                        {
                            results.Remove(key);
                        }
                    }

                    if (ExcludePattern != null)
                    {
                        Match m = Regex.Match(key, ExcludePattern);
                        if (m.Success)
                        {
                            results.Remove(key);
                        }
                    }
                }
            }
            return results == null ? null : results.Values;
        }

    }
}
