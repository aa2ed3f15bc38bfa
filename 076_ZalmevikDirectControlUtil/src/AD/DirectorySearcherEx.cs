/*
 * Wraps DirectorySearcher so that each search picks its root from a target setting. The choices
 * are a global catalog root, a domain controller root built from the stored server and
 * credentials, or a root the caller supplied. FindOne and FindAll set base.SearchRoot for the GC
 * and DC targets just before searching, and log the root and filter around the call. FindOne runs
 * FindAll with a size limit of one and restores the paging settings afterwards. The LDAP filter
 * text comes from an ISearchFilter assigned through SearchFilter.
 */
using System;
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.AD
{
    public class DirectorySearcherEx : DirectorySearcher
    {
        /// <summary>
        /// Selects where FindOne and FindAll search. Any value other than GC or DC searches the
        /// SearchRoot already set.
        /// </summary>
        public enum TargetType
        {
            GC,
            DC,
            SearchRoot,
        }

        private string m_server;
        private string m_username;
        private string m_password;
        private ISearchFilter m_filter;
        /// <summary>
        /// When set, GC searches build their root from this object instead of from the server and
        /// credentials.
        /// </summary>
        private Gc m_gc;

        /// <summary>
        /// Both constructors call this. A PageSize of 500 makes searches paged, so large result
        /// sets come back in pages. Subtree scope covers everything below the root, and the target
        /// defaults to DC.
        /// </summary>
        private void Initialize(string server, string username, string password)
        {
            m_server = server;
            m_username = username;
            m_password = password;

            PageSize = 500;
            SearchScope = SearchScope.Subtree;

            // Default target is DC
            Target = TargetType.DC;
        }

        /// <summary>
        /// Every constructor calls Initialize, which overwrites this value.
        /// </summary>
        private TargetType m_target = TargetType.SearchRoot;

        /// <summary>
        /// Initialize sets the target to DC, so the root has to be stored and the target switched
        /// to SearchRoot after it, in this order. The server name is taken from the root entry.
        /// </summary>
        public DirectorySearcherEx(DirectoryEntry searchRoot)
            : base()
        {
            string server = DirectoryServices.GetServer(searchRoot);
            Initialize(server, null, null);

            base.SearchRoot = searchRoot;
            Target = TargetType.SearchRoot;
        }

        public DirectorySearcherEx(string server, string username, string password)
            : base()
        {
            Initialize(server, username, password);
        }

        public string Server
        {
            get { return m_server; }
        }

        public string UserName
        {
            get { return m_username; }
            set { m_username = value; }
        }

        /// <summary>
        /// Write-only; it is read only when a GC or DC root is built.
        /// </summary>
        public string Password
        {
            set { m_password = value; }
        }

        public TargetType Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        // Inherits from DirectorySearch
        public new DirectoryEntry SearchRoot
        {
            // These members hide the base setters only for references of this type. Through a
            // DirectorySearcher reference, the base SearchRoot and Filter can still be assigned.
            get { return base.SearchRoot; }
        }

        public new string Filter
        {
            get { return base.Filter; }
        }

        /// <summary>
        /// Setting this also writes the filter text to base.Filter, so the two stay in step;
        /// assigning null passes null to base.Filter.
        /// </summary>
        public ISearchFilter SearchFilter
        {
            get { return m_filter; }
            set
            {
                m_filter = value;
                base.Filter = (m_filter != null) ? m_filter.GetFilter() : null;
            }
        }

        public Gc Gc
        {
            get { return m_gc; }
            set { m_gc = value; }
        }

        /// <summary>
        /// Returns the first result, or null when there is none. SizeLimit 1 asks for at most one
        /// entry, and PageSize 0 turns paging off for this call. The finally block restores both
        /// settings even when the search throws.
        /// </summary>
        public new SearchResult FindOne()
        {
            SearchResult result = null;
            int oldSizeLimit = SizeLimit;
            int oldPageSize = PageSize;

            try
            {
                SizeLimit = 1;
                PageSize = 0;

                switch (m_target)
                {
                    // Search on Global Catalog
                    case TargetType.GC:
                        // For GC and DC targets, the chosen root remains in base.SearchRoot after
                        // the call, replacing any root set earlier.
                        if (m_gc != null)
                            base.SearchRoot = DirectoryServices.GetGCDirectoryEntry(m_gc);
                        else
                            base.SearchRoot = DirectoryServices.GetGCDirectoryEntry(m_server, m_username, m_password);

                        Trace.Information("FindOne() in GC root [SearchRoot = '{0}' Filter = '{1}']...", SearchRoot.Path, Filter);
                        // The collection is disposed when the block ends; the loop keeps only the
                        // first element.
                        using (SearchResultCollection results = base.FindAll())
                        {
                            foreach (SearchResult o in results)
                            {
                                result = o;
                                break;
                            }
                        }
                        Trace.Information("FindOne() in GC root [SearchRoot = '{0}' Filter = '{1}'] done: {2}",
                            SearchRoot.Path, Filter, (result == null) ? "<null>" : result.Path);
                        break;

                    // Search on Domain Controller
                    case TargetType.DC:
                        base.SearchRoot = DirectoryServices.GetDCDirectoryEntry(m_server, m_username, m_password);
                        Trace.Information("FindOne() in DC root [SearchRoot = '{0}' Filter = '{1}']...", SearchRoot.Path, Filter);
                        using (SearchResultCollection results = base.FindAll())
                        {
                            foreach (SearchResult o in results)
                            {
                                result = o;
                                break;
                            }
                        }
                        Trace.Information("FindOne() in DC root [SearchRoot = '{0}' Filter = '{1}'] done: {2}",
                            SearchRoot.Path, Filter, (result == null) ? "<null>" : result.Path);
                        break;

                    // Search on specified path
                    default:
                        // Uses the root passed to the constructor or assigned through the base
                        // class, and rebuilds no root here.
                        Trace.Information("FindOne() in customize SearchRoot [SearchRoot = '{0}' Filter = '{1}']...", SearchRoot.Path, Filter);
                        using (SearchResultCollection results = base.FindAll())
                        {
                            foreach (SearchResult o in results)
                            {
                                result = o;
                                break;
                            }
                        }
                        Trace.Information("FindOne() in customize SearchRoot [SearchRoot = '{0}' Filter = '{1}'] done: {2}",
                            SearchRoot.Path, Filter, (result == null) ? "<null>" : result.Path);
                        break;
                }
            }
            finally
            {
                SizeLimit = oldSizeLimit;
                PageSize = oldPageSize;
            }

            return result;
        }

        /// <summary>
        /// Unlike FindOne, this keeps the current SizeLimit and PageSize. It hands the undisposed
        /// SearchResultCollection to the caller, who must dispose it.
        /// </summary>
        public new SearchResultCollection FindAll()
        {
            SearchResultCollection results;
            switch (m_target)
            {
                // Search on Global Catalog
                case TargetType.GC:
                    if (m_gc != null)
                        base.SearchRoot = DirectoryServices.GetGCDirectoryEntry(m_gc);
                    else
                        base.SearchRoot = DirectoryServices.GetGCDirectoryEntry(m_server, m_username, m_password);

                    Trace.Information("FindAll() in GC root [SearchRoot = '{0}' Filter = '{1}']...", SearchRoot.Path, Filter);
                    results = base.FindAll();
                    Trace.Information("FindAll() in GC root [SearchRoot = '{0}' Filter = '{1}'] done", SearchRoot.Path, Filter);
                    break;

                // Search on Domain Controller
                case TargetType.DC:
                    base.SearchRoot = DirectoryServices.GetDCDirectoryEntry(m_server, m_username, m_password);
                    Trace.Information("FindAll() in DC root [SearchRoot = '{0}' Filter = '{1}']...", SearchRoot.Path, Filter);
                    results = base.FindAll();
                    Trace.Information("FindAll() in DC root [SearchRoot = '{0}' Filter = '{1}'] done", SearchRoot.Path, Filter);
                    break;

                // Search on specified path
                default:
                    Trace.Information("FindAll() in customize SearchRoot [SearchRoot = '{0}' Filter = '{1}']...", SearchRoot.Path, Filter);
                    results = base.FindAll();
                    Trace.Information("FindAll() in customize SearchRoot [SearchRoot = '{0}' Filter = '{1}'] done", SearchRoot.Path, Filter);
                    break;
            }
            return results;
        }
    }
}
