// Stands in for the DirectControl zone API's connection object (Zalmevik.DirectControl.API.Cims):
// the domain controller and the credentials zone lookups bind with.
using System;
using System.DirectoryServices;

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
        public string Password { get; private set; }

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
