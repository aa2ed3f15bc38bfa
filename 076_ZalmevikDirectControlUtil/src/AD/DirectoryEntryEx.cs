/*
 * Extends DirectoryEntry with a constructor that adds server binding when a path names a host that
 * differs from its domain. It also provides static wrappers around common DirectoryEntry
 * operations. Each wrapper times its call with DateTime.Now and logs the entry path and elapsed
 * milliseconds through Trace.Verbose. Other code calls these wrappers instead of the direct
 * members, as ClientContext does for RefreshCache and GetProperties.
 */
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.AD
{
    public class DirectoryEntryEx : DirectoryEntry
    {
        /// <summary>
        /// Passes the authentication type through unchanged, without the ServerBind check made by
        /// the public constructor.
        /// </summary>
        internal DirectoryEntryEx(string path, string username, string password, AuthenticationTypes authenticationType)
            : base(path, username, password, authenticationType)
        {
        }

        /// <summary>
        /// After the base constructor stores the credentials, ServerBind is ORed into
        /// AuthenticationType when the path yields both a server and a domain name that differ
        /// ignoring case. For example, if GetServer returned "dc01" and the domain name were
        /// "corp.local", the names differ and ServerBind is added. Equal names leave the type as
        /// the base constructor set it.
        /// </summary>
        public DirectoryEntryEx(string path, string username, string password)
            : base(path, username, password)
        {
            string server = DirectoryServices.GetServer(path);

            string domainName = null;
            // A domain name is derived only for distinguished-name paths containing "dc=" that are
            // not well-known-GUID bindings ("wkguid="). Both tests are case-insensitive through
            // ToLower.
            if (path != null && path.ToLower().IndexOf("dc=") >= 0 && path.ToLower().IndexOf("wkguid=") < 0)
            {
                domainName = DirectoryServices.GetDomainNameFromDN(path);
            }

            if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(domainName) &&
                string.Compare(server, domainName, true) != 0)
            {
                AuthenticationType |= AuthenticationTypes.ServerBind;
            }
        }

        /// <summary>
        /// Overrides DirectoryEntry.Properties with tracing functions
        /// </summary>
        /// <param name="de"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static PropertyValueCollection GetProperties(DirectoryEntry de, string propertyName)
        {
            // The first access to Properties can load the entry's property cache from the
            // directory, so the logged time can include that round trip.
            System.DateTime t1 = System.DateTime.Now;
            PropertyValueCollection result = de.Properties[propertyName];
            System.DateTime t2 = System.DateTime.Now;
            System.TimeSpan concat = t2.Subtract(t1);
            Trace.Verbose("Directory Access: Load property '{0}' on Entry '{1}' [Time: {2} (ms)].", propertyName, de.Path, concat.TotalMilliseconds.ToString());
            return result;
        }

        /// <summary>
        /// Returns SearchResult.Properties for the given property name
        /// </summary>
        /// <param name="result"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static ResultPropertyValueCollection GetProperties(SearchResult result, string propertyName)
        {
            // This overload is not timed or logged; it only indexes the properties already held by
            // the search result.
            return result.Properties[propertyName];
        }

        /// <summary>
        /// Overrides DirectoryEntry.CommitChanges() with tracing functions
        /// </summary>
        /// <param name="de"></param>
        public static void CommitChanges(DirectoryEntry de)
        {
            System.DateTime t1 = System.DateTime.Now;
            de.CommitChanges();
            System.DateTime t2 = System.DateTime.Now;
            System.TimeSpan concat = t2.Subtract(t1);
            Trace.Verbose("Directory Access: CommitChanges on Entry '{0}' [Time: {1} (ms)].", de.Path, concat.TotalMilliseconds.ToString());
        }

        public static void Remove(DirectoryEntry de)
        {
            System.DateTime t1 = System.DateTime.Now;
            // Removal goes through the parent's Children collection, so the entry's parent must be
            // retrievable.
            de.Parent.Children.Remove(de);
            System.DateTime t2 = System.DateTime.Now;
            System.TimeSpan concat = t2.Subtract(t1);
            Trace.Verbose("Directory Access: Remove Child entry '{0}' [Time: {1} (ms)].", de.Path, concat.TotalMilliseconds.ToString());
        }

        public static void RefreshCache(DirectoryEntry de)
        {
            System.DateTime t1 = System.DateTime.Now;
            de.RefreshCache();
            System.DateTime t2 = System.DateTime.Now;
            System.TimeSpan concat = t2.Subtract(t1);
            Trace.Verbose("Directory Access: RefreshCache on Entry '{0}' [Time: {1} (ms)].", de.Path, concat.TotalMilliseconds.ToString());
        }

        /// <summary>
        /// Fetches only the named properties, which is how constructed attributes such as
        /// tokenGroups are loaded.
        /// </summary>
        public static void RefreshCache(DirectoryEntry de, string[] propertyNames)
        {
            System.DateTime t1 = System.DateTime.Now;
            de.RefreshCache(propertyNames);
            System.DateTime t2 = System.DateTime.Now;
            System.TimeSpan concat = t2.Subtract(t1);
            Trace.Verbose("Directory Access: RefreshCache on Entry '{0}' [Time: {1} (ms)].", de.Path, concat.TotalMilliseconds.ToString());
        }

        public static void DeleteTree(DirectoryEntry de)
        {
            System.DateTime t1 = System.DateTime.Now;
            // DeleteTree removes the entry together with all of its descendants.
            de.DeleteTree();
            System.DateTime t2 = System.DateTime.Now;
            System.TimeSpan concat = t2.Subtract(t1);
            Trace.Verbose("Directory Access: DeleteTree on Entry '{0}' [Time: {1} (ms)].", de.Path, concat.TotalMilliseconds.ToString());
        }
    }
}
