using System;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The parts of an ADsPath, "LDAP://server/DN" or "LDAP://DN": the server (null where none
    /// is named) and the object's distinguished name.
    /// </summary>
    public class ADsPath
    {
        private ADsPath(string server, string objectName)
        {
            Server = server;
            ObjectName = objectName;
        }

        public string Server { get; private set; }

        public string ObjectName { get; private set; }

        public static ADsPath Get(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            string rest = path;
            int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd >= 0)
            {
                rest = rest.Substring(schemeEnd + 3);
            }

            // A server part comes before the first '/' and holds no '=' (a DN always does).
            int slash = rest.IndexOf('/');
            if (slash >= 0 && rest.Substring(0, slash).IndexOf('=') < 0)
            {
                return new ADsPath(rest.Substring(0, slash), rest.Substring(slash + 1));
            }
            return new ADsPath(null, rest);
        }
    }
}
