// Stands in for the DirectControl zone API's connection object (Zalmevik.DirectControl.API.Cims):
// the domain controller and the credentials zone lookups bind with, and the zone objects it finds
// by path. The directory layout the zone API reads is described in ZoneApi.cs.
using System;
using System.DirectoryServices;
using Zalmevik.DirectControl.Util.AD;

namespace Zalmevik.DirectControl.API
{
    public class Cims : IDisposable
    {
        public Cims(string server, string user, string password)
        {
            Server = server;
            User = user;
            Password = password;
        }

        public string Server { get; private set; }
        public string User { get; private set; }
        public string UserName { get { return User; } }
        public string Password { get; private set; }

        /// <summary>
        /// The session searchers run in: this connection.
        /// </summary>
        public Cims Session { get { return this; } }

        public Connection GetConnection()
        {
            return new Connection(Server, User, Password);
        }

        /// <summary>
        /// The zone at the given LDAP path (LDAP://DN or LDAP://server/DN), or null when the object
        /// there is no zone.
        /// </summary>
        public IZone GetZoneByPath(string path)
        {
            var entry = GetEntry(ZoneObject.DnOfPath(path));
            return ZoneObject.IsZone(entry) ? new Zone(this, entry) : null;
        }

        /// <summary>
        /// The user at the given DN (a User), or null when no user object is there.
        /// </summary>
        public object GetUserByPath(string dn)
        {
            var entry = GetEntry(ZoneObject.DnOfPath(dn));
            return entry.Properties["objectClass"].Contains("user") || entry.Properties["objectClass"].Contains("inetOrgPerson") ? new User(entry) : null;
        }

        /// <summary>
        /// An entry bound to the given path (relative to the server) with this connection's
        /// credentials.
        /// </summary>
        internal DirectoryEntry GetEntry(string path)
        {
            string root = string.IsNullOrEmpty(Server) ? "LDAP://" : "LDAP://" + Server + "/";
            return new DirectoryEntry(root + path, User, Password, AuthenticationTypes.Secure);
        }

        public void Dispose()
        {
        }
    }
}
