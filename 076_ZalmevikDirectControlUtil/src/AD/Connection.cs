using System;
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.AD
{
    [Serializable()]
    public class Connection : ICloneable
    {
        string m_server;
        string m_username;
        string m_password;

        #region constructor
        /// <summary>
        /// Only Clone uses this parameterless constructor, filling the three fields through an
        /// object initializer.
        /// </summary>
        private Connection() {}
        public Connection(string server, string username, string password)
        {
            m_server = server;
            m_username = username;
            m_password = password;
        }
        #endregion

        #region properties
        /// <summary>
        /// name of server to connect to 
        /// </summary>
        public string Server { get { return m_server; } }
        /// <summary>
        /// username to connect as
        /// </summary>
        public string UserName { get { return m_username; } }
        /// <summary>
        /// password to connect with
        /// </summary>
        public string Password { get { return m_password; } }
        #endregion

        #region public methods
        /// <summary>
        /// create a copy
        /// </summary>
        /// <returns>a copy of this connection</returns>
        public object Clone()
        {
            // The copy holds the same server, username and password strings; no connection is
            // opened.
            return new Connection { m_server = this.m_server, m_username = this.m_username, m_password = this.m_password };
        }

        #endregion

        private string GetLDAPHeader()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("LDAP://");
            if (m_server != null && m_server != "")
            {
                sb.Append(m_server);
                sb.Append("/");
            }
            return sb.ToString();
        }

        /// <summary>
        /// return the root dse entry
        /// </summary>
        /// <returns></returns>
        public DirectoryEntry GetRootDse()
        {
            return new DirectoryEntryEx(GetLDAPHeader() + "RootDSE", this.m_username, this.m_password);
        }
        /// <summary>
        /// return the configurationNamingContext container entry
        /// </summary>
        /// <returns></returns>
        public DirectoryEntry GetConfigurationContainer()
        {
            // The using block disposes only the RootDSE entry, after its naming-context value has
            // been read; the entry returned for that DN is a separate object left to the caller.
            using (DirectoryEntry rootDse = this.GetRootDse())
            {
                return AD.DirectoryServices.GetDirectoryEntry(
                    GetLDAPHeader() + (string)(DirectoryEntryEx.GetProperties(rootDse, "configurationNamingContext").Value),
                    m_username,
                    m_password);
            }
        }
        /// <summary>
        /// return the schemaNamingContext container entry
        /// </summary>
        /// <returns></returns>
        public DirectoryEntry GetSchemaContainer()
        {
            using (DirectoryEntry rootDse = this.GetRootDse())
            {
                return AD.DirectoryServices.GetDirectoryEntry(
                    GetLDAPHeader() + (string)(DirectoryEntryEx.GetProperties(rootDse, "schemaNamingContext").Value),
                    m_username,
                    m_password);
            }
        }
    }
}
